// Stand-in for the game's server: login and the user's own routes (UserService, UserSettingsService, ClientManager's
// heartbeat/ack/logout).
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class UserRoutes : IRouteModule
    {
        public void Register(Routes r)
        {
            r.Route("POST", "/user/login", Login, auth: false);
            r.Route("POST", "/user/login/google", LoginWithGoogle, auth: false);
            r.Route("POST", "/user/google/link", LinkGoogle);
            r.Route("POST", "/user/logout", Logout);
            r.Route("POST", "/user/heartbeat", c => c.Ok());
            r.Route("POST", "/user/ack", Ack);
            r.Route("GET", "/user/stat", c => c.Ok(c.Player.StatJson()));
            r.Route("GET", "/user/pvp", PvpInfo);
            r.Route("POST", "/user/daily-rewards", DailyRewards);
            r.Route("POST", "/user/nickname", SetNickname);
            r.Route("POST", "/user/profile", Profile);
            r.Route("POST", "/user/search", Search);
            r.Route("POST", "/user/render-profile", RenderProfile);
            r.Route("GET", "/user/settings", c => c.Ok(c.Player.SettingsJson()));
            r.Route("POST", "/user/settings/fte", SaveFte);
            r.Route("POST", "/user/settings/options", SaveOptions);
            r.Route("POST", "/user/settings/rate", c => { c.Player.RateMyAppComplete = true; return c.Ok(c.Player.SettingsJson()); });
        }

        /// <summary>{device_id, user, consent}: signs the device's player in (made at the first login) with a new session.</summary>
        static Reply Login(Call c)
        {
            string deviceId = c.Str("device_id");
            if (string.IsNullOrEmpty(deviceId))
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            Player p = c.State.Login(deviceId);
            p.UpdateFrom(c.Body["user"] as JObject);
            if (c.Bool("consent"))
                p.RequireConsent = false;
            Server.Log("login " + p.Nickname + " (" + p.Id + ")");
            CountDay(c, p);
            return c.SignIn(p).Ok(p.UserJson(), user: true, inventory: true);
        }

        /// <summary>Signs in the player linked to the Google account of body.user.google.id.</summary>
        static Reply LoginWithGoogle(Call c)
        {
            string googleId = (string)c.Body["user"]?["google"]?["id"];
            Player p = c.State.Player;
            if (string.IsNullOrEmpty(googleId) || p == null || p.GoogleId != googleId)
                return c.Error(404, "ID_ERROR_PROCESSING_REQUEST");
            p.UpdateFrom(c.Body["user"] as JObject);
            return c.SignIn(p).Ok(p.UserJson(), user: true, inventory: true);
        }

        /// <summary>{google: {id}}: links the Google account; 409 if the player is linked to another one.</summary>
        static Reply LinkGoogle(Call c)
        {
            string googleId = (string)c.Body["google"]?["id"];
            if (string.IsNullOrEmpty(googleId))
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            Player p = c.Player;
            if (p.GoogleId != null && p.GoogleId != googleId)
                return c.Error(409, "ID_GLOBAL_GOOGLE_PLAY_SWITCH_ACCOUNT");
            p.GoogleId = googleId;
            return c.Ok(p.UserJson(), user: true);
        }

        static Reply Logout(Call c)
        {
            c.State.CloseSession(c.Token);
            return c.Ok();
        }

        /// <summary>{_msg_id_}: the client got a pushed message that had to be acknowledged.</summary>
        static Reply Ack(Call c)
        {
            c.State.PendingAcks.Remove(c.Str("_msg_id_") ?? "");
            return c.Ok();
        }

        /// <summary>The PVP season: season 1, which ends with the current month (UTC); the player's and its guild's ranks as
        /// the leaderboards have them (the guild's 0 outside a guild).</summary>
        static Reply PvpInfo(Call c)
        {
            DateTime now = DateTime.UtcNow;
            var end = new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero).AddMonths(1);
            var (user, guild) = MiscRoutes.Ranks(c);
            return c.Ok(new JObject { ["season"] = 1, ["end_time"] = end.ToUnixTimeSeconds(), ["user_rank"] = user, ["guild_rank"] = guild });
        }

        /// <summary>The day counted at login (CountDay) and the user with its counts. The client adds the rewards' items
        /// itself, so the answer carries the user and stats, not the inventory.</summary>
        static Reply DailyRewards(Call c)
        {
            CountDay(c, c.Player);
            return c.Ok(c.Player.UserJson(), user: true);
        }

        /// <summary>Counts the first login or call of each UTC day as a daily login and grants that day's calendar reward
        /// (dailyrewardcalender); the monthly count starts again each month.</summary>
        static void CountDay(Call c, Player p)
        {
            DateTime today = DateTime.UtcNow.Date;
            if (p.LastDailyLogin != today)
            {
                if (p.LastDailyLogin == null || p.LastDailyLogin.Value.Month != today.Month || p.LastDailyLogin.Value.Year != today.Year)
                    p.MonthlyLogins = 0;
                p.MonthlyLogins++;
                p.TotalDailyLogins++;
                p.LastDailyLogin = today;
                JObject day = c.Data.Find("dailyrewardcalender", p.MonthlyLogins.ToString());
                foreach (JObject reward in (day?["daily_reward"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
                {
                    string key = (string)reward["k"];
                    if (!int.TryParse((string)reward["v"], out int qty) || !p.Grant(c.Data, key, qty))
                        Server.Log("daily reward " + key + " not granted");
                }
            }
        }

        /// <summary>{nickname}: the name part, checked against the game data's nickname rules; the "#tag" stays.</summary>
        static Reply SetNickname(Call c)
        {
            string name = c.Str("nickname") ?? "";
            int min = c.Data.IntConstant("nickname_min_length", 3), max = c.Data.IntConstant("nickname_max_length", 16);
            string pattern = c.Data.Constant("nickname_regex_csharp") ?? "^[A-Za-z0-9_]+$";
            if (name.Length < min || name.Length > max || !Regex.IsMatch(name, pattern))
                return c.Error(400, "ID_17_USERNAME_INVALID_TEXT");
            c.Player.Nickname = name + "#" + c.Player.Tag;
            return c.Ok(c.Player.UserJson(), user: true);
        }

        /// <summary>{nickname}: a player's profile: the player's, or a stand-in guild member's (its level, trophies and guild,
        /// with the first hero of the game data at its level, no companions and no records).</summary>
        static Reply Profile(Call c)
        {
            Player p = c.State.Player;
            if (p == null || p.Nickname != c.Str("nickname"))
            {
                MiscRoutes.User u = MiscRoutes.RankedUsers(c, false).FirstOrDefault(x => !x.Player && x.Name == c.Str("nickname"));
                JObject hero = c.Data.Items("characters").FirstOrDefault(h => (string)h["cls"] != "ENEMY" && (string)h["cls"] != "COMPANION");
                if (u == null || hero == null)
                    return c.Error(404, "ID_ERROR_PROCESSING_REQUEST");
                return c.Ok(new JObject
                {
                    ["user"] = new JObject { ["_id"] = u.Name, ["nickname"] = u.Name }, ["character"] = PvpRoutes.Character(hero, u.Level),
                    ["stat"] = new JObject { ["level"] = u.Level, ["trophies"] = u.Trophies, ["guild_id"] = u.GuildId, ["guild_icon"] = u.GuildIcon, ["guild_status"] = u.Status, ["league"] = League(c, u) },
                    ["companions"] = new JArray(), ["pvp"] = new JObject { ["wins"] = 0, ["highest_trophies"] = u.Trophies },
                    ["rr_campaign"] = new JObject { ["trophy"] = false, ["waves"] = 0 },
                });
            }
            JObject character = p.Characters.OfType<JObject>().FirstOrDefault(ch => (string)ch["gamedata_id"] == p.SelectedCharacter);
            var selected = (character?["sel_companions"] as JArray)?.Select(t => (string)t).ToHashSet();
            var companions = new JArray(p.Companions.OfType<JObject>().Where(co => selected != null && selected.Contains((string)co["id"])));
            return c.Ok(new JObject
            {
                ["user"] = p.UserJson(), ["stat"] = p.StatJson(), ["character"] = character?.DeepClone(), ["companions"] = companions,
                ["pvp"] = new JObject { ["wins"] = p.PvpWins, ["highest_trophies"] = p.HighestTrophies },
                ["rr_campaign"] = new JObject { ["trophy"] = p.RainbowTrophy, ["waves"] = p.RainbowWaves },
            });
        }

        /// <summary>{nickname, min_level, in_guild}: the player and the guilds' stand-in members whose nickname contains the
        /// text, of at least that level; those in a guild only with in_guild.</summary>
        static Reply Search(Call c)
        {
            string text = c.Str("nickname") ?? "";
            var users = MiscRoutes.RankedUsers(c, false).Where(u => u.Name.Contains(text, StringComparison.OrdinalIgnoreCase) && u.Level >= c.Int("min_level")
                                                                    && (c.Bool("in_guild") || string.IsNullOrEmpty(u.GuildId)))
                .Select(u => new JObject
                {
                    ["nickname"] = u.Name, ["guild"] = u.GuildId, ["icon"] = u.GuildIcon, ["trophies"] = u.Trophies,
                    ["level"] = u.Level, ["league"] = League(c, u),
                });
            return c.Ok(new JObject { ["users"] = new JArray(users) });
        }

        /// <summary>The player's league; a stand-in's is the highest of the game data's pvpleagues its trophies reach.</summary>
        static int League(Call c, MiscRoutes.User u) =>
            u.Player ? c.Player.League : c.Data.Items("pvpleagues").Where(l => (int)l["req"] <= u.Trophies).Select(l => (int)l["num"]).DefaultIfEmpty().Max();

        /// <summary>{device_config}: the full-quality profile (the client's defaults, its "Highest") for a device with 3 GB
        /// of memory or more, the low one below that; ids as the client's PlayerGFXLevel names them.</summary>
        static Reply RenderProfile(Call c)
        {
            int ram = (int?)c.Body["device_config"]?["ram"] ?? 0;
            if (ram >= 3072)
                return c.Ok(new JObject { ["_id"] = "Highest" });
            var low = new JObject { ["_id"] = "Low" };
            foreach (string flag in new[] { "character_fresnel", "character_specular", "character_emissive", "character_normalmap", "character_reflections",
                         "enviro_reflections", "enviro_fresnel", "enviro_specular", "enviro_emissive", "enviro_normalmap", "enviro_vertex_animation",
                         "postfx_bloom", "postfx_distortion", "postfx_shadows", "fx_flare" })
                low[flag] = false;
            foreach (string level in new[] { "enviro_detail", "ui_shader_level" })
                low[level] = "Low";
            low["fx_trails"] = low["fx_particles"] = "Medium";
            low["system_quality"] = "Fast";
            low["screen_height"] = "720";
            return c.Ok(low);
        }

        /// <summary>{fte: [ids]}: adds the tutorial steps to the completed ones.</summary>
        static Reply SaveFte(Call c)
        {
            foreach (string id in (c.Body["fte"] as JArray)?.Select(t => (string)t) ?? Enumerable.Empty<string>())
                if (!string.IsNullOrEmpty(id) && !c.Player.CompletedFte.Contains(id))
                    c.Player.CompletedFte.Add(id);
            return c.Ok(c.Player.SettingsJson());
        }

        /// <summary>{options: {music, sfx, ambience}}: volumes between 0 and 1.</summary>
        static Reply SaveOptions(Call c)
        {
            Player p = c.Player;
            JToken o = c.Body["options"];
            p.MusicVolume = Volume(o?["music"], p.MusicVolume);
            p.SfxVolume = Volume(o?["sfx"], p.SfxVolume);
            p.AmbienceVolume = Volume(o?["ambience"], p.AmbienceVolume);
            return c.Ok(p.SettingsJson());
        }

        static float Volume(JToken value, float current) => value == null || value.Type == JTokenType.Null ? current : Math.Clamp((float)value, 0f, 1f);
    }
}
