/*
 * Fills the PVP player panel with the player's nickname, guild, trophy count, selected character
 * icon and might, and companion cards. Init sets the identity fields, then calls Refresh for the
 * stats, which also runs as the character-select callback so the panel updates after a new choice.
 * PVPMainController reaches the trophy label through GetTrophiesText to set and animate it.
 */
using BELNEZA.Client;
using BELNEZA.Client.Model;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone.UI;
using System.Collections;
using System.Collections.Generic;

namespace UI
{
    public class PVPPlayerInfoController : MonoBehaviour
    {
        [SerializeField] private Image                      _GuildIcon;
        [SerializeField] private TextController             _PlayerUsername;
        [SerializeField] private TextController             _GuildName;
        [SerializeField] private TextMeshProUGUI            _PlayerTrophies;

        [SerializeField] private Image          _SelectedCharacterIcon;
        [SerializeField] private TextMeshProUGUI _SelectedCharacterMight;

        [SerializeField] private CardCellWidget[] _Companions;

        public void Init()
        {
            // This returns before anything else, so Refresh and the sounds are also skipped when
            // there is no user.
            if (ClientManager.Instance == null || ClientManager.Instance.User == null)
            {
                return;
            }

            _PlayerUsername.text = ClientManager.Instance.User.Nickname;
            var guildID     = ClientManager.Instance.UserStat.GuildId;

            // A non-empty guild ID shows the guild and its icon, and the old icon stays if the
            // sprite fails to load. Otherwise, the localized no-guild text is shown.
            if (!string.IsNullOrEmpty(guildID))
            {
                _GuildName.text                = ClientManager.Instance.UserStat.GuildId;
                Sprite icon                    = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/" + ClientManager.Instance.UserStat.GuildIcon, false, AssetStorage.TEMPORARY);
                if(icon != null)
                {
                    _GuildIcon.sprite              = icon;
                }
            }
            else
            {
                _GuildName.text = LocalizationManager.Instance.Localize("ID_17_NO_GUILD");
            }

            Refresh();
            StartCoroutine(HackAudio());
        }

        /// <summary>
        /// The chain sound plays twice, 0.9 seconds apart, each time Init runs.
        /// </summary>
        private IEnumerator HackAudio()
        {
            // Now hacking in the chain sounds for this page transition
            AudioManager.Instance.PlayFromAudioBank("ui_chain_drop");

            yield return new WaitForSeconds(0.9f);

            AudioManager.Instance.PlayFromAudioBank("ui_chain_drop");
        }

        public void Refresh()
        {
            _PlayerTrophies.text = ClientManager.Instance.UserStat.Trophies.ToString();
            _SelectedCharacterIcon.sprite = UIManager.LoadSprite("UI/CommonIcons/icon_" + CharacterManager.Instance.SelectedCharacter.ID, false, AssetStorage.TEMPORARY);
            _SelectedCharacterMight.text = GameplayUtility.CalculateActorMight(CharacterManager.Instance.SelectedCharacter, null).ToString();

            List<Companion> companions = CharacterManager.Instance.GetCharacterCompanions(CharacterManager.Instance.SelectedCharacter);
            // Slots beyond the companion count are hidden. Companions beyond
            // the slot count are not shown.
            for (int i = 0; i < _Companions.Length; ++i)
            {
                // For example, with 3 slots and 2 companions, slots 0 and 1 are filled and shown,
                // and slot 2 is hidden.
                if (i >= companions.Count)
                {
                    _Companions[i].gameObject.SetActive(false);
                    continue;
                }

                _Companions[i].gameObject.SetActive(true);
                var comp = companions[i];
                _Companions[i].Init(comp, true);
            }
        }

        /// <summary>
        /// Refresh is passed in so the panel updates after a character is chosen.
        /// </summary>
        public void OnClickSelectCharacter()
        {
            var charScreen                          = WindowsManager.Instance.OpenWindow("UI/17.0_DailyPvp/17.3.1_PVPSelectCharacter", UILayer.POPUP).GetComponent<PVPCharacterSelectController>();
            charScreen.Init(Refresh);
        }

        /// <summary>
        /// PVPMainController uses this to set a lowered trophy count and then animate it.
        /// </summary>
        public TextMeshProUGUI GetTrophiesText()
        {
            return _PlayerTrophies;
        }
    }
}
