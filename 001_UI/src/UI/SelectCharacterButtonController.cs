/*
 * A button for one character in a selection list. Init stores the character and a callback and
 * loads the icon, Select hands the character to the callback, and the state methods switch the
 * button between selected, idle and locked.
 */
using System;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class SelectCharacterButtonController : MonoBehaviour
    {
        public Image Icon;
        public ButtonBaseController Button;

        public GameObject[] LockedObjects;

        protected Character _character;
        protected Action<Character> _onSelect;

        public void Init(Character character, Action<Character> onSelect)
        {
            _character = character;
            _onSelect = onSelect;

            if (Icon != null)
            {
                // The icon path is built from the character data ID, so an ID of knight would load
                // UI/CommonIcons/icon_knight.
                Icon.sprite = UIManager.LoadSprite("UI/CommonIcons/icon_" + _character.GetCharacterData().ID, false, AssetStorage.TEMPORARY);
            }
        }

        /// <summary>
        /// Does nothing when the callback is null or Init never ran. It is virtual, like
        /// SetSelected and SetIdle, so subclasses can replace the behaviour.
        /// </summary>
        public virtual void Select()
        {
            if (_onSelect != null)
            {
                _onSelect(_character);
            }
        }

        public virtual void SetSelected()
        {
            Button.SetState(ButtonState.SELECTED);
        }

        public virtual void SetIdle()
        {
            Button.SetState(ButtonState.IDLE);
        }

        /// <summary>
        /// Shows every non-null locked overlay and disables the button; nothing in this class hides
        /// the overlays again.
        /// </summary>
        public void SetLocked()
        {
            foreach (GameObject go in LockedObjects)
            {
                if (go != null) go.SetActive(true);
            }

            Button.SetState(ButtonState.DISABLED);
        }
    }

}
