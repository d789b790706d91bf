/*
 * A leaderboard row for a guild. Init fills the rank through InitBase, plus the name, trophies,
 * member count and icon. It also highlights the row when it is the player's own guild. The guild
 * Id is kept so that OpenGuildInfoPopup can fetch the guild and show its info popup.
 */
using UnityEngine;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using UnityEngine.UI;
using static BELNEZA.AssetManager;

namespace UI
{
    public class LeaderboardGuildCell : LeaderboardCell
    {
        [SerializeField] private Image _GuildIcon;
        [SerializeField] private TextController _GuildName;
        [SerializeField] private TextMeshProUGUI _MembersText;
        [SerializeField] private TextMeshProUGUI _GuildTrophies;

        /// <summary>
        /// Set near the end of Init. While it is empty, OpenGuildInfoPopup does nothing.
        /// </summary>
        private string _guildId;

        public void Init(GuildsLeaderboardInfo guildInfo)
        {
            // With null data the row keeps whatever it displayed before.
            if (guildInfo == null)
            {
                return;
            }

            InitBase(guildInfo.Position, guildInfo.PositionChange);

            if (_GuildName != null)
            {
                // The guild's Id is shown as its name.
                _GuildName.text = guildInfo.Id;
            }

            if (_GuildTrophies != null)
            {
                _GuildTrophies.text = guildInfo.Trophies.ToString();
            }

            if (_MembersText != null)
            {
                _MembersText.text = guildInfo.TotalMembers + "/" +guildInfo.MaxMembers;
            }

            // Falls back to the default guild icon when the named sprite does not load.
            Sprite picture = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/" + guildInfo.GuildIcon, false, AssetStorage.TEMPORARY);
            if(picture == null)
            {
                picture = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/guild_icon_default", false, AssetStorage.TEMPORARY);
            }
            if(_GuildIcon != null)
            {
                _GuildIcon.sprite = picture;
            }

            _guildId = guildInfo.Id;
            

            if(_ColorLayer != null)
            {
                // Compares the row's Id with the player's GuildId from UserStat to decide the
                // highlight.
                if (guildInfo.Id.Equals(ClientManager.Instance.UserStat.GuildId))
                {
                    _ColorLayer.SetActive(true);
                }
                else
                {
                    _ColorLayer.SetActive(false);
                }
            }
        }

        public void OpenGuildInfoPopup()
        {
            if (string.IsNullOrEmpty(_guildId))
            {
                return;
            }

            WindowsManager.ShowThrobber("default_throbber");
            // The throbber shows during the request and is hidden in the callback whatever the
            // result. On an error, no popup opens.
            ClientManager.Instance.GuildService.GetGuildInfo(_guildId, (err, guildInfo) =>
            {
                WindowsManager.HideThrobber("default_throbber");
                if (err == null)
                {
                    GameObject infoPopup = WindowsManager.Instance.OpenWindow("UI/20.0_Guilds/20.1.2.1.2_GuildInfoPopup", BELNEZA.Keystone.UI.UILayer.POPUP);
                    GuildInfoPopupController infoPopupController = infoPopup.GetComponent<GuildInfoPopupController>();
                    infoPopupController.Init(guildInfo.Guild, null);
                }
            });
        }
    }
}
