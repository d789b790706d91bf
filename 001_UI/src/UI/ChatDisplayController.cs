using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Client.Service;
using System.Collections.Generic;

namespace UI
{
	/// <summary>
	/// This Class controls the UI for ChatScreen, including Input of a new
	/// Message, and Display of All Messages from Server.
	/// </summary>
	public class ChatDisplayController : MonoBehaviour, IScrollViewDelegate
	{
		public ScrollView MessagesList;
		public TextInputWidgetController MessageInput;
		public TextInputWidgetController PCMessageInput;
		
		private Guild _guild;
		List<ChatMessage> _chatMessages = new List<ChatMessage>();
		/// <summary>
		/// True while no connect request is outstanding, so OnDisable knows whether it must remove
		/// the throbber that Init showed.
		/// </summary>
		private bool _serverDone = true;

		private void Awake()
		{
			MessagesList.Delegate = this;
			MessageInput.RegisterOnEndEdit(this.OnEndEditMessage);
            // The mobile and PC inputs take their length limits from separate gamedata constants.
            MessageInput.SetMaxText(GamedataManager.Instance.Gamedata.Constants.GetMaxChatMessageLength());
			PCMessageInput.SetMaxText(GamedataManager.Instance.Gamedata.Constants.GetFBMaxChatMessageLength());
		}

		/// <summary>
		/// We will ask server for chat history of the Guild.
		/// </summary>
		public void Init(Guild guild)
		{
			_guild = guild;
			WindowsManager.ShowThrobber("default_throbber", false);
			// Cleared before Connect, so if the screen closes before the connection completes the
			// throbber is still taken down.
			_serverDone = false;
			// OnConnect may be called here and also by the ON_CHAT_CONNECTED event; both do the
			// same refresh, so running it twice is harmless.
			ChatManager.Instance.Connect(this.OnConnect);
		}

		public void EditMessage()
		{
			MessageInput.FocusOnInputField();
		}

		/// <summary>
		/// Sends the PC message.
		/// </summary>
		public void SendPCMessage()
		{
			// Make sure the message is valid.
			var message = PCMessageInput.GetCurrentText();
			if (string.IsNullOrEmpty(message))
			{
				return;
			}

			// Send the message to the server.
			WindowsManager.ShowThrobber("default_throbber", true);
			ChatManager.Instance.SendChatMessage(message, delegate(ResponseError err)
			{
				WindowsManager.HideThrobber("default_throbber", true);
				if (err == null)
				{
					PCMessageInput.ClearText();
				}
				// Otherwise, we just won't clear out the input field so that he player
				// can resend if he wants.
				return;
			});
		}

        /// <summary>
		/// After we get chat data from Server, we will update the display list for it.
		/// </summary>
		private void OnConnect()
		{
			WindowsManager.HideThrobber("default_throbber", false);
			_serverDone = true;
            // Holds the manager's list itself rather than a copy, so the cell count always follows
            // that list.
            _chatMessages = ChatManager.Instance.Messages;
			RefreshMessages();
		}

		private void RefreshMessages()
		{
			// SetDirty asks the list to call CellCount and SetCell again; then it scrolls to the
			// newest message. An empty list is not scrolled, since index -1 would be invalid.
			MessagesList.SetDirty();
			if (_chatMessages.Count > 0)
			{
				MessagesList.ScrollToIndex(_chatMessages.Count - 1, true);
			}
		}

		private void OnMessage()
		{
			_chatMessages = ChatManager.Instance.Messages;
			RefreshMessages();
		}
		
		/// <summary>
		/// Sends a message to the server when the user enters input in the message box.
		/// </summary>
		private void OnEndEditMessage()
		{
			// Make sure the message is valid.
			var message = MessageInput.GetCurrentText();
			if (string.IsNullOrEmpty(message))
			{
				return;
			}

			// Send the message to the server.
			WindowsManager.ShowThrobber("default_throbber", true);
            ChatManager.Instance.SendChatMessage(message, delegate(ResponseError err)
            {
                WindowsManager.HideThrobber("default_throbber", true);
                if (err == null)
                {
                    MessageInput.ClearText();
                }
                // Otherwise, we just won't clear out the input field so that he player
                // can resend if he wants.
                return;
            });
        }
		
		/// <summary>
		/// Register listener.
		/// </summary>
		private void OnEnable()
		{
            // Listeners are added on enable and removed on disable, so a hidden chat screen does
            // not refresh itself.
            GameEventsManager.Instance.RegisterListener("ON_CHAT_CONNECTED", this.OnConnect);
			// Register the guild message listener.
            GameEventsManager.Instance.RegisterListener("GUILD_MESSAGE_RECEIVED", this.OnMessage);
		}
		
		/// <summary>
		/// Unregister listener.
		/// </summary>
		private void OnDisable()
		{
            GameEventsManager.Instance.UnregisterListener("GUILD_MESSAGE_RECEIVED", this.OnMessage);
            GameEventsManager.Instance.UnregisterListener("ON_CHAT_CONNECTED", this.OnConnect);
			if (!_serverDone)
			{
				// Hides a throbber left behind if the screen is disabled while still connecting.
				WindowsManager.HideThrobber("default_throbber", false);
			}
		}
		
		public int CellCount()
		{
			return _chatMessages.Count;
		}
		
		public string GetCellPath(int index)
		{
			// Every message uses the same wrapper cell; ChatMessageCellController picks the bubble
			// prefab for each message type.
			return "UI/20.0_Guilds/ChatCells/ChatMessageCell";
		}
		
		public void SetCell(int index, ScrollViewCell cell)
		{
			ChatMessageCellController controller = cell.GetComponent<ChatMessageCellController>();
			controller.Init(_chatMessages[index]);
		}
	}
}
