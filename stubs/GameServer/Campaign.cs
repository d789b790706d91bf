// Stand-in for the game's server: the campaign (001_UI CampaignService: progress, nodes, start, complete, gate, raid,
// drops, revive), Rainbow Road (getNodesForChapters, resetNodesForCampaign and the rainbow leaderboards of GuildService)
// and the timed events (EventService). Progress is kept in Player.Campaigns in the client's Model.Campaign shape; nodes,
// prerequisites, energy, rewards and prices come from gamedata.json (campaign, battle, items, playerexperience,
// characterexperience, constant).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class CampaignRoutes : IRouteModule
    {
        /// <summary>Chapters from here on are Rainbow Road waves (CampaignWrapper.GetRainbowRoadCampaignData).</summary>
        const int RainbowFirstChapter = 1000;
        const string ResetToken = "rainbow_road_reset_timer_token";

        sealed record Battle(int Chapter, int Difficulty, int Node, string Character);

        /// <summary>Battles started and not yet completed, by battle id.</summary>
        readonly Dictionary<string, Battle> battles = new();
        string rainbowEvent;
        double rainbowLastWave;
        /// <summary>Timed events: points per event id, and the character of the open match.</summary>
        readonly Dictionary<string, int> eventPoints = new();
        string eventMatch;

        public void Register(Routes r)
        {
            r.Route("GET", "/campaign/progress", Progress);
            r.Route("GET", "/campaign/nodes", Nodes);
            r.Route("POST", "/campaign/start", Start);
            r.Route("POST", "/campaign/complete", Complete);
            r.Route("POST", "/campaign/complete/gate", CompleteGate);
            r.Route("POST", "/campaign/raid", Raid);
            r.Route("POST", "/campaign/drops/buy", BuyDrops);
            r.Route("POST", "/campaign/revive", Revive);
            r.Route("GET", "/campaign/getNodesForChapters", RainbowNodes);
            r.Route("GET", "/campaign/resetNodesForCampaign", RainbowReset);
            r.Route("GET", "/leaderboards/rainbow/position", c => c.Ok(new JObject { ["positions"] = Positions(c) }));
            r.Route("GET", "/leaderboards/global/user/rainbow", RainbowUsers);
            r.Route("GET", "/leaderboards/global/guild/rainbow", RainbowGuilds);
            r.Route("GET", "/events/list", c => c.Ok(new JObject { ["events"] = new JArray(TimedEvents().Select(e => e.Json)) }));
            r.Route("POST", "/events/match/request", RequestMatch);
            r.Route("POST", "/events/match/complete", CompleteMatch);
            r.Route("GET", "/events/leaderboard/current", EventLeaderboard);
        }

        // ---- campaign ------------------------------------------------------------------------------------------

        /// <summary>The open story chapters (no nodes; the client asks /campaign/nodes), the Rainbow Road event windows
        /// and the PVP season.</summary>
        Reply Progress(Call c)
        {
            var campaigns = new JArray(StoryChapters(c).Where(k => ChapterOpen(c, k.Chapter, k.Difficulty))
                .Select(k => Json(c, Chapter(c.Player, k.Chapter, k.Difficulty), nodes: false)));
            DateTime now = DateTime.UtcNow;
            var seasonEnd = new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero).AddMonths(1);
            return c.Ok(new JObject
            {
                ["campaigns"] = campaigns,
                ["rainbow"] = new JArray(RainbowEvents().Select(e => e.Json)),
                ["pvpInfo"] = new JObject { ["season"] = 1, ["end_time"] = seasonEnd.ToUnixTimeSeconds(), ["user_rank"] = 0, ["guild_rank"] = 0 },
            });
        }

        /// <summary>{chapter, difficulty}: that chapter with its unlocked nodes.</summary>
        Reply Nodes(Call c)
        {
            int chapter = c.Int("chapter"), diff = c.Int("difficulty");
            if (chapter >= RainbowFirstChapter || !ChapterOpen(c, chapter, diff))
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            return c.Ok(new JObject { ["campaigns"] = new JArray(Json(c, Chapter(c.Player, chapter, diff), nodes: true)) });
        }

        /// <summary>{campaign, chr_id}: spends the node's energy and the potions taken along and opens a battle.</summary>
        Reply Start(Call c)
        {
            Player p = c.Player;
            JObject row = Row(c, c.Body["campaign"]);
            string chr = c.Str("chr_id");
            if (row == null || (string)row["nid"] != "Battle" || string.IsNullOrEmpty(chr) || !Playable(c, row))
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            var potions = (c.Body["campaign"]?["potions"] as JArray)?.Select(t => (string)t).Where(id => !string.IsNullOrEmpty(id)).ToList() ?? new List<string>();
            if (potions.Any(id => !p.Potions.TryGetValue(id, out int n) || n < potions.Count(x => x == id)))
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            if (!SpendEnergy(c, (int?)row["energy"] ?? 0))
                return c.Error(400, "ID_ERROR_NOT_ENOUGH_ENERGY");
            foreach (string id in potions)
                p.Potions[id]--;

            int chapter = (int)row["chapter"], diff = (int)row["diff"], node = (int)row["node_id"];
            NodeState(c, Chapter(p, chapter, diff), node)["played"] = true;
            string battleId = Guid.NewGuid().ToString("N");
            battles[battleId] = new Battle(chapter, diff, node, chr);
            var drops = Tier(row, "br_g", FreeDrops(NodeState(c, Chapter(p, chapter, diff), node))).Concat(Tier(row, "si_g", true)).Concat(Tier(row, "go_g", true));
            return c.Ok(new JObject { ["battle_id"] = battleId, ["drops"] = new JArray(drops.Select(d => d.Key).Distinct()) });
        }

        /// <summary>{campaign {chapter, difficulty, node, value}, chr_id, battle_id, char, healthUsed}: a battle (with its
        /// stars in value, 0 when lost) or a visited treasure/dialogue node. Records the stars, grants the rewards and, for a Rainbow Road
        /// wave, keeps the health the hero used.</summary>
        Reply Complete(Call c)
        {
            Player p = c.Player;
            JObject row = Row(c, c.Body["campaign"]);
            if (row == null || (string)row["nid"] == "Gate" || !Playable(c, row))
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            int chapter = (int)row["chapter"], diff = (int)row["diff"], node = (int)row["node_id"];
            string chr = c.Str("chr_id");
            bool battle = (string)row["nid"] == "Battle";
            if (battle)
            {
                string battleId = c.Str("battle_id");
                if (battleId == null || !battles.TryGetValue(battleId, out Battle b) || b.Chapter != chapter || b.Difficulty != diff || b.Node != node)
                    return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
                battles.Remove(battleId);
                chr = b.Character;
            }
            int stars = battle ? Math.Clamp(Stars(c), 0, 3) : 1;
            var drops = stars > 0 ? Reward(c, row, stars, true) : Lost(c, row);

            if (chapter >= RainbowFirstChapter)
            {
                if (c.Body["healthUsed"] != null && int.TryParse((string)c.Body["healthUsed"], out int used))
                    SetHealth(p, chr, Math.Max(0, used));
                rainbowLastWave = State.Now();
                int waves = RainbowChapters(c).Sum(k => Completed(Chapter(p, k.Chapter, k.Difficulty)).Count);
                p.RainbowWaves = Math.Max(p.RainbowWaves, waves);
                p.RainbowTrophy |= waves == c.Data.Items("campaign").Count(r => (int)r["chapter"] >= RainbowFirstChapter);
            }
            return Completion(c, row, drops, chr, (int?)row[stars > 0 ? "chr_win_xp" : "chr_lose_xp"] ?? 0);
        }

        /// <summary>{campaign, chr_id}: opens a gate once the player holds the items it asks for (items_prereq).</summary>
        Reply CompleteGate(Call c)
        {
            Player p = c.Player;
            JObject row = Row(c, c.Body["campaign"]);
            if (row == null || (string)row["nid"] != "Gate" || !Playable(c, row))
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            foreach (var need in Pairs(row["items_prereq"]))
                if (Held(p, need.Key) < need.Value)
                    return c.Error(400, "ID_2_2_3_GATELOCK_TEXT");
            return Completion(c, row, Reward(c, row, 1, false), c.Str("chr_id"), 0);
        }

        /// <summary>{campaign}: replays a three-star node without a battle: spends its energy and grants what a three-star
        /// win grants, except character experience.</summary>
        Reply Raid(Call c)
        {
            JObject row = Row(c, c.Body["campaign"]);
            if (row == null || (string)row["nid"] != "Battle" || (int)row["chapter"] >= RainbowFirstChapter || !Playable(c, row))
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            JObject state = NodeState(c, Chapter(c.Player, (int)row["chapter"], (int)row["diff"]), (int)row["node_id"]);
            if ((int)state["value"] < 3)
                return c.Error(400, "ID_2_2_5_CANNOT_RAID");
            if (!SpendEnergy(c, (int?)row["energy"] ?? 0))
                return c.Error(400, "ID_ERROR_NOT_ENOUGH_ENERGY");
            return Completion(c, row, Reward(c, row, 3, true), null, 0);
        }

        /// <summary>{chapter, difficulty, node}: pays premium currency to make the node's one-time drops available again
        /// before their daily refresh; the price grows with each purchase (constant campaign_drops_price).</summary>
        Reply BuyDrops(Call c)
        {
            Player p = c.Player;
            JObject row = Row(c, c.Body);
            if (row == null || !Playable(c, row))
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            JObject state = NodeState(c, Chapter(p, (int)row["chapter"], (int)row["diff"]), (int)row["node_id"]);
            int price = (int)state["price"];
            if (FreeDrops(state))
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            if (p.Premium < price)
                return c.Error(400, "ID_STORE_NOT_ENOUGH_CURRENCY");
            p.Premium -= price;
            state["paid"] = true;
            state["p_count"] = (int)state["p_count"] + 1;
            state["price"] = Price(c, (int)state["p_count"]);
            return c.Ok(state.DeepClone());
        }

        /// <summary>{battle_id}: uses a revive potion (constant revive_item_id) to bring the hero of an open battle back; in a
        /// Rainbow Road wave with full health. The answer carries the inventory without that potion.</summary>
        Reply Revive(Call c)
        {
            Player p = c.Player;
            string battleId = c.Str("battle_id"), potion = c.Data.Constant("revive_item_id") ?? "";
            if (battleId == null || !battles.TryGetValue(battleId, out Battle b) || !p.Potions.TryGetValue(potion, out int held) || held < 1)
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            p.Potions[potion] = held - 1;
            if (b.Chapter >= RainbowFirstChapter)
                SetHealth(p, b.Character, 0);
            return c.Ok(new JObject { ["campaigns"] = new JArray() }, inventory: true);
        }

        // ---- Rainbow Road --------------------------------------------------------------------------------------

        /// <summary>The open Rainbow Road chapters with their unlocked waves, in chapter order (the client makes the last one
        /// current), the rankings, and health_reset when a new event has begun: then the waves and the heroes' health start
        /// over. The client asks for every Rainbow Road chapter of the game data, so the list it sends is not needed.</summary>
        Reply RainbowNodes(Call c)
        {
            TimedEvent current = RainbowEvents().FirstOrDefault(e => e.Running);
            if (current == null)
                return c.Error(400, "ID_23_9_EVENTCOMPLETE_TEXT");
            Player p = c.Player;
            bool reset = rainbowEvent != current.Id;
            if (reset)
            {
                rainbowEvent = current.Id;
                foreach (JObject done in p.Campaigns.OfType<JObject>().Where(k => (int)k["chapter"] >= RainbowFirstChapter).ToList())
                    p.Campaigns.Remove(done);
                ResetHealth(p);
                p.RainbowWaves = 0;
                p.RainbowTrophy = false;
            }
            var campaigns = new JArray(RainbowChapters(c).Where(k => ChapterOpen(c, k.Chapter, k.Difficulty))
                .Select(k => Json(c, Chapter(p, k.Chapter, k.Difficulty), nodes: true)));
            return c.Ok(new JObject { ["campaigns"] = campaigns, ["positions"] = Positions(c), ["health_reset"] = reset });
        }

        /// <summary>{chapter, difficulty}: starts a Rainbow Road chapter over from its checkpoint, heals every hero and starts
        /// the reset cooldown (an inventory token; constant rainbow_road_reset_minutes).</summary>
        Reply RainbowReset(Call c)
        {
            Player p = c.Player;
            int chapter = c.Int("chapter"), diff = c.Int("difficulty");
            if (chapter < RainbowFirstChapter || !ChapterOpen(c, chapter, diff))
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            JObject token = p.Tokens.OfType<JObject>().FirstOrDefault(t => (string)t["id"] == ResetToken);
            if (token != null && (double)token["e_at"] > State.Now())
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            JObject progress = Chapter(p, chapter, diff);
            progress["completed_node_map"] = new JObject();
            progress["nodes"] = new JArray();
            ResetHealth(p);
            if (token != null)
                p.Tokens.Remove(token);
            p.Tokens.Add(new JObject { ["id"] = ResetToken, ["e_at"] = (int)State.Now() + c.Data.IntConstant("rainbow_road_reset_minutes", 60) * 60 });
            return c.Ok(new JObject { ["campaigns"] = new JArray(Json(c, progress, nodes: true)) }, inventory: true);
        }

        /// <summary>The player ranks first while it has cleared waves in the running event, its guild too.</summary>
        JObject Positions(Call c)
        {
            bool ranked = c.Player.RainbowWaves > 0;
            return new JObject { ["user"] = ranked ? 1 : 0, ["guild"] = ranked && !string.IsNullOrEmpty(c.Player.GuildId) ? 1 : 0 };
        }

        Reply RainbowUsers(Call c)
        {
            Player p = c.Player;
            TimedEvent current = RainbowEvents().FirstOrDefault(e => e.Running);
            var me = new JObject
            {
                ["id"] = p.Nickname, ["rank"] = p.RainbowWaves > 0 ? 1 : 0, ["trophies"] = p.Trophies, ["level"] = p.Level,
                ["guild_id"] = p.GuildId, ["guild_icon"] = p.GuildIcon, ["wave"] = p.RainbowWaves,
                ["time"] = p.RainbowWaves > 0 && current != null ? (long)(rainbowLastWave - current.Start) : 0,
            };
            return c.Ok(new JObject { ["user"] = me, ["top"] = p.RainbowWaves > 0 ? new JArray(me.DeepClone()) : new JArray() });
        }

        Reply RainbowGuilds(Call c)
        {
            Player p = c.Player;
            var list = new JArray();
            if (p.RainbowWaves > 0 && !string.IsNullOrEmpty(p.GuildId))
                list.Add(new JObject { ["id"] = p.GuildId, ["rank"] = 1, ["trophies"] = p.RainbowWaves, ["level"] = p.Level, ["guild_icon"] = p.GuildIcon, ["tot_users"] = 1 });
            return c.Ok(new JObject { ["leaderboard"] = list });
        }

        // ---- timed events --------------------------------------------------------------------------------------

        /// <summary>{chr_id}: a match in the running event, for a hero the player has unlocked, against a hero of the game data
        /// other than the player's.</summary>
        Reply RequestMatch(Call c)
        {
            TimedEvent current = TimedEvents().FirstOrDefault(e => e.Running);
            string chr = c.Str("chr_id");
            var heroes = c.Data.Items("characters").Where(h => (string)h["cls"] != "ENEMY" && (string)h["cls"] != "COMPANION").ToList();
            bool owned = c.Player.Characters.OfType<JObject>().Any(h => (string)h["gamedata_id"] == chr && (bool?)h["unlocked"] == true);
            if (current == null || !owned || heroes.Count == 0)
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            JObject hero = heroes[(heroes.FindIndex(h => (string)h["id"] == chr) + 1) % heroes.Count];
            var abilities = new[] { (string)hero["base_abil"] }.Concat(((JArray)hero["initial_abils"] ?? new JArray()).Select(t => (string)t)).Where(a => a != null).ToList();
            eventMatch = chr;
            eventPoints.TryGetValue(current.Id, out int points);
            return c.Ok(new JObject
            {
                ["battle_id"] = Guid.NewGuid().ToString("N"),
                ["opponent"] = new JObject
                {
                    ["_id"] = (string)hero["id"], ["name"] = (string)hero["fid"], ["rank"] = 0, ["level"] = c.Player.Level, ["pts"] = points,
                    ["character"] = new JObject
                    {
                        ["_id"] = Guid.NewGuid().ToString("N"), ["gamedata_id"] = hero["id"], ["level"] = c.Player.Level, ["xp"] = 0, ["evo"] = hero["eid"],
                        ["atyp"] = hero["atyp"], ["abilities"] = new JArray(abilities.Select(a => new JObject { ["id"] = a, ["level"] = 1 })),
                        ["sel_abilities"] = new JArray(abilities.Skip(1)), ["sel_companions"] = new JArray(), ["gems"] = new JArray(),
                        ["skins"] = new JArray(), ["rainbow_used_health"] = 0, ["unlocked"] = true,
                    },
                },
            });
        }

        /// <summary>{chr_id, battle_result}: ends the open match; a win (1) scores a point in the running event.</summary>
        Reply CompleteMatch(Call c)
        {
            TimedEvent current = TimedEvents().FirstOrDefault(e => e.Running);
            if (current == null || eventMatch == null || eventMatch != c.Str("chr_id"))
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            eventMatch = null;
            if (c.Int("battle_result") == 1)
                eventPoints[current.Id] = (eventPoints.TryGetValue(current.Id, out int n) ? n : 0) + 1;
            return c.Ok(new JObject());
        }

        Reply EventLeaderboard(Call c)
        {
            TimedEvent current = TimedEvents().FirstOrDefault(e => e.Running);
            bool ranked = current != null && eventPoints.TryGetValue(current.Id, out int n) && n > 0;
            var list = new JArray();
            if (ranked)
                list.Add(new JObject { ["user_id"] = c.Player.Id, ["username"] = c.Player.Nickname, ["position"] = 1 });
            return c.Ok(new JObject { ["position"] = ranked ? 1 : 0, ["leaderboards"] = list });
        }

        sealed record TimedEvent(string Id, long Start, long End)
        {
            public bool Running => State.Now() >= Start && State.Now() < End;
            public JObject Json => new() { ["_id"] = Id, ["start"] = Start, ["end"] = End };
        }

        /// <summary>Rainbow Road runs a week at a time from Monday 00:00 UTC: the running event and the next one.</summary>
        static IEnumerable<TimedEvent> RainbowEvents()
        {
            DateTime today = DateTime.UtcNow.Date;
            DateTime monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            return new[] { monday, monday.AddDays(7) }.Select(d => new TimedEvent("rainbow_" + d.ToString("yyyyMMdd"), Unix(d), Unix(d.AddDays(7))));
        }

        /// <summary>The timed events run a UTC day each: today's and tomorrow's.</summary>
        static IEnumerable<TimedEvent> TimedEvents()
        {
            DateTime today = DateTime.UtcNow.Date;
            return new[] { today, today.AddDays(1) }.Select(d => new TimedEvent("event_" + d.ToString("yyyyMMdd"), Unix(d), Unix(d.AddDays(1))));
        }

        static long Unix(DateTime utc) => new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeSeconds();

        // ---- progress ------------------------------------------------------------------------------------------

        sealed record ChapterKey(int Chapter, int Difficulty);

        static IEnumerable<ChapterKey> Chapters(Call c) => c.Data.Items("campaign")
            .Select(r => new ChapterKey((int)r["chapter"], (int)r["diff"])).Distinct().OrderBy(k => k.Chapter).ThenBy(k => k.Difficulty);

        /// <summary>Story chapters up to the constant max_chapters_available.</summary>
        static IEnumerable<ChapterKey> StoryChapters(Call c) =>
            Chapters(c).Where(k => k.Chapter < RainbowFirstChapter && k.Chapter <= c.Data.IntConstant("max_chapters_available", int.MaxValue));

        static IEnumerable<ChapterKey> RainbowChapters(Call c) => Chapters(c).Where(k => k.Chapter >= RainbowFirstChapter);

        static IEnumerable<JObject> Rows(Call c, int chapter, int diff) =>
            c.Data.Items("campaign").Where(r => (int)r["chapter"] == chapter && (int)r["diff"] == diff).OrderBy(r => (int)r["node_id"]);

        /// <summary>The game data row of a {chapter, difficulty, node} object; null if there is none.</summary>
        static JObject Row(Call c, JToken info)
        {
            if (info is not JObject o || !int.TryParse((string)o["chapter"], out int chapter) || !int.TryParse((string)o["difficulty"], out int diff)
                || !int.TryParse((string)o["node"], out int node))
                return null;
            return Rows(c, chapter, diff).FirstOrDefault(r => (int)r["node_id"] == node);
        }

        /// <summary>A chapter is open when its first node is unlocked (a story chapter also within max_chapters_available).</summary>
        static bool ChapterOpen(Call c, int chapter, int diff)
        {
            if (chapter < RainbowFirstChapter && !StoryChapters(c).Contains(new ChapterKey(chapter, diff)))
                return false;
            JObject first = Rows(c, chapter, diff).FirstOrDefault();
            return first != null && Unlocked(c, first);
        }

        /// <summary>A node is unlocked when its prerequisite node is completed (or it has none).</summary>
        static bool Unlocked(Call c, JObject row)
        {
            string prereq = (string)row["prereq"];
            if (string.IsNullOrEmpty(prereq))
                return true;
            JObject pre = c.Data.Find("campaign", prereq);
            return pre == null || Completed(Chapter(c.Player, (int)pre["chapter"], (int)pre["diff"])).ContainsKey((int)pre["node_id"]);
        }

        /// <summary>The node may be played now: its chapter is open, it is unlocked, a completed node only when it can be
        /// replayed (never a Rainbow Road wave), and a Rainbow Road wave needs the running event it was opened in.</summary>
        bool Playable(Call c, JObject row)
        {
            int chapter = (int)row["chapter"];
            bool done = Completed(Chapter(c.Player, chapter, (int)row["diff"])).ContainsKey((int)row["node_id"]);
            if (chapter >= RainbowFirstChapter && (rainbowEvent == null || !RainbowEvents().Any(e => e.Running && e.Id == rainbowEvent) || done)
                || done && (bool?)row["replay"] != true)
                return false;
            return ChapterOpen(c, chapter, (int)row["diff"]) && Unlocked(c, row);
        }

        /// <summary>The stored progress of a chapter, made empty when first asked for.</summary>
        static JObject Chapter(Player p, int chapter, int diff)
        {
            JObject k = p.Campaigns.OfType<JObject>().FirstOrDefault(o => (int)o["chapter"] == chapter && (int)o["difficulty"] == diff);
            if (k == null)
            {
                k = new JObject { ["chapter"] = chapter, ["difficulty"] = diff, ["completed_node_map"] = new JObject(), ["nodes"] = new JArray() };
                p.Campaigns.Add(k);
            }
            return k;
        }

        /// <summary>Node id → stars of the completed nodes.</summary>
        static Dictionary<int, int> Completed(JObject progress) =>
            ((JObject)progress["completed_node_map"]).Properties().Where(pr => (int)pr.Value > 0).ToDictionary(pr => int.Parse(pr.Name), pr => (int)pr.Value);

        /// <summary>The stored state of a node (Model.Node), made when first asked for.</summary>
        static JObject NodeState(Call c, JObject progress, int node)
        {
            var nodes = (JArray)progress["nodes"];
            JObject n = nodes.OfType<JObject>().FirstOrDefault(o => (int)o["node"] == node);
            if (n == null)
            {
                n = new JObject { ["node"] = node, ["value"] = 0, ["expires_at"] = 0, ["p_count"] = 0, ["paid"] = false, ["played"] = false, ["price"] = Price(c, 0) };
                nodes.Add(n);
            }
            return n;
        }

        static int Price(Call c, int bought) => c.Data.IntConstant("campaign_drops_price", 20) * (bought + 1);

        /// <summary>The one-time (bronze) drops are there when bought or after their daily refresh.</summary>
        static bool FreeDrops(JObject state) => (bool)state["paid"] || (double)state["expires_at"] < State.Now();

        /// <summary>The client's Model.Campaign: stars, completed share and, with nodes, the state of every unlocked node.</summary>
        static JObject Json(Call c, JObject progress, bool nodes)
        {
            int chapter = (int)progress["chapter"], diff = (int)progress["difficulty"];
            var rows = Rows(c, chapter, diff).ToList();
            var done = Completed(progress);
            var o = new JObject
            {
                ["chapter"] = chapter, ["difficulty"] = diff, ["completed"] = rows.Count == 0 ? 0f : (float)done.Count / rows.Count,
                ["completed_node_ids"] = new JArray(done.Keys.OrderBy(k => k)), ["completed_node_map"] = progress["completed_node_map"].DeepClone(),
            };
            if (nodes)
                o["nodes"] = new JArray(rows.Where(r => Unlocked(c, r)).Select(r => NodeState(c, progress, (int)r["node_id"]).DeepClone()));
            return o;
        }

        // ---- rewards -------------------------------------------------------------------------------------------

        int Stars(Call c) => c.Body["campaign"] is JObject o && int.TryParse((string)o["value"], out int v) ? v : 0;

        static IEnumerable<KeyValuePair<string, int>> Pairs(JToken list) =>
            (list as JArray)?.OfType<JObject>().Select(o => new KeyValuePair<string, int>((string)o["k"], int.TryParse((string)o["v"], out int v) ? v : 0))
            ?? Enumerable.Empty<KeyValuePair<string, int>>();

        static IEnumerable<KeyValuePair<string, int>> Tier(JObject row, string field, bool on) =>
            on ? Pairs(row[field]) : Enumerable.Empty<KeyValuePair<string, int>>();

        static int Held(Player p, string key) =>
            (p.Recipes.TryGetValue(key, out int r) ? r : 0) + (p.Potions.TryGetValue(key, out int q) ? q : 0) + (p.Gems.TryGetValue(key, out int g) ? g : 0);

        /// <summary>Records the stars (the best so far) and grants the node's rewards: its one-time (bronze) drops when they
        /// are available, which then wait for the next UTC day (a Rainbow Road wave's: at its first clear in the run); silver from two stars, gold at three; the won essence (w_gold)
        /// and the team experience (p_xp). Returns the drops as the client lists them (q_drops).</summary>
        static List<KeyValuePair<string, int>> Reward(Call c, JObject row, int stars, bool battle)
        {
            Player p = c.Player;
            JObject progress = Chapter(p, (int)row["chapter"], (int)row["diff"]);
            JObject state = NodeState(c, progress, (int)row["node_id"]);
            var map = (JObject)progress["completed_node_map"];
            string key = ((int)row["node_id"]).ToString();
            bool firstClear = ((int?)map[key] ?? 0) == 0;
            int best = Math.Max(stars, (int?)map[key] ?? 0);
            map[key] = best;
            state["value"] = best;

            var drops = new List<KeyValuePair<string, int>>();
            if ((int)row["chapter"] >= RainbowFirstChapter ? firstClear : FreeDrops(state))
            {
                drops.AddRange(Pairs(row["br_g"]));
                state["paid"] = false;
                state["expires_at"] = Unix(DateTime.UtcNow.Date.AddDays(1));
            }
            if (battle)
            {
                drops.AddRange(Tier(row, "si_g", stars >= 2).Concat(Tier(row, "go_g", stars >= 3)));
                string soft = (string)c.Data.Items("items").FirstOrDefault(i => (int?)i["type"] == 6)?["id"];
                int gold = (int?)row["w_gold"] ?? 0;
                if (gold > 0 && soft != null)
                    drops.Add(new KeyValuePair<string, int>(soft, gold));
            }
            foreach (var d in drops)
                if (!p.Grant(c.Data, d.Key, d.Value))
                    Server.Log("campaign drop " + d.Key + " not granted");
            GainXp(c.Data, "playerexperience", ref p.Level, ref p.Xp, (int?)row["p_xp"] ?? 0, lvl =>
            {
                JObject next = c.Data.Find("playerexperience", lvl.ToString());
                p.PveMax = (int?)next?["e_pve_max"] ?? p.PveMax;
                foreach (var r in Pairs(next?["rewards"]))
                    p.Grant(c.Data, r.Key, r.Value);
            });
            return drops;
        }

        /// <summary>A lost battle (no stars): the lost essence (l_gold), and no stars recorded.</summary>
        static List<KeyValuePair<string, int>> Lost(Call c, JObject row)
        {
            string soft = (string)c.Data.Items("items").FirstOrDefault(i => (int?)i["type"] == 6)?["id"];
            var drops = new List<KeyValuePair<string, int>>();
            if (((int?)row["l_gold"] ?? 0) > 0 && soft != null && c.Player.Grant(c.Data, soft, (int)row["l_gold"]))
                drops.Add(new KeyValuePair<string, int>(soft, (int)row["l_gold"]));
            return drops;
        }

        /// <summary>Adds experience within the level and levels up while the next level's exp_req is reached.</summary>
        static void GainXp(GameTables data, string table, ref int level, ref int xp, int gain, Action<int> levelUp)
        {
            xp += gain;
            for (JObject next = data.Find(table, (level + 1).ToString()); next != null && xp >= (int)next["exp_req"]; next = data.Find(table, (level + 1).ToString()))
            {
                xp -= (int)next["exp_req"];
                level++;
                levelUp?.Invoke(level);
            }
        }

        /// <summary>The CampaignCompletedResponse: the node's chapter and any chapter it opens, the drops and the hero's
        /// level and experience.</summary>
        Reply Completion(Call c, JObject row, List<KeyValuePair<string, int>> drops, string chr, int chrXp)
        {
            Player p = c.Player;
            int chapter = (int)row["chapter"], diff = (int)row["diff"];
            var campaigns = new JArray(Json(c, Chapter(p, chapter, diff), nodes: true));
            foreach (var k in Chapters(c).Where(k => k.Chapter != chapter && (k.Chapter >= RainbowFirstChapter) == (chapter >= RainbowFirstChapter)))
                if ((string)Rows(c, k.Chapter, k.Difficulty).FirstOrDefault()?["prereq"] == (string)row["id"] && ChapterOpen(c, k.Chapter, k.Difficulty))
                    campaigns.Add(Json(c, Chapter(p, k.Chapter, k.Difficulty), nodes: true));

            // A hero the player owns is at the account's level and experience (CharacterRoutes.Heroes); another one
            // gains the hero's experience on the level the client sent.
            JObject hero = CharacterRoutes.Heroes(c).OfType<JObject>().FirstOrDefault(h => (string)h["gamedata_id"] == chr) ?? c.Body["char"] as JObject ?? new JObject();
            int level = (int?)hero["level"] ?? 1, xp = (int?)hero["xp"] ?? 0;
            if (!p.Characters.Contains(hero))
                GainXp(c.Data, "characterexperience", ref level, ref xp, chrXp, null);
            return c.Ok(new JObject
            {
                ["campaigns"] = campaigns, ["chr_xp"] = xp, ["chr_level"] = level, ["category_drops"] = new JArray(),
                ["q_drops"] = new JArray(drops.Select(d => new JObject { ["k"] = d.Key, ["v"] = d.Value.ToString() })),
            });
        }

        // ---- energy and health ---------------------------------------------------------------------------------

        /// <summary>Takes PVE energy: the free pool first (it refills one point per energy_recover_minutes until
        /// energy_pve_recover), then the extra energy above it. False, taking nothing, when there is not enough.</summary>
        static bool SpendEnergy(Call c, int cost)
        {
            Player p = c.Player;
            double now = State.Now(), step = c.Data.IntConstant("energy_recover_minutes", 5) * 60.0;
            int free = p.PveRecover <= now ? p.PveMax : (int)Math.Floor(p.PveMax - (p.PveRecover - now) / step);
            if (cost <= 0)
                return true;
            if (free + p.PveExtra < cost)
                return false;
            int fromFree = Math.Min(Math.Max(free, 0), cost);
            p.PveRecover = Math.Max(p.PveRecover, now) + fromFree * step;
            p.PveExtra -= cost - fromFree;
            return true;
        }

        /// <summary>Keeps a hero's Rainbow Road damage (rainbow_used_health) on the hero's record.</summary>
        static void SetHealth(Player p, string chr, int used)
        {
            if (p.Characters.OfType<JObject>().FirstOrDefault(h => (string)h["gamedata_id"] == chr) is JObject hero)
                hero["rainbow_used_health"] = used;
        }

        static void ResetHealth(Player p)
        {
            foreach (JObject hero in p.Characters.OfType<JObject>())
                hero["rainbow_used_health"] = 0;
        }
    }
}
