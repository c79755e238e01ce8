// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest and its handlers) and WWW: a request goes to a shared
// HttpClient; its answer is applied on the main thread in a later EngineLoop.Frame, and then isDone turns true.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    /// <summary>
    /// A request can be sent only once. Whatever happens to it (an HTTP answer of any code, a
    /// timeout or a failure to connect) ends in Finish. Finish lowers EngineLoop.requestsInFlight,
    /// which SendWebRequest raised, fills result, responseCode, error, the headers and the download
    /// buffer, and then completes the operation. WWW wraps such a GET for coroutines.
    /// </summary>
    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data { get { return m_Data; } }
        public void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data { get { return m_Data; } }
        public string text { get { return m_Data == null ? "" : Encoding.UTF8.GetString(m_Data); } }
        public void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3 }

        static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>();
        Dictionary<string, string> m_ResponseHeaders;
        UnityWebRequestAsyncOperation m_Operation;

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        // seconds; 0 waits as long as it takes
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone { get { return m_Operation != null && m_Operation.isDone; } }
        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() }; }
        public static string EscapeURL(string s) { return WWW.EscapeURL(s); }

        public void SetRequestHeader(string name, string value) { m_RequestHeaders[name] = value; }
        internal Dictionary<string, string> GetResponseHeaders() { return m_ResponseHeaders; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            EngineLoop.requestsInFlight++;
            Run();
            return m_Operation;
        }

        async void Run()
        {
            try
            {
                var msg = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null && uploadHandler.data != null) msg.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var kv in m_RequestHeaders)
                    if (!msg.Headers.TryAddWithoutValidation(kv.Key, kv.Value)) msg.Content?.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                using (var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
                using (var resp = await s_Client.SendAsync(msg, cancel.Token).ConfigureAwait(false))
                {
                    var body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in resp.Headers.Concat(resp.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
                    int code = (int)resp.StatusCode;
                    string err = code >= 400 ? "HTTP/1.1 " + code + " " + resp.ReasonPhrase : null;
                    EngineLoop.Post(() => Finish(code >= 400 ? Result.ProtocolError : Result.Success, code, body, headers, err));
                }
            }
            catch (OperationCanceledException)
            {
                EngineLoop.Post(() => Finish(Result.ConnectionError, 0, null, null, "Request timeout"));
            }
            catch (Exception ex)
            {
                EngineLoop.Post(() => Finish(Result.ConnectionError, 0, null, null, "Cannot connect to destination host (" + (ex.InnerException ?? ex).Message + ")"));
            }
        }

        void Finish(Result r, long code, byte[] body, Dictionary<string, string> headers, string err)
        {
            EngineLoop.requestsInFlight--;
            result = r;
            responseCode = code;
            error = err;
            m_ResponseHeaders = headers;
            if (downloadHandler != null) downloadHandler.m_Data = body;
            m_Operation.Complete();
        }

        public void Dispose()
        {
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }
}

namespace UnityEngine
{
    // the old WWW class: a GET that a coroutine yields until done
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest m_Request;

        public WWW(string url)
        {
            m_Request = UnityWebRequest.Get(url);
            m_Request.SendWebRequest();
        }

        public bool isDone { get { return m_Request.isDone; } }
        public override bool keepWaiting { get { return !isDone; } }
        public byte[] bytes { get { return isDone ? (m_Request.downloadHandler.data ?? new byte[0]) : new byte[0]; } }
        public string error { get { return isDone ? m_Request.error : null; } }
        public void Dispose() { m_Request.Dispose(); }
        // as Unity's WWW: the status line under "STATUS" plus the response headers (names upper-cased)
        public Dictionary<string, string> responseHeaders
        {
            get
            {
                var d = new Dictionary<string, string>();
                if (!isDone || m_Request.responseCode == 0) return d;
                // The reason text is the System.Net.HttpStatusCode enum name, not the server's
                // phrase that error uses. So 404 gives "HTTP/1.1 404 NotFound", and a code the
                // enum does not name, such as 299, gives "HTTP/1.1 299 299".
                d["STATUS"] = "HTTP/1.1 " + m_Request.responseCode + " " + (System.Net.HttpStatusCode)m_Request.responseCode;
                foreach (var kv in m_Request.GetResponseHeaders()) d[kv.Key.ToUpperInvariant()] = kv.Value;
                return d;
            }
        }

        // as Unity: form encoding (space as '+', other bytes as lower-case %xx) of the UTF-8 bytes
        public static string EscapeURL(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*') sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
