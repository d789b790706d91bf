/*
 * Drives a scroll view that lists either user or guild leaderboard rows, in a global or local
 * scope, and pins the local player's own row under the list. SetMode records the mode, scope and
 * leaderboard type. It then either reuses one of four cached lists or requests that list from the
 * guild service, showing a loading message in the meantime. Service callbacks replace the cached
 * list, refresh the scroll view and choose between showing the rows and showing a no-info message.
 * The scroll view then pulls rows back through the delegate methods, which read the mode, scope
 * and lists that SetMode last set.
 */
using UnityEngine;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using TMPro;

namespace UI
{
    public class LeaderboardScrollviewController : MonoBehaviour, IScrollViewDelegate
    {

        [SerializeField] protected ScrollView _ScrollView;
        [SerializeField] protected GameObject _NoLeaderboardInfoMsg;
        [SerializeField] protected TextMeshProUGUI _NoLeaderboardInfoText;
        /// <summary>
        /// Row kept outside the scroll view for the local player. While it is visible, its height
        /// is added to the scroll view's bottom padding.
        /// </summary>
        [SerializeField] private LeaderboardPlayerCell _UserFixedSlot;

        /// <summary>
        /// Selects which list and which cell prefab the delegate methods use. Awake sets it to
        /// Users before any SetMode call.
        /// </summary>
        protected LeaderboardsController.LeaderboardMode _currentMode;

        /// <summary>
        /// The player's own entries from the last local and global user responses. SetFixedSlotInfo
        /// shows the pinned row only when the entry for the current scope is non-null.
        /// </summary>
        private UserLeaderboardInfo _LocalUserInfo;
        private UserLeaderboardInfo _GlobalUserInfo;

        private LeaderboardDiff _leaderboardDiff;
        
        /// <summary>
        /// Scope chosen by the last SetMode call. CellCount and the SetCell helpers read it, while
        /// pending callbacks use the scope they captured when they were created.
        /// </summary>
        private bool _global;
        private string _noGlobalMsg;
        private string _noLocalMsg;
        private string _loadingMsg;

        /// <summary>
        /// Bottom padding as configured, before any slot height is added, so showing and hiding the
        /// slot never accumulates. With 20 configured and a 60-high slot, padding becomes 80 when
        /// the slot is shown and goes back to 20 when it is hidden.
        /// </summary>
        private float _originalBottomPadding;
        private LeaderboardType _leaderboardType;

        #region overrides
        private void Awake()
        {
            if (_ScrollView != null)
            {
                // Registers this component as the source the scroll view asks for the cell count,
                // the prefab path and the cell contents.
                _ScrollView.Delegate = this;
            }

            _currentMode = LeaderboardsController.LeaderboardMode.Users;
            _originalBottomPadding = _ScrollView.Padding.w;
        }
        #endregion

        private void Start()
        {
            // The diff object and the three messages below are only assigned here, so the
            // callbacks started by SetMode rely on Start having run.
            _leaderboardDiff = new LeaderboardDiff();

			_noGlobalMsg = LocalizationManager.Instance.Localize("ID_21_LEADERBOARD_NO_INFO");
			_noLocalMsg = LocalizationManager.Instance.Localize("ID_21_LEADERBOARD_LOCAL_NO_INFO");
			_loadingMsg = LocalizationManager.Instance.Localize("ID_GLOBAL_LOADING");
            if (_NoLeaderboardInfoText != null)
            {
                // Until a response arrives, the no-info text shows the loading message.
                _NoLeaderboardInfoText.text = _loadingMsg;
            }
        }

        /// <summary>
        /// Shows the pinned player row only when the mode is Users, visible is true, and the
        /// current scope has an entry. Every other case hides the row and restores the original
        /// bottom padding.
        /// </summary>
        private void SetFixedSlotInfo(bool visible = true)
        {
            if (_UserFixedSlot != null)
            {
                if (_currentMode == LeaderboardsController.LeaderboardMode.Users && visible)
                {
                    BELNEZA.Client.Service.UserLeaderboardInfo info = null;
                    if (_global)
                    {
                        info = _GlobalUserInfo;
                    }
                    else
                    {
                        info = _LocalUserInfo;
                    }

                    if (info != null)
                    {
                        _UserFixedSlot.Init(info);
                        // Padding grows by the slot's rect height, read after Init has filled the
                        // slot.
                        _ScrollView.Padding.w = _originalBottomPadding + _UserFixedSlot.RectTransform.rect.height;
                        _UserFixedSlot.gameObject.SetActive(true);
                    }
                    else
                    {
                        _ScrollView.Padding.w = _originalBottomPadding;
                        _UserFixedSlot.gameObject.SetActive(false);
                    }
                }
                else
                {
                    _ScrollView.Padding.w = _originalBottomPadding;
                    _UserFixedSlot.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// count starts at 0 and is set only inside callbacks that received at least one row. An
        /// error or an empty list therefore ends in the no-info message.
        /// </summary>
        public void SetMode(LeaderboardsController.LeaderboardMode mode, bool global, LeaderboardType leaderboardType)
        {
            _leaderboardType = leaderboardType;
            _currentMode = mode;
            _global = global;
            long count = 0;
            // Runs before any branch, so the view is notified of the change even when cached data
            // is reused.
            _ScrollView.SetDirty();
            switch (_currentMode)
            {
                case LeaderboardsController.LeaderboardMode.Users:
                    if (global)
                    {
                        // The lambda captures this call's global and leaderboardType arguments. A
                        // late response therefore stores into the list it was requested for, even
                        // if SetMode has since switched scope.
                        System.Action<ResponseError, UserLeaderboardResponse> globalUsersUICallback = (ResponseError err, UserLeaderboardResponse usersLeaderboard) =>
                        {
                            ToggleLoading(false);
                            if (err == null)
                            {
                                // Clear empties the previous list object before the field is
                                // pointed at the response list. A null TopLeaderboardList leaves
                                // the field null, which CellCount treats as zero rows.
                                if (_globalUserLeaderboards != null)
                                {
                                    _globalUserLeaderboards.Clear();
                                }
                                _globalUserLeaderboards = usersLeaderboard.TopLeaderboardList;
                                _leaderboardDiff.GetChangeForUsers(global, _globalUserLeaderboards, leaderboardType);
                                _GlobalUserInfo = usersLeaderboard.User;

                                if (_globalUserLeaderboards != null && _globalUserLeaderboards.Count > 0)
                                {
                                    RefreshView();
                                    count = _globalUserLeaderboards.Count;
                                }
                            }

                            ToggleNoInfoMsg(count, global);
                        };
                        // A cache counts as empty when it is null or has zero rows, and only then
                        // is the service called. A list that is already filled is shown again
                        // without a refetch.
                        if (_globalUserLeaderboards == null || _globalUserLeaderboards.Count <= 0)
                        {
                            ToggleLoading(true);
                            // The RAINBOW_ROAD type picks a different service call but shares the
                            // same callback and the same cache.
                            if (_leaderboardType == LeaderboardType.RAINBOW_ROAD)
                            {
                                ClientManager.Instance.GuildService.GetGlobalUserRainbowRoadLeaderboard(globalUsersUICallback);
                            }
                            else
                            {
                                ClientManager.Instance.GuildService.GetGlobalUserLeaderboard(globalUsersUICallback);
                            }
                        }
                        else
                        {
                            // With cached rows, nothing is rebuilt here; only the no-info message
                            // and the pinned row are updated from the list's count.
                            ToggleNoInfoMsg(_globalUserLeaderboards.Count, global);
                        }
                    } else
                    {
                        // Local users follow the same steps as the global branch, with the
                        // callback written inline.
                        if (_localUserLeaderboards == null || _localUserLeaderboards.Count <= 0)
                        {
                            ToggleLoading(true);
                            ClientManager.Instance.GuildService.GetLocalUserLeaderboard((ResponseError err, UserLeaderboardResponse usersLeaderboard) =>
                            {
                                ToggleLoading(false);
                                if (err == null)
                                {
                                    if (_localUserLeaderboards != null)
                                    {
                                        _localUserLeaderboards.Clear();
                                    }
                                    _localUserLeaderboards = usersLeaderboard.TopLeaderboardList;
                                    _leaderboardDiff.GetChangeForUsers(global, _localUserLeaderboards, leaderboardType);
                                    _LocalUserInfo = usersLeaderboard.User;

                                    if (_localUserLeaderboards != null && _localUserLeaderboards.Count > 0)
                                    {
                                        RefreshView();
                                        count = _localUserLeaderboards.Count;
                                    }
                                }

                                ToggleNoInfoMsg(count, global);
                            });
                        }
                        else
                        {
                            ToggleNoInfoMsg(_localUserLeaderboards.Count, global);
                        }
                    }
                    break;
                case LeaderboardsController.LeaderboardMode.Guilds:

                    if (global)
                    {
                        if (_globalGuildsLeaderboard == null || _globalGuildsLeaderboard.Count <= 0)
                        {
                            ToggleLoading(true);
                            System.Action<ResponseError, GuildsLeaderboardResponse> globalGuildsUICallback = (ResponseError err, GuildsLeaderboardResponse guildsLeaderboard) =>
                            {
                                ToggleLoading(false);
                                if (err == null)
                                {
                                    if (_globalGuildsLeaderboard != null)
                                    {
                                        _globalGuildsLeaderboard.Clear();
                                    }
                                    _globalGuildsLeaderboard = guildsLeaderboard.TopGuildsLeaderboardList;
                                    // Guild responses carry no player entry, and SetFixedSlotInfo
                                    // hides the pinned row outside Users mode in any case.
                                    _leaderboardDiff.GetChangeForGuilds(global, _globalGuildsLeaderboard, leaderboardType);

                                    if (_globalGuildsLeaderboard != null && _globalGuildsLeaderboard.Count > 0)
                                    {
                                        RefreshView();
                                        count = _globalGuildsLeaderboard.Count;
                                    }
                                }

                                ToggleNoInfoMsg(count, global);
                            };

                            if (_leaderboardType == LeaderboardType.RAINBOW_ROAD)
                            {
                                ClientManager.Instance.GuildService.GetGlobalGuildRainbowRoadLeaderboard(globalGuildsUICallback);
                            } else
                            {
                                ClientManager.Instance.GuildService.GetGlobalGuildLeaderboard(globalGuildsUICallback);
                            }
                        }
                        else
                        {
                            ToggleNoInfoMsg(_globalGuildsLeaderboard.Count, global);
                        }
                    } else {
                        if (_localGuildsLeaderboard == null || _localGuildsLeaderboard.Count <= 0)
                        {
                            ToggleLoading(true);

                            ClientManager.Instance.GuildService.GetLocalGuildLeaderboard((ResponseError err, GuildsLeaderboardResponse guildsleaderboard) =>
                            {
                                ToggleLoading(false);
                                if (err == null)
                                {
                                    if (_localGuildsLeaderboard != null)
                                    {
                                        _localGuildsLeaderboard.Clear();
                                    }
                                    _localGuildsLeaderboard = guildsleaderboard.TopGuildsLeaderboardList;
                                    _leaderboardDiff.GetChangeForGuilds(global, _localGuildsLeaderboard, leaderboardType);

                                    if (_localGuildsLeaderboard != null && _localGuildsLeaderboard.Count > 0)
                                    {
                                        RefreshView();
                                        count = _localGuildsLeaderboard.Count;
                                    }
                                }

                                ToggleNoInfoMsg(count, global);

                            });
                        }
                        else 
                        {
                            ToggleNoInfoMsg(_localGuildsLeaderboard.Count, global);
                        }
                    }
                    break;
                // Any other mode has no list, so it reports zero rows and shows the no-info
                // message for the requested scope.
                default:
                    _ScrollView.SetDirty();
                    count = 0;
                    ToggleNoInfoMsg(count, global);
                    break;
            }
        }

        /// <summary>
        /// The per-mode and per-scope caches start empty rather than null, so the first SetMode for
        /// each one triggers a request.
        /// </summary>
        private System.Collections.Generic.List<GuildsLeaderboardInfo> _globalGuildsLeaderboard = new System.Collections.Generic.List<GuildsLeaderboardInfo>();
        private System.Collections.Generic.List<GuildsLeaderboardInfo> _localGuildsLeaderboard = new System.Collections.Generic.List<GuildsLeaderboardInfo>();

        private System.Collections.Generic.List<UserLeaderboardInfo> _globalUserLeaderboards = new System.Collections.Generic.List<UserLeaderboardInfo>();
        private System.Collections.Generic.List<UserLeaderboardInfo> _localUserLeaderboards = new System.Collections.Generic.List<UserLeaderboardInfo>();

        #region ui
        /// <summary>
        /// Always hides the pinned row and resets the text to the loading message. Turning loading
        /// off also hides the message object, leaving ToggleNoInfoMsg to show it again if nothing
        /// came back.
        /// </summary>
        private void ToggleLoading(bool on)
        {
            SetFixedSlotInfo(false);
            if (_NoLeaderboardInfoMsg != null)
            {
                if (_NoLeaderboardInfoText != null)
                {
                    _NoLeaderboardInfoText.text = _loadingMsg;
                }
                _NoLeaderboardInfoMsg.SetActive(on);
            }
        }

        /// <summary>
        /// Shows the pinned row only for a positive count, and the message only for a count of zero
        /// or less, worded for the given scope. For example, count 0 with global false shows the
        /// local no-info text.
        /// </summary>
        private void ToggleNoInfoMsg(long count, bool global)
        {
            SetFixedSlotInfo(count > 0 ? true : false);
            if (_NoLeaderboardInfoMsg != null)
            {
                if (count <= 0)
                {
                    _NoLeaderboardInfoMsg.SetActive(true);
                    if (_NoLeaderboardInfoText != null)
                    {
                        if (global)
                        {
                            _NoLeaderboardInfoText.text = _noGlobalMsg;
                        }
                        else
                        {
                            _NoLeaderboardInfoText.text = _noLocalMsg;
                        }
                    }
                }
                else
                {
                    _NoLeaderboardInfoMsg.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Called from response callbacks after a non-empty list is stored. It shows the pinned
        /// row, marks the scroll view dirty and scrolls back to the first row.
        /// </summary>
        private void RefreshView()
        {
            SetFixedSlotInfo(true);
            _ScrollView.SetDirty();
            _ScrollView.ScrollToIndex(0);
        }
        #endregion

        #region iscrollviewdelegate
        /// <summary>
        /// Row count for the current scope and mode. A null list or an unlisted mode gives 0.
        /// </summary>
        public int CellCount()
        {
            if (_global)
            {
                switch (_currentMode)
                {
                    case LeaderboardsController.LeaderboardMode.Users:
                        return _globalUserLeaderboards == null ? 0 : _globalUserLeaderboards.Count;
                    case LeaderboardsController.LeaderboardMode.Guilds:
                        return _globalGuildsLeaderboard == null ? 0 : _globalGuildsLeaderboard.Count;
                    default:
                        return 0;
                }
            } else
            {
                switch (_currentMode)
                {
                    case LeaderboardsController.LeaderboardMode.Users:
                        return _localUserLeaderboards == null ? 0 : _localUserLeaderboards.Count;
                    case LeaderboardsController.LeaderboardMode.Guilds:
                        return _localGuildsLeaderboard == null ? 0 : _localGuildsLeaderboard.Count;
                    default:
                        return 0;
                }
            }
        }

        public string GetCellPath(int index)
        {
            return GetCellPathForMode(index);
        }

        /// <summary>
        /// Fills a cell for the given row index, choosing the handler by the current mode.
        /// </summary>
        public void SetCell(int index, ScrollViewCell cell)
        {
            switch (_currentMode)
            {
                case LeaderboardsController.LeaderboardMode.Users:
                    SetCellForUsersMode(index, cell);
                    break;
                case LeaderboardsController.LeaderboardMode.Guilds:
                    SetCellForGuildsMode(index, cell);
                    break;
                default:
                    SetCellForFriendsMode(index, cell);
                    break;
            }
        }

        /// <summary>
        /// Prefab path by mode and leaderboard type. Modes other than Users and Guilds fall back to
        /// the standard guild widget path.
        /// </summary>
        private string GetCellPathForMode(int index)
        {
            switch (_currentMode)
            {
                case LeaderboardsController.LeaderboardMode.Users:
                    if (_leaderboardType == LeaderboardType.RAINBOW_ROAD)
                    {
                        return "UI/23.0_RainbowRoad/RainbowLeaderboardWidget";
                    } else
                    {
                        return "UI/21.0_Leaderboards/LeaderboardWidget";
                    }
                case LeaderboardsController.LeaderboardMode.Guilds:
                    if (_leaderboardType == LeaderboardType.RAINBOW_ROAD)
                    {
                        return "UI/23.0_RainbowRoad/RainbowLeaderboardWidgetGuild";
                    }
                    else
                    {
                        return "UI/21.0_Leaderboards/LeaderboardWidgetGuild";
                    }
                default:
                    return "UI/21.0_Leaderboards/LeaderboardWidgetGuild";
            }
        }

        /// <summary>
        /// index must be below CellCount for the current scope because it indexes the list
        /// directly. The cell's prefab is expected to carry a LeaderboardPlayerCell.
        /// </summary>
        private void SetCellForUsersMode(int index, ScrollViewCell cell)
        {
            if (_global)
            {
                if (_globalUserLeaderboards != null && _globalUserLeaderboards.Count > 0)
                {
                    LeaderboardPlayerCell friend = cell.GetComponent<LeaderboardPlayerCell>();
                    friend.Init(_globalUserLeaderboards[index]);
                }
            }
            else
            {
                if (_localUserLeaderboards != null && _localUserLeaderboards.Count > 0)
                {
                    LeaderboardPlayerCell friend = cell.GetComponent<LeaderboardPlayerCell>();
                    friend.Init(_localUserLeaderboards[index]);
                }
            }
        }

        /// <summary>
        /// Same indexing rule as the users handler, with the cell expected to carry a
        /// LeaderboardGuildCell.
        /// </summary>
        private void SetCellForGuildsMode(int index, ScrollViewCell cell)
        {
            if (_global)
            {
                if (_globalGuildsLeaderboard != null && _globalGuildsLeaderboard.Count > 0)
                {
                    LeaderboardGuildCell guildCell = cell.GetComponent<LeaderboardGuildCell>();
                    guildCell.Init(_globalGuildsLeaderboard[index]);
                }
            }
            else
            {
                if (_localGuildsLeaderboard != null && _localGuildsLeaderboard.Count > 0)
                {
                    LeaderboardGuildCell guildCell = cell.GetComponent<LeaderboardGuildCell>();
                    guildCell.Init(_localGuildsLeaderboard[index]);
                }
            }
        }

        private void SetCellForFriendsMode(int index, ScrollViewCell cell)
        {
        }
        #endregion

    }
}
