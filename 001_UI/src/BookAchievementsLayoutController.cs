/*
 * Drives an achievement page in the book. Display reorders the given achievements with completed
 * ones first and gives that order to the scroll view, which calls back into CellCount, GetCellPath
 * and SetCell to build the rows. ShowDetails fills the detail panel and the action button for one
 * achievement and keeps the row highlights in step with the selection. OnPressGo acts on that
 * selection: it either claims a completed reward through the achievement service or switches to
 * the game mode named by the achievement's Scene. Init must run before Display so the delegate,
 * cell path and HUD controller are in place.
 */
using System.Collections.Generic;
using UnityEngine;
using BELNEZA;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using TMPro;
using UI;

/// <summary>
/// As the scroll view's delegate, it makes the row count and row contents come from _dataList.
/// </summary>
public class BookAchievementsLayoutController : BookLayoutBaseController, IScrollViewDelegate
{
    public ScrollView ScrollView = null;
    public TextMeshProUGUI Title = null;
    public TextMeshProUGUI Progress = null;
    public TextMeshProUGUI Description = null;
    public TextMeshProUGUI Quote = null;
    public AchievementsScrollViewController RewardsScrollView = null;
    public ButtonBaseController GoButton = null;
    public TextMeshProUGUI ButtonLabel = null;
    public GameObject ButtonGoBackground = null;
    public GameObject ButtonClaimBackground = null;
    public TimerWidgetController DailyTimerWidget = null;
    public FXUIOriginController FXOrigin = null;

    public List<TextMeshProUGUI> TypeHeaders = new List<TextMeshProUGUI>();

    public GameObject[] HideWhenNoQuests = null;
    public GameObject[] ShowWhenNoQuests = null;


    private QuestsHudController _hudController = null;
    private string _cellPath = null;
    /// <summary>
    /// Holds the display order built by Display, and SetCell reads it by index, so row i shows
    /// _dataList[i].
    /// </summary>
    private List<Achievement> _dataList = new List<Achievement>();
    /// <summary>
    /// The gamedata definition (title, rewards, scene, conditions) is looked up by the
    /// achievement's ID. _selectedAchievement is the player's record, which holds Completed and
    /// Claimed.
    /// </summary>
    private AchievementData _selected = null;
    private Achievement _selectedAchievement = null;
    private Quest _quest = null;
    /// <summary>
    /// Every distinct row controller the scroll view has passed to SetCell, kept so ShowDetails can
    /// move the highlight across rows.
    /// </summary>
    private List<QuestCellController> _cellControllers = new List<QuestCellController>();

    public void Init(QuestsHudController hudController, string cellPath)
    {
        _hudController = hudController;
        _cellPath = cellPath;
        // Registering as delegate makes the scroll view call CellCount, GetCellPath and SetCell
        // here. The button starts disabled, and only ShowDetails enables it.
        ScrollView.Delegate = this;
        if (GoButton != null)
        {
            GoButton.SetState(ButtonState.DISABLED);
        }
    }

    public void Display(List<Achievement> dataList, string type, Quest quest = null)
    {
        _quest = quest;

        SetTypeHeaders(type);

        // The countdown is shown only when a quest is passed and counts toward its ExpiresAt;
        // otherwise it is hidden.
        if (_quest != null)
        {
            DailyTimerWidget.gameObject.SetActive(true);
            DailyTimerWidget.Init(_quest.ExpiresAt);
        }
        else
        {
            DailyTimerWidget.gameObject.SetActive(false);
        }

        // An empty list only swaps the two GameObject groups into the no-quest state and selects
        // nothing.
        if(dataList.Count <= 0)
        {
            for (int i = 0; i < HideWhenNoQuests.Length; i++)
            {
                HideWhenNoQuests[i].SetActive(false);
            }
            for (int i = 0; i < ShowWhenNoQuests.Length; i++)
            {
                ShowWhenNoQuests[i].SetActive(true);
            }
        }
        else
        {
            for (int i = 0; i < HideWhenNoQuests.Length; i++)
            {
                HideWhenNoQuests[i].SetActive(true);
            }
            for (int i = 0; i < ShowWhenNoQuests.Length; i++)
            {
                ShowWhenNoQuests[i].SetActive(false);
            }

            //sort achievements, complete first
            List<Achievement> tempClaimed = new List<Achievement>();
            // This is a stable partition: completed entries keep their relative order and come
            // before the rest, so [A open, B done, C open, D done] becomes [B, D, A, C]. The list
            // named for claimed entries holds completed ones, whether claimed or not.
            List<Achievement> tempUnclaimed = new List<Achievement>();
            for (int i = 0; i < dataList.Count; i++)
            {
                if (dataList[i].Completed)
                {
                    tempClaimed.Add(dataList[i]);
                }
                else
                {
                    tempUnclaimed.Add(dataList[i]);
                }
            }
            _dataList.Clear();
            for (int i = 0; i < tempClaimed.Count; i++)
            {
                _dataList.Add(tempClaimed[i]);
            }
            for (int i = 0; i < tempUnclaimed.Count; i++)
            {
                _dataList.Add(tempUnclaimed[i]);
            }

            // Marks the scroll view for rebuild so it reads the new count and order through the
            // delegate methods.
            ScrollView.SetDirty();

            // The first entry is selected by default, and it is a completed one whenever any
            // exist.
            if (_dataList.Count > 0)
            {
                ShowDetails(_dataList[0]);
            }
        }
    }

    /// <summary>
    /// A completed, unclaimed selection is claimed, and a completed, already claimed one does
    /// nothing. Any other selection navigates by the definition's Scene string.
    /// </summary>
    public void OnPressGo()
    {
		if (_selectedAchievement != null && _selectedAchievement.Completed)
		{
			//claim!
			if (!_selectedAchievement.Claimed)
			{
				if (ClientManager.Instance != null)
				{
					// The level is read before the claim so the callback can detect a team
					// level-up caused by the rewards.
					int prevTeamLvl = (int)ClientManager.Instance.UserStat.Level;

					// The callback hides this throbber first, on success and on error alike.
					WindowsManager.ShowThrobber("default_throbber");

					// Keep track of team's attack and HP, so that the Effects & bonuses can be calculated
					CharacterManager.Instance.StoreCurrentCharacters();
					CharacterManager.Instance.StoreOldTeamConfig();

					Achievement claimedAchievement = _selectedAchievement;
					AchievementData claimedData = _selected;

					ClientManager.Instance.AchievementService.ClaimAchievement(claimedAchievement, (err) =>
					{
						WindowsManager.HideThrobber("default_throbber");

						// On error the achievement stays unclaimed and the button keeps its state,
						// so it can be pressed again.
						if (err != null)
						{
							return;
						}

						// Notifications for this ID are cleared under the regular, daily and story
						// quest types alike.
						NotificationsManager.Instance.RemoveNotification(NotificationType.QUESTS, claimedAchievement.ID);
						NotificationsManager.Instance.RemoveNotification(NotificationType.DAILY_QUESTS, claimedAchievement.ID);
						NotificationsManager.Instance.RemoveNotification(NotificationType.STORY_QUESTS, claimedAchievement.ID);

						AudioManager.Instance.PlayFromAudioBank("ui_fx_might_flash");

						// One flying effect plays per reward entry, chosen by consumable type,
						// with GENERIC for any other type; two soft-currency rewards play two
						// ESSENCE flights.
						for (int i = 0; i < claimedData.Rewards.Count; i++)
						{
							if (claimedData.Rewards[i].ConsumableType() == Consumables.Types.SoftCurrency)
							{
								FXUIManager.Instance.PlayFlyingFX(FXFlyingType.ESSENCE, FXOrigin);
							}
							else if (claimedData.Rewards[i].ConsumableType() == Consumables.Types.HardCurrency)
							{
								FXUIManager.Instance.PlayFlyingFX(FXFlyingType.EMERALDS, FXOrigin);

							}
							else if (claimedData.Rewards[i].ConsumableType() == Consumables.Types.TeamXP)
							{
								FXUIManager.Instance.PlayFlyingFX(FXFlyingType.PLAYER_XP, FXOrigin);
							}
							else
							{
								FXUIManager.Instance.PlayFlyingFX(FXFlyingType.GENERIC, FXOrigin);
							}
						}
						// Drops are applied to client state before the level check so the level
						// read below includes any team XP in the rewards.
						Consumables.UpdateClientWithDrops(claimedData.Rewards, "claim_achievement");

						//check for team level up
						if ((int)ClientManager.Instance.UserStat.Level > prevTeamLvl)
						{
							// For example, level 9 before the claim and 10 after opens the team
							// level-up popup initialised with 10.
							GameObject lu = WindowsManager.Instance.OpenWindow("UI/1.0_Results/0.3_TeamLevelUp", UILayer.POPUP);
							LevelUpPopupController luCtrl = lu.GetComponent<LevelUpPopupController>();
							luCtrl.Init((int)ClientManager.Instance.UserStat.Level, null);
						}

						// The button is disabled only if the claimed achievement is still the
						// selection, so a different row chosen meanwhile keeps its button state.
						if (_selectedAchievement == claimedAchievement)
						{
							GoButton.SetState(ButtonState.DISABLED);
						}

						// The callback uses the achievement and data captured when the claim was
						// sent, so selecting another row meanwhile does not change what is marked.
						claimedAchievement.Claimed = true;
						// The HUD is told after Claimed is set, so it sees the updated record.
						_hudController.QuestClaimed(claimedAchievement);
					});
				}
			}
		}
		else
		{
			if (_selected.Scene.Equals("NODE"))
			{
				// Chapter, difficulty and node come from the definition's Conditions, are
				// converted to int, and select the campaign entry to open. This branch calls
				// SetMode directly, without recording the previous mode.
				int chapterIndex = System.Convert.ToInt32(_selected.Conditions["chapter"]);
				int difficulty = System.Convert.ToInt32(_selected.Conditions["difficulty"]);
				int nodeIndex = System.Convert.ToInt32(_selected.Conditions["node"]);
				CampaignData campaignData = GamedataManager.Instance.Gamedata.Campaign.GetCampaignData(chapterIndex, difficulty, nodeIndex);
				CampaignMode.Config config = new CampaignMode.Config();
				config.CampaignToOpen = campaignData.ID;
				config.ChapterToLoad = chapterIndex;
				config.DifficultyToLoad = difficulty;
				GameModeManager.Instance.SetMode(GameModeManager.GameModeType.CampaignMode, config);
			}
			else if (_selected.Scene.Equals("ABILITY_BOOK"))
			{
				BookMode.Config config = new BookMode.Config();
				// The loadout prefab depends on screen ratio: the 16:9 layout, or the 43-suffixed
				// one for any other ratio.
				if (WindowsManager.Instance.GetScreenRatio() == ScreenRatio.RATIO_16_9)
				{
					config.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout";
				}
				else
				{
					config.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout43";
				}

				SwitchMode(config, GameModeManager.GameModeType.BookMode);
			}
			else if (_selected.Scene.Equals("GACHA_MODE"))
			{
				AudioManager.Instance.PlayFromAudioBank("hub_gacha");
				MainMode.Config config = new MainMode.Config();
				config.OpenGacha = true;	
				SwitchMode(config, GameModeManager.GameModeType.MainMode);
			}
			else if (_selected.Scene.Equals("WORLD_MAP"))
			{
				AudioManager.Instance.PlayFromAudioBank("hub_campaign");
				CampaignMode.Config config = new CampaignMode.Config();
				SwitchMode(config, GameModeManager.GameModeType.CampaignMode);
			}
			else if (_selected.Scene.Equals("GEM_CRAFTING"))
			{
				AudioManager.Instance.PlayFromAudioBank("hub_gemcrafting");
				MainMode.Config config = new MainMode.Config();
				config.WindowToLoad = "UI/15.0_Gem_Crafting/15.1_CraftGems";
				SwitchMode(config, GameModeManager.GameModeType.MainMode);
			}
			else if (_selected.Scene.Equals("STORE_SCREEN"))
			{
				AudioManager.Instance.PlayFromAudioBank("hub_store");
				MainMode.Config config = new MainMode.Config();
				config.WindowToLoad = "UI/9.0_Store/9.2_Store";
				config.StoreFilter = StoreController.StoreFilter.Vault;
				SwitchMode(config, GameModeManager.GameModeType.MainMode);
			}
			else if (_selected.Scene.Equals("PVP_MODE"))
			{
				AudioManager.Instance.PlayFromAudioBank("hub_pvp");
				PVPMode.Config config = new PVPMode.Config();
				SwitchMode(config, GameModeManager.GameModeType.PVPMode);
			}
			else if (_selected.Scene.Equals("CHARACTER_SCREEN"))
			{
				// The previous mode is recorded by hand here, and SetMode gets no callback or
				// trailing flag, unlike SwitchMode.
				CharacterManagementMode.Config config = new CharacterManagementMode.Config();
				config.PrevModeType = GameModeManager.Instance.CurrentModeType;
				config.PrevModeData = GameModeManager.Instance.CurrentModeData;
				GameModeManager.Instance.SetMode(GameModeManager.GameModeType.CharacterManagementMode, config);
			}
		}
    }

    /// <summary>
    /// Fills the detail panel from the definition found by achievement ID, sets the button's label,
    /// background and state, and moves the highlight to the matching row.
    /// </summary>
    public void ShowDetails(Achievement achievement)
    {
        _selected = GamedataManager.Instance.Gamedata.Achievements.FindByPK(achievement.ID);
        _selectedAchievement = achievement;
        Title.text = LocalizationManager.Instance.Localize(_selected.Title);
        Description.text = LocalizationManager.Instance.Localize(_selected.Description);

        RewardsScrollView.Init(_selected.Rewards);

		if(ButtonLabel != null)
		{
			// Completed entries get the Claim label, all others the Go label.
			if(achievement.Completed)
			{
                ButtonLabel.SetText(LocalizationManager.Instance.Localize("ID_BUTTON_CLAIM"));
			}
			else
			{
                ButtonLabel.SetText(LocalizationManager.Instance.Localize("ID_BUTTON_GO"));
			}
		}

        if(ButtonGoBackground != null && ButtonClaimBackground != null)
        {
            ButtonGoBackground.SetActive(!achievement.Completed);
            ButtonClaimBackground.SetActive(achievement.Completed);
        }

        if (GoButton != null)
        {
            // For example, a completed entry with no Scene is still enabled so it can be claimed,
            // while an open entry with no Scene is disabled.
            if (_selected != null && (_selected.Scene != null || achievement.Completed))//if it's completed, we show the claim button
            {
                GoButton.SetState(ButtonState.IDLE);
            }
            else
            {
                GoButton.SetState(ButtonState.DISABLED);
            }
        }

        // Rows are matched by reference to the Achievement object, not by ID.
        for(int i=0;i<_cellControllers.Count;++i)
        {
            if(_cellControllers[i].Achievement == achievement)
            {
                _cellControllers[i].ToggleSelect(true);
            }
            else
            {
                _cellControllers[i].ToggleSelect(false);
            }
        }
    }

    /// <summary>
    /// Records the current mode as the previous one before switching, and wraps cb so a null
    /// callback is skipped.
    /// </summary>
    private void SwitchMode(BaseModeConfig config, GameModeManager.GameModeType type, System.Action cb = null)
    {
		config.PrevModeType = GameModeManager.Instance.CurrentModeType;
		config.PrevModeData = GameModeManager.Instance.CurrentModeData;
        GameModeManager.Instance.SetMode(type, config, () => { if (cb != null) cb(); },true);
    }

    /// <summary>
    /// Every header gets the same localized text for the type key.
    /// </summary>
    private void SetTypeHeaders(string type)
    {
        if (TypeHeaders != null)
        {
            for (int i = 0; i < TypeHeaders.Count; i++)
            {
                TypeHeaders[i].text = LocalizationManager.Instance.Localize(type);
            }
        }
    }

    #region Scroll View

    public int CellCount()
    {
        return _dataList.Count;
    }

    /// <summary>
    /// Every row uses the prefab path given to Init, whatever the index.
    /// </summary>
    public string GetCellPath(int index)
    {
        return _cellPath;
    }

    /// <summary>
    /// Binds the row to _dataList[index] and sets its highlight from the current selection. A
    /// controller is added to _cellControllers only once, even when the same cell comes back for
    /// another index.
    /// </summary>
    public void SetCell(int index, ScrollViewCell cell)
    {
        QuestCellController questCell = cell.GetComponent<QuestCellController>();
        questCell.Init(_dataList[index],this);

        if(!_cellControllers.Contains(questCell))
        {
            _cellControllers.Add(questCell);
        }

        if(questCell.Achievement == _selectedAchievement)
        {
            questCell.ToggleSelect(true);
        }
        else
        {
            questCell.ToggleSelect(false);
        }
    }

    #endregion
}
