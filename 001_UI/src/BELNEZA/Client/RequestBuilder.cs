/*
 * Builds and sends one request to the client's server: options are chained and then Get or Post
 * starts it. Send counts attempts, makes the timeout longer on each retry and picks a transport.
 * ForceSocket uses the socket, ForceHTTP uses HTTP, and without either the socket is used when it
 * is open, otherwise HTTP. Both transports report to one middleware callback, which drops ignored
 * or canceled results and schedules retries for retriable errors. Otherwise it marks the request
 * done and, on the main thread, notifies the client, runs after-response middleware and calls the
 * caller's callback. Timer callbacks run off the main thread, so their work is queued through
 * MainThreadManager.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Text;
using System.Collections.Generic;
using BestHTTP.SocketIO;
using BestHTTP.SocketIO.Events;
using BestHTTP;

namespace BELNEZA.Client
{
	public class RequestBuilder
	{
        private string _id;
        private Client _client;
        private string _path;
        private string _method;
        private Dictionary<string, string> _headers = new Dictionary<string, string>();
        private object _body;
        private int _maxAttempts = Client.MAX_ATTEMPTS;
        private bool _background;
        private bool _blocking;
        private int _timeoutMs = Client.DEFAULT_TIMEOUT_MS;
        private string _rawBody;
        /// <summary>
        /// Number of sends started. It is raised before each transport send and scales both the
        /// timeout and the retry delay.
        /// </summary>
        private int _attempt;
        /// <summary>
        /// Only the middleware callback reads this flag. A canceled request returns there before
        /// any retry or caller callback; the transport send already in progress is not stopped.
        /// </summary>
        private bool _canceled = false;
        private List<string> _completedAttempts = new List<string>();
        private bool _forceHttp = false;
        private bool _forceSocket = false;
        private OnDownloadProgressDelegate _downloadProgressDelegate;
        private bool _rawResponse;
        private string _analyticsTarget = "placeholder";
        /// <summary>
        /// Set once a final result is chosen. After that, late transport responses and pending
        /// retries return without effect.
        /// </summary>
        private bool _done;

        private static string GET = "GET";
        private static string POST = "POST";
        private static string PUT = "PUT";
        private static string DELETE = "DELETE";

        public RequestBuilder(Client client, string path)
        {
            // The id is whole Unix seconds, a dash and a random number from 100 to 99999. For
            // example, 12345 seconds and a draw of 4821 give "12345-4821".
            var timestamp = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
            var id = timestamp + "-" + UnityEngine.Random.Range(100, 100000);
            this._id = id;
            this._client = client;
            this._path = path;
        }
    
        public string RequestId { get { return this._id; } }
        public string Path { get { return this._path; } }
        public bool IsBackground { get { return this._background; } }
        public bool IsBlocking { get { return this._blocking; } }
        public string Method { get { return this._method; } }
        public string Host { get { return this._client.URI; } }
        public string GetAnalyticsTarget { get { return this._analyticsTarget; } }
        public int Attempt { get { return this._attempt; } }

        /// <summary>
        /// Replaces any earlier value for the same key. The value is stored through ToString(), so
        /// a null value throws here.
        /// </summary>
        public RequestBuilder Header(string key, object value)
        {
            if (_headers.ContainsKey(key))
            {
                _headers.Remove(key);
            }
            _headers.Add(key, value.ToString());
            return this;
        }

        public void Get<T>(Action<ResponseError, T> callback) where T : BaseResponseWrapper
        {
            _method = GET;
            this.Send<T>(callback);
        }

        public void Post<T>(Action<ResponseError, T> callback) where T : BaseResponseWrapper
        {
            _method = POST;
            this.Send<T>(callback);
        }

        public RequestBuilder Body(object obj)
        {
            _body = obj;
            return this;
        }

        /// <summary>
        /// Uses the same enum-as-string serialization that both transports use for the body.
        /// </summary>
        public string BodyStr()
        {
            return JsonConvert.SerializeObject(this._body, new StringEnumConverter()); 
        }

        public RequestBuilder Background()
        {
            _background = true;
            return this;
        }

        public RequestBuilder ForceHTTP()
        {
            _forceHttp = true;
            return this;
        }

        public RequestBuilder ForceSocket()
        {
            _forceSocket = true;
            return this;
        }

        public RequestBuilder Blocking()
        {
            _blocking = true;
            return this;
        }

        public RequestBuilder AnalyticsTarget(string target)
        {
            this._analyticsTarget = target;
            return this;
        }

        public RequestBuilder MaxAttempts(int max)
        {
            _maxAttempts = max;
            return this;
        }

        /// <summary>
        /// Takes seconds, so Timeout(5) sets 5000 ms. This is the base that later attempts make
        /// longer.
        /// </summary>
        public RequestBuilder Timeout(int timeoutSeconds)
        {
            this._timeoutMs = timeoutSeconds * 1000;
            return this;
        }

        public RequestBuilder DownloadProgresss(OnDownloadProgressDelegate progressDelegate)
        {
            this._downloadProgressDelegate = progressDelegate;
            return this;
        }

        public RequestBuilder RawResponse()
        {
            this._rawResponse = true;
            return this;
        }

        public void Cancel()
        {
            _canceled = true;
        }

        public bool IsCanceled() 
        {
            return _canceled;
        }

        /// <summary>
        /// Runs once per attempt: first from Get or Post, then again from _retry. The body and
        /// headers are reused, and the attempt counter and timeout carry over between attempts.
        /// </summary>
        private void Send<T>(Action<ResponseError, T> callback) where T : BaseResponseWrapper
        {
            // Waits on a timer thread and then queues a new Send on the main thread, unless the
            // request finished in the meantime. The _done check happens before queueing, not
            // inside the queued action.
            Action<int> _retry = delegate(int delaySeconds) 
            {
                EasyTimer.SetTimeout(() => 
                {
                    if (!_done)
                    {
                        MainThreadManager.Instance.QueueEvent(() => {
                            this.Send<T>(callback);
                        });
                    }
                }, delaySeconds * 1000);
            };

            // The timeout is overwritten each time, so the growth compounds. With factor F, a
            // 10000 ms timeout becomes 10000(1+F) on the second send and 10000(1+F)(1+2F) on the
            // third.
            if (_attempt > 0)
            {
                _timeoutMs = (int)(this._timeoutMs + this._timeoutMs * _attempt * Client.TIMEOUT_ATTEMPT_FACTOR);
            }
            // Order matters. Finished, ignored and canceled results are dropped silently, and only
            // then are retries considered; a dropped result never reaches the caller.
            Action<ResponseError, T> middlewareCallback = delegate (ResponseError err, T res)
            {
                if (_done) 
                {
                    return;
                }
                if (err != null && err.ignore)
                {
                    return;
                }
                if (_canceled)
                {
                    return;
                }
                // _attempt is already raised here. With retryDelaySeconds 2, the first failure
                // waits 2 s and the second waits 4 s. With a limit of 3, sends 1, 2 and 3 are
                // allowed, and a retriable error on the third goes to the caller.
                if (err != null && err.retriable && _attempt < _maxAttempts)
                {
                    _retry(err.retryDelaySeconds * _attempt);
                    return;
                }
                // Marked done before queueing, so any transport result arriving before the queued
                // action runs is already ignored.
                _done = true;
                MainThreadManager.Instance.QueueEvent(() => 
                {
                    if (res != null)
                    {
                        res.OriginalRequest = this;
                    }
                    this._client.RequestDone(this);
                    this._client.Middleware.ExecuteAfterResponse(err, res);
                    if (err != null)
                    {
                        callback(err, null);
                    }
                    else
                    {
                        callback(null, res);
                    }
                });        
            }; 

            // Retries are only scheduled below the limit. So this branch is reached when the limit
            // is zero or negative, and in that case the first Send reports a timeout without
            // sending anything.
            if (_attempt >= _maxAttempts)
            {
                // max attempts passed, kill it
                middlewareCallback(ResponseError.TimedOut(), null);
                return;
            }

            // Before-request middleware runs on every attempt before the counter is raised, so on
            // the first send it sees Attempt 0.
            this._client.Middleware.ExecuteBeforeRequest(this);
            this._attempt++;
            // The transport is chosen on the main thread at send time, so a retry can switch
            // between socket and HTTP if the socket opened or closed in between. ForceSocket takes
            // precedence over ForceHTTP.
            Action _retryMain = delegate()
            {
                MainThreadManager.Instance.QueueEvent(() =>
                {
                    if (_forceSocket)
                    {
                        this.SendSocketMessage<T>(middlewareCallback);
                        return;
                    }

                    if (_forceHttp)
                    {
                        this.SendHTTP<T>(middlewareCallback);
                        return;
                    }

                    if (this._client.Socket != null && this._client.Socket.IsOpen)
                    {
                        this.SendSocketMessage<T>(middlewareCallback);
                    } 
                    else
                    {
                        this.SendHTTP<T>(middlewareCallback);
                    }
                });
            };
            _retryMain();
        }

        private void SendHTTP<T>(Action<ResponseError, T> callback) where T : BaseResponseWrapper
        {
            // The path is appended to the base URI as is, with no separator added.
            var uri = this._client.URI + this._path;
            var methodHTTP = BestHTTP.HTTPMethods.Get;
            if (this._method == POST)
            {
                methodHTTP = BestHTTP.HTTPMethods.Post;
            } 
            else if (this._method == PUT)
            {
                methodHTTP = BestHTTP.HTTPMethods.Put;
            } 
            else if (this._method == DELETE)
            {
                methodHTTP = BestHTTP.HTTPMethods.Delete;
            }
            // GET bodies become query parameters from the body's top-level JSON fields. Keys and
            // values are URL encoded; a null field value becomes an empty value.
            if (_method == GET && _body != null)
            {
                var data = JsonConvert.SerializeObject(_body);
                var dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
                foreach (KeyValuePair<string, object> kvp in dictionary)
                {
                    if (!uri.Contains("?"))
                    {
                        uri = uri + "?";
                    }
                    else
                    {
                        uri = uri + "&";
                    }
                    // Nested objects and arrays are written as compact JSON. For example,
                    // {"ids":[1,2]} becomes ids=%5B1%2C2%5D.
                    var value = kvp.Value is Newtonsoft.Json.Linq.JContainer ? ((Newtonsoft.Json.Linq.JContainer)kvp.Value).ToString(Formatting.None) : Convert.ToString(kvp.Value);
                    uri = uri + Uri.EscapeDataString(kvp.Key) + "=" + Uri.EscapeDataString(value);
                }
            }
            var request = new BestHTTP.HTTPRequest(
                new Uri(uri),
                methodHTTP, 
                delegate(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse res) 
                {
                    // A 5xx status is checked before the request state, so it is reported as
                    // ServerUnavailable with its code even when the body would parse.
                    if (res != null && res.StatusCode >= 500)
                    {
                        callback(ResponseError.ServerUnavailable(res.StatusCode), null);
                        return;
                    }
                    switch (req.State) 
                    {
                        case BestHTTP.HTTPRequestStates.Finished:
                            // Raw mode skips JSON parsing and hands over the BestHTTP response
                            // wrapped in a BaseResponseWrapper. The Convert.ChangeType cast only
                            // succeeds when T is BaseResponseWrapper itself.
                            if (this._rawResponse)
                            {
                                BaseResponseWrapper rawResponse = new BaseResponseWrapper();
                                rawResponse.httpResponse = res;
                                callback(null, (T)Convert.ChangeType(rawResponse, typeof(T)));
                                return;
                            }
                            // This path reports both an error object in the body and a failure to
                            // parse.
                            ResponseDeserializer.DeserializeHTTPResponse<T>(this, res.DataAsText, delegate(ResponseError err, T obj)
                            {
                                if (err != null)
                                {
                                    callback(err, null);
                                } else
                                {
                                    callback(null, obj);
                                }
                            });
                            break;
                        case BestHTTP.HTTPRequestStates.Error:
                            callback(ResponseError.NoConnection(), null);
                            break;
                        case BestHTTP.HTTPRequestStates.Aborted:
                            callback(ResponseError.Aborted(), null);
                            break;
                        case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
                            callback(ResponseError.TimedOut(), null);                    
                            break;
                        case BestHTTP.HTTPRequestStates.TimedOut:
                            callback(ResponseError.TimedOut(), null);                          
                            break;
                    }
                }
            ); 
            // The whole-request timeout uses the longer per-attempt value. The connect timeout
            // always stays at the client default.
            request.Timeout = TimeSpan.FromMilliseconds(_timeoutMs);
            request.ConnectTimeout = TimeSpan.FromMilliseconds(Client.DEFAULT_TIMEOUT_MS);
            // The body is always serialized, but only non-GET requests attach it. A null body is
            // serialized as the JSON text null.
            this._rawBody = JsonConvert.SerializeObject(this._body, new StringEnumConverter());
            if (_method != GET)
            {  
                request.RawData = Encoding.UTF8.GetBytes(this._rawBody);
            }

            foreach (KeyValuePair<string, string> kvp in this._headers)
            {
                request.AddHeader(kvp.Key, kvp.Value);
            }

            if (_downloadProgressDelegate != null)
            {
                request.OnProgress = _downloadProgressDelegate;
            }

            // Every HTTP request, including GET, gets the JSON content headers after the custom
            // ones.
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accepts", "application/json");
            
            request.Send();
        }

        

        /// <summary>
        /// On the socket, the request path is the event name, and headers and body travel together
        /// in one Payload. The local done flag lets only the first of ack, error or disconnect, and
        /// timeout call back for this attempt.
        /// </summary>
        private void SendSocketMessage<T>(Action<ResponseError, T> callback) where T : BaseResponseWrapper
        {
            var payload = new Payload(this._headers, this._body);
            this._rawBody = JsonConvert.SerializeObject(payload, new StringEnumConverter());
            bool done = false;
            // Any socket error or disconnect while this attempt waits ends it with a timeout
            // error.
            SocketIOCallback socketErrorCallback = delegate (Socket socket, Packet packat, object[] args) 
            {
                if (done)
                {
                    return;
                }
                done = true;
                callback(ResponseError.TimedOut(), null);
            };
            // The error and disconnect handlers are removed when an ack arrives or the timeout
            // fires. After a timeout-by-disconnect, they stay registered.
            this._client.Socket.On(SocketIOEventTypes.Error, socketErrorCallback);
            this._client.Socket.On(SocketIOEventTypes.Disconnect, socketErrorCallback);
            // The timer fires on a timer thread. The done check and the handler removal happen on
            // the main thread. The timer is not stopped when an ack arrives; it still fires, then
            // returns on the done check.
            EasyTimer.SetTimeout(() =>
            {
                MainThreadManager.Instance.QueueEvent(() =>
                {
                    if (done)
                    {
                        return;
                    }
                    done = true;
                    this._client.Socket.Off(SocketIOEventTypes.Error, socketErrorCallback);
                    this._client.Socket.Off(SocketIOEventTypes.Disconnect, socketErrorCallback);
                    callback(ResponseError.TimedOut(), null);
                });
            }, _timeoutMs);
            // The ack arguments go to DeserializeSocketResponse, which reads an error from the
            // first argument and the result from the second.
            this._client.Socket.Emit(this._path, delegate (Socket socket, Packet packet, object[] args) 
            {
                if (done)
                {
                    return;
                }
                done = true;
                this._client.Socket.Off(SocketIOEventTypes.Error, socketErrorCallback);
                this._client.Socket.Off(SocketIOEventTypes.Disconnect, socketErrorCallback);
                ResponseDeserializer.DeserializeSocketResponse<T>(this, args, delegate (ResponseError err, T obj)
                {
                    if (err != null)
                    {
                        callback(err, null);
                    } else
                    {
                        callback(null, obj);
                    }
                });
            }, this._rawBody);
        }
	}
}
