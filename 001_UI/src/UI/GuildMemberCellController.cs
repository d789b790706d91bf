/*
 * Fills one scroll list row for a person, either from a guild leaderboard entry or from a user
 * search result. Both Init overloads store the nickname that OnClickUser later uses to fetch and
 * open that person's profile popup. The row's selected background is lit when the person is the
 * local user. Guild and league icons fall back to default sprites when the named sprite does not
 * load.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using static BELNEZA.AssetManager;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;

using TMPro;

namespace UI
{
    public class GuildMemberCellController : ScrollViewCell
    {
        public GameObject SelectedBg;
        public Image GuildIcon;
        public TextMeshProUGUI Rank;
        public TextController MemberName;
        public TextMeshProUGUI MemberStatus;
        public TextMeshProUGUI MemberLevel;
        public TextMeshProUGUI DonationCount;
        public TextMeshProUGUI TrophyCount;
        public TextController GuildName;
        public TextMeshProUGUI Might;
        public Image LeagueIcon;

        /// <summary>
        /// The key passed to the profile request. The leaderboard overload fills it from member.Id,
        /// and the search overload fills it from user.Nickname.
        /// </summary>
        private string _userNickname;

        public void Init(GuildLeaderboard member, string iconId)
        {
            _userNickname = member.Id;
            Rank.text = member.Position.ToString();
            MemberName.text = member.Id;
            TrophyCount.text = member.Trophies.ToString();
            MemberLevel.text = member.Level.ToString();
            MemberStatus.text = GuildsHelper.GetLocalizedGuildUserStatus(member.GuildStatus);
            DonationCount.text = string.Format(LocalizationManager.Instance.Localize("ID_20_GUILDS_DONATED"), member.Donations);
            SetIcon(iconId);

            // An empty or null Id gets no highlight. OnClickUser will also do nothing for that
            // row.
            if (!string.IsNullOrEmpty(member.Id))
            {
                SelectedBg.SetActive(member.Id.Equals(ClientManager.Instance.User.Nickname));
            }
            else
            {
                SelectedBg.SetActive(false);
            }
        }

        public void Init(SearchedUser user)
        {
            _userNickname = user.Nickname;
            MemberName.text = user.Nickname;
            TrophyCount.text = user.Trophies.ToString();
            MemberLevel.text = user.Level.ToString();
            // Users without a guild get the hidden icon and the localized no-guild text. With a
            // guild, the icon is reloaded from user.Icon.
            if (string.IsNullOrEmpty(user.Guild))
            {
                GuildIcon.gameObject.SetActive(false);
                GuildName.text = LocalizationManager.Instance.Localize("ID_17_NO_GUILD");
            }
            else
            {
                GuildName.text = user.Guild;
                GuildIcon.gameObject.SetActive(true);
                SetIcon(user.Icon);
            }

            // The league number is appended to the sprite path. If no sprite exists for it, the
            // league 0 icon is used instead.
            Sprite icon = UIManager.LoadSprite("UI/CommonIcons/LeagueIcons/icon_league_" + user.League, false, AssetStorage.TEMPORARY);
            if (icon == null)
            {
                icon = UIManager.LoadSprite("UI/CommonIcons/LeagueIcons/icon_league_0", false, AssetStorage.TEMPORARY);
            }
            LeagueIcon.sprite = icon;

            // Here user.Nickname is called directly, so it must not be null.
            SelectedBg.SetActive(user.Nickname.Equals(ClientManager.Instance.User.Nickname));
        }

        public void OnClickUser()
        {
            if (string.IsNullOrEmpty(_userNickname))
                return;

            // The throbber is hidden in the callback whatever the outcome. On an error, nothing
            // opens and the click has no visible result.
            WindowsManager.ShowThrobber("default_throbber", true);
            ClientManager.Instance.UserService.GetUserProfile(_userNickname, delegate (ResponseError err, UserProfileResponse userProfile)
            {
                WindowsManager.HideThrobber("default_throbber", true);

                if (err == null)
                {
                    GameObject window = WindowsManager.Instance.OpenWindow("UI/20.0_Guilds/20.1.3_PlayerProfile", UILayer.POPUP);
                    UserProfileController profileController = window.GetComponent<UserProfileController>();
                    profileController.Init(userProfile);
                }
            });
        }

        /// <summary>
        /// Shared by both Init overloads. An ID with no matching sprite falls back to
        /// guild_icon_default.
        /// </summary>
        private void SetIcon(string iconId)
        {
            Sprite icon = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/" + iconId, false, AssetStorage.TEMPORARY);
            if (icon == null)
            {
                icon = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/guild_icon_default", false, AssetStorage.TEMPORARY);
            }

            GuildIcon.sprite = icon;
        }
    }
}
