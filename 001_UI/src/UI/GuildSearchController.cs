/*
 * Runs the guild search tab. It has filter widgets for name, member range, minimum points,
 * joinability and region, plus a scroll list of results. Init resets the filters, and the min and
 * max member handlers keep the range ordered. OnClickSearch builds a query from the widgets and
 * replaces the result list when the reply arrives. _serverDone tracks whether a request is in
 * flight, so OnDisable can remove the throbber if the tab closes mid-request.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using BELNEZA.Keystone.UI;


using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;

namespace UI
{
    public class GuildSearchController : MonoBehaviour, IScrollViewDelegate
    {
        public TextInputWidgetController GuildName;
        public ArrowNumberSelectorWidget MinMembers;
        public ArrowNumberSelectorWidget MaxMembers;
        public ArrowNumberSelectorWidget MinPoints;
        public ArrowListSelectorWidget CanJoin;
        public TextMeshProUGUI GuildLocationText;

        public ScrollView GuildsList;
        public GameObject NotFoundGroup;

        private Action<Guild> _onJoin;
        /// <summary>
        /// Region ID from the last location choice. It is null until SelectLocation runs, and that
        /// null is what OnClickSearch sends as the region.
        /// </summary>
        private string _locationSelected;
        /// <summary>
        /// Taken from the first text component under NotFoundGroup. It is only cached when Init
        /// runs with no results loaded.
        /// </summary>
        private TextMeshProUGUI _noResultsText;

        private List<Guild> _guilds = new List<Guild>();
        private bool _serverDone = true;
        
        private void Awake()
        {
            GuildsList.Delegate = this;
        }

        /// <summary>
        /// The join callback passed here is the one handed to every result cell in SetCell.
        /// </summary>
        public void Init(Action<Guild> onJoin = null)
        {
            _onJoin = onJoin;

            MinMembers.Init(0, 99, -1, OnMinChanged);
            MaxMembers.Init(1, 100, 50, OnMaxChanged);
            MinPoints.Init(0, 250000, -1, null);
            CanJoin.Init(new List<string>() { LocalizationManager.Instance.Localize("ID_BUTTON_YES"), LocalizationManager.Instance.Localize("ID_BUTTON_NO") });

            if (GuildLocationText != null)
            {
                GuildLocationText.text = LocalizationManager.Instance.Localize("ID_GUILD_REGION_ANY");
            }

            if (_guilds == null || _guilds.Count <= 0)
            {
                NotFoundGroup.SetActive(true);
                _noResultsText = NotFoundGroup.GetComponentInChildren<TextMeshProUGUI>();
                _noResultsText.text = LocalizationManager.Instance.Localize("ID_20_GUILDS_SEARCH_PARAMETER_PROVIDED");
            }
        }

        /// <summary>
        /// Keeps min below max by raising max. For example, with max at 50 and min moved to 50, max
        /// becomes 51.
        /// </summary>
        private void OnMinChanged()
        {
            int currMin = MinMembers.GetCurrentAmount();
            int currMax = MaxMembers.GetCurrentAmount();

            if (currMin >= currMax)
            {
                MaxMembers.SetSelection(currMin + 1);
            }
        }

        /// <summary>
        /// The mirror rule lowers min. For example, with min at 10 and max moved to 10, min becomes
        /// 9.
        /// </summary>
        private void OnMaxChanged()
        {
            int currMin = MinMembers.GetCurrentAmount();
            int currMax = MaxMembers.GetCurrentAmount();

            if (currMin >= currMax)
            {
                MinMembers.SetSelection(currMax - 1);
            }
        }

        public void OnBrowseLocation()
        {
            GameObject window = WindowsManager.Instance.OpenWindow("UI/20.0_Guilds/20.2.2.2_GuildLocation", UILayer.POPUP);
            if (window != null)
            {
                GuildsLocationSelectionController locatonController = window.GetComponent<GuildsLocationSelectionController>();
                locatonController.Init(SelectLocation, true);
            }
        }

        private void SelectLocation(LocalizationData data)
        {
            _locationSelected = data.ID;
            if (GuildLocationText != null)
            {
                GuildLocationText.text = LocalizationManager.Instance.Localize(data.Text);
            }
        }

        public void OnClickSearch()
        {
            SearchGuildQuery query = new SearchGuildQuery();
            // A null name becomes an empty string, so the query never carries a null ID.
            query.ID = GuildName.GetCurrentText() == null ? string.Empty : GuildName.GetCurrentText();
            query.MinMembers = MinMembers.GetCurrentAmount();
            query.MaxMembers = MaxMembers.GetCurrentAmount();
            query.MinPoints = MinPoints.GetCurrentAmount();
            query.Region = _locationSelected;

            // Index 0 is the first entry given in Init, the localized Yes, so it maps to true.
            if (CanJoin.GetCurrentIndex() == 0)
            {
                query.CanJoin = true;
            }
            else
            {
                query.CanJoin = false;
            }

            NotFoundGroup.SetActive(false);
            WindowsManager.ShowThrobber("default_throbber", false);
            // Cleared before the request and set again in the callback. If the object is disabled
            // in between, OnDisable sees false and hides the throbber.
            _serverDone = false;

            ClientManager.Instance.GuildService.SearchGuild(query, (err, res) =>
            {
                WindowsManager.HideThrobber("default_throbber", false);
                _serverDone = true;
                if (err == null)
                {
                    // The reply's list is taken as is even when null, which CellCount and the
                    // not-found check both allow for.
                    _guilds = res.Guilds;
                    GuildsList.SetDirty();

                    NotFoundGroup.SetActive(_guilds == null || _guilds.Count <= 0);
                    if (NotFoundGroup.activeSelf)
                    {
                        _noResultsText.text = LocalizationManager.Instance.Localize("ID_20_GUILDS_SEARCH_PARAMETER_PROVIDED");
                    }
                }
            });
        }

        private void OnDisable()
        {
            if (!_serverDone)
            {
                WindowsManager.HideThrobber("default_throbber", true);
            }
        }

        #region IScrollViewDelegate
        /// <summary>
        /// Returns 0 for a null list, because a successful search can store null in _guilds.
        /// </summary>
        public int CellCount()
        {
            if (_guilds == null)
                return 0;

            return _guilds.Count;
        }

        public string GetCellPath(int index)
        {
            return "UI/20.0_Guilds/GuildGroupCell";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            GuildInfoCellController groupCell = cell.GetComponent<GuildInfoCellController>();
            groupCell.Init(_guilds[index], _onJoin);
        }
        #endregion
    }
}
