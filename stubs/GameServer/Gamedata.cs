// Stand-in for the game server's game-data files (what a response's "gamedata" {version, hash, url} points at):
// serves 001_UI/Resources/gamedata.json and the language files beside it (loc_<locale>.json). GameServer.Server hands
// each HTTP request to TryHandle and puts Info into every response.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class Gamedata
    {
        const string Route = "gamedata/";
        const string File = "gamedata.json";

        readonly string dir;
        readonly string baseUrl;

        /// <param name="port">the server's port, written into the url clients download from.</param>
        /// <param name="resourcesDir">the folder holding gamedata.json; default 001_UI/Resources above the working or program folder.</param>
        public Gamedata(int port = 5080, string resourcesDir = null)
        {
            dir = resourcesDir ?? FindResources();
            baseUrl = "http://127.0.0.1:" + port + "/" + Route;
        }

        /// <summary>The client's GamedataManager compares hash with its own (lowercase hex MD5 of the file) and downloads url when they differ.</summary>
        public JObject Info
        {
            get
            {
                string hash = Convert.ToHexString(MD5.HashData(System.IO.File.ReadAllBytes(Path.Combine(dir, File)))).ToLowerInvariant();
                return new JObject { ["version"] = "gd-" + hash.Substring(0, 8), ["hash"] = hash, ["url"] = baseUrl + File };
            }
        }

        /// <param name="path">the request path, e.g. "/gamedata/gamedata.json" or "/gamedata/loc_debug.json".</param>
        public bool TryHandle(string method, string path, string body, out int status, out string response)
        {
            status = 200;
            response = null;
            int q = path.IndexOf('?');
            string route = (q < 0 ? path : path.Substring(0, q)).TrimStart('/');
            if (!method.Equals("GET", StringComparison.OrdinalIgnoreCase) || !route.StartsWith(Route, StringComparison.Ordinal))
                return false;
            string name = route.Substring(Route.Length);
            bool known = name == File || (name.StartsWith("loc_", StringComparison.Ordinal) && name.EndsWith(".json", StringComparison.Ordinal));
            string file = Path.Combine(dir, name);
            if (!known || name.Contains('/') || name.Contains("..") || !System.IO.File.Exists(file))
            {
                status = 404;
                response = "";
                return true;
            }
            response = System.IO.File.ReadAllText(file);
            return true;
        }

        static string FindResources()
        {
            var source = typeof(Gamedata).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false)
                .Cast<System.Reflection.AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "SourceRoot")?.Value;
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory, source ?? "/" })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "001_UI", "Resources")))
                        return Path.Combine(d.FullName, "001_UI", "Resources");
            throw new DirectoryNotFoundException("001_UI/Resources not found above " + Directory.GetCurrentDirectory());
        }
    }
}
