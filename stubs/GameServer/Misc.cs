// Stand-in for the game's server: quests and achievements (001_UI AchievementService: /achievements, /achievements/claim),
// the mailbox (GiftService: /gifts, /gifts/claim) and the user and guild leaderboards (GuildService:
// /leaderboards/(global|local)/(user|guild)). Achievement progress is counted from what the server holds of the player
// against the conditions of gamedata.json's achievements: campaign_complete counts the story battle nodes won,
// pvp_battle the PvP battles won (the server keeps no count of lost ones). Daily quests (reset_freq DAILY) count from the
// player's first call to these routes in the UTC day (the client asks for its gifts at every login). A reward is granted
// once, on its claim. Gifts are mailed by the server: the PvP season's reward when a season (a UTC month, as /user/pvp
// has it) is over, and whatever other parts or tests mail with Mail; a claimed gift leaves the mailbox. Leaderboards rank
// the users and guilds the server holds (the player, the guilds and their stand-in members) by trophies; "local" is the
// player's country (a stand-in member's is its guild's region).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class MiscRoutes : IRouteModule
    {
        /// <summary>Chapters from here on are Rainbow Road waves, not story (as in CampaignRoutes).</summary>
        const int RainbowFirstChapter = 1000;
        const int TopSize = 100;
        const string BadRequest = "ID_ERROR_PROCESSING_REQUEST";

        /// <summary>What these routes keep of a player.</summary>
        sealed class Record
        {
            public readonly HashSet<string> Claimed = new();
            public DateTime Day;
            public Dictionary<string, int> DayStart = new();
            public readonly HashSet<string> ClaimedToday = new();
            public readonly List<JObject> Mail = new();
            public int SeasonMonth, Season = 1;
        }

        static readonly ConditionalWeakTable<Player, Record> records = new();

        public void Register(Routes r)
        {
            r.Route("GET", "/achievements", c => c.Ok(Achievements(c)));
            r.Route("POST", "/achievements/claim", Claim);
            r.Route("GET", "/gifts", c => c.Ok(new JArray(Of(c).Mail.Select(g => g.DeepClone()))));
            r.Route("POST", "/gifts/claim", ClaimGift);
            r.Route("GET", "/leaderboards/global/user", c => Users(c, false));
            r.Route("GET", "/leaderboards/local/user", c => Users(c, true));
            r.Route("GET", "/leaderboards/global/guild", c => Guilds(c, false));
            r.Route("GET", "/leaderboards/local/guild", c => Guilds(c, true));
        }

        /// <summary>Puts a gift into the mailbox of the server's player; items are game data keys and quantities. Returns its uid.</summary>
        public static string Mail(Server server, string type, string subject, string from, string message, IEnumerable<KeyValuePair<string, int>> items, JObject payload = null)
        {
            lock (server.State)
                return Mail(records.GetOrCreateValue(server.State.Player), type, subject, from, message, items, payload);
        }

        static string Mail(Record r, string type, string subject, string from, string message, IEnumerable<KeyValuePair<string, int>> items, JObject payload)
        {
            string uid = Guid.NewGuid().ToString("N");
            r.Mail.Add(new JObject
            {
                ["_id"] = type + "_" + uid.Substring(0, 8), ["_uid"] = uid, ["subject"] = subject, ["from"] = from, ["message"] = message,
                ["orig_items"] = new JArray(items.Select(i => new JObject { ["k"] = i.Key, ["v"] = i.Value })),
                ["timestamp"] = (long)State.Now(), ["type"] = type, ["payload"] = payload,
            });
            return uid;
        }

        /// <summary>The player's record, brought to today: a new UTC day starts the daily quests again, a new month ends the
        /// PvP season and mails its reward.</summary>
        static Record Of(Call c)
        {
            Player p = c.Player;
            Record r = records.GetOrCreateValue(p);
            DateTime today = DateTime.UtcNow.Date;
            if (r.Day != today)
            {
                r.Day = today;
                r.DayStart = Conditions(c).ToDictionary(k => k, k => Count(c, k));
                r.ClaimedToday.Clear();
            }
            int month = today.Year * 12 + today.Month;
            if (r.SeasonMonth != 0 && r.SeasonMonth != month)
                SeasonReward(c, r);
            r.SeasonMonth = month;
            return r;
        }

        // ---- achievements and quests ---------------------------------------------------------------------------------

        static IEnumerable<string> Conditions(Call c) =>
            c.Data.Items("achievements").SelectMany(a => (a["conditions"] as JObject)?.Properties().Select(pr => pr.Name) ?? Enumerable.Empty<string>()).Distinct();

        /// <summary>The player's lifetime count for an achievement condition.</summary>
        static int Count(Call c, string condition)
        {
            Player p = c.Player;
            switch (condition)
            {
                case "campaign_complete":
                    return p.Campaigns.OfType<JObject>().Where(k => (int)k["chapter"] < RainbowFirstChapter).Sum(k =>
                        ((JObject)k["completed_node_map"]).Properties().Count(pr => (int)pr.Value > 0 && (string)c.Data.Items("campaign").FirstOrDefault(row =>
                            (int)row["chapter"] == (int)k["chapter"] && (int)row["diff"] == (int)k["difficulty"] && (string)row["node_id"] == pr.Name)?["nid"] == "Battle"));
                case "pvp_battle":
                    return p.PvpWins;
                default:
                    return 0;
            }
        }

        static bool Daily(JObject a) => (string)a["reset_freq"] == "DAILY";

        /// <summary>Model.Achievement: every condition met completes it; progress and total sum over the conditions.</summary>
        static JObject Progress(Call c, Record r, JObject a)
        {
            string id = (string)a["id"];
            int progress = 0, total = 0;
            foreach (JProperty cond in (a["conditions"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                int target = Math.Max(1, (int)cond.Value);
                int count = Count(c, cond.Name) - (Daily(a) && r.DayStart.TryGetValue(cond.Name, out int start) ? start : 0);
                progress += Math.Clamp(count, 0, target);
                total += target;
            }
            total = Math.Max(total, 1);
            bool claimed = Daily(a) ? r.ClaimedToday.Contains(id) : r.Claimed.Contains(id);
            return new JObject { ["id"] = id, ["completed"] = progress >= total, ["progress"] = progress, ["total"] = total, ["claimed"] = claimed };
        }

        /// <summary>AchievementsQuestsResponse: the achievements, and the daily quests (ending at the next UTC midnight).</summary>
        static JObject Achievements(Call c)
        {
            Record r = Of(c);
            var rows = c.Data.Items("achievements").ToList();
            long midnight = new DateTimeOffset(r.Day.AddDays(1), TimeSpan.Zero).ToUnixTimeSeconds();
            return new JObject
            {
                ["achievements"] = new JArray(rows.Where(a => (string)a["reset_freq"] == null).Select(a => Progress(c, r, a))),
                ["quests"] = new JArray(new JObject { ["type"] = "DAILY", ["e_at"] = midnight, ["items"] = new JArray(rows.Where(Daily).Select(a => Progress(c, r, a))) }),
            };
        }

        /// <summary>{a_id}: grants a completed achievement's or today's quest's rewards, once. The client adds the items itself;
        /// currencies reach it through the stats.</summary>
        static Reply Claim(Call c)
        {
            Record r = Of(c);
            JObject a = c.Data.Find("achievements", c.Str("a_id"));
            if (a == null)
                return c.Error(404, BadRequest);
            JObject state = Progress(c, r, a);
            if (!(bool)state["completed"] || (bool)state["claimed"])
                return c.Error(400, BadRequest);
            (Daily(a) ? r.ClaimedToday : r.Claimed).Add((string)a["id"]);
            Grant(c, Rewards(a["rewards"]));
            return c.Ok(Achievements(c));
        }

        static List<KeyValuePair<string, int>> Rewards(JToken list) =>
            (list as JArray)?.OfType<JObject>().Select(o => new KeyValuePair<string, int>((string)o["k"], int.TryParse((string)o["v"], out int v) ? v : 0)).ToList()
            ?? new List<KeyValuePair<string, int>>();

        static void Grant(Call c, IEnumerable<KeyValuePair<string, int>> items)
        {
            foreach (var item in items)
                if (!c.Player.Grant(c.Data, item.Key, item.Value))
                    Server.Log("reward " + item.Key + " not granted");
        }

        // ---- mailbox -------------------------------------------------------------------------------------------------

        /// <summary>{gift_uid}: grants the gift's items and takes it out of the mailbox; without gift_uid, every gift.</summary>
        static Reply ClaimGift(Call c)
        {
            Record r = Of(c);
            string uid = c.Str("gift_uid");
            var gifts = r.Mail.Where(g => uid == null || (string)g["_uid"] == uid).ToList();
            if (uid != null && gifts.Count == 0)
                return c.Error(404, BadRequest);
            foreach (JObject g in gifts)
            {
                r.Mail.Remove(g);
                Grant(c, Rewards(g["orig_items"]));
            }
            return c.Ok(new JObject { ["gift_uid"] = new JArray(gifts.Select(g => g["_uid"])) });
        }

        /// <summary>The ended season's reward: by trophies (pvpseasontrophiesrewards) when pvp_trophy_rewards_enable is 1, else
        /// by global rank (pvpseasonrewards); the guild part only for a player in a guild.</summary>
        static void SeasonReward(Call c, Record r)
        {
            Player p = c.Player;
            var (userRank, guildRank) = Ranks(c);
            bool byTrophies = c.Data.Constant("pvp_trophy_rewards_enable") == "1";
            JObject Row(int rank) => byTrophies
                ? c.Data.Items("pvpseasontrophiesrewards").FirstOrDefault(x => (int)x["trophies"] <= p.Trophies && p.Trophies <= (int)x["trophies_to"])
                : c.Data.Items("pvpseasonrewards").FirstOrDefault(x => (int)x["level"] <= rank && rank <= (int)x["level_to"]);
            var items = Rewards(Row(userRank)?["solo_rewards"]);
            if (guildRank > 0)
                items.AddRange(Rewards(Row(guildRank)?["guild_rewards"]));
            if (items.Count > 0)
                Mail(r, "pvp_seasons", "ID_17_9_2_HEADER", "ID_CHARACTER_JINJUR", "", items,
                    new JObject { ["user_rank"] = userRank, ["guild_rank"] = guildRank, ["season"] = r.Season });
            r.Season++;
        }

        // ---- leaderboards --------------------------------------------------------------------------------------------

        internal sealed record User(string Name, int Trophies, int Level, string GuildId, string GuildIcon, string Region, bool Player, int Status);

        /// <summary>The player's global rank and its guild's (0 outside a guild), as the leaderboards rank them.</summary>
        internal static (int User, int Guild) Ranks(Call c)
        {
            string guild = c.Player.GuildId;
            int guildRank = string.IsNullOrEmpty(guild) ? 0 : RankedGuilds(c, false).FindIndex(g => (string)g["_id"] == guild) + 1;
            return (RankedUsers(c, false).FindIndex(u => u.Player) + 1, guildRank);
        }

        /// <summary>An answer of another route of this server, asked as the player's session.</summary>
        static JToken Ask(Call c, string method, string path, string query, JObject body)
        {
            Reply reply = c.Server.Routes.Handle(c.Server, method, path, query, c.Headers, body.ToString());
            return reply?.Status == 200 ? Json.ParseObject(reply.Text)?["result"] : null;
        }

        /// <summary>Every guild the server holds, by trophies (Model.Guild JSON).</summary>
        static List<JObject> RankedGuilds(Call c, bool local)
        {
            var all = (Ask(c, "POST", "/guild/search", "", new JObject { ["id"] = "*", ["region"] = "*", ["can_join"] = false })?["guilds"] as JArray)?.OfType<JObject>()
                      ?? Enumerable.Empty<JObject>();
            return all.Where(g => !local || string.Equals((string)g["region"], c.Player.Country, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(g => int.TryParse((string)g["trophies"], out int t) ? t : 0).ThenBy(g => (string)g["_id"], StringComparer.Ordinal).ToList();
        }

        /// <summary>The player and the guilds' members, by trophies, then level.</summary>
        internal static List<User> RankedUsers(Call c, bool local)
        {
            Player p = c.Player;
            var users = new List<User> { new(p.Nickname, p.Trophies, p.Level, p.GuildId, p.GuildIcon, p.Country, true, p.GuildStatus) };
            foreach (JObject g in RankedGuilds(c, false))
            {
                var members = Ask(c, "GET", "/guild/leaderboard", "guild=" + Uri.EscapeDataString((string)g["_id"]), new JObject())?["leaderboard"] as JArray;
                foreach (JObject m in members?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
                    if ((string)m["id"] != p.Nickname)
                        users.Add(new User((string)m["id"], (int)m["trophies"], (int)m["level"], (string)g["_id"], (string)g["icon"], (string)g["region"], false, (int)m["status"]));
            }
            return users.Where(u => !local || string.Equals(u.Region, p.Country, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(u => u.Trophies).ThenByDescending(u => u.Level).ThenBy(u => u.Name, StringComparer.Ordinal).ToList();
        }

        /// <summary>UserLeaderboardResponse: the top users and the player's own row.</summary>
        static Reply Users(Call c, bool local)
        {
            Of(c);
            var ranked = RankedUsers(c, local);
            JObject Row(User u, int i) => new()
            {
                ["id"] = u.Name, ["rank"] = i + 1, ["trophies"] = u.Trophies, ["level"] = u.Level, ["guild_id"] = u.GuildId, ["guild_icon"] = u.GuildIcon,
            };
            int me = ranked.FindIndex(u => u.Player);
            return c.Ok(new JObject { ["user"] = me < 0 ? null : Row(ranked[me], me), ["top"] = new JArray(ranked.Take(TopSize).Select(Row)) });
        }

        /// <summary>GuildsLeaderboardResponse: the top guilds.</summary>
        static Reply Guilds(Call c, bool local)
        {
            Of(c);
            var rows = RankedGuilds(c, local).Take(TopSize).Select((g, i) => new JObject
            {
                ["id"] = g["_id"], ["rank"] = i + 1, ["trophies"] = int.TryParse((string)g["trophies"], out int t) ? t : 0, ["guild_icon"] = g["icon"],
                ["tot_users"] = g["tot_users"], ["max_users"] = g["max_users"],
            });
            return c.Ok(new JObject { ["leaderboard"] = new JArray(rows) });
        }
    }
}
