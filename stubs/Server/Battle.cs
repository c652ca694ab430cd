// Stand-in for the game's battle rooms ("battle_dungeon" and duel rooms joined by id): BattleState
// with players and creatures, a turn queue by speed, attacks with damage from the creatures' stats,
// ATTACK_DATA / GAME_STARTED / GAME_RESULT messages, enemy and autoplay turns, dungeon stages,
// ping, reconnect within GameServer.ReconnectSeconds. Plain rules of the stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace StandInServer
{
    internal class Fighter
    {
        public string Id, Name, Visual, Type, Ability, OwnerId;
        public int Evolution, Level, Experience, Hp, MaxHp, Damage, Defense, Speed, Karma, ExpGained;
        public float TurnCost;
        public List<AttrRow> Attributes = new List<AttrRow>();
        public List<EffectRow> Effects = new List<EffectRow>();
        public bool Alive { get { return Hp > 0; } }
    }

    internal class EffectRow
    {
        public string uniqueId;
        public string effectId;
        public int turns;
        public float value;
        public string targetStat;
    }

    internal class BPlayer
    {
        public string Id, Name, TeamId;
        public bool Connected, AutoBattle, IsReady, HaveMask, IsBot, StakeReady;
        public int TimeBank = 30, StakeAmount;
        public Account Acc;
        public List<Fighter> Creatures = new List<Fighter>();
        public List<ItemRow> Rewards = new List<ItemRow>();
    }

    internal class BattleRoom : Room
    {
        public const string BotId = "dungeon_keeper";
        public const int BetSeconds = 20;

        public bool IsDungeon;
        public bool Finished;
        int _bracket, _dungeonIndex;
        int _round = 1, _stage, _currentTurn, _currentTurnTime;
        string _gameState = "WaitingForPlayers";
        bool _betsLockedIn, _started;
        readonly List<ChatRow> _chat = new List<ChatRow>();
        List<string> _queue = new List<string>();
        readonly List<BPlayer> _players = new List<BPlayer>();
        readonly DateTime _createdAt = DateTime.UtcNow;
        DateTime _nextAutoAt = DateTime.MaxValue, _turnDeadline = DateTime.MaxValue, _betDeadline = DateTime.MaxValue, _finishedAt;
        readonly Random _rnd = new Random();

        public bool HasAccount(string accountId) { return _players.Any(p => !p.IsBot && p.Id == accountId); }

        public static object BotProfile()
        {
            return new
            {
                haveMask = false, id = BotId, username = "Dungeon Keeper", avatar = GameServer.ImagesUrl + "avatar/" + BotId + ".png",
                earnings = 0, lobbyCreatureId = "", lobbyAvatar = "", energy = new EnergyRow(),
                creatures = new List<CreatureRow>(), x = 0, y = 0, z = 0, inventory = new List<ItemRow>(), dungeons = new List<DungeonRow>(),
            };
        }

        // ---------------- creation ----------------

        public static BattleRoom CreateDungeon(Account a, int bracket, int dungeonIndex, bool autoBattle)
        {
            var data = GameServer.Data;
            var r = new BattleRoom { Id = J.NewId(9), Name = "battle_dungeon", IsDungeon = true };
            r._bracket = Math.Clamp(bracket, 0, Math.Max(0, data.Brackets.Count - 1));
            r._dungeonIndex = Math.Clamp(dungeonIndex, 0, Math.Max(0, data.DungeonCount - 1));
            var human = HumanPlayer(a, "A");
            human.AutoBattle = autoBattle;
            r._players.Add(human);
            var bot = new BPlayer { Id = BotId, Name = "Dungeon Keeper", TeamId = "B", IsBot = true, Connected = true, IsReady = true };
            r._players.Add(bot);
            bot.Creatures = r.Enemies(0);
            r.RebuildQueue();

            var rec = a.Dungeons.FirstOrDefault(d => d.difficultyIndex == r._bracket && d.dungeonIndex == r._dungeonIndex);
            if (rec == null) a.Dungeons.Add(rec = new DungeonRow { difficultyIndex = r._bracket, dungeonIndex = r._dungeonIndex });
            foreach (var d in a.Dungeons) d.dungeonStarted = false;
            rec.dungeonStarted = true;
            return r;
        }

        public static BattleRoom CreateDuel(Account a, Account b)
        {
            var r = new BattleRoom { Id = J.NewId(9), Name = "battle_duel", IsDungeon = false };
            r._players.Add(HumanPlayer(a, "A"));
            r._players.Add(HumanPlayer(b, "B"));
            r.RebuildQueue();
            return r;
        }

        static BPlayer HumanPlayer(Account a, string teamId)
        {
            var p = new BPlayer { Id = a.Id, Name = a.Username, TeamId = teamId, Acc = a, HaveMask = a.HaveMask };
            foreach (var id in a.ActiveTeam()) p.Creatures.Add(FromCreature(a.Creature(id), a.Id));
            return p;
        }

        static float Bonus(AttrRow[] attrs, string stat)
        {
            return attrs == null ? 0 : attrs.Where(x => x != null && x.stat == stat).Sum(x => (x.rarity + 1) * 0.05f);
        }

        /// <summary>Stats as the client computes them (CreatureMetadata.GetHitpoints/GetDamage/...).</summary>
        static Fighter FromCreature(CreatureRow c, string ownerId)
        {
            var data = GameServer.Data;
            var b = data.BaseStats(c.visual, c.level);
            float hpBonus = Bonus(c.attributes, "hitpoints");
            int hp = hpBonus > 0 ? (int)Math.Floor(b[0] + b[0] * hpBonus) : b[0];
            return new Fighter
            {
                Id = c.id, Name = c.visual, Visual = c.visual, Type = c.type ?? data.Zee(c.visual).type ?? "", OwnerId = ownerId,
                Ability = data.AbilityFor(c.visual, c.evolution), Evolution = c.evolution, Level = c.level, Experience = c.experience,
                Hp = Math.Max(1, hp), MaxHp = Math.Max(1, hp),
                Damage = (int)Math.Floor(b[1] + b[1] * Bonus(c.attributes, "damage")),
                Defense = (int)Math.Floor(b[2] + b[2] * Bonus(c.attributes, "defense")),
                Speed = (int)Math.Floor(c.stats.speed + c.stats.speed * Bonus(c.attributes, "speed")),
                Karma = (int)Math.Floor(c.stats.karma * 10 + c.stats.karma * 10 * Bonus(c.attributes, "karma")),
                Attributes = (c.attributes ?? new AttrRow[0]).Where(x => x != null).ToList(),
            };
        }

        /// <summary>The enemies of a dungeon stage: the tile's custom enemies (or random ones from the
        /// dungeon's list) plus its boss, at the tile's level for the bracket.</summary>
        List<Fighter> Enemies(int stage)
        {
            var data = GameServer.Data;
            var tiles = data.Tiles(_dungeonIndex);
            var tile = tiles[Math.Clamp(stage, 0, tiles.Count - 1)];
            int level = tile.bracketLevels != null && tile.bracketLevels.Count > 0 ? tile.bracketLevels[Math.Clamp(_bracket, 0, tile.bracketLevels.Count - 1)] : 1;
            var ids = (tile.customEnemies ?? "").Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
            if (ids.Count == 0)
            {
                var pool = data.Dungeon != null && data.Dungeon.enemies != null && data.Dungeon.enemies.Count > 0 ? data.Dungeon.enemies : data.Zees.Keys.ToList();
                int n = _rnd.Next(Math.Max(1, tile.minEnemies), Math.Max(Math.Max(1, tile.minEnemies), tile.maxEnemies) + 1);
                for (int i = 0; i < n && pool.Count > 0; i++) ids.Add(pool[_rnd.Next(pool.Count)]);
            }
            if (!string.IsNullOrEmpty(tile.boss)) ids.Add(tile.boss);
            if (ids.Count == 0) ids.Add(data.Zees.Keys.FirstOrDefault() ?? "zee_stone");

            var list = new List<Fighter>();
            for (int i = 0; i < ids.Count; i++)
            {
                var zee = data.Zee(ids[i]);
                var b = data.BaseStats(zee.id, Math.Max(1, level));
                list.Add(new Fighter
                {
                    Id = "e" + stage + "_" + i + "_" + J.NewId(5), Name = zee.id, Visual = zee.id, Type = zee.type ?? "", OwnerId = BotId,
                    Ability = data.AbilityFor(zee.id, 1), Evolution = 1, Level = Math.Max(1, level),
                    Hp = Math.Max(1, b[0]), MaxHp = Math.Max(1, b[0]), Damage = b[1], Defense = b[2],
                    Speed = 80 + _rnd.Next(0, 80), Karma = 1000,
                });
            }
            return list;
        }

        // ---------------- state ----------------

        public override object BuildState()
        {
            return new
            {
                rules = new { turnTime = GameServer.TurnTimeSeconds, pvpMinStake = 0 },
                round = _round % 256,
                stage = Math.Clamp(_stage + 1, 0, 255), // the client counts stages from 1 (tile index = stage - 1)
                currentTurn = Math.Clamp(_currentTurn, 0, 255),
                currentTurnTime = Math.Clamp(_currentTurnTime, short.MinValue, short.MaxValue),
                gameState = _gameState,
                betsLockedIn = _betsLockedIn,
                chat = _chat,
                turnQueue = _queue,
                players = _players.ToDictionary(p => p.Id, p => PlayerState(p)),
            };
        }

        static object PlayerState(BPlayer p)
        {
            return new
            {
                id = p.Id, name = p.Name, teamId = p.TeamId, connected = p.Connected, autoBattle = p.AutoBattle, isReady = p.IsReady,
                timeBank = Math.Clamp(p.TimeBank, 0, 255), haveMask = p.HaveMask, stakeAmount = p.StakeAmount, stakeReady = p.StakeReady,
                creatures = p.Creatures.Select(CreatureState).ToList(),
                rewards = p.Rewards.Where(r => ItemIds.IsCurrency(r.itemId)).Select(r => new
                {
                    itemId = int.TryParse(r.itemId, out var n) ? Math.Clamp(n, 0, 255) : 0, id = r.id ?? "", amount = Math.Clamp(r.amount, 0, 65535),
                }).ToList(),
            };
        }

        static object CreatureState(Fighter f)
        {
            return new
            {
                id = f.Id, name = f.Name, visual = f.Visual, type = f.Type, ability = f.Ability,
                evolution = Math.Clamp(f.Evolution, 0, 255), level = Math.Clamp(f.Level, 0, 255),
                experience = Math.Max(0, f.Experience), hp = Math.Max(0, f.Hp), turnCost = f.TurnCost,
                stats = new { speed = Math.Clamp(f.Speed, 0, 65535), karma = Math.Clamp(f.Karma, 0, 65535) },
                attributes = f.Attributes.Select(a => new { stat = a.stat, rarity = Math.Clamp(a.rarity, 0, 65535) }).ToList(),
                effects = f.Effects.Select(e => new { uniqueId = e.uniqueId, effectId = e.effectId, turns = Math.Clamp(e.turns, 0, 255), value = e.value, targetStat = e.targetStat ?? "" }).ToList(),
            };
        }

        BPlayer PlayerOf(Session s) { return _players.FirstOrDefault(p => !p.IsBot && p.Id == s.Acc.Id); }
        BPlayer Owner(Fighter f) { return _players.First(p => p.Id == f.OwnerId); }
        Fighter Find(string id) { return _players.SelectMany(p => p.Creatures).FirstOrDefault(f => f.Id == id); }
        IEnumerable<Session> SessionsOf(BPlayer p) { return Sessions.Values.Where(s => s.Acc.Id == p.Id); }
        Fighter Actor { get { return _started && _currentTurn < _queue.Count ? Find(_queue[_currentTurn]) : null; } }
        bool TurnsRunning { get { return _started && !Finished && (IsDungeon || _betsLockedIn); } }

        // ---------------- sockets ----------------

        public override void OnJoin(Session s)
        {
            KickOtherSessions(s);
            var p = PlayerOf(s);
            if (p != null) p.Connected = true;
            BroadcastState();
        }

        public override void OnLeave(Session s, bool consented)
        {
            var p = PlayerOf(s);
            if (p == null) return;
            p.Connected = SessionsOf(p).Any(x => x.Connected);
            if (consented)
            {
                Sessions.Remove(s.Id);
                if (!Finished) Finish(Opponent(p), true);
            }
            BroadcastState();
        }

        BPlayer Opponent(BPlayer p) { return _players.FirstOrDefault(x => x != p); }

        public override void OnMessage(Session s, string type, JsonElement data)
        {
            var p = PlayerOf(s);
            if (type == "ping") { Send(s, 0, new { }); return; }
            if (p == null) return;

            switch (type)
            {
                case "IS_READY":
                    p.IsReady = true;
                    if (_started) Send(s, "GAME_STARTED", new { });
                    else TryStart();
                    BroadcastState();
                    break;
                case "PERFORM_ATTACK":
                {
                    var o = J.DataObj(data);
                    var actor = Actor;
                    if (!TurnsRunning || actor == null || actor.OwnerId != p.Id)
                    {
                        SendError(s, 4005, "Not your turn");
                        return;
                    }
                    Act(actor, J.Str(o, "type") ?? "direct_attack", J.Str(o, "targetId"));
                    break;
                }
                case "TOGGLE_AUTOPLAY":
                    p.AutoBattle = !p.AutoBattle;
                    if (TurnsRunning && Actor != null && Actor.OwnerId == p.Id)
                        _nextAutoAt = p.AutoBattle ? DateTime.UtcNow.AddMilliseconds(GameServer.BotDelayMs) : _turnDeadline;
                    BroadcastState();
                    break;
                case "FORCE_LEAVE":
                    if (!Finished) Finish(Opponent(p), true);
                    break;
                case "CHAT_MESSAGE":
                {
                    var text = J.Text(data).Trim();
                    if (text.Length == 0) return;
                    LobbyRoom.AddChat(_chat, s.Acc, text.Length > 300 ? text.Substring(0, 300) : text);
                    GameServer.Accounts.Progress(s.Acc, "quest_send_chat");
                    BroadcastState();
                    break;
                }
                case "SHOW_EMOJI":
                    Broadcast("SHOW_EMOJI", new { id = p.Id, value = J.Text(data) });
                    break;
                case "STAKE_AMOUNT":
                {
                    if (IsDungeon || _betsLockedIn || p.StakeReady) return;
                    int amount;
                    if (!int.TryParse(J.Text(data), NumberStyles.Integer, CultureInfo.InvariantCulture, out amount)) return;
                    p.StakeAmount = Math.Clamp(amount, 0, GameServer.Accounts.Amount(p.Acc, ItemIds.TemporaryCurrency));
                    BroadcastState();
                    break;
                }
                case "STAKE_LOCK_IN":
                    if (IsDungeon || _betsLockedIn) return;
                    p.StakeReady = true;
                    if (_players.All(x => x.IsBot || x.StakeReady)) LockBets();
                    BroadcastState();
                    break;
            }
        }

        void TryStart()
        {
            if (_started || !_players.All(x => x.IsBot || x.IsReady && x.Connected)) return;
            _started = true;
            _gameState = "Playing";
            Broadcast("GAME_STARTED", new { });
            if (IsDungeon) StartTurn(0);
            else _betDeadline = DateTime.UtcNow.AddSeconds(BetSeconds);
        }

        void LockBets()
        {
            _betsLockedIn = true;
            _betDeadline = DateTime.MaxValue;
            StartTurn(0);
        }

        // ---------------- turns ----------------

        void RebuildQueue()
        {
            int order = 0;
            var ranked = _players.SelectMany(p => p.Creatures.Select(f => new { f, order = order++ }))
                .Where(x => x.f.Alive).OrderByDescending(x => x.f.Speed).ThenBy(x => x.order).Select(x => x.f.Id).ToList();
            _queue = ranked;
            _currentTurn = 0;
        }

        /// <summary>Moves the turn index to the next living creature that is not stunned; a full pass starts a new round.</summary>
        void Normalize()
        {
            for (int guard = 0; guard < 1000; guard++)
            {
                if (_currentTurn >= _queue.Count)
                {
                    _round++;
                    RebuildQueue();
                    if (_queue.Count == 0) return;
                }
                var f = Find(_queue[_currentTurn]);
                if (f == null || !f.Alive) { _currentTurn++; continue; }
                var stun = f.Effects.FirstOrDefault(e => e.effectId == "stun");
                if (stun != null)
                {
                    if (--stun.turns <= 0) f.Effects.Remove(stun);
                    _currentTurn++;
                    continue;
                }
                return;
            }
        }

        void StartTurn(int extraDelayMs)
        {
            Normalize();
            var actor = Actor;
            if (actor == null) return;
            var owner = Owner(actor);
            var now = DateTime.UtcNow.AddMilliseconds(extraDelayMs);
            _turnDeadline = now.AddSeconds(GameServer.TurnTimeSeconds);
            _nextAutoAt = owner.IsBot || owner.AutoBattle ? now.AddMilliseconds(GameServer.BotDelayMs) : _turnDeadline;
            _currentTurnTime = GameServer.TurnTimeSeconds;
        }

        public override void Tick(DateTime now)
        {
            // Seats whose socket stayed away too long: the player forfeits.
            foreach (var s in Sessions.Values.Where(x => !x.Connected && (now - x.DroppedAt).TotalSeconds > GameServer.ReconnectSeconds).ToList())
            {
                Sessions.Remove(s.Id);
                var p = PlayerOf(s);
                if (p != null && !SessionsOf(p).Any())
                {
                    p.Connected = false;
                    if (!Finished) Finish(Opponent(p), true);
                }
            }

            if (Finished)
            {
                bool anyone = Sessions.Values.Any(x => x.Connected);
                if (!anyone && (now - _finishedAt).TotalSeconds > 5 || (now - _finishedAt).TotalSeconds > 120) Closed = true;
                return;
            }
            if (!_started)
            {
                // A room whose players never all came and got ready is given up.
                if ((now - _createdAt).TotalSeconds > GameServer.ReconnectSeconds * 2) Finish(null, true);
                return;
            }

            if (!_betsLockedIn && !IsDungeon)
            {
                if (now >= _betDeadline) { LockBets(); BroadcastState(); }
                return;
            }

            var actor = Actor;
            if (actor == null) return;
            var owner = Owner(actor);
            if (!owner.IsBot && !owner.AutoBattle)
            {
                int left = (int)Math.Ceiling(Math.Max(0, (_turnDeadline - now).TotalSeconds));
                if (left != _currentTurnTime && left <= GameServer.TurnTimeSeconds)
                {
                    _currentTurnTime = left;
                    BroadcastState();
                }
            }
            if (now >= _nextAutoAt) AutoAct(actor);
        }

        /// <summary>Plays a turn for the bot, autoplay or a timed-out player: the ability when charged, else a plain attack on the weakest enemy.</summary>
        void AutoAct(Fighter actor)
        {
            AbilityFile ability;
            string action = "direct_attack";
            if (GameServer.Data.Abilities.TryGetValue(actor.Ability ?? "", out ability) && ability.manaCost <= actor.TurnCost && actor.Ability != "direct_attack")
                action = actor.Ability;
            var target = _players.Where(p => p.Id != actor.OwnerId).SelectMany(p => p.Creatures).Where(f => f.Alive).OrderBy(f => f.Hp).FirstOrDefault();
            Act(actor, action, target == null ? null : target.Id);
        }

        void Act(Fighter actor, string actionId, string targetId)
        {
            var data = GameServer.Data;
            AbilityFile ability;
            if (actionId != actor.Ability || !data.Abilities.TryGetValue(actionId ?? "", out ability) || ability.manaCost > actor.TurnCost)
                ability = data.Abilities["direct_attack"];
            bool usedAbility = ability.id != "direct_attack";

            var own = Owner(actor);
            var allies = own.Creatures.Where(f => f.Alive).ToList();
            var enemies = _players.Where(p => p != own).SelectMany(p => p.Creatures).Where(f => f.Alive).ToList();
            var team = (ability.targetTeam ?? "other").ToLowerInvariant() == "same" ? allies : enemies;
            List<Fighter> targets;
            switch ((ability.targetType ?? "target").ToLowerInvariant())
            {
                case "self": targets = new List<Fighter> { actor }; break;
                case "all": targets = team; break;
                default:
                    var t = team.FirstOrDefault(f => f.Id == targetId) ?? team.OrderBy(f => (float)f.Hp / f.MaxHp).FirstOrDefault();
                    targets = t == null ? new List<Fighter>() : new List<Fighter> { t };
                    break;
            }

            var items = new List<object>();
            foreach (var e in ability.effects ?? new List<EffectFile>())
            {
                var id = (e.effectId ?? "").ToLowerInvariant();
                for (int rep = 0; rep < Math.Max(1, e.repeat); rep++)
                    foreach (var t in targets)
                    {
                        if (!t.Alive) continue;
                        if (id == "damage") items.Add(Hit(actor, own, t, e));
                        else if (id == "heal")
                        {
                            int amount = Math.Max(1, (int)Math.Round(Amount(actor, t, e)));
                            amount = Math.Min(amount, t.MaxHp - t.Hp);
                            t.Hp += amount;
                            items.Add(Turn("heal", t, amount));
                        }
                        else
                        {
                            t.Effects.Add(new EffectRow { uniqueId = J.NewId(8), effectId = id, turns = Math.Max(1, e.turns), value = e.value, targetStat = e.targetStat ?? "" });
                            items.Add(Turn(id, t, (int)e.value));
                        }
                    }
            }

            if (usedAbility) actor.TurnCost -= ability.manaCost;
            actor.TurnCost = Math.Min(actor.TurnCost + 1, 10);
            foreach (var fx in actor.Effects.Where(x => x.effectId != "stun").ToList())
                if (--fx.turns <= 0) actor.Effects.Remove(fx);

            Broadcast("ATTACK_DATA", new { invoker = actor.Id, action = ability.id, items = items });
            AfterAction();
            BroadcastState();
        }

        float Amount(Fighter actor, Fighter target, EffectFile e)
        {
            switch ((e.format ?? "").ToLowerInvariant())
            {
                case "percentageoftarget": return target.MaxHp * e.value;
                case "value": return e.value;
                default: return actor.Damage * (e.value > 0 ? e.value : 1);
            }
        }

        object Hit(Fighter actor, BPlayer own, Fighter t, EffectFile e)
        {
            bool dodge = _rnd.NextDouble() < 0.05;
            bool crit = !dodge && _rnd.NextDouble() < 0.05 + actor.Karma / 40000.0;
            int adv = GameServer.Data.Advantage(actor.Type, t.Type);
            double raw = Amount(actor, t, e);
            if ((e.format ?? "").ToLowerInvariant() != "percentageoftarget" && (e.format ?? "").ToLowerInvariant() != "value") raw -= t.Defense * 0.5;
            raw *= adv > 0 ? 1.5 : adv < 0 ? 0.75 : 1.0;
            if (crit) raw *= 1.5;
            raw *= 0.9 + _rnd.NextDouble() * 0.2;
            int dmg = dodge ? 0 : Math.Max(1, (int)Math.Round(raw));

            bool blocked = false;
            var shield = t.Effects.FirstOrDefault(x => x.effectId == "block_shield" || x.effectId == "shield");
            if (!dodge && shield != null)
            {
                blocked = true;
                dmg = shield.effectId == "block_shield" ? 0 : Math.Max(0, dmg - (shield.value < 1 ? (int)(dmg * shield.value) : (int)shield.value));
                t.Effects.Remove(shield);
            }

            t.Hp = Math.Max(0, t.Hp - dmg);
            bool kill = t.Hp == 0;
            var exp = new List<object>();
            var rewards = new List<ItemRow>();
            if (kill && !own.IsBot)
            {
                int gained = (IsDungeon ? 10 : 15) * t.Level;
                actor.ExpGained += gained;
                exp.Add(new { id = actor.Id, exp = gained });
                if (IsDungeon)
                {
                    var reward = new ItemRow { itemId = GameServer.Data.Config.DUNGEON_REWARDS_CURRENCY_ID.ToString(CultureInfo.InvariantCulture), id = "", amount = 5 * t.Level };
                    rewards.Add(reward);
                    AddReward(own, reward);
                    GameServer.Accounts.Progress(own.Acc, "quest_defeat_enemies");
                }
            }
            return new
            {
                effectId = "damage", target = t.Id, hpLeft = t.Hp, critical = crit, value = dmg, blocked = blocked, dodge = dodge, kill = kill,
                strong = adv > 0, weak = adv < 0, experience = exp, rewards = rewards, spawnedCreatures = new string[0],
            };
        }

        static object Turn(string effectId, Fighter t, int value)
        {
            return new
            {
                effectId = effectId, target = t.Id, hpLeft = t.Hp, critical = false, value = value, blocked = false, dodge = false, kill = false,
                strong = false, weak = false, experience = new object[0], rewards = new object[0], spawnedCreatures = new string[0],
            };
        }

        static void AddReward(BPlayer p, ItemRow r)
        {
            var row = ItemIds.IsCurrency(r.itemId) ? p.Rewards.FirstOrDefault(x => x.itemId == r.itemId) : null;
            if (row == null) p.Rewards.Add(new ItemRow { itemId = r.itemId, id = r.id ?? "", amount = r.amount });
            else row.amount += r.amount;
        }

        void AfterAction()
        {
            var human = _players[0];
            var other = _players[1];
            if (!human.Creatures.Any(f => f.Alive)) { Finish(other, false); return; }
            if (!other.Creatures.Any(f => f.Alive))
            {
                if (IsDungeon && _stage < GameServer.Data.Tiles(_dungeonIndex).Count - 1)
                {
                    _stage++;
                    other.Creatures = Enemies(_stage);
                    _round++;
                    RebuildQueue();
                    StartTurn(GameServer.StageDelayMs);
                    return;
                }
                Finish(human, false);
                return;
            }
            _currentTurn++;
            StartTurn(0);
        }

        // ---------------- end ----------------

        void Finish(BPlayer winner, bool aborted)
        {
            if (Finished) return;
            Finished = true;
            _gameState = "GameFinished";
            _finishedAt = DateTime.UtcNow;
            _nextAutoAt = DateTime.MaxValue;
            var store = GameServer.Accounts;

            foreach (var p in _players.Where(x => !x.IsBot))
            {
                bool won = winner == p;
                var a = p.Acc;
                var rewards = new List<ItemRow>();
                if (IsDungeon)
                {
                    if (!aborted)
                    {
                        rewards.AddRange(p.Rewards);
                        if (won)
                        {
                            var br = GameServer.Data.Bracket(_bracket);
                            int coins = br.secondary != null && br.secondary.Length > 0 ? br.secondary[Math.Clamp(_dungeonIndex, 0, br.secondary.Length - 1)] : 0;
                            int exp = br.exp != null && br.exp.Length > 0 ? br.exp[Math.Clamp(_dungeonIndex, 0, br.exp.Length - 1)] : 0;
                            if (coins > 0) rewards.Add(new ItemRow { itemId = GameServer.Data.Config.DUNGEON_REWARDS_CURRENCY_ID.ToString(CultureInfo.InvariantCulture), id = "", amount = coins });
                            rewards.Add(new ItemRow { itemId = ItemIds.ZeeEgg, id = "egg_" + J.NewId(8), amount = 1 });
                            foreach (var f in p.Creatures) f.ExpGained += exp;
                            store.Progress(a, "quest_win_dungeon");
                        }
                    }
                    else foreach (var f in p.Creatures) f.ExpGained = 0;

                    foreach (var d in a.Dungeons.Where(d => d.difficultyIndex == _bracket && d.dungeonIndex == _dungeonIndex))
                    {
                        d.dungeonStarted = false;
                        if (won && !aborted) d.completed = true;
                    }
                }
                else
                {
                    var opp = Opponent(p);
                    int take = won ? Math.Min(opp.StakeAmount, store.Amount(opp.Acc, ItemIds.TemporaryCurrency)) : 0;
                    if (take > 0 && store.Spend(opp.Acc, ItemIds.TemporaryCurrency, take))
                        rewards.Add(new ItemRow { itemId = ItemIds.TemporaryCurrency, id = "", amount = take });
                }

                // Merge currencies into one row each; eggs stay separate.
                var merged = new List<ItemRow>();
                foreach (var r in rewards)
                {
                    var row = ItemIds.IsCurrency(r.itemId) ? merged.FirstOrDefault(x => x.itemId == r.itemId) : null;
                    if (row == null) merged.Add(new ItemRow { itemId = r.itemId, id = r.id ?? "", amount = r.amount });
                    else row.amount += r.amount;
                }
                foreach (var r in merged) store.Grant(a, r);

                var creatures = new List<object>();
                foreach (var f in p.Creatures)
                {
                    var c = a.Creature(f.Id);
                    if (c != null) c.experience += f.ExpGained;
                    creatures.Add(new { id = f.Id, expGained = f.ExpGained, experience = c != null ? c.experience : f.Experience + f.ExpGained, level = c != null ? c.level : f.Level, evolution = c != null ? c.evolution : f.Evolution });
                }

                // a player who stays while the other leaves wins as usual (the game is aborted for the one who left)
                var result = new { didWin = won, gameAborted = aborted && !won, creatures = creatures, rewards = merged };
                foreach (var s in SessionsOf(p)) Send(s, "GAME_RESULT", result);
            }
            BroadcastState();
        }
    }
}
