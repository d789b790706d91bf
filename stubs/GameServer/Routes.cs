// Stand-in for the game's server: the route registry. Each feature is a class implementing IRouteModule (a file per
// feature, e.g. UserRoutes.cs); Routes finds them all in this assembly and lets them register their routes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public delegate Reply Handler(Call call);

    /// <summary>A feature's routes. Implementations need a parameterless constructor; Routes creates one of each.</summary>
    public interface IRouteModule
    {
        void Register(Routes routes);
    }

    public class Routes
    {
        sealed record Entry(string Method, string Path, bool Prefix, bool Auth, Handler Handler);

        readonly List<Entry> entries = new();

        public Routes()
        {
            foreach (Type t in Assembly.GetExecutingAssembly().GetTypes()
                         .Where(t => typeof(IRouteModule).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                         .OrderBy(t => t.FullName, StringComparer.Ordinal))
                ((IRouteModule)Activator.CreateInstance(t)).Register(this);
        }

        /// <summary>Adds a route. A path ending in "/*" matches everything under it. With auth, the request must carry the
        /// session token of the user's login (header x-access-token) or it gets a 401. Over the socket, which carries no
        /// HTTP method, a route is found by its path alone.</summary>
        public void Route(string method, string path, Handler handler, bool auth = true)
        {
            bool prefix = path.EndsWith("/*", StringComparison.Ordinal);
            entries.Add(new Entry(method.ToUpperInvariant(), prefix ? path.Substring(0, path.Length - 1) : path, prefix, auth, handler));
        }

        /// <summary>Null when no route matches. Handlers run one at a time (under the State's lock), so they may change the
        /// State freely. The body is the request's JSON object; for a GET, the query string's fields.</summary>
        public Reply Handle(Server server, string method, string path, string query, IReadOnlyDictionary<string, string> headers, string body)
        {
            bool socket = method == "SOCKET";
            Entry entry = entries.FirstOrDefault(e => (socket || e.Method == method.ToUpperInvariant()) && (e.Prefix ? path.StartsWith(e.Path, StringComparison.Ordinal) : e.Path == path));
            if (entry == null)
                return null;

            JObject json = Json.ParseObject(body) ?? new JObject();
            foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                json[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }

            var call = new Call(server, socket ? "POST" : method.ToUpperInvariant(), path, headers, json);
            lock (server.State)
            {
                if (entry.Auth && server.State.PlayerForToken(call.Token) == null)
                    return call.Error(401, "ID_ERROR_SESSION_EXPIRED", fatal: true);
                try
                {
                    return entry.Handler(call);
                }
                catch (Exception e)
                {
                    Server.Log(method + " " + path + " failed: " + e);
                    return call.Error(500, "ID_ERROR_SERVER_UNAVAIL", retriable: true, fatal: true);
                }
            }
        }
    }

    /// <summary>One request as a route handler sees it, with the helpers that build the answer in the shape the client's
    /// ResponseDeserializer reads: {result, stat, user, inventory, gamedata, headers, ts} or {error, ts}.</summary>
    public sealed class Call
    {
        readonly JObject replyHeaders = new();

        public Call(Server server, string method, string path, IReadOnlyDictionary<string, string> headers, JObject body)
        {
            Server = server;
            Method = method;
            Path = path;
            Headers = headers;
            Body = body;
        }

        public Server Server { get; }
        public State State => Server.State;
        public GameTables Data => Server.Tables;
        public string Method { get; }
        public string Path { get; }
        public IReadOnlyDictionary<string, string> Headers { get; }
        public JObject Body { get; }

        public string Token => Headers.TryGetValue("x-access-token", out var t) ? t : null;

        Player signedIn;

        /// <summary>The user of this session; null before login.</summary>
        public Player Player => signedIn ?? State.PlayerForToken(Token);

        /// <summary>Opens a session for the player: the answer carries its access token and the player's data.</summary>
        public Call SignIn(Player p)
        {
            signedIn = p;
            return Header("x-access-token", State.OpenSession(p));
        }

        public string Str(string key) => Body[key]?.Type == JTokenType.Null ? null : (string)Body[key];
        public int Int(string key, int fallback = 0) => int.TryParse((string)Body[key], out int v) ? v : fallback;
        public bool Bool(string key) => Body[key]?.Type == JTokenType.Boolean ? (bool)Body[key] : Str(key) == "true";

        /// <summary>Adds a field to the answer's "headers" (e.g. the access token after a login).</summary>
        public Call Header(string key, string value)
        {
            replyHeaders[key] = value;
            return this;
        }

        /// <summary>A 200 answer with the result; the session user's stats always come along, the user and the inventory
        /// when asked for. Send the inventory only where the client does not add the drops itself, or it counts them twice.</summary>
        public Reply Ok(object result = null, bool user = false, bool inventory = false)
        {
            JObject o = Wrap();
            o["result"] = result == null ? JValue.CreateNull() : result as JToken ?? JToken.FromObject(result);
            Player p = Player;
            if (p != null)
            {
                o["stat"] = p.StatJson();
                if (user)
                    o["user"] = p.UserJson();
                if (inventory)
                    o["inventory"] = p.InventoryJson();
            }
            return new Reply(200, o.ToString(Formatting.None));
        }

        /// <summary>An error in the client's ResponseError shape, with the same HTTP status. A status of 500 or more reads as
        /// "server unavailable" on the client whatever the message.</summary>
        public Reply Error(int status, string message, bool retriable = false, bool fatal = false)
        {
            JObject o = Wrap();
            o["error"] = new JObject
            {
                ["message"] = message, ["statusCode"] = status, ["retriable"] = retriable, ["fatal"] = fatal, ["silent"] = false,
            };
            return new Reply(status, o.ToString(Formatting.None));
        }

        JObject Wrap()
        {
            var o = new JObject { ["ts"] = State.Now() };
            o["gamedata"] = Server.Gamedata.Info;
            if (replyHeaders.HasValues)
                o["headers"] = replyHeaders;
            return o;
        }
    }

    static class Json
    {
        public static JToken ParseToken(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            try { return JToken.Parse(text); }
            catch (JsonException) { return null; }
        }

        public static JObject ParseObject(string text) => ParseToken(text) as JObject;
    }
}
