/*
 * Shows an evolution popup with the level, a localized header carrying the character's name, stat
 * rows comparing the old and new character, and an animated might value. Init must run before
 * Start, which resets the might counter, fires its Play trigger and then starts the stat
 * animation. Closing runs an optional callback after Close.
 */
using System;

using UnityEngine;
using TMPro;

using static BELNEZA.AssetManager;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone;


namespace UI
{
    public class EvoUpPopupController : WindowController
    {
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Level;
        public LevelUpStatsDisplayController Stats;
        public LevelUpStatWidgetController Might;

        public Color Row1Color;
        public Color Row2Color;

        private Action _onClose;

        /// <summary>
        /// The header, stats and might are filled only when newCharacter is given, and in that case
        /// oldCharacter must also be non-null, since its level and might are read.
        /// </summary>
        public void Init(int level, Character oldCharacter = null, Character newCharacter = null, Action onClose = null)
        {
            _onClose = onClose;

            Level.text = level.ToString();
            if (newCharacter != null)
            {
                Name.text = string.Format(LocalizationManager.Instance.Localize("ID_1_CHARACTER_EVOUP_HEADER"), newCharacter.GetCharacterData().GetLocalizedName());

                Stats.SetEvoStats(oldCharacter, newCharacter, (int)oldCharacter.Level, (int)newCharacter.Level, Row1Color, Row2Color);
                Might.Set("might", GameplayUtility.CalculateActorMight(oldCharacter, oldCharacter.Evolution),
                                                 GameplayUtility.CalculateActorMight(newCharacter, newCharacter.Evolution), true);
            }
        }

        private void Start()
        {
            Might.ResetValue();
            // The stat rows start animating only after the might animator's Play trigger
            // completes.
            StartCoroutine(Might.Animator.TriggerWithCallback("Play", () =>
            {
                Might.Replay(true);
                Stats.PlayStatsAnimation(null, true);
            }));
        }

        public void OnClickClose()
        {
            // The callback runs after Close has been called.
            Close();

            if (_onClose != null)
            {
                _onClose();
            }
        }
    }
}
