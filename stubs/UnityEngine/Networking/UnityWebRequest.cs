// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest, UnityWebRequestTexture, DownloadHandler(Buffer/Texture), UploadHandler): real HTTP through HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
    }

    /// <summary>SendWebRequest runs the request on the thread pool; its AsyncOperation completes (on the main thread) once the whole body is in.</summary>
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource _abort = new CancellationTokenSource();
        private UnityWebRequestAsyncOperation _op;

        public UnityWebRequest(string url, string method = "GET", DownloadHandler downloadHandler = null, UploadHandler uploadHandler = null)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer());

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>Seconds; 0 = no timeout.</summary>
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be reused");
            _op = new UnityWebRequestAsyncOperation(this);
            _ = Task.Run(Run);
            return _op;
        }

        [Obsolete("Use SendWebRequest.")]
        public AsyncOperation Send() => SendWebRequest();

        private async Task Run()
        {
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler?.data != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data);
                    if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in _headers)
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                    {
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(_abort.Token);
                if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
                using var resp = await Client.SendAsync(msg, cts.Token).ConfigureAwait(false);
                byte[] body = await resp.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                responseCode = (long)resp.StatusCode;
                downloadHandler?.Receive(body);
                if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = _abort.IsCancellationRequested ? "Request aborted" : e is OperationCanceledException ? "Request timeout" : "Cannot connect to destination host";
            }
            finally { _op.Finish(); }
        }

        public void Dispose() { if (_op != null && !_op.isDone) _abort.Cancel(); }
    }

    public abstract class DownloadHandler
    {
        private volatile byte[] _data;
        public byte[] data => _data;
        /// <summary>
        /// The body is always decoded as UTF-8 here, whereas Unity uses a charset named in the
        /// response's Content-Type header and falls back to UTF-8 only when there is none.
        /// </summary>
        public string text => _data == null ? null : Encoding.UTF8.GetString(_data);
        internal virtual void Receive(byte[] body) => _data = body;
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>The texture is decoded on first use (on the caller's thread): null when the body is not a PNG/JPEG image.</summary>
    public class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D _texture;
        private bool _decoded;

        public Texture2D texture
        {
            get
            {
                if (!_decoded && data != null)
                {
                    _decoded = true;
                    var t = new Texture2D(2, 2);
                    _texture = t.LoadImage(data) ? t : null;
                }
                return _texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture());
    }
}
