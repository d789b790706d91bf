/*
 * Models one chat room as a message store. FizzChannel keeps up to 300 messages ordered by message
 * id, subscribes to its room and loads history as soon as it is built, and raises its own
 * FizzChannelUpdated and FizzManager.ChannelUpdated when its messages change. It relies on
 * FizzManager.Instance for the client and for the user id in private room ids. FizzChannelComparer
 * orders channels by their room SortOrder.
 */
using Fizz;
using System.Collections.Generic;
using System.Linq;
using Fizz.Chat;
using System;
using UnityEngine;
using BELNEZA.Client;

namespace Fizz
{
    /// <summary>
    /// Orders message ids ascending for the SortedList.
    /// </summary>
    class FizzChannelMessageComparer : IComparer<long>
    {
        public int Compare(long lhs, long rhs)
        {
            return lhs.CompareTo(rhs);
        }
    }

    public class FizzChannel : IFizzChannel
    {
        private const int MAX_MESSAGE_COUNT = 300;

        private BELNEZA.Client.Gamedata.ChatRoomsData data;
        private SortedList<long, FizzChannelMessage> _messageList = new SortedList<long, FizzChannelMessage>(new FizzChannelMessageComparer());
        private bool _cached = false;
        private bool _banned = false;
        private IList<FizzChannelMessage> cachedMessageList;

        public FizzChannel(BELNEZA.Client.Gamedata.ChatRoomsData roomData)
        {
            this.data = roomData;
            SubscribeAndFetchHistory();
        }

        /// <summary>
        /// Private rooms (IsPrivate 1) get the user id appended, so each user has their own
        /// channel: room "help" for user "u7" gives "help_u7". The id is recomputed from Data on
        /// every read.
        /// </summary>
        public string Id { get { 
                return data.Id + ((data.IsPrivate == 1) ? "_" + ClientManager.Instance.User.Id : string.Empty); } }

        public BELNEZA.Client.Gamedata.ChatRoomsData Data { get { return this.data; } }
        public System.Action FizzChannelUpdated { get; set; }

        /// <summary>
        /// The view is re-read from _messageList after any add or reset, since both clear _cached.
        /// </summary>
        public IList<FizzChannelMessage> ChannelMessages
        {
            get
            {
                if (!_cached)
                {
                    cachedMessageList = _messageList.Values;
                    _cached = true;
                }
                return cachedMessageList;
            }
        }

        /// <summary>
        /// The message with the highest id, since the list is ordered ascending.
        /// </summary>
        public FizzChannelMessage LastMessage { get { return _messageList.LastOrDefault().Value; } }

        public bool IsBanned { get { return _banned; } }

        public void AddMessage(FizzChannelMessage message, bool notify = true)
        {
            // A message already held under its id is ignored and raises no events, so overlapping
            // history fetches and live messages do not duplicate.
            if (_messageList.ContainsKey(message.Id))
            {
                return;
            }

            _cached = false;
            // The oldest entry is evicted before adding, even when the new message has a lower id
            // than every kept one; that message then becomes the first entry.
            if (_messageList.Count >= MAX_MESSAGE_COUNT)
            {
                _messageList.RemoveAt(0); // Don't need to keep all the chat Logs.
            }

            _messageList.Add(message.Id, message);
            if (notify && FizzChannelUpdated != null)
            {
                FizzChannelUpdated();
            }
            if (notify && BELNEZA.Client.FizzManager.Instance.ChannelUpdated != null)
            {
                BELNEZA.Client.FizzManager.Instance.ChannelUpdated(this.Id);
            }
        }

        /// <summary>
        /// Per-message events are suppressed, and the two update events fire once at the end, even
        /// for an empty list.
        /// </summary>
        public void AddMessages(IList<FizzChannelMessage> messages)
        {
            foreach (var message in messages)
            {
                AddMessage(message, false);
            }

            if (FizzChannelUpdated != null)
            {
                FizzChannelUpdated();
            }
            if (BELNEZA.Client.FizzManager.Instance.ChannelUpdated != null)
            {
                BELNEZA.Client.FizzManager.Instance.ChannelUpdated(this.Id);
            }
        }

        /// <summary>
        /// Also clears the banned flag; a later "forbidden" reply sets it again.
        /// </summary>
        public void Reset()
        {
            _messageList.Clear();
            _cached = false;
            _banned = false;
        }

        /// <summary>
        /// Does nothing if the client is not open yet. A "forbidden" reason on either the subscribe
        /// or the history query marks the channel banned. On success, the latest FetchHistoryCount
        /// messages replace whatever the channel held.
        /// </summary>
        public void SubscribeAndFetchHistory()
        {
            if (BELNEZA.Client.FizzManager.Instance.FizzClient != null)
                BELNEZA.Client.FizzManager.Instance.FizzClient.Chat.Subscribe(Id, (FizzException ex) =>
                {
                    if(ex != null)
                    {
                        Debug.LogError("@@@ Unable to subscribe channel " + Id + " ex "+ ex.Message + ", " + ex.Code);
				        if (!String.IsNullOrEmpty(ex.Reason) && ex.Reason.Equals("forbidden"))
				        {
					        _banned = true;
				        }
                    }
                    else
				    {
                        Debug.Log("Subscribed channel " + Id);

                        BELNEZA.Client.FizzManager.Instance.FizzClient.Chat.QueryLatest(Id, Data.FetchHistoryCount, (IList<FizzChannelMessage> msgs, FizzException qEx) => {
						
						if (qEx == null)
						{
                            Debug.Log("Subscribed QueryLatest " + Id + " count " + msgs.Count);
							Reset();
							AddMessages(msgs);
						}
						else if (!String.IsNullOrEmpty(qEx.Reason) && qEx.Reason.Equals("forbidden"))
						{
							_banned = true;
						}
					});
				}
                    
                });
        }

        /// <summary>
        /// Only logs the outcome; the stored messages and the banned flag are left as they are.
        /// </summary>
        public void UnSubscribe()
        {
            if (BELNEZA.Client.FizzManager.Instance.FizzClient != null)
                BELNEZA.Client.FizzManager.Instance.FizzClient.Chat.Unsubscribe(Id, (FizzException ex) =>
                {
                    if (ex != null)
                    {
                        Debug.LogError("@@@ Unable to unsubscribe channel " + Id + " ex " + ex.Message + ", " + ex.Code);
                    }
                    else
                    {
                        Debug.Log("@@@ Unsubscribed channel " + Id);
                    }
                });
        }
    }

    class FizzChannelComparer : IComparer<FizzChannel>
    {
        /// <summary>
        /// Ascending SortOrder; used to order FizzManager's channel list.
        /// </summary>
        public int Compare(FizzChannel lhs, FizzChannel rhs)
        {
            return lhs.Data.SortOrder.CompareTo(rhs.Data.SortOrder);
        }
    }
}
