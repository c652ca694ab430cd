// Stand-in for the game's servers: JSON helpers shared by the REST routes and the rooms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    /// <summary>Answer of a route: HTTP status and JSON body.</summary>
    internal class Reply
    {
        public int Status;
        public string Body;

        public static Reply Ok(object body) { return new Reply { Status = 200, Body = J.Ser(body) }; }
        public static Reply Err(int status, string message) { return new Reply { Status = status, Body = J.Ser(new { message = message }) }; }
        public static Reply Room(int status, int code, string message) { return new Reply { Status = status, Body = J.Ser(new { code = code, message = message }) }; }
    }

    internal static class J
    {
        public static readonly JsonSerializerOptions Opts = new JsonSerializerOptions { IncludeFields = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string Ser(object o)
        {
            return o == null ? "null" : JsonSerializer.Serialize(o, o.GetType(), Opts);
        }

        public static T ReadFile<T>(string path) where T : class
        {
            if (!File.Exists(path)) return null;
            try { return JsonSerializer.Deserialize<T>(File.ReadAllText(path), Opts); }
            catch (Exception e) { Console.Error.WriteLine("[server] bad data file " + path + ": " + e.Message); return null; }
        }

        /// <summary>Parses a JSON object; anything else (empty, array, broken) gives an empty object.</summary>
        public static JsonObject Obj(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return new JsonObject();
            try
            {
                var node = JsonNode.Parse(text);
                if (node is JsonObject o) return o;
                // A JSON string holding JSON (as JsonUtility payloads sent through Newtonsoft).
                if (node is JsonValue v && v.TryGetValue<string>(out var inner)) return Obj(inner);
            }
            catch (JsonException) { }
            return new JsonObject();
        }

        public static bool Has(JsonObject o, string key) { return o != null && o.ContainsKey(key) && o[key] != null; }

        public static string Str(JsonObject o, string key, string def = null)
        {
            if (!Has(o, key)) return def;
            var n = o[key];
            if (n is JsonValue v)
            {
                if (v.TryGetValue<string>(out var s)) return s;
                return v.ToJsonString();
            }
            return n.ToJsonString();
        }

        public static int Int(JsonObject o, string key, int def = 0)
        {
            if (!Has(o, key)) return def;
            if (o[key] is JsonValue v)
            {
                if (v.TryGetValue<int>(out var i)) return i;
                if (v.TryGetValue<long>(out var l)) return (int)Math.Clamp(l, int.MinValue, int.MaxValue);
                if (v.TryGetValue<double>(out var d)) return (int)d;
                if (v.TryGetValue<string>(out var s) && int.TryParse(s, out var p)) return p;
                if (v.TryGetValue<bool>(out var b)) return b ? 1 : 0;
            }
            return def;
        }

        public static float Float(JsonObject o, string key, float def = 0)
        {
            if (!Has(o, key)) return def;
            if (o[key] is JsonValue v)
            {
                if (v.TryGetValue<double>(out var d)) return (float)d;
                if (v.TryGetValue<int>(out var i)) return i;
                if (v.TryGetValue<string>(out var s) && float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var p)) return p;
            }
            return def;
        }

        public static bool Bool(JsonObject o, string key, bool def = false)
        {
            if (!Has(o, key)) return def;
            if (o[key] is JsonValue v)
            {
                if (v.TryGetValue<bool>(out var b)) return b;
                if (v.TryGetValue<string>(out var s)) return s == "true" || s == "1";
                if (v.TryGetValue<int>(out var i)) return i != 0;
            }
            return def;
        }

        public static List<string> StrList(JsonObject o, string key)
        {
            if (!Has(o, key) || !(o[key] is JsonArray a)) return null;
            var list = new List<string>();
            foreach (var n in a) list.Add(n == null ? "" : (n is JsonValue v && v.TryGetValue<string>(out var s) ? s : n.ToJsonString()));
            return list;
        }

        // ----- room message data (System.Text.Json elements) -----

        /// <summary>A JSON string gives its text, anything else its raw JSON, nothing gives "".</summary>
        public static string Text(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Undefined:
                case JsonValueKind.Null: return "";
                case JsonValueKind.String: return e.GetString();
                default: return e.GetRawText();
            }
        }

        /// <summary>The data as an object: a JSON string holding JSON is parsed first.</summary>
        public static JsonObject DataObj(JsonElement e)
        {
            if (e.ValueKind == JsonValueKind.String) return Obj(e.GetString());
            if (e.ValueKind == JsonValueKind.Object) return Obj(e.GetRawText());
            return new JsonObject();
        }

        public static List<string> DataStrList(JsonElement e)
        {
            if (e.ValueKind == JsonValueKind.String)
            {
                try { using (var d = JsonDocument.Parse(e.GetString())) return DataStrList(d.RootElement.Clone()); }
                catch (JsonException) { return new List<string>(); }
            }
            var list = new List<string>();
            if (e.ValueKind != JsonValueKind.Array) return list;
            foreach (var x in e.EnumerateArray()) list.Add(Text(x));
            return list;
        }

        // ----- HTTP -----

        public static async Task<string> Body(HttpContext ctx)
        {
            using (var r = new StreamReader(ctx.Request.Body, Encoding.UTF8))
                return await r.ReadToEndAsync();
        }

        public static async Task Write(HttpContext ctx, Reply r)
        {
            ctx.Response.StatusCode = r.Status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            var bytes = Encoding.UTF8.GetBytes(r.Body ?? "");
            ctx.Response.ContentLength = bytes.Length;
            await ctx.Response.Body.WriteAsync(bytes, 0, bytes.Length);
        }

        public static long NowMs() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }

        public static string NewId(int length = 12)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            var b = new char[length];
            var bytes = System.Security.Cryptography.RandomNumberGenerator.GetBytes(length);
            for (int i = 0; i < length; i++) b[i] = chars[bytes[i] % chars.Length];
            return new string(b);
        }
    }
}
