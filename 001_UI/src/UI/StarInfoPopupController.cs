/*
 * Explains how to earn a campaign node's star and lets the player replay its intro and outro
 * dialogue. Init fills the title, the turn requirement and the health requirement as a percentage.
 * It starts a reset timer when the node's free drop isn't available. The dialogue buttons are
 * enabled only for a completed node and hidden when their dialogue ID is empty. The click handlers
 * look up the dialogue sequence and pass it to the dialog manager.
 */
namespace UI
{
	using System.Collections.Generic;
	using DG.Tweening;
	using Dialogs;
	using BELNEZA.Keystone.UI;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;
	using BELNEZA.Client.Model;

	public class StarInfoPopupController : WindowController
	{
		[SerializeField] public TextMeshProUGUI Title;
		[SerializeField] public TextMeshProUGUI TurnsReqText;
		[SerializeField] public TextMeshProUGUI HealthReqText;
		[SerializeField] public TimerWidgetController ResetTimer;
		[SerializeField] public ButtonBaseController IntroButton;
		[SerializeField] public ButtonBaseController OutroButton;

		private BELNEZA.Client.Gamedata.CampaignData _campaignData;

		public void Init(BELNEZA.Client.Gamedata.CampaignData data, Node node)
		{
			_campaignData = data;

			Title.text = LocalizationManager.Instance.Localize(data.FriendlyName);
			TurnsReqText.text = string.Format(LocalizationManager.Instance.Localize("ID_2_2_5_STARDESCRIPTION_02"), data.TurnReqForStar);
			// The fraction is scaled and truncated toward zero, so 0.5 shows 50 and 0.755 shows
			// 75.
			int percentReq = (int)(data.HealthReqForStar * 100);
			HealthReqText.text = string.Format(LocalizationManager.Instance.Localize("ID_2_2_5_STARDESCRIPTION_03"), percentReq);

			if(!node.IsFreeDropAvailable())
			{
				// The timer counts down to node.ExpiresAt and hides itself when it finishes.
				ResetTimer.Init(node.ExpiresAt, () =>
				{
					ResetTimer.gameObject.SetActive(false);
				},false);
			}
			else
			{
				ResetTimer.gameObject.SetActive(false);
			}

			// Completion sets only whether the buttons are enabled; their visibility is set
			// separately below.
			if(node.IsCompleted())
			{
				IntroButton.SetState(ButtonState.IDLE);
				OutroButton.SetState(ButtonState.IDLE);
			}
			else
			{
				IntroButton.SetState(ButtonState.DISABLED);
				OutroButton.SetState(ButtonState.DISABLED);
			}

			IntroButton.gameObject.SetActive(!string.IsNullOrEmpty(data.DialogIntro));
			OutroButton.gameObject.SetActive(!string.IsNullOrEmpty(data.DialogOutro));
		}

		public void OnClickIntro()
		{
			// This repeats the check that hid the button, so a call with no intro does nothing.
			if(!string.IsNullOrEmpty(_campaignData.DialogIntro))
			{
				List<BELNEZA.Client.Gamedata.DialogueData> dialogueSequence = BELNEZA.Client.GamedataManager.Instance.Gamedata.Dialogue.GetDialogueSequence(_campaignData.DialogIntro);
				DialogManager.Instance.ShowDialogs(dialogueSequence);
			}
		}

		public void OnClickOutro()
		{
			// Same as the intro: an empty outro ID makes the call do nothing.
			if(!string.IsNullOrEmpty(_campaignData.DialogOutro))
			{
				List<BELNEZA.Client.Gamedata.DialogueData> dialogueSequence = BELNEZA.Client.GamedataManager.Instance.Gamedata.Dialogue.GetDialogueSequence(_campaignData.DialogOutro);
				DialogManager.Instance.ShowDialogs(dialogueSequence);
			}
		}
	}
}
