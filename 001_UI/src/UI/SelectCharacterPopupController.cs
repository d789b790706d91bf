/*
 * A popup that lets the player pick a character and reports the choice to the caller. Init gives
 * SelectCharacter to the button list, and SelectCharacter calls the stored callback and then
 * closes the popup.
 */
using System;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Client.Model;

namespace UI
{
    public class SelectCharacterPopupController : WindowController
    {
        public SelectCharacterButtonsController SelectCharacterButtonsController;
        private Action<Character> _onSelectCharacter;

        public void Init(Action<Character> onSelectCharacter)
        {
            _onSelectCharacter = onSelectCharacter;

            SelectCharacterButtonsController.Init(SelectCharacter, false, null);
        }

        /// <summary>
        /// Close runs even without a callback, so the popup ends after a single pick.
        /// </summary>
        public void SelectCharacter(Character character)
        {
            if (_onSelectCharacter != null)
            {
                _onSelectCharacter(character);
            }

            Close();
        }
    }
}
