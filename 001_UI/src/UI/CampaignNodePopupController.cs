/*
 * Shows a campaign node's details and starts its actions: fighting the node's battle, raiding it
 * for rewards without a battle, and buying a fresh set of drops. SetUpPopup stores the campaign
 * data and player node, may select a character, fills the title and energy label, then calls
 * Refresh. Refresh fills the stars, the raid and refresh buttons, treasures, description,
 * recommended might and enemies. Every UI field is null-checked, so one class can back prefabs
 * that show different subsets. OnClickNext and OnClickBack open a sibling prefab of this same
 * class, hand it the same data and close this one. Refresh and the click handlers read
 * _campaignData and _playerNode, so SetUpPopup must run first.
 */
using System;
using System.Collections.Generic;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;
using TMPro;
using BELNEZA.Events;

namespace UI
{
    public class CampaignNodePopupController : WindowController
    {
        private const string DEFAULT_SCENE_ID = "enchanted_forest_merged";

        public TextMeshProUGUI StoryTitle;
        public TextMeshProUGUI StoryDescription;
        public TextMeshProUGUI RecommendedMight;
        public TextMeshProUGUI EnergyText;
        /// <summary>
        /// Only checked for null in OnClickFight, where its presence decides whether the
        /// might-too-low warning can appear.
        /// </summary>
        public CharacterLoadoutSelectController CharacterLoadoutController;
        public NodePopupTreasuresController TreasureContainer;
        public NodePopupEnemiesController EnemyContainer;
        public StarRatingWidgetController StarsController;
        public ButtonBaseController RaidButton;
        public TextMeshProUGUI RaidText;
        public ButtonBaseController RefreshButton;
        public TextMeshProUGUI RefreshText;

        private CampaignData _campaignData;
        private Node _playerNode;

        /// <summary>
        /// Chest from the latest raid, kept so OnRevealComplete can clean it up after the treasure
        /// screen finishes.
        /// </summary>
        private RewardChestBase _currentChest;
        /// <summary>
        /// Main camera depth saved before the chest opening raises it, and restored in
        /// OnRewardReveal.
        /// </summary>
        private float _superCamDepth;
        /// <summary>
        /// Blocker placed under MapCanvas while the chest opens, and destroyed in OnRewardReveal.
        /// </summary>
        private GameObject _inputBlocker;
        /// <summary>
        /// Set in Refresh only when RecommendedMight is assigned; until then it stays 0, so
        /// OnClickFight's comparison with a non-negative level cannot open the warning.
        /// </summary>
        private int _recommendedLevel;
        /// <summary>
        /// Kept so LoadBattle can close the might warning once the battle starts loading.
        /// </summary>
        private MightTooLowPopupController _lowMightController;
        /// <summary>
        /// Set only when the prefab has a StoryTitle, so only that variant starts the node tutorial
        /// in Start.
        /// </summary>
        private bool _checkFTE;

        public void SetUpPopup(CampaignData campaignData, Node playerNode)
        {
            _campaignData = campaignData;
            _playerNode = playerNode;

            // The forced character is selected before Refresh runs, so the loadout and might shown
            // already reflect it.
            if (!string.IsNullOrEmpty(_campaignData.CharacterToSelect))
            {
                CharacterManager.Instance.SelectCharacterById(_campaignData.CharacterToSelect);
            }

            if (StoryTitle != null)
            {
                StoryTitle.text = LocalizationManager.Instance.Localize(campaignData.FriendlyName);
                _checkFTE = true;
            }
            // The localized ID_BUTTON_FIGHT text is a format string with EnergyRequired at {0},
            // placed after a TextMeshPro sprite tag.
            if (EnergyText != null) EnergyText.text = "<sprite=\"currency\" index=1>" + string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_FIGHT"), campaignData.EnergyRequired);

            Refresh();
        }

        /// <summary>
        /// Unity calls Start before the first frame update, after the SetUpPopup call that follows
        /// OpenWindow in the same frame, so _checkFTE is already set here.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            if (_checkFTE && Setup.FTEEnabled)
            {
                // The key is built as "fte_node_<chapter>_<node>", so chapter 2, node 5 gives
                // "fte_node_2_5"; a null result means there is no tutorial to start.
                string fteKey = BELNEZA.FTE.FtueManager.Instance.GetNextAvailableFTE("fte_node_" + _campaignData.Chapter + "_" + _campaignData.Node, false);
                if (fteKey != null)
                {
                    BELNEZA.FTE.FtueManager.Instance.StartFTE(fteKey);
                }
            }
        }

        public void OnClickFight()
        {
            // Too little energy opens the energy upsell and ends the click; the fight is not
            // retried after a purchase.
            if (ClientManager.Instance.UserStat.PVE.EnergyLeft() < _campaignData.EnergyRequired)
            {
                GameObject go = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3.5_EnergyUpsell", UILayer.POPUP);
                EnergyUpsellPopupController energyPopup = go.GetComponent<EnergyUpsellPopupController>();
                energyPopup.Init();
                return;
            }

            // Wrapping the start in an action lets it run right away or later, as the might
            // warning's confirm callback.
            Action startAction = () =>
            {
                if (_campaignData.DialogIntro != null)
                {
                    // Completion is read from the node found in CampaignManager's current chapter,
                    // not from _playerNode.
                    Node node = CampaignManager.Instance.CurrentChapter.FindNode(_campaignData.Node);

                    // The intro dialogue plays only while the node is uncompleted; afterwards
                    // LoadBattle runs from the dialogue's completion callback.
                    if (!node.IsCompleted())
                    {
                        List<DialogueData> dialogs = GamedataManager.Instance.Gamedata.Dialogue.GetDialogueSequence(_campaignData.DialogIntro);

                        Dialogs.DialogManager.Instance.ShowDialogs(dialogs, () =>
                        {
                            LoadBattle();
                        }, true);
                    }
                    else
                    {
                        LoadBattle();
                    }
                }
                else
                {
                    LoadBattle();
                }
            };

            // The warning compares recommended might with the player's level: for example, 12
            // against level 10 opens it, and continuing there invokes startAction.
            if (CharacterLoadoutController != null && _recommendedLevel > ClientManager.Instance.UserStat.Level)
            {
                GameObject go = WindowsManager.Instance.OpenWindow("UI/2.0_Campaign/2.2.5_MightTooLow", UILayer.POPUP);
                _lowMightController = go.GetComponent<MightTooLowPopupController>();
                _lowMightController.Init(_campaignData, _recommendedLevel, () =>
                {
                    startAction.Invoke();
                });
            }
            else
            {
                startAction.Invoke();
            }
        }

        public void OnClickInfo()
        {
            GameObject go = WindowsManager.Instance.OpenWindow("UI/2.0_Campaign/2.2.5_StarInfoPopup", UILayer.POPUP);
            StarInfoPopupController starPopup = go.GetComponent<StarInfoPopupController>();
            if (starPopup != null)
            {
                // The star info popup receives the same campaign data and node; a prefab without
                // the controller is left open without setup.
                starPopup.Init(_campaignData, _playerNode);
            }
        }

        public void OnHeroSelected(string id)
        {
            // The new selection is stored first so that Refresh redraws from it.
            CharacterManager.Instance.SelectCharacterById(id);
            Refresh();
        }

        /// <summary>
        /// Switches to book mode for loadout editing. It chooses the HUD prefab by screen ratio and
        /// records the current mode and its data as the mode to return to.
        /// </summary>
        public void OnClickEditLoadout()
        {
            BookMode.Config config = new BookMode.Config();

            if (WindowsManager.Instance.GetScreenRatio() == ScreenRatio.RATIO_16_9)
            {
                config.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout";
            }
            else
            {
                config.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout43";
            }

            config.PrevModeType = GameModeManager.Instance.CurrentModeType;

            // In campaign mode this campaign's ID is stored as CampaignToOpen in the config passed
            // back, so the return can reopen this campaign.
            if (GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.CampaignMode)
            {
                CampaignMode.Config campaignConfig = (CampaignMode.Config)GameModeManager.Instance.CurrentModeData;
                campaignConfig.CampaignToOpen = _campaignData.ID;
                config.PrevModeData = campaignConfig;
            }
            else
            {
                config.PrevModeData = GameModeManager.Instance.CurrentModeData;
            }

            // The popup closes only once SetMode calls back.
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.BookMode, config, () =>
            {
                Close();
            }, false);
        }


        public void OnClickNext()
        {
            // Returns quietly if the prefab or its controller is missing, leaving this popup open.
            GameObject loadoutGo = WindowsManager.Instance.OpenWindow("UI/2.0_Campaign/2.2.5_SelectHero", UILayer.POPUP);
            if (loadoutGo == null)
            {
                return;
            }

            CampaignNodePopupController charLoadout = loadoutGo.GetComponent<CampaignNodePopupController>();
            if (charLoadout == null)
            {
                return;
            }

            charLoadout.SetUpPopup(_campaignData, _playerNode);
            Close();

            // The tutorial event is broadcast only after the new popup is set up and this one is
            // closed.
            GameEventsManager.Instance.BroadcastMessage("FTE_NODE_HEROLOADOUT_ONLOAD");
        }

        public void OnClickBack()
        {
            GameObject loadoutGo = WindowsManager.Instance.OpenWindow("UI/2.0_Campaign/2.2.5_BattleNode_1", UILayer.POPUP);
            if (loadoutGo == null)
            {
                return;
            }

            CampaignNodePopupController displayPopup = loadoutGo.GetComponent<CampaignNodePopupController>();
            if (displayPopup == null)
            {
                return;
            }

            displayPopup.SetUpPopup(_campaignData, _playerNode);
            Close();
        }

        public void OnClickRefreshItems()
        {
            // Premium currency is compared against the node's Price; when it falls short, the
            // hard-currency upsell gets the price, and its callback runs RefreshAvailableDrops
            // after a purchase.
            if (ClientManager.Instance.UserStat.TotalPremiumCurrency >= _playerNode.Price)
            {
                RefreshAvailableDrops();
            }
            else
            {
                GameObject go = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP);
                UpsellPopupController upsellController = go.GetComponent<UpsellPopupController>();
                upsellController.Init(UpsellPopupController.UpsellState.BuyHardCurrency, false, _playerNode.Price,
                delegate ()
                {
                    RefreshAvailableDrops();
                }
                );
            }

        }

        void RefreshAvailableDrops()
        {
            // The throbber shown here is hidden in BuyDrops' callback, and Refresh runs whether or
            // not err is set.
            WindowsManager.ShowThrobber("default_throbber", true);
            CampaignManager.Instance.BuyDrops(_campaignData, delegate (ResponseError err)
            {
                Refresh();
                WindowsManager.HideThrobber("default_throbber", true);
            });
        }

        /// <summary>
        /// Each section is set from the current data rather than patched, so this can run again
        /// after selections, raids or drop purchases.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            if (StarsController != null)
            {
                // _playerNode.Value holds the node's star rating; the raid check below reads the
                // same value.
                StarsController.SetStarRatingImmediate(_playerNode.Value);
            }

            bool freeDrops = _playerNode.IsFreeDropAvailable();
            if(RaidButton != null && RaidText != null)
            {
                // Raiding needs three stars: with Value 3 the button is idle and shows energy
                // sprite, cost, then label, for example sprite + "6 " + text for cost 6.
                if (_playerNode.Value >= (int)Constants.EStarStatus.THREE)
                {
                    RaidButton.SetState(ButtonState.IDLE);
                    RaidText.text = string.Format("<sprite=\"currency\" index={0}>", (int)BELNEZA.Client.Constants.ECurrency.ENERGY) + _campaignData.EnergyRequired + " " + LocalizationManager.Instance.Localize("ID_2_2_5_RAID");
                }
                else
                {
                    RaidButton.SetState(ButtonState.DISABLED);
                    RaidText.text = LocalizationManager.Instance.Localize("ID_2_2_5_CANNOT_RAID");
                }
            }

            if(RefreshButton != null && RefreshText != null)
            {
                // While free drops are available the refresh button is hidden; otherwise it shows
                // the forge-currency sprite and the node's Price.
                if (freeDrops)
                {
                    RefreshButton.gameObject.SetActive(false);
                }
                else
                {
                    RefreshButton.gameObject.SetActive(true);
                    RefreshText.text = string.Format("<sprite=\"currency\" index={0}>", (int)BELNEZA.Client.Constants.ECurrency.FORGE) + _playerNode.Price + " " + LocalizationManager.Instance.Localize("ID_2_1_1_DAILY_REFRESH");
                }
            }


            if (TreasureContainer != null)
            {
                List<NodePopupTreasuresController.TreasureConfig> treasureConfig = new List<NodePopupTreasuresController.TreasureConfig>();
                List<IConsumable> treasureList = _campaignData.GetDisplayTreasures();

                foreach (IConsumable item in treasureList)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    NodePopupTreasuresController.TreasureConfig config = new NodePopupTreasuresController.TreasureConfig();
                    config.Treasure = item;
                    config.Count = item.GetQuantity();
                    config.Obtained = false;

                    // A one-time drop shows as obtained only while free drops are unavailable;
                    // with free drops every item shows as obtainable.
                    if (!freeDrops && _campaignData.IsItemOneTimeDrop(item.GetID()))
                    {
                        config.Obtained = true;
                    }

                    treasureConfig.Add(config);
                }

                TreasureContainer.Init(treasureConfig, false);
                TreasureContainer.ScrollView.SetDirty();
            }

            BattleData battleData = _campaignData.GetBattle();

            if (StoryDescription != null)
            {
                StoryDescription.text = LocalizationManager.Instance.Localize(battleData.Description);
            }

            if (RecommendedMight != null)
            {
                // Recomputed on every Refresh and cached for OnClickFight's comparison.
                _recommendedLevel = GameplayUtility.CalculateRecommendedBattleMight(battleData, null);
                RecommendedMight.text = _recommendedLevel.ToString();
            }

            if (EnemyContainer != null)
            {
                // Enemies are grouped by ID with a count, so a battle of goblin, goblin, orc
                // yields goblin ×2 and orc ×1.
                Dictionary<string, EnemyConfig> enemyDict = new Dictionary<string, EnemyConfig>();
                foreach (Character item in battleData.Enemies)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    if (enemyDict.ContainsKey(item.ID))
                    {
                        enemyDict[item.ID].Count++;
                        continue;
                    }

                    EnemyConfig config = new EnemyConfig();
                    config.Character = item;
                    config.Count = 1;
                    enemyDict.Add(item.ID, config);
                }

                List<EnemyConfig> enemyList = new List<EnemyConfig>();
                foreach (var item in enemyDict.Values)
                {
                    enemyList.Add(item);
                }

                EnemyContainer.Init(enemyList);
            }
        }
        /// <summary>
        /// Same energy gate as OnClickFight; on success, the current characters and team config are
        /// stored and the raid is requested with the throbber showing.
        /// </summary>
        public void OnClickRaid()
        {
            if(ClientManager.Instance.UserStat.PVE.EnergyLeft() < _campaignData.EnergyRequired)
            {
                GameObject go = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3.5_EnergyUpsell", UILayer.POPUP);
                EnergyUpsellPopupController energyPopup = go.GetComponent<EnergyUpsellPopupController>();
                energyPopup.Init();
                return;
            }

            WindowsManager.ShowThrobber("default_throbber", true);
            CharacterManager.Instance.StoreCurrentCharacters();
            CharacterManager.Instance.StoreOldTeamConfig();

            CampaignManager.Instance.Raid(_campaignData, delegate (ResponseError err, CampaignCompletedResponse res)
            {
                // On error the callback hides the throbber and returns early.
                if(err != null)
                {
                    WindowsManager.HideThrobber("default_throbber", true);
                    return;
                }
                else
                {
                    // The refreshed node is fetched by chapter, difficulty and node ID, so the
                    // later Refresh shows the updated stars and price.
                    _playerNode = CampaignManager.Instance.FindByChapterAndDifficulty(_campaignData.Chapter, _campaignData.Difficulty).FindNode(_playerNode.Id);
                }

                // The popup and top bar are hidden during the chest sequence; OnRevealComplete
                // shows them again.
                gameObject.SetActive(false);
                GlobalTopBarController.ToggleTopBar(false, true);

				WindowsManager.HideThrobber("default_throbber", true);
                // The response's drops become the consumables shown by the chest.
                List<IConsumable> consumables = BELNEZA.Client.Consumables.GetRewardConsumables(res.DropsKeyValue);

                RewardChestUtility.CreateAutoOpenChest(delegate (AutoOpenRewardChest chest)
                {
                    _currentChest = chest;

                    if (_currentChest != null)
                    {
                        // The main camera is raised one above the UI camera so the chest renders
                        // over the UI; with a UI depth of 5 it becomes 6. A throbber covers the
                        // wait until the first reveal.
                        GameObject sceneGo = GameObject.Find("SuperCam");
                        WindowsManager.ShowThrobber("default_throbber", true);
                        _superCamDepth = SuperCamManager.Instance.MainCamera.Cam.depth;
                        SuperCamManager.Instance.MainCamera.Cam.depth = WindowsManager.Instance.GetUICamera().depth + 1;

                        // The input blocker is created only when a MapCanvas exists, which is why
                        // OnRewardReveal checks it for null.
                        GameObject mapObj = GameObject.Find("MapCanvas");
                        if (mapObj != null)
                        {
                            _inputBlocker = UIManager.LoadPrefab("UI/LoadingView/InputBlocker", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                            _inputBlocker.transform.SetParent(mapObj.transform, false);
                        }

                        RewardChestBase.RewardChestData chestData = new RewardChestBase.RewardChestData();
                        chestData.Rewards = consumables;
                        chestData.Stage = sceneGo;
                        chestData.ChestID = res.GetFirstCategory();

                        _currentChest.Init(chestData);
                        // The rewards the chest returns become treasure configs for the opening
                        // screen, which calls back OnRewardReveal and OnRevealComplete.
                        _currentChest.Open(delegate (List<IConsumable> rewards)
                        {
                            List<TreasureSummaryController.TreasureConfig> treasures = RewardChestUtility.ConsumableToTreasure(rewards);
                            TreasureOpeningController.TreasureOpeningConfig config = new TreasureOpeningController.TreasureOpeningConfig()
                            {
                                Treasures = treasures,
                                OnReveal = OnRewardReveal,
                                OnComplete = OnRevealComplete,
                            };
                            RewardChestUtility.ShowTreasureOpenScreen(config, UILayer.POPUP);
                        });
                    }
                });
            });
        }
        /// <summary>
        /// Undoes the chest setup from OnClickRaid: removes the input blocker, hides the throbber
        /// and restores the saved camera depth.
        /// </summary>
        void OnRewardReveal(TreasureSummaryController.TreasureConfig r, int index)
        {
            if (_inputBlocker != null)
            {
                Destroy(_inputBlocker);
            }

            WindowsManager.HideThrobber("default_throbber", true);
            SuperCamManager.Instance.MainCamera.Cam.depth = _superCamDepth;
        }
        /// <summary>
        /// Cleans up the chest, shows the top bar and popup again, then calls Refresh so the new
        /// state appears.
        /// </summary>
        void OnRevealComplete()
        {
            if (_currentChest != null)
            {
                _currentChest.CleanUp();
            }

            GlobalTopBarController.ToggleTopBar(true, true);
            gameObject.SetActive(true);

            Refresh();
        }

        /// <summary>
        /// Behind the loading fade, this hides dialogues, closes this popup and any might warning,
        /// then asks CampaignManager to start the campaign. On success it enters battle mode with
        /// the battle's scene, hazards and campaign; on error it only fades back in.
        /// </summary>
        void LoadBattle()
        {
            WindowsManager.Instance.FadeOutToLoadingView(() =>
            {
                Dialogs.DialogManager.Instance.ManualHideDialogs();
                Close();

                if (_lowMightController != null)
                {
                    _lowMightController.Close();
                }

                CampaignManager.Instance.StartCampaign(_campaignData, delegate (ResponseError err, List<string> drops)
                {
                    if (err == null)
                    {
                        BattleData battleData = _campaignData.GetBattle();

                        BattleMode.ModeData battlemodeData = new BattleMode.ModeData
                        {
                            LevelID = battleData.SceneID,
                            HazardIDs = battleData.Hazards,
                            SelectedCampaign = _campaignData,
                            Waves = BattleMode.ConstructWaves(battleData.GetAdjustedEnemies(ClientManager.Instance.UserStat.Level))
                        };

                        GameModeManager.Instance.SetMode(GameModeManager.GameModeType.BattleMode, battlemodeData, null, false);
                    }
                    else
                    {
                        WindowsManager.Instance.FadeInFromLoadingView(null);
                    }
                });
            }, null, true);
        }
    }
}
