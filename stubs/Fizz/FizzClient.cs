// Stand-in for the Fizz chat SDK (Fizz, Fizz.Chat, Fizz.Common, Fizz.Ingestion): channels live in this process; callbacks are queued and run by IFizzClient.Update() (the game calls it from a MonoBehaviour's Update).
using System;
using System.Collections.Generic;
using System.Linq;
using Fizz.Chat;
using Fizz.Ingestion;

namespace Fizz
{
    [Flags]
    public enum FizzServices { Chat = 1, Analytics = 2, All = Chat | Analytics }

    public class FizzException : Exception
    {
        public FizzException(int code, string reason) : base(reason)
        {
            Code = code;
            Reason = reason;
        }

        public int Code { get; }
        public string Reason { get; }
    }

    public interface IFizzClient
    {
        IFizzChatClient Chat { get; }
        IFizzIngestionClient Ingestion { get; }
        void Open(string userId, string locale, FizzServices services, Action<FizzException> callback);
        void Close(Action<FizzException> callback);
        void Update();
    }

    public class FizzClient : IFizzClient
    {
        readonly Queue<Action> _pending = new Queue<Action>();
        readonly InProcessChat _chat;
        readonly IngestionClient _ingestion = new IngestionClient();

        /// <summary>
        /// appId and appSecret are ignored and nothing connects to a server, whereas the Fizz SDK
        /// uses them to authenticate the app with the Fizz service.
        /// </summary>
        public FizzClient(string appId, string appSecret)
        {
            _chat = new InProcessChat(this);
        }

        public IFizzChatClient Chat => _chat;
        public IFizzIngestionClient Ingestion => _ingestion;
        internal string UserId { get; private set; }
        internal string Locale { get; private set; }
        internal bool IsOpen { get; private set; }
        internal bool ChatOpen => IsOpen && (Services & FizzServices.Chat) != 0;
        internal FizzServices Services { get; private set; }

        /// <summary>
        /// Open fails here only when the client is already open; the real client can also report
        /// connection or authentication errors.
        /// </summary>
        public void Open(string userId, string locale, FizzServices services, Action<FizzException> callback)
        {
            if (IsOpen)
            {
                Queue(() => callback?.Invoke(new FizzException(FizzError.InvalidState, "already_open")));
                return;
            }
            UserId = userId;
            Locale = locale;
            Services = services;
            IsOpen = true;
            Queue(() => callback?.Invoke(null));
            // The chat connection comes up after the open callback, so listeners attached in it see OnConnected(syncRequired: true).
            if ((services & FizzServices.Chat) != 0)
                Queue(() => _chat.Listener.OnConnected?.Invoke(true));
        }

        public void Close(Action<FizzException> callback)
        {
            if (IsOpen)
                _chat.Leave();
            IsOpen = false;
            Queue(() => callback?.Invoke(null));
        }

        /// <summary>Runs the callbacks queued since the last call, on the caller's (main) thread.</summary>
        public void Update()
        {
            int n = _pending.Count;
            while (n-- > 0 && _pending.Count > 0)
                _pending.Dequeue()();
        }

        internal void Queue(Action a) => _pending.Enqueue(a);
    }

    static class FizzError
    {
        public const int InvalidState = 1;
        public const int NotConnected = 2;
    }

    class IngestionClient : IFizzIngestionClient
    {
        public string BuildVersion { get; set; }
        public string CustomDimesion01 { get; set; }
        public string CustomDimesion02 { get; set; }
        // Analytics events go nowhere here (no Fizz backend).
        public void TextMessageSent(string channelId, string content, string senderNick) { }
        public void ProductPurchased(string productId, double amount, string currency, string receipt) { }
    }

    /// <summary>Every channel of the process: its history and the clients subscribed to it.</summary>
    class InProcessChat : IFizzChatClient
    {
        class ChannelState
        {
            public readonly List<FizzChannelMessage> History = new List<FizzChannelMessage>();
            public readonly HashSet<InProcessChat> Subscribers = new HashSet<InProcessChat>();
        }

        static readonly Dictionary<string, ChannelState> Channels = new Dictionary<string, ChannelState>();
        static long _lastId;

        readonly FizzClient _client;

        public InProcessChat(FizzClient client) { _client = client; }

        public IFizzChannelMessageListener Listener { get; } = new ChannelMessageListener();

        /// <summary>
        /// translate and filter are ignored, so bodies arrive exactly as sent, whereas the Fizz
        /// service can translate and moderate messages.
        /// </summary>
        public void Publish(string channel, string nick, string body, string data, bool translate, bool filter, bool persist, Action<FizzException> callback)
        {
            if (!Check(callback))
                return;
            var msg = new FizzChannelMessage(++_lastId, _client.UserId, nick, channel, body, data);
            ChannelState state = Get(channel);
            if (persist)
                state.History.Add(msg);
            foreach (InProcessChat sub in state.Subscribers)
                sub._client.Queue(() => sub.Listener.OnMessagePublished?.Invoke(msg));
            _client.Queue(() => callback?.Invoke(null));
        }

        public void QueryLatest(string channel, int count, Action<IList<FizzChannelMessage>, FizzException> callback)
        {
            if (!_client.ChatOpen)
            {
                _client.Queue(() => callback?.Invoke(null, new FizzException(FizzError.NotConnected, "not_connected")));
                return;
            }
            List<FizzChannelMessage> history = Get(channel).History;
            IList<FizzChannelMessage> latest = history.Skip(Math.Max(0, history.Count - count)).ToList();
            _client.Queue(() => callback?.Invoke(latest, null));
        }

        public void Subscribe(string channel, Action<FizzException> callback)
        {
            if (!Check(callback))
                return;
            Get(channel).Subscribers.Add(this);
            _client.Queue(() => callback?.Invoke(null));
        }

        public void Unsubscribe(string channel, Action<FizzException> callback)
        {
            if (!Check(callback))
                return;
            Get(channel).Subscribers.Remove(this);
            _client.Queue(() => callback?.Invoke(null));
        }

        internal void Leave()
        {
            foreach (ChannelState c in Channels.Values)
                c.Subscribers.Remove(this);
        }

        bool Check(Action<FizzException> callback)
        {
            if (_client.ChatOpen)
                return true;
            _client.Queue(() => callback?.Invoke(new FizzException(FizzError.NotConnected, "not_connected")));
            return false;
        }

        static ChannelState Get(string channel)
        {
            if (!Channels.TryGetValue(channel, out var state))
                Channels[channel] = state = new ChannelState();
            return state;
        }
    }

    class ChannelMessageListener : IFizzChannelMessageListener
    {
        public Action<bool> OnConnected { get; set; }
        public Action<FizzChannelMessage> OnMessagePublished { get; set; }
    }
}

namespace Fizz.Chat
{
    public class FizzChannelMessage
    {
        public FizzChannelMessage(long id, string from, string nick, string to, string body, string data)
        {
            Id = id;
            From = from;
            Nick = nick;
            To = to;
            Body = body;
            Data = data;
        }

        public long Id { get; }
        public string From { get; }
        public string Nick { get; }
        public string To { get; }
        public string Body { get; }
        public string Data { get; }
    }

    public interface IFizzChannelMessageListener
    {
        Action<bool> OnConnected { get; set; }
        Action<FizzChannelMessage> OnMessagePublished { get; set; }
    }

    public interface IFizzChatClient
    {
        IFizzChannelMessageListener Listener { get; }
        void Publish(string channel, string nick, string body, string data, bool translate, bool filter, bool persist, Action<FizzException> callback);
        void QueryLatest(string channel, int count, Action<IList<FizzChannelMessage>, FizzException> callback);
        void Subscribe(string channel, Action<FizzException> callback);
        void Unsubscribe(string channel, Action<FizzException> callback);
    }
}

namespace Fizz.Ingestion
{
    public interface IFizzIngestionClient
    {
        string BuildVersion { get; set; }
        string CustomDimesion01 { get; set; }
        string CustomDimesion02 { get; set; }
        void TextMessageSent(string channelId, string content, string senderNick);
        void ProductPurchased(string productId, double amount, string currency, string receipt);
    }
}

namespace Fizz.Common
{
    public static class FizzLogger
    {
        public static void E(object message) => UnityEngine.Debug.LogError("[Fizz] " + message);
    }
}
