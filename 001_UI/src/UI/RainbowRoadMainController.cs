/*
 * Main event screen. It lists every wave from game data as scroll-view cells, highest wave first,
 * and marks each as unlocked or completed by matching it against the nodes in the server
 * campaigns. SetUpWaves fills the cell list and sets the current uncompleted node, the last
 * completed wave and the unlocked scroll index. OnClickBattle, OnClickReset, UpdateResetButton and
 * CompletedWaveRoutine then read those values, so Init must run before them. SetCell records each
 * bound cell by index in a dictionary. CompletedWaveRoutine waits on that record before playing a
 * cell's completion animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.FTE;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
    public class RainbowRoadMainController : WindowController, IScrollViewDelegate
    {
        public ScrollView WaveScrollView;
        public ProgressBarWidgetController CheckpointBar;
        public TimerWidgetController EventTimer;

        public TMPro.TextMeshProUGUI SoloRank;
        public TMPro.TextMeshProUGUI GuildRank;
        public TMPro.TextMeshProUGUI PrismCurrency;
        public TMPro.TextMeshProUGUI NextCheckpointReward;

        public ButtonBaseController ResetButton;
        public TMPro.TextMeshProUGUI ResetText;
        public TimerWidgetController ResetTimer;

        public ButtonBaseController BattleButton;

        /// <summary>
        /// Cell configs in display order. SetUpWaves appends in data order and then reverses, so
        /// index 0 is the highest wave.
        /// </summary>
        private List<RainbowRoadWaveCellController.Config> _waveCells = new List<RainbowRoadWaveCellController.Config>();
        /// <summary>
        /// Maps a scroll index to the cell last bound at that index. Entries are overwritten as
        /// cells are reused and are never removed.
        /// </summary>
        private Dictionary<int, RainbowRoadWaveCellController> _waveDict = new Dictionary<int, RainbowRoadWaveCellController>();

        private List<Campaign> _rainbowRoadCampaigns;
        private RainbowRoadScores _rainbowPositions;
        private CampaignData _currentData;
        private Node _currentNode;
        /// <summary>
        /// One-based number of the last completed unlocked wave in data order; it keeps its old
        /// value if no unlocked wave is completed.
        /// </summary>
        private int _lastCompletedWave;
        /// <summary>
        /// One-based number of the current uncompleted wave; it is passed to hero select.
        /// </summary>
        private int _currentWave;
        /// <summary>
        /// Display index of the last unlocked wave. It is only stored when SetUpWaves runs with
        /// scrollToCurrent false.
        /// </summary>
        private int _unlockedIndex;

        protected override void Awake()
        {
            // The scroll view asks this controller for its cell count, prefab path and cell
            // binding through IScrollViewDelegate.
            WaveScrollView.Delegate = this;
            if (Setup.FTEEnabled)
            {
                var id = FtueManager.Instance.GetNextAvailableFTE("fte_rainbowroad", false);
                if (id != null)
                {
                    FtueManager.Instance.StartFTE(id);
                }
            }
        }

        private void OnEnable()
        {
            // Paired with the unregister in OnDisable, so currency text refreshes on stat updates
            // only while the screen is active.
            GameEventsManager.Instance.RegisterListener("USER_STATS_UPDATED", UpdatePrismCurrency);
        }

        private void OnDisable()
        {
            GameEventsManager.Instance.UnregisterListener("USER_STATS_UPDATED", UpdatePrismCurrency);
        }

        public void Init(EventCampaignMode.Config config)
        {
            _rainbowRoadCampaigns = config.AvailableCampaignList;
            _rainbowPositions = config.Positions;
            // Passing false stores the unlocked index instead of scrolling. Init picks its own
            // scroll below, depending on whether a campaign was just completed.
            SetUpWaves(false);

            // This runs after SetUpWaves so that _currentData and _currentNode are set.
            // OnClickBattle returns early without them.
            if (config.OpenHeroSelect)
            {
                OnClickBattle();
            }

            var endTime = EventBattleUtility.GetRainbowEventEndTime();
            // An end time of -1 is treated as an ended event: the alert shows at once and no timer
            // starts.
            if (endTime == -1)
            {
                ShowAlertThenLoadHub();
            }
            else if (EventTimer != null)
            {
                EventTimer.Init(endTime, () =>
                {
                    ShowAlertThenLoadHub();
                }, false);
            }

            UpdatePrismCurrency();
            UpdateRanks();
            UpdateResetButton();

            if (config.CompletedCampaign != null)
            {
                // A guaranteed bronze reward on the completed campaign opens a checkpoint result
                // popup first. Its action plays the wave animation only while waves remain.
                if (config.CompletedCampaign.GuaranteedBronze != null && config.CompletedCampaign.GuaranteedBronze.Count > 0)
                {
                    var cellConfig = new RainbowRoadCheckpointController.Config();
                    cellConfig.Wave = _lastCompletedWave;
                    cellConfig.Reward = config.CompletedCampaign.GuaranteedBronze[0].GetValue();
                    var prefabToSpawn = string.Empty;
                    // While the last completed wave is below the total, more waves remain. The
                    // view scrolls to _unlockedIndex + 1, which is the cell just below the latest
                    // unlocked wave in the reversed list.
                    if (_lastCompletedWave < _waveCells.Count)
                    {
                        prefabToSpawn = "UI/23.0_RainbowRoad/23.1.5_PostBattleResultsCheckpoint";
                        WaveScrollView.ScrollToIndex(_unlockedIndex + 1, true);
                    }
                    else
                    {
                        // Every wave is done, so the all-waves result popup is used and the view
                        // stays on the last unlocked wave.
                        prefabToSpawn = "UI/23.0_RainbowRoad/23.5.4_PostBattleResultsAllWaves";
                        WaveScrollView.ScrollToIndex(_unlockedIndex, true);
                    }

                    var windowController = WindowsManager.Instance.OpenWindow(prefabToSpawn, UILayer.POPUP);
                    var checkController = windowController.GetComponent<RainbowRoadCheckpointController>();
                    checkController.Init(cellConfig, () =>
                    {
                        if (_lastCompletedWave < _waveCells.Count)
                        {
                            StartCoroutine(CompletedWaveRoutine());
                        }
                    });
                }
                else
                {
                    StartCoroutine(CompletedWaveRoutine());
                }

                // Clearing it keeps a later Init that reuses this config object from replaying the
                // result popup and animation.
                config.CompletedCampaign = null;
            }
            else
            {
                // Without a just-completed campaign, the view only jumps to the latest unlocked
                // wave.
                StartCoroutine(ScrollRoutine(_unlockedIndex));
            }
        }

        public void OnClickShop()
        {
            var storePrefab = "UI/9.0_Store/9.2_Store";
            var t = WindowsManager.Instance.OpenWindow(storePrefab, UILayer.POPUP);
            var windowController = t.GetComponent<StoreController>();
            windowController.Init(StoreController.StoreFilter.Rainbow);
        }

        public void OnClickLeaderboards()
        {
            var t = WindowsManager.Instance.OpenWindow("UI/23.0_RainbowRoad/23.0_RainbowLeaderboards", UILayer.POPUP);
            var windowController = t.GetComponent<LeaderboardsController>();
            windowController.SetLeaderboardType(LeaderboardType.RAINBOW_ROAD);
        }

        public void OnClickRewards()
        {
            var t = WindowsManager.Instance.OpenWindow("UI/23.0_RainbowRoad/23.6_RainbowRewards", UILayer.POPUP);
        }

        public void OnClickInfo()
        {
            var pop = WindowsManager.Instance.OpenWindow("UI/23.0_RainbowRoad/23.1.3_RainbowRoadInfo", UILayer.POPUP);
            if (pop != null)
            {
                var controller = pop.GetComponent<EventInfoPopupController>();
                if (controller != null)
                {
                    controller.Init("event_rainbowroad");
                }
            }
        }

        public void OnClickBattle()
        {
            if (_currentData == null || _currentNode == null)
                return;

            var t = WindowsManager.Instance.OpenWindow("UI/23.0_RainbowRoad/23.1.1_RainbowCharacterSelect", UILayer.POPUP);
            var windowController = t.GetComponent<RainbowRoadHeroSelectController>();
            // The wave number is one-based, and the total counts all cells, including locked
            // waves.
            windowController.SetUpPopup(_currentData, _currentNode, _currentWave, _waveCells.Count);
        }

        public void OnClickReset()
        {
            if (_currentData == null || _currentNode == null)
                return;

            // Chained server calls: reset the campaign's nodes, refresh the reset button, refetch
            // campaigns, rebuild the waves, then refetch leaderboard positions. Each call shows
            // the throbber and hides it in its callback. Any error ends the chain without a
            // message.
            var onComplete = new Action(() =>
            {
                WindowsManager.ShowThrobber("default_throbber", true);
                CampaignManager.Instance.ResetNodesForCampaign(_currentData, err =>
                {
                    WindowsManager.HideThrobber("default_throbber", true);
                    if (err == null)
                    {
                        // This runs before campaigns are refetched, so the button state is decided
                        // from the current wave data held before the reset.
                        UpdateResetButton();

                        WindowsManager.ShowThrobber("default_throbber", true);
                        CampaignManager.Instance.GetEventCampaigns(
                            (getCampaignsErr, response) =>
                            {
                                WindowsManager.HideThrobber("default_throbber", true);
                                if (getCampaignsErr == null)
                                {
                                    _rainbowRoadCampaigns = response.Campaigns;
                                    // SetUpWaves only appends, so the old configs must be cleared
                                    // first or every wave would appear twice.
                                    _waveCells.Clear();
                                    // Passing true scrolls to the refreshed current wave and
                                    // leaves _unlockedIndex unchanged.
                                    SetUpWaves(true);
                                    WaveScrollView.SetDirty();
                                    WindowsManager.ShowThrobber("default_throbber", true);
                                    ClientManager.Instance.GuildService.GetRainbowRoadLeaderboardPositions((posErr, posResponse) =>
                                    {
                                        WindowsManager.HideThrobber("default_throbber", true);
                                        if (posErr == null)
                                        {
                                            _rainbowPositions = posResponse.Positions;
                                            UpdateRanks();
                                        }
                                    });
                                }
                            });
                    }
                });
            });

            // The alert has a single confirm button; the reset chain runs only when that button's
            // action fires.
            var cnfg = new Alert.Config
            {
                Title = LocalizationManager.Instance.Localize("ID_23_1_2_RESETCHECKPOINT_HEADER"),
                Message = LocalizationManager.Instance.Localize("ID_23_1_2_RESETCHECKPOINT_TEXT"),
                ButtonInfo = new List<string>() { LocalizationManager.Instance.Localize("ID_BUTTON_YES") },
                WindowActions = new List<Action>() { onComplete },
            };

            Alert.Show(cnfg);
        }

        public void OnBackButton()
        {
            var setMainMode = new MainMode.Config();
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, setMainMode, null, false);
        }


        /// <summary>
        /// Rebuilds the wave cells in two passes: server campaign nodes first, then game-data
        /// campaign entries in order.
        /// </summary>
        private void SetUpWaves(bool scrollToCurrent = true)
        {
            // First pass: every server node is keyed as "chapter_nodeId", and the highest chapter
            // seen becomes latestChapter. A repeated key makes Dictionary.Add throw. Campaigns
            // without nodes are skipped.
            int latestChapter = -1;
            var uncompletedNodes = new Dictionary<string, Node>();
            for (int i = 0; i < _rainbowRoadCampaigns.Count; i++)
            {
                if (_rainbowRoadCampaigns[i].Nodes == null)
                {
                    continue;
                }

                for (int k = 0; k < _rainbowRoadCampaigns[i].Nodes.Count; k++)
                {
                    var id = _rainbowRoadCampaigns[i].Chapter + "_" + _rainbowRoadCampaigns[i].Nodes[k].Id;
                    uncompletedNodes.Add(id, _rainbowRoadCampaigns[i].Nodes[k]);

                    if (_rainbowRoadCampaigns[i].Chapter > latestChapter)
                        latestChapter = _rainbowRoadCampaigns[i].Chapter;
                }
            }

            // Second pass: each non-null game-data entry becomes one cell. Wave is j + 1, so
            // skipped null entries still use up a wave number; with a null at j=1, the entry at
            // j=2 is wave 3.
            var campaignDatas = GamedataManager.Instance.Gamedata.Campaign.GetRainbowRoadCampaignData();
            int updatedUnlockedIndex = 0;
            int totalLatestWaves = 0;
            int totalLatestCompletedWaves = 0;
            for (int j = 0; j < campaignDatas.Count; j++)
            {
                if (campaignDatas[j] == null)
                {
                    continue;
                }

                var newCell = new RainbowRoadWaveCellController.Config();
                newCell.CampaignData = campaignDatas[j];

                newCell.Wave = j + 1;

                if (campaignDatas[j].Chapter == latestChapter)
                {
                    totalLatestWaves++;
                    // The checkpoint label is overwritten on each latest-chapter entry with a
                    // guaranteed bronze reward, so the last such entry in data order is shown.
                    if (campaignDatas[j].GuaranteedBronze != null && campaignDatas[j].GuaranteedBronze.Count > 0)
                    {
                        var guaratedReward = campaignDatas[j].GuaranteedBronze[0];
                        NextCheckpointReward.text = guaratedReward.GetValue().ToString();
                    }
                }

                var check = campaignDatas[j].Chapter + "_" + campaignDatas[j].Node;
                // A game-data entry is unlocked only when the server sent a node with the same
                // chapter and node id. The last unlocked j is kept as the scroll target.
                if (uncompletedNodes.ContainsKey(check))
                {
                    updatedUnlockedIndex = j;

                    newCell.Unlocked = true;
                    newCell.Completed = uncompletedNodes[check].IsCompleted();
                    newCell.Node = uncompletedNodes[check];

                    // Progress bar
                    if (campaignDatas[j].Chapter == latestChapter)
                    {
                        // This counts every unlocked wave in the latest chapter, including the
                        // current uncompleted one; the bar code below subtracts it again.
                        totalLatestCompletedWaves++;
                    }

                    // Later entries overwrite earlier ones. The current wave ends as the last
                    // uncompleted unlocked entry, and _lastCompletedWave as the last completed
                    // one.
                    if (!newCell.Completed)
                    {
                        _currentData = campaignDatas[j];
                        _currentNode = uncompletedNodes[check];
                        _currentWave = newCell.Wave;
                    }
                    else
                    {
                        _lastCompletedWave = j + 1;
                    }
                }

                _waveCells.Add(newCell);
            }

            _waveCells.Reverse();
            // Converts the data-order index into an index in the reversed list. With 10 cells and
            // the last unlocked entry at j=3, the result is 10 - 1 - 3 = 6.
            updatedUnlockedIndex = _waveCells.Count - 1 - updatedUnlockedIndex;

            if (scrollToCurrent)
            {
                StartCoroutine(ScrollRoutine(updatedUnlockedIndex));
            }
            else
            {
                _unlockedIndex = updatedUnlockedIndex;
            }

            if (CheckpointBar != null)
            {
                // While an uncompleted wave exists, it is taken out of the count. With 5
                // latest-chapter waves and 3 unlocked, the third still open, this gives 2, so the
                // bar shows 0.4 and "2/5".
                int current = _currentData != null ? totalLatestCompletedWaves - 1 : totalLatestCompletedWaves;
                CheckpointBar.Set(Mathf.Clamp01(((float)current / (float)totalLatestWaves)),
                   Mathf.Clamp(current, 0, totalLatestWaves) + "/" + totalLatestWaves);
            }

            // With no uncompleted unlocked wave, there is nothing to fight, so battle is disabled.
            if (_currentData == null && BattleButton != null)
            {
                BattleButton.SetState(ButtonState.DISABLED);
            }
        }

        private IEnumerator ScrollRoutine(int index)
        {
            // An index past the last cell ends the routine, so a stale index does nothing.
            if (WaveScrollView == null || _waveCells == null || _waveCells.Count <= 0 || index > (_waveCells.Count - 1))
            {
                yield break;
            }

            // It scrolls to index 0 first and waits one frame, then scrolls to the target with the
            // flag false.
            WaveScrollView.ScrollToIndex(0, true);
            yield return null;

            WaveScrollView.ScrollToIndex(index, false);
        }

        private IEnumerator CompletedWaveRoutine()
        {
            if (WaveScrollView == null || _waveCells == null || _waveCells.Count <= 0)
            {
                yield break;
            }

            // The completed wave sits one below the last unlocked wave in the reversed list; this
            // relies on _unlockedIndex from SetUpWaves(false).
            var completedIndex = _unlockedIndex + 1;
            if (completedIndex < 0 || completedIndex > (_waveCells.Count - 1))
            {
                yield break;
            }

            // The invisible throbber is shown for the whole animation and hidden only at the end
            // of the routine.
            WindowsManager.ShowThrobber("invisible_throbber", true);
            WaveScrollView.ScrollToIndex(completedIndex, true);

            // The cell exists only after the scroll view calls SetCell for this index, so the
            // routine polls once per frame.
            while (!_waveDict.ContainsKey(completedIndex))
            {
                yield return null;
            }

            var animComplete = false;
            _waveDict[completedIndex].PlayCompleteAnimation(() =>
            {
                animComplete = true;
            });

            // It waits for the cell's animation callback before returning to the latest unlocked
            // wave.
            while (!animComplete)
            {
                yield return null;
            }

            WaveScrollView.ScrollToIndex(_unlockedIndex, false);
            WindowsManager.HideThrobber("invisible_throbber", true);
        }

        private void UpdatePrismCurrency()
        {
            if (PrismCurrency == null)
                return;

            PrismCurrency.text = ClientManager.Instance.UserStat.PrismCurrency.ToString();
        }

        private void UpdateRanks()
        {
            if (SoloRank == null || GuildRank == null || _rainbowPositions == null)
                return;

            // A position of zero or less is shown as "--" for both the solo and the guild rank.
            if (_rainbowPositions.User > 0)
            {
                SoloRank.text = _rainbowPositions.User.ToString();
            }
            else
            {
                SoloRank.text = "--";
            }

            if (_rainbowPositions.Guild > 0)
            {
                GuildRank.text = _rainbowPositions.Guild.ToString();
            }
            else
            {
                GuildRank.text = "--";
            }
        }

        /// <summary>
        /// With no current wave, reset is disabled. Otherwise the reset timer token decides the
        /// state.
        /// </summary>
        private void UpdateResetButton()
        {
            if (_currentData == null)
            {
                ResetButton.SetState(ButtonState.DISABLED);
            }
            else
            {
                var token = InventoryManager.Instance.Inventory.GetToken("rainbow_road_reset_timer_token");
                // While the token's expiry is later than the server UTC time, the button is
                // disabled and a countdown runs. Its end callback calls this method again, which
                // then finds the token expired and enables the button.
                if (token != null && token.ExpiresAt > ClientManager.Instance.GetUTCTime())
                {
                    ResetButton.SetState(ButtonState.DISABLED);
                    ResetTimer.Init(token.ExpiresAt, () =>
                    {
                        UpdateResetButton();
                    }, false);
                }
                else
                {
                    ResetButton.SetState(ButtonState.IDLE);
                    ResetText.text = LocalizationManager.Instance.Localize("ID_BUTTON_RESET");
                    // Without an active token, any running countdown coroutine on the timer is
                    // stopped so it cannot disable the button again.
                    ResetTimer.StopAllCoroutines();
                }
            }
        }

        private void ShowAlertThenLoadHub()
        {
            // The alert has no close button; its only button returns to the main mode through
            // OnBackButton.
            Alert.Show(
                new Alert.Config
                {
                    Title = LocalizationManager.Instance.Localize("ID_23_9_EVENTCOMPLETE_HEADER"),
                    Message = LocalizationManager.Instance.Localize("ID_23_9_EVENTCOMPLETE_TEXT"),
                    ShowClose = false,
                    ButtonInfo = new List<string>()
                    {
                        LocalizationManager.Instance.Localize("ID_BUTTON_CONTINUE"),
                    },
                    WindowActions = new List<Action>
                    {
                        OnBackButton,
                    },
                });
        }

        public int CellCount()
        {
            return _waveCells.Count;
        }

        public string GetCellPath(int index)
        {
            return "UI/23.0_RainbowRoad/WaveCell";
        }

        /// <summary>
        /// Binds the config at this display index, then records the cell so CompletedWaveRoutine
        /// can find it. A reused index replaces the earlier cell.
        /// </summary>
        public void SetCell(int index, ScrollViewCell cell)
        {
            var windowController = cell.GetComponent<RainbowRoadWaveCellController>();
            windowController.Init(_waveCells[index]);
            if (_waveDict.ContainsKey(index))
            {
                _waveDict[index] = windowController;
            }
            else
            {
                _waveDict.Add(index, windowController);
            }
        }
    }
}
