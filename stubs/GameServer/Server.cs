// Stand-in for the game's server (the one behind 001_UI's BELNEZA/Client/Service): HTTP and the Socket.IO-like WebSocket
// protocol (JSON frames: emit, ack, event), on 127.0.0.1 only. Game routes live in Routes (a file per feature, see Routes.cs); other
// parts plug in a TryHandle-shaped handler (the analytics SDK's Analytics, the game data files' Gamedata).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>A plug-in route handler: answers the request (path with its query string) or returns false.</summary>
    public delegate bool RouteHandler(string method, string path, string body, out int status, out string response);

    public class Server
    {
        readonly HttpListener listener = new();
        readonly List<RouteHandler> handlers = new();
        readonly List<SocketSession> sockets = new();
        readonly CancellationTokenSource stopping = new();

        Server(int port)
        {
            Port = port;
            Tables = GameTables.Load();
            Gamedata = new Gamedata(port);
            State = new State(Tables);
            Routes = new Routes();
            Register(new Analytics(port).TryHandle);
            Register(Gamedata.TryHandle);
        }

        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port;
        public State State { get; }
        public GameTables Tables { get; }
        public Gamedata Gamedata { get; }
        public Routes Routes { get; }

        /// <summary>Starts a server on 127.0.0.1:port (a free port for 0) and returns it running.</summary>
        public static Server Start(int port)
        {
            var server = new Server(port == 0 ? FreePort() : port);
            server.listener.Prefixes.Add(server.BaseUrl + "/");
            server.listener.Start();
            _ = server.AcceptLoop();
            Log("listening on " + server.BaseUrl);
            return server;
        }

        public void Register(RouteHandler handler) => handlers.Add(handler);

        public void Stop()
        {
            if (stopping.IsCancellationRequested)
                return;
            stopping.Cancel();
            foreach (var s in Sessions())
                s.Abort();
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        /// <summary>Pushes an event to every connected socket as [null, {payload, _msg_id_, _must_ack_}]. A message that must
        /// be acknowledged stays in State.PendingAcks until the client posts /user/ack with its id.</summary>
        public void Push(string eventName, object payload, bool mustAck = false)
        {
            string id = Guid.NewGuid().ToString("N");
            if (mustAck)
                lock (State) State.PendingAcks.Add(id);
            var message = new JObject { ["payload"] = payload == null ? JValue.CreateNull() : JToken.FromObject(payload), ["_msg_id_"] = id, ["_must_ack_"] = mustAck };
            var frame = new JObject { ["type"] = "event", ["event"] = eventName, ["args"] = new JArray(JValue.CreateNull(), message) };
            foreach (var s in Sessions())
                _ = s.SendAsync(frame);
        }

        /// <summary>Number of open sockets.</summary>
        public int SocketCount => Sessions().Length;

        SocketSession[] Sessions() { lock (sockets) return sockets.ToArray(); }

        async Task AcceptLoop()
        {
            while (!stopping.IsCancellationRequested)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) when (stopping.IsCancellationRequested) { return; }
                catch (HttpListenerException e) { Log("accept failed: " + e.Message); continue; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        async Task Serve(HttpListenerContext ctx)
        {
            try
            {
                var req = ctx.Request;
                string rawUrl = req.RawUrl ?? "/";
                if (req.IsWebSocketRequest && rawUrl.StartsWith("/socket.io", StringComparison.Ordinal))
                {
                    var ws = await ctx.AcceptWebSocketAsync(null);
                    await RunSocket(ws.WebSocket);
                    return;
                }
                string body;
                using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
                    body = await reader.ReadToEndAsync();
                var headers = req.Headers.AllKeys.Where(k => k != null).ToDictionary(k => k.ToLowerInvariant(), k => req.Headers[k]);
                Reply reply = Dispatch(req.HttpMethod, rawUrl, headers, body);
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Text ?? "");
                ctx.Response.StatusCode = reply.Status;
                ctx.Response.ContentType = reply.ContentType;
                ctx.Response.ContentLength64 = bytes.Length;
                await ctx.Response.OutputStream.WriteAsync(bytes);
                ctx.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException || e is WebSocketException)
            {
                // The client went away.
            }
            catch (Exception e)
            {
                Log("request failed: " + e);
            }
        }

        /// <summary>Game routes first, then the plug-ins; anything else is a wrapped 404.</summary>
        Reply Dispatch(string method, string rawUrl, IReadOnlyDictionary<string, string> headers, string body)
        {
            int q = rawUrl.IndexOf('?');
            string path = q < 0 ? rawUrl : rawUrl.Substring(0, q);
            string query = q < 0 ? "" : rawUrl.Substring(q + 1);
            Reply reply = Routes.Handle(this, method, path, query, headers, body);
            if (reply != null)
                return reply;
            foreach (var h in handlers)
                if (h(method, rawUrl, body, out int status, out string response))
                    return new Reply(status, response ?? "");
            Log("no route for " + method + " " + path);
            return new Call(this, method, path, headers, new JObject()).Error(404, "ID_ERROR_PROCESSING_REQUEST");
        }

        async Task RunSocket(WebSocket ws)
        {
            var session = new SocketSession(ws);
            lock (sockets) sockets.Add(session);
            Log("socket connected");
            try
            {
                var buffer = new byte[16 * 1024];
                var message = new MemoryStream();
                while (ws.State == WebSocketState.Open && !stopping.IsCancellationRequested)
                {
                    WebSocketReceiveResult r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), stopping.Token);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        break;
                    }
                    message.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage)
                        continue;
                    string text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                    message.SetLength(0);
                    if (r.MessageType == WebSocketMessageType.Text)
                        await OnFrame(session, text);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is ObjectDisposedException) { }
            finally
            {
                lock (sockets) sockets.Remove(session);
                session.Abort();
                Log("socket closed");
            }
        }

        /// <summary>An emit of event "/path" whose args[0] is the JSON of {headers, body} reaches the same routes as an HTTP
        /// POST; its ack carries [error, null] or [null, response].</summary>
        async Task OnFrame(SocketSession session, string text)
        {
            JObject frame;
            try { frame = JObject.Parse(text); }
            catch (JsonException) { Log("bad socket frame"); return; }
            // Frames are plain JSON objects with a type field, not the Engine.IO packets with a
            // leading numeric type that the Socket.IO protocol uses, so a client must speak this
            // format.
            if ((string)frame["type"] != "emit")
                return;
            string eventName = (string)frame["event"] ?? "";
            JToken first = (frame["args"] as JArray)?.FirstOrDefault();
            JObject payload = first?.Type == JTokenType.String ? Json.ParseObject((string)first) : first as JObject;
            var headers = (payload?["headers"] as JObject)?.Properties().ToDictionary(p => p.Name.ToLowerInvariant(), p => (string)p.Value)
                          ?? new Dictionary<string, string>();
            JToken body = payload?["body"];
            Reply reply = Dispatch("SOCKET", eventName, headers, body == null || body.Type == JTokenType.Null ? "" : body.ToString(Formatting.None));

            JToken id = frame["id"];
            if (id == null || id.Type == JTokenType.Null)
                return;
            JToken answer = Json.ParseToken(reply.Text) ?? reply.Text;
            JToken error = reply.Status >= 400 ? (answer as JObject)?["error"] ?? new JObject { ["message"] = "ID_ERROR_PROCESSING_REQUEST", ["statusCode"] = reply.Status } : null;
            var args = error != null ? new JArray(error, JValue.CreateNull()) : new JArray(JValue.CreateNull(), answer);
            await session.SendAsync(new JObject { ["type"] = "ack", ["id"] = id, ["args"] = args });
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        internal static void Log(string line) => Console.WriteLine("[GameServer] " + line);

        sealed class SocketSession
        {
            readonly WebSocket ws;
            readonly SemaphoreSlim sending = new(1, 1);

            public SocketSession(WebSocket ws) { this.ws = ws; }

            public async Task SendAsync(JObject frame)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(frame.ToString(Formatting.None));
                await sending.WaitAsync();
                try
                {
                    if (ws.State == WebSocketState.Open)
                        await ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException) { }
                finally { sending.Release(); }
            }

            public void Abort()
            {
                try { ws.Abort(); } catch (ObjectDisposedException) { }
            }
        }
    }

    /// <summary>An answer: status, body text and its content type.</summary>
    public sealed class Reply
    {
        public Reply(int status, string text, string contentType = "application/json")
        {
            Status = status;
            Text = text;
            ContentType = contentType;
        }

        public int Status { get; }
        public string Text { get; }
        public string ContentType { get; }
    }
}
