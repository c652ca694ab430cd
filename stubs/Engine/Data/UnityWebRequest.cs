// Stand-in for the Unity engine's UnityEngine.Networking web requests over System.Net.Http.HttpClient:
// UnityWebRequest (Get/Post/Put/Delete, headers, timeout, upload/download handlers, result/error),
// UnityWebRequestAsyncOperation (completes on the engine loop thread via EngineLoop.Post and can be awaited without
// any extra using: it has its own GetAwaiter), UploadHandlerRaw, DownloadHandlerBuffer, DownloadHandlerTexture and
// UnityWebRequestTexture. UnityWebRequest.HostMap (stand-in helper) rewrites URL prefixes, e.g. a fixed CDN host to
// the stand-in server, for every request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Unlike the engine's class, this stub has no responseCode, Abort or progress members: the
    /// status code reaches Outcome.code but is never exposed, and only Dispose cancels a running
    /// transfer.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        /// <summary>Stand-in helper (not engine API): URL prefix -> replacement prefix, applied (longest prefix
        /// first) to every request when it is sent. Lock the dictionary when changing it off the loop thread.</summary>
        public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>();

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
        {
            UseCookies = false,
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 32,
            AutomaticDecompression = DecompressionMethods.All,
            PooledConnectionIdleTimeout = TimeSpan.FromSeconds(30),
        })
        {
            Timeout = Timeout.InfiniteTimeSpan,
        };

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        readonly CancellationTokenSource abort = new CancellationTokenSource();
        bool sent;
        bool disposed;

        public UnityWebRequest() : this(null, "GET") { }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
            result = Result.InProgress;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds; 0 = no timeout.</summary>
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        /// <summary>
        /// Has no effect in this stub, which has no certificateHandler; in the engine it decides
        /// whether the request's certificate handler is disposed with it.
        /// </summary>
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;

        public Result result { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        }

        /// <summary>As the engine: the string is URL-encoded and sent as a form body.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            byte[] payload = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(WebUtility.UrlEncode(postData));
            var upload = new UploadHandlerRaw(payload) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        /// <summary>As the engine: no download handler (downloadHandler is null).</summary>
        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, "DELETE");
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with an empty name");
            if (value == null) throw new ArgumentException("Cannot set a request header with a null value");
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
            requestHeaders[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            string v;
            return responseHeaders != null && responseHeaders.TryGetValue(name, out v) ? v : null;
        }

        static string MapUrl(string url)
        {
            if (url == null) return null;
            KeyValuePair<string, string>[] map;
            lock (HostMap) map = HostMap.ToArray();
            foreach (var kv in map.OrderByDescending(k => k.Key.Length))
            {
                if (!string.IsNullOrEmpty(kv.Key) && url.StartsWith(kv.Key, StringComparison.OrdinalIgnoreCase))
                    return kv.Value + url.Substring(kv.Key.Length);
            }
            return url;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            sent = true;
            var op = new UnityWebRequestAsyncOperation(this);

            // Everything the transfer needs is read now, on the caller's (loop) thread.
            string target = MapUrl(url);
            string verb = string.IsNullOrEmpty(method) ? "GET" : method;
            byte[] body = uploadHandler != null ? (uploadHandler.data ?? new byte[0]) : null;
            string uploadType = uploadHandler != null ? uploadHandler.contentType : null;
            var headers = requestHeaders.ToArray();
            int seconds = timeout;
            var token = abort.Token;

            Task.Run(async () =>
            {
                var outcome = await Transfer(target, verb, body, uploadType, headers, seconds, token);
                EngineLoop.Post(() => Finish(outcome, op));
            });
            return op;
        }

        sealed class Outcome
        {
            public Result result;
            public long code;
            public string error;
            public byte[] body;
            public Dictionary<string, string> headers;
        }

        static async Task<Outcome> Transfer(string target, string verb, byte[] body, string uploadType,
            KeyValuePair<string, string>[] headers, int seconds, CancellationToken abortToken)
        {
            Uri uri;
            if (string.IsNullOrEmpty(target) || !Uri.TryCreate(target, UriKind.Absolute, out uri)
                || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return new Outcome { result = Result.ConnectionError, error = "Cannot resolve destination host" };

            using (var timeoutCts = seconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(seconds)) : new CancellationTokenSource())
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, abortToken))
            using (var request = new HttpRequestMessage(new HttpMethod(verb), uri))
            {
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                    string type = null;
                    foreach (var h in headers) if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) type = h.Value;
                    if (type == null) type = uploadType ?? "application/octet-stream";
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                }
                foreach (var h in headers)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                    if (string.Equals(h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                try
                {
                    using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, linked.Token))
                    {
                        var outcome = new Outcome
                        {
                            code = (long)response.StatusCode,
                            body = await response.Content.ReadAsByteArrayAsync(linked.Token),
                            headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                        };
                        foreach (var h in response.Headers) outcome.headers[h.Key] = string.Join(", ", h.Value);
                        foreach (var h in response.Content.Headers) outcome.headers[h.Key] = string.Join(", ", h.Value);
                        if (outcome.code >= 200 && outcome.code < 300) outcome.result = Result.Success;
                        else
                        {
                            outcome.result = Result.ProtocolError;
                            string reason = string.IsNullOrEmpty(response.ReasonPhrase)
                                ? ReasonPhrases.Get((int)outcome.code) : response.ReasonPhrase;
                            outcome.error = "HTTP/1.1 " + outcome.code + " " + reason;
                        }
                        return outcome;
                    }
                }
                catch (OperationCanceledException)
                {
                    return new Outcome
                    {
                        result = Result.ConnectionError,
                        error = abortToken.IsCancellationRequested ? "Request aborted" : "Request timeout",
                    };
                }
                catch (HttpRequestException e)
                {
                    string message = e.InnerException is System.Net.Sockets.SocketException se
                        && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
                        ? "Cannot resolve destination host" : "Cannot connect to destination host";
                    return new Outcome { result = Result.ConnectionError, error = message };
                }
                catch (Exception e)
                {
                    return new Outcome { result = Result.ConnectionError, error = e.Message };
                }
            }
        }

        void Finish(Outcome outcome, UnityWebRequestAsyncOperation op)
        {
            responseHeaders = outcome.headers;
            result = outcome.result;
            error = outcome.error;
            if (outcome.body != null && downloadHandler != null && !downloadHandler.disposed)
            {
                string contentType = GetResponseHeader("Content-Type");
                string processingError = downloadHandler.Receive(outcome.body, contentType, result == Result.Success);
                if (processingError != null && result == Result.Success)
                {
                    result = Result.DataProcessingError;
                    error = "Data Processing Error, see Download Handler error";
                }
            }
            isDone = true;
            op.Finish();
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (!isDone) abort.Cancel();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }
    }

    /// <summary>The engine's async operation for a sent request. Awaitable directly (resumes on the loop thread).</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly TaskCompletionSource<UnityWebRequest> done = new TaskCompletionSource<UnityWebRequest>();

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; private set; }

        internal void Finish()
        {
            MarkDone();
            done.TrySetResult(webRequest);
        }

        /// <summary>Stand-in helper so that `await request.SendWebRequest()` works with no extra using.</summary>
        public TaskAwaiter<UnityWebRequest> GetAwaiter()
        {
            return done.Task.GetAwaiter();
        }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data => m_Data;
        public virtual string contentType { get; set; }

        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_Data = data;
        }
    }

    public class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        string m_ContentType;
        internal bool disposed;

        public string error { get; protected set; }

        /// <summary>The body decoded with the response charset (UTF-8 by default); a byte-order mark is kept as
        /// U+FEFF, as the engine does.</summary>
        public string text
        {
            get
            {
                if (m_Data == null) return null;
                return TextEncoding().GetString(m_Data);
            }
        }

        Encoding TextEncoding()
        {
            if (!string.IsNullOrEmpty(m_ContentType))
            {
                foreach (var part in m_ContentType.Split(';'))
                {
                    var p = part.Trim();
                    if (!p.StartsWith("charset=", StringComparison.OrdinalIgnoreCase)) continue;
                    try { return Encoding.GetEncoding(p.Substring(8).Trim('"', ' ')); }
                    catch (ArgumentException) { }
                }
            }
            return Encoding.UTF8;
        }

        /// <summary>Takes the response body; returns an error when the body cannot be processed.</summary>
        internal string Receive(byte[] body, string contentType, bool success)
        {
            m_Data = body;
            m_ContentType = contentType;
            error = Process(body, success);
            return error;
        }

        internal virtual string Process(byte[] body, bool success) { return null; }

        public virtual void Dispose()
        {
            disposed = true;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;

        public DownloadHandlerTexture() : this(true) { }

        /// <summary>
        /// readable is ignored in this stub; the engine keeps or drops the CPU copy of the
        /// downloaded texture by it.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }

        public Texture2D texture => m_Texture;

        internal override string Process(byte[] body, bool success)
        {
            if (!success) return null;
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(body)) return "Failed to decode the downloaded image";
            m_Texture = tex;
            return null;
        }

        /// <summary>The texture of a finished request; throws when the request failed, as the engine.</summary>
        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (www == null) throw new NullReferenceException("Cannot get content from a null UnityWebRequest object");
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            if (www.result != UnityWebRequest.Result.Success) throw new InvalidOperationException(www.error);
            var handler = www.downloadHandler as DownloadHandlerTexture;
            if (handler == null) throw new InvalidOperationException("The request's download handler is not a DownloadHandlerTexture");
            return handler.texture;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return GetTexture(uri, false);
        }

        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(!nonReadable), null);
        }
    }

    internal static class ReasonPhrases
    {
        public static string Get(int code)
        {
            switch (code)
            {
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 409: return "Conflict";
                case 422: return "Unprocessable Entity";
                case 429: return "Too Many Requests";
                case 500: return "Internal Server Error";
                case 502: return "Bad Gateway";
                case 503: return "Service Unavailable";
                default: return ((HttpStatusCode)code).ToString();
            }
        }
    }
}
