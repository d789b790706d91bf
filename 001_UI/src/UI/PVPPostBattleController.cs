/*
 * Runs the results window after a PVP match. Init takes a PVPResultsConfig, fills the player and
 * opponent widgets, and reports rank analytics. It shows the trophy change colored by sign and
 * sets up the reward chest from the match drops, then ResultsRoutine plays the animations in order
 * and shows the Continue button. OnClickContinue goes back to guild mode if the match started
 * there. Otherwise it enters PVP mode, passing the stars received and any trophies gained so the
 * main PVP screen can play its fly effects.
 */
using System;
using System.Collections;
using BELNEZA;
using Debug = BELNEZA.Debug;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Service;
using BELNEZA.FTE;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class PVPPostBattleController : WindowController
    {
        /// <summary>
        /// Holds the match outcome filled in by the caller. TrophyDelta can be negative, and
        /// matchResponse can be null, in which case the reward group is hidden.
        /// </summary>
        public class PVPResultsConfig
        {
             public PVPMode.PVPInfo oldPvpInfo;
            public bool win;

            public int opponentStars;
            public int playerStars;

            public string playedCharId;
            public string opponentCharId;

            public PVPMatchCompleteResponse matchResponse;

            public string sceneID;

            public int TrophyDelta;
            public int StarsReceived;
        }
        
        [SerializeField] private TextMeshProUGUI _ReceivedTrophies;
        [SerializeField] private TextMeshProUGUI _ReceivedEssence;

        [SerializeField] private PVPPostBattlePlayerWidget _PlayerWidget;
        [SerializeField] private PVPPostBattlePlayerWidget _OpponentWidget;

        [SerializeField] private GameObject _RewardGroup;
        [SerializeField] private Image _RewardChest;
        [SerializeField] private GameObject _ChestGlow;
        [SerializeField] private TextMeshProUGUI _ChestName;
        [SerializeField] private TextMeshProUGUI _LeagueText;

        [SerializeField] private ButtonBaseController _ContinueButton;

        [SerializeField] private Image _Background;

        [SerializeField] private Animation _TrophyAnimation;
        [SerializeField] private Animation _ChestAnimation;

        [SerializeField] private TextMeshProUGUI _CannotLoseText;

        [SerializeField] private GameObject _ViewReplayButton;
        /// <summary>
        /// These counts are handed to PVP mode on Continue. _trophiesReceived is set only for a
        /// positive delta, so after a loss the main screen shows no trophy effect.
        /// </summary>
        private int _starsReceived;
        private int _trophiesReceived;
        private bool _showTrophies = true;

        private void Update()
        {
        }

        /// <summary>
        /// A null config or a missing widget stops setup before anything is shown, and
        /// ResultsRoutine is not started.
        /// </summary>
        public void Init(PVPResultsConfig resultsConfig)
        {
            if (resultsConfig == null)
            { 
                return;
            }

            if (_PlayerWidget == null || _OpponentWidget == null)
            {
                return;
            }

            var backgroundSprite    = UIManager.LoadSprite("UI/CommonIcons/PVP/" + resultsConfig.sceneID, false, AssetStorage.TEMPORARY);
            if(backgroundSprite != null)
            {
                _Background.sprite      = backgroundSprite;
            }
            _starsReceived = resultsConfig.StarsReceived;

            var playerInfo          = ClientManager.Instance.PVPService.PCInfo;
            var oppInfo             = ClientManager.Instance.PVPService.OpponentInfo;

            _PlayerWidget.Init(resultsConfig.win, playerInfo.Nickname, playerInfo.GuildId, playerInfo.GuildIcon, resultsConfig.playerStars, resultsConfig.playedCharId, playerInfo.Trophies);
            _OpponentWidget.Init(!resultsConfig.win, oppInfo.Nickname, oppInfo.GuildId, oppInfo.GuildIcon, resultsConfig.opponentStars, resultsConfig.opponentCharId, oppInfo.Trophies);

            // Rate My App Analytics: Major: league change Minor: Trophies change
            int majorChange = 0;
            // The league change is the current league minus the stored old league. For example, a
            // move from league 3 to league 4 reports 1. With no stored config, it reports 0.
            if (CharacterManager.Instance.GetPreviousTeamConfig() != null)
            {
                majorChange = (int) (ClientManager.Instance.UserStat.League - (SafeInt) CharacterManager.Instance.GetPreviousTeamConfig().OldPlayerLeague);
            }

            // Report guild rank event
            if (resultsConfig.matchResponse != null)
            {
                // The guild event reports only the guild's totals and position. Both change fields
                // are 0.
                AnalyticsManager.RankInfo showGuildRankEvent = new AnalyticsManager.RankInfo
                {
                    rank_type = "pvp_guild", //PvP guild rank
                    rank_minor_change = 0, //guild total score delta
                    rank_major_change = 0, //total position delta
                    rank_minor_balance = resultsConfig.matchResponse.GuildTotalScore, //guild total score
                    rank_major_balance = resultsConfig.matchResponse.GuildPosition //total position
                };
                AnalyticsManager.Instance.ReportRankEvent(showGuildRankEvent);
            }

            // Report pvp rank event
            AnalyticsManager.RankInfo showPVPRankEvent = new AnalyticsManager.RankInfo
            {
                rank_type = "pvp", //PvP rank
                rank_minor_change = resultsConfig.TrophyDelta, //Trophies earned
                rank_minor_balance = (int) ClientManager.Instance.UserStat.Trophies, //Trophies
                rank_major_balance = (int) ClientManager.Instance.UserStat.League,//League
                rank_major_change = majorChange, //League change
            };
            AnalyticsManager.Instance.ReportRankEvent(showPVPRankEvent);


            // A zero delta shows a white "0". The cannot-lose note appears unless the current
            // battle mode data marks a friendly match.
            if (resultsConfig.TrophyDelta == 0)
            {
                _ReceivedTrophies.faceColor = Color.white; // Here because delta can be 0 if trophies are 0
                _ReceivedTrophies.text      = "0";
                var battleModeData = (GameModeManager.Instance.CurrentModeData as BattleMode.ModeData);
                if (battleModeData  != null && battleModeData.IsFriendlyPVP)
                {
                    _CannotLoseText.gameObject.SetActive(false);
                }
                else
                {
                    _CannotLoseText.gameObject.SetActive(true);
                }
            }
            else
            {
                _CannotLoseText.gameObject.SetActive(false);
                // A positive delta shows in green and is kept for the main screen. A negative
                // delta, such as -12, shows a red "-12" and is not kept.
                if (resultsConfig.TrophyDelta > 0)
                {
                    _ReceivedTrophies.faceColor = Color.green;
                    _ReceivedTrophies.text      = "+" + Mathf.Abs(resultsConfig.TrophyDelta);
                    _trophiesReceived           = resultsConfig.TrophyDelta;
                }
                else
                {
                    _ReceivedTrophies.faceColor = Color.red;
                    _ReceivedTrophies.text      = "-" + Mathf.Abs(resultsConfig.TrophyDelta);
                }
            }

            // The essence label is always "0".
            _ReceivedEssence.text       = "0";

            // The reward group is hidden when there is no match response or when no chest can be
            // set up from it.
            if (resultsConfig.matchResponse != null)
            {
                if (!SetUpRewardChest(resultsConfig.matchResponse))
                {
                    _RewardGroup.SetActive(false);
                }
            }
            else
            {
                _RewardGroup.SetActive(false);
            }

            StartCoroutine(ResultsRoutine());
        }

        public void OnClickContinue() // (OI-20043)
        {
            // Close runs in the SetMode callback, so this window stays up until the mode switch
            // reports back.
            BattleMode.ModeData modeData = (GameModeManager.Instance.CurrentModeData as BattleMode.ModeData);
            if (modeData != null && modeData.PrevModeType == GameModeManager.GameModeType.GuildMode)
            {
                GuildMode.Config modeConfig = new GuildMode.Config();
                GameModeManager.Instance.SetMode(GameModeManager.GameModeType.GuildMode, modeConfig, ()=>
                {
                    Close();
                });
            }
            else
            {
                var modeConfig             = new PVPMode.Config();
                modeConfig.StarsReceived   = _starsReceived;
                modeConfig.TrophiesReceived   = _trophiesReceived;
                GameModeManager.Instance.SetMode(GameModeManager.GameModeType.PVPMode, modeConfig, () => { Close(); });
            }
        }

        /// <summary>
        /// Each of the first three steps polls a flag every frame until that animation's callback
        /// clears it. If a callback never fires, the Continue button never appears. The chest
        /// animation is started without waiting, and the replay button stays hidden.
        /// </summary>
        private IEnumerator ResultsRoutine()
        {
            _TrophyAnimation.gameObject.SetActive(false); 
            _ChestAnimation.gameObject.SetActive(false);
            _ContinueButton.gameObject.SetActive(false);
            _ViewReplayButton.SetActive(false);

            // mini star animations for players
            bool waitForAnimation = true;
            _PlayerWidget.AnimateStars(()=>{waitForAnimation = false;});
            while (waitForAnimation)
            {
                yield return null;
            }

            waitForAnimation = true;
            _OpponentWidget.AnimateStars(() => { waitForAnimation = false; });
            while (waitForAnimation)
            {
                yield return null;
            }

            // trophy display anim
            waitForAnimation = true;
            _TrophyAnimation.gameObject.SetActive(true);
            StartCoroutine(_TrophyAnimation.PlayWithCallback(()=>{waitForAnimation = false;}));
            while (waitForAnimation)
            {
                yield return null;
            }

            // chest display anim
            _ChestAnimation.gameObject.SetActive(true);
            _ChestAnimation.Play();
            _ContinueButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// This only does something when a preview recording is available.
        /// </summary>
        public void OnClickViewReplay() //(OI-20046)
        {
            // needs to be Battle mode
            if (ReplayManager.IsPreviewAvailable())
            {
                ReplayManager.PreviewRecording();
            }
        }

        /// <summary>
        /// This uses the first drop whose ID starts with the chest prefix. It returns false when
        /// drops are null or no drop matches, and the caller then hides the reward group.
        /// </summary>
        private bool SetUpRewardChest(PVPMatchCompleteResponse matchResponse)
        {
            var drops = matchResponse.Drops;

            if (drops == null)
            {
                Debug.LogWarning("PVP Match response drop is null.");
                return false;
            }

            var chestPrefix = GamedataManager.Instance.Gamedata.Constants.GetPVPChestRecipePrefix();

            IConsumable chestDrop = null;
            for (int i = 0; i < drops.Count; ++i)
            {
                if (drops[i].GetID().StartsWith(chestPrefix))
                {
                    chestDrop = drops[i];
                    break;
                }
            }

            if (chestDrop == null)
            {
                Debug.LogWarning("Could not find chest recipe in the drops.");
                return false;
            }

            var chestID = chestDrop.GetID();

            // For rate us analytics
            if (chestID.Contains("gold"))
            {
                RateMyAppUtil.Flag();
            }

            // The ID is split at its last underscore. For example, "abc_def_5" gives the image
            // path "abc_def" and the league text "League 5".
            var lastUscrIndex           = chestID.LastIndexOf('_');
            var imagePath               = chestID.Substring(0, lastUscrIndex);
            var leagueStr               = chestID.Substring(lastUscrIndex + 1);

            _RewardChest.sprite         = UIManager.LoadSprite("UI/CommonIcons/PVP/" + imagePath, false, AssetStorage.TEMPORARY);
            _LeagueText.text            = "League " + leagueStr;
            // The glow shows only when the drop was actually rewarded. Otherwise, the name says
            // the slots were full and names the chest that was missed.
            _ChestGlow.SetActive(matchResponse.DropsRewarded);

            if (matchResponse.DropsRewarded)
            {
                _ChestName.text             = chestDrop.GetLocalizedName();
            }
            else
            {
                _ChestName.text             = "Slots full! You could have received: " +  chestDrop.GetLocalizedName();
            }

            return true;
        }
    }
}
