/*
 * Handles chat connection, disconnection and message sending, plus the message model the chat UI
 * renders. Connect returns a token and the latest messages. SendMessage posts to the guild message
 * endpoint and returns the stored message. ChatMessage holds the raw wire fields, turns its int
 * type and status into enums, formats its timestamp and picks the cell prefab path for display.
 * CopyMessage and CopyPayload update an existing message object in place. ChatMessagePayload
 * carries donation and member details and can resolve its item ID to a card the user owns.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;
using UI;

namespace BELNEZA.Client.Service
{
	public class ChatService {
		public ChatService() {

        }

        /// <summary>
        /// Of the calls here, only Connect is marked Background, and only Connect and SendMessage
        /// are marked ForceSocket.
        /// </summary>
        public void Connect(Action<ResponseError, ConnectResponse> callback)
        {
            ClientManager.Instance.Client
                .At("/chat/connect")
                .ForceSocket()
                .Background()
                .Post<OZResponseWrapper<ConnectResponse>>(
                (ResponseError err, OZResponseWrapper<ConnectResponse> res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    callback(null, res.result);
                });
        }

        /// <summary>
        /// On success the whole BaseResponseWrapper is passed on, not an inner result.
        /// </summary>
        public void Disconnect(Action<ResponseError, BaseResponseWrapper> callback)
        {
            ClientManager.Instance.Client
                .At("/chat/disconnect")
                .Post<BaseResponseWrapper>(
                (ResponseError err, BaseResponseWrapper res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    callback(null, res);
                });
        }

        public void SendMessage(string message, Action<ResponseError, ChatMessage> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["msg"] = message;

            ClientManager.Instance.Client
                .At("/guild/message/send")
                .ForceSocket()
                .Body(body)
                .Post<OZResponseWrapper<ChatMessageResponseWrapper>>(
                (ResponseError err, OZResponseWrapper<ChatMessageResponseWrapper> res) =>
                {
                    // A missing wrapper or result with no error leads to a callback where both
                    // arguments are null, so callers must check the message as well as the error.
                    if (err != null || res == null || res.result == null)
                    {
                        callback(err, null);
                        return;
                    }

                    callback(null, res.result.Message);
                });
        }
    }

    public class ConnectResponse
    {
        [Newtonsoft.Json.JsonProperty("token")]
        public string Token;

        [Newtonsoft.Json.JsonProperty("last_msgs")]
        public List<ChatMessage> LastMessages;
    }

    /// <summary>
    /// One chat entry. Type and status arrive as raw ints and are exposed as enums through the
    /// properties below.
    /// </summary>
    public class ChatMessage
    {
        [Newtonsoft.Json.JsonProperty("from")]
        public string From;

        [Newtonsoft.Json.JsonProperty("msg")]
        public string Message;

        [Newtonsoft.Json.JsonProperty("_t")]
        public long Timestamp;

        [Newtonsoft.Json.JsonProperty("room")]
        public string Room;

        [Newtonsoft.Json.JsonProperty("type")]
        public int _messageType;

        [Newtonsoft.Json.JsonProperty("status")]
        public int _guildStatus;

        [Newtonsoft.Json.JsonProperty("_c")]
        public int StatusCounter;

        [Newtonsoft.Json.JsonProperty("payload")]
        public ChatMessagePayload Payload;

        /// <summary>
        /// Overwrites this instance field by field, so any code already holding a reference sees
        /// the new values. A null source leaves the message unchanged.
        /// </summary>
        public void CopyMessage(ChatMessage message)
        {
            if (message == null)
                return;

            From = message.From;
            Message = message.Message;
            Timestamp = message.Timestamp;
            Room = message.Room;
            _messageType = message._messageType;
            _guildStatus = message._guildStatus;
            StatusCounter = message.StatusCounter;

            // The payload is merged only into an existing Payload object; if this message has
            // none, the source payload is not adopted.
            if (Payload != null)
                Payload.CopyPayload(message.Payload);
        }

        public GuildUserStatus GuildStatus
        {
            get
            {
                // A plain cast with no range check, so an int with no matching member still gives
                // a GuildUserStatus value.
                return (GuildUserStatus)_guildStatus;
            }
        }

        public GuildMessageTypes MessageType
        {
            get
            {
                return (GuildMessageTypes)_messageType;
            }
        }

        public string GetTimestampText()
        {
            // Integer division drops the last three digits before conversion, for example 5123
            // becomes 5. "F" is the full date and long time pattern of the current culture.
            return ClientManager.Instance.GetLocalTimeByUTCTimestamp(Timestamp / 1000L).ToString("F");
        }

        /// <summary>
        /// Maps the message type to a UI resource path; any type without a case returns the empty
        /// string.
        /// </summary>
        public string GetCellPrefab()
        {
            string res = string.Empty;
            switch (MessageType)
            {
                case GuildMessageTypes.TEXT:
                    // String.Equals here is ordinal and case-sensitive, so the user's own bubble
                    // is chosen only when From matches the local nickname exactly.
                    if (From.Equals(ClientManager.Instance.User.Nickname))
                        res = "UI/20.0_Guilds/ChatCells/ChatUserChatBubble";
                    else
                        res = "UI/20.0_Guilds/ChatCells/ChatMemberChatBubble";
                    break;
                case GuildMessageTypes.ASK_TO_JOIN:
                    res = "UI/20.0_Guilds/ChatCells/ChatGuildRequest";
                    break;
                // Joined, left and kicked messages all share the notification cell.
                case GuildMessageTypes.JOINED_GUILD:
                    res = "UI/20.0_Guilds/ChatCells/ChatNotification";
                    break;
                case GuildMessageTypes.LEFT_GUILD:
                    res = "UI/20.0_Guilds/ChatCells/ChatNotification";
                    break;
                case GuildMessageTypes.ASK_DONATION:
                    res = "UI/20.0_Guilds/ChatCells/ChatRequestCard";
                    break;
                case GuildMessageTypes.USER_KICKED:
                    res = "UI/20.0_Guilds/ChatCells/ChatNotification";
                    break;
                case GuildMessageTypes.FRIENDLY_BATTLE:
                    res = "UI/20.0_Guilds/ChatCells/ChatUserFriendlyBattle";
                    break;
            }
            return res;
        }
    }

    public class ChatMessagePayload
    {
        [Newtonsoft.Json.JsonProperty("u_don")]
        public int UserDonations;

        [Newtonsoft.Json.JsonProperty("u_lvl")]
        public int UserLevel;

        [Newtonsoft.Json.JsonProperty("u_tro")]
        public int UserTrophies;

        [Newtonsoft.Json.JsonProperty("d_max")]
        public int DonationMax;

        [Newtonsoft.Json.JsonProperty("i_id")]
        public string ItemId;

        [Newtonsoft.Json.JsonProperty("total_i")]
        public int TotalItemCount;

        [Newtonsoft.Json.JsonProperty("target_id")]
        public string TargetId;

        /// <summary>
        /// Looks up ItemId among owned companions first, then owned abilities, so an ID found in
        /// both returns the companion. An empty ID or no match returns null.
        /// </summary>
        public ICard GetDonationItemCard()
        {
            if (string.IsNullOrEmpty(ItemId))
                return null;

            // Get companion
            Companion companion = CharacterManager.Instance.FindOwnedCompanionById(ItemId);
            if (companion != null)
                return companion;

            // Get ability
            Ability ability = CharacterManager.Instance.FindOwnedAbilityById(ItemId);
            if (ability != null)
                return ability;

            return null;
        }

        /// <summary>
        /// Copies every payload field; a null source is ignored.
        /// </summary>
        public void CopyPayload(ChatMessagePayload payload)
        {
            if (payload == null)
                return;

            UserDonations = payload.UserDonations;
            UserLevel = payload.UserLevel;
            UserTrophies = payload.UserTrophies;
            DonationMax = payload.DonationMax;
            ItemId = payload.ItemId;
            TotalItemCount = payload.TotalItemCount;
            TargetId = payload.TargetId;
        }
    }
}
