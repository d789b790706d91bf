/*
 * Fills the shared text fields of a chat row from a ChatMessage and keeps the message in _message
 * for subclasses; each field is optional and skipped when not assigned.
 */
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class ChatCellBaseController : MonoBehaviour
	{
		public TextController Name;

		public TextController Message;

		public TMPro.TextMeshProUGUI Time;

		public TMPro.TextMeshProUGUI Status;

		protected ChatMessage _message;

		public virtual void Init(ChatMessage message)
		{
			_message = message;
			if (Name != null && message.From != null)
			{
				// The sender is matched against the current user's nickname, the same test the
				// subclasses use to detect the user's own messages.
				if (message.From.Equals(ClientManager.Instance.User.Nickname))
				{
					Name.text = LocalizationManager.Instance.Localize("ID_GLOBAL_YOU");
				}
				else
				{
					Name.text = message.From;
				}
			}
			if (Message != null)
			{
				Message.text = message.Message;
			}
			if (Time != null)
			{
				Time.text = message.GetTimestampText();
			}
			if (Status != null)
			{
				Status.text = GuildsHelper.GetLocalizedGuildUserStatus(message.GuildStatus);
			}
		}
	}
}
