// Stand-in for the game's account service: in-memory accounts, tokens, creatures, inventory,
// energy, daily quests, teams and withdrawals, in the JSON shapes of ZeeverseContracts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandInServer
{
    /// <summary>Item ids of the currencies and items (ItemsDatabase itemId strings).</summary>
    public static class ItemIds
    {
        public const string PrimaryCurrency = "1";
        public const string SecondaryCurrency = "2";
        public const string Energy = "3";
        public const string ZeeEgg = "4";
        public const string Experience = "5";
        public const string TemporaryCurrency = "6";

        public static bool IsCurrency(string id) { return id == PrimaryCurrency || id == SecondaryCurrency || id == TemporaryCurrency; }
    }

    // ---- JSON rows (field names are the client's) ----
    public class Passport { public long createdAt; public string[] parents = new string[0]; public string[] children = new string[0]; }
    public class StatsRow { public int speed; public int karma; }
    public class AttrRow { public string stat; public int rarity; }

    /// <summary>CreatureMetadata as the client reads it.</summary>
    public class CreatureRow
    {
        public string id;
        public string visual;
        public string type;
        public int evolution;
        public int level;
        public Passport passport;
        public StatsRow stats;
        public AttrRow[] attributes;
        public int experience;
        public bool isBot;
    }

    public class ItemRow { public string itemId; public string id; public int amount; }
    public class DungeonRow { public int difficultyIndex; public int dungeonIndex; public bool completed; public bool dungeonStarted; }
    public class TeamRow { public string id; public bool isActive; public List<string> creatures = new List<string>(); }
    public class QuestRow { public string id; public string key; public int progress; public int goal; public long claimedAt; public List<ItemRow> rewards = new List<ItemRow>(); }
    public class WithdrawalRow { public string id; public int amount; public string wallet; public string status; public string unlocks_at; public string created_at; }
    public class EnergyRow { public int energy; public long energyRefreshTime; public int regenerationRate; public int maxEnergy; }
    public class AvatarRow { public string id; public int tokenId; public string name; public string image; public string url; }

    internal class Account
    {
        public string Id, Email, Password, Username, Avatar, LobbyCreatureId, LobbyAvatar = "";
        public bool HaveMask;
        public long Earnings;
        public int X, Y, Z;
        public EnergyRow Energy;
        public long LastWithdrawalsCheck;
        public List<CreatureRow> Creatures = new List<CreatureRow>();
        public List<ItemRow> Inventory = new List<ItemRow>();
        public List<DungeonRow> Dungeons = new List<DungeonRow>();
        public List<TeamRow> Teams = new List<TeamRow>();
        public List<QuestRow> Quests = new List<QuestRow>();
        public long QuestsRefreshAt;
        public List<WithdrawalRow> Withdrawals = new List<WithdrawalRow>();
        public List<AvatarRow> Masks = new List<AvatarRow>();
        public bool IsBot;

        public CreatureRow Creature(string id) { return Creatures.FirstOrDefault(c => c.id == id); }

        /// <summary>Creature ids of the active team, only owned ones; the first three creatures when there is none.</summary>
        public List<string> ActiveTeam()
        {
            var t = Teams.FirstOrDefault(x => x.isActive);
            var ids = t == null ? new List<string>() : t.creatures.Where(id => Creature(id) != null).Distinct().ToList();
            if (ids.Count == 0) ids = Creatures.Take(3).Select(c => c.id).ToList();
            return ids;
        }
    }

    internal class AccountStore
    {
        public const int ExpPerLevel = 100;    // experience needed at level L: ExpPerLevel * L
        public const int PricePerLevel = 50;   // upgrade price at level L: PricePerLevel * L
        public const int MaxLevel = 30;
        public const int EnergyRegenSeconds = 300;

        public readonly Dictionary<string, Account> ById = new Dictionary<string, Account>();
        readonly Dictionary<string, Account> _byEmail = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> _access = new Dictionary<string, string>();
        readonly Dictionary<string, string> _refresh = new Dictionary<string, string>();
        readonly Random _rnd = new Random();
        int _maskCounter = 1000;

        public Account ByEmail(string email) { Account a; return email != null && _byEmail.TryGetValue(email.Trim(), out a) ? a : null; }
        public Account ByToken(string token) { string id; return token != null && _access.TryGetValue(token, out id) ? ById[id] : null; }
        public Account ById_(string id) { Account a; return id != null && ById.TryGetValue(id, out a) ? a : null; }

        public object Issue(Account a)
        {
            var access = J.NewId(40);
            var refresh = J.NewId(40);
            _access[access] = a.Id;
            _refresh[refresh] = a.Id;
            return new { id = a.Id, access_token = access, refresh_token = refresh };
        }

        /// <summary>A refresh token is used once: it is replaced by the new pair.</summary>
        public object Refresh(string refreshToken)
        {
            string id;
            if (refreshToken == null || !_refresh.TryGetValue(refreshToken, out id)) return null;
            _refresh.Remove(refreshToken);
            return Issue(ById[id]);
        }

        public Account Create(string email, string password, string username)
        {
            var data = GameServer.Data;
            var a = new Account
            {
                Id = "u_" + J.NewId(10),
                Email = email.Trim(),
                Password = password,
                Username = username.Trim(),
                Energy = new EnergyRow { energy = data.Config.MAX_ENERGY > 0 ? data.Config.MAX_ENERGY : 100, maxEnergy = data.Config.MAX_ENERGY > 0 ? data.Config.MAX_ENERGY : 100, regenerationRate = EnergyRegenSeconds },
            };
            a.Avatar = GameServer.ImagesUrl + "avatar/1.png";

            var zees = data.PlayableZees();
            for (int i = 0; i < 4; i++) a.Creatures.Add(NewCreature(zees[i % zees.Count], i == 2 ? 2 : 1));
            a.LobbyCreatureId = a.Creatures[0].id;

            a.Inventory.Add(new ItemRow { itemId = ItemIds.PrimaryCurrency, id = "", amount = 10 });
            a.Inventory.Add(new ItemRow { itemId = ItemIds.SecondaryCurrency, id = "", amount = 500 });
            a.Inventory.Add(new ItemRow { itemId = ItemIds.TemporaryCurrency, id = "", amount = 200 });

            a.Teams.Add(new TeamRow { id = "t_" + J.NewId(8), isActive = true, creatures = a.Creatures.Take(3).Select(c => c.id).ToList() });

            ById[a.Id] = a;
            _byEmail[a.Email] = a;
            return a;
        }

        /// <summary>A new account owns no mask: a mask is bought. Tests give one with this.</summary>
        public void GiveMask(string email)
        {
            var a = ByEmail(email);
            int token = ++_maskCounter;
            a.HaveMask = true;
            a.Masks.Add(new AvatarRow { id = "mask_" + token, tokenId = token, name = "Mask #" + token, image = GameServer.ImagesUrl + "avatar/mask_" + token + ".png", url = "" });
        }

        public CreatureRow NewCreature(string zeeId, int level)
        {
            var stats = new[] { "hitpoints", "damage", "defense", "speed", "karma" };
            var attrs = new AttrRow[4];
            for (int i = 0; i < 4; i++) attrs[i] = new AttrRow { stat = stats[_rnd.Next(stats.Length)], rarity = _rnd.Next(0, 3) };
            return new CreatureRow
            {
                id = "c_" + J.NewId(10),
                visual = zeeId,
                type = GameServer.Data.Zee(zeeId).type ?? "",
                evolution = 1,
                level = level,
                passport = new Passport { createdAt = J.NowMs() },
                stats = new StatsRow { speed = _rnd.Next(100, 300), karma = 200 },
                attributes = attrs,
                experience = 0,
                isBot = false,
            };
        }

        // ---- profile ----

        public object Profile(Account a)
        {
            Regen(a);
            return new
            {
                haveMask = a.HaveMask,
                id = a.Id,
                username = a.Username,
                avatar = a.Avatar,
                earnings = a.Earnings,
                lobbyCreatureId = a.LobbyCreatureId,
                lobbyAvatar = a.LobbyAvatar ?? "",
                energy = a.Energy,
                creatures = a.Creatures,
                x = a.X,
                y = a.Y,
                z = a.Z,
                inventory = a.Inventory,
                dungeons = a.Dungeons,
            };
        }

        /// <summary>One energy point every regenerationRate seconds up to the maximum; refresh time 0 when full.</summary>
        public void Regen(Account a)
        {
            var e = a.Energy;
            long now = J.NowMs();
            if (e.energy >= e.maxEnergy) { e.energyRefreshTime = 0; return; }
            if (e.energyRefreshTime <= 0) e.energyRefreshTime = now + e.regenerationRate * 1000L;
            while (e.energy < e.maxEnergy && now >= e.energyRefreshTime)
            {
                e.energy++;
                e.energyRefreshTime += e.regenerationRate * 1000L;
            }
            if (e.energy >= e.maxEnergy) e.energyRefreshTime = 0;
        }

        public int Amount(Account a, string itemId) { return a.Inventory.Where(i => i.itemId == itemId).Sum(i => i.amount); }

        /// <summary>Grants an item: currencies stack, eggs are kept one row each, energy goes to the energy bar.</summary>
        public void Grant(Account a, ItemRow item)
        {
            if (item == null || item.amount == 0 && item.itemId != ItemIds.ZeeEgg) return;
            switch (item.itemId)
            {
                case ItemIds.Energy:
                    Regen(a);
                    a.Energy.energy += item.amount;
                    Regen(a);
                    return;
                case ItemIds.Experience:
                    return;
                case ItemIds.ZeeEgg:
                    a.Inventory.Add(new ItemRow { itemId = item.itemId, id = string.IsNullOrEmpty(item.id) ? "egg_" + J.NewId(8) : item.id, amount = Math.Max(1, item.amount) });
                    return;
            }
            var row = a.Inventory.FirstOrDefault(i => i.itemId == item.itemId);
            if (row == null) a.Inventory.Add(new ItemRow { itemId = item.itemId, id = "", amount = item.amount });
            else row.amount += item.amount;
            if (item.itemId == ItemIds.SecondaryCurrency && item.amount > 0) a.Earnings += item.amount;
        }

        public bool Spend(Account a, string itemId, int amount)
        {
            var row = a.Inventory.FirstOrDefault(i => i.itemId == itemId);
            if (row == null || row.amount < amount) return false;
            row.amount -= amount;
            return true;
        }

        public void SetCurrency(Account a, string itemId, int amount)
        {
            var row = a.Inventory.FirstOrDefault(i => i.itemId == itemId);
            if (row == null) a.Inventory.Add(new ItemRow { itemId = itemId, id = "", amount = amount });
            else row.amount = amount;
        }

        // ---- daily quests ----

        public static long NextMidnightMs()
        {
            var now = DateTimeOffset.UtcNow;
            return new DateTimeOffset(now.UtcDateTime.Date.AddDays(1), TimeSpan.Zero).ToUnixTimeMilliseconds();
        }

        public void EnsureQuests(Account a)
        {
            if (a.Quests.Count > 0 && J.NowMs() < a.QuestsRefreshAt) return;
            a.QuestsRefreshAt = NextMidnightMs();
            a.Quests = new List<QuestRow>
            {
                new QuestRow { id = "q_" + J.NewId(8), key = "quest_win_dungeon", goal = 1, rewards = new List<ItemRow> { new ItemRow { itemId = ItemIds.SecondaryCurrency, id = "", amount = 50 } } },
                new QuestRow { id = "q_" + J.NewId(8), key = "quest_defeat_enemies", goal = 5, rewards = new List<ItemRow> { new ItemRow { itemId = ItemIds.Energy, id = "", amount = 10 } } },
                new QuestRow { id = "q_" + J.NewId(8), key = "quest_send_chat", goal = 3, rewards = new List<ItemRow> { new ItemRow { itemId = ItemIds.PrimaryCurrency, id = "", amount = 5 } } },
            };
        }

        public void Progress(Account a, string key, int amount = 1)
        {
            if (a == null || a.IsBot) return;
            EnsureQuests(a);
            foreach (var q in a.Quests.Where(q => q.key == key && q.claimedAt == 0))
                q.progress = Math.Min(q.goal, q.progress + amount);
        }

        // ---- withdrawals ----

        public void UpdateWithdrawals(Account a)
        {
            var now = DateTime.UtcNow;
            foreach (var w in a.Withdrawals.Where(w => w.status == "pending"))
            {
                DateTime unlocks;
                if (DateTime.TryParse(w.unlocks_at, null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out unlocks) && now >= unlocks)
                    w.status = "completed";
            }
        }
    }
}
