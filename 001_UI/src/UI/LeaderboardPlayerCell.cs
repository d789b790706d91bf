/*
 * A leaderboard row for a player that, when clicked, fetches that player's profile and shows it.
 * Init fills the rank through InitBase, plus the player widget, level, wave and event time. It
 * highlights the row when the Id matches the local user's nickname, and keeps the Id for
 * OnClickUser.
 */
using System;
using UnityEngine;
using TMPro;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone;

namespace UI
{
    public class LeaderboardPlayerCell : LeaderboardCell
    {
        [SerializeField] private GuildPlayerInfoWidget _PlayerInfoWidget;

        [SerializeField] private TextMeshProUGUI _LevelText;
        [SerializeField] private TextMeshProUGUI _PlayerPositionInGuild;

        [SerializeField] private TextMeshProUGUI _WaveText;
        [SerializeField] private TextMeshProUGUI _EventTimeText;
        

        /// <summary>
        /// Holds the entry's Id. It is used both for the highlight check and as the profile lookup
        /// key.
        /// </summary>
        private string _username;

        public void Init(UserLeaderboardInfo userInfo)
        {
            if (userInfo == null)
            {
                return;
            }

            InitBase(userInfo.Position, userInfo.PositionChange);

            _PlayerInfoWidget.Init(userInfo.Id, userInfo.GuildId, userInfo.GuildIcon, (int)userInfo.Trophies);

            _LevelText.text = userInfo.Level.ToString();

            _username = userInfo.Id;

            if (_ColorLayer != null)
            {
                // The highlight needs both strings to be non-empty and equal; it compares the row
                // Id with the local user's Nickname, not the user Id.
                if (!string.IsNullOrEmpty(_username) && !string.IsNullOrEmpty(ClientManager.Instance.User.Nickname) && _username.Equals(ClientManager.Instance.User.Nickname))
                {
                    _ColorLayer.SetActive(true);
                }
                else
                {
                    _ColorLayer.SetActive(false);
                }
            }

            if(_WaveText != null)
            {
                // The wave number is inserted into the localized callout format.
                _WaveText.text = string.Format(LocalizationManager.Instance.Localize("ID_CALLOUT_WAVE"), userInfo.Wave.ToString());
            }

            if(_EventTimeText != null)
            {
                // Time is read as seconds. For example, 125 becomes a span of 2 minutes 5 seconds
                // before formatting.
                TimeSpan time = TimeSpan.FromSeconds(userInfo.Time);
                _EventTimeText.text = time.GetFormattedTime();
            }
        }

        public void OnClickUser()
        {
            if (string.IsNullOrEmpty(_username))
            {
                return;
            }

            WindowsManager.ShowThrobber("default_throbber");
            // On an error only the throbber is hidden, and no profile window opens.
            ClientManager.Instance.UserService.GetUserProfile(_username, (err, userProfile) =>
            {
                WindowsManager.HideThrobber("default_throbber");
                if (err == null)
                {
                    GameObject simpleTextOverlay = WindowsManager.Instance.OpenWindow("UI/20.0_Guilds/20.1.3_PlayerProfile", BELNEZA.Keystone.UI.UILayer.POPUP);
                    UserProfileController messageOverlay = simpleTextOverlay.GetComponent<UserProfileController>();
                    messageOverlay.Init(userProfile);
                }
            });
        }
    }
}
