// Stand-in for the game's server: its read-only copy of the game data tables (001_UI/Resources/gamedata.json, the file
// the game ships), for the routes that grant rewards or check rules. The file itself is served by Gamedata.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class GameTables
    {
        GameTables(JObject root) { Root = root; }

        /// <summary>gamedata.json (sections {pk, items}); empty without one.</summary>
        public JObject Root { get; }

        /// <summary>Reads 001_UI/Resources/gamedata.json, found by walking up from the current folder and the program's.</summary>
        public static GameTables Load()
        {
            string file = new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory }
                .SelectMany(Ancestors)
                .Select(d => Path.Combine(d, "001_UI", "Resources", "gamedata.json"))
                .FirstOrDefault(File.Exists);
            if (file == null)
                Server.Log("no game data found; routes use their defaults");
            return new GameTables(file == null ? new JObject() : JObject.Parse(File.ReadAllText(file)));
        }

        static IEnumerable<string> Ancestors(string dir)
        {
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
                yield return d.FullName;
        }

        /// <summary>The rows of a section, e.g. Items("dailyrewardcalender").</summary>
        public IEnumerable<JObject> Items(string section) => (Root[section]?["items"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();

        /// <summary>The row of a section whose primary key (the section's "pk" field) equals key.</summary>
        public JObject Find(string section, string key)
        {
            string pk = (string)Root[section]?["pk"] ?? "id";
            return Items(section).FirstOrDefault(i => (string)i[pk] == key);
        }

        public string Constant(string id) => (string)Find("constant", id)?["value"];

        public int IntConstant(string id, int fallback) => int.TryParse(Constant(id), out int v) ? v : fallback;
    }
}
