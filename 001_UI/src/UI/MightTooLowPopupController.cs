/*
 * Warns that the selected character's might is below a recommended value and offers to fight
 * anyway or switch to another mode. Init fills the fight label with the energy cost, the
 * recommended might and the selected character's display. Each recommendation button builds a
 * config for book, main or campaign mode. SetModeAndSetUpCampaign records which mode to return to
 * and closes the popup once the switch completes.
 */
namespace UI
{
	using BELNEZA.Client;
	using BELNEZA.Client.Gamedata;
	using BELNEZA.Keystone.UI;
	using RESOLUTIONAPPECT = BELNEZA.Keystone.UI.ScreenRatio;
	using TMPro;
	using UnityEngine;

	public class MightTooLowPopupController : WindowController
	{
		[UnityEngine.SerializeField] public CharacterDisplayInfoController CharacterDisplayController;
		[UnityEngine.SerializeField] public TextMeshProUGUI RecommendedMight;
		[UnityEngine.SerializeField] public TextMeshProUGUI FightText;

		private CampaignData _campaignData;
		private System.Action _onClickFight;

		public void Init(CampaignData campaignData, int recommendedMight, System.Action onClickFight)
		{
			_campaignData = campaignData;
			_onClickFight = onClickFight;

			if(FightText != null)
			{
				// The energy cost fills the localized pattern, which follows an inline currency
				// sprite tag.
				FightText.text = "<sprite=\"currency\" index=1>" + string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_FIGHT"), campaignData.EnergyRequired);
			}

			if(RecommendedMight != null)
			{
				RecommendedMight.text = recommendedMight.ToString();
			}

			if(CharacterDisplayController != null)
			{
				CharacterDisplayController.Init(CharacterManager.Instance.SelectedCharacter, null);
			}
		}

		public void OnClickFight()
		{
			// Requires a non-null callback from Init.
			_onClickFight();
		}
#region Recommendations

		public void OnClickAbilities()
		{
			BookMode.Config modeData = new BookMode.Config();

			RESOLUTIONAPPECT currentResolutionRatio = WindowsManager.Instance.GetScreenRatio();
			// Only an exact 16:9 ratio uses the standard loadout prefab, and every other ratio
			// gets the "43" variant.
			if(currentResolutionRatio == RESOLUTIONAPPECT.RATIO_16_9)
			{
				modeData.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout";
			}
			else
			{
				modeData.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout43";
			}

			SetModeAndSetUpCampaign(GameModeManager.GameModeType.BookMode, modeData);
		}

		public void OnClickGacha()
		{
			MainMode.Config modeData = new MainMode.Config();
			modeData.OpenGacha = true;

			SetModeAndSetUpCampaign(GameModeManager.GameModeType.MainMode, modeData);
		}

		public void OnClickCampaign()
		{
			CampaignMode.Config modeData = new CampaignMode.Config();

			SetModeAndSetUpCampaign(GameModeManager.GameModeType.CampaignMode, modeData);
		}

		private void SetModeAndSetUpCampaign(GameModeManager.GameModeType modeType, BaseModeConfig modeData)
		{
			// Inside campaign mode, the return data is rebuilt from this popup's campaign so that
			// going back reopens the same campaign, chapter and difficulty.
			if(GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.CampaignMode)
			{
				// If we're already on campaign mode, set up the previous mode data as one that will go back to the proper campaign
				modeData.PrevModeType = GameModeManager.GameModeType.CampaignMode;
				CampaignMode.Config campaignModeData = new CampaignMode.Config();
				campaignModeData.CampaignToOpen = _campaignData.ID;
				campaignModeData.ChapterToLoad = _campaignData.Chapter;
				campaignModeData.DifficultyToLoad = _campaignData.Difficulty;
				modeData.PrevModeData = campaignModeData;
			}
			else
			{
				// ...Otherwise set it up like normal
				modeData.PrevModeType = GameModeManager.Instance.CurrentModeType;
				modeData.PrevModeData = GameModeManager.Instance.CurrentModeData;
			}

			// The popup closes only in SetMode's completion callback.
			GameModeManager.Instance.SetMode(modeType, modeData, () =>
			{
				Close();
			});
		}
#endregion
	}
}
