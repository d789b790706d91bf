// Stand-in for the game's server: guilds and their chat (001_UI GuildService's /guild/* routes, ChatService's
// /chat/connect, /chat/disconnect, /guild/message/send and the socket push /chat/message-received). The server holds the
// guilds, their members and their feeds. Besides the player, members are stand-in users: the guild seeded at the first
// call has two, who hold a few card copies (every card up to the requestable rarity) and give one each to a card request
// of the player's guild; a third, in no guild, joins (or asks to join) the next guild the player creates. Types, ranks
// and message kinds are the ints of 001_UI Model/GuildEnums.cs. Costs, name rules, message length, donation rarity,
// rewards and the friendly battle timeout come from gamedata.json (constant, donationrewards, playerexperience).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class GuildRoutes : IRouteModule
    {
        // Model.GuildTypes, GuildUserStatus and GuildMessageTypes.
        const int Open = 0, InviteOnly = 1, Closed = 2;
        const int MemberRank = 0, LeaderRank = 1;
        const int Text = 0, Joined = 1, Left = 2, Kicked = 3, AskToJoin = 4, AskDonation = 5, Friendly = 6;

        const int MaxUsers = 50, FeedSize = 100, HistorySize = 50;
        /// <summary>The server's own rules: hours between two card requests; copies a request asks for, by rarity.</summary>
        const int DonationCooldownHours = 8;
        /// <summary>Seconds before a stand-in member takes up the player's friendly battle challenge.</summary>
        const int StandInAcceptSeconds = 3;
        static int DonationMax(int rarity, int highest) => 2 * (highest + 1 - rarity);

        const string BadRequest = "ID_ERROR_PROCESSING_REQUEST";

        sealed class Member
        {
            public Player Player;
            public string Name;
            public int StandInLevel, StandInTrophies, StandInDonations, Rank;
            /// <summary>A stand-in's card copies by card id.</summary>
            public readonly Dictionary<string, int> Cards = new();

            public string Nickname => Player?.Nickname ?? Name;
            public int Level => Player?.Level ?? StandInLevel;
            public int Trophies => Player?.Trophies ?? StandInTrophies;
            public int Donations => Player?.Donations ?? StandInDonations;
        }

        sealed class Guild
        {
            public string Id, Message, Icon, Region;
            public int Type, MinPoints;
            public readonly List<Member> Members = new();
            /// <summary>Players who asked to join an invite-only guild, until a leader answers.</summary>
            public readonly List<Member> Pending = new();
            public readonly List<JObject> Feed = new();
            public int Trophies => Members.Sum(m => m.Trophies);
        }

        readonly List<Guild> guilds = new();
        /// <summary>The stand-in in no guild at first.</summary>
        Member newcomer;
        long lastStamp;
        /// <summary>The player's client listens to its guild's chat (between /chat/connect and /chat/disconnect).</summary>
        bool chatOpen;

        public void Register(Routes r)
        {
            // Every route sees the seeded guild.
            void Add(string method, string path, Handler h) => r.Route(method, path, c => { Seed(c); return h(c); });
            Add("POST", "/guild", Create);
            Add("POST", "/guild/join", Join);
            Add("POST", "/guild/leave", Leave);
            Add("GET", "/guild/info", Info);
            Add("GET", "/guild/leaderboard", Leaderboard);
            Add("POST", "/guild/search", Search);
            Add("POST", "/guild/approve", Approve);
            Add("POST", "/guild/kick", Kick);
            Add("POST", "/guild/donation/ask", Ask);
            Add("POST", "/guild/donation/send", Donate);
            Add("POST", "/guild/friendly/request", FriendlyRequest);
            Add("POST", "/guild/friendly/cancel", FriendlyCancel);
            Add("POST", "/guild/friendly/accept", FriendlyAccept);
            Add("POST", "/guild/message/send", SendMessage);
            Add("POST", "/chat/connect", Connect);
            Add("POST", "/chat/disconnect", c => { chatOpen = false; return c.Ok(); });
        }

        // ---- guilds ----------------------------------------------------------------------------------------------

        /// <summary>The guild to be found before anyone creates one: two stand-in members (at levels the game data's
        /// playerexperience has a next level for, as a profile shows it), the leader's welcome and the other member's card request.</summary>
        void Seed(Call c)
        {
            if (guilds.Count > 0)
                return;
            int highest = c.Data.IntConstant("donation_request_highest_rarity", 3);
            var cards = c.Data.Items("abilities").Concat(c.Data.Items("companions"))
                .Where(row => ((int?)row["rarity"] ?? 1) <= highest).Select(row => (string)row["id"]).ToList();
            var g = new Guild { Id = "Emerald City", Message = "Friends of the Emerald City", Icon = "guild_icon_default", Region = "global", Type = Open };
            Member glinda = StandIn("Glinda#1001", 9, 640, 30, LeaderRank, cards, 2), dorothy = StandIn("Dorothy#1002", 6, 210, 8, MemberRank, cards, 1);
            g.Members.Add(glinda);
            g.Members.Add(dorothy);
            guilds.Add(g);
            newcomer = StandIn("Toto#1003", 2, 40, 0, MemberRank, cards, 0);
            Post(c, g, NewMessage(g, glinda, Text, "Welcome to the Emerald City!"));
            // A companion, which the players can ask for too (SelectCardPopupController) and of which the tutorial's free
            // summon gives a new player a copy to give.
            string wanted = cards.FirstOrDefault(id => c.Data.Find("companions", id) != null) ?? cards.FirstOrDefault();
            if (wanted != null)
                Post(c, g, DonationRequest(c, g, dorothy, wanted));
        }

        static Member StandIn(string name, int level, int trophies, int donations, int rank, List<string> cards, int copies)
        {
            var m = new Member { Name = name, StandInLevel = level, StandInTrophies = trophies, StandInDonations = donations, Rank = rank };
            foreach (string id in cards)
                m.Cards[id] = copies;
            return m;
        }

        Guild Find(string id) => guilds.FirstOrDefault(g => g.Id == id);

        Guild GuildOf(Player p) => guilds.FirstOrDefault(g => g.Members.Any(m => m.Player == p));

        bool InGuild(Member m) => guilds.Any(g => g.Members.Contains(m) || m.Player != null && g.Members.Any(o => o.Player == m.Player));

        static Member MemberOf(Guild g, Player p) => g.Members.First(m => m.Player == p);

        JObject GuildJson(Guild g)
        {
            Member leader = g.Members.FirstOrDefault(m => m.Rank == LeaderRank);
            return new JObject
            {
                ["_id"] = g.Id, ["trophies"] = g.Trophies.ToString(), ["leader"] = leader?.Nickname, ["g_type"] = g.Type, ["max_users"] = MaxUsers,
                ["tot_users"] = g.Members.Count, ["message"] = g.Message, ["icon"] = g.Icon, ["region"] = g.Region, ["min_points"] = g.MinPoints,
                ["online_users"] = Online(g), ["global_pos"] = Position(g),
            };
        }

        /// <summary>Stand-ins are never online; the player is while its client listens to the guild's chat.</summary>
        int Online(Guild g) => chatOpen && g.Members.Any(m => m.Player != null) ? 1 : 0;

        int Position(Guild g) => guilds.Count(o => o.Trophies > g.Trophies) + 1;

        JObject InfoJson(Guild g) => new() { ["guild"] = GuildJson(g), ["pos"] = Position(g), ["online"] = Online(g) };

        /// <summary>A Guild (Model.Guild): _id is the name, checked against the game data's guild name rules; it costs the
        /// game data's essence and makes the player its leader.</summary>
        Reply Create(Call c)
        {
            Player p = c.Player;
            string name = (c.Str("_id") ?? "").Trim();
            int type = c.Int("g_type");
            int min = c.Data.IntConstant("guild_min_name_size", 3), max = c.Data.IntConstant("guild_max_name_size", 20);
            if (name.Length < min || name.Length > max || !Regex.IsMatch(name, c.Data.Constant("guild_regex_csharp") ?? "^[A-Za-z0-9_ ]+$")
                || type < Open || type > Closed)
                return c.Error(400, "ID_ERROR_INVALID_GUILD_NAME");
            if (GuildOf(p) != null)
                return c.Error(403, "ID_ERROR_USER_ALREADY_IN_GUILD");
            if (guilds.Any(g => string.Equals(g.Id, name, StringComparison.OrdinalIgnoreCase)))
                return c.Error(409, "ID_ERROR_INVALID_GUILD_NAME");
            int cost = c.Data.IntConstant("guild_essence_create_cost", 0);
            if (p.Soft < cost)
                return c.Error(400, "ID_ERROR_NOT_ENOUGH_CURRENCY");
            p.Soft -= cost;
            var guild = new Guild
            {
                Id = name, Message = c.Str("message") ?? "", Icon = c.Str("icon") ?? "guild_icon_default", Region = c.Str("region") ?? "global",
                Type = type, MinPoints = Math.Max(0, c.Int("min_points")),
            };
            guilds.Add(guild);
            AddMember(c, guild, new Member { Player = p }, LeaderRank);
            Server.Log("guild " + name + " created by " + p.Nickname);
            if (!InGuild(newcomer) && !guilds.Any(g => g.Pending.Contains(newcomer)))
            {
                if (type == Open)
                    AddMember(c, guild, newcomer, MemberRank);
                else if (type == InviteOnly)
                {
                    guild.Pending.Add(newcomer);
                    Post(c, guild, NewMessage(guild, newcomer, AskToJoin, null, newcomer.Nickname));
                }
            }
            return c.Ok(InfoJson(guild));
        }

        /// <summary>Adds the member with the rank; a player gets the guild in its stats. Posts that it joined.</summary>
        void AddMember(Call c, Guild g, Member m, int rank)
        {
            m.Rank = rank;
            g.Members.Add(m);
            g.Pending.RemoveAll(o => o.Nickname == m.Nickname);
            if (m.Player != null)
            {
                m.Player.GuildId = g.Id;
                m.Player.GuildIcon = g.Icon;
                m.Player.GuildStatus = rank;
            }
            Post(c, g, NewMessage(g, m, Joined, null, m.Nickname));
        }

        /// <summary>Takes the member out (a player's stats lose the guild); a leader who goes hands the guild to the member with
        /// the most trophies, and a guild left empty is gone.</summary>
        void RemoveMember(Guild g, Member m)
        {
            g.Members.Remove(m);
            if (m.Player != null)
            {
                m.Player.GuildId = "";
                m.Player.GuildIcon = null;
                m.Player.GuildStatus = MemberRank;
            }
            if (g.Members.Count == 0)
                guilds.Remove(g);
            else if (m.Rank == LeaderRank && !g.Members.Any(o => o.Rank == LeaderRank))
            {
                Member next = g.Members.OrderByDescending(o => o.Trophies).First();
                next.Rank = LeaderRank;
                if (next.Player != null)
                    next.Player.GuildStatus = LeaderRank;
            }
        }

        /// <summary>{guild}: an open guild takes the player at once; an invite-only one gets a join request in its feed and
        /// answers without a guild; a closed or full one, or one above the player's trophies, refuses.</summary>
        Reply Join(Call c)
        {
            Player p = c.Player;
            if (GuildOf(p) != null)
                return c.Error(403, "ID_ERROR_USER_ALREADY_IN_GUILD");
            Guild g = Find(c.Str("guild"));
            if (g == null)
                return c.Error(404, BadRequest);
            if (g.Type == Closed || g.Members.Count >= MaxUsers || p.Trophies < g.MinPoints)
                return c.Error(400, BadRequest);
            if (g.Type == InviteOnly)
            {
                if (!g.Pending.Any(m => m.Player == p))
                {
                    var asking = new Member { Player = p };
                    g.Pending.Add(asking);
                    Post(c, g, NewMessage(g, asking, AskToJoin, null, p.Nickname));
                }
                return c.Ok(new JObject { ["guild"] = null, ["pos"] = Position(g), ["online"] = Online(g) });
            }
            AddMember(c, g, new Member { Player = p }, MemberRank);
            return c.Ok(InfoJson(g));
        }

        Reply Leave(Call c)
        {
            Guild g = GuildOf(c.Player);
            if (g == null)
                return c.Error(400, BadRequest);
            Member m = MemberOf(g, c.Player);
            Post(c, g, NewMessage(g, m, Left, null, m.Nickname));
            RemoveMember(g, m);
            chatOpen = false;
            return c.Ok();
        }

        Reply Info(Call c)
        {
            Guild g = Find(c.Str("guild"));
            return g == null ? c.Error(404, BadRequest) : c.Ok(InfoJson(g));
        }

        /// <summary>{guild}: its members by trophies (Service.GuildLeaderboard; id is the nickname).</summary>
        Reply Leaderboard(Call c)
        {
            Guild g = Find(c.Str("guild"));
            if (g == null)
                return c.Error(404, BadRequest);
            var list = g.Members.OrderByDescending(m => m.Trophies).Select((m, i) => new JObject
            {
                ["id"] = m.Nickname, ["rank"] = i + 1, ["trophies"] = m.Trophies, ["level"] = m.Level, ["status"] = m.Rank, ["donations"] = m.Donations,
            });
            return c.Ok(new JObject { ["leaderboard"] = new JArray(list) });
        }

        /// <summary>A SearchGuildQuery: name part ("*" for any), region ("*" for any), member range, least trophies, and with
        /// can_join only guilds the player may join now.</summary>
        Reply Search(Call c)
        {
            Player p = c.Player;
            string id = c.Str("id") ?? "*", region = c.Str("region") ?? "*";
            int minMembers = c.Int("min_members"), maxMembers = c.Int("max_members", MaxUsers), minPoints = c.Int("min_points");
            bool canJoin = c.Body["can_join"] == null || c.Bool("can_join");
            var found = guilds.Where(g => (id == "*" || g.Id.Contains(id, StringComparison.OrdinalIgnoreCase)) && (region == "*" || g.Region == region)
                                          && g.Members.Count >= minMembers && g.Members.Count <= maxMembers && g.Trophies >= minPoints
                                          && (!canJoin || (g.Type != Closed && g.Members.Count < MaxUsers && p.Trophies >= g.MinPoints && !g.Members.Any(m => m.Player == p))))
                .OrderByDescending(g => g.Trophies).Take(HistorySize);
            return c.Ok(new JObject { ["guilds"] = new JArray(found.Select(GuildJson)) });
        }

        /// <summary>The player's guild and member record, when the player leads it.</summary>
        (Guild, Member) Led(Call c)
        {
            Guild g = GuildOf(c.Player);
            Member me = g == null ? null : MemberOf(g, c.Player);
            return me?.Rank == LeaderRank ? (g, me) : (null, null);
        }

        /// <summary>{messageId}: a leader lets in who asked to join; one who is in a guild by now is marked -1.</summary>
        Reply Approve(Call c)
        {
            var (g, _) = Led(c);
            if (g == null)
                return c.Error(403, BadRequest);
            JObject msg = Message(g, c, AskToJoin);
            if (msg == null || (int)msg["_c"] != 0)
                return c.Error(400, BadRequest);
            Member asking = g.Pending.FirstOrDefault(m => m.Nickname == (string)msg["from"]);
            bool elsewhere = asking == null || InGuild(asking);
            msg["_c"] = elsewhere ? -1 : 1;
            Post(c, g, msg);
            if (elsewhere)
                g.Pending.Remove(asking);
            else if (g.Members.Count < MaxUsers)
                AddMember(c, g, asking, MemberRank);
            return c.Ok(new JObject { ["message"] = msg.DeepClone() });
        }

        /// <summary>{targetId}: a leader puts a member out by nickname.</summary>
        Reply Kick(Call c)
        {
            var (g, me) = Led(c);
            if (g == null)
                return c.Error(403, BadRequest);
            Member target = g.Members.FirstOrDefault(m => m.Nickname == c.Str("targetId") && m != me);
            if (target == null)
                return c.Error(404, BadRequest);
            RemoveMember(g, target);
            JObject msg = NewMessage(g, me, Kicked, null, target.Nickname);
            Post(c, g, msg);
            return c.Ok(new JObject { ["message"] = msg.DeepClone() });
        }

        // ---- card donations ------------------------------------------------------------------------------------

        static int Rarity(Call c, string card) => (int?)(c.Data.Find("abilities", card) ?? c.Data.Find("companions", card))?["rarity"] ?? 0;

        /// <summary>The player's copies of a card: not yet taken in (Player.Cards), or those of its companion or hero ability;
        /// null when the player does not own the card.</summary>
        static JObject OwnedCard(Player p, string card) =>
            p.Companions.OfType<JObject>().FirstOrDefault(o => (string)o["id"] == card)
            ?? p.Characters.OfType<JObject>().SelectMany(h => h["abilities"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>()).FirstOrDefault(a => (string)a["id"] == card);

        JObject DonationRequest(Call c, Guild g, Member from, string card)
        {
            JObject msg = NewMessage(g, from, AskDonation, null);
            msg["payload"]["i_id"] = card;
            msg["payload"]["d_max"] = DonationMax(Rarity(c, card), c.Data.IntConstant("donation_request_highest_rarity", 3));
            return msg;
        }

        /// <summary>{itemId}: a card request to the player's guild, for a card the player owns up to the game data's highest
        /// requestable rarity, once per cooldown (the donation timer token). The stand-in members who hold a copy give one
        /// each at once; the answer carries the request with what it got.</summary>
        Reply Ask(Call c)
        {
            Player p = c.Player;
            Guild g = GuildOf(p);
            string card = c.Str("itemId");
            if (g == null)
                return c.Error(403, BadRequest);
            int rarity = Rarity(c, card);
            if (rarity == 0 || rarity > c.Data.IntConstant("donation_request_highest_rarity", 3) || (OwnedCard(p, card) == null && !p.Cards.ContainsKey(card)))
                return c.Error(400, BadRequest);
            string tokenId = c.Data.Constant("DONATION_TIMER_TOKEN_ID") ?? "donation_timer";
            JObject timer = p.Tokens.OfType<JObject>().FirstOrDefault(t => (string)t["id"] == tokenId);
            if (timer != null && (double)timer["e_at"] > State.Now())
                return c.Error(400, "ID_ERROR_DONATION_TIMER_NOT_EXPIRED");
            timer?.Remove();
            p.Tokens.Add(new JObject { ["id"] = tokenId, ["e_at"] = (int)State.Now() + DonationCooldownHours * 3600 });

            JObject msg = DonationRequest(c, g, MemberOf(g, p), card);
            Post(c, g, msg);
            foreach (Member giver in g.Members.Where(m => m.Player == null && m.Cards.TryGetValue(card, out int n) && n > 0).ToList())
            {
                if ((int)msg["_c"] >= (int)msg["payload"]["d_max"])
                    break;
                giver.Cards[card]--;
                giver.StandInDonations++;
                p.Grant(c.Data, card, 1);
                Received(msg);
                Post(c, g, msg);
            }
            return c.Ok(new JObject { ["message"] = msg.DeepClone() }, inventory: true);
        }

        static void Received(JObject request)
        {
            request["_c"] = (int)request["_c"] + 1;
            request["payload"]["total_i"] = (int)request["payload"]["total_i"] + 1;
        }

        /// <summary>{messageId}: the player gives one copy to another member's card request that is not yet full, and gets
        /// the game data's donation rewards for the card's rarity (essence and team experience).</summary>
        Reply Donate(Call c)
        {
            Player p = c.Player;
            Guild g = GuildOf(p);
            JObject msg = g == null ? null : Message(g, c, AskDonation);
            if (msg == null)
                return c.Error(404, BadRequest);
            string card = (string)msg["payload"]["i_id"];
            Member asking = g.Members.FirstOrDefault(m => m.Nickname == (string)msg["from"]);
            if (asking == null || asking.Player == p || (int)msg["_c"] >= (int)msg["payload"]["d_max"] || !TakeCard(p, card))
                return c.Error(400, BadRequest);
            asking.Cards[card] = (asking.Cards.TryGetValue(card, out int n) ? n : 0) + 1;
            Received(msg);
            p.Donations++;
            JObject reward = c.Data.Find("donationrewards", Rarity(c, card).ToString());
            p.Soft += (int?)reward?["donation_essence"] ?? 0;
            AddXp(c, (int?)reward?["donation_xp"] ?? 0);
            Post(c, g, msg);
            return c.Ok(new JObject { ["message"] = msg.DeepClone() });
        }

        static bool TakeCard(Player p, string card)
        {
            if (p.Cards.TryGetValue(card, out int pending) && pending > 0)
            {
                p.Cards[card] = pending - 1;
                return true;
            }
            JObject owned = OwnedCard(p, card);
            if (owned == null || ((int?)owned["acc"] ?? 0) <= 0)
                return false;
            owned["acc"] = (int)owned["acc"] - 1;
            return true;
        }

        /// <summary>Team experience; each level reached (playerexperience) raises the energy pool and grants its rewards.</summary>
        static void AddXp(Call c, int xp)
        {
            Player p = c.Player;
            p.Xp += xp;
            for (JObject next; (next = c.Data.Find("playerexperience", (p.Level + 1).ToString())) != null && p.Xp >= (int)next["exp_req"];)
            {
                p.Xp -= (int)next["exp_req"];
                p.Level++;
                p.PveMax = (int?)next["e_pve_max"] ?? p.PveMax;
                foreach (JObject r in next["rewards"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
                    p.Grant(c.Data, (string)r["k"], int.TryParse((string)r["v"], out int n) ? n : 0);
            }
        }

        // ---- friendly battles ----------------------------------------------------------------------------------

        /// <summary>{chr_id}: the player's challenge to its guild (a previous open one is withdrawn); it stays open until a
        /// member accepts it, the player cancels it or the game data's timeout passes. A stand-in member, the first in the
        /// guild, accepts it StandInAcceptSeconds later.</summary>
        Reply FriendlyRequest(Call c)
        {
            Guild g = GuildOf(c.Player);
            if (g == null || string.IsNullOrEmpty(c.Str("chr_id")))
                return c.Error(400, BadRequest);
            Member me = MemberOf(g, c.Player);
            foreach (JObject open in g.Feed.Where(m => (int)m["type"] == Friendly && (string)m["from"] == me.Nickname && (int)m["_c"] == 0).ToList())
            {
                open["_c"] = -1;
                Post(c, g, open);
            }
            JObject msg = NewMessage(g, me, Friendly, null);
            Post(c, g, msg);
            Member standIn = g.Members.FirstOrDefault(m => m.Player == null);
            if (standIn != null)
                _ = System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(StandInAcceptSeconds)).ContinueWith(_ =>
                {
                    lock (c.State)
                        if ((int)msg["_c"] == 0 && g.Members.Contains(standIn) && g.Members.Any(m => m.Player == c.Player))
                            Accepted(c, g, msg, standIn.Nickname, standIn.Nickname);
                });
            return c.Ok(new JObject { ["message"] = msg.DeepClone() });
        }

        /// <summary>{messageId}: withdraws the player's open challenge (status -1).</summary>
        Reply FriendlyCancel(Call c)
        {
            Guild g = GuildOf(c.Player);
            JObject msg = g == null ? null : Message(g, c, Friendly);
            if (msg == null || (string)msg["from"] != c.Player.Nickname || (int)msg["_c"] != 0)
                return c.Error(400, BadRequest);
            msg["_c"] = -1;
            Post(c, g, msg);
            return c.Ok(new JObject { ["message"] = msg.DeepClone() });
        }

        /// <summary>{messageId, chr_id}: the player takes up another member's open challenge before it times out (status 1,
        /// target_id the player); the match is made as a live PVP match, announced over the socket with matchFound.</summary>
        Reply FriendlyAccept(Call c)
        {
            Guild g = GuildOf(c.Player);
            JObject msg = g == null ? null : Message(g, c, Friendly);
            if (msg == null || (string)msg["from"] == c.Player.Nickname || (int)msg["_c"] != 0)
                return c.Error(400, BadRequest);
            if ((long)msg["_t"] / 1000 + c.Data.IntConstant("friendly_match_request_max_timeout_seconds", 60) < State.Now())
                return c.Error(400, "ID_20_GUILDS_FRIENDLYBATTLE_EXPIRED");
            return Accepted(c, g, msg, c.Player.Nickname, (string)msg["from"]) ?? c.Ok();
        }

        /// <summary>Makes the match of an accepted challenge against the opponent and announces it with matchFound (a PVP
        /// request answers a player without a league in its answer, so that one is pushed here); marks the challenge taken by
        /// target. Null when made.</summary>
        Reply Accepted(Call c, Guild g, JObject msg, string target, string opponent)
        {
            Reply match = c.Server.Routes.Handle(c.Server, "POST", "/match/request", "", c.Headers, new JObject { ["opponent"] = opponent }.ToString());
            if (match == null || match.Status != 200)
                return match ?? c.Error(500, "ID_ERROR_SERVER_UNAVAIL");
            if (Json.ParseObject(match.Text)?["result"] is JObject found && (bool?)found["async"] == true)
                c.Server.Push("matchFound", found);
            msg["_c"] = 1;
            msg["payload"]["target_id"] = target;
            Post(c, g, msg);
            return null;
        }

        // ---- chat ----------------------------------------------------------------------------------------------

        /// <summary>{msg}: a text to the player's guild, up to the game data's message length.</summary>
        Reply SendMessage(Call c)
        {
            Guild g = GuildOf(c.Player);
            if (g == null)
                return c.Error(403, BadRequest);
            string text = (c.Str("msg") ?? "").Trim();
            if (text.Length == 0 || text.Length > c.Data.IntConstant("max_chat_message_length", 200))
                return c.Error(400, BadRequest);
            JObject msg = NewMessage(g, MemberOf(g, c.Player), Text, text);
            Post(c, g, msg);
            return c.Ok(new JObject { ["message"] = msg.DeepClone() });
        }

        /// <summary>The guild's latest messages; 403 (the client's "kicked" path) when the player is in no guild.</summary>
        Reply Connect(Call c)
        {
            Guild g = GuildOf(c.Player);
            if (g == null)
                return c.Error(403, BadRequest);
            chatOpen = true;
            var last = g.Feed.Skip(Math.Max(0, g.Feed.Count - HistorySize)).Select(m => m.DeepClone());
            return c.Ok(new JObject { ["token"] = Guid.NewGuid().ToString("N"), ["last_msgs"] = new JArray(last) });
        }

        // ---- the feed ------------------------------------------------------------------------------------------

        /// <summary>A feed message (Service.ChatMessage): _t, in milliseconds and unique, is its id; status is the sender's
        /// rank; the payload carries the sender's numbers, and target_id the member a notice is about.</summary>
        JObject NewMessage(Guild g, Member from, int type, string text, string target = null)
        {
            lastStamp = Math.Max(lastStamp + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            return new JObject
            {
                ["from"] = from.Nickname, ["msg"] = text, ["_t"] = lastStamp, ["room"] = g.Id, ["type"] = type, ["status"] = from.Rank, ["_c"] = 0,
                ["payload"] = new JObject
                {
                    ["u_don"] = from.Donations, ["u_lvl"] = from.Level, ["u_tro"] = from.Trophies, ["d_max"] = 0, ["i_id"] = null, ["total_i"] = 0,
                    ["target_id"] = target,
                },
            };
        }

        /// <summary>The feed message of the given type whose _t is the body's messageId.</summary>
        static JObject Message(Guild g, Call c, int type) =>
            long.TryParse((string)c.Body["messageId"], out long id) ? g.Feed.FirstOrDefault(m => (long)m["_t"] == id && (int)m["type"] == type) : null;

        /// <summary>Puts a new or changed message in the feed and, when the player is a member, pushes it to its client.</summary>
        void Post(Call c, Guild g, JObject msg)
        {
            if (!g.Feed.Contains(msg))
            {
                g.Feed.Add(msg);
                if (g.Feed.Count > FeedSize)
                    g.Feed.RemoveAt(0);
            }
            if (c.Player != null && g.Members.Any(m => m.Player == c.Player))
                c.Server.Push("/chat/message-received", msg.DeepClone());
        }
    }
}
