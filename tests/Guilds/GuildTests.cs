/*
 * Runs guild and chat flows against the in-process server, logged in as the "guild" account after
 * the client managers are created. Most tests call the services directly through Call, which waits
 * with Pump for each callback and returns its error and result. The UI tests instead register
 * GameMode prefabs and a notice dialog in Resources and drive the hub, guild and chat controllers.
 * Server-side Account values are changed and read under a lock on server.State, and the client's
 * user stat is fetched again after a change. Join and ConnectChat put the player in a guild and
 * wait for its chat to connect, which the message checks rely on.
 */
using System;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Guilds
{
    /// <summary>Guilds, their feed and the chats through GuildService, ChatManager, FizzManager and the guild and chat
    /// screens, against the server stand-in run in-process, with the managers Core and Setup put in place.</summary>
    public class GuildTests : LoggedIn
    {
        /// <summary>The guild the server holds from the start, with its two stand-in members.</summary>
        const string Seeded = "Emerald City";

        /// <summary>
        /// The managers are created first, then the player logs in, then the characters are
        /// fetched. An error on that fetch fails every test at setup.
        /// </summary>
        public GuildTests() : base("guild")
        {
            ClientObject(typeof(GamedataManager), typeof(AudioManager), typeof(AnalyticsManager), typeof(BELNEZA.Telemetry.TelemetryManager),
                typeof(InventoryManager), typeof(CharacterManager), typeof(ChatManager), typeof(FizzManager), typeof(GameModeManager));
            LogIn();
            Assert.Null(Call<System.Collections.Generic.List<Character>>(done => CharacterManager.Instance.GetCharacters(done)).Error);
        }

        static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        /// <summary>Runs a service call that answers (error, result) and waits for the answer.</summary>
        static (ResponseError Error, T Result) Call<T>(Action<Action<ResponseError, T>> call)
        {
            ResponseError error = null;
            T result = default(T);
            bool called = false;
            // The callback stores both values and sets called. Pump waits on that flag, so a call
            // that never answers fails with "no answer".
            call((e, r) => { error = e; result = r; called = true; });
            Assert.True(Pump(() => called), "no answer");
            return (error, result);
        }

        /// <summary>The GameMode prefabs: the guild and chat modes carry their screen's controller, whose art (the chat
        /// screen's list, input and labels) is blank, as prefabs not here are.</summary>
        static void RegisterModes()
        {
            // Each mode object carries its GameMode and its screen's main controller, registered
            // under its GameMode/ path.
            var guild = GameObject.CreatePlaceholder("GuildMode");
            guild.AddComponent<GuildMode>();
            guild.AddComponent<GuildMainController>();
            Resources.Register("GameMode/GuildMode", guild);
            var chat = GameObject.CreatePlaceholder("FizzChatMode");
            chat.AddComponent<FizzChatMode>();
            chat.AddComponent<FizzMainController>();
            Resources.Register("GameMode/FizzChatMode", chat);
        }

        /// <summary>The mode switch is over (GameModeManager takes no other switch before): the screen is the player's.</summary>
        static bool ModeReady(GameModeManager.GameModeType mode) => GameModeManager.Instance.CurrentModeType == mode
            && !(bool)typeof(GameModeManager).GetField("isBusy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameModeManager.Instance);

        /// <summary>The notice's prefab (UI/Windows/GenericPopupDialogue): a title, a message and one button, as the game's has.</summary>
        static void RegisterNoticeDialog()
        {
            // The test reads Title and Message back from the alert, so both are real text
            // components on named children.
            var prefab = new GameObject("GenericPopupDialogue");
            var alert = prefab.AddComponent<AlertController>();
            // Local helper: a named child, parented with worldPositionStays false so it keeps its
            // local transform.
            GameObject Child(GameObject parent, string name) { var go = new GameObject(name); go.transform.SetParent(parent.transform, false); return go; }
            alert.Title = Child(prefab, "Title").AddComponent<TMPro.TextMeshProUGUI>();
            alert.Message = Child(prefab, "Message").AddComponent<TMPro.TextMeshProUGUI>();
            GameObject button = Child(prefab, "Button");
            Child(button, "Label").AddComponent<TMPro.TextMeshProUGUI>();
            // One action button with a label child, as the comment above describes.
            alert.ActionButtons.Add(button.AddComponent<UnityEngine.UI.Button>());
            Resources.Register("ui_bundle/UI/Windows/GenericPopupDialogue", prefab);
        }

        /// <summary>Text typed into the input: the field's change event reaches the widget.</summary>
        static void Type(TextInputWidgetController input, string text)
        {
            input.SetCurrentText(text);
            // ValueHasChanged is called so the widget receives the change event that typing would
            // raise.
            input.ValueHasChanged();
        }

        void Join(string guild)
        {
            // The chat connects after the join, so the guild's messages are in ChatManager when
            // the tests read them.
            Assert.Null(Call<GuildInfoResponse>(done => client.GuildService.JoinGuild(guild, done)).Error);
            ConnectChat();
        }

        static void ConnectChat()
        {
            bool connected = false;
            // Connect's callback sets the flag that Pump waits on.
            ChatManager.Instance.Connect(() => connected = true);
            Assert.True(Pump(() => connected), "the guild chat did not connect");
        }

        [Fact]
        public void FromTheHubAGuildIsCreatedItsFeedGetsAMessageAndTheChatScreenShowsAFizzMessage()
        {
            int cost = GamedataManager.Instance.Gamedata.Constants.GetGuildCreationEssenceCost();
            // The account gets the creation cost plus 100, so creating the guild must leave
            // exactly 100.
            lock (server.State) Account.Soft = cost + 100;
            // GetUserStat answers only an error, so it is wrapped to fit Call's (error, result)
            // shape with a null result. Fetching it makes the client's balance match the server's.
            Assert.Null(Call<object>(done => client.UserService.GetUserStat(err => done(err, null))).Error);
            RegisterModes();

            // The hub controller goes on a new object. Pump waits for the guild mode switch to
            // finish and for the recommend screen.
            new GameObject("HUBContainer").AddComponent<HubContainerController>().OpenGuilds();
            GuildRecommendController recommend = null;
            Assert.True(Pump(() => ModeReady(GameModeManager.GameModeType.GuildMode) && (recommend = Find<GuildRecommendController>()) != null), "the recommended guilds did not open");
            recommend.OnClickCreateGuild();
            GuildCreateController create = Find<GuildCreateController>();
            Type(create.GuildName, "Yellow Brick Road");
            // The creation has finished once the feed is open and ChatManager holds a message.
            create.CreateGuild();

            GuildFeedController feed = null;
            Assert.True(Pump(() => (feed = Find<GuildFeedController>()) != null && ChatManager.Instance.Messages.Count > 0), "the guild feed did not open");
            Assert.Equal("Yellow Brick Road", client.UserStat.GuildId);
            Assert.Equal(GuildUserStatus.LEADER, client.UserStat.GuildUserStatus);
            // Worked through: cost + 100 held, cost paid, 100 left.
            Assert.Equal(100, (int)client.UserStat.SoftCurrency);

            // Typed into the feed's chat: the message is posted and shown.
            ChatDisplayController chat = feed.GuildChatController;
            Type(chat.MessageInput, "Hello, guild!");
            // OnEndEditText sends the typed text as a guild message.
            chat.MessageInput.OnEndEditText();
            Assert.True(Pump(() => ChatManager.Instance.Messages.Any(m => m.Message == "Hello, guild!")), "the message did not reach the feed");
            // The feed shows one cell per message in ChatManager's list.
            Assert.Equal(ChatManager.Instance.Messages.Count, chat.CellCount());

            // The chat screen: its rooms come from the game data, the guild's room last; a message posted shows there.
            feed.OpenFizzChat();
            FizzMainController fizz = null;
            Assert.True(Pump(() => ModeReady(GameModeManager.GameModeType.FizzChatMode) && (fizz = Find<FizzMainController>()) != null
                                   && FizzManager.Instance.GuildChannel != null), "the chat screen did not open");
            // The first room is taken before sending, and its LastMessage must then be the message
            // just sent.
            Fizz.FizzChannel room = FizzManager.Instance.Channels[0];
            // The count before sending. Exactly one more cell must appear.
            int shown = fizz.CellCount();
            Type(fizz.MessageInput, "Hi everyone");
            fizz.SendChatMessage();
            Assert.True(Pump(() => fizz.CellCount() == shown + 1), "the Fizz message was not shown");
            Assert.Equal("Hi everyone", room.LastMessage.Body);
            Assert.Equal(client.User.Id, room.LastMessage.From);
        }

        [Fact]
        public void JoiningARecommendedGuildAddsThePlayerAndLeavingTakesItOut()
        {
            // A wildcard id and region with a large member limit list every guild. There is
            // exactly one: the seeded guild with its two members.
            var (error, found) = Call<GuildSearchResponse>(done => client.GuildService.SearchGuild(new SearchGuildQuery { ID = "*", Region = "*", MaxMembers = 9999 }, done));
            Assert.Null(error);
            Guild seeded = Assert.Single(found.Guilds);
            Assert.Equal(Seeded, seeded.ID);
            Assert.Equal(2, seeded.TotalUsers);

            var (joinError, joined) = Call<GuildInfoResponse>(done => client.GuildService.JoinGuild(Seeded, done));
            Assert.Null(joinError);
            Assert.Equal(Seeded, client.UserStat.GuildId);
            Assert.Equal(GuildUserStatus.MEMBER, client.UserStat.GuildUserStatus);
            // The member count rises from 2 to 3 with the player.
            Assert.Equal(3, joined.Guild.TotalUsers);
            var board = Call<GuildLeaderboardResponse>(done => client.GuildService.GetGuildLeaderboard(Seeded, done)).Result;
            // The leaderboard's entries carry the nickname as Id, matched here together with
            // member status.
            Assert.Contains(board.Leaderboard, m => m.Id == client.User.Nickname && m.GuildStatus == GuildUserStatus.MEMBER);

            // One guild at a time: a second join is refused as "already in a guild".
            Assert.Equal(ClientErrorCodes.FORBIDDEN, Call<GuildInfoResponse>(done => client.GuildService.JoinGuild(Seeded, done)).Error.statusCode);

            // Wrapped to Call's shape, like GetUserStat above.
            Assert.Null(Call<object>(done => client.GuildService.LeaveGuild(err => done(err, null))).Error);
            Assert.True(string.IsNullOrEmpty(client.UserStat.GuildId));
            // Back to 2 once the player has left.
            Assert.Equal(2, Call<GuildInfoResponse>(done => client.GuildService.GetGuildInfo(Seeded, done)).Result.Guild.TotalUsers);
        }

        [Fact]
        public void ANewPlayerGivesTheCompanionOfTheFreeSummonAndAsksForMore()
        {
            Join(Seeded);
            // The joined guild's chat holds one donation request. Its item id is the wanted
            // companion, and SendDonation identifies the request by its timestamp.
            ChatMessage dorothys = ChatManager.Instance.Messages.Single(m => m.MessageType == GuildMessageTypes.ASK_DONATION);
            string wanted = dorothys.Payload.ItemId;
            // Before the tutorial's free summon a new player holds no copy to give.
            Assert.Equal("ID_ERROR_PROCESSING_REQUEST", Call<ChatMessage>(done => client.GuildService.SendDonation(dorothys.Timestamp, done)).Error.message);
            // The free summon's pack id comes from the fte_gacha_pack constant. Buying it gives
            // one copy of the wanted companion, as the count below shows.
            string pack = GamedataManager.Instance.Gamedata.Constants.FindByPK("fte_gacha_pack").Value;
            Assert.Null(Call<ProductDropWrapper>(done => client.ProductService.Buy(pack, false, null, done)).Error);
            // Companions are fetched again after each server change, so FindOwnedCompanionById
            // reads the current counts.
            Assert.Null(Call<System.Collections.Generic.List<Companion>>(done => CharacterManager.Instance.GetCompanions(done)).Error);
            Assert.Equal(1, CharacterManager.Instance.FindOwnedCompanionById(wanted).Accumulated);
            int soft = client.UserStat.SoftCurrency;

            // The player gives that copy to the other member's request and gets the donation rewards of its rarity.
            var (error, donated) = Call<ChatMessage>(done => client.GuildService.SendDonation(dorothys.Timestamp, done));
            Assert.Null(error);
            // The request now counts one donation, the player's.
            Assert.Equal(1, donated.StatusCounter);
            Assert.Null(Call<System.Collections.Generic.List<Companion>>(done => CharacterManager.Instance.GetCompanions(done)).Error);
            Assert.Equal(0, CharacterManager.Instance.FindOwnedCompanionById(wanted).Accumulated);
            int rarity = GamedataManager.Instance.Gamedata.Companions.FindByPK(wanted).Rarity;
            // The soft currency gained equals the donation reward for the companion's rarity.
            Assert.Equal(soft + GamedataManager.Instance.Gamedata.DonationRewards.GetCurrencyRewardForRarity(rarity), (int)client.UserStat.SoftCurrency);
            Assert.Equal(1, (int)client.UserStat.Donations);

            // Its own request: each stand-in member holding a copy gives one.
            var (askError, request) = Call<ChatMessage>(done => client.GuildService.AskDonation(wanted, done));
            Assert.Null(askError);
            // Two members give a copy each, so the counter is 2, no more than the request's
            // DonationMax.
            Assert.Equal(2, request.StatusCounter);
            Assert.True(request.StatusCounter <= request.Payload.DonationMax);
            Assert.Null(Call<System.Collections.Generic.List<Companion>>(done => CharacterManager.Instance.GetCompanions(done)).Error);
            // 0 left after giving, plus the 2 received, makes 2 copies.
            Assert.Equal(2, CharacterManager.Instance.FindOwnedCompanionById(wanted).Accumulated);

            // Until the donation timer runs out, no further request.
            InventoryToken timer = InventoryManager.Instance.Inventory.GetToken(GamedataManager.Instance.Gamedata.Constants.GetCardDonationTimerTokenId());
            Assert.True(timer.ExpiresAt > client.GetUTCTime());
            Assert.Equal("ID_ERROR_DONATION_TIMER_NOT_EXPIRED", Call<ChatMessage>(done => client.GuildService.AskDonation(wanted, done)).Error.message);
        }

        [Fact]
        public void AStandInMemberTakesUpAFriendlyBattleChallenge()
        {
            Join(Seeded);
            // FriendlyRequest answers (match, error), so the lambda swaps them into Call's (error,
            // result) order.
            var (error, match) = Call<MatchFoundResponse>(done => client.GuildService.FriendlyRequest("lion", (m, e) => done(e, m)));
            Assert.Null(error);
            // The match pairs the player with the member who took up the challenge.
            Assert.Equal((client.User.Nickname, "Glinda#1001"), (match.pc.Nickname, match.opponent.Nickname));
            // The latest friendly battle message counts one taker.
            Assert.Equal(1, ChatManager.Instance.Messages.Last(m => m.MessageType == GuildMessageTypes.FRIENDLY_BATTLE).StatusCounter);
        }

        [Fact]
        public void AFriendlyBattleWonLeavesTheTrophiesLeagueAndStreak()
        {
            Join(Seeded);
            Assert.Null(Call<MatchFoundResponse>(done => client.GuildService.FriendlyRequest("lion", (m, e) => done(e, m))).Error);

            var (error, result) = Call<PVPMatchCompleteResponse>(done => client.PVPService.SendMatchComplete(1, 1, done));

            Assert.Null(error);
            // A friendly win moves no trophies.
            Assert.Equal(0, result.TrophyDelta);
            lock (server.State)
                Assert.Equal((0, 0, 0, 0), (Account.Trophies, Account.League, Account.PvpStreak, Account.PvpWins));
        }

        [Fact]
        public void ALeaderLetsInWhoAskedToJoinAndPutsAMemberOut()
        {
            // The soft currency exactly covers the guild's creation cost.
            lock (server.State) Account.Soft = GamedataManager.Instance.Gamedata.Constants.GetGuildCreationEssenceCost();
            Assert.Null(Call<object>(done => client.UserService.GetUserStat(err => done(err, null))).Error);
            // An invite-only guild, so a request to join waits for the leader's approval.
            // _guildType takes the enum's int value.
            var guild = new Guild { ID = "Munchkin Land", _guildType = (int)GuildTypes.INVITE_ONLY, Icon = "guild_icon_default", Region = "global", Message = "" };
            Assert.Null(Call<GuildInfoResponse>(done => client.GuildService.CreateGuild(guild, done)).Error);
            ConnectChat();

            // A stand-in without a guild asks to join the new invite-only guild.
            ChatMessage asked = ChatManager.Instance.Messages.Single(m => m.MessageType == GuildMessageTypes.ASK_TO_JOIN);
            var (error, approved) = Call<ChatMessage>(done => client.GuildService.ApproveUser(asked.Timestamp, done));
            Assert.Null(error);
            Assert.Equal(1, approved.StatusCounter);
            // 2 members after approval: the leader and the approved player.
            Assert.Equal(2, Call<GuildInfoResponse>(done => client.GuildService.GetGuildInfo(guild.ID, done)).Result.Guild.TotalUsers);
            // The member is found and its profile is in the leader's guild (where UserProfileController shows the kick).
            Assert.Equal(asked.From, Assert.Single(Call<SearchUserResponse>(done => client.UserService.SearchUser(new SearchUserQuery { NickName = "toto", AlreadyInGuild = true }, done)).Result.Users).Nickname);
            // The profile's guild id confirms the approved player is in the leader's guild.
            Assert.Equal(guild.ID, Call<UserProfileResponse>(done => client.UserService.GetUserProfile(asked.From, done)).Result.Stat.GuildId);

            // KickUser answers with a USER_KICKED message whose payload names the member as
            // target.
            var (kickError, kicked) = Call<ChatMessage>(done => client.GuildService.KickUser(asked.From, done));
            Assert.Null(kickError);
            Assert.Equal(GuildMessageTypes.USER_KICKED, kicked.MessageType);
            Assert.Equal(asked.From, kicked.Payload.TargetId);
            // Back to 1, the leader alone.
            Assert.Equal(1, Call<GuildInfoResponse>(done => client.GuildService.GetGuildInfo(guild.ID, done)).Result.Guild.TotalUsers);
            // A request is answered once.
            Assert.NotNull(Call<ChatMessage>(done => client.GuildService.ApproveUser(asked.Timestamp, done)).Error);
        }

        [Fact]
        public void AGuildMessageSentComesBackOverTheSocket()
        {
            Join(Seeded);
            // The join itself posts a JOINED_GUILD message that names the player.
            Assert.Contains(ChatManager.Instance.Messages, m => m.MessageType == GuildMessageTypes.JOINED_GUILD && m.Payload.TargetId == client.User.Nickname);

            // Sent through the service alone, the message reaches ChatManager's list only by the socket's push.
            var (error, sent) = Call<ChatMessage>(done => client.ChatService.SendMessage("Anyone for a friendly battle?", done));
            Assert.Null(error);
            Assert.Equal(client.User.Nickname, sent.From);
            Assert.Equal(Seeded, sent.Room);
            // Matched on timestamp and TEXT type, so only this message's pushed copy counts.
            Assert.True(Pump(() => ChatManager.Instance.Messages.Any(m => m.Timestamp == sent.Timestamp && m.MessageType == GuildMessageTypes.TEXT)), "no push");

            int max = GamedataManager.Instance.Gamedata.Constants.GetMaxChatMessageLength();
            // One character over the game data's maximum length is refused.
            Assert.NotNull(Call<ChatMessage>(done => client.ChatService.SendMessage(new string('a', max + 1), done)).Error);
        }

        [Fact]
        public void ChatDisabledByTheGameDataShowsTheNoticeInsteadOfTheChat()
        {
            RegisterModes();
            RegisterNoticeDialog();
            // Changes the loaded game data in place, setting chat_enable to 0 before the hub opens
            // the chat.
            GamedataManager.Instance.Gamedata.Constants.FindByPK("chat_enable").Value = "0";

            new GameObject("HUBContainer").AddComponent<HubContainerController>().OpenFizzChat();
            // There is no condition to wait on, so thirty frames pass before the notice is looked
            // for.
            Player.RunFrames(30);

            AlertController notice = Find<AlertController>();
            Assert.NotNull(notice);
            Assert.Equal(LocalizationManager.Instance.Localize("ID_CHAT_DISABLE_TITLE"), notice.Title.text);
            Assert.Equal(LocalizationManager.Instance.Localize("ID_CHAT_DISABLE_DESC"), notice.Message.text);
            // No switch to the chat mode happened, and no chat client was created.
            Assert.NotEqual(GameModeManager.GameModeType.FizzChatMode, GameModeManager.Instance.CurrentModeType);
            Assert.Null(FizzManager.Instance.FizzClient);
        }
    }
}
