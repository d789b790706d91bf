/*
 * Drives the PVP hub screen, showing the player's league, season timer, ranks and chests, and
 * playing effects for what the last match awarded. Init takes a PVPMode.Config holding the match's
 * StarsReceived and TrophiesReceived counts, refreshes every label, then takes one of four paths:
 * the tutorial name-entry popup, a league-up popup, a league-down popup, or the normal path. The
 * normal path waits for the "ANIMATE_PVP_MAIN_VIEW" event, whose handler runs two coroutines that
 * fly stars and trophies into place. Each coroutine zeroes its count in _config so the effect
 * plays once, and Update stops running effects whenever a popup is open. The battle button is
 * hidden when the opponent search opens and shown again through OnCancel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.FTE;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class PVPMainController : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance and only read here. When it is null, Refresh leaves the season
        /// timer, season text and both rank labels untouched.
        /// </summary>
        public static PVPSeasonInfo SeasonInfo;

        [SerializeField] private PVPPlayerInfoController _PlayerInfoWidget;
        [SerializeField] private TextMeshProUGUI _PlayerLeagueText;
        [SerializeField] private Image _PlayerLeagueImage;

        [SerializeField] private PVPChestsDisplayController _ChestSlotsController;
        [SerializeField] private PVPStarChestController _StarChestController;
        [SerializeField] private GameObject _BattleButton;
        [SerializeField] private Image _GuildsButtonIcon;
        [SerializeField] private TextMeshProUGUI _WinStreakText;

        [SerializeField] private FXUIOriginController _FlyFXOrigin;
        [SerializeField] private FXUIDestinationController _TrophiesFlyFX;
        [SerializeField] private FXUIDestinationController _StarChestFlyFX;

        [SerializeField] private GlobalTopBarController _TopBar;

        [SerializeField] private TextMeshProUGUI _SeasonText;
        [SerializeField] private TimerWidgetController _SeasonTimer;
        [SerializeField] private TextMeshProUGUI _SoloRank;
        [SerializeField] private TextMeshProUGUI _GuildRank;

        /// <summary>
        /// Set by Init. RefreshChests compares it with null, so before Init runs the star chest is
        /// refreshed with 0.
        /// </summary>
        private PVPMode.Config               _config;
        /// <summary>
        /// These flags are true only while a fly coroutine is inside its wait, so Update can stop
        /// the matching effect if a popup opens.
        /// </summary>
        private bool                         _starFxPlaying   = false;
        private bool                         _trophyFxPlaying = false;

        /// <summary>
        /// Refresh runs first so the labels are filled before any popup opens over them.
        /// </summary>
        public void Init(PVPMode.Config config)
        {
            _config = config;

            Refresh();
            // ScreenToOpen is set back to MAIN after the character screen opens, so a later Init
            // with the same config won't open that screen again.
            if (config.ScreenToOpen == PVPMode.PVPScreens.SELECT_CHAR)
            {
                _PlayerInfoWidget.OnClickSelectCharacter();
                _config.ScreenToOpen = PVPMode.PVPScreens.MAIN;
            }

            // The league comparisons below read OldPlayerLeague from this stored config, so a
            // baseline must exist before they run.
            if (CharacterManager.Instance.GetPreviousTeamConfig() == null)
            {
                // Store the players teams
                CharacterManager.Instance.StoreOldTeamConfig();
            }

            // The name-entry check comes before the league checks, so during the PVP name tutorial
            // no league popup or fly effect is set up.
            if (FtueManager.Instance.InTutorial &&
                !FtueManager.Instance.IsFTEComplete(GamedataManager.Instance.Gamedata.Constants.GetPVPNameFTEID()))
            {
                OpenNameSelectScreen();
            }
            else if (CharacterManager.Instance.GetPreviousTeamConfig().OldPlayerLeague <
                     (int) ClientManager.Instance.UserStat.League)
            {
                // The player has gone up in league
                PlayLeagueUpAnim(()=>
                {
                    // This runs only when the league-up popup invokes its callback.
                    // RefreshImmediate then zeroes both received counts, and since no event
                    // listener is registered on this path, the fly effects never play.
                    RateMyAppUtil.Trigger();
                    RefreshImmediate();
                });
            }
            else if (CharacterManager.Instance.GetPreviousTeamConfig().OldPlayerLeague >
                     (int) ClientManager.Instance.UserStat.League)
            {
                // The player has gone down in league
                PlayLeagueDownAnim(()=>
                {
                    // This follows the same flow as the league-up case, but the callback comes
                    // from the leagues info popup.
                    RateMyAppUtil.Trigger();
                    RefreshImmediate();
                });
            }
            else
            {
                if (_config.TrophiesReceived > 0)
                {
                    // The label starts at the total before this match so TrophyFXRoutine can later
                    // count it up. For example, with 120 trophies and 15 received, it shows 105
                    // until the effect ends.
                    _PlayerInfoWidget.GetTrophiesText().text = (ClientManager.Instance.UserStat.Trophies - (SafeInt) _config.TrophiesReceived).ToString();
                }

                if (_config.StarsReceived > 0)
                {
                    var recipeID    = GamedataManager.Instance.Gamedata.Constants.GetPVPStarChestRecipe();
                    var requiredQty = GamedataManager.Instance.Gamedata.Constants.GetStarChestRequiredCount();
                    var currentQty  = InventoryManager.Instance.GetQuantity(recipeID);

                    // currentQty minus StarsReceived is the count before this match. For example,
                    // with 10 required, 3 received and 13 held, the count was already 10 before
                    // the match, so no star animation plays. With 12 held it was 9, and the
                    // animation is kept.
                    if (currentQty - _config.StarsReceived >= requiredQty)
                    {
                        // We need to set this to 0 so the animation does not trigger because
                        _config.StarsReceived = 0;
                    }
                }
                // The chest slots get the top bar reference here, on this path only.
                if (_ChestSlotsController != null)
                {
                    _ChestSlotsController.Init(_TopBar);
                }
                // At any point this step can be skipped if there is no new info to animate. So we need
                // Signals coming from the chest state change to signal to go to the next step
                GameEventsManager.Instance.RegisterListener("ANIMATE_PVP_MAIN_VIEW", PlayStarAndTrophyFX);
                // On this path the rating prompt is triggered at once. The league paths trigger it
                // only after their popup's callback.
                RateMyAppUtil.Trigger();
                //trigger rate us: when did they come back to the that screen
            }
        }

        /// <summary>
        /// This is checked every frame. Stopping an effect does not stop its coroutine, so after
        /// the wait the star-count broadcast or trophy count-up still happens.
        /// </summary>
        private void Update()
        {
            if(WindowsManager.Instance.ActiveWindows(UILayer.POPUP) > 0)
            {
                if (_starFxPlaying)
                {
                    _StarChestFlyFX.StopEC();
                    _starFxPlaying = false;
                }
                if(_trophyFxPlaying)
                {
                    _TrophiesFlyFX.StopEC();
                    _trophyFxPlaying = false;
                }
            }
        }

        private void OnDestroy()
        {
            // This runs even when Init took a path that never registered the listener.
            GameEventsManager.Instance.UnregisterListener("ANIMATE_PVP_MAIN_VIEW", PlayStarAndTrophyFX);
        }

        /// <summary>
        /// RefreshChests reads _config.StarsReceived before the zeroing below, so the star chest
        /// still gets the pending stars. Storing the team config makes the current league the
        /// baseline for the next Init.
        /// </summary>
        private void RefreshImmediate()
        {
            // This is like refresh but immediately clears out the stars and trophies received value
            RefreshChests();
            GameEventsManager.Instance.BroadcastMessage("ANIMATE_STAR_CHEST_COUNT");
            CharacterManager.Instance.StoreOldTeamConfig();
            _config.StarsReceived = 0;
            _config.TrophiesReceived  = 0;
        }

        /// <summary>
        /// Both coroutines start in the same frame and run side by side. Each does nothing when its
        /// count is already 0.
        /// </summary>
        private void PlayStarAndTrophyFX()
        {
            StartCoroutine(StarFXRoutine());
            StartCoroutine(TrophyFXRoutine());
        }

        private IEnumerator StarFXRoutine()
        {
            // The count is zeroed before the wait, so if the event fires again during the flight,
            // the effect does not replay.
            if (_config.StarsReceived > 0)
            {
                _StarChestFlyFX.PlayFlyFX(_FlyFXOrigin);
                _starFxPlaying = true;
                _config.StarsReceived = 0;

                // The wait lasts for the origin's Duration, so the star chest count updates after
                // the flight.
                yield return new WaitForSeconds(_FlyFXOrigin.Duration);

                GameEventsManager.Instance.BroadcastMessage("ANIMATE_STAR_CHEST_COUNT");
            }
            _starFxPlaying = false;
        }

        private IEnumerator TrophyFXRoutine()
        {
            if (_config.TrophiesReceived > 0)
            {
                _TrophiesFlyFX.PlayFlyFX(_FlyFXOrigin);
                _trophyFxPlaying = true;
                _config.TrophiesReceived = 0;

                yield return new WaitForSeconds(_FlyFXOrigin.Duration);

                // The label counts up from the lowered value set in Init to the real total, with
                // 1f as the duration argument.
                _PlayerInfoWidget.GetTrophiesText().Animate(ClientManager.Instance.UserStat.Trophies.ToString(), 1f);
            }
            _trophyFxPlaying = false;
        }

        /// <summary>
        /// If the window fails to open, the callback never runs, so RefreshImmediate and the rating
        /// trigger are skipped.
        /// </summary>
        private void PlayLeagueUpAnim(Action callback)
        {
            GameObject leaderboardsPopup = WindowsManager.Instance.OpenWindow("UI/17.0_DailyPvp/17.4.3.1_NewLeaguePopup", UILayer.POPUP);
            if (leaderboardsPopup != null)
            {
                var popupController = leaderboardsPopup.GetComponent<PVPLeagueLevelUpController>();
                popupController.Init(callback);
            }
        }

        /// <summary>
        /// This opens the same window as OnClickLeagueBanner, but passes true and a callback so the
        /// league-down path can finish.
        /// </summary>
        private void PlayLeagueDownAnim(Action callback)
        {
            GameObject leaderboardsPopup = WindowsManager.Instance.OpenWindow("UI/17.0_DailyPvp/17.6_Leagues", UILayer.POPUP);
            if (leaderboardsPopup != null)
            {
                var popupController = leaderboardsPopup.GetComponent<PVPLeaguesInfoController>();
                popupController.Init(true, callback);
            }
        }

        /// <summary>
        /// This is the name popup's callback. A null or empty name leaves the player widget as it
        /// was.
        /// </summary>
        private void OnUsernameConfirmed(string username)
        {
            if (!string.IsNullOrEmpty(username))
            {
                _PlayerInfoWidget.Init();
            }
        }

        /// <summary>
        /// Init calls this, and so does the season timer's callback after new PvP info arrives. If
        /// a guild or league sprite fails to load, the old guild sprite is kept.
        /// </summary>
        public void Refresh()
        {
            _PlayerInfoWidget.Init();
            if (_GuildsButtonIcon != null)
            {
                var icon = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/" + ClientManager.Instance.UserStat.GuildIcon, false, AssetStorage.TEMPORARY);
                if (icon != null)
                {
                    _GuildsButtonIcon.sprite = icon;
                }
            }

            var rank = (int) ClientManager.Instance.UserStat.League;

            // For example, league 3 loads icon_league_3. If that sprite is missing, the
            // icon_league_0 sprite is used instead.
            var leaugeImage = UIManager.LoadSprite("UI/CommonIcons/LeagueIcons/icon_league_" + rank, false, AssetStorage.TEMPORARY);
            if (leaugeImage == null)
            {
                leaugeImage = UIManager.LoadSprite("UI/CommonIcons/LeagueIcons/icon_league_0", false, AssetStorage.TEMPORARY);
            }
            if (_PlayerLeagueImage != null)
            {
                _PlayerLeagueImage.sprite = leaugeImage;
            }

            if (_PlayerLeagueText != null)
            {
                _PlayerLeagueText.text = string.Format(LocalizationManager.Instance.Localize("ID_17_LEAGUE"), rank);
            }
            if (_WinStreakText != null)
            {
                _WinStreakText.text = string.Format(LocalizationManager.Instance.Localize("ID_17_WINSTREAK"), ClientManager.Instance.UserStat.WinStreak);
            }

            if (SeasonInfo != null)
            {
                if (_SeasonTimer != null)
                {
                    // When EndTime is reached, the season number is read before the fetch, so the
                    // alert names the season that just ended even after Refresh loads new data.
                    // The throbber is hidden whether or not the fetch fails. On error, nothing
                    // else happens.
                    _SeasonTimer.Init(SeasonInfo.EndTime, () =>
                    {
                        int currentSeason = SeasonInfo.CurrentSeason;
                        WindowsManager.ShowThrobber("default_throbber", true);
                        ClientManager.Instance.UserService.GetPvpInfo((err) =>
                        {
                            WindowsManager.HideThrobber("default_throbber", true);
                            if (err == null)
                            {
                                Refresh();
                                if (!FtueManager.Instance.InTutorial)
                                {
                                    Alert.Show(new Alert.Config()
                                    {
                                        Title     = string.Format(LocalizationManager.Instance.Localize("ID_17_SEASONS"), currentSeason),
                                        Message   = string.Format(LocalizationManager.Instance.Localize("ID_17_9_2_BODY"), currentSeason),
                                        UILayer   = UILayer.POPUP
                                    });
                                }
                            }
                        });
                    }, false);
                }

                if (_SeasonText != null)
                {
                    _SeasonText.text = string.Format(LocalizationManager.Instance.Localize("ID_17_SEASONENDS"), SeasonInfo.CurrentSeason);
                }

                if (_SoloRank != null)
                {
                    // A rank of 0 or less shows "--" rather than a number. The guild rank below
                    // follows the same rule.
                    if (SeasonInfo != null && SeasonInfo.UserRank > 0)
                    {
                        _SoloRank.text = SeasonInfo.UserRank.ToString();
                    }
                    else
                    {
                        _SoloRank.text = "--";
                    }
                }

                if (_GuildRank != null)
                {
                    if (SeasonInfo != null && SeasonInfo.GuildRank > 0)
                    {
                        _GuildRank.text = SeasonInfo.GuildRank.ToString();
                    }
                    else
                    {
                        _GuildRank.text = "--";
                    }
                }
            }
        }

        /// <summary>
        /// Each step checks for null, so if the window or its controller is missing, nothing
        /// happens and OnUsernameConfirmed is never called.
        /// </summary>
        private void OpenNameSelectScreen()
        {
            if (WindowsManager.Instance != null)
            {
                GameObject nameSelectScreen = WindowsManager.Instance.OpenWindow("UI/17.0_DailyPvp/17_EnterName", UILayer.POPUP);
                if (nameSelectScreen != null)
                {
                    var nameSelectController = nameSelectScreen.GetComponent<PVPUsernameSelectionPopup>();
                    if (nameSelectController != null)
                    {
                        nameSelectController.Init(OnUsernameConfirmed);
                    }
                }
            }
        }

        public void OnClickNameSelect()
        {
        }

        /// <summary>
        /// When every chest slot is full, the player is warned first. The alert's single action is
        /// ShowBattleSearch, so they can still go on to battle.
        /// </summary>
        public void OnClickBattle()
        {
            if (_ChestSlotsController != null && _ChestSlotsController.AreSlotsFull())
            {
                var alertConfig = new Alert.Config()
                {
                    Title               = LocalizationManager.Instance.Localize("ID_17_1_PVP_CHEST_FULLSLOTS_TITLE"),
                    Message             = LocalizationManager.Instance.Localize("ID_17_1_PVP_CHEST_FULLSLOTS_TEXT"),
                    WindowActions       = new List<Action>() { ShowBattleSearch},
                    ButtonInfo          = new List<string>() { LocalizationManager.Instance.Localize("ID_BUTTON_PVPBATTLE") },
                    UILayer             = UILayer.POPUP,
                };
                Alert.Show(alertConfig);
            }
            else
            {
                ShowBattleSearch();
            }
        }

        public void OnClickRankings()
        {
            WindowsManager.Instance.OpenWindow("UI/21.0_Leaderboards/21.0_Leaderboards", UILayer.POPUP);
        }

        /// <summary>
        /// This only shows an alert, with the history button's label inserted into the coming-soon
        /// message.
        /// </summary>
        public void OnClickHistory()
        {
            var alertConfig = new Alert.Config()
            {
                Title               = LocalizationManager.Instance.Localize("ID_17_1_BUTTON_HISTORY"),
                Message             = string.Format(LocalizationManager.Instance.Localize("ID_FEATURE_COMING_SOON"), LocalizationManager.Instance.Localize("ID_17_1_BUTTON_HISTORY")),
                UILayer             = UILayer.POPUP,
            };
            Alert.Show(alertConfig);
        }

        public void OnClickOzTV()
        {
        }

        /// <summary>
        /// This opens the rewards window and sets it to show PVP rank rewards.
        /// </summary>
        public void OnClickPrizes() //(OI-19903)
        {
            var leaderboardsPopup = WindowsManager.Instance.OpenWindow("UI/17.0_DailyPvp/17.9_Rewards", UILayer.POPUP);
            var controller = leaderboardsPopup.GetComponent < RainbowRoadRewardsController >();
            controller.SetRewardsType(RankRewardsType.PVP);
        }

        /// <summary>
        /// The current mode's data and type are stored in the guild config so guild mode has what
        /// it needs to return here.
        /// </summary>
        public void OnClickGuilds() //(OI-19904)
        {
            var modeConfig = new GuildMode.Config();
            modeConfig.PrevModeData = GameModeManager.Instance.CurrentModeData;
            modeConfig.PrevModeType = GameModeManager.Instance.CurrentModeType;

            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.GuildMode, modeConfig);
        }

        /// <summary>
        /// Confirming opens the opponent search with true as its second argument. The second action
        /// is empty, so declining just closes the alert.
        /// </summary>
        public void OnClickPractice() //(OI-19901)
        {
            var alertConfig = new Alert.Config()
            {
                Title         = LocalizationManager.Instance.Localize("ID_17_1_TRAINING_POPUP_TITLE"),
                Message       = LocalizationManager.Instance.Localize("ID_17_1_TRAINING_POPUP_BODY"),
                WindowActions = new List<Action>() { () =>
                {
                  GameObject searchScreen = WindowsManager.Instance.OpenWindow("UI/17.0_DailyPvp/17.4_SearchOpponent", UILayer.POPUP);
                  var searchController    = searchScreen.GetComponent<PVPFindOpponentController>();
                  searchController.Init(OnCancel, true);
                }, () =>
                {
                }                                                       },
                ButtonInfo    = new List<string>() { LocalizationManager.Instance.Localize("ID_BUTTON_TRAINING"), LocalizationManager.Instance.Localize("ID_BUTTON_NO") },
                UILayer       = UILayer.POPUP,
            };

            Alert.Show(alertConfig);
        }

        /// <summary>
        /// This passes false and no callback, unlike the league-down path.
        /// </summary>
        public void OnClickLeagueBanner()
        {
            var leaderboardsPopup = WindowsManager.Instance.OpenWindow("UI/17.0_DailyPvp/17.6_Leagues", UILayer.POPUP);
            if (leaderboardsPopup != null)
            {
                var popupController = leaderboardsPopup.GetComponent<PVPLeaguesInfoController>();
                popupController.Init(false, null);
            }
        }

        /// <summary>
        /// This opens the shared event info popup with the "event_pvp" key.
        /// </summary>
        public void OnClickInfo()
        {
            var infoPopup = WindowsManager.Instance.OpenWindow("UI/23.0_RainbowRoad/23.1.3_RainbowRoadInfo", UILayer.POPUP);
            if (infoPopup != null)
            {
                var popupController = infoPopup.GetComponent<EventInfoPopupController>();
                if (popupController != null)
                {
                    popupController.Init("event_pvp");
                }
            }
        }

        /// <summary>
        /// The star chest gets the stars not yet animated, so its display can account for them.
        /// </summary>
        public void RefreshChests()
        {
            if (_StarChestController != null)
            {
                if (_config != null)
                {
                    _StarChestController.Refresh(_config.StarsReceived);
                }
                else
                {
                    _StarChestController.Refresh(0);
                }
            }

            if (_ChestSlotsController != null)
            {
                _ChestSlotsController.Refresh();
            }
        }

        /// <summary>
        /// This switches to main mode with a default config.
        /// </summary>
        public void QuitPVP()
        {
            var modeConfig = new MainMode.Config();

            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, modeConfig);
        }

        /// <summary>
        /// OnCancel is passed to the search screen so the hidden battle button comes back if the
        /// search is cancelled.
        /// </summary>
        private void ShowBattleSearch()
        {
            // Disable button to avoid future hits
            _BattleButton.SetActive(false);

            GameObject searchScreen = WindowsManager.Instance.OpenWindow("UI/17.0_DailyPvp/17.4_SearchOpponent", UILayer.POPUP);
            var searchController    = searchScreen.GetComponent<PVPFindOpponentController>();
            searchController.Init(OnCancel);
        }

        private void OnCancel()
        {
            // Enable battle button if we cancel our search
            _BattleButton.SetActive(true);
        }
    }
}
