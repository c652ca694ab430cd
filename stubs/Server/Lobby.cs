// Stand-in for the game's "lobby" room: one shared LobbyState (players keyed by session id, chat,
// cart), emoji/animation broadcasts, profile updates and duel challenges that open a duel room.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace StandInServer
{
    internal class ChatRow
    {
        public string id;
        public string playerId;
        public string time;
        public string message;
        public ChatMeta meta;
    }

    internal class ChatMeta { public string name; }

    internal class LobbyRoom : Room
    {
        public const int ChatHistory = 50;
        public const float CartSpeed = 0.02f;   // path fraction per second: one loop in 50 s

        class LPlayer
        {
            public Account Acc;
            public float X, Y, Z;
            public bool InCart;
            public List<string> Team;
            public DateTime LastActive = DateTime.UtcNow;
        }

        class Invite { public string Id, From, To; }

        readonly Dictionary<string, LPlayer> _players = new Dictionary<string, LPlayer>();
        readonly List<ChatRow> _chat = new List<ChatRow>();
        readonly Dictionary<string, Invite> _invites = new Dictionary<string, Invite>();
        readonly DateTime _cartStart = DateTime.UtcNow;
        DateTime _nextCartSync = DateTime.UtcNow;
        bool _dirty;

        float CartPosition(DateTime now) { return (float)(((now - _cartStart).TotalSeconds * CartSpeed) % 1.0); }

        public override object BuildState()
        {
            return new
            {
                players = _players.ToDictionary(kv => kv.Key, kv => PlayerState(kv.Value)),
                chat = _chat,
                cartPosition = CartPosition(DateTime.UtcNow),
                cartSpeed = CartSpeed,
            };
        }

        static object PlayerState(LPlayer p)
        {
            var a = p.Acc;
            return new
            {
                id = a.Id,
                username = a.Username,
                lobbyCreatureId = a.LobbyCreatureId ?? "",
                lobbyAvatar = a.LobbyAvatar ?? "",
                isInCart = p.InCart,
                x = p.X,
                y = p.Y,
                z = p.Z,
                haveMask = a.HaveMask,
                creatures = a.Creatures.Select(c => new
                {
                    id = c.id,
                    name = c.visual,
                    visual = c.visual,
                    type = c.type ?? "",
                    evolution = Math.Clamp(c.evolution, 0, 65535),
                    level = Math.Clamp(c.level, 0, 65535),
                    experience = Math.Max(0, c.experience),
                    stats = new { speed = Math.Clamp(c.stats.speed, 0, 65535), karma = Math.Clamp(c.stats.karma, 0, 65535) },
                    attributes = (c.attributes ?? new AttrRow[0]).Where(x => x != null).Select(x => new { stat = x.stat, rarity = x.rarity }).ToList(),
                }).ToList(),
                team = p.Team ?? a.ActiveTeam(),
            };
        }

        Session SessionOf(string accountId)
        {
            return Sessions.Values.FirstOrDefault(s => s.Connected && s.Acc.Id == accountId && _players.ContainsKey(s.Id));
        }

        public override void OnJoin(Session s)
        {
            foreach (var old in KickOtherSessions(s)) RemovePlayer(old.Id);
            var a = s.Acc;
            _players[s.Id] = new LPlayer { Acc = a, X = a.X, Y = a.Y, Z = a.Z };
            BroadcastState();
        }

        void RemovePlayer(string sessionId)
        {
            LPlayer p;
            if (!_players.TryGetValue(sessionId, out p)) return;
            p.Acc.X = (int)Math.Round(p.X);
            p.Acc.Y = (int)Math.Round(p.Y);
            p.Acc.Z = (int)Math.Round(p.Z);
            _players.Remove(sessionId);
            foreach (var inv in _invites.Values.Where(i => i.From == p.Acc.Id || i.To == p.Acc.Id).ToList()) _invites.Remove(inv.Id);
            _dirty = true;
        }

        public override void OnLeave(Session s, bool consented)
        {
            RemovePlayer(s.Id);
            Sessions.Remove(s.Id);
            BroadcastState();
        }

        public override void OnMessage(Session s, string type, JsonElement data)
        {
            LPlayer p;
            if (!_players.TryGetValue(s.Id, out p)) return;
            p.LastActive = DateTime.UtcNow;
            var a = s.Acc;

            switch (type)
            {
                case "ON_MOVE":
                {
                    var o = J.DataObj(data);
                    p.X = J.Float(o, "x", p.X);
                    p.Y = J.Float(o, "y", p.Y);
                    p.Z = J.Float(o, "z", p.Z);
                    _dirty = true;
                    break;
                }
                case "ON_ENTER_CART": p.InCart = true; BroadcastState(); break;
                case "ON_LEAVE_CART": p.InCart = false; BroadcastState(); break;
                case "CHAT_MESSAGE":
                {
                    var text = J.Text(data).Trim();
                    if (text.Length == 0) return;
                    if (text.Length > 300) text = text.Substring(0, 300);
                    AddChat(_chat, a, text);
                    GameServer.Accounts.Progress(a, "quest_send_chat");
                    BroadcastState();
                    break;
                }
                case "SHOW_EMOJI":
                case "SHOW_ANIMATION":
                    Broadcast(type, new { id = a.Id, value = J.Text(data) });
                    break;
                case "UPDATE_PROFILE":
                {
                    var o = J.DataObj(data);
                    var name = (J.Str(o, "username") ?? "").Trim();
                    if (name.Length >= 3) a.Username = name;
                    var cid = J.Str(o, "lobbyCreatureId");
                    if (cid != null && a.Creature(cid) != null) a.LobbyCreatureId = cid;
                    BroadcastState();
                    break;
                }
                case "UPDATE_LOBBY_AVATAR":
                    a.LobbyAvatar = J.Str(J.DataObj(data), "lobbyAvatar") ?? "";
                    BroadcastState();
                    break;
                case "TEAM_DATA_UPDATED":
                    p.Team = J.DataStrList(data).Where(id => a.Creature(id) != null).ToList();
                    BroadcastState();
                    break;
                case "CHALLENGE_PLAYER":
                {
                    var targetId = J.Text(data);
                    var target = SessionOf(targetId);
                    if (target == null || targetId == a.Id)
                    {
                        SendError(s, 4404, "Player is not in the lobby");
                        return;
                    }
                    var inv = new Invite { Id = "inv_" + J.NewId(8), From = a.Id, To = targetId };
                    _invites[inv.Id] = inv;
                    var payload = new { id = inv.Id, from = inv.From, to = inv.To };
                    Send(s, "CHALLENGE_INVITE", payload);
                    Send(target, "CHALLENGE_INVITE", payload);
                    break;
                }
                case "RESPOND_CHALLENGE":
                {
                    var o = J.DataObj(data);
                    Invite inv;
                    var inviteId = J.Str(o, "inviteId") ?? "";
                    if (!_invites.TryGetValue(inviteId, out inv) || inv.To != a.Id)
                    {
                        SendError(s, 4404, "No such invitation");
                        return;
                    }
                    _invites.Remove(inv.Id);
                    var from = SessionOf(inv.From);
                    bool accept = J.Str(o, "status") == "accept" && from != null;
                    string roomId = "";
                    if (accept)
                    {
                        var duel = BattleRoom.CreateDuel(from.Acc, a);
                        Rooms.Add(duel);
                        roomId = duel.Id;
                    }
                    var payload = new { id = inv.Id, status = accept ? "accept" : "decline", playerId = a.Id, roomId = roomId };
                    Send(s, "CHALLENGE_RESPONSE", payload);
                    if (from != null) Send(from, "CHALLENGE_RESPONSE", payload);
                    break;
                }
            }
        }

        public static void AddChat(List<ChatRow> chat, Account a, string text)
        {
            chat.Add(new ChatRow
            {
                id = "m_" + J.NewId(8),
                playerId = a == null ? "" : a.Id,
                time = J.NowMs().ToString(System.Globalization.CultureInfo.InvariantCulture),
                message = text,
                meta = new ChatMeta { name = a == null ? "" : a.Username },
            });
            while (chat.Count > ChatHistory) chat.RemoveAt(0);
        }

        public override void Tick(DateTime now)
        {
            // Seats made by matchmaking but never connected.
            foreach (var s in Sessions.Values.Where(x => !x.Connected && (now - x.DroppedAt).TotalSeconds > GameServer.ReconnectSeconds).ToList())
            {
                RemovePlayer(s.Id);
                Sessions.Remove(s.Id);
            }
            // Inactivity: close with 4700.
            foreach (var kv in _players.ToList())
            {
                if ((now - kv.Value.LastActive).TotalSeconds <= GameServer.LobbyInactivitySeconds) continue;
                Session s;
                if (Sessions.TryGetValue(kv.Key, out s))
                {
                    s.Conn?.Close(4700, "Inactivity");
                    s.Conn = null;
                    Sessions.Remove(s.Id);
                }
                RemovePlayer(kv.Key);
            }
            if (_players.Count > 0 && now >= _nextCartSync)
            {
                _nextCartSync = now.AddSeconds(5);
                _dirty = true;
            }
            if (_dirty)
            {
                _dirty = false;
                BroadcastState();
            }
        }
    }
}
