// Stand-in for Best HTTP (Pro)'s Socket.IO client: one WebSocket (System.Net.WebSockets) speaking JSON frames (emit, ack, event) to the server stand-in; events and acks run on the Unity main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using BestHTTP.SocketIO.Events;
using BestHTTP.SocketIO.Transports;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.StandIn;

namespace BestHTTP.SocketIO.Transports
{
    public enum TransportTypes { Polling, WebSocket }
}

namespace BestHTTP.SocketIO.Events
{
    public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);

    public delegate void SocketIOAckCallback(Socket socket, Packet packet, params object[] args);

    public enum SocketIOEventTypes { Connect, Disconnect, Event, Ack, Error }
}

namespace BestHTTP.SocketIO
{
    public class SocketOptions
    {
        /// <summary>
        /// ConnectWith is never read: this stub always opens a WebSocket, while Best HTTP can also
        /// connect by long polling.
        /// </summary>
        public TransportTypes ConnectWith { get; set; } = TransportTypes.WebSocket;
        public bool AutoConnect { get; set; } = true;
        public bool Reconnection { get; set; } = true;
        public int ReconnectionAttempts { get; set; } = int.MaxValue;
        public TimeSpan ReconnectionDelay { get; set; } = TimeSpan.FromSeconds(1);
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(20);
    }

    /// <summary>The frame an event or ack came in (its event name, ack id and raw JSON).</summary>
    public class Packet
    {
        internal Packet(string eventName, int id, string payload)
        {
            EventName = eventName;
            Id = id;
            Payload = payload;
        }

        public string EventName { get; }
        public int Id { get; }
        public string Payload { get; }
    }

    public class Socket
    {
        readonly Dictionary<string, List<SocketIOCallback>> _handlers = new Dictionary<string, List<SocketIOCallback>>();

        internal Socket(SocketManager manager) { Manager = manager; }

        public SocketManager Manager { get; }

        /// <summary>True between the Connect and Disconnect events (read on the main thread).</summary>
        public bool IsOpen { get; internal set; }

        public Socket On(string eventName, SocketIOCallback callback)
        {
            if (!_handlers.TryGetValue(eventName, out var list))
                _handlers[eventName] = list = new List<SocketIOCallback>();
            list.Add(callback);
            return this;
        }

        public Socket On(SocketIOEventTypes type, SocketIOCallback callback) => On(NameOf(type), callback);

        public void Off(string eventName) => _handlers.Remove(eventName);

        public void Off(SocketIOEventTypes type, SocketIOCallback callback)
        {
            if (_handlers.TryGetValue(NameOf(type), out var list))
                list.Remove(callback);
        }

        /// <summary>Sends {"type":"emit","event","id","args"}; the ack callback gets the args of the server's {"type":"ack"} frame.</summary>
        public Socket Emit(string eventName, SocketIOAckCallback callback, params object[] args)
        {
            Manager.Send(eventName, callback, args ?? new object[0]);
            return this;
        }

        public void Disconnect() => Manager.Close();

        internal void Raise(string eventName, Packet packet, object[] args)
        {
            if (!_handlers.TryGetValue(eventName, out var list))
                return;
            foreach (var cb in list.ToArray())
            {
                try { cb(this, packet, args); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }

        internal static string NameOf(SocketIOEventTypes type) => type switch
        {
            SocketIOEventTypes.Connect => "connect",
            SocketIOEventTypes.Disconnect => "disconnect",
            SocketIOEventTypes.Error => "error",
            _ => type.ToString().ToLowerInvariant(),
        };
    }

    public class SocketManager
    {
        readonly Uri _wsUri;
        readonly object _lock = new object();
        readonly Dictionary<int, SocketIOAckCallback> _acks = new Dictionary<int, SocketIOAckCallback>();
        readonly CancellationTokenSource _closed = new CancellationTokenSource();
        Channel<string> _outbox;
        int _nextAckId;
        bool _started;

        public SocketManager(Uri uri, SocketOptions options)
        {
            Uri = uri;
            Options = options ?? new SocketOptions();
            var b = new UriBuilder(uri);
            b.Scheme = uri.Scheme == "https" || uri.Scheme == "wss" ? "wss" : "ws";
            _wsUri = b.Uri;
            Socket = new Socket(this);
            if (Options.AutoConnect)
                Open();
        }

        public Uri Uri { get; }
        public SocketOptions Options { get; }
        /// <summary>
        /// There is one Socket per manager and no namespaces, unlike Best HTTP, where
        /// GetSocket(nsp) returns a socket for each namespace.
        /// </summary>
        public Socket Socket { get; }

        public void Open()
        {
            if (_started || _closed.IsCancellationRequested)
                return;
            _started = true;
            Task.Run(RunAsync);
        }

        /// <summary>Closes the connection for good (no reconnection); Disconnect fires if it was open.</summary>
        public void Close()
        {
            if (_closed.IsCancellationRequested)
                return;
            _closed.Cancel();
        }

        internal void Send(string eventName, SocketIOAckCallback callback, object[] args)
        {
            Channel<string> outbox;
            int? id = null;
            lock (_lock)
            {
                outbox = _outbox;
                if (outbox == null)
                    return; // not connected: dropped, as no ack could come back
                if (callback != null)
                {
                    id = ++_nextAckId;
                    _acks[id.Value] = callback;
                }
            }
            // The frames are this stub's own JSON objects, not Socket.IO or Engine.IO packets, so
            // only a server that speaks the same format can answer; Best HTTP speaks the Socket.IO
            // protocol.
            var frame = new JObject
            {
                ["type"] = "emit",
                ["event"] = eventName,
                ["id"] = id.HasValue ? new JValue(id.Value) : JValue.CreateNull(),
                ["args"] = new JArray(args.Select(a => a == null ? JValue.CreateNull() : JToken.FromObject(a))),
            };
            outbox.Writer.TryWrite(frame.ToString(Formatting.None));
        }

        async Task RunAsync()
        {
            int attempt = 0;
            CancellationToken closed = _closed.Token;
            while (!closed.IsCancellationRequested)
            {
                if (attempt > 0)
                {
                    int n = attempt;
                    Post("reconnecting", n);
                    // The delay is the same before every attempt, unlike Best HTTP, which grows it
                    // from ReconnectionDelay up to ReconnectionDelayMax with a random factor.
                    try { await Task.Delay(Options.ReconnectionDelay, closed); } catch (OperationCanceledException) { break; }
                }
                var ws = new ClientWebSocket();
                ws.Options.KeepAliveInterval = TimeSpan.FromSeconds(10);
                // Liveness is checked with WebSocket keep-alive pings, not with the Engine.IO ping
                // and pong packets that Best HTTP uses.
                ws.Options.KeepAliveTimeout = Options.Timeout; // a silent (half-open) connection counts as lost
                try
                {
                    using var timeout = CancellationTokenSource.CreateLinkedTokenSource(closed);
                    timeout.CancelAfter(Options.Timeout);
                    await ws.ConnectAsync(_wsUri, timeout.Token);
                }
                catch (Exception e)
                {
                    ws.Dispose();
                    if (closed.IsCancellationRequested)
                        break;
                    Post("error", e.Message);
                    if (!Options.Reconnection || attempt >= Options.ReconnectionAttempts)
                    {
                        if (attempt > 0)
                            Post("reconnect_failed");
                        break;
                    }
                    attempt++;
                    continue;
                }

                var outbox = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
                lock (_lock) _outbox = outbox;
                bool reconnected = attempt > 0;
                attempt = 0;
                Player.Post(() =>
                {
                    Socket.IsOpen = true;
                    if (reconnected)
                        Socket.Raise("reconnect", null, new object[0]);
                    Socket.Raise("connect", null, new object[0]);
                });

                Task sender = SendLoopAsync(ws, outbox.Reader, closed);
                string failure = await ReceiveLoopAsync(ws, closed);
                lock (_lock)
                {
                    _outbox = null;
                    _acks.Clear(); // acks of a lost connection never come
                }
                outbox.Writer.TryComplete();
                try { await sender; } catch { }
                if (ws.State == WebSocketState.Open || ws.State == WebSocketState.CloseReceived)
                {
                    try
                    {
                        using var bye = new CancellationTokenSource(1000);
                        await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", bye.Token);
                    }
                    catch { }
                }
                ws.Dispose();
                Player.Post(() =>
                {
                    Socket.IsOpen = false;
                    if (failure != null)
                        Socket.Raise("error", null, new object[] { failure });
                    Socket.Raise("disconnect", null, new object[0]);
                });
                if (closed.IsCancellationRequested || !Options.Reconnection || Options.ReconnectionAttempts <= 0)
                    break;
                attempt = 1;
            }
        }

        static async Task SendLoopAsync(ClientWebSocket ws, ChannelReader<string> reader, CancellationToken closed)
        {
            while (await reader.WaitToReadAsync(closed))
                while (reader.TryRead(out string text))
                    await ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, closed);
        }

        /// <summary>Reads frames until the socket closes; returns an error text if it failed, null if it closed normally.</summary>
        async Task<string> ReceiveLoopAsync(ClientWebSocket ws, CancellationToken closed)
        {
            var buffer = new byte[16 * 1024];
            var message = new MemoryStream();
            try
            {
                while (!closed.IsCancellationRequested)
                {
                    WebSocketReceiveResult r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), closed);
                    if (r.MessageType == WebSocketMessageType.Close)
                        return null;
                    message.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage)
                        continue;
                    string text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                    message.SetLength(0);
                    if (r.MessageType == WebSocketMessageType.Text)
                        Dispatch(text);
                }
                return null;
            }
            catch (OperationCanceledException) when (closed.IsCancellationRequested)
            {
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        void Dispatch(string text)
        {
            JObject frame;
            try { frame = JObject.Parse(text); }
            catch (JsonException e)
            {
                Post("error", "bad frame: " + e.Message);
                return;
            }
            object[] args = frame["args"] is JArray a ? a.Select(ToPlain).ToArray() : new object[0];
            string type = (string)frame["type"];
            if (type == "ack")
            {
                int id = (int?)frame["id"] ?? -1;
                SocketIOAckCallback cb;
                lock (_lock)
                {
                    if (!_acks.Remove(id, out cb))
                        return;
                }
                var packet = new Packet(null, id, text);
                Player.Post(() =>
                {
                    try { cb(Socket, packet, args); }
                    catch (Exception e) { UnityEngine.Debug.LogException(e); }
                });
            }
            else if (type == "event")
            {
                string name = (string)frame["event"];
                var packet = new Packet(name, -1, text);
                Player.Post(() => Socket.Raise(name, packet, args));
            }
        }

        void Post(string eventName, params object[] args) => Player.Post(() => Socket.Raise(eventName, null, args));

        /// <summary>JSON objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, values their CLR value.</summary>
        static object ToPlain(JToken t) => t.Type switch
        {
            JTokenType.Object => ((JObject)t).Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value)),
            JTokenType.Array => t.Select(ToPlain).ToList(),
            JTokenType.Null or JTokenType.Undefined => null,
            _ => ((JValue)t).Value,
        };
    }
}
