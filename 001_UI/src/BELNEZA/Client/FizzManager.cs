/*
 * Connects the game's chat and analytics client for one user, builds the chat channel list from
 * the ChatRooms game data, and keeps a separate guild channel and a preview channel id in step
 * with the player's guild. Open creates the client, and Update pumps it every frame. Channels are
 * rebuilt, and a one-minute guild check is started, only when the chat listener reports a
 * connection that needs a sync. Incoming messages reach their channel through channelLookup, which
 * holds every regular channel plus the guild channel; Channels holds only the regular ones, in
 * SortOrder. UI code listens through the four public Action fields.
 */
using System.Collections.Generic;
using UnityEngine;
using Fizz;
using Fizz.Common;
using Fizz.Common.Json;
using Fizz.Chat;
using BELNEZA.Client.Gamedata;
using System.Linq;

namespace BELNEZA.Client
{
    public class FizzManager : MonoBehaviour
    {
        static readonly string APP_ID = "YOUR_FIZZ_APP_ID";
        static readonly string APP_SECRET = "YOUR_FIZZ_APP_SECRET";

        public static string ID_FIZZ_NOTIFICATION = "fizz_notification";

        private static FizzManager _instance;

        public System.Action<string> ChannelUpdated;
        public System.Action<FizzChannelMessage> MessageReceived;
        public System.Action<string> PreviewChannelUpdated;
        public System.Action GuildChannelUpdated;

        private IFizzClient _Client;
        private List<FizzChannel> channels = new List<FizzChannel>();
        FizzChannel guildChannel = null;
        private string previewChannelId = string.Empty;
        /// <summary>
        /// Colour per user id, shared by every FizzManager because it is static; an entry is only
        /// added when absent, never replaced.
        /// </summary>
        private static Dictionary<string, string> _userColor = new Dictionary<string, string>();
        /// <summary>
        /// Maps channel id to channel for message routing and the per-channel rule checks. It also
        /// holds the guild channel, which channels does not.
        /// </summary>
        private Dictionary<string, FizzChannel> channelLookup = new Dictionary<string, FizzChannel>();

        public static FizzManager Instance { get { return _instance; } }

        public IFizzClient FizzClient { get { return _Client; } }

        public List<FizzChannel> Channels { get { return this.channels; } }

        public FizzChannel GuildChannel { get { return this.guildChannel; } }

        public string PreviewChannelId { get { return previewChannelId; } }

        /// <summary>
        /// Maps the game's "kr" locale to "ko", the ISO 639-1 code for Korean; any other locale
        /// passes through unchanged.
        /// </summary>
        public string Locale
        {
            get {
                string locale = LocalizationManager.Locale;
                if (locale.Equals("kr"))
                {
                    locale = "ko";
                }
                return locale; }
        }

        /// <summary>
        /// Sets the singleton. FizzChannel reads FizzManager.Instance when subscribing and adding
        /// messages, so this must run before any channel is built.
        /// </summary>
        void Awake()
        {
            _instance = this;
        }

        void OnEnable()
        {
        }

        void OnDisable()
        {
            
        }

        /// <summary>
        /// Until Open has created the client, this does nothing.
        /// </summary>
        void Update()
        {
            if (_Client != null)
            {
                _Client.Update();
            }
        }

        /// <summary>
        /// Each call builds a new client. When chat is off in game data, only analytics is opened
        /// and the chat listeners are never attached, so no channels are built. The listeners are
        /// attached in the success callback, so a failed open leaves the client without them.
        /// </summary>
        public void Open(string userId)
        {
            _Client = new FizzClient(APP_ID, APP_SECRET);
			FizzServices services = FizzServices.All;
			if (!IsChatEnabled()) {
				services = FizzServices.Analytics;
			}
            _Client.Open(userId, Locale, services, (FizzException ex)=> {
                if (ex != null)
                {
                    FizzLogger.E("Failed to connect: " + ex.Message);
                    return;
                }

                Debug.Log("@@@ Openned");

                // Use the same BuildVersion as client
                _Client.Ingestion.BuildVersion = string.Format("{0}_{1}", AppVersion.APP_VERSION, BuildInfo.CL);

                if (services == FizzServices.All)
                {
                    _Client.Chat.Listener.OnConnected += Listener_OnConnected;
                    _Client.Chat.Listener.OnMessagePublished += Listener_OnMessagePublished;
                }
            });
        }

        /// <summary>
        /// Returns null for a null, empty or unknown id. It finds the guild channel as well as the
        /// regular ones.
        /// </summary>
        public FizzChannel GetChannelById(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            return channelLookup.ContainsKey(id) ? channelLookup[id] : null;
        }

        /// <summary>
        /// Chat, guild chat and translation count as on only when their game data flag is exactly
        /// 1. Guild chat also needs a GUILD room row to exist.
        /// </summary>
        public bool IsChatEnabled()
        {
            return GamedataManager.Instance.Gamedata.Constants.GetChatEnabled() == 1;
        }

        public bool IsGuildChatEnabled()
        {
            ChatRoomsData guildChat = GamedataManager.Instance.Gamedata.ChatRooms.GetUnitModelByType(ChatRoomsData.TYPE.GUILD);
            return guildChat != null && guildChat.IsEnable == 1;
        }

        public bool IsChatTranslationEnabled()
        {
            return GamedataManager.Instance.Gamedata.Constants.GetTranslationEnabled() == 1;
        }

        /// <summary>
        /// Runs on every connect, but rebuilds only when a sync is needed: all channel state is
        /// dropped and rebuilt from game data. A chat notification is stored only for players
        /// without a guild.
        /// </summary>
        void Listener_OnConnected(bool syncRequired)
        {
            if (!syncRequired)
                return;

            previewChannelId = string.Empty;
            guildChannel = null;

            channels.Clear();
            channelLookup.Clear();

            PopulateChannels();
            if (string.IsNullOrEmpty(ClientManager.Instance.UserStat.GuildId))
            {
                BELNEZA.Events.NotificationsManager.Instance.StoreNewNotification(BELNEZA.Events.NotificationType.FIZZ_CHAT, ID_FIZZ_NOTIFICATION, null);
            }
            // Check for guild every minute
            CancelInvoke("CheckForGuild");
            // CancelInvoke runs first so a reconnect does not stack a second repeating check. The
            // zero delay starts the first check at once.
            InvokeRepeating("CheckForGuild", 0f, 60f);
        }

        /// <summary>
        /// Builds one channel per ChatRooms row with IsEnable 1 and IsPrivate other than 2, and
        /// each FizzChannel subscribes and fetches history in its constructor. Channel ids must be
        /// unique, since Dictionary.Add throws on a repeated key. The preview check runs after the
        /// sort because it takes the first matching channel in order.
        /// </summary>
        void PopulateChannels()
        {
            channels = new List<FizzChannel>();
            foreach (ChatRoomsData data in GamedataManager.Instance.Gamedata.ChatRooms.Items)
            {
                if (data.IsEnable == 1 && data.IsPrivate != 2)
                {
                    FizzChannel channel = new FizzChannel(data);
                    this.channelLookup.Add(channel.Id, channel);
                    channels.Add(channel);
                }
            }

            this.channels.Sort(new FizzChannelComparer());

            CheckForGuildChannel();
            CheckForPreviewChannel();
        }

        /// <summary>
        /// Every published message is offered to its channel (unknown channels are skipped),
        /// forwarded to MessageReceived, and always stores a chat notification. An auto-reply is
        /// sent only for the local user's own messages in a private room with replies enabled.
        /// </summary>
        void Listener_OnMessagePublished(FizzChannelMessage msg)
        {
            if (this.channelLookup.ContainsKey(msg.To))
            {
                this.channelLookup[msg.To].AddMessage(msg);
            }

            if (this.MessageReceived != null)
            {
                this.MessageReceived(msg);
            }

            if (msg.From.Equals(ClientManager.Instance.User.Id) && IsPrivateChannel(msg.To) && IsAutoReplayEnabled(msg.To))
            {
                DoAutoReply(msg);
            }
            BELNEZA.Events.NotificationsManager.Instance.StoreNewNotification(BELNEZA.Events.NotificationType.FIZZ_CHAT, ID_FIZZ_NOTIFICATION, null);
        }

        /// <summary>
        /// Both checks return false for an unknown channel. Private means IsPrivate exactly 1, the
        /// same case in which FizzChannel appends the user id to the room id.
        /// </summary>
        public bool IsPrivateChannel(string channelId)
        {
            if (this.channelLookup.ContainsKey(channelId))
            {
                return this.channelLookup[channelId].Data.IsPrivate == 1;
            }
            return false;
        }

        public bool IsAutoReplayEnabled(string channelId)
        {
            if (this.channelLookup.ContainsKey(channelId))
            {
                return this.channelLookup[channelId].Data.ReplyEnable == 1;
            }
            return false;
        }

        /// <summary>
        /// channelId must be in the lookup, because it is indexed without a check; an unknown id
        /// throws KeyNotFoundException. Prefixes are joined with single spaces, so ["a","b"] gives
        /// "a b", and a null or empty list gives an empty string.
        /// </summary>
        public string GetChannelMessagePrefixs(string channelId)
        {
            if (channelLookup[channelId].Data.Prefix != null && channelLookup[channelId].Data.Prefix.Count > 0)
            {
                return string.Join(" ", channelLookup[channelId].Data.Prefix);
            }
            return string.Empty;
        }

        // Check for auto reply
        void DoAutoReply(FizzChannelMessage channelMessage)
        {
			// A message whose Data JSON has type "queenozma" is an auto-reply itself. Skipping it
			// means a reply that arrives as a published message does not trigger another reply.
			if (!string.IsNullOrEmpty (channelMessage.Data))
			{
				JSONNode dataNode = JSONNode.Parse (channelMessage.Data);
                if (dataNode["type"] != null)
                {
                    if (dataNode["type"].Value.Equals("queenozma"))
                    {
                        // message sent by Queen Ozma
                        return;
                    }
                }
			}

            string to = channelMessage.To;
            // The lookup is indexed directly, since this is only reached after IsPrivateChannel
            // found the id.
            BELNEZA.Client.Gamedata.ChatRoomsData channelData = this.channelLookup[to].Data;           
            JSONClass data = new JSONClass();         
			// The reply is tagged with type "queenozma" so the check above recognises it, and its
			// body is the room's localized DefaultReplyLocId text.
			data ["type"] = "queenozma";
			string JSONData = data.ToString ();
			string msg = string.Format ("{0}", LocalizationManager.Instance.Localize (channelData.DefaultReplyLocId));
            if (_Client != null)
                _Client.Chat.Publish(to, "Queen Ozma", msg, JSONData, true, false, false, (FizzException ex) =>
                {
                    if (ex != null)
                    {
                       Debug.Log("@@@ Replied !!! ");
                    }
                });
        }

        /// <summary>
        /// The first request for a user picks a random colour and caches it, so that user keeps one
        /// colour for the session whatever channel is passed.
        /// </summary>
        public string GetUserNickColor(string userId, string channel)
        {
            if (_userColor.ContainsKey(userId))
                return _userColor[userId];
            
            string color = GetRandomColor();
            _userColor.Add(userId, color);

            return color;
        }

        void OnPlayerGuildChange()
        {
            CheckForGuildChannel();
            CheckForPreviewChannel();
        }

        /// <summary>
        /// Picks the first channel in SortOrder with IncludeInPreview 1, or an empty id if none has
        /// it. PreviewChannelUpdated fires either way, even when the id did not change.
        /// </summary>
        void CheckForPreviewChannel()
        {
            previewChannelId = string.Empty;

            foreach (FizzChannel channel in this.channels)
            {
                if (channel.Data.IncludeInPreview == 1)
                {
                    previewChannelId = channel.Id;
                    break;
                }
            }

            if (this.PreviewChannelUpdated != null)
            {
                this.PreviewChannelUpdated(previewChannelId);
            }
        }

        /// <summary>
        /// With chat or guild chat off, the reference is just cleared and no event fires. The
        /// channel id is the MD5 hash of the guild id, so the same guild always maps to the same
        /// id: an unchanged guild returns early, and a new one unsubscribes and drops the old
        /// channel before the new one is built.
        /// </summary>
        void CheckForGuildChannel()
        {
            if (!IsChatEnabled() || !IsGuildChatEnabled())
            {
                guildChannel = null;
                return;
            }

            string guildId = ClientManager.Instance.UserStat.GuildId;
            if (!string.IsNullOrEmpty(guildId))
            {
                string id = BELNEZA.Keystone.Utils.MD5Hash(guildId);
                if (this.guildChannel != null && !this.guildChannel.Id.Equals(id))
                {
                    // switch guild chat
                    this.guildChannel.UnSubscribe();
                    this.channelLookup.Remove(this.guildChannel.Id);
                }
                else if (this.guildChannel != null && this.guildChannel.Id.Equals(id))
                {
                    // already in guild chat
                    return;
                }

                // The GUILD row gets the hashed id as Id and the raw guild id as TitleLocId before
                // the channel is built, so the new FizzChannel subscribes under the hashed id.
                // Without a GUILD row, no channel is made and no event fires.
                ChatRoomsData chatData = GamedataManager.Instance.Gamedata.ChatRooms.GetUnitModelByType(ChatRoomsData.TYPE.GUILD);
                if (chatData != null)
                {
                    chatData.Id = id;
                    chatData.TitleLocId = ClientManager.Instance.UserStat.GuildId;
                    this.guildChannel = new FizzChannel(chatData);
                    this.channelLookup.Add(this.guildChannel.Id, this.guildChannel);
                    if (this.GuildChannelUpdated != null)
                    {
                        this.GuildChannelUpdated();
                    }
                }
            }
            else
            {
                // player does not belong to a guild anymore, try remove it
                if (this.guildChannel != null)
                {
                    this.channelLookup.Remove(guildChannel.Id);
                    guildChannel = null;
                    if (this.GuildChannelUpdated != null)
                    {
                        this.GuildChannelUpdated();
                    }
                }
            }
        }

        string GetRandomColor()
        {
            // Integer Random.Range excludes its upper bound, so rng runs from 1 to 8, each mapped
            // to a fixed hex colour.
            int rng = UnityEngine.Random.Range(1, 9);
            string real = "000000";
            switch(rng)
            {
                case 1:
                {
                    real = "FF9300";
                    break;
                }
                case 2:
                {
                    real = "FFF800";
                    break;
                }
                case 3:
                {
                    real = "A8FF00";
                    break;
                }
                case 4:
                {
                    real = "00FF8B";
                    break;
                }
                case 5:
                {
                    real = "00F9FF";
                    break;
                }
                case 6:
                {
                    real = "90BEFF";
                    break;
                }
                case 7:
                {
                    real = "47BEFF";
                    break;
                }
                case 8:
                {
                    real = "FF60DA";
                    break;
                }
                default:
                {
                    real = "FFFFFF";
                    break;
                }
            }
            return real;
        }

        // Called when application closes.
        // MUST call Close() in order to send an analytics event
        void OnApplicationQuit()
        {
            if (this._Client != null)
            {
                this._Client.Close((FizzException ex)=>{
                    if (ex != null)
                    {
                        FizzLogger.E("Failed to close: " + ex.Message);
                    }
                });
            }
        }

        /// <summary>
        /// Invoked by name through InvokeRepeating. The guild state is re-checked in the user-stat
        /// callback whether or not that callback reported an error.
        /// </summary>
        public void CheckForGuild()
        {
            ClientManager.Instance.UserService.GetUserStat((err) =>
            {
                OnPlayerGuildChange();
            });
        }
    }
}
