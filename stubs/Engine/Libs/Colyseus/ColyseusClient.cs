// Stand-in for the Colyseus Unity SDK's ColyseusClient: HTTP matchmaking (joinOrCreate / joinById / reconnect) against
// the stand-in server, then a WebSocket room (protocol in the header of stubs/Server/Rooms.cs). The returned task completes on the engine loop thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Colyseus
{
    /// <summary>Thrown by the join calls when the server refuses the seat (non-2xx answer) or cannot be reached.</summary>
    public class MatchMakeException : Exception
    {
        /// <summary>
        /// Carries only a message in this stub; the Colyseus SDK's exception also records the
        /// server's numeric error code.
        /// </summary>
        public MatchMakeException(string message) : base(message) { }
    }

    public class ColyseusClient
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        public string Endpoint;

        public ColyseusClient(string endpoint)
        {
            Endpoint = (endpoint ?? "").TrimEnd('/');
        }

        public Task<ColyseusRoom<T>> JoinOrCreate<T>(string roomName, Dictionary<string, object> options = null) where T : Colyseus.Schema.Schema
        {
            return Connect<T>("joinOrCreate/" + Uri.EscapeDataString(roomName), options ?? new Dictionary<string, object>());
        }

        public Task<ColyseusRoom<T>> JoinById<T>(string roomId, Dictionary<string, object> options = null) where T : Colyseus.Schema.Schema
        {
            return Connect<T>("joinById/" + Uri.EscapeDataString(roomId ?? ""), options ?? new Dictionary<string, object>());
        }

        public Task<ColyseusRoom<T>> Reconnect<T>(string roomId, string sessionId) where T : Colyseus.Schema.Schema
        {
            return Connect<T>("reconnect/" + Uri.EscapeDataString(roomId ?? ""), new Dictionary<string, object> { { "sessionId", sessionId } });
        }

        private string HttpBase
        {
            get
            {
                if (Endpoint.StartsWith("wss://", StringComparison.OrdinalIgnoreCase)) return "https://" + Endpoint.Substring(6);
                if (Endpoint.StartsWith("ws://", StringComparison.OrdinalIgnoreCase)) return "http://" + Endpoint.Substring(5);
                return Endpoint;
            }
        }

        private Task<ColyseusRoom<T>> Connect<T>(string path, Dictionary<string, object> body) where T : Colyseus.Schema.Schema
        {
            var tcs = new TaskCompletionSource<ColyseusRoom<T>>();
            string url = HttpBase + "/matchmake/" + path;
            string json = JsonConvert.SerializeObject(body);
            Task.Run(async () =>
            {
                try
                {
                    JObject seat = await PostJson(url, json).ConfigureAwait(false);
                    string roomId = (string)seat["roomId"];
                    string sessionId = (string)seat["sessionId"];
                    string name = (string)seat["name"];
                    var room = new ColyseusRoom<T>(name, roomId, sessionId);
                    var wsUri = new Uri(Endpoint + "/rooms/" + Uri.EscapeDataString(roomId) + "?sessionId=" + Uri.EscapeDataString(sessionId ?? ""));
                    await room.ConnectAsync(wsUri).ConfigureAwait(false);
                    EngineLoop.Post(() =>
                    {
                        tcs.TrySetResult(room);
                        room.MarkJoined();
                    });
                }
                catch (Exception e)
                {
                    Exception error = e is MatchMakeException ? e : new MatchMakeException(e.Message);
                    EngineLoop.Post(() => tcs.TrySetException(error));
                }
            });
            return tcs.Task;
        }

        private static async Task<JObject> PostJson(string url, string json)
        {
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            using (var response = await Http.PostAsync(url, content).ConfigureAwait(false))
            {
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                JObject body = null;
                try
                {
                    body = string.IsNullOrWhiteSpace(text) ? null : JObject.Parse(text);
                }
                catch (Exception)
                {
                    body = null;
                }
                if (!response.IsSuccessStatusCode)
                {
                    string message = body != null && body["message"] != null ? (string)body["message"] : ("HTTP " + (int)response.StatusCode);
                    throw new MatchMakeException(message);
                }
                if (body == null || body["roomId"] == null) throw new MatchMakeException("bad matchmaking answer: " + text);
                return body;
            }
        }
    }
}
