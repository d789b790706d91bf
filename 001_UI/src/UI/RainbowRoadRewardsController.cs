/*
 * Shows a scrolling list of reward tiers for either the rainbow road or the PVP season, with solo
 * and guild tabs. Start picks gamedata lists by the type given to SetRewardsType and opens the
 * solo tab. Each tab handler rebuilds _rewardsConfig from those lists and marks the scroll view
 * dirty. The scroll view has this controller as its delegate and reads the row count, a prefab
 * path and one Config per index, so the list must be rebuilt before every redraw. Under PVP with
 * trophy rewards enabled, the guild tab swaps the header for a rank/trophy switch that rebuilds
 * the list from either season table.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class RainbowRoadRewardsController : WindowController, IScrollViewDelegate
    {
        /// <summary>
        /// One row's data. Level and LevelTo bound the tier. Rainbow rows use Reward, while season
        /// rows carry SeasonRewards instead.
        /// </summary>
        public class Config
        {
            public int Level;
            public int LevelTo;
            public int Reward;
            public bool LastCell;
            public bool IsTrophyReward;
            public List<GamedataKeyValueStringInteger> SeasonRewards;
        }

        public ScrollView RewardScrollView;
        public TextMeshProUGUI HeaderText;
        public ButtonBaseController SoloTabButton;
        public ButtonBaseController GuildTabButton;

        public GameObject GuildRewardsButtonGroup;
        public GameObject RankRewardsButton;
        public GameObject RankRewardsButtonDarken;
        public TextMeshProUGUI RankRewardsButtonText;
        public GameObject TrophyRewardsButton;
        public GameObject TrophyRewardsButtonDarken;
        public TextMeshProUGUI TrophyRewardsButtonText;

        /// <summary>
        /// Which of these lists Start fills depends on _rewardsType, so the lists for the other
        /// type stay null.
        /// </summary>
        private List<RainbowRoadRewardsData> _rewardsData;
        private List<PVPSeasonRewardsData> _seasonRewardsData;
        private List<PVPSeasonTrophiesRewardsData> _seasonTrophiesRewardsData;

        /// <summary>
        /// Cleared and refilled by every SetUp method; it is the only source for CellCount and
        /// SetCell.
        /// </summary>
        private List<Config> _rewardsConfig = new List<Config>();
        /// <summary>
        /// Read by Start, the tab handlers and the delegate methods. It must be set through
        /// SetRewardsType before Start runs.
        /// </summary>
        private RankRewardsType _rewardsType;

        protected override void Awake()
        {
            base.Awake();

            // Wired in Awake so the delegate is in place before Start triggers the first SetDirty.
            RewardScrollView.Delegate = this;
        }

        protected override void Start()
        {
            base.Start();

            //Init
            if (_rewardsType == RankRewardsType.RainbowRoad)
            {
                _rewardsData = GamedataManager.Instance.Gamedata.RainbowRoadRewards.Items;
            }
            else
            {
                _seasonRewardsData = GamedataManager.Instance.Gamedata.PVPSeasonRewards.Items;
                _seasonTrophiesRewardsData = GamedataManager.Instance.Gamedata.PVPSeasonTrophiesRewards.Items;
            }

            // Opening on the solo tab builds the first list.
            OnClickSolo();
        }

        public bool IsPVPTrophyRewardsEnabled()
        {
            return GamedataManager.Instance.Gamedata.Constants.GetPVPTrophyRewardsEnabled() == 1;
        }

        public void SetRewardsType(RankRewardsType type)
        {
            _rewardsType = type;
        }

        public void OnClickSolo()
        {
            // Hides the rank/trophy switch that the guild tab may have shown, and restores the
            // header it replaced.
            if (GuildRewardsButtonGroup != null)
            {
                GuildRewardsButtonGroup.SetActive(false);
            }

            HeaderText.gameObject.SetActive(true);
            SoloTabButton.SetState(ButtonState.SELECTED);
            GuildTabButton.SetState(ButtonState.IDLE);

            // The PVP header is a format string filled with the current season number. The rainbow
            // header takes no argument.
            if(_rewardsType == RankRewardsType.PVP)
            {
                HeaderText.text = System.String.Format(LocalizationManager.Instance.Localize("ID_17_9_1_HEADER_SOLO"), PVPMainController.SeasonInfo.CurrentSeason);
            }
            else
            {
                HeaderText.text = LocalizationManager.Instance.Localize("ID_23_6_RAINBOWREWARDS_SOLO");
            }
            SetUpRewards();
        }

        public void OnClickGuild()
        {
            GuildTabButton.SetState(ButtonState.SELECTED);
            SoloTabButton.SetState(ButtonState.IDLE);

            if (_rewardsType == RankRewardsType.PVP)
            {
                HeaderText.text = System.String.Format(LocalizationManager.Instance.Localize("ID_17_9_1_HEADER_GUILDS"), PVPMainController.SeasonInfo.CurrentSeason);
            }
            else
            {
                HeaderText.text = LocalizationManager.Instance.Localize("ID_23_6_RAINBOWREWARDS_GUILDS");
            }

            // The switch needs both the PVP type and a gamedata constant equal to 1. Otherwise the
            // guild tab simply rebuilds the standard list with guild rewards.
            if (_rewardsType == RankRewardsType.PVP && IsPVPTrophyRewardsEnabled())
            {
                if (GuildRewardsButtonGroup != null)
                {
                    GuildRewardsButtonGroup.SetActive(true);
                }
                HeaderText.gameObject.SetActive(false);

                RankRewardsButtonText.text = LocalizationManager.Instance.Localize("ID_SEASON_RANK_REWARDS");
                TrophyRewardsButtonText.text = LocalizationManager.Instance.Localize("ID_SEASON_TROPHY_REWARDS");

                // Starts the switch on rank rewards, which also sets the darken overlays.
                OnRankRewardsButtonPressed();
            }
            else
            {
                SetUpRewards(true);
            }
        }
        public void OnRankRewardsButtonPressed()
        {
            SetUpGuildRewards(true);
        }

        public void OnTrophyRewardsButtonPressed()
        {
            SetUpGuildRewards(false);
        }
        /// <summary>
        /// Each press rebuilds the list from one season table and darkens the button that is not
        /// selected. For example, rank rewards darken the trophy button.
        /// </summary>
        private void SetUpGuildRewards(bool isRankRewards = false)
        {
            RankRewardsButtonDarken.SetActive(!isRankRewards);
            TrophyRewardsButtonDarken.SetActive(isRankRewards);

            _rewardsConfig.Clear();
            
            // Level and LevelTo hold rank bounds for rank rewards, and trophy bounds for trophy
            // rewards.
            int rewardsCount = isRankRewards ? _seasonRewardsData.Count : _seasonTrophiesRewardsData.Count;

            for (int i = 0; i < rewardsCount; i++)
            {
                Config tmp = new Config();
                if (isRankRewards)
                {
                    tmp.Level = _seasonRewardsData[i].Level;
                    tmp.LevelTo = _seasonRewardsData[i].LevelTo;
                    tmp.SeasonRewards = _seasonRewardsData[i].GuildRewards;
                    // In the rank table the final entry is flagged LastCell.
                    if (i == rewardsCount - 1)
                    {
                        tmp.LastCell = true;
                    }
                }
                else
                {
                    tmp.Level = _seasonTrophiesRewardsData[i].Trophies;
                    tmp.LevelTo = _seasonTrophiesRewardsData[i].TrophiesTo;
                    tmp.SeasonRewards = _seasonTrophiesRewardsData[i].GuildRewards;
                    // In the trophy table the first entry is flagged LastCell instead.
                    if (i == 0)
                    {
                        tmp.LastCell = true;
                    }

                    tmp.IsTrophyReward = true;
                }

                _rewardsConfig.Add(tmp);
            }

            RewardScrollView.SetDirty();
        }
        /// <summary>
        /// Rainbow rows take one integer reward, either the guild or the solo amount. Season rows
        /// take the guild or solo reward list.
        /// </summary>
        private void SetUpRewards(bool isGuildRewards = false)
        {            
            _rewardsConfig.Clear();

            if (_rewardsType == RankRewardsType.RainbowRoad)
            {
                for (int i = 0; i < _rewardsData.Count; i++)
                {
                    Config tmp = new Config();
                    tmp.Level = _rewardsData[i].Level;
                    tmp.LevelTo = _rewardsData[i].LevelTo;

                    if (isGuildRewards)
                    {
                        tmp.Reward = _rewardsData[i].GuildReward;
                    }
                    else
                    {
                        tmp.Reward = _rewardsData[i].SoloReward;
                    }

                    // Flags the final tier so the cell shows it as open-ended, for example "50+".
                    if (i == _rewardsData.Count-1)
                    {
                        tmp.LastCell = true;
                    }

                    _rewardsConfig.Add(tmp);
                }
            }
            else
            {
                for (int i = 0; i < _seasonRewardsData.Count; i++)
                {
                    Config tmp = new Config();

                    tmp.Level = _seasonRewardsData[i].Level;
                    tmp.LevelTo = _seasonRewardsData[i].LevelTo;
                    if (isGuildRewards)
                    {
                        tmp.SeasonRewards = _seasonRewardsData[i].GuildRewards;
                    }
                    else
                    {
                        tmp.SeasonRewards = _seasonRewardsData[i].SoloRewards;
                    }

                    if (i == _seasonRewardsData.Count - 1)
                    {
                        tmp.LastCell = true;
                    }
                    _rewardsConfig.Add(tmp);
                }
            }

            RewardScrollView.SetDirty();
        }

        #region ScrollView
        /// <summary>
        /// Reflects the last rebuild, so it changes after each tab or switch press.
        /// </summary>
        public int CellCount()
        {
            return _rewardsConfig.Count;
        }

        /// <summary>
        /// The prefab depends only on the rewards type, so every row in a list uses the same
        /// widget.
        /// </summary>
        public string GetCellPath(int index)
        {
            if(_rewardsType == RankRewardsType.RainbowRoad)
            {
                return "UI/23.0_RainbowRoad/RainbowRewardWidget";
            }
            else 
            {
                return "UI/17.0_DailyPvp/PVPRewardWidget";
            }
        }

        /// <summary>
        /// Fetches the cell component matching the type-specific prefab from GetCellPath and hands
        /// it the Config at the same index.
        /// </summary>
        public void SetCell(int index, ScrollViewCell cell)
        {
            if(_rewardsType == RankRewardsType.RainbowRoad)
            {
                RainbowRoadRewardCellController sCell = cell.GetComponent<RainbowRoadRewardCellController>();
                sCell.Init(_rewardsConfig[index]);
            }
            else
            {
                PVPSeasonRewardCellController sCell = cell.GetComponent<PVPSeasonRewardCellController>();
                sCell.Init(_rewardsConfig[index]);
            }
        }
        #endregion
    }
}
