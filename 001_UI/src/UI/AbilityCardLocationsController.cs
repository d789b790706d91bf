/*
 * Builds the list of places an ability can be obtained and acts as the delegate of a ScrollView
 * that shows it. Init adds one gacha entry followed by one campaign entry per pair returned by the
 * campaign data lookup. It counts the nodes whose free drop is available and sends that count to
 * the popup's pip. The ScrollView asks for the cell count and prefab path, and SetCell gives each
 * cell its config and GoToNode as its click callback. GoToNode opens an unlocked campaign node in
 * the current chapter or switches game mode, shows an alert for a locked node, switches to main
 * mode with gacha open, or else opens the store.
 */
using System.Collections.Generic;
using UnityEngine;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone.UI;
using BELNEZA.Events;
using System;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client;
using System.Linq;
using TMPro;
using BELNEZA.Client.Model;

namespace UI {
    public class AbilityCardLocationsController : MonoBehaviour, IScrollViewDelegate {
        /// <summary>
        /// CampaignMode defaults to true. OpenGacha is read only when CampaignMode is false, and a
        /// config with neither set is routed to the store. Amount defaults to -1.
        /// </summary>
        public class LocationSlotConfig {
            public CampaignData LocationData;

            public bool Available;
            public bool OpenGacha;

            public int Amount = -1;

            public bool CampaignMode = true;
        }

        public ScrollView ScrollView;
        public GameObject NoLocationsNotice;
        public TextMeshProUGUI NoLocationsNoticeText;

        /// <summary>
        /// Set at the end of Init. The popup checks it so the list is built only once when the
        /// location tab is opened.
        /// </summary>
        private bool _isInitialized;

        private List<LocationSlotConfig> _locationSlotConfig;
        private Ability _ability;

        private AbilityCardPopupController _cardViewController;

        void Awake() {
            // The delegate is set in Awake, so the ScrollView can query this before Init.
            // CellCount returns 0 while the list is null.
            ScrollView.Delegate = this;
        }

        public void Init(Ability ability, AbilityCardPopupController cardViewController) {
            // The list is rebuilt on each Init, and earlier entries are dropped.
            _locationSlotConfig = new List<LocationSlotConfig>();

            _cardViewController = cardViewController;
            _ability = ability;

            List<KeyValuePair<CampaignData, int>> locationsData = GamedataManager.Instance.Gamedata.Campaign.GetAllCampaignDataForItem(ability.Id);

            LocationSlotConfig gachaConfig = new LocationSlotConfig() {
                CampaignMode = false,
                OpenGacha = true
            };
            // The gacha entry is added first, so it is always cell index 0.
            _locationSlotConfig.Add(gachaConfig);

            int availableCount = 0;

            for (int i = 0; i < locationsData.Count; i++) {
                CampaignData campaignData = locationsData[i].Key;
                bool available = false;

                // This lookup takes node first, then chapter and difficulty, which is not the
                // order used by the other CampaignManager calls here.
                Node campaignNode = CampaignManager.Instance.GetNodeForChapterAndDifficulty(campaignData.Node, campaignData.Chapter, campaignData.Difficulty);

                if (campaignNode != null) {
                    // A node that cannot be found counts as not available.
                    available = campaignNode.IsFreeDropAvailable();
                }

                LocationSlotConfig newConfig = new LocationSlotConfig {
                    LocationData = campaignData,
                    Amount = locationsData[i].Value,
                    Available = available,
                    CampaignMode = true,
                    OpenGacha = false
                };

                _locationSlotConfig.Add(newConfig);

                if (available) {
                    availableCount++;
                }
            }

            if (_locationSlotConfig.Count <= 0 && NoLocationsNotice != null) {
                NoLocationsNotice.SetActive(true);
                NoLocationsNoticeText.text = LocalizationManager.Instance.Localize("ID_7_3_1_NO_LOCATIONS_FOUND_NOTICE");
            }

            // For example, three campaign entries with two free drops available give SetPip(2). A
            // count of zero hides the pip.
            _cardViewController.SetPip(availableCount);

            _isInitialized = true;
        }

        public bool IsInitialized() {
            return _isInitialized;
        }

        private bool WasAbilityAcquiredFromLocation(CampaignData campaignData) {
            // True only when the player's characters have this ability and the node is completed.
            bool acquired = 
                CharacterManager.Instance.GetAbilityFromCharacterById(_ability.Id) != null && 
                    CampaignManager.Instance.IsNodeCompleted(campaignData.Chapter, campaignData.Difficulty, campaignData.Node);

            return acquired;
        }

        private void GoToNode(LocationSlotConfig locationSlotConfig) {
            if (locationSlotConfig.CampaignMode) {
                CampaignData campaignData = locationSlotConfig.LocationData;

                if (CampaignManager.Instance.IsNodeUnlocked(campaignData.Chapter, campaignData.Difficulty, campaignData.Node)) {
                    // Already in campaign mode on the same chapter, it closes the popups and asks
                    // the open campaign to show the node. Otherwise it loads campaign mode for
                    // that node.
                    if(GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.CampaignMode && CampaignManager.Instance.CurrentChapter.Chapter == campaignData.Chapter)
                    {
                        WindowsManager.Instance.CloseAllWindows(UILayer.POPUP);
                        GameEventsManager.Instance.BroadcastMessage("OPEN_CAMPAIGN_NODE", campaignData);
                    }
                    else
                    {
                        // assume we are on hub
                        CampaignMode.Config campaignModeConfig = new CampaignMode.Config();

                        campaignModeConfig.CampaignToOpen = campaignData.ID;
                        campaignModeConfig.ChapterToLoad = campaignData.Chapter;
                        campaignModeConfig.DifficultyToLoad = campaignData.Difficulty;
                        campaignModeConfig.OpenHeroScreen = false;

                        // need to select abilities again since going into a campaign auto unselects everything, if we came
                        // from a a node's loadout screen and not from the hub/the normal loadout screen, we need to re-select
                        // the abilities again
                        for( int i = 0; i < CharacterManager.Instance.Characters.Count; i++)
                        {
                            // Every character's abilities are re-selected before SetMode without
                            // waiting for the callbacks, and errors are ignored.
                            CharacterManager.Instance.SelectAbilities(CharacterManager.Instance.Characters[i], 
                                (err) =>
                            {
                                // for now, perform no action
                            });
                        }

                        // Once the mode change completes, the card popup is closed through its
                        // OnClickClose.
                        GameModeManager.Instance.SetMode(
                            GameModeManager.GameModeType.CampaignMode, 
                            campaignModeConfig, 
                            () => { _cardViewController.OnClickClose(); }, 
                            true
                        );
                    }
                } else {
                    Alert.Config config = new Alert.Config() {
                        Title = LocalizationManager.Instance.Localize("ID_7_3_1_LOCKED"),
                        Message = LocalizationManager.Instance.Localize("ID_7_3_1_NODE_LOCKED_MESSAGE")
                    };

                    Alert.Show(config);
                }
            } else if (locationSlotConfig.OpenGacha) {
                MainMode.Config mainModeConfig = new MainMode.Config();
                mainModeConfig.OpenGacha = locationSlotConfig.OpenGacha;

                // The gacha entry switches to main mode with OpenGacha set, then closes the popup
                // the same way.
                GameModeManager.Instance.SetMode(
                    GameModeManager.GameModeType.MainMode,
                    mainModeConfig, 
                    () => { _cardViewController.OnClickClose(); }, 
                    true
                );
            } else {
                // Entries that are neither campaign nor gacha play the store sound and open the
                // store filtered to Prism.
                AudioManager.Instance.PlayFromAudioBank("hub_store");

                GameObject storeObject = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.2_Store", UILayer.POPUP);
                StoreController storeController = storeObject.GetComponent<StoreController>();

                storeController.Init(StoreController.StoreFilter.Prism);
            }
        }

        #region IScrollViewDelegate Implementation
        int IScrollViewDelegate.CellCount() {
            return _locationSlotConfig == null ? 0 : _locationSlotConfig.Count;
        }

        string IScrollViewDelegate.GetCellPath(int index) {
            // Every row uses the same prefab.
            return "UI/7.0_Abilities/AbilityLocationWidget";
        }

        void IScrollViewDelegate.SetCell(int index, ScrollViewCell cell) {
            if (_locationSlotConfig != null) {
                AbilityCardLocationCell abilityCardLocationCell = cell.GetComponent<AbilityCardLocationCell>();
                // GoToNode is passed as a method group, so clicking a cell calls it with that
                // cell's config.
                abilityCardLocationCell.Init(_locationSlotConfig[index], _ability, GoToNode);
            }
        }
        #endregion
    }
}
