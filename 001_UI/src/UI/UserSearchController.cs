/*
 * Runs a player search and lists the results in a scroll view. Awake registers this as the list's
 * delegate, and Init sets up the filter widgets and the hint text. OnClickSearch sends a query
 * and, on success, replaces _users and refreshes the list. OnDisable hides the throbber if a reply
 * is still pending.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UserSearchController : MonoBehaviour, IScrollViewDelegate
    {
        public TextInputWidgetController PlayerName;
        public ArrowNumberSelectorWidget MinPoints;
        public ArrowNumberSelectorWidget MinMight;
        public ArrowListSelectorWidget AlreadyInGuild;
        public ScrollView UserList;
        public GameObject NotFoundGroup;
        TextMeshProUGUI _noResultsText;
        List<SearchedUser> _users = new List<SearchedUser>();
        /// <summary>
        /// False only while a search request is waiting for its reply; OnDisable reads it.
        /// </summary>
        bool _serverDone = true;

        private void Awake()
        {
            UserList.Delegate = this;
        }

        public void Init()
        {
            MinPoints.Init(0, 250000, -1, null);
            MinMight.Init(0, 250000, -1, null);
            AlreadyInGuild.Init(new List<string> { LocalizationManager.Instance.Localize("ID_BUTTON_YES"), LocalizationManager.Instance.Localize("ID_BUTTON_NO") });

            // _noResultsText is only fetched here, while there are no users yet. The search
            // callback writes to it later, so Init must have taken this branch first.
            if (_users.Count <= 0)
            {
                NotFoundGroup.SetActive(true);
                _noResultsText = NotFoundGroup.GetComponentInChildren<TextMeshProUGUI>();
                _noResultsText.text = "Search for players with the parameters provided.";
            }
        }

        public void OnClickSearch()
        {
            // The query carries the typed name and the MinMight value as MinLevel. MinPoints is
            // not part of the request.
            SearchUserQuery req = new SearchUserQuery
            {
                NickName = PlayerName.GetCurrentText(),
                MinLevel = MinMight.GetCurrentAmount()
            };

            // Index 0 is the localized Yes entry added in Init, so it maps to AlreadyInGuild being
            // true.
            if (AlreadyInGuild.GetCurrentIndex() == 0)
            {
                req.AlreadyInGuild = true;
            }
            else
            {
                req.AlreadyInGuild = false;
            }

            NotFoundGroup.SetActive(false);
            WindowsManager.ShowThrobber("default_throbber", false);

            _serverDone = false;

            ClientManager.Instance.UserService.SearchUser(req, (err, res) =>
            {
                WindowsManager.HideThrobber("default_throbber", false);
                _serverDone = true;
                // On an error the previous results and list stay in place, and the not-found group
                // stays hidden.
                if (err == null)
                {
                    _users = res.Users;
                    UserList.SetDirty();

                    // A null or empty result shows the not-found group with a no-players message.
                    NotFoundGroup.SetActive(_users != null && _users.Count > 0 ? false : true);

                    if (NotFoundGroup.activeSelf)
                    {
                        _noResultsText.text = "No players found!";
                    }
                }
            });
        }

        void OnDisable()
        {
            if (!_serverDone)
            {
                // Clears the throbber when this component is disabled while a request is still
                // pending.
                WindowsManager.HideThrobber("default_throbber", true);
            }
        }

        public int CellCount()
        {
            // A null result list counts as zero cells.
            if (_users == null)
            {
                return 0;
            }
            return _users.Count;
        }

        public string GetCellPath(int index)
        {
            return "UI/20.0_Guilds/PlayerCell";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            var controller = cell.GetComponent<GuildMemberCellController>();
            controller.Init(_users[index]);
        }
    }
}
