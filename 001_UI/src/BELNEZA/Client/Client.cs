/*
 * Wraps a BestHTTP Socket.IO connection and tracks the requests made through it. Connect builds
 * the SocketManager at URI plus "/socket.io/", and each socket event registration method does
 * nothing until Connect has run. At creates a RequestBuilder and records it by RequestId in a
 * table; RequestDone removes the entry, and CancelPendingRequests and GetActiveRequestCount read
 * the table. Socket messages are deserialized, dropped if their message ID was already seen, and
 * acknowledged with a background POST when flagged, before they reach the caller.
 */
using BestHTTP;
using BestHTTP.SocketIO;
using BestHTTP.SocketIO.Events;
using BestHTTP.SocketIO.Transports;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace BELNEZA.Client
{
    public class Client
    {
        public static int DEBUG_DELAYED_CALLBACK = 0;
        public static int DEFAULT_TIMEOUT_MS = 30000; //30 seconds
        public static int DEFAULT_DELAY_RETRY_SECONDS = 5;
        public static int MAX_ATTEMPTS = 3;
        /// <summary>
        /// Connect's default options allow one more reconnection attempt than this value, so the
        /// default of 3 gives 4.
        /// </summary>
        public static int MAX_RECONNECT_ATTEMPTS = 3;
        public static double TIMEOUT_ATTEMPT_FACTOR = .6;
        public static int SLOW_CONNECTION_THRESHOLD = 3;
        public static int EXTREMELY_SLOW_CONNECTION_THRESHOLD = 10;

        private ClientMiddleware _middleware = new ClientMiddleware();
        private BestHTTP.SocketIO.Socket _socket;
        private SocketManager _socketManager;

        /// <summary>
        /// Requests keyed by RequestId. An entry stays until RequestDone removes it, even after
        /// Cancel.
        /// </summary>
        private Dictionary<string, RequestBuilder> _activeRequests = new Dictionary<string, RequestBuilder>();
        /// <summary>
        /// IDs of socket messages already passed on by On; a later message carrying one of these
        /// IDs is dropped.
        /// </summary>
        private List<string> _socketMessagesReceived = new List<string>();

        private int _activeRequestCount = 0;

        public Client(string uri = null)
        {
            if (uri == null)
            {
                uri = "";
            }

            URI = uri;
        }

        public BestHTTP.SocketIO.Socket Socket
        {
            get
            {
                return _socket;
            }
        }

        public BestHTTP.SocketIO.SocketManager SocketManager
        {
            get
            {
                return _socketManager;
            }
        }

        public ClientMiddleware Middleware
        {
            get
            {
                return _middleware;
            }
        }

        /// <summary>
        /// Counts only foreground requests that are not cancelled, so background calls such as the
        /// acknowledgement POST in On are left out.
        /// </summary>
        public int GetActiveRequestCount()
        {
            int count = 0;
            foreach (RequestBuilder req in _activeRequests.Values)
            {
                if (!req.IsBackground && !req.IsCanceled())
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Cancels every tracked request but leaves it in the table; removal still goes through
        /// RequestDone.
        /// </summary>
        public void CancelPendingRequests()
        {
            foreach (RequestBuilder req in _activeRequests.Values)
            {
                req.Cancel();
            }
        }

        public void RequestDone(RequestBuilder req)
        {
            if (_activeRequests.ContainsKey(req.RequestId))
                _activeRequests.Remove(req.RequestId);
        }

        /// <summary>
        /// With no options, the defaults use the WebSocket transport only, a DEFAULT_TIMEOUT_MS
        /// timeout and MAX_RECONNECT_ATTEMPTS + 1 reconnection attempts. Options that are passed in
        /// are used as given. Each call replaces the stored manager and socket.
        /// </summary>
        public Client Connect(SocketOptions options = null)
        {
            if(options == null)
            {
                options = new SocketOptions();
                options.ReconnectionAttempts = MAX_RECONNECT_ATTEMPTS + 1;
                options.Timeout = TimeSpan.FromMilliseconds(DEFAULT_TIMEOUT_MS);
                options.ConnectWith = TransportTypes.WebSocket;
            }
            // The path is appended to URI as given, so the URI must carry no trailing path of its
            // own.
            string uri = URI + "/socket.io/";
            _socketManager = new SocketManager(new Uri(uri), options);
            _socket = _socketManager.Socket;
            return this;
        }

        public bool UseHTTP;
        public string URI;
       
        private void RandomConnKill()
        {
            EasyTimer.SetTimeout(
                () =>
                {
                    MainThreadManager.Instance.QueueEvent(() =>
                        {
                        });
                },
                UnityEngine.Random.Range(60, 120)*1000
                );
        }

        /// <summary>
        /// Cancels the tracked requests first, then disconnects the socket if Connect has run.
        /// </summary>
        public void Disconnect()
        {
            CancelPendingRequests();
            if (_socket != null)
                _socket.Disconnect();
        }

        /// <summary>
        /// Each builder is recorded before it is returned. A request that is never sent still
        /// counts in GetActiveRequestCount until it is cancelled or RequestDone runs.
        /// </summary>
        public RequestBuilder At(string path)
        {
            RequestBuilder builder = new RequestBuilder(this, path);

            if (!_activeRequests.ContainsKey(builder.RequestId))
                _activeRequests.Add(builder.RequestId, builder);

            return builder;
        }

        /// <summary>
        /// Each packet's args are deserialized into MessageReceived&lt;T&gt;. A repeated message ID
        /// is dropped before the error check, so a duplicate never reaches the callback. An error
        /// passes default(T); a null message passes no error and default(T).
        /// </summary>
        public void On<T>(string message, Action<ResponseError, T> callback)
        {
            if (_socket == null)
                return;

            _socket.On(message, (socket, packet, args) =>
                {
                    ResponseDeserializer.DeserializeSocketResponse<MessageReceived<T>>(null, args, (err, msg) =>
                        {
                            if (msg != null && msg.MessageId != null)
                            {
                                if (_socketMessagesReceived.Contains(msg.MessageId))
                                    return;

                                _socketMessagesReceived.Add(msg.MessageId);
                            }

                            if (err != null)
                            {
                                callback(err, default(T));
                            }
                            else if (msg == null)
                            {
                                callback(null, default(T));
                            }
                            else {
                                // Posts the message ID under "_msg_id_" to "/user/ack" as a
                                // background request. The reply is ignored, and the callback below
                                // runs without waiting for it.
                                if (msg.MustAck)
                                {
                                    Dictionary<string, string> payload = new Dictionary<string, string>();
                                    payload["_msg_id_"] = msg.MessageId;
                                    this.At("/user/ack").Background().Body(payload)
                                        .Post<BaseResponseWrapper>((ackErr, ackRes) =>
                                        {

                                        });
                                }

                                callback(null, msg.payload);
                            }

                        });
                });
        }

        public void Off(string eventName)
        {
            if (_socket != null)
                _socket.Off(eventName);
        }

        public void OnConnect(SocketIOCallback callback)
        {
            if (_socket == null)
                return;

            _socket.On(SocketIOEventTypes.Connect, callback);
        }

        public void OnDisconnect(SocketIOCallback callback)
        {
            if (_socket == null)
                return;

            _socket.On(SocketIOEventTypes.Disconnect, callback);
        }

        public void OnError(SocketIOCallback callback)
        {
            if (_socket == null)
                return;

            _socket.On(SocketIOEventTypes.Error, callback);
        }

        public void OnReconnecting(SocketIOCallback callback)
        {
            if (_socket == null)
                return;

            _socket.On("reconnecting", callback);
        }

        public void OnReconnect(SocketIOCallback callback)
        {
            if (_socket == null)
                return;

            _socket.On("reconnect", callback);
        }

        public void OnReconnectFailed(SocketIOCallback callback)
        {
            if (_socket == null)
                return;

            _socket.On("reconnect_failed", callback);
        }

        /// <summary>
        /// Unlike Disconnect, this closes the whole manager and does not cancel tracked requests.
        /// </summary>
        public void Close()
        {
            if (_socketManager == null)
                return;

            _socketManager.Close();
        }
    }
}
