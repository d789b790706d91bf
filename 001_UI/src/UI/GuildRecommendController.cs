/*
 * Drives the window for users without a guild, which has three tabs: recommended guilds, guild
 * search and player search. On Start it requests joinable guilds with wildcard filters and feeds
 * them to its scroll list through the IScrollViewDelegate methods. Each path into a guild, whether
 * a list cell, the search tab or the create popup, ends in OnUserAddedToGuild. That hands the
 * guild to GuildMainController and closes this window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone.UI;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;

namespace UI
{
    public class GuildRecommendController : WindowController, IScrollViewDelegate
    {
        public TextMeshProUGUI Header;

        public ButtonBaseController RecommendButton;
        public ButtonBaseController GuildSearchButton;
        public ButtonBaseController PlayerSearchButton;

        public GameObject RecommendView;
        public GameObject GuildSearchView;
        public GameObject PlayerSearchView;

        public GuildSearchController GuildSearchController;
        public UserSearchController UserSearchController;

        public ScrollView GuildsList;

        public GameObject LoadingThrobber;
        public GameObject NotFoundMessage;

        private GuildMainController _mainController;
        private GuildCreateController _createController;

        private GameObject _currentView;
        private List<Guild> _guilds = new List<Guild>();

        /// <summary>
        /// Parallel lists filled in Awake: index 0 is recommend, 1 is guild search and 2 is player
        /// search. RefreshView relies on each button and view sharing a position only through
        /// reference matching, not by index.
        /// </summary>
        private List<ButtonBaseController> _tabButtons = new List<ButtonBaseController>();
        private List<GameObject> _tabGroups = new List<GameObject>();

        protected override void Awake()
        {
            base.Awake();

            // The scroll view must have this delegate before it asks for cell counts, so the
            // assignment happens in Awake.
            GuildsList.Delegate = this;

            _tabButtons.Add(RecommendButton);
            _tabButtons.Add(GuildSearchButton);
            _tabButtons.Add(PlayerSearchButton);

            _tabGroups.Add(RecommendView);
            _tabGroups.Add(GuildSearchView);
            _tabGroups.Add(PlayerSearchView);
        }

        public void Init(GuildMainController mainController)
        {
            _mainController = mainController;

            // _currentView starts null, so this first call always goes through the guard and sets
            // up the recommend tab.
            OnClickRecommendTab();
        }

        private void Start()
        {
            if (LoadingThrobber != null)
                LoadingThrobber.SetActive(true);

            // Wildcard ID and region with a 0 to 9999 member range act as a broad query for
            // joinable guilds.
            SearchGuildQuery query = new SearchGuildQuery();
            query.ID = "*";
            query.Region = "*";
            query.MinMembers = 0;
            query.MaxMembers = 9999;
            query.MinPoints = 0;
            query.CanJoin = true;

            ClientManager.Instance.GuildService.SearchGuild(query, (err, res) =>
            {
                if (LoadingThrobber != null)
                    LoadingThrobber.SetActive(false);

                // On error the throbber is hidden and the list stays empty. The not-found message
                // is not changed.
                if (err != null)
                {
                    return;
                }

                // A null Guilds list leaves the earlier list and the not-found message as they
                // were.
                if (res.Guilds != null)
                {
                    _guilds = res.Guilds;
                    GuildsList.SetDirty();

                    if (NotFoundMessage != null)
                        NotFoundMessage.SetActive(_guilds.Count <= 0);
                }
            });
        }

        public void OnClickRecommendTab()
        {
            // Returning early when the tab is already shown stops the tab from being rebuilt. For
            // the search tabs, it also stops their controllers from being re-initialized.
            if (_currentView == RecommendView)
                return;

            RefreshView(RecommendButton, RecommendView, LocalizationManager.Instance.Localize("ID_20_GUILDS_RECOMMENDED_GUILDS"));
        }

        public void OnClickGuildSearchTab()
        {
            if (_currentView == GuildSearchView)
                return;

            RefreshView(GuildSearchButton, GuildSearchView, LocalizationManager.Instance.Localize("ID_20_GUILDS_SEARCH_GUILD"));
            GuildSearchController.Init(OnUserAddedToGuild);
        }

        public void OnClickPlayerSearchTab()
        {
            if (_currentView == PlayerSearchView)
                return;

            RefreshView(PlayerSearchButton, PlayerSearchView, LocalizationManager.Instance.Localize("ID_20_GUILDS_SEARCH_PLAYER"));
            UserSearchController.Init();
        }

        /// <summary>
        /// The create popup gets the same callback as the cells, so creating a guild also switches
        /// to the feed and closes this window.
        /// </summary>
        public void OnClickCreateGuild()
        {
            GameObject window = WindowsManager.Instance.OpenWindow("UI/20.0_Guilds/20.3.1_CreateGuild", UILayer.POPUP);
            _createController = window.GetComponent<GuildCreateController>();
            _createController.Init(OnUserAddedToGuild);
        }

        public void OnClickBack()
        {
            _mainController.QuitGuilds();
        }

        /// <summary>
        /// The guild is handed over first, which opens the feed through UpdateUserGuild, and then
        /// this window closes. A null guild only closes the window.
        /// </summary>
        public void OnUserAddedToGuild(Guild guild)
        {
            _mainController.UpdateUserGuild(guild);
            Close();
        }

        /// <summary>
        /// Marks the matching button as selected and all others as idle. It activates the matching
        /// view, hides the rest, records the view so the tab guards work, and sets the header.
        /// </summary>
        private void RefreshView(ButtonBaseController button, GameObject view, string header)
        {
            for (int i = 0; i < _tabButtons.Count; i++)
            {
                if (_tabButtons[i] == button)
                {
                    _tabButtons[i].SetState(ButtonState.SELECTED);
                }
                else
                {
                    _tabButtons[i].SetState(ButtonState.IDLE);
                }
            }

            for (int i = 0; i < _tabGroups.Count; i++)
            {
                if (_tabGroups[i] == view)
                {
                    _tabGroups[i].SetActive(true);
                    _currentView = _tabGroups[i];
                }
                else
                {
                    _tabGroups[i].SetActive(false);
                }
            }

            Header.text = header;
        }

        #region IScrollViewDelegate
        public int CellCount()
        {
            return _guilds.Count;
        }

        public string GetCellPath(int index)
        {
            return "UI/20.0_Guilds/GuildGroupCell";
        }

        /// <summary>
        /// index comes from the scroll view and is within 0 to CellCount() - 1 for the current
        /// _guilds list.
        /// </summary>
        public void SetCell(int index, ScrollViewCell cell)
        {
            GuildInfoCellController groupCell = cell.GetComponent<GuildInfoCellController>();
            groupCell.Init(_guilds[index], OnUserAddedToGuild);
        }
        #endregion
    }
}
