/*
 * Renders a guild chat cell for a join request and lets a guild leader approve it. Init shows the
 * accept button only while the message's StatusCounter is zero and the local user is leader.
 * OnClickAccept hides the button, shows a throbber and calls ApproveUser with the message
 * timestamp. On success it copies the returned message into the held one and re-runs Init.
 */
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Service;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using UnityEngine;

namespace UI
{
	public class ChatCellJoinRequestController : ChatCellBaseController
	{
		public ButtonBaseController RejectButton;
		public ButtonBaseController AcceptButton;

		public override void Init(ChatMessage message)
		{
			base.Init(message);
			// Both conditions must hold; a nonzero StatusCounter or any non-leader status hides
			// the button.
			AcceptButton.gameObject.SetActive(_message.StatusCounter == 0 && ClientManager.Instance.UserStat.GuildUserStatus == GuildUserStatus.LEADER);
		}

		public void OnClickReject()
		{
		}

		public void OnClickAccept()
		{
			// Only available to leaders.
			if (ClientManager.Instance.UserStat.GuildUserStatus != GuildUserStatus.LEADER)
			{
				return;
			}
			AcceptButton.gameObject.SetActive(false);
			WindowsManager.ShowThrobber("default_throbber", true);
			ClientManager.Instance.GuildService.ApproveUser(_message.Timestamp, delegate(ResponseError err, ChatMessage msg)
			{
				WindowsManager.HideThrobber("default_throbber", true);
				// Any non-null error shows this same localized alert, and the accept button,
				// hidden before the call, stays hidden.
				if (err != null)
				{
					Alert.Config config = new Alert.Config
					{
						Title = LocalizationManager.Instance.Localize("ID_20_GUILDS_ALREADY_IN_GUILD_HEADER"),
						Message = LocalizationManager.Instance.Localize("ID_ERROR_USER_ALREADY_IN_GUILD"),
						UILayer = UILayer.POPUP
					};
					Alert.Show(config);
				}
				else if (msg != null)
				{
					// The held message is updated in place before Init re-evaluates the button
					// from the returned message.
					_message.CopyMessage(msg);
					this.Init(msg);
				}
				return;
			});
        }
    }
}
