/*
 * Init wires the input and subscribes to FizzManager's events, opens the client if needed and
 * builds the room list. A room event refreshes only the shown room's messages, and a preview or
 * guild change rebuilds the list while keeping the shown room. _channels and _channelIndex decide
 * the shown room through CurrentChannel, and the scroll view pulls messages from _messages.
 * SetCell places one bubble in each reused cell, and OnDestroy unsubscribes.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using Fizz;
using Fizz.Chat;
using TMPro;
using UnityEngine;
using static BELNEZA.AssetManager;

namespace UI
{
    /// <summary>
    /// The chat screen of FizzChatMode: the rooms of the chat (the guild room last, when the
    /// player has one), the messages of the shown room and the input that posts to it.
    /// </summary>
    public class FizzMainController : MonoBehaviour, IScrollViewDelegate
    {
        private const string PREFS_CHAT_RULES_SEEN = "FIZZ_CHAT_RULES_SEEN";

        /// <summary>
        /// Index 0 is the plain scroll cell, index 1 the player's own bubble and index 2 other
        /// members' bubbles.
        /// </summary>
        private static readonly string[] CELL_PREFABS =
        {
            "UI/25.0_FizzChat/FizzChatCells/FizzChatMessageCell",
            "UI/25.0_FizzChat/FizzChatCells/FizzChatUserChatBubble",
            "UI/25.0_FizzChat/FizzChatCells/FizzChatMemberChatBubble"
        };

        public ScrollView MessagesList;
        public TextInputWidgetController MessageInput;
        public TextMeshProUGUI ChannelTitle;
        public GameObject BannedNotice;

        private List<FizzChannel> _channels = new List<FizzChannel>();
        private int _channelIndex;
        private IList<FizzChannelMessage> _messages = new List<FizzChannelMessage>();
        /// <summary>
        /// Maps each reused cell to the bubble it currently holds, so that bubble is destroyed
        /// before the cell is filled again.
        /// </summary>
        private Dictionary<ScrollViewCell, GameObject> _bubbles = new Dictionary<ScrollViewCell, GameObject>();
        /// <summary>
        /// Set once the events are subscribed, so OnDestroy unsubscribes only after Init ran.
        /// </summary>
        private bool _listening;

        /// <summary>
        /// Loads the cell prefabs once so the first messages do not wait for the asset loads.
        /// </summary>
        public void PreloadFizzPrefabs()
        {
            for (int i = 0; i < CELL_PREFABS.Length; i++)
            {
                UIManager.LoadPrefab(CELL_PREFABS[i], false, true, AssetStorage.TEMPORARY);
            }
        }

        /// <summary>
        /// Opens the chat client if nothing has yet; its rooms arrive once it is connected. The
        /// chat rules are shown the first time the screen opens.
        /// </summary>
        public void Init(Action onLoaded)
        {
            MessagesList.Delegate = this;
            MessageInput.RegisterOnEndEdit(SendChatMessage);
            MessageInput.SetMaxText(GamedataManager.Instance.Gamedata.Constants.GetMaxChatMessageLength());

            FizzManager.Instance.ChannelUpdated += OnChannelUpdated;
            FizzManager.Instance.PreviewChannelUpdated += OnChannelsChanged;
            FizzManager.Instance.GuildChannelUpdated += OnGuildChannelUpdated;
            _listening = true;

            if (FizzManager.Instance.FizzClient == null)
            {
                // Opens the client with the player's id only when there is no client yet.
                FizzManager.Instance.Open(ClientManager.Instance.User.Id);
            }

            // Builds from whatever rooms FizzManager has now. The events above rebuild the list as
            // rooms arrive.
            BuildChannels();

            if (!PlayerPrefs.HasKey(PREFS_CHAT_RULES_SEEN))
            {
                // The key is written before the popup opens, so the rules show once even if the
                // popup is closed at once.
                PlayerPrefs.SetInt(PREFS_CHAT_RULES_SEEN, 1);
                PlayerPrefs.Save();
                WindowsManager.Instance.OpenWindow("UI/25.0_FizzChat/25.0.1_ChatRules", UILayer.POPUP);
            }

            // Opening the chat clears the chat badge.
            NotificationsManager.Instance.RemoveAllNotifications(NotificationType.FIZZ_CHAT);

            if (onLoaded != null)
            {
                onLoaded();
            }
        }

        public void OnClickNextChannel()
        {
            SelectChannel(_channelIndex + 1);
        }

        public void OnClickPreviousChannel()
        {
            SelectChannel(_channelIndex - 1);
        }

        public void OnClickBack()
        {
            FizzChatMode mode = GetComponent<FizzChatMode>();
            // The previous mode comes from the FizzChatMode on the same GameObject.
            GameModeManager.Instance.SetMode(mode._config.PrevModeType, mode._config.PrevModeData, null, false);
        }

        /// <summary>
        /// Posts the input to the shown room. Private rooms are not kept in the history; profanity
        /// filtering and translation follow the room and the game data.
        /// </summary>
        public void SendChatMessage()
        {
            string text = MessageInput.GetCurrentText();
            FizzChannel channel = CurrentChannel;
            IFizzClient client = FizzManager.Instance.FizzClient;
            // Empty text, no room, a banned room or no client sends nothing and keeps the input.
            if (string.IsNullOrEmpty(text) || channel == null || channel.IsBanned || client == null)
            {
                return;
            }

            string nick = ClientManager.Instance.User.Nickname;
            // The profanity flag is on when the room's value is 1. The argument after it is true
            // unless the room is private.
            client.Chat.Publish(channel.Id, nick, text, null, FizzManager.Instance.IsChatTranslationEnabled(), channel.Data.IsProfanityEnable == 1, channel.Data.IsPrivate != 1, (FizzException ex) =>
            {
                if (ex != null)
                {
                    Debug.LogError("Unable to send chat message: " + ex.Message);
                    return;
                }

                // The input is cleared only on success, so the text stays after a failed send.
                MessageInput.ClearText();
                client.Ingestion.TextMessageSent(channel.Id, text, nick);
                AnalyticsManager.Instance.ReportChatEvent(channel.Id, ClientManager.Instance.UserStat.GuildId, text.Length);
            });
        }

        private FizzChannel CurrentChannel
        {
            // An index of -1 or one past the end gives null.
            get { return _channelIndex >= 0 && _channelIndex < _channels.Count ? _channels[_channelIndex] : null; }
        }

        /// <summary>
        /// Keeps the shown room across rebuilds when it still exists.
        /// </summary>
        private void BuildChannels()
        {
            // Remembers the shown room's id before the list is replaced.
            string shownId = CurrentChannel != null ? CurrentChannel.Id : null;

            _channels = new List<FizzChannel>(FizzManager.Instance.Channels);
            if (FizzManager.Instance.GuildChannel != null)
            {
                _channels.Add(FizzManager.Instance.GuildChannel);
            }

            // Yields -1 when nothing was shown or the room is gone, which falls back to the first
            // room.
            int index = _channels.FindIndex(channel => channel.Id == shownId);
            SelectChannel(index >= 0 ? index : 0);
        }

        /// <summary>
        /// Wraps around at both ends of the room list.
        /// </summary>
        private void SelectChannel(int index)
        {
            // Example with 3 rooms: -1 becomes (−1 + 3) % 3 = 2, and 3 becomes 0. With no rooms
            // the index is 0 and CurrentChannel is null.
            _channelIndex = _channels.Count > 0 ? (index % _channels.Count + _channels.Count) % _channels.Count : 0;

            FizzChannel channel = CurrentChannel;
            ChannelTitle.text = channel != null ? LocalizationManager.Instance.Localize(channel.Data.TitleLocId) : string.Empty;
            RefreshMessages();
        }

        private void RefreshMessages()
        {
            FizzChannel channel = CurrentChannel;
            _messages = channel != null ? channel.ChannelMessages : new List<FizzChannelMessage>();
            BannedNotice.SetActive(channel != null && channel.IsBanned);

            MessagesList.SetDirty();
            if (_messages.Count > 0)
            {
                // Jumps to the newest message.
                MessagesList.ScrollToIndex(_messages.Count - 1, true);
            }
        }

        private void OnChannelUpdated(string channelId)
        {
            // Updates for rooms that are not shown are ignored.
            if (CurrentChannel != null && CurrentChannel.Id == channelId)
            {
                RefreshMessages();
            }
        }

        /// <summary>
        /// Preview and guild changes both rebuild the whole list.
        /// </summary>
        private void OnChannelsChanged(string previewChannelId)
        {
            BuildChannels();
        }

        private void OnGuildChannelUpdated()
        {
            BuildChannels();
        }

        private void OnDestroy()
        {
            // Skipped when Init never subscribed or the manager is gone.
            if (_listening && FizzManager.Instance != null)
            {
                FizzManager.Instance.ChannelUpdated -= OnChannelUpdated;
                FizzManager.Instance.PreviewChannelUpdated -= OnChannelsChanged;
                FizzManager.Instance.GuildChannelUpdated -= OnGuildChannelUpdated;
            }
        }

        public int CellCount()
        {
            return _messages.Count;
        }

        public string GetCellPath(int index)
        {
            // All cells share one base prefab, and SetCell picks the bubble style.
            return CELL_PREFABS[0];
        }

        /// <summary>
        /// The cell holds one bubble: the player's own style for the player's messages, the member
        /// style with a coloured nickname for everyone else's.
        /// </summary>
        public void SetCell(int index, ScrollViewCell cell)
        {
            GameObject old;
            // Destroys the bubble from the cell's previous use.
            if (_bubbles.TryGetValue(cell, out old) && old != null)
            {
                Destroy(old);
            }

            FizzChannelMessage message = _messages[index];
            // A message is the player's own when its sender id equals the player's id.
            bool own = message.From == ClientManager.Instance.User.Id;
            GameObject bubble = UIManager.LoadPrefab(own ? CELL_PREFABS[1] : CELL_PREFABS[2], true, true, AssetStorage.TEMPORARY);
            // Stored even when null, so the cell's next reuse finds no bubble to destroy.
            _bubbles[cell] = bubble;
            if (bubble == null)
            {
                return;
            }

            bubble.transform.SetParent(cell.transform, false);

            ChatMessage chatMessage = new ChatMessage();
            // Other members' nicknames are wrapped in a colour tag, with the hex value supplied by
            // FizzManager for that sender and room.
            chatMessage.From = own ? message.Nick : string.Format("<color=#{0}>{1}</color>", FizzManager.Instance.GetUserNickColor(message.From, message.To), message.Nick);
            chatMessage.Message = message.Body;
            chatMessage.Room = message.To;
            bubble.GetComponent<ChatCellBaseController>().Init(chatMessage);
        }
    }
}
