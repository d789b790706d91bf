/*
 * Keeps FizzChannel objects by id and fills them from the chat client. The latest five messages
 * are fetched when a channel is first added, and again for every stored channel after a connect
 * that needs a sync, and each published message is appended to its channel. The constructor hooks
 * both chat listener events, so the client's Chat must already exist.
 */
using Fizz;
using UnityEngine;
using System.Collections.Generic;
using Fizz.Common;
using Fizz.Chat;

namespace Fizz
{
    public class FizzChannelRepository : IRepository<FizzChannel>
    {
        private IFizzClient fizzClient;
        private Dictionary<string, IFizzChannel> _channels = new Dictionary<string, IFizzChannel>();

        public FizzChannelRepository(IFizzClient fizzClient)
        {
            this.fizzClient = fizzClient;
            Debug.Log("@@@ FizzChannelRepository HandleFizzConnected ");
            this.fizzClient.Chat.Listener.OnConnected += HandleFizzConnected;
            Debug.Log("@@@ FizzChannelRepository HandleMessagesPublished");
            this.fizzClient.Chat.Listener.OnMessagePublished += this.HandleMessagesPublished;
        }

        public void Add(FizzChannel entity)
        {
            // A second Add with the same id is ignored and fetches nothing.
            if (!_channels.ContainsKey(entity.Id))
            {
                _channels.Add(entity.Id, entity);
                // Replaces the channel's messages with the latest 5; on an error they are kept.
                fizzClient.Chat.QueryLatest(entity.Id, 5, (IList<FizzChannelMessage> msgs, FizzException ex) => {
                    if (ex != null)
                    {
                        Debug.LogError("FizzChannelRepository QueryLatest failed for " + entity.Id + ": " + ex);
                        return;
                    }
                    // FizzChannel's constructor also replaces its messages with its own history
                    // fetch, so whichever of the two replies arrives later sets the contents.
                    entity.Reset();
                    entity.AddMessages(msgs);
                });
            }
        }

        public void Delete(FizzChannel entity)
        {
            if (_channels.ContainsKey(entity.Id))
            {
                _channels.Remove(entity.Id);
            }
        }

        /// <summary>
        /// Replaces the stored object for an existing id without fetching anything; unlike Add, it
        /// ignores unknown ids.
        /// </summary>
        public void Edit(FizzChannel entity)
        {
            if (_channels.ContainsKey(entity.Id))
            {
                _channels[entity.Id] = entity;
            }
        }

        /// <summary>
        /// Every stored value comes from Add or Edit as a FizzChannel, so the as cast yields the
        /// channel; unknown ids give null.
        /// </summary>
        public FizzChannel GetById(string id)
        {
            if (_channels.ContainsKey(id))
            {
                return _channels[id] as FizzChannel;
            }
            return null;
        }

        public IEnumerable<FizzChannel> List()
        {
            return null;
        }

        /// <summary>
        /// Each channel is reset and refilled on its own when its query returns, and a failed query
        /// leaves that channel's messages as they were.
        /// </summary>
        private void HandleFizzConnected(bool syncRequired)
        {
            if (syncRequired)
            {
                foreach (var pair in _channels)
                {
                    fizzClient.Chat.QueryLatest(pair.Key, 5, (IList<FizzChannelMessage> msgs, FizzException ex) => {
                        if (ex != null)
                        {
                            Debug.LogError("FizzChannelRepository QueryLatest failed for " + pair.Key + ": " + ex);
                            return;
                        }
                        (pair.Value as FizzChannel).Reset();
                        (pair.Value as FizzChannel).AddMessages(msgs);
                    });
                }
            }
        }

        void HandleMessagesPublished(FizzChannelMessage msg)
        {
            Debug.Log("@@@ HandleMessagesPublished " + msg.Body);
            if (_channels.ContainsKey(msg.To))
            {
                (_channels[msg.To] as FizzChannel).AddMessage(msg);
            }
        }
    }
}
