using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AssetStorage = BELNEZA.AssetManager.AssetStorage;

namespace UI
{
    /// <summary>
    /// Controller responsible for driving a guild info cell.
    /// </summary>
    public class GuildInfoCellController : ScrollViewCell
    {
        /// <summary>
        /// Image of the guild badge.
        /// </summary>
        public Image GuildIcon;

        /// <summary>
        /// Text display for the trophy count of the guild.
        /// </summary>
        public TextMeshProUGUI TrophyCount;

        /// <summary>
        /// Text display for the player count of the guild.
        /// </summary>
        public TextMeshProUGUI MemberCount;

        /// <summary>
        /// Text display for the name of the guild.
        /// </summary>
        public TextController GuildName;

        /// <summary>
        /// Information about the guild.
        /// </summary>
        private Guild _guild;

        /// <summary>
        /// Invoked when a guild is joined.
        /// </summary>
        private System.Action<Guild> _onJoin;

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <param name="guild">Information about the guild.</param>
        /// <param name="onJoin">Invoked when a guild is joined.</param>
        public void Init(Guild guild, System.Action<Guild> onJoin)
        {
            _guild = guild;
            _onJoin = onJoin;
            GuildName.text = guild.ID;
            TrophyCount.text = guild.Trophies;
            MemberCount.text = LocalizationManager.Instance.Localize("ID_20_GUILDS_MEMBERS") + " " + guild.TotalUsers + "/" + guild.MaxUsers;

            // Falls back to the default badge when the guild's icon is missing, so the cell never
            // keeps a stale sprite from reuse.
            Sprite icon = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/" + guild.Icon, storage: AssetStorage.TEMPORARY);
            
            if(icon == null)
            {
                icon = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/guild_icon_default", storage: AssetStorage.TEMPORARY);
            }

            GuildIcon.sprite = icon;
        }

        /// <summary>
        /// Opens the detailed view popup for the guild.
        /// </summary>
        public void OpenGuildInfoPopup()
        {
            GameObject window = WindowsManager.Instance.OpenWindow("UI/20.0_Guilds/20.1.2.1.2_GuildInfoPopup", UILayer.POPUP);
            GuildInfoPopupController controller = window.GetComponent<GuildInfoPopupController>();
            // Passes the join callback through; a null callback hides the popup's join button.
            controller.Init(_guild, _onJoin);
        }
    }
}
