/*
 * Shows one skin in the skins scroll view and reports taps back to the owner through the stored
 * callback.
 */
using System;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CharacterSkinCellController : ScrollViewCell
    {
        public Animator Animator;
        public Image Icon;
        public Button Button;

        private string _skinId;
        private Action<string> _onSelect;

        public void Init(string skinId, bool selected, Action<string> onSelect)
        {
            _skinId = skinId;
            _onSelect = onSelect;
            Icon.sprite = UIManager.LoadSprite("UI/CommonIcons/Skins/" + skinId);
            // Glow marks the skin currently in use. Active is set to true for every cell.
            Animator.SetBool("Glow", selected);
            Animator.SetBool("Active", true);
        }

        public void OnSelect()
        {
            // Taps on a glowing cell, which is the skin already in use, send nothing. The Glow
            // value read here is the one set in Init.
            if (!Animator.GetBool("Glow"))
            {
                if (_onSelect != null)
                {
                    _onSelect(_skinId);
                }
            }
        }
    }
}
