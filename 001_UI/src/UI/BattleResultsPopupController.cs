/*
 * Shows the end-of-battle results popup: a star rating, player and character XP bars, a list of
 * item and ability drops, and buttons to continue, replay or jump to other game modes. A caller
 * calls Init with the results and two callbacks. On a win, Init starts DisplayResultsRoutine,
 * which animates the stars and then the player bar, and only afterwards assigns _config; on a
 * loss, _config is assigned at once. The popup is its own ScrollView delegate, and CellCount
 * reports zero while _config is null, so the drop list stays empty until the routine marks the
 * scroll view dirty. Button handlers run the stored callbacks or switch game mode, closing the
 * popup when they leave it.
 */
using BELNEZA.Keystone.UI;
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using static BELNEZA.AssetManager;
using BELNEZA;

namespace UI
{
    public class BattleResultsPopupController : WindowController, IScrollViewDelegate
    {
        #region Variables

        public StarRatingWidgetController StarsController;
        public ButtonBaseController ReplayButton;
        public TextMeshProUGUI ReplayButtonText;
        public TextMeshProUGUI PlayerXP;
        public TextMeshProUGUI PlayerLevel;
        public ProgressBarWidgetController PlayerBar;

        public Image CharacterIcon;
        public TextMeshProUGUI CharacterXP;
        public TextMeshProUGUI CharacterLevel;
        public ProgressBarWidgetController CharacterBar;

        public ScrollView ScrollView;

        /// <summary>
        /// Every button in this list is disabled while the win animation runs and set back to idle
        /// when it ends.
        /// </summary>
        public List<ButtonBaseController> Buttons = new List<ButtonBaseController>();

        /// <summary>
        /// Stored by Init and run by OnClickContinue and OnClickReplay just before the popup
        /// closes.
        /// </summary>
        private Action _onContinue;
        private Action _onReplay;

        /// <summary>
        /// Stays -1 until Init copies the campaign's energy cost; Start shows the cost in the
        /// replay label only when this is above zero.
        /// </summary>
        private int _energyForReplay = -1;
        /// <summary>
        /// Null on a fresh popup and for the whole win animation; the scroll view callbacks, the
        /// replay check and the mode-switch handlers all read campaign and drop data from it.
        /// </summary>
        private ResultsConfig _config;

        #endregion

        protected override void Awake()
        {
            base.Awake();
            if (ScrollView != null)
            {
                // Makes the scroll view call CellCount, GetCellPath and SetCell on this
                // controller.
                ScrollView.Delegate = this;
            }
        }

        /// <summary>
        /// Must run before Start so the replay label can pick up the energy cost. Rate-my-app is
        /// flagged only when the feature is enabled, the battle is a boss fight and at least three
        /// stars were earned.
        /// </summary>
        public void Init(ResultsConfig config, Action onContinue, Action onReplay)
        {
            _onContinue = onContinue;
            _onReplay = onReplay;

            _energyForReplay = config.CampaignData.EnergyRequired;

            if (config.Win == true)
            {
                StartCoroutine(DisplayResultsRoutine(config));
                if (RateMyAppUtil.Enabled == true)
                {
                    if (config.CampaignData.IsBossFight() && config.StarRating >= 3)
                    {
                        RateMyAppUtil.Flag();
                    }
                }
            }
            else
            {
                // A loss has no animation, so the drops are available as soon as the scroll view
                // asks for them.
                _config = config;
            }
        }

        /// <summary>
        /// Builds the retry label. With a positive cost it puts a TextMeshPro inline sprite tag and
        /// the amount in front of the localized retry text; a cost of 6 gives the sprite, then "6
        /// ", then the retry word.
        /// </summary>
        private void Start()
        {
            if (ReplayButtonText != null)
            {
                if (_energyForReplay > 0)
                {
                    string text = "<sprite=\"currency\" index=1>" + _energyForReplay + " " + LocalizationManager.Instance.Localize("ID_BUTTON_RETRY");
                    ReplayButtonText.text = text;
                }
                else
                {
                    ReplayButtonText.text = LocalizationManager.Instance.Localize("ID_BUTTON_RETRY");
                }
            }
        }

        // ----------
        // CELL
        // ----------
        public class ResultDrop
        {
            public IConsumable Drop;
            public int Amount;
        }

        /// <summary>
        /// Returns zero until _config is set, which keeps the list empty during the win animation.
        /// </summary>
        public int CellCount()
        {
            if (_config == null)
            {
                return 0;
            }

            return _config.Result.Drops.Count;
        }

        /// <summary>
        /// Abilities use the ability cell prefab and every other consumable type uses the generic
        /// item cell.
        /// </summary>
        public string GetCellPath(int index)
        {
            if (_config.Result.Drops[index].ConsumableType() == Consumables.Types.Ability)
            {
                return "UI/7.0_Abilities/AbilityCellWidget";
            }
            else
            {
                return "UI/Widgets/ItemCellWidget";
            }
        }

        /// <summary>
        /// The component fetched here must match the prefab that GetCellPath chose for the same
        /// index, so the two checks on ConsumableType have to stay in step.
        /// </summary>
        public void SetCell(int index, ScrollViewCell cell)
        {
            Consumables.Types type = _config.Result.Drops[index].ConsumableType();
            switch (type)
            {
                case Consumables.Types.Ability:
                    {
                        var cellController = cell.GetComponent<AbilityCellController>();
                        string id = _config.Result.Drops[index].GetID();
                        var ability = CharacterManager.Instance.GetAbilityFromCharacterById(id);
                        // When no character owns the dropped ability, a bare Ability holding only
                        // the ID is built so the cell can still be shown in preview mode.
                        if (ability == null)
                        {
                            ability = new Ability();
                            ability.Id = id;
                        }
                        cellController.SetPreviewMode(true);
                        cellController.Init(ability, _config.Result.Drops[index].GetQuantity(), true);
                    }
                    break;
                default:
                    {
                        var cellController = cell.GetComponent<ItemCellWidgetController>();
                        // The inventory count group is hidden on result cells when the prefab has
                        // one.
                        var invGroup = cellController.transform.Find("InventoryGroup");
                        if (invGroup != null)
                        {
                            invGroup.gameObject.SetActive(false);
                        }
                        cellController.Init(_config.Result.Drops[index], -1, true, true);
                    }
                    break;
            }
        }

        // ----------
        // BUTTON
        // ----------
        public void OnClickContinue()
        {
            // The continue callback runs before the popup closes.
            if (_onContinue != null)
            {
                _onContinue();
            }
            Close();
        }

        /// <summary>
        /// Replays only when the remaining PVE energy covers the campaign cost; otherwise the popup
        /// stays open and the energy upsell popup opens over it. For example, 4 energy left against
        /// a cost of 6 opens the upsell.
        /// </summary>
        public void OnClickReplay()
        {
            if (ClientManager.Instance.UserStat.PVE.EnergyLeft() >= _config.CampaignData.EnergyRequired)
            {
                if (_onReplay != null)
                {
                    _onReplay();
                }
                Close();
            }
            else
            {
                var window = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3.5_EnergyUpsell", UILayer.POPUP);
                EnergyUpsellPopupController energyUpsellPopupController = window.GetComponent<EnergyUpsellPopupController>();
                energyUpsellPopupController.Init();
            }
        }

        /// <summary>
        /// Uses the 16:9 loadout HUD on 16:9 screens and the alternate one on every other ratio,
        /// then enters book mode with a route back to this campaign.
        /// </summary>
        public void OnClickAbilities()
        {
            BookMode.Config config = new BookMode.Config();
            if (WindowsManager.Instance.GetScreenRatio() == ScreenRatio.RATIO16x9)
            {
                config.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout";
            }
            else
            {
                config.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout43";
            }

            SetModeAndSetUpCampaign(GameModeManager.GameModeType.BookMode, config);
        }

        public void OnClickHeroes()
        {
            CharacterManagementMode.Config config = new CharacterManagementMode.Config();

            SetModeAndSetUpCampaign(GameModeManager.GameModeType.CharacterManagementMode, config);
        }

        /// <summary>
        /// Returns straight to campaign mode on the same campaign, chapter and difficulty, and
        /// closes the popup once the mode switch calls back.
        /// </summary>
        public void OnClickSwitch()
        {
            CampaignMode.Config config = new CampaignMode.Config();
            config.CampaignToOpen = _config.CampaignData.ID;
            config.ChapterToLoad = _config.CampaignData.Chapter;
            config.DifficultyToLoad = _config.CampaignData.Difficulty;
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.CampaignMode, config, () =>
            {
                Close();
            });
        }

        /// <summary>
        /// Records campaign mode, plus a config for the same campaign, chapter and difficulty, as
        /// the previous mode, so the target mode has what it needs to come back here. The popup
        /// closes in the mode-switch callback.
        /// </summary>
        private void SetModeAndSetUpCampaign(GameModeManager.GameModeType modeType, BaseModeConfig modeData)
        {
            modeData.PrevModeType = GameModeManager.GameModeType.CampaignMode;
            CampaignMode.Config config = new CampaignMode.Config();
            config.CampaignToOpen = _config.CampaignData.ID;
            config.ChapterToLoad = _config.CampaignData.Chapter;
            config.DifficultyToLoad = _config.CampaignData.Difficulty;
            modeData.PrevModeData = config;
            GameModeManager.Instance.SetMode(modeType, modeData, () =>
            {
                Close();
            });
        }

        // ----------
        // ANIMATION
        // ----------
        IEnumerator DisplayResultsRoutine(ResultsConfig config)
        {
            // Every listed button is locked first, so nothing can be pressed while _config is
            // still null and the bars are moving.
            for (int i = 0; i < Buttons.Count; ++i)
            {
                Buttons[i].SetState(ButtonState.DISABLED);
            }

            AudioManager.Instance.PlayFromAudioBank("battle_starpanel");

            // ClientManager's stats are read as the new level and XP, and config supplies the old
            // ones. The labels start at the old level with the XP text blank.
            int userLevel = (int)ClientManager.Instance.UserStat.Level;
            int userXp = (int)ClientManager.Instance.UserStat.XP;

            PlayerLevel.text = config.OldUserLevel.ToString();
            PlayerXP.text = string.Empty;
            CharacterLevel.text = config.OldCharacter.Level.ToString();
            CharacterXP.text = string.Empty;

            //set bar to participant's experience before battle
            float oldPlayerRatio = GamedataManager.Instance.Gamedata.PlayerExperience.CompletedLevelPercentage(config.OldUserLevel, config.OldUserXP);
            PlayerBar.Set(oldPlayerRatio);

            float oldCharXp = GamedataManager.Instance.Gamedata.CharacterExperience.CompletedLevelPercentage((int)config.OldCharacter.Level, (int)config.OldCharacter.XP);
            CharacterBar.Set(oldCharXp);

            string emotion = "_happy";
            // The portrait path is the old character's ID with "_happy" appended.
            CharacterIcon.sprite = UIManager.LoadSprite("Dialog_Bundle/Portraits/" + config.OldCharacter.ID + emotion, true, AssetStorage.TEMPORARY);

            // star anim
            bool starsAnimComplete = false;
            // The flag is set by the star widget's callback and polled once per frame.
            StarsController.SetStarRating(config.StarRating, () =>
            {
                starsAnimComplete = true;
            });

            while (starsAnimComplete == false)
            {
                yield return null;
            }

            // player xp bar anim
            LevelUpPopupController teamLevelUpPopup = null;
            bool teamXpBarAnimating = false;
            // Players at or above the grow_lvl_cap constant (queried with 100) skip the bar
            // animation and see the max-level text instead.
            if (userLevel < GameplayUtility.ParseConstant("grow_lvl_cap", 100))
            {
                // Only one level-up is animated: the bar fills to the end of the old level, then
                // grows within the new level. Example: old level 4 with 30 XP where level 5 needs
                // 100, now level 5 with 20 XP where level 6 needs 150; the text goes from 30/100
                // to 100/100, then from 0/150 to 20/150.
                if (userLevel > config.OldUserLevel)
                {
                    // Show player bar filling to 100% first
                    teamXpBarAnimating = true;
                    int xpReq = GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(config.OldUserLevel + 1).XpReq;
                    string oldBarText = config.OldUserXP + "/" + xpReq;
                    string newBarText = xpReq + "/" + xpReq;
                    PlayerXP.text = oldBarText;
                    TMProExtension.Animate(PlayerXP, newBarText, PlayerBar.AnimConstantTime);

                    PlayerBar.Grow(1.0f, () =>
                    {
                        // Set back to 0 and set new level.
                        PlayerBar.Set(0.0f);
                        PlayerLevel.text = userLevel.ToString();
                        int xpReq2 = GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(userLevel + 1).XpReq;
                        string oldBarText2 = "0/" + xpReq2;
                        string newBarText2 = userXp + "/" + xpReq2;
                        PlayerXP.text = oldBarText2;
                        TMProExtension.Animate(PlayerXP, newBarText2, PlayerBar.AnimConstantTime);

                        // Grow player bar
                        float userXpRatio = GamedataManager.Instance.Gamedata.PlayerExperience.CompletedLevelPercentage(userLevel, userXp);
                        PlayerBar.Grow(userXpRatio, () =>
                        {
                            // Show level up popup
                            GameObject teamLevelUpWindow = WindowsManager.Instance.OpenWindow("UI/1.0_Results/0.3_TeamLevelUp", UILayer.POPUP);
                            // The popup reference is assigned before the flag is cleared, so the
                            // wait loop below cannot exit between the two steps.
                            teamLevelUpPopup = teamLevelUpWindow.GetComponent<LevelUpPopupController>();
                            teamLevelUpPopup.Init(userLevel);
                            teamXpBarAnimating = false;
                        });
                    });

                }
                else
                {
                    // no level up, just animate the growth of the bar
                    float userXpRatio = GamedataManager.Instance.Gamedata.PlayerExperience.CompletedLevelPercentage(userLevel, userXp);
                    teamXpBarAnimating = true;
                    int xpReq = GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(userLevel + 1).XpReq;
                    string oldBarText = config.OldUserXP + "/" + xpReq;
                    string newBarText = userXp + "/" + xpReq;
                    PlayerXP.text = oldBarText;
                    TMProExtension.Animate(PlayerXP, newBarText, PlayerBar.AnimConstantTime);

                    PlayerBar.Grow(userXpRatio, () =>
                    {
                        teamXpBarAnimating = false;
                    });
                }
                // Waits for the bar callbacks and, after a level-up, until the level-up popup is
                // destroyed; Unity's equality operator makes a destroyed component compare equal
                // to null.
                while (teamXpBarAnimating || teamLevelUpPopup != null)
                {
                    yield return null;
                }
                // Writes the settled XP text directly once the animation is over.
                PlayerXP.text = userXp + "/" + GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(userLevel + 1).XpReq;
            }
            else
            {
                PlayerXP.text = LocalizationManager.Instance.Localize("ID_GLOBAL_MAX_LEVEL");
            }

            for (int i = 0; i < Buttons.Count; ++i)
            {
                Buttons[i].SetState(ButtonState.IDLE);
            }

            // Assigning _config only now lets CellCount return the drops, and SetDirty makes the
            // scroll view query them again.
            _config = config;
            ScrollView.SetDirty();

            // This runs after the general re-enable above, so the replay button stays disabled for
            // chapter 0 campaigns.
            if (_config.CampaignData.Chapter == 0)
            {
                ReplayButton.SetState(ButtonState.DISABLED);
            }
        }
    }
}
