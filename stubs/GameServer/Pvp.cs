// Stand-in for the game's server: PVP matches (001_UI PVPService over REST and the socket). A request is paired at once
// with a stand-in opponent built from the game data's heroes; the server then plays that opponent's client: it answers
// /match/ready with startGame, and when the player's client checks the opponent's connection (it does so once the
// opponent's turn has waited its timeout) it answers connectionVerified and the opponent's move as pvpAction. Trophies,
// leagues and chests are settled on /match/complete or /match/forfeit from gamedata.json (pvpleagues, items, constant).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class PvpRoutes : IRouteModule
    {
        const string Venue = "pvp_arena_merged";
        /// <summary>The player's side is slot 0: it is built first on the client, so its actors get the first UniqueGameIDs.</summary>
        const int PlayerSlot = 0;
        /// <summary>Turns the opponent's move is offered for past the last turn the client reported (a turn-order cycle).</summary>
        const int TurnWindow = 60;

        sealed class Match
        {
            public string Id;
            public int Seed, PlayerActors, OppLead, LastTurn, LastIndex = -1, OppMana;
            public bool Async, Trainer, Friendly, Over;
            public JObject Pc, Opponent, Result;
            public JArray Turns = new(), Hands = new(), Empowered = new(), Properties = new(), TurnCounts = new();
        }

        /// <summary>The player's open match; the server holds one player.</summary>
        Match match;

        public void Register(Routes r)
        {
            r.Route("POST", "/match/request", c => Request(c, false, false));
            r.Route("POST", "/match/request/async", c => Request(c, true, false));
            r.Route("POST", "/match/request/train", c => Request(c, false, true));
            r.Route("POST", "/match/cancel", Cancel);
            r.Route("GET", "/match/reconnect", Reconnect);
            r.Route("POST", "/match/ready", Ready);
            r.Route("POST", "/match/act", Act);
            r.Route("POST", "/match/target", c => Open(c) == null ? NoMatch(c) : c.Ok());
            r.Route("POST", "/match/emote", Emote);
            r.Route("POST", "/match/checkConnection", CheckConnection);
            r.Route("POST", "/match/connectionVerified", c => Open(c) == null ? NoMatch(c) : c.Ok());
            r.Route("POST", "/match/forfeit", Forfeit);
            r.Route("POST", "/match/complete", Complete);
        }

        /// <summary>The match the body's match_id names, while it runs.</summary>
        Match Open(Call c) => match != null && !match.Over && match.Id == c.Str("match_id") ? match : null;

        static Reply NoMatch(Call c) => c.Error(404, "ID_ERROR_MATCH_NOT_FOUND");

        /// <summary>A match against a stand-in. The team the client sends (a JSON list, which the route framework does not
        /// pass on) is the one the server holds: the selected character and its selected companions. A live match is
        /// answered over the socket with matchFound; an async or training match in the answer itself. Live opponents are
        /// for ranked players: a player without a league yet is matched async, against the opponent's recorded team. A guild's
        /// friendly battle (GuildRoutes) names the opponent, the member on the other side, in the body's "opponent".</summary>
        Reply Request(Call c, bool async, bool trainer)
        {
            Player p = c.Player;
            async |= !trainer && p.League == 0;
            JArray pchars = Team(c, p);
            var heroes = c.Data.Items("characters").Where(h => Cls(h) != "ENEMY" && Cls(h) != "COMPANION").ToList();
            var companions = c.Data.Items("characters").Where(h => Cls(h) == "COMPANION").ToList();
            if (pchars[0].Type == JTokenType.Null || heroes.Count == 0)
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");

            // The opponent: the next hero after the player's, at the player's level, with as many companions.
            string lead = (string)pchars[0]["gamedata_id"];
            int level = (int?)pchars[0]["level"] ?? 1;
            JObject hero = heroes[(heroes.FindIndex(h => (string)h["id"] == lead) + 1) % heroes.Count];
            var team = new JArray(Character(hero, level));
            int companionCount = pchars.Skip(1).Count(t => t.Type != JTokenType.Null);
            for (int i = 0; i < companionCount && i < companions.Count; i++)
                team.Add(Character(companions[(i + 1) % companions.Count], level));

            var m = new Match
            {
                Id = Guid.NewGuid().ToString("N"), Seed = Random.Shared.Next(1, int.MaxValue), Async = async, Trainer = trainer,
                Friendly = c.Str("opponent") != null, PlayerActors = 1 + companionCount,
            };
            m.OppLead = m.PlayerActors;
            m.Pc = Info(p.Nickname, p.Trophies, p.Level, p.GuildId, p.GuildIcon, new JArray(pchars.Where(t => t.Type != JTokenType.Null).Select(t => t.DeepClone())));
            // A trainer's name is a localization key (the client localizes it); a player's name is "name#tag".
            string name = trainer ? (string)hero["fid"] : c.Str("opponent") ?? Name(hero) + "#" + ((m.Seed % 9000) + 1000);
            m.Opponent = Info(name, trainer ? 0 : p.Trophies, p.Level, null, null, team);
            match = m;
            Server.Log("match " + m.Id + (async ? " (async)" : trainer ? " (training)" : "") + ": " + lead + " vs " + hero["id"]);

            var found = new JObject
            {
                ["match_id"] = m.Id, ["seed"] = m.Seed, ["pchars"] = pchars.DeepClone(), ["opponent"] = m.Opponent.DeepClone(),
                ["playerData"] = m.Pc.DeepClone(), ["async"] = async, ["isTrainer"] = trainer, ["venue"] = Venue,
            };
            if (async || trainer)
                return c.Ok(found);
            c.Server.Push("matchFound", found);
            return c.Ok(new JObject { ["match_id"] = m.Id, ["async"] = false });
        }

        static string Cls(JObject h) => (string)h["cls"];

        static string Name(JObject hero) => char.ToUpperInvariant(((string)hero["id"])[0]) + ((string)hero["id"]).Substring(1);

        /// <summary>A PlayerInfo: the client reads the slot of its opponent's info as its own side's slot (ModeData.Slot,
        /// BattleManager.PVPSlot), so both infos carry the player's slot.</summary>
        static JObject Info(string nickname, int trophies, int level, string guild, string icon, JArray characters) => new()
        {
            ["slot"] = PlayerSlot, ["name"] = nickname, ["nickname"] = nickname, ["trophies"] = trophies, ["level"] = level,
            ["guild_id"] = guild, ["guild_icon"] = icon, ["characters"] = characters,
        };

        /// <summary>pchars: the selected character, then two companion places (null when empty), as Model.Character.</summary>
        static JArray Team(Call c, Player p)
        {
            // The card copies granted since the last call are taken in first: a new companion joins the team.
            CharacterRoutes.Heroes(c);
            JObject record = p.Characters.OfType<JObject>().FirstOrDefault(ch => (string)ch["gamedata_id"] == p.SelectedCharacter);
            JObject hero = c.Data.Find("characters", p.SelectedCharacter);
            var team = new JArray(record?.DeepClone() ?? (hero == null ? JValue.CreateNull() : Character(hero, p.Level)));
            foreach (string id in (record?["sel_companions"] as JArray)?.Select(t => (string)t).Take(2) ?? Enumerable.Empty<string>())
            {
                JObject owned = p.Companions.OfType<JObject>().FirstOrDefault(co => (string)co["id"] == id);
                string cid = (string)c.Data.Find("companions", id)?["cid"] ?? id;
                JObject row = c.Data.Find("characters", cid);
                team.Add(row == null ? JValue.CreateNull() : Character(row, (int?)owned?["level"] ?? 1));
            }
            while (team.Count < 3)
                team.Add(JValue.CreateNull());
            return team;
        }

        /// <summary>A hero of the game data as the client's Model.Character: its innate attack and first abilities, all
        /// selected (a hero's innate ability is always in its selection).</summary>
        internal static JObject Character(JObject hero, int level)
        {
            var abilities = new[] { (string)hero["base_abil"] }.Concat((hero["initial_abils"] as JArray ?? new JArray()).Select(t => (string)t))
                .Where(a => a != null).ToList();
            return new JObject
            {
                ["_id"] = Guid.NewGuid().ToString("N"), ["gamedata_id"] = hero["id"], ["level"] = level, ["xp"] = 0, ["evo"] = hero["eid"],
                ["atyp"] = hero["atyp"], ["abilities"] = new JArray(abilities.Select(a => new JObject { ["id"] = a, ["level"] = 1 })),
                ["sel_abilities"] = new JArray(abilities), ["sel_companions"] = new JArray(), ["gems"] = new JArray(),
                ["skins"] = new JArray(), ["rainbow_used_health"] = 0, ["unlocked"] = true,
            };
        }

        /// <summary>{match_id}: stops the search (the id is empty while nothing was found yet).</summary>
        Reply Cancel(Call c)
        {
            if (match != null && !match.Over && (string.IsNullOrEmpty(c.Str("match_id")) || match.Id == c.Str("match_id")))
                match = null;
            return c.Ok();
        }

        /// <summary>The live match still running, with what the client last reported, so that it resumes the battle.</summary>
        Reply Reconnect(Call c)
        {
            Match m = match;
            if (m == null || m.Over || m.Async || m.Trainer)
                return NoMatch(c);
            return c.Ok(new JObject
            {
                ["_id"] = m.Id, ["seed"] = m.Seed, ["last_turn_count"] = m.LastTurn, ["last_turn_index"] = m.LastIndex, ["async"] = false,
                ["venue"] = Venue, ["actor_turn_counts"] = m.TurnCounts.DeepClone(), ["players"] = new JArray(m.Pc.DeepClone(), m.Opponent.DeepClone()),
                ["turns"] = m.Turns.DeepClone(), ["equipped_abilities"] = m.Hands.DeepClone(),
                ["empowered_abilities"] = m.Empowered.DeepClone(), ["active_properties"] = m.Properties.DeepClone(),
            });
        }

        /// <summary>Takes in what a ready or act message carries: the turn reached, the hands, the battle record.</summary>
        static void Record(Match m, Call c, string hands, string empowered)
        {
            m.LastTurn = Math.Max(m.LastTurn, c.Int("turn_count"));
            m.LastIndex = c.Int("turn_index", m.LastIndex);
            if (c.Body[hands] is JArray h && h.Count > 0)
                m.Hands = h;
            if (c.Body[empowered] is JArray e)
                m.Empowered = e;
            if (c.Body["active_properties"] is JArray a)
                m.Properties = a;
            if (c.Body["actor_turn_counts"] is JArray t)
                m.TurnCounts = t;
            foreach (JObject o in (c.Body["output"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
                if (!m.Turns.Any(x => JToken.DeepEquals(x, o)))
                    m.Turns.Add(o);
        }

        /// <summary>{match_id, turn_count, equipped_abilities, ...}: the player is ready; the stand-in always is, so the game
        /// starts.</summary>
        Reply Ready(Call c)
        {
            Match m = Open(c);
            if (m == null)
                return NoMatch(c);
            Record(m, c, "equipped_abilities", "empowered");
            c.Server.Push("startGame", new JObject
            {
                ["match_id"] = m.Id, ["seed"] = m.Seed, ["output"] = m.Turns.DeepClone(), ["last_turn_count"] = m.LastTurn,
                ["last_turn_index"] = m.LastIndex, ["equipped_abilities"] = m.Hands.DeepClone(),
                ["empowered_abilities"] = m.Empowered.DeepClone(), ["active_properties"] = m.Properties.DeepClone(),
                ["actor_turn_counts"] = m.TurnCounts.DeepClone(),
            });
            return c.Ok();
        }

        /// <summary>A PVPAction of the player's lead (an ability, or "timedout"/"stunned"). A report from an earlier turn than
        /// one already reported means the client's battle left the match's record: the client is told to desync.</summary>
        Reply Act(Call c)
        {
            Match m = Open(c);
            if (m == null)
                return NoMatch(c);
            if (c.Int("turn_count") < m.LastTurn && !m.Async)
                c.Server.Push("desync", new JObject { ["match_id"] = m.Id });
            Record(m, c, "equipped", "empowered");
            return c.Ok();
        }

        /// <summary>{match_id}: the client checks the opponent's connection, which it does on the opponent's turn once that
        /// turn has waited its time. The stand-in is connected: it answers connectionVerified and makes its move. The client
        /// takes a move only for the turn it is at, so the move is offered for each turn that can come next.</summary>
        Reply CheckConnection(Call c)
        {
            Match m = Open(c);
            if (m == null)
                return NoMatch(c);
            c.Server.Push("connectionVerified", new JObject { ["match_id"] = m.Id });
            string move = Move(c, m);
            for (int turn = m.LastTurn + 1; turn <= m.LastTurn + TurnWindow; turn++)
                c.Server.Push("pvpAction", new JObject
                {
                    ["match_id"] = m.Id, ["action_id"] = move, ["pos_index"] = m.OppLead, ["srcUid"] = m.OppLead,
                    // The player's lead: slot 0's side is built first, its lead first.
                    ["target"] = 0, ["turn_count"] = turn, ["turn_index"] = -1,
                });
            return c.Ok();
        }

        /// <summary>The opponent's choice on its turn, with the mana a lead gets each turn (2, at most 10): the costliest of
        /// its attacking abilities it can pay for; with none, it lets the turn time out and keeps its mana.</summary>
        static string Move(Call c, Match m)
        {
            m.OppMana = Math.Min(10, m.OppMana + 2);
            JObject lead = (JObject)((JArray)m.Opponent["characters"])[0];
            JObject best = ((JArray)lead["sel_abilities"]).Select(t => c.Data.Find("abilities", (string)t)).Where(a => a != null
                    && (string)a["activation"] == "PLAYER" && (string)a["ability"] != "SHIELD" && (string)a["ability"] != "HEAL" && (int)a["mana"] <= m.OppMana)
                .OrderByDescending(a => (int)a["mana"]).FirstOrDefault();
            if (best == null)
                return "timedout";
            m.OppMana -= (int)best["mana"];
            return (string)best["id"];
        }

        /// <summary>{match_id, id}: the stand-in answers an emote with the same emote.</summary>
        Reply Emote(Call c)
        {
            Match m = Open(c);
            if (m == null)
                return NoMatch(c);
            if (c.Data.Find("pvpemotes", c.Str("id")) != null)
                c.Server.Push("emote", new JObject { ["match_id"] = m.Id, ["id"] = c.Str("id") });
            return c.Ok();
        }

        /// <summary>{match_id}: the player gives up: the match is settled as a loss.</summary>
        Reply Forfeit(Call c)
        {
            Match m = match != null && match.Id == c.Str("match_id") ? match : null;
            if (m == null)
                return NoMatch(c);
            Settle(c, m, false, 0);
            return c.Ok();
        }

        /// <summary>{match_id, result, stars}: settles the match once (a forfeited one stays a loss) and answers with the
        /// PVPMatchCompleteResponse.</summary>
        Reply Complete(Call c)
        {
            Match m = match != null && match.Id == c.Str("match_id") ? match : null;
            if (m == null || m.Trainer)
                return NoMatch(c);
            Settle(c, m, c.Int("result") == 1, Math.Max(0, c.Int("stars")));
            return c.Ok(m.Result, inventory: true);
        }

        /// <summary>Trophies: the constants pvp_trophies_win / pvp_trophies_loss (never below 0); the league: the highest of
        /// pvpleagues whose trophies (req) are reached, kept until they fall below its demotion count (dem); stars: one
        /// pvp_star_chest recipe per opponent beaten; a win: the chest of the player's league, if a chest slot is free. A guild's
        /// friendly battle is not ranked: it changes none of these.</summary>
        static void Settle(Call c, Match m, bool win, int stars)
        {
            if (m.Over)
                return;
            m.Over = true;
            Player p = c.Player;
            if (m.Friendly)
            {
                m.Result = new JObject
                {
                    ["match_id"] = m.Id, ["drops"] = new JArray(), ["trophy_delta"] = 0, ["received"] = false, ["stars_received"] = 0,
                    ["guild_pos"] = 0, ["guild_score"] = 0,
                };
                Server.Log("friendly match " + m.Id + " " + (win ? "won" : "lost"));
                return;
            }
            int before = p.Trophies;
            p.Trophies = win ? p.Trophies + c.Data.IntConstant("pvp_trophies_win", 30) : Math.Max(0, p.Trophies - c.Data.IntConstant("pvp_trophies_loss", 15));
            p.HighestTrophies = Math.Max(p.HighestTrophies, p.Trophies);
            p.PvpStreak = win ? p.PvpStreak + 1 : 0;
            p.PvpWins += win ? 1 : 0;

            var leagues = c.Data.Items("pvpleagues").OrderBy(l => (int)l["num"]).ToList();
            JObject reached = leagues.LastOrDefault(l => ((int?)l["req"] ?? 0) <= p.Trophies);
            JObject current = leagues.FirstOrDefault(l => (int)l["num"] == p.League);
            if (reached != null && (current == null || (int)reached["num"] > p.League || p.Trophies < ((int?)current["dem"] ?? 0)))
                p.League = (int)reached["num"];

            var drops = new JArray();
            bool received = false;
            string prefix = c.Data.Constant("pvp_chest_recipes_prefix") ?? "pvp_chest_";
            if (win)
            {
                // Chest recipes are named <prefix><kind>_<league>; the chest of the highest league up to the player's.
                string chest = c.Data.Items("items").Select(i => (string)i["id"]).Where(id => id.StartsWith(prefix, StringComparison.Ordinal))
                    .Select(id => (Id: id, League: int.TryParse(id.Substring(id.LastIndexOf('_') + 1), out int l) ? l : int.MaxValue))
                    .Where(x => x.League <= Math.Max(1, p.League)).OrderBy(x => x.League).LastOrDefault().Id;
                if (chest != null)
                {
                    drops.Add(new JObject { ["k"] = chest, ["v"] = "1" });
                    int held = p.Recipes.Where(kv => kv.Key.StartsWith(prefix, StringComparison.Ordinal)).Sum(kv => kv.Value);
                    received = held < c.Data.IntConstant("max_pvp_chest_slots", 4) && p.Grant(c.Data, chest, 1);
                }
            }
            string starRecipe = c.Data.Constant("pvp_star_chest_recipe") ?? "pvp_star_chest";
            if (stars > 0 && p.Grant(c.Data, starRecipe, stars))
                drops.Add(new JObject { ["k"] = starRecipe, ["v"] = stars.ToString() });

            m.Result = new JObject
            {
                ["match_id"] = m.Id, ["drops"] = drops, ["trophy_delta"] = p.Trophies - before, ["received"] = received,
                ["stars_received"] = stars, ["guild_pos"] = 0, ["guild_score"] = 0,
            };
            Server.Log("match " + m.Id + " " + (win ? "won" : "lost") + ": trophies " + before + " -> " + p.Trophies + ", league " + p.League);
        }
    }
}
