/*
 * Shows a player's name, guild name, guild icon and trophy count in whichever of those fields the
 * prefab assigns. Each serialized reference is checked for null, so a layout can omit any of them.
 */
using BELNEZA;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class GuildPlayerInfoWidget : MonoBehaviour
    {
        [SerializeField]
        private TextController _PlayerUsernameTxt;
        [SerializeField]
        private TextController _GuildNameTxt;
        [SerializeField]
        private Image _GuildIcon;
        [SerializeField]
        private TextMeshProUGUI _TrophyCountTxt;

        /// <summary>
        /// A trophies value of -1, which is the default, leaves the trophy text as it was. An empty
        /// guild name shows the localized no-guild text. A guild icon ID with no sprite falls back
        /// to the default guild icon.
        /// </summary>
        public void Init(string name, string guildName, string guildIconId, int trophies = -1)
        {
            if (_PlayerUsernameTxt != null)
            {
                _PlayerUsernameTxt.text = name;
            }

            if (_GuildNameTxt != null)
            {
                if (!string.IsNullOrEmpty(guildName))
                {
                    _GuildNameTxt.text = guildName;
                }
                else
                {
                    _GuildNameTxt.text = LocalizationManager.Instance.Localize("ID_17_NO_GUILD");
                }
            }
            
            if (_TrophyCountTxt != null && trophies != -1)
            {
                _TrophyCountTxt.text = trophies.ToString();
            }

            if (_GuildIcon != null)
            {
                Sprite icon = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/" + guildIconId, false, AssetStorage.TEMPORARY);
                if (icon == null)
                {
                    icon = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/guild_icon_default", false, AssetStorage.TEMPORARY);
                }
                _GuildIcon.sprite = icon;
            }
        }
    }
}
