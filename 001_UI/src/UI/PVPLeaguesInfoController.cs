/*
 * Lists every league from game data in a scroll view, with one banner cell per league, and acts as
 * that scroll view's data source. After Init, it either scrolls to the player's current league
 * after a short delay or, on a league-up, plays a scroll from the old league to the new one.
 */
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
    public class PVPLeaguesInfoController : WindowController, IScrollViewDelegate
    {
        [SerializeField] private ScrollView _ScrollView;
        [SerializeField] private float _YieldBeforeScrolling = 0.5f;
        private WaitForSeconds _YieldBetweenScrollWait;

        private List<PvpLeagueData> _leagueDataList = new List<PvpLeagueData>();
        private System.Action _onClose;
        private int _playerLeagueIndex;

        /// <summary>
        /// The delegate is wired here, and a single WaitForSeconds is built once for both
        /// coroutines to reuse.
        /// </summary>
        private void Awake()
        {
            _ScrollView.Delegate = this;
            _YieldBetweenScrollWait = new WaitForSeconds(_YieldBeforeScrolling);
        }

        public void Init(bool leagueUp = false,  System.Action onClose = null)
        {
            _onClose = onClose;
            _leagueDataList = GamedataManager.Instance.Gamedata.PvpLeaguesData.Items;
            // Leagues are numbered from 1 but list indexes start at 0, so league 3 maps to index
            // 2.
            _playerLeagueIndex = (int)ClientManager.Instance.UserStat.League - 1;          
            _ScrollView.SetDirty();
            if (leagueUp)
            {
                // The old league defaults to current minus one and is replaced by the value stored
                // in the previous team config when one exists. The config is then stored again.
                int oldLeague = (int)ClientManager.Instance.UserStat.League-1;
                if (CharacterManager.Instance.GetPreviousTeamConfig() != null)
                {
                    oldLeague = CharacterManager.Instance.GetPreviousTeamConfig().OldPlayerLeague;
                }
                PlayLeagueUpAnim(oldLeague);
                CharacterManager.Instance.StoreOldTeamConfig();
            }
            else if(_playerLeagueIndex >=0 && _playerLeagueIndex < _leagueDataList.Count)
            {
                StartCoroutine(FocusPlayerLeagueRoutine());
            }
        }

        /// <summary>
        /// The close callback runs before the base window closes.
        /// </summary>
        private void Close()
        {
            if (_onClose != null)
            {
                _onClose();
            }
            base.Close();
        }

        private IEnumerator FocusPlayerLeagueRoutine()
        {
            yield return _YieldBetweenScrollWait;
            _ScrollView.ScrollToIndex(_playerLeagueIndex, false);
        }
        
        private void PlayLeagueUpAnim(int oldLeague)
        {
            StartCoroutine(LeagueLevelUpRoutine(oldLeague));
        }

        /// <summary>
        /// First scrolls to the old league, then waits for the cached delay, then scrolls to the
        /// current league's index.
        /// </summary>
        private IEnumerator LeagueLevelUpRoutine(int oldLeague)
        {
            _ScrollView.ScrollToIndex(oldLeague-1, true);

            yield return _YieldBetweenScrollWait;

            _ScrollView.ScrollToIndex((int)ClientManager.Instance.UserStat.League-1,false);
        }

            #region IScrollViewDelegate Implementation
            /// <summary>
            /// One cell per league entry. Every index uses the same banner prefab.
            /// </summary>
            public int CellCount()
        {
            return _leagueDataList.Count;
        }

        public string GetCellPath(int index)
        {
            return "UI/17.0_DailyPvp/LeagueBannerInfo";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            PVPLeagueBannerInfoCell leagueCell = cell.GetComponent<PVPLeagueBannerInfoCell>();
            if (leagueCell != null)
            {
                // A cell is marked as the player's league when its index matches the player's
                // index, and the last index is flagged as the final league.
                leagueCell.Init(_leagueDataList[index], _playerLeagueIndex == index ? true : false, index==_leagueDataList.Count-1);
            }
        }
        #endregion
    }
}
