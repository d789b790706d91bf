/*
 * Chat row for a guild friendly-battle challenge. Refresh derives the status text and whether the
 * battle button shows from the message's StatusCounter (0 open, 1 accepted, -1 cancelled, judging
 * by the text keys each case shows), its payload and its expiry time. Refresh runs on Init,
 * whenever ON_GUILD_FRIENDLY_BATTLE_MESSAGE is broadcast while the cell is enabled, and from
 * CheckTimeout once an open challenge stops being open. AcceptBattle opens a character picker and
 * sends the acceptance for this message.
 */
using System.Collections;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
	public class ChatCellBattleController : ChatCellBaseController
	{
		public TMPro.TextMeshProUGUI TrophyCount;

		public ButtonBaseController BattleButton;

		public TMPro.TextMeshProUGUI StatusText;

		private void OnEnable()
		{
			GameEventsManager.Instance.RegisterListener("ON_GUILD_FRIENDLY_BATTLE_MESSAGE", Refresh);
		}

		private void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener("ON_GUILD_FRIENDLY_BATTLE_MESSAGE", Refresh);
		}

		public override void Init(ChatMessage message)
		{
			base.Init(message);
			StopCoroutine(CheckTimeout());
			Refresh();
		}

		public void AcceptBattle()
		{
			GameObject gameObject = WindowsManager.Instance.OpenWindow("UI/20.0_Guilds/20.4.2_FriendlyBattleCharacterSelect");
			SelectCharacterPopupController component = gameObject.GetComponent<SelectCharacterPopupController>();
			if (component != null)
			{
				component.Init(delegate(Character character)
				{
					WindowsManager.ShowThrobber();
					// The message timestamp identifies the challenge. On success the chosen
					// character becomes selected and its ID is saved to PlayerPrefs before the
					// match response is passed on; on error only the throbber is hidden.
					ClientManager.Instance.GuildService.FriendlyAccept(character.ID, _message.Timestamp, delegate(MatchFoundResponse res, ResponseError err)
					{
						WindowsManager.HideThrobber();
						if (err == null)
						{
							CharacterManager.Instance.SelectCharacterById(character.ID);
							PlayerPrefs.SetString("PVP_SELECTED_CHARACTER_PREFS_KEY", CharacterManager.Instance.SelectedCharacter.ID);
							PlayerPrefs.Save();
							GuildMainController.OnFriendlyMatchResponse(res);
						}
					});
				});
			}
		}

		/// <summary>
		/// Timestamp is in milliseconds and is divided to seconds before the timeout is added, e.g.
		/// 1,000,000 ms with a 300 s timeout stays open while UTC time is at most 1300. Polls once
		/// a second while the status is 0, then refreshes once.
		/// </summary>
		private IEnumerator CheckTimeout()
		{
			while (_message.StatusCounter == 0 && _message.Timestamp / 1000 + GamedataManager.Instance.Gamedata.Constants.GetPVPFriendlyBattleTimeout() >= ClientManager.Instance.GetUTCTime())
			{
				yield return new WaitForSeconds(1f);
			}
			Refresh();
		}

		private void Refresh()
		{
			if (_message.Payload != null)
			{
				TrophyCount.text = _message.Payload.UserTrophies.ToString();
			}
			// Cleared first, so text and button state left over from an earlier Refresh don't
			// survive a status change.
			StatusText.text = string.Empty;
			BattleButton.gameObject.SetActive(false);
			// The sender never sees the button; for them only the status text changes.
			if (_message.From.Equals(ClientManager.Instance.User.Nickname))
			{
				BattleButton.gameObject.SetActive(false);
				if (_message.StatusCounter == 1 && _message.Payload != null)
				{
					StatusText.text = LocalizationManager.Instance.Localize("ID_20_GUILDS_FRIENDLYBATTLE_ACCEPTED") + " " + _message.Payload.TargetId;
				}
				else if (_message.StatusCounter == -1)
				{
					StatusText.text = LocalizationManager.Instance.Localize("ID_20_GUILDS_FRIENDLYBATTLE_CANCELLED");
				}
				else if (_message.StatusCounter == 0)
				{
					if (_message.Timestamp / 1000 + GamedataManager.Instance.Gamedata.Constants.GetPVPFriendlyBattleTimeout() < ClientManager.Instance.GetUTCTime())
					{
						StatusText.text = LocalizationManager.Instance.Localize("ID_20_GUILDS_FRIENDLYBATTLE_EXPIRED");
					}
					else
					{
						StatusText.text = LocalizationManager.Instance.Localize("ID_20_GUILDS_FRIENDLYBATTLE_WAITINGFOROPPONENT");
						StartCoroutine(CheckTimeout());
					}
				}
			}
			else
			{
				// For other users, status 0 with a target already set counts as accepted;
				// otherwise an open, unexpired challenge shows the button and starts the timeout
				// watch.
				switch (_message.StatusCounter)
				{
				case 0:
					if (_message.Payload != null && !string.IsNullOrEmpty(_message.Payload.TargetId))
					{
						SetStateAccepted();
						break;
					}
					if (_message.Timestamp / 1000 + GamedataManager.Instance.Gamedata.Constants.GetPVPFriendlyBattleTimeout() < ClientManager.Instance.GetUTCTime())
					{
						StatusText.text = LocalizationManager.Instance.Localize("ID_20_GUILDS_FRIENDLYBATTLE_EXPIRED");
						BattleButton.gameObject.SetActive(false);
						break;
					}
					StartCoroutine(CheckTimeout());
					BattleButton.gameObject.SetActive(true);
					break;
				case 1:
					SetStateAccepted();
					break;
				case -1:
					BattleButton.gameObject.SetActive(false);
					StatusText.text = LocalizationManager.Instance.Localize("ID_20_GUILDS_FRIENDLYBATTLE_CANCELLED");
					break;
				// Any other counter value hides the button and logs the value.
				default:
					BattleButton.gameObject.SetActive(false);
					Debug.LogError("Unknown status counter for message: " + _message.StatusCounter);
					break;
				}
			}
		}

		/// <summary>
		/// Without a payload the status text stays empty from Refresh's reset.
		/// </summary>
		private void SetStateAccepted()
		{
			BattleButton.gameObject.SetActive(false);
			if (_message.Payload != null)
			{
				StatusText.text = LocalizationManager.Instance.Localize("ID_20_GUILDS_FRIENDLYBATTLE_ACCEPTED") + " " + _message.Payload.TargetId;
			}
		}
	}
}
