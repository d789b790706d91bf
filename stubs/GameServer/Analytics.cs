// Stand-in for the NxSignal analytics server's routes (the 002 SDK's api/config, api/create_sig, api/raw).
// GameServer.Server hands each HTTP request to TryHandle; posted events are kept in memory (Events).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class Analytics
    {
        /// <summary>The config version the SDK's shipped Resources/config carries; a client on it gets no new config.</summary>
        public const string ConfigVersion = "1";

        readonly string baseUrl;
        readonly byte[] signingKey = RandomNumberGenerator.GetBytes(32);
        /// <summary>The signatures api/create_sig handed out, with the device id each was made for.</summary>
        readonly Dictionary<string, string> issued = new();

        /// <summary>Events received by api/raw, as posted (short column names, e.g. "et", "s1", "sig"). Lock it to read while serving.</summary>
        public List<JObject> Events { get; } = new();

        /// <param name="port">the server's port, written into the base URLs of a config this server hands out.</param>
        public Analytics(int port = 5080) { baseUrl = "http://127.0.0.1:" + port + "/"; }

        /// <param name="path">the request path with its query string, e.g. "/api/config?current_version=1".</param>
        public bool TryHandle(string method, string path, string body, out int status, out string response)
        {
            int q = path.IndexOf('?');
            string route = (q < 0 ? path : path.Substring(0, q)).Trim('/');
            string query = q < 0 ? "" : path.Substring(q + 1);
            status = 200;
            switch (method.ToUpperInvariant() + " " + route)
            {
                case "GET api/config":
                    // An empty answer means the client's config is current.
                    bool current = query.Split('&').Contains("current_version=" + ConfigVersion);
                    response = current ? "" : Config().ToString(Formatting.None);
                    return true;
                case "POST api/create_sig":
                    var req = Parse(body);
                    string key = (string)req?["api_key"], device = (string)req?["cyletix_device_id"];
                    if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(device))
                    {
                        status = 400;
                        response = "{\"success\":false}";
                        return true;
                    }
                    string sig;
                    using (var hmac = new HMACSHA256(signingKey))
                        sig = Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(key + "\n" + device))).ToLowerInvariant();
                    lock (issued) issued[sig] = device;
                    response = new JObject { ["success"] = true, ["sig"] = sig }.ToString(Formatting.None);
                    return true;
                case "POST api/raw":
                    // {nxa: app id, nxenv: environment, e: [events], nxv: payload version}; every event carries the signature
                    // handed out for its device (cdid).
                    var events = (Parse(body)?["e"] as JArray)?.ToList();
                    bool Signed(JToken e) { lock (issued) return e is JObject o && issued.TryGetValue((string)o["sig"] ?? "", out string d) && d == (string)o["cdid"]; }
                    if (events == null || !events.All(Signed))
                    {
                        status = 400;
                        response = "{\"success\":false}";
                        return true;
                    }
                    lock (Events) Events.AddRange(events.Cast<JObject>());
                    response = "{\"success\":true}";
                    return true;
            }
            response = null;
            return false;
        }

        static JObject Parse(string body)
        {
            try { return JsonConvert.DeserializeObject<JToken>(body ?? "") as JObject; }
            catch (JsonException) { return null; }
        }

        static JObject Column(string name, string shortName, string type, string source, bool required, string limit = null, int value = 0)
        {
            var col = new JObject { ["name"] = name, ["short_name"] = shortName, ["type"] = type, ["source"] = source };
            if (required) col["required"] = true;
            if (limit != null) col[limit] = value;
            return col;
        }

        /// <summary>The current config: the SDK's own columns, the game's str_1..6/num_1..4, and the game's event types.</summary>
        JObject Config()
        {
            var urls = new JObject { ["dev"] = baseUrl, ["prod"] = baseUrl };
            var all = new JArray();
            foreach (var c in ("event_type:et:string session_id:sid:int application_timestamp:ts:float cyletix_device_id:cdid:string signature:sig:string " +
                               "batch_offline:bo:boolean partner_id:pid:string env:env:string app_type:at:string app_locale:loc:string app_version:av:string " +
                               "platform_device_id:pdid:string platform_device_id_type:pdidt:string device_type:dt:string device_make:dmk:string " +
                               "device_model:dmd:string device_name:dn:string os_platform:osp:string os_name:osn:string sdk_version:sv:string " +
                               "sdk_config_version:scv:string").Split(' ').Select(s => s.Split(':')))
                all.Add(Column(c[0], c[1], c[2], "sdk", true, c[0] == "session_id" ? "min" : null, 1));
            for (int i = 1; i <= 6; i++) all.Add(Column("str_" + i, "s" + i, "string", "developer", false, "max_length", 128));
            for (int i = 1; i <= 4; i++) all.Add(Column("num_" + i, "n" + i, "int", "developer", false));

            var events = new JObject();
            foreach (var name in new[] { "modeswitch", "fte", "button", "campaign_complete", "campaign_raid" })
            {
                var parameters = new JArray(Column("str_1", "s1", "string", "developer", true, "max_length", 128));
                if (name == "modeswitch") parameters.Add(Column("num_1", "n1", "int", "developer", false, "min", 0));
                events[name] = new JObject { ["priority"] = name == "fte" ? 1 : 0, ["parameters"] = parameters };
            }
            return new JObject
            {
                ["analytics_configuration"] = new JObject
                {
                    ["config_version"] = ConfigVersion, ["partner_id"] = "local", ["app_id"] = "local",
                    ["api_server_url"] = urls, ["config_server_url"] = urls.DeepClone(), ["max_log_size"] = 1024, ["remote_logging"] = false,
                },
                ["parameters_for_all_events"] = all,
                ["events"] = events,
            };
        }
    }
}
