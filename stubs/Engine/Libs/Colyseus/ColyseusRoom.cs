// Stand-in for the Colyseus Unity SDK's ColyseusRoom<T> / ColyseusConnection: one room over a WebSocket speaking the
// JSON room protocol of the stand-in server (its frames are in the header of stubs/Server/Rooms.cs). Every callback runs on the engine loop thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Colyseus
{
    /// <summary>The room's socket as the game sees it.</summary>
    public class ColyseusConnection
    {
        /// <summary>
        /// Room traffic here is JSON text frames, and state frames are written into the schema
        /// objects by field name; the Colyseus SDK exchanges binary frames and applies encoded
        /// state patches instead.
        /// </summary>
        internal readonly ClientWebSocket Socket = new ClientWebSocket();

        public bool IsOpen { get { return Socket.State == WebSocketState.Open; } }
    }

    public class ColyseusRoom<T> where T : Colyseus.Schema.Schema
    {
        public string Id;
        public string Name;
        public string SessionId;
        public T State;
        public ColyseusConnection colyseusConnection;

        /// <summary>Raised after each state frame has been written into State (isFirstState on the first one).</summary>
        public event Action<T, bool> OnStateChange;
        /// <summary>Raised once when the socket closes, with the close code (1000 consented, 4000 not, server codes...).</summary>
        public event Action<int> OnLeave;
        public event Action<int, string> OnError;

        private readonly Dictionary<string, Action<JToken>> _handlers = new Dictionary<string, Action<JToken>>();
        private readonly HashSet<string> _warnedTypes = new HashSet<string>();
        private readonly ConcurrentQueue<Action> _incoming = new ConcurrentQueue<Action>();
        private readonly Channel<string> _outgoing = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private int _pumpScheduled;
        private volatile bool _joined;
        private int _framesUntilDispatch = 2;
        private bool _receivedFirstState;
        private bool _left;
        private int _clientCloseCode;
        private readonly TaskCompletionSource<bool> _closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal ColyseusRoom(string name, string id, string sessionId)
        {
            Name = name;
            Id = id;
            SessionId = sessionId;
            State = (T)Activator.CreateInstance(typeof(T));
            colyseusConnection = new ColyseusConnection();
        }

        internal async Task ConnectAsync(Uri uri)
        {
            await colyseusConnection.Socket.ConnectAsync(uri, CancellationToken.None).ConfigureAwait(false);
            _ = Task.Run(ReceiveLoop);
            _ = Task.Run(SendLoop);
        }

        /// <summary>Called on the loop thread right after the join task completed: incoming frames are dispatched
        /// from a couple of frames later, so the code awaiting the join has attached its handlers first.</summary>
        internal void MarkJoined()
        {
            _joined = true;
            SchedulePump();
        }

        public void Send(string type)
        {
            Send(type, null);
        }

        /// <summary>
        /// Returns void here and drops the message with a warning when the socket is not open; the
        /// Colyseus SDK's Send returns a Task.
        /// </summary>
        public void Send(string type, object message)
        {
            Enqueue(JsonConvert.SerializeObject(type), message);
        }

        private void Enqueue(string typeJson, object message)
        {
            if (!colyseusConnection.IsOpen)
            {
                Debug.LogWarning("Colyseus: room " + Id + " is not open; message " + typeJson + " dropped");
                return;
            }
            string data = message == null ? "null" : JsonConvert.SerializeObject(message);
            _outgoing.Writer.TryWrite("{\"type\":" + typeJson + ",\"data\":" + data + "}");
        }

        /// <summary>Registers the handler for a string message type (a later call replaces it).</summary>
        public void OnMessage<M>(string type, Action<M> handler)
        {
            _handlers["s:" + type] = data => handler(ConvertMessage<M>(data));
        }

        /// <summary>Registers the handler for a numeric message type (0 = pong).</summary>
        public void OnMessage<M>(byte type, Action<M> handler)
        {
            _handlers["n:" + type] = data => handler(ConvertMessage<M>(data));
        }

        /// <summary>Closes the room: code 1000 when consented (clean), 4000 otherwise. OnLeave follows.</summary>
        public async Task Leave(bool clean = true)
        {
            int code = clean ? 1000 : 4000;
            var socket = colyseusConnection.Socket;
            if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
            {
                _clientCloseCode = code;
                try
                {
                    await socket.CloseOutputAsync((WebSocketCloseStatus)code, clean ? "consented" : "left", CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // the receive loop reports the close
                }
                await Task.WhenAny(_closed.Task, Task.Delay(3000)).ConfigureAwait(false);
                if (!_closed.Task.IsCompleted)
                {
                    _cts.Cancel();
                    try { socket.Abort(); } catch (Exception) { }
                }
            }
        }

        private static M ConvertMessage<M>(JToken data)
        {
            if (typeof(M) == typeof(string))
            {
                if (data == null || data.Type == JTokenType.Null) return default(M);
                object s = data.Type == JTokenType.String ? (string)data : data.ToString(Formatting.None);
                return (M)s;
            }
            if (data == null || data.Type == JTokenType.Null || data.Type == JTokenType.Undefined)
            {
                if (!typeof(M).IsValueType && typeof(M) != typeof(object) && typeof(M).GetConstructor(Type.EmptyTypes) != null)
                {
                    return (M)Activator.CreateInstance(typeof(M));
                }
                return default(M);
            }
            if (typeof(M) == typeof(object)) return (M)(object)data;
            if (data.Type == JTokenType.String && !typeof(M).IsPrimitive && typeof(M) != typeof(string))
            {
                var text = (string)data;
                var trimmed = text.TrimStart();
                if (trimmed.StartsWith("{") || trimmed.StartsWith("["))
                {
                    return JsonConvert.DeserializeObject<M>(text);
                }
            }
            return data.ToObject<M>();
        }

        private async Task SendLoop()
        {
            var socket = colyseusConnection.Socket;
            try
            {
                while (await _outgoing.Reader.WaitToReadAsync(_cts.Token).ConfigureAwait(false))
                {
                    string text;
                    while (_outgoing.Reader.TryRead(out text))
                    {
                        if (socket.State != WebSocketState.Open) continue;
                        var bytes = Encoding.UTF8.GetBytes(text);
                        await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, _cts.Token).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception)
            {
                // closing; the receive loop reports it
            }
        }

        private async Task ReceiveLoop()
        {
            var socket = colyseusConnection.Socket;
            var buffer = new byte[64 * 1024];
            int closeCode = 1006;
            try
            {
                while (true)
                {
                    using (var ms = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), _cts.Token).ConfigureAwait(false);
                            if (result.MessageType == WebSocketMessageType.Close) break;
                            ms.Write(buffer, 0, result.Count);
                        } while (!result.EndOfMessage);

                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            closeCode = result.CloseStatus.HasValue ? (int)result.CloseStatus.Value : 1005;
                            if (socket.State == WebSocketState.CloseReceived)
                            {
                                try
                                {
                                    await socket.CloseOutputAsync(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                                }
                                catch (Exception) { }
                            }
                            break;
                        }
                        HandleFrame(Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length));
                    }
                }
            }
            catch (Exception)
            {
                closeCode = 1006;
            }
            if (_clientCloseCode != 0) closeCode = _clientCloseCode;
            int code = closeCode;
            _cts.Cancel();
            _closed.TrySetResult(true);
            _incoming.Enqueue(() => RaiseLeave(code));
            SchedulePump();
        }

        private void HandleFrame(string text)
        {
            JObject frame;
            try
            {
                frame = JObject.Parse(text);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Colyseus: bad frame " + e.Message);
                return;
            }
            string kind = (string)frame["kind"];
            switch (kind)
            {
                case "state":
                    {
                        var state = frame["state"] as JObject ?? new JObject();
                        _incoming.Enqueue(() => ApplyState(state));
                        break;
                    }
                case "message":
                    {
                        var type = frame["type"];
                        var data = frame["data"];
                        string key = type != null && (type.Type == JTokenType.Integer || type.Type == JTokenType.Float)
                            ? "n:" + (int)(double)type
                            : "s:" + (string)type;
                        _incoming.Enqueue(() => DispatchMessage(key, data));
                        break;
                    }
                case "error":
                    {
                        int code = frame["code"] != null && frame["code"].Type != JTokenType.Null ? (int)frame["code"] : 0;
                        string message = (string)frame["message"];
                        _incoming.Enqueue(() => Colyseus.Schema.SchemaDecoder.Safe(() => OnError?.Invoke(code, message)));
                        break;
                    }
                default:
                    Debug.LogWarning("Colyseus: unknown frame kind " + kind);
                    return;
            }
            SchedulePump();
        }

        private void SchedulePump()
        {
            if (Interlocked.Exchange(ref _pumpScheduled, 1) == 0)
            {
                EngineLoop.Post(Pump);
            }
        }

        private void Pump()
        {
            Interlocked.Exchange(ref _pumpScheduled, 0);
            if (!_joined) return; // MarkJoined schedules again
            if (_framesUntilDispatch > 0)
            {
                _framesUntilDispatch--;
                SchedulePump();
                return;
            }
            Action action;
            while (!_left && _incoming.TryDequeue(out action))
            {
                action();
            }
        }

        private void ApplyState(JObject json)
        {
            bool isFirst = !_receivedFirstState;
            _receivedFirstState = true;
            var callbacks = new List<Action>();
            try
            {
                Colyseus.Schema.SchemaDecoder.ApplySchema(State, json, isFirst, callbacks);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            foreach (var callback in callbacks) callback();
            Colyseus.Schema.SchemaDecoder.Safe(() => OnStateChange?.Invoke(State, isFirst));
        }

        private void DispatchMessage(string key, JToken data)
        {
            Action<JToken> handler;
            if (_handlers.TryGetValue(key, out handler))
            {
                Colyseus.Schema.SchemaDecoder.Safe(() => handler(data));
            }
            else if (_warnedTypes.Add(key))
            {
                Debug.LogWarning("Colyseus: onMessage() not registered for type '" + key.Substring(2) + "' in room " + Name);
            }
        }

        private void RaiseLeave(int code)
        {
            if (_left) return;
            _left = true;
            Colyseus.Schema.SchemaDecoder.Safe(() => OnLeave?.Invoke(code));
        }
    }
}
