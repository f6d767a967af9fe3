// Stand-in for WWW and UnityEngine.Networking.UnityWebRequest doing real HTTP with HttpClient: a request
// runs in the background and isDone turns true when it has finished. Asset bundles cannot be loaded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum NetworkLogLevel { Off = 0, Informational = 1, Full = 3 }

    public sealed class AssetBundle : Object { }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly HttpTransfer m_transfer;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            m_transfer = HttpTransfer.Start(postData == null ? "GET" : "POST", url, postData, headers, "application/x-www-form-urlencoded");
        }

        public string url { get; private set; }
        public bool isDone { get { return m_transfer.Done; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error
        {
            get
            {
                if (!isDone) return null;
                if (m_transfer.Error != null) return m_transfer.Error;
                return m_transfer.StatusCode >= 400 ? m_transfer.StatusCode + " " + m_transfer.ReasonPhrase : null;
            }
        }
        public byte[] bytes { get { return isDone ? m_transfer.Body : new byte[0]; } }
        public int bytesDownloaded { get { return bytes.Length; } }
        public string text { get { return isDone ? HttpTransfer.Decode(m_transfer.Body) : ""; } }
        public Dictionary<string, string> responseHeaders
        {
            get { return isDone ? m_transfer.Headers : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }
        }
        public void Dispose() { m_transfer.Cancel(); }
    }

    /// <summary>One HTTP request run in the background; its fields are read once Done is true.</summary>
    internal sealed class HttpTransfer
    {
        static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };
        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        volatile bool m_done;

        public bool Done { get { return m_done; } }
        public string Error;
        public int StatusCode;
        public string ReasonPhrase;
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static HttpTransfer Start(string method, string url, byte[] body, IEnumerable<KeyValuePair<string, string>> headers, string defaultContentType)
        {
            var t = new HttpTransfer();
            Task.Run(() => t.Run(method, url, body, headers != null ? headers.ToList() : new List<KeyValuePair<string, string>>(), defaultContentType));
            return t;
        }

        async Task Run(string method, string url, byte[] body, List<KeyValuePair<string, string>> headers, string defaultContentType)
        {
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                        if (defaultContentType != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", defaultContentType);
                    }
                    foreach (var h in headers)
                    {
                        if (request.Content != null && h.Key.StartsWith("content-", StringComparison.OrdinalIgnoreCase))
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using (var response = await s_client.SendAsync(request, m_cancel.Token).ConfigureAwait(false))
                    {
                        Body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        StatusCode = (int)response.StatusCode;
                        ReasonPhrase = response.ReasonPhrase ?? "";
                        foreach (var h in response.Headers.Concat(response.Content.Headers))
                            Headers[h.Key] = string.Join(", ", h.Value);
                        Headers["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + StatusCode + " " + ReasonPhrase;
                    }
                }
            }
            catch (OperationCanceledException) { Error = "Request aborted"; }
            catch (HttpRequestException e) { Error = e.InnerException != null ? e.InnerException.Message : e.Message; }
            catch (Exception e) { Error = e.Message; }
            m_done = true;
        }

        public void Cancel() { if (!m_done) m_cancel.Cancel(); }

        public static string Decode(byte[] body)
        {
            var s = System.Text.Encoding.UTF8.GetString(body);
            return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal HttpTransfer m_transfer;
        bool isDone { get { return m_transfer != null && m_transfer.Done; } }
        public byte[] data { get { return isDone ? m_transfer.Body : null; } }
        public string text { get { return isDone ? HttpTransfer.Decode(m_transfer.Body) : null; } }
        /// <summary>
        /// Dispose does nothing in this stub, whereas Unity's DownloadHandler.Dispose releases the
        /// handler's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        public DownloadHandlerAssetBundle(string url, uint version, uint crc) { }
        /// <summary>
        /// Always returns null here, while Unity returns the AssetBundle the request downloaded.
        /// The constructor above also ignores its url, version and crc arguments, so no bundle is
        /// ever loaded, cached or checked.
        /// </summary>
        public static AssetBundle GetContent(UnityWebRequest www) { return null; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        HttpTransfer m_transfer;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get { return m_transfer != null && m_transfer.Done; } }
        public bool isNetworkError { get { return isDone && m_transfer.Error != null; } }
        public bool isHttpError { get { return isDone && m_transfer.Error == null && m_transfer.StatusCode >= 400; } }
        public long responseCode { get { return isDone ? m_transfer.StatusCode : 0; } }
        public string error
        {
            get
            {
                if (!isDone) return null;
                if (m_transfer.Error != null) return m_transfer.Error;
                return m_transfer.StatusCode >= 400 ? "HTTP/1.1 " + m_transfer.StatusCode + " " + m_transfer.ReasonPhrase : null;
            }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_transfer != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be changed");
            m_transfer = HttpTransfer.Start(method, url, null, null, null);
            if (downloadHandler != null) downloadHandler.m_transfer = m_transfer;
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            bool reported = false;
            op.m_isDone = () =>
            {
                if (!m_transfer.Done) return false;
                if (!reported) { reported = true; op.InvokeCompleted(); }
                return true;
            };
            FrameLoop.Pending(op);
            return op;
        }

        public void Dispose() { if (m_transfer != null) m_transfer.Cancel(); }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() }; }
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAssetBundle(uri, version, crc) };
        }
        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s ?? ""); }
    }
}
