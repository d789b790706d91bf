/*
 * A button for one hero. It shows that hero's icon and reports the hero's ID through a callback
 * when pressed. ToggleGlow lets the owner mark which button is chosen by switching the button
 * between its selected and idle states.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using static BELNEZA.AssetManager;

namespace UI
{
    public class SelectCardHeroButtonController : MonoBehaviour
    {
        public Image CharacterIcon;
        public ButtonBaseController ButtonController;

        private string _character;
        private Action<string> _onSelect;

        public string HeroID
        {
            get { return _character; }
        }

        public void Init(string character, Action<string> onSelect)
        {
            _character = character;
            _onSelect = onSelect;

            // The icon sprite path is "icon_" followed by the character ID, under the common icons
            // folder.
            CharacterIcon.sprite = UIManager.LoadSprite("UI/CommonIcons/icon_" + character, false, AssetStorage.TEMPORARY);
        }

        /// <summary>
        /// Does nothing when no callback was given in Init.
        /// </summary>
        public void Select()
        {
            if (_onSelect != null)
            {
                _onSelect(_character);
            }
        }

        public void ToggleGlow(bool on)
        {
            if (on)
            {
                ButtonController.SetState(ButtonState.SELECTED);
            }
            else
            {
                ButtonController.SetState(ButtonState.IDLE);
            }
        }
    }
}
