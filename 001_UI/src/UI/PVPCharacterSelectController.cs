/*
 * PvP hero selection popup: Init remembers the currently selected character and a close callback,
 * and Close restores that character unless a new one was kept. Confirming, or finishing the
 * loadout editor, marks the new selection as kept before closing. Close then stores the resulting
 * character ID in PlayerPrefs, runs the callback and closes the window.
 */
using UI;
using System;
using UnityEngine;
using BELNEZA.Client;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;
using BELNEZA.Events;

namespace UI
{
    public class PVPCharacterSelectController : WindowController
    {
        [SerializeField]
        private CharacterLoadoutSelectController _CharacterLoadoutController;

        private Action _onClosePopup;
        private string _previouslySelectedCharacterId;
        /// <summary>
        /// Set only by confirmation or by the loadout editor's completion callback; it decides
        /// whether Close reverts the selection.
        /// </summary>
        private bool _useNewCharacter;

        public void Init(Action onClose)
        {
            _useNewCharacter = false;
            _previouslySelectedCharacterId = CharacterManager.Instance.SelectedCharacter.ID;
            _onClosePopup = onClose;
        }

        public void OnConfirmHeroButton()
        {
            _useNewCharacter = true;
            Close();
        }

        public void OnEditLoadout()
        {
            BookMode.Config config = new BookMode.Config();
            // The loadout HUD prefab is chosen by screen ratio.
            if (WindowsManager.Instance.GetScreenRatio() == ScreenRatio.Ratio_630_by_338)
            {
                config.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout";
            }
            else
            {
                config.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout43";
            }
            config.PrevModeType = GameModeManager.Instance.CurrentModeType;

            // The previous-mode data points back to the PvP character select screen for the return
            // trip.
            PVPMode.Config prevModeData = new PVPMode.Config();
            prevModeData.ScreenToOpen = PVPMode.PVPScreens.SELECT_CHAR;
            config.PrevModeData = prevModeData;

            // When book mode finishes, the new character is kept and this popup closes.
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.BookMode, config, new Action(() => {
                _useNewCharacter = true;
                Close();
            }), false);
        }

        public void Close()
        {
            // Reverting needs a recorded ID, so without an Init call the current selection stays.
            if (_useNewCharacter == false && string.IsNullOrEmpty(_previouslySelectedCharacterId) == false)
            {
                CharacterManager.Instance.SelectCharacterById(_previouslySelectedCharacterId);
            }

            PlayerPrefs.SetString("PVP_SELECTED_CHARACTER_PREFS_KEY", CharacterManager.Instance.SelectedCharacter.ID);
            PlayerPrefs.Save();

            if (_onClosePopup != null)
            {
                _onClosePopup();
            }

            base.Close();
        }
    }
}
