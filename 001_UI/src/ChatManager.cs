/*
 * Keeps the current guild's chat messages in memory and keeps them in step with the server.
 * Connect fetches the recent messages for the user's guild, adjusts donation counters, drops
 * donation requests for unknown items, and then subscribes to the new-message event. Every
 * message, whether pushed by the server or returned by SendChatMessage, goes through
 * UpdateMessage, which merges by timestamp and raises game events and notifications. A held
 * connect response plus the stored guild id mark the chat as connected. ResetChatConnection,
 * Disconnect and resuming the app clear that mark, so the next Connect fetches again.
 */
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using UI;
using System;

public class ChatManager : MonoBehaviour
{
    private static ChatManager _instance;

    public static ChatManager Instance
    {
        get { return _instance; }
    }

    private const string NEW_MESSAGE_EVENT = "/chat/message-received";

    /// <summary>
    /// Non-null only after a successful connect. Together with _guildId it decides whether Connect
    /// can skip the server request.
    /// </summary>
    private ConnectResponse _connectionResponse;
    private BestHTTP.SocketIO.Socket _socket;
    /// <summary>
    /// Shared by Connect, which replaces the whole list, and UpdateMessage, which edits or appends
    /// to it. Timestamp serves as each message's identity.
    /// </summary>
    private List<ChatMessage> _messages = new List<ChatMessage>();
    private bool _isListening;
    /// <summary>
    /// True while a connect request is in flight, so overlapping Connect calls do not send a second
    /// request.
    /// </summary>
    private bool _connecting;
    private Action _lastCallback;
    private string _guildId;

    public List<ChatMessage> Messages
    {
        get { return _messages; }
    }

    public void Awake()
    {
        _instance = this;
    }

    public void Connect(Action onConnect)
    {
        if (GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.GuildMode)
        {
            NotificationsManager.Instance.RemoveAllNotifications(NotificationType.GUILDS);
        }
        // Connect returns early when a request is already pending or a response is held for the
        // same guild. The callback then runs at once, even while the pending request has not
        // finished.
        if (_connecting || (_connectionResponse != null && _guildId == ClientManager.Instance.UserStat.GuildId))
        {
            if (onConnect != null)
                onConnect();
            return;
        }

        _connecting = true;

        // The guild id is stored before the request so that a later Connect can tell whether the
        // user has switched guilds since.
        _guildId = ClientManager.Instance.UserStat.GuildId;
        if (string.IsNullOrEmpty(_guildId))
        {
            // With no guild the request is skipped, the pending flag is cleared and the callback
            // still runs.
            _connecting = false;
            if (onConnect != null)
                onConnect();
            return;
        }

        ClientManager.Instance.ChatService.Connect((ResponseError err, ConnectResponse res) =>
        {
            // The pending flag is cleared on both the error path and the success path. On error
            // the callback still runs, and a FORBIDDEN status is treated as the user having been
            // removed from the guild.
            _connecting = false;
            if (err != null)
            {
                if (onConnect != null)
                    onConnect();

                if (err.statusCode == ClientErrorCodes.FORBIDDEN)
                {
                    GuildMainController.UserKicked();
                }
                return;
            }
            _connectionResponse = res;
            if (res.LastMessages == null || res.LastMessages.Count == 0)
            {
                _messages = new List<ChatMessage>();
            }
            else
            {
                _messages = res.LastMessages;
            }

            // Only ASK_DONATION messages are examined. When the user's own request reports a
            // positive TotalItemCount, the owned ability (or else the owned companion) with that
            // item id takes the count as its Accumulated value. Other donation requests are marked
            // for removal when IsValidMessage rejects them. All other message types are kept
            // unchanged.
            List<int> removeIndex = new List<int>();
            for (int i = 0; i < _messages.Count; i++)
            {
                ChatMessage msg = _messages[i];
                if (msg.MessageType == GuildMessageTypes.ASK_DONATION)
                {
                    if (msg.From == ClientManager.Instance.User.Nickname && msg.Payload.TotalItemCount > 0)
                    {
                        Ability a = CharacterManager.Instance.FindOwnedAbilityById(msg.Payload.ItemId);
                        if (a != null)
                        {
                            a.Accumulated = msg.Payload.TotalItemCount;
                            continue;
                        }
                        else
                        {
                            Companion co = CharacterManager.Instance.FindOwnedCompanionById(msg.Payload.ItemId);
                            if (co != null)
                            {
                                co.Accumulated = msg.Payload.TotalItemCount;
                                continue;
                            }
                        }
                    }
                    else if (!IsValidMessage(msg))
                    {
                        removeIndex.Add(i);
                    }
                }

            }

            // Removal runs from the highest index down so the indexes still to be removed stay
            // valid. For example, with indexes 1 and 3 in a five-item list, item 3 goes first;
            // removing item 1 first would shift it to index 2.
            for (int i = removeIndex.Count - 1; i >= 0; i--)
            {
                _messages.RemoveAt(removeIndex[i]);
            }

            // The ON_CHAT_CONNECTED event is broadcast only when no callback was given. The
            // subscription to pushed messages starts after the callback has run.
            if (onConnect != null)
                onConnect();
            else
                GameEventsManager.Instance.BroadcastMessage("ON_CHAT_CONNECTED");
            
            ListenToChatMessages();
        });
    }

    /// <summary>
    /// With no gamedata loaded, every message passes. A donation request with a payload passes only
    /// if its item id is found in the ability table or the companion table. Every other message
    /// type passes.
    /// </summary>
    private bool IsValidMessage(ChatMessage msg)
    {
        if (GamedataManager.Instance.Gamedata == null)
        {
            return true;
        }

        if (msg.MessageType == GuildMessageTypes.ASK_DONATION && msg.Payload != null)
        {
            BELNEZA.Client.Gamedata.IConsumable gb = GamedataManager.Instance.Gamedata.Abilities.FindByPK(msg.Payload.ItemId);
            if (gb == null)
            {
                gb = GamedataManager.Instance.Gamedata.Companions.FindByPK(msg.Payload.ItemId);
            }
            if (gb == null)
            {
                return false;
            }
        }

        return true;
    }

    public void OnApplicationPause(bool result)
    {
        //i did not see a way to tell when the socket closed while in background.
        if (result == false)
        {
            // Unity passes false when the app resumes. Dropping the response makes the next
            // Connect fetch the messages and subscribe again instead of returning early.
            _connectionResponse = null;
        }
    }

    /// <summary>
    /// A USER_KICKED message aimed at this user's nickname in guild mode ends processing after the
    /// kick handling. Otherwise valid messages are merged by timestamp: each stored message with
    /// the same timestamp copies the new content, and only an unseen timestamp is appended.
    /// Appending broadcasts GUILD_MESSAGE_RECEIVED and, outside guild mode, stores a guild
    /// notification keyed by the timestamp. The guild-mode switch below runs for both merged and
    /// appended messages.
    /// </summary>
    public void UpdateMessage(ChatMessage message, bool increaseCounter = false)
    {
        if (GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.GuildMode && 
            message.MessageType == GuildMessageTypes.USER_KICKED && 
            message.Payload != null && 
            ClientManager.Instance.User.Nickname.Equals(message.Payload.TargetId))
        {
            GuildMainController.UserKicked();
            return;
        }

        if (!IsValidMessage(message))
        {
            return;
        }

        bool hasMessage = true;
        for (int i = 0; i < _messages.Count; i++)
        {
            if (_messages[i].Timestamp == message.Timestamp)
            {
                _messages[i].CopyMessage(message);
                hasMessage = false;
            }
        }

        if (hasMessage)
        {
            _messages.Add(message);
            GameEventsManager.Instance.BroadcastMessage("GUILD_MESSAGE_RECEIVED");

            if (GameModeManager.Instance.CurrentModeType != GameModeManager.GameModeType.GuildMode)
            {
                NotificationsManager.Instance.StoreNewNotification(NotificationType.GUILDS, message.Timestamp.ToString());
            }
        }

        if (GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.GuildMode)
        {
            switch (message.MessageType)
            {
                case GuildMessageTypes.ASK_DONATION:
                    if (message.StatusCounter > 0)
                    {
                        // increaseCounter is true only for pushed messages, so the user's own
                        // donation request gains one Accumulated unit per pushed update. The reply
                        // to SendChatMessage does not count.
                        if (increaseCounter && message.From != null && message.From.Equals(ClientManager.Instance.User.Nickname))
                        {
                            Ability a = CharacterManager.Instance.FindOwnedAbilityById(message.Payload.ItemId);
                            if (a != null)
                            {
                                a.Accumulated++;
                            }
                            else
                            {
                                Companion c = CharacterManager.Instance.FindOwnedCompanionById(message.Payload.ItemId);
                                if (c != null)
                                {
                                    c.Accumulated++;
                                }
                            }
                        }
                        GameEventsManager.Instance.BroadcastMessage("ON_CARD_DONATED");
                    }
                    break;
                case GuildMessageTypes.FRIENDLY_BATTLE:
                    GameEventsManager.Instance.BroadcastMessage("ON_GUILD_FRIENDLY_BATTLE_MESSAGE");
                    break;
            }
        }    
    }

    /// <summary>
    /// Called after each successful connect. If a subscription is already marked active,
    /// StopListening runs first and the handler is then registered again.
    /// </summary>
    private void ListenToChatMessages()
    {
        if (_isListening == true)
        {
            StopListening();
        }

        _isListening = true;

        ClientManager.Instance.Client.On<ChatMessage>(NEW_MESSAGE_EVENT, (_err, msg) =>
        {
            // The error argument is ignored and null messages are dropped.
            if (msg != null)
            {
                UpdateMessage(msg, true);
            }
        });
    }

    /// <summary>
    /// Local state is reset before the server is told, and the server's reply is ignored. The
    /// ClientManager check matters because OnDestroy also calls this during teardown.
    /// </summary>
    public void Disconnect()
    {
        ResetChatConnection();
        
        if (ClientManager.Instance != null)
        {
            ClientManager.Instance.ChatService.Disconnect((ResponseError err, BaseResponseWrapper res) =>
            {
            });
        }
    }

    /// <summary>
    /// The guild id and response are cleared so the next Connect requests again. The message list
    /// is kept; ClearMessages empties it separately.
    /// </summary>
    public void ResetChatConnection()
    {
        _guildId = null;
        _connectionResponse = null;
        StopListening();
    }

    public void ClearMessages() {
        _messages.Clear();
    }
    /// <summary>
    /// On success the message length is reported to analytics and the returned message is merged
    /// through UpdateMessage without raising donation counters. The caller's callback always
    /// receives err, which is null on success.
    /// </summary>
    public void SendChatMessage(string message, Action<ResponseError> callback = null)
    {
        ClientManager.Instance.ChatService.SendMessage(message, (err, msg) =>
        {
            if (err == null)
            {
                AnalyticsManager.Instance.ReportChatEvent("guild", _guildId, message.Length);
                
                if(msg != null)
                {
                    UpdateMessage(msg);
                }
            }
            
            if (callback != null) {
                callback (err);
            }

            // Fizz chat event
            if (FizzManager.Instance.FizzClient != null && msg != null){
                FizzManager.Instance.FizzClient.Ingestion.CustomDimesion01 = msg.Room;
                FizzManager.Instance.FizzClient.Ingestion.CustomDimesion02 = msg.GuildStatus.ToString();                
                FizzManager.Instance.FizzClient.Ingestion.TextMessageSent(msg.Room, msg.Message, msg.From);
            }
        });
    }

    private void StopListening()
    {
        // The flag is cleared even when the client is already gone and Off cannot be called.
        _isListening = false;
        if(ClientManager.Instance != null && ClientManager.Instance.Client != null)
        {
            ClientManager.Instance.Client.Off(NEW_MESSAGE_EVENT);
        }
    }

    private void OnDestroy()
    {
        Disconnect();
    }
}
