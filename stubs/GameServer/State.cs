// Stand-in for the game's server: what it holds in memory. One player, made at the first login, and the sessions
// (access tokens) that reach it. Route handlers run under lock(State) (see Routes.Handle).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class State
    {
        readonly GameTables data;
        readonly Dictionary<string, Player> sessions = new();

        public State(GameTables data) { this.data = data; }

        /// <summary>The one user; null until the first login.</summary>
        public Player Player { get; private set; }

        /// <summary>Ids of pushed messages that must be acknowledged and were not yet (/user/ack).</summary>
        public HashSet<string> PendingAcks { get; } = new();

        /// <summary>Server time in Unix seconds.</summary>
        public static double Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;

        public Player PlayerForToken(string token) => token != null && sessions.TryGetValue(token, out var p) ? p : null;

        /// <summary>The player of a login from this device: the one user, made now at the first login. The server holds one
        /// player, so a login from another device takes it over.</summary>
        public Player Login(string deviceId)
        {
            Player ??= new Player(data, deviceId);
            Player.DeviceId = deviceId;
            return Player;
        }

        /// <summary>A new access token for the player's session.</summary>
        public string OpenSession(Player p)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            sessions[token] = p;
            return token;
        }

        public void CloseSession(string token)
        {
            if (token != null)
                sessions.Remove(token);
        }
    }

    /// <summary>The user: account, stats, inventory, settings and records. The JSON methods give the shapes of the client's
    /// Model classes (User, UserStat, Inventory, UserSettings). Characters, companions and campaign progress are kept as the
    /// JSON the client reads, filled by the routes of those features.</summary>
    public class Player
    {
        public Player(GameTables data, string deviceId)
        {
            Id = Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
            DeviceId = deviceId;
            Nickname = "Guest#" + Tag;
            CreatedAt = (int)State.Now();
            SelectedCharacter = (string)data.Items("characters").FirstOrDefault()?["id"];
            PveRecover = PvpRecover = State.Now();
        }

        // account
        public string Id;
        public string DeviceId;
        public string GoogleId;
        public string Nickname;
        public string SelectedCharacter;
        public string Platform;
        public string PushToken;
        public string Language;
        public string Country;
        public int TimeZone;
        public JObject DeviceConfig;
        public int CreatedAt;
        public bool RequireConsent = true;
        public int MonthlyLogins;
        public int TotalDailyLogins;
        /// <summary>UTC day of the last counted daily login.</summary>
        public DateTime? LastDailyLogin;

        // stats
        public int Level = 1, Xp, Soft = 500, Premium = 100, Iap, Prism, Trophies, Donations, League, VipPoints, PvpStreak, LastIap;
        public int PveMax = 30, PvpMax = 5, PveExtra;
        /// <summary>Unix seconds at which the energy pool is full again.</summary>
        public double PveRecover, PvpRecover;
        public string GuildId, GuildIcon;
        public int GuildStatus;

        // inventory: item id → quantity
        public Dictionary<string, int> Gems = new(), Recipes = new(), Potions = new();
        public JArray Tokens = new();

        /// <summary>Card copies (abilities, companions, characters) granted and not yet taken into the characters.</summary>
        public Dictionary<string, int> Cards = new();

        public JArray Characters = new(), Companions = new(), Campaigns = new();

        // settings
        public float MusicVolume = 1f, SfxVolume = 1f, AmbienceVolume = 1f;
        public List<string> CompletedFte = new();
        public bool RateMyAppComplete;

        // records
        public int PvpWins, HighestTrophies, RainbowWaves;
        public bool RainbowTrophy;

        /// <summary>The "#tag" part of the nickname, from the user id.</summary>
        public string Tag => (Convert.ToInt32(Id.Substring(Id.Length - 4), 16) % 10000).ToString("D4");

        /// <summary>Takes over the device details a login sends (Model.User's fields).</summary>
        public void UpdateFrom(JObject user)
        {
            if (user == null)
                return;
            Platform = (string)user["platform"] ?? Platform;
            PushToken = (string)user["push_token"] ?? PushToken;
            Language = (string)user["lang"] ?? Language;
            Country = (string)user["country"] ?? Country;
            TimeZone = (int?)user["tz"] ?? TimeZone;
            DeviceConfig = user["device_config"] as JObject ?? DeviceConfig;
        }

        /// <summary>Adds qty of a game data key to what the player holds: currencies to the stats, gems, recipes and potions
        /// to the inventory, abilities, companions and characters to Cards. False for a key the game data does not know.</summary>
        public bool Grant(GameTables data, string key, int qty)
        {
            if (data.Find("gems", key) != null)
            {
                Add(Gems, key, qty);
                return true;
            }
            if (data.Find("abilities", key) != null || data.Find("companions", key) != null || data.Find("characters", key) != null)
            {
                Add(Cards, key, qty);
                return true;
            }
            JObject item = data.Find("items", key);
            if (item == null)
                return false;
            switch ((int?)item["type"] ?? 0)
            {
                case 6: Soft += qty; return true;
                case 7: Premium += qty; return true;
                case 8: Prism += qty; return true;
                case 13: Add(Recipes, key, qty); return true;
                case 14: case 15: case 16: case 17: case 18: case 20: case 21: case 23: Add(Potions, key, qty); return true;
                default: return false;
            }
        }

        static void Add(Dictionary<string, int> d, string key, int qty) => d[key] = (d.TryGetValue(key, out int n) ? n : 0) + qty;

        public JObject UserJson() => new()
        {
            ["_id"] = Id, ["nickname"] = Nickname, ["sel_chr"] = SelectedCharacter, ["tz"] = TimeZone, ["platform"] = Platform,
            ["push_token"] = PushToken, ["lang"] = Language, ["country"] = Country, ["tags"] = new JArray(),
            ["google"] = GoogleId == null ? JValue.CreateNull() : new JObject { ["id"] = GoogleId },
            ["device_config"] = DeviceConfig?.DeepClone() ?? JValue.CreateNull(), ["guest"] = GoogleId == null,
            ["created_at"] = CreatedAt, ["monthly_logins"] = MonthlyLogins, ["total_daily_logins"] = TotalDailyLogins,
            ["require_consent"] = RequireConsent,
        };

        public JObject StatJson() => new()
        {
            ["level"] = Level, ["xp"] = Xp, ["soft"] = Soft, ["premium"] = Premium, ["iap"] = Iap, ["prism"] = Prism,
            ["trophies"] = Trophies, ["donations"] = Donations, ["league"] = League, ["v_pts"] = VipPoints,
            ["energy_pve_recover"] = PveRecover, ["energy_pve_max"] = PveMax, ["pve_energy_extra"] = PveExtra,
            ["energy_pvp_recover"] = PvpRecover, ["energy_pvp_max"] = PvpMax, ["last_iap"] = LastIap,
            ["guild_id"] = GuildId, ["guild_icon"] = GuildIcon, ["guild_status"] = GuildStatus, ["pvp_streak"] = PvpStreak,
        };

        public JObject InventoryJson() => new()
        {
            ["id"] = Id, ["gems"] = Items(Gems), ["recipes"] = Items(Recipes), ["potions"] = Items(Potions), ["tokens"] = Tokens.DeepClone(),
        };

        static JArray Items(Dictionary<string, int> d) => new(d.Where(kv => kv.Value > 0).Select(kv => new JObject { ["id"] = kv.Key, ["qty"] = kv.Value }));

        /// <summary>A player who has completed no tutorial step yet has no list of them ("fte" null): the client then
        /// starts with the intro movie (Setup).</summary>
        public JObject SettingsJson() => new()
        {
            ["options"] = new JObject { ["music"] = MusicVolume, ["sfx"] = SfxVolume, ["ambience"] = AmbienceVolume },
            ["lang"] = Language, ["fte"] = CompletedFte.Count > 0 ? new JArray(CompletedFte) : JValue.CreateNull(), ["rate"] = RateMyAppComplete,
        };
    }
}
