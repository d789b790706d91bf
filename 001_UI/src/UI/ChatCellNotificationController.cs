/*
 * Shows a guild event notice in a chat cell: after base setup, Init picks background color and
 * localized text by message type, with the positive color for joins and the negative color for
 * leaves and kicks.
 */
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Service;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	
	public class ChatCellNotificationController : ChatCellBaseController
	{
		public Image Background;
		public Color PositiveColor;
		public Color NegativeColor;
	
		public override void Init(ChatMessage message)
		{
			// Runs first; the type checks below read _message, and types other than the three
			// handled leave Background and Message untouched.
			base.Init(message);

			// Set text in the content based on the message type.
			if (_message.MessageType == GuildMessageTypes.JOINED_GUILD)
			{
				Background.color = PositiveColor;
				Message.text = LocalizationManager.Instance.Localize("ID_20_GUILDS_JOINEDGUILD");
			}
			else if (_message.MessageType == GuildMessageTypes.LEFT_GUILD)
			{
				Background.color = NegativeColor;
				Message.text = LocalizationManager.Instance.Localize("ID_20_GUILDS_LEFTGUILD");
			}
			else if (_message.MessageType == GuildMessageTypes.USER_KICKED)
			{
				Background.color = NegativeColor;
				Message.text = LocalizationManager.Instance.Localize("ID_20_GUILDS_KICKEDBYGUILD");
				// Only kicks write Name, and only when a payload exists; otherwise Name is not
				// changed here.
				if (_message.Payload != null)
				{
					Name.text = _message.Payload.TargetId;
				}
			}
		}
	}
}
