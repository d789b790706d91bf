/*
 * Wraps the game server's guild, leaderboard, card-donation and friendly-battle endpoints in
 * callback methods, and declares the JSON shapes those endpoints return. Each method builds a
 * request through ClientManager.Instance.Client and unwraps the reply's result field. It then
 * passes either the error or that result to its callback. On success, several methods also update
 * shared client state: chat messages through ChatManager, card counts through CharacterManager,
 * and analytics events that read the current guild from ClientManager.Instance.UserStat. The
 * friendly-battle methods keep the last challenge id in a field, so FriendlyCancel depends on an
 * earlier FriendlyRequest, and they leave the wait for an opponent to the PVP service.
 */
using BELNEZA.Client.Model;
using System.Collections.Generic;
using Newtonsoft.Json;
using com.adjust.sdk;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Apart from the saved friendly-request id, it holds no state of its own. Every call goes
    /// through the shared ClientManager singleton, so separate instances differ only in that one
    /// field.
    /// </summary>
    public class GuildService
    {
        public GuildService ()
        {
        }

        /// <summary>
        /// Posts the guild object as the body and, on success, returns the server's guild info. On
        /// error the callback gets the error and a null result, and no analytics event is sent.
        /// </summary>
        public void CreateGuild (Guild guild, System.Action<ResponseError, GuildInfoResponse> callback)
        {
            ClientManager.Instance.Client.At ("/guild")
                .Body (guild)
                .Post<OZResponseWrapper<GuildInfoResponse>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke (err, null);
                        return;
                    }

                    // Analytics
                    AnalyticsManager.SocialGroupInfo info = new AnalyticsManager.SocialGroupInfo ();
                    // All analytics fields here come from the local guild object passed in, not
                    // from the server reply, so they describe what was sent.
                    info.socialgroup_membership = 0;
                    info.action = "create";
                    info.socialgroup_id = guild.ID;
                    // The name field is filled with the guild ID as well, not with a separate
                    // display name.
                    info.socialgroup_name = guild.ID;
                    info.c_location = guild.Region;
                    info.c_type = guild.GuildType.ToString ();
                    AnalyticsManager.Instance.ReportSocialEvent (info);

                    callback.Invoke (null, res.result);
                });
        }

        /// <summary>
        /// Sends the guild id under the key "guild" on a request marked Background. On success it
        /// reports a request_join event and tracks an Adjust event, then hands the guild info back.
        /// </summary>
        public void JoinGuild (string guildId, System.Action<ResponseError, GuildInfoResponse> callback)
        {
            Dictionary<string, object> args = new Dictionary<string, object> ();
            args ["guild"] = guildId;
            ClientManager.Instance.Client.At ("/guild/join")
                .Background ()
                .Body (args)
                .Post<OZResponseWrapper<GuildInfoResponse>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke (err, null);
                        return;
                    }

                    // Analytics
                    AnalyticsManager.SocialGroupInfo info = new AnalyticsManager.SocialGroupInfo ();
                    info.action = "request_join";
                    info.socialgroup_id = guildId;
                    info.socialgroup_name = guildId;
                    // The target is the local user, read from ClientManager when the reply
                    // arrives.
                    info.target_player_id = ClientManager.Instance.User.Id;
                    AnalyticsManager.Instance.ReportSocialEvent (info);

                    // Adjust
                    string adjustEventToken = "<adjust-join-guild-event-token>";
                    // Tracked through the Adjust SDK only on the success path, after the analytics
                    // report has gone out.
                    AdjustEvent adjEvent = new AdjustEvent (adjustEventToken);
                    Adjust.trackEvent (adjEvent);

                    callback.Invoke (null, res.result);
                });
        }

        public void LeaveGuild (System.Action<ResponseError> callback)
        {
            // Save guild before leave for analytics
            string guildBeforeLeave = ClientManager.Instance.UserStat.GuildId;

            // No body is posted; the only input is the guild id captured above, and it is used
            // just for the analytics event.
            ClientManager.Instance.Client.At ("/guild/leave")
                .Post<BaseResponseWrapper> ((err, res) => {
                    // Chat is cleared and disconnected only when the leave succeeded. The leave
                    // event and the callback below run in both cases, so an event is reported even
                    // when the request fails.
                    if (err == null) {
                        ChatManager.Instance.ClearMessages ();
                        ChatManager.Instance.Disconnect ();
                    }

                    // Analytics
                    AnalyticsManager.SocialGroupInfo info = new AnalyticsManager.SocialGroupInfo ();
                    info.action = "leave";
                    info.socialgroup_id = guildBeforeLeave;
                    info.socialgroup_name = guildBeforeLeave;
                    AnalyticsManager.Instance.ReportSocialEvent (info);

                    callback.Invoke (err);
                });
        }

        /// <summary>
        /// Sends the guild id as the body of a GET and returns the unwrapped GuildInfoResponse. No
        /// local state changes.
        /// </summary>
        public void GetGuildInfo (string guildId, System.Action<ResponseError, GuildInfoResponse> callback)
        {
            Dictionary<string, object> args = new Dictionary<string, object> ();
            args ["guild"] = guildId;
            ClientManager.Instance.Client.At ("/guild/info")
                .Body (args)
                .Get<OZResponseWrapper<GuildInfoResponse>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke (err, null);
                        return;
                    }

                    callback.Invoke (null, res.result);
                });
        }

        /// <summary>
        /// Same shape as GetGuildInfo, but returns the per-member leaderboard of one guild.
        /// </summary>
        public void GetGuildLeaderboard (string guildId, System.Action<ResponseError, GuildLeaderboardResponse> callback)
        {
            Dictionary<string, object> args = new Dictionary<string, object> ();
            args ["guild"] = guildId;
            ClientManager.Instance.Client.At ("/guild/leaderboard")
                .Body (args)
                .Get<OZResponseWrapper<GuildLeaderboardResponse>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke (err, null);
                        return;
                    }

                    callback.Invoke (null, res.result);
                });
        }

        /// <summary>
        /// Posts the whole SearchGuildQuery as the body, so its JSON keys form the filter the
        /// server receives.
        /// </summary>
        public void SearchGuild (SearchGuildQuery query, System.Action<ResponseError, GuildSearchResponse> callback)
        {
            ClientManager.Instance.Client.At ("/guild/search")
                .Body (query)
                .Post<OZResponseWrapper<GuildSearchResponse>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke (err, null);
                        return;
                    }

                    callback.Invoke (null, res.result);
                });
        }

        /// <summary>
        /// This method and the leaderboard getters below all share one pattern: a body-less GET to
        /// a fixed path, passing on either the error or the unwrapped result. None of them touches
        /// local state.
        /// </summary>
        public void GetGlobalUserLeaderboard (System.Action<ResponseError, UserLeaderboardResponse> callback)
        {
            ClientManager.Instance.Client.At ("/leaderboards/global/user")
                .Get<OZResponseWrapper<UserLeaderboardResponse>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke (err, null);
                        return;
                    }

                    callback.Invoke (null, res.result);
                });
        }

        /// <summary>
        /// The local counterpart of the global user leaderboard; it returns the same response type.
        /// </summary>
        public void GetLocalUserLeaderboard (System.Action<ResponseError, UserLeaderboardResponse> callback)
        {
            ClientManager.Instance.Client.At ("/leaderboards/local/user")
                .Get<OZResponseWrapper<UserLeaderboardResponse>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke (err, null);
                        return;
                    }

                    callback.Invoke (null, res.result);
                });
        }

        /// <summary>
        /// Guild rankings; the reply carries only the list, with no entry for the caller's own
        /// guild.
        /// </summary>
        public void GetGlobalGuildLeaderboard (System.Action<ResponseError, GuildsLeaderboardResponse> callback)
        {
            ClientManager.Instance.Client.At ("/leaderboards/global/guild")
                .Get<OZResponseWrapper<GuildsLeaderboardResponse>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke (err, null);
                        return;
                    }

                    callback.Invoke (null, res.result);
                });
        }

        /// <summary>
        /// Uses the user leaderboard type, so its entries also carry the Wave and Time fields.
        /// </summary>
        public void GetGlobalUserRainbowRoadLeaderboard (System.Action<ResponseError, UserLeaderboardResponse> callback)
        {
            ClientManager.Instance.Client.At ("/leaderboards/global/user/rainbow")
                .Get<OZResponseWrapper<UserLeaderboardResponse>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke (err, null);
                        return;
                    }

                    callback.Invoke (null, res.result);
                });
        }

        /// <summary>
        /// The rainbow variant of the global guild list; it returns the same response type.
        /// </summary>
        public void GetGlobalGuildRainbowRoadLeaderboard (System.Action<ResponseError, GuildsLeaderboardResponse> callback)
        {
            ClientManager.Instance.Client.At ("/leaderboards/global/guild/rainbow")
                .Get<OZResponseWrapper<GuildsLeaderboardResponse>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke (err, null);
                        return;
                    }

                    callback.Invoke (null, res.result);
                });
        }

        /// <summary>
        /// Returns only the caller's two positions, not a list.
        /// </summary>
        public void GetRainbowRoadLeaderboardPositions (System.Action<ResponseError, RainbowRoadLeaderboardPositions> callback)
        {
            ClientManager.Instance.Client.At ("/leaderboards/rainbow/position")
                .Get<OZResponseWrapper<RainbowRoadLeaderboardPositions>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke (err, null);
                        return;
                    }

                    callback.Invoke (null, res.result);
                });
        }

        /// <summary>
        /// Local guild rankings; it shares its response type with the global guild list.
        /// </summary>
        public void GetLocalGuildLeaderboard (System.Action<ResponseError, GuildsLeaderboardResponse> callback)
        {
            ClientManager.Instance.Client.At ("/leaderboards/local/guild")
                .Get<OZResponseWrapper<GuildsLeaderboardResponse>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke (err, null);
                        return;
                    }

                    callback.Invoke (null, res.result);
                });
        }

        /// <summary>
        /// Approves the join request held in a chat message, identified by that message's id. The
        /// returned message replaces the local chat copy before the caller sees it.
        /// </summary>
        public void ApproveUser (long messageId, System.Action<ResponseError, ChatMessage> callback)
        {
            Dictionary<string, long> args = new Dictionary<string, long> ();
            args ["messageId"] = messageId;
            ClientManager.Instance.Client.At ("/guild/approve")
                .Body (args)
                .Post<OZResponseWrapper<ChatMessageResponseWrapper>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke(err, null);
                        return;
                    }

                    // A reply without a message is treated as a success with nothing to show. The
                    // callback gets (null, null), and neither chat nor analytics is touched.
                    if(res == null || res.result == null || res.result.Message == null){
                        callback.Invoke(null, null);
                        return;
                    }

                    // The chat update comes before the StatusCounter check, so the message is
                    // refreshed even when the approval is turned down.
                    ChatManager.Instance.UpdateMessage(res.result.Message, false);

                    // user already in guild; show client error
                    if(res.result.Message.StatusCounter == -1){
                        ClientErrorManager.ShowErrorMessage("ID_ERROR_USER_ALREADY_IN_GUILD");
                    } else{
                        // Analytics
                        AnalyticsManager.SocialGroupInfo info = new AnalyticsManager.SocialGroupInfo();
                        info.action = "request_join_accept";
                        // The guild comes from the approver's own stat, and the target player is
                        // the message's From field.
                        info.socialgroup_id = ClientManager.Instance.UserStat.GuildId;
                        info.socialgroup_name = ClientManager.Instance.UserStat.GuildId;
                        info.target_player_id = res.result.Message.From;
                        AnalyticsManager.Instance.ReportSocialEvent(info);
                    }

                    // let controller manage message
                    callback.Invoke(null, res.result.Message);
                });
        }

        /// <summary>
        /// Kicks a member by id. Unlike ApproveUser, a reply with a null Message still counts as
        /// success: the kick event is reported and the callback receives a null message.
        /// </summary>
        public void KickUser (string targetId, System.Action<ResponseError, ChatMessage> callback)
        {
            Dictionary<string, string> args = new Dictionary<string, string> ();
            args ["targetId"] = targetId;
            ClientManager.Instance.Client.At ("/guild/kick")
                .Body (args)
                .Post<OZResponseWrapper<ChatMessageResponseWrapper>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke(err, null);
                        return;
                    }

                    // Only a missing wrapper or result ends early; the Message inside it is not
                    // checked.
                    if(res == null || res.result == null){
                        callback.Invoke(null, null);
                        return;
                    }

                    // Analytics
                    AnalyticsManager.SocialGroupInfo info = new AnalyticsManager.SocialGroupInfo ();
                    info.action = "kick";
                    info.socialgroup_id = ClientManager.Instance.UserStat.GuildId;
                    info.socialgroup_name = ClientManager.Instance.UserStat.GuildId;
                    info.target_player_id = targetId;
                    AnalyticsManager.Instance.ReportSocialEvent (info);

                    callback.Invoke(null, res.result.Message);
                });
        }

        /// <summary>
        /// Asks the guild for cards of one item. The callback receives the server's request
        /// message, which may be null even on success.
        /// </summary>
        public void AskDonation (string itemId, System.Action<ResponseError, ChatMessage> callback)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args ["itemId"] = itemId;
            ClientManager.Instance.Client.At ("/guild/donation/ask")
                .Body (args)
                .Post<OZResponseWrapper<ChatMessageResponseWrapper>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke(err, null);
                        return;
                    }

                    if(res == null || res.result == null){
                        callback.Invoke(null, null);
                        return;
                    }

                    // The request is added to chat only when the server returned one.
                    if(res.result.Message != null){
                        ChatManager.Instance.UpdateMessage(res.result.Message, false);
                    }

                    // Analytics
                    Companion comp = CharacterManager.Instance.FindOwnedCompanionById(itemId);
                    if(comp != null){
                        AnalyticsManager.SocialGroupInfo info = new AnalyticsManager.SocialGroupInfo ();
                        info.action = "request_minion_cards";
                        info.socialgroup_id = ClientManager.Instance.UserStat.GuildId;
                        info.socialgroup_name = ClientManager.Instance.UserStat.GuildId;
                        info.target = itemId;
                        AnalyticsManager.Instance.ReportSocialEvent (info);
                    }

                    // Analytics
                    Ability ab = CharacterManager.Instance.FindOwnedAbilityById(itemId);
                    if(ab != null){
                        AnalyticsManager.SocialGroupInfo info = new AnalyticsManager.SocialGroupInfo ();
                        info.action = "request_ability_cards";
                        info.socialgroup_id = ClientManager.Instance.UserStat.GuildId;
                        info.socialgroup_name = ClientManager.Instance.UserStat.GuildId;
                        info.target = itemId;
                        AnalyticsManager.Instance.ReportSocialEvent (info);
                    }

                    callback.Invoke(null, res.result.Message);
                });
        }

        /// <summary>
        /// Donates to the card request held in a chat message, identified by its id. On success the
        /// local card count is updated, the analytics events are reported, and then the chat
        /// message is refreshed.
        /// </summary>
        public void SendDonation (long messageId, System.Action<ResponseError, ChatMessage> callback)
        {
            Dictionary<string, long> args = new Dictionary<string, long> ();
            args ["messageId"] = messageId;
            ClientManager.Instance.Client.At ("/guild/donation/send")
                .Body (args)
                .Post<OZResponseWrapper<ChatMessageResponseWrapper>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke(err, null);
                        return;
                    }

                    if(res == null || res.result == null){
                        callback.Invoke(null, null);
                        return;
                    }

                    // Without a payload there is no item id, so no card count changes and no
                    // donation analytics are sent. The chat update and the callback further down
                    // still run.
                    if(res.result.Message != null && res.result.Message.Payload != null){
                        // The item comes from the server's payload, not from any argument, and the
                        // decrement happens before the owned lookups below.
                        CharacterManager.Instance.DecrementCardAccumulated(res.result.Message.Payload.ItemId);
                        // Analytics
                        string itemId = res.result.Message.Payload.ItemId;
                        Companion comp = CharacterManager.Instance.FindOwnedCompanionById(itemId);
                        if(comp != null){
                            // As in AskDonation, the companion and ability lookups are
                            // independent, so an item can report under both kinds or under
                            // neither.
                            AnalyticsManager.SocialGroupInfo info = new AnalyticsManager.SocialGroupInfo ();
                            info.action = "donate_minion_cards";
                            info.socialgroup_id = ClientManager.Instance.UserStat.GuildId;
                            info.socialgroup_name = ClientManager.Instance.UserStat.GuildId;
                            info.target = itemId;
                            AnalyticsManager.Instance.ReportSocialEvent (info);

                            AnalyticsManager.InventoryInfo inventoryInfo = new AnalyticsManager.InventoryInfo();
                            // Each matching kind also logs an inventory-loss event with quantity
                            // 1, next to the one decrement call above.
                            inventoryInfo.eventType = "inventory_loss_f";
                            inventoryInfo.source = "pvp";
                            inventoryInfo.action = "donate_companion";
                            inventoryInfo.target = itemId;
                            inventoryInfo.target_quantity = 1;
                            AnalyticsManager.Instance.ReportInventoryEvent(inventoryInfo);
                        }

                        // Analytics
                        Ability ab = CharacterManager.Instance.FindOwnedAbilityById(itemId);
                        if(ab != null){
                            AnalyticsManager.SocialGroupInfo info = new AnalyticsManager.SocialGroupInfo ();
                            info.action = "donate_ability_cards";
                            info.socialgroup_id = ClientManager.Instance.UserStat.GuildId;
                            info.socialgroup_name = ClientManager.Instance.UserStat.GuildId;
                            info.target = itemId;
                            AnalyticsManager.Instance.ReportSocialEvent (info);

                            AnalyticsManager.InventoryInfo inventoryInfo = new AnalyticsManager.InventoryInfo();
                            inventoryInfo.eventType = "inventory_loss_f";
                            inventoryInfo.source = "pvp";
                            inventoryInfo.action = "donate_ability";
                            inventoryInfo.target = itemId;
                            inventoryInfo.target_quantity = 1;
                            AnalyticsManager.Instance.ReportInventoryEvent(inventoryInfo);
                        }
                    }
                    // The chat is updated only when Message is set; a null is still what the
                    // callback receives.
                    if(res.result.Message != null){
                        ChatManager.Instance.UpdateMessage(res.result.Message, false);
                    }

                    callback.Invoke(null, res.result.Message);
                });
        }

        /// <summary>
        /// Holds the Timestamp of the chat message created by the last FriendlyRequest, and
        /// FriendlyCancel sends it as the messageId. It is 0 until a request returns a message. A
        /// later request whose reply has no message leaves the previous value in place.
        /// </summary>
        long _friendlyRequestMessageID;
        /// <summary>
        /// Posts the chosen character, puts the returned challenge into chat, then asks the PVP
        /// service to wait for an opponent. The callback takes the match first and the error
        /// second, the reverse of the other methods.
        /// </summary>
        public void FriendlyRequest (string character, System.Action<MatchFoundResponse, ResponseError> callback)
        {
            Dictionary<string, object> args = new Dictionary<string, object> ();
            args ["chr_id"] = character;
            ClientManager.Instance.Client.At ("/guild/friendly/request")
                .Body (args)
                .Post<OZResponseWrapper<ChatMessageResponseWrapper>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke(null, err);
                        return;
                    }

                    if (res.result != null && res.result.Message != null) {
                        ChatManager.Instance.UpdateMessage (res.result.Message, false);
                        _friendlyRequestMessageID = res.result.Message.Timestamp;
                    }

                    // The wait starts even if the reply carried no message, and its length comes
                    // from the game-data constants. On timeout an expired notice is shown and a
                    // new, empty ResponseError is passed, so the caller still sees a failure.
                    ClientManager.Instance.PVPService.WaitForMatch (GamedataManager.Instance.Gamedata.Constants.GetPVPFriendlyBattleTimeout (),
                        () => {
                            ClientErrorManager.ShowErrorMessage ("ID_20_GUILDS_FRIENDLYBATTLE_EXPIRED");
                            ResponseError error = new ResponseError ();
                            callback.Invoke (null, error);
                        },
                        (matchResponse, responseError) => {
                            if (responseError != null) {
                                callback.Invoke (null, responseError);
                                return;
                            }
                            // When a match is found, the local challenge is set to StatusCounter 1
                            // and given the opponent's nickname as TargetId, then pushed to chat
                            // again.
                            if (res.result != null && res.result.Message != null) {
                                res.result.Message.StatusCounter = 1;
                                res.result.Message.Payload.TargetId = matchResponse.opponent.Nickname;
                                ChatManager.Instance.UpdateMessage (res.result.Message, false);
                            }
                            callback.Invoke (matchResponse, null);
                        }
                    );
                });
        }

        /// <summary>
        /// Cancels the pending friendly challenge saved by FriendlyRequest. The PVP wait is stopped
        /// before the request is sent, so it stays stopped even if the cancel fails.
        /// </summary>
        public void FriendlyCancel (System.Action<ResponseError> callback)
        {
            Dictionary<string, long> args = new Dictionary<string, long> ();
            args ["messageId"] = _friendlyRequestMessageID;
            ClientManager.Instance.PVPService.StopWaitingForMatch ();
            ClientManager.Instance.Client.At ("/guild/friendly/cancel")
                .Body (args)
                .Post<OZResponseWrapper<ChatMessageResponseWrapper>> ((err, res) => {
                    if (err != null) {
                        callback.Invoke (err);
                        return;
                    }

                    // When the server returns the cancelled message, that message replaces the
                    // chat copy; only then does the callback get a null error.
                    if (res.result != null && res.result.Message != null) {
                        ChatManager.Instance.UpdateMessage (res.result.Message, false);
                    }

                    callback.Invoke (null);
                });
        }

        /// <summary>
        /// Accepts a friendly challenge from a chat message with the chosen character. The PVP wait
        /// is registered before the accept is posted, with the caller's callback passed straight in
        /// as the match handler.
        /// </summary>
        public void FriendlyAccept (string character, long messageId, System.Action<MatchFoundResponse, ResponseError> callback)
        {
            Dictionary<string, object> args = new Dictionary<string, object> ();
            args ["messageId"] = messageId;
            args ["chr_id"] = character;
                
            // The timeout branch matches the one in FriendlyRequest: an expired notice plus an
            // empty ResponseError.
            ClientManager.Instance.PVPService.WaitForMatch (GamedataManager.Instance.Gamedata.Constants.GetPVPFriendlyBattleTimeout (),
                () => {
                    ClientErrorManager.ShowErrorMessage ("ID_20_GUILDS_FRIENDLYBATTLE_EXPIRED");
                    ResponseError error = new ResponseError ();
                    callback.Invoke (null, error);
                },
                callback
            );
                
            ClientManager.Instance.Client.At ("/guild/friendly/accept")
                .Body (args)
                .Post<BaseResponseWrapper> ((err, res) => {
                    // From this reply, only a failed accept reaches the callback; success arrives
                    // later through the match handler or the timeout.
                    if (err != null) {
                        callback.Invoke (null, err);
                        return;
                    }

                });
        }
    }

    #region response classes
    /// <summary>
    /// Pairs the requesting user's own entry, under "user", with the ranked list under "top".
    /// </summary>
    public class UserLeaderboardResponse
    {
        [JsonProperty ("user")]
        public UserLeaderboardInfo User;
        [JsonProperty ("top")]
        public List<UserLeaderboardInfo> TopLeaderboardList;
    }

    /// <summary>
    /// Guild leaderboard replies contain only the ranked list, under "leaderboard".
    /// </summary>
    public class GuildsLeaderboardResponse
    {
        [JsonProperty ("leaderboard")]
        public List<GuildsLeaderboardInfo> TopGuildsLeaderboardList;
    }

    /// <summary>
    /// Serialized as the SearchGuild body. Any filter not set keeps its default: 0 for the numbers
    /// and true for CanJoin.
    /// </summary>
    public class SearchGuildQuery
    {
        [JsonProperty ("id")]
        public string ID;
        [JsonProperty ("region")]
        public string Region;
        [JsonProperty ("min_members")]
        public int MinMembers;
        [JsonProperty ("max_members")]
        public int MaxMembers;
        [JsonProperty ("min_points")]
        public int MinPoints;
        [JsonProperty ("can_join")]
        public bool CanJoin = true;
    }

    public class GuildSearchResponse
    {
        [JsonProperty ("guilds")]
        public List<Guild> Guilds;
    }

    /// <summary>
    /// Besides the guild itself, the reply carries its global rank under "pos" and an online count
    /// under "online".
    /// </summary>
    public class GuildInfoResponse
    {
        [JsonProperty ("guild")]
        public Guild Guild;
        [JsonProperty ("pos")]
        public int GlobalPosition;
        [JsonProperty ("online")]
        public int OnlineCount;
    }

    /// <summary>
    /// Entries use GuildLeaderboard, so each one adds a member status and a donation count to the
    /// shared fields.
    /// </summary>
    public class GuildLeaderboardResponse
    {
        [JsonProperty ("leaderboard")]
        public List<GuildLeaderboard> Leaderboard;
    }

    /// <summary>
    /// Holds the fields shared by user, guild-member and guild entries. It is abstract with a
    /// protected constructor, so only the subclasses can be created.
    /// </summary>
    public abstract class LeaderboardInfo
    {
        [JsonProperty ("id")]
        public string Id;
        [JsonProperty ("rank")]
        public int Position;
        [JsonProperty ("trophies")]
        public long Trophies;
        [JsonProperty ("level")]
        public int Level;

        /// <summary>
        /// The only field in this hierarchy without an explicit JsonProperty key.
        /// </summary>
        public int PositionChange;

        protected LeaderboardInfo ()
        {
        }
    }

    public class GuildLeaderboard:LeaderboardInfo
    {
        /// <summary>
        /// The raw status number from JSON. GuildStatus casts it to GuildUserStatus on every read,
        /// and a number with no matching enum member still casts without error.
        /// </summary>
        [JsonProperty ("status")]
        public int _guildStatus;
        public GuildUserStatus GuildStatus{ get { return ((GuildUserStatus)_guildStatus); } }

        [JsonProperty ("donations")]
        public int Donations;
    }

    /// <summary>
    /// User entries add the guild id and icon, plus Wave and Time.
    /// </summary>
    public class UserLeaderboardInfo : LeaderboardInfo
    {
        [JsonProperty ("guild_id")]
        public string GuildId;

        [JsonProperty ("guild_icon")]
        public string GuildIcon;

        [JsonProperty ("wave")]
        public int Wave;

        [JsonProperty ("time")]
        public long Time;
    }

    /// <summary>
    /// Guild entries add the icon and the current and maximum member counts.
    /// </summary>
    public class GuildsLeaderboardInfo : LeaderboardInfo
    {
        [JsonProperty ("guild_icon")]
        public string GuildIcon;

        [JsonProperty ("tot_users")]
        public int TotalMembers;

        [JsonProperty ("max_users")]
        public int MaxMembers;
    }

    /// <summary>
    /// Unwraps the single "message" object returned by the approve, kick, donation and friendly
    /// endpoints.
    /// </summary>
    public class ChatMessageResponseWrapper
    {
        [JsonProperty ("message")]
        public ChatMessage Message;
    }

    /// <summary>
    /// The result of GetRainbowRoadLeaderboardPositions, nested under "positions".
    /// </summary>
    public class RainbowRoadLeaderboardPositions
    {
        [JsonProperty ("positions")]
        public RainbowRoadScores Positions;
    }

    /// <summary>
    /// Two integer positions, keyed "user" and "guild".
    /// </summary>
    public class RainbowRoadScores
    {
        [JsonProperty ("user")]
        public int User;
        [JsonProperty ("guild")]
        public int Guild;
    }
    #endregion
}
