/*
 * A leaderboard window that tracks a mode tab (users, friends or guilds) and a global or local
 * filter, and passes both, with the leaderboard type, to the scroll view through SetMode. Start
 * sets Users and GLOBAL, makes the matching tab glow, and fills the title and filter buttons. The
 * filter handlers return early when the filter is already active, but tab clicks always reapply.
 * SetLeaderboardType must be called before Start for the type to reach the first SetMode and the
 * title.
 */
using UnityEngine;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using UnityEngine.UI;
using TMPro;

namespace UI
{
    public class LeaderboardsController : WindowController
    {
        /// <summary>
        /// The values also serve as indexes into _LeaderboardTabButtons, so the array order must
        /// match.
        /// </summary>
        public enum LeaderboardMode
        {
            Users = 0,
            Friends = 1,
            Guilds = 2,
        }

        public enum LeaderboardFilter
        {
            GLOBAL = 0,
            LOCAL = 1,
        }

        [SerializeField] private TextMeshProUGUI _PopupTitleText;
        [SerializeField] private RectTransform _ScrollViewGroupRect;

        [SerializeField] private GameObject _TopBarTabsGroup;
        [SerializeField] private ButtonBaseController _GlobalButton;
        [SerializeField] private ButtonBaseController _LocalButton;

        [SerializeField] private LeaderboardScrollviewController _LeaderboardScrollview;

        [SerializeField] private ButtonBaseController[] _LeaderboardTabButtons;

        [SerializeField] private float _ScrollViewHeaderTopOffset = 0.76f;
        [SerializeField] private float _ScrollViewNoHeaderTopOffset = 1f;

        private LeaderboardMode _currentLeaderboardMode;
        private LeaderboardFilter _currentLeaderboardFilter;

        /// <summary>
        /// Holds the enum's zero value until SetLeaderboardType runs.
        /// </summary>
        private LeaderboardType _leaderboardType;

        public void SetLeaderboardType(LeaderboardType leaderboardType)
        {
            _leaderboardType = leaderboardType;
        }

        protected override void Start()
        {
            base.Start();

            _currentLeaderboardFilter = LeaderboardFilter.GLOBAL;
            _currentLeaderboardMode = LeaderboardMode.Users;

            // The scroll view gets only a bool: true for GLOBAL, false for LOCAL.
            _LeaderboardScrollview.SetMode(_currentLeaderboardMode, _currentLeaderboardFilter == LeaderboardFilter.GLOBAL, _leaderboardType);
            _LeaderboardTabButtons[(int)_currentLeaderboardMode].SetState(ButtonState.GLOW);

            SetPopupView();
            SetTopButtonStates();
        }

        /// <summary>
        /// Switching the filter leaves the title alone, because the title depends only on mode and
        /// type.
        /// </summary>
        public void OnClickGlobal()
        {
            if (_currentLeaderboardFilter == LeaderboardFilter.GLOBAL)
            {
                return;
            }

            _currentLeaderboardFilter = LeaderboardFilter.GLOBAL;
            _LeaderboardScrollview.SetMode(_currentLeaderboardMode, _currentLeaderboardFilter == LeaderboardFilter.GLOBAL, _leaderboardType);
            SetTopButtonStates();
        }

        public void OnClickLocal()
        {
            if (_currentLeaderboardFilter == LeaderboardFilter.LOCAL)
            {
                return;
            }

            _currentLeaderboardFilter = LeaderboardFilter.LOCAL;
            _LeaderboardScrollview.SetMode(_currentLeaderboardMode, _currentLeaderboardFilter == LeaderboardFilter.GLOBAL, _leaderboardType);
            SetTopButtonStates();
        }

        private void SetTopButtonStates()
        {
            // The filter buttons are left unchanged while their group is hidden.
            if (!_TopBarTabsGroup.activeSelf)
            {
                return;
            }

            if (_currentLeaderboardFilter == LeaderboardFilter.GLOBAL)
            {
                _GlobalButton.SetState(ButtonState.SELECTED);
                _LocalButton.SetState(ButtonState.IDLE);
            }
            else
            {
                _GlobalButton.SetState(ButtonState.IDLE);
                _LocalButton.SetState(ButtonState.SELECTED);
            }
        }

        private void SetPopupView()
        {
            string title = string.Empty;

            switch (_currentLeaderboardMode)
            {
                case LeaderboardMode.Users:
                    // PLAYOFF titles insert the current season from PVPMainController into the
                    // localized format.
                    if (_leaderboardType == LeaderboardType.PLAYOFF)
                    {
                        title = string.Format(LocalizationManager.Instance.Localize("ID_21_TOP_PLAYERS"), PVPMainController.SeasonInfo.CurrentSeason);
                    }
                    else
                    {
                        title = LocalizationManager.Instance.Localize("ID_21_LEADERBOARD_USERS_TITLE");
                    }
                    break;
                case LeaderboardMode.Guilds:
                    if (_leaderboardType == LeaderboardType.PLAYOFF)
                    {
                        title = string.Format(LocalizationManager.Instance.Localize("ID_21_TOP_GUILDS"), PVPMainController.SeasonInfo.CurrentSeason);
                    }
                    else
                    {
                        title = LocalizationManager.Instance.Localize("ID_21_LEADERBOARD_GUILDS_TITLE");
                    }
                    break;
                // Friends has one title for every leaderboard type.
                case LeaderboardMode.Friends:
                    title = LocalizationManager.Instance.Localize("ID_21_LEADERBOARD_FRIENDS_TITLE");
                    break;
            }

            _PopupTitleText.text = title;
        }

        /// <summary>
        /// modeToToggle is used both as a mode and as an array index, so it must be 0 to 2.
        /// Choosing the current tab still reruns SetMode.
        /// </summary>
        public void OnTabButtonClick(int modeToToggle)
        {
            LeaderboardMode newMode = (LeaderboardMode)modeToToggle;
            
            // The old tab goes idle before the new one glows, so clicking the active tab leaves it
            // glowing.
            _LeaderboardTabButtons[(int)_currentLeaderboardMode].SetState(ButtonState.IDLE);
            _currentLeaderboardMode = newMode;
            _LeaderboardTabButtons[modeToToggle].SetState(ButtonState.GLOW);    

            SetPopupView();
            SetTopButtonStates();

            _LeaderboardScrollview.SetMode(_currentLeaderboardMode, _currentLeaderboardFilter == LeaderboardFilter.GLOBAL, _leaderboardType);
        }
    }
}
