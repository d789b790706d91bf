// Stand-in for Best HTTP (Pro)'s HTTPRequest/HTTPResponse: a real request on System.Net.Http.HttpClient whose callbacks run on the Unity main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace BestHTTP
{
    /// <summary>
    /// Only four methods exist here, unlike Best HTTP, whose HTTPMethods also has Head, Patch,
    /// Options and more.
    /// </summary>
    public enum HTTPMethods { Get, Post, Put, Delete }

    /// <summary>
    /// Aborted is never set because this stub has no Abort method; in Best HTTP, Abort() ends a
    /// request in that state.
    /// </summary>
    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

    public class HTTPRequest
    {
        // One HttpClient per connect timeout (SocketsHttpHandler holds the connect timeout); the overall timeout is per request.
        static readonly ConcurrentDictionary<TimeSpan, HttpClient> Clients = new ConcurrentDictionary<TimeSpan, HttpClient>();

        readonly OnRequestFinishedDelegate _callback;
        readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            _callback = callback;
        }

        public Uri Uri { get; }
        public HTTPMethods MethodType { get; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public byte[] RawData { get; set; }
        public OnDownloadProgressDelegate OnProgress;
        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        public void AddHeader(string name, string value) => _headers.Add(new KeyValuePair<string, string>(name, value));

        /// <summary>Starts the request in the background; the callback is queued to the main thread (Player.Post) when it ends.</summary>
        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            Task.Run(RunAsync);
            return this;
        }

        async Task RunAsync()
        {
            HTTPResponse response = null;
            HTTPRequestStates state;
            Exception error = null;
            using var cts = new CancellationTokenSource(Timeout);
            try
            {
                HttpClient client = Clients.GetOrAdd(ConnectTimeout, t => new HttpClient(new SocketsHttpHandler { ConnectTimeout = t })
                    { Timeout = System.Threading.Timeout.InfiniteTimeSpan });
                using var message = new HttpRequestMessage(ToHttpMethod(MethodType), Uri);
                if (RawData != null)
                    message.Content = new ByteArrayContent(RawData);
                foreach (var h in _headers)
                    if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                        message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);

                using HttpResponseMessage res = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                long length = res.Content.Headers.ContentLength ?? -1;
                var body = new MemoryStream();
                using (Stream stream = await res.Content.ReadAsStreamAsync(cts.Token))
                {
                    var chunk = new byte[16 * 1024];
                    int n;
                    while ((n = await stream.ReadAsync(chunk, cts.Token)) > 0)
                    {
                        body.Write(chunk, 0, n);
                        if (OnProgress != null)
                        {
                            long done = body.Length;
                            Player.Post(() => OnProgress?.Invoke(this, done, length < 0 ? done : length));
                        }
                    }
                }
                var headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                foreach (var h in res.Headers.Concat(res.Content.Headers))
                    headers[h.Key] = h.Value.ToList();
                response = new HTTPResponse((int)res.StatusCode, res.ReasonPhrase, body.ToArray(), headers);
                state = HTTPRequestStates.Finished;
            }
            catch (OperationCanceledException e) when (cts.IsCancellationRequested)
            {
                state = HTTPRequestStates.TimedOut;
                error = e;
            }
            catch (Exception e)
            {
                // SocketsHttpHandler reports an elapsed ConnectTimeout as a cancellation/timeout that is not ours.
                bool connectTimeout = e is OperationCanceledException;
                for (Exception i = e; i != null; i = i.InnerException)
                    connectTimeout |= i is TimeoutException;
                state = connectTimeout ? HTTPRequestStates.ConnectionTimedOut : HTTPRequestStates.Error;
                error = e;
            }
            Player.Post(() =>
            {
                State = state;
                Response = response;
                Exception = error;
                _callback?.Invoke(this, response);
            });
        }

        static HttpMethod ToHttpMethod(HTTPMethods m) => m switch
        {
            HTTPMethods.Post => HttpMethod.Post,
            HTTPMethods.Put => HttpMethod.Put,
            HTTPMethods.Delete => HttpMethod.Delete,
            _ => HttpMethod.Get,
        };
    }

    public class HTTPResponse
    {
        string _text;

        internal HTTPResponse(int statusCode, string message, byte[] data, Dictionary<string, List<string>> headers)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data;
            Headers = headers;
        }

        public int StatusCode { get; }
        public string Message { get; }
        public byte[] Data { get; }
        public string DataAsText => _text ??= Data == null ? null : Encoding.UTF8.GetString(Data);
        public Dictionary<string, List<string>> Headers { get; }
    }
}
