// Stand-in for the game's real-time server: matchmaking over HTTP and room sockets over WebSocket, in JSON.
//   POST /matchmake/{joinOrCreate|join|create|joinById|reconnect}/{room name or id}, body: the join options
//     -> {roomId, sessionId, name}; a refusal -> non-2xx {code, message}.
//   WebSocket /rooms/{roomId}?sessionId=...: the client sends {type, data}; the server sends
//     {kind:"state", state} (the whole room state, first on join and after each change),
//     {kind:"message", type, data} and {kind:"error", code, message}.
//   Close codes: 1000 left or room closed, 1001 server stopping, 4100 logged in elsewhere, 4212 session expired.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    /// <summary>One socket; frames go out through a queue so room code never waits on the network.</summary>
    internal class Conn
    {
        readonly WebSocket _ws;
        readonly Channel<(string text, int code, string reason)> _out = Channel.CreateUnbounded<(string, int, string)>();
        bool _closing;

        /// <summary>Set when the server closed this socket on purpose (kick, replace): no drop handling then.</summary>
        public bool ServerClosed;

        public Conn(WebSocket ws) { _ws = ws; }

        public void Send(string text)
        {
            if (!_closing) _out.Writer.TryWrite((text, 0, null));
        }

        public void Close(int code, string reason, bool byServer = true)
        {
            if (_closing) return;
            _closing = true;
            if (byServer) ServerClosed = true;
            _out.Writer.TryWrite((null, code, reason ?? ""));
            _out.Writer.TryComplete();
            if (byServer)
            {
                var ws = _ws;
                Task.Delay(3000).ContinueWith(_ => { try { if (ws.State != WebSocketState.Closed) ws.Abort(); } catch { } });
            }
        }

        public async Task WriterLoop()
        {
            try
            {
                while (await _out.Reader.WaitToReadAsync())
                {
                    while (_out.Reader.TryRead(out var o))
                    {
                        if (o.text != null)
                        {
                            var bytes = Encoding.UTF8.GetBytes(o.text);
                            await _ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
                        }
                        else
                        {
                            if (_ws.State == WebSocketState.Open || _ws.State == WebSocketState.CloseReceived)
                                await _ws.CloseOutputAsync((WebSocketCloseStatus)o.code, o.reason, CancellationToken.None);
                            return;
                        }
                    }
                }
            }
            catch (Exception) { }
        }
    }

    internal class Session
    {
        public string Id;
        public Account Acc;
        public Room Room;
        public Conn Conn;
        /// <summary>When the socket went away (or the seat was made, before the first connect).</summary>
        public DateTime DroppedAt = DateTime.UtcNow;
        public bool Connected { get { return Conn != null; } }
    }

    internal abstract class Room
    {
        public string Id;
        public string Name;
        public bool Closed;
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();

        public abstract object BuildState();
        public virtual void OnJoin(Session s) { }
        public virtual void OnMessage(Session s, string type, JsonElement data) { }
        public virtual void OnLeave(Session s, bool consented) { }
        public virtual void Tick(DateTime now) { }

        public Session NewSession(Account a)
        {
            var s = new Session { Id = J.NewId(9), Acc = a, Room = this };
            Sessions[s.Id] = s;
            return s;
        }

        /// <summary>Other sessions of the same account: closed with 4100 (logged in elsewhere) and dropped.</summary>
        protected List<Session> KickOtherSessions(Session keep)
        {
            var others = Sessions.Values.Where(x => x != keep && x.Acc.Id == keep.Acc.Id).ToList();
            foreach (var o in others)
            {
                o.Conn?.Close(4100, "Logged in elsewhere");
                o.Conn = null;
                Sessions.Remove(o.Id);
            }
            return others;
        }

        /// <summary>
        /// Each state frame carries the whole state as JSON. A Colyseus server sends its
        /// schema-encoded binary state in full only on join, and after that it sends patches.
        /// </summary>
        string StateFrame() { return J.Ser(new { kind = "state", state = BuildState() }); }

        public void SendState(Session s) { s.Conn?.Send(StateFrame()); }

        public void BroadcastState()
        {
            var f = StateFrame();
            foreach (var s in Sessions.Values) s.Conn?.Send(f);
        }

        public void Send(Session s, object type, object data) { s.Conn?.Send(J.Ser(new { kind = "message", type = type, data = data })); }

        public void Broadcast(object type, object data)
        {
            var f = J.Ser(new { kind = "message", type = type, data = data });
            foreach (var s in Sessions.Values) s.Conn?.Send(f);
        }

        public void SendError(Session s, int code, string message) { s.Conn?.Send(J.Ser(new { kind = "error", code = code, message = message })); }
    }

    internal static class Rooms
    {
        public static readonly Dictionary<string, Room> All = new Dictionary<string, Room>();
        static LobbyRoom _lobby;

        public static void Reset()
        {
            foreach (var r in All.Values)
                foreach (var s in r.Sessions.Values) s.Conn?.Close(1001, "Server stopping");
            All.Clear();
            _lobby = null;
        }

        public static LobbyRoom Lobby
        {
            get
            {
                if (_lobby == null || _lobby.Closed)
                {
                    _lobby = new LobbyRoom { Id = "lobby_" + J.NewId(6), Name = "lobby" };
                    All[_lobby.Id] = _lobby;
                }
                return _lobby;
            }
        }

        public static void Add(Room r) { All[r.Id] = r; }

        public static void Tick()
        {
            lock (GameServer.Gate)
            {
                var now = DateTime.UtcNow;
                foreach (var r in All.Values.ToList())
                {
                    try { r.Tick(now); }
                    catch (Exception e) { Console.Error.WriteLine("[server] room " + r.Id + " tick: " + e); }
                    if (r.Closed)
                    {
                        foreach (var s in r.Sessions.Values) s.Conn?.Close(1000, "Room closed");
                        All.Remove(r.Id);
                    }
                }
            }
        }

        // POST /matchmake/{action}/{name}
        public static async Task Matchmake(HttpContext ctx)
        {
            var action = ctx.Request.RouteValues["action"] as string ?? "";
            var name = ctx.Request.RouteValues["name"] as string ?? "";
            var options = J.Obj(await J.Body(ctx));
            Reply reply;
            try
            {
                lock (GameServer.Gate) reply = Match(action, name, options);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[server] matchmake " + action + "/" + name + ": " + e);
                reply = Reply.Room(500, 4500, "Matchmaking failed");
            }
            await J.Write(ctx, reply);
        }

        static Reply Joined(Session s) { return Reply.Ok(new { roomId = s.Room.Id, sessionId = s.Id, name = s.Room.Name }); }

        static Reply Match(string action, string name, JsonObject options)
        {
            if (action == "reconnect")
            {
                Room room;
                if (!All.TryGetValue(name, out room) || room.Closed) return Reply.Room(404, 4212, "Room not found: " + name);
                Session s;
                var sessionId = J.Str(options, "sessionId");
                if (sessionId == null || !room.Sessions.TryGetValue(sessionId, out s)) return Reply.Room(404, 4212, "Session expired: " + sessionId);
                if (s.Conn != null) { s.Conn.Close(1000, "Replaced by reconnect"); s.Conn = null; }
                return Joined(s);
            }

            var acc = GameServer.Accounts.ByToken(J.Str(options, "access_token"));
            if (acc == null) return Reply.Room(401, 4215, "Invalid access token");

            if (action == "joinOrCreate" || action == "join" || action == "create")
            {
                if (name == "lobby") return Joined(Lobby.NewSession(acc));
                if (name == "battle_dungeon")
                {
                    var existing = All.Values.OfType<BattleRoom>().FirstOrDefault(r => r.IsDungeon && !r.Closed && !r.Finished && r.HasAccount(acc.Id));
                    if (existing != null) return Joined(existing.NewSession(acc));
                    GameServer.Accounts.Regen(acc);
                    if (acc.Energy.energy < GameServer.Data.Config.ENERGY_PER_DUNGEON) return Reply.Room(400, 4003, "Not enough energy");
                    var room = BattleRoom.CreateDungeon(acc, J.Int(options, "bracketIndex"), J.Int(options, "dungeonIndex"), J.Bool(options, "autoBattle"));
                    Add(room);
                    return Joined(room.NewSession(acc));
                }
                return Reply.Room(404, 4210, "No room type named " + name);
            }

            if (action == "joinById")
            {
                Room room;
                if (!All.TryGetValue(name, out room) || room.Closed) return Reply.Room(404, 4212, "Room not found: " + name);
                if (room is BattleRoom b && (!b.HasAccount(acc.Id) || b.Finished)) return Reply.Room(403, 4213, "You are not a player of this room");
                return Joined(room.NewSession(acc));
            }
            return Reply.Room(404, 4210, "Unknown matchmaking action " + action);
        }

        // GET /rooms/{roomId}?sessionId=...  (WebSocket)
        public static async Task Socket(HttpContext ctx)
        {
            if (!ctx.WebSockets.IsWebSocketRequest)
            {
                await J.Write(ctx, Reply.Err(400, "WebSocket expected"));
                return;
            }
            var roomId = ctx.Request.RouteValues["roomId"] as string ?? "";
            var sessionId = ctx.Request.Query["sessionId"].ToString();
            Room room = null;
            Session session = null;
            lock (GameServer.Gate)
            {
                if (All.TryGetValue(roomId, out room) && !room.Closed) room.Sessions.TryGetValue(sessionId, out session);
            }
            if (session == null)
            {
                await J.Write(ctx, Reply.Room(404, 4212, "Unknown room or session"));
                return;
            }

            var ws = await ctx.WebSockets.AcceptWebSocketAsync();
            var conn = new Conn(ws);
            var writer = conn.WriterLoop();
            lock (GameServer.Gate)
            {
                if (room.Closed || !room.Sessions.ContainsKey(session.Id))
                {
                    conn.Close(4212, "Session expired");
                }
                else
                {
                    if (session.Conn != null) session.Conn.Close(1000, "Replaced");
                    session.Conn = conn;
                    try { room.OnJoin(session); }
                    catch (Exception e) { Console.Error.WriteLine("[server] join " + room.Id + ": " + e); }
                }
            }

            int closeCode = 1006;
            var buffer = new byte[16 * 1024];
            var message = new MemoryStream();
            try
            {
                while (ws.State == WebSocketState.Open)
                {
                    var r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        closeCode = r.CloseStatus.HasValue ? (int)r.CloseStatus.Value : 1005;
                        break;
                    }
                    message.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    var text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                    message.SetLength(0);
                    Dispatch(room, session, conn, text);
                }
            }
            catch (Exception) { }

            lock (GameServer.Gate)
            {
                if (session.Conn == conn)
                {
                    session.Conn = null;
                    session.DroppedAt = DateTime.UtcNow;
                    if (!conn.ServerClosed)
                    {
                        try { room.OnLeave(session, closeCode == 1000); }
                        catch (Exception e) { Console.Error.WriteLine("[server] leave " + room.Id + ": " + e); }
                    }
                }
            }
            conn.Close(closeCode == 1005 || closeCode == 1006 ? 1000 : closeCode, "", false);
            await Task.WhenAny(writer, Task.Delay(2000));
        }

        static void Dispatch(Room room, Session session, Conn conn, string text)
        {
            string type;
            JsonElement data = default;
            try
            {
                using (var doc = JsonDocument.Parse(text))
                {
                    var root = doc.RootElement;
                    if (root.ValueKind != JsonValueKind.Object) return;
                    JsonElement t;
                    if (!root.TryGetProperty("type", out t)) return;
                    type = t.ValueKind == JsonValueKind.String ? t.GetString() : t.GetRawText();
                    JsonElement d;
                    if (root.TryGetProperty("data", out d)) data = d.Clone();
                }
            }
            catch (JsonException) { return; }

            lock (GameServer.Gate)
            {
                if (session.Conn != conn || room.Closed) return;
                try { room.OnMessage(session, type, data); }
                catch (Exception e) { Console.Error.WriteLine("[server] room " + room.Id + " " + type + ": " + e); }
            }
        }
    }
}
