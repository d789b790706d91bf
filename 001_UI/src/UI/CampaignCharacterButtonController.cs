/*
 * Backs a character button in the campaign UI. Init stores the character and a select callback and
 * loads the icon by character data ID. Refresh shows the button as selected when its character
 * matches the manager's current selection. Select updates that selection and then calls back.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client.Model;
using LoTGModel = BELNEZA.Client.Model;

namespace UI
{
    public class CampaignCharacterButtonController : MonoBehaviour
    {
        public Image CharacterIcon = null;
        public ButtonBaseController ButtonController = null;

        public BELNEZA.Client.Model.Character Character { get; private set; }

        private System.Action _onSelect = null;

        public void Init(LoTGModel.Character character, System.Action onSelect)
        {
            _onSelect = onSelect;
            Character = character;
            CharacterIcon.sprite = UI.UIManager.LoadSprite("UI/CommonIcons/icon_" + character.GetCharacterData().ID);
            Refresh();
        }

        public void Refresh()
        {
            if (Character.ID.Equals(CharacterManager.Instance.SelectedCharacter.ID))
            {
                ButtonController.SetState(ButtonState.SELECTED);
            }
            else
            {
                ButtonController.SetState(ButtonState.IDLE);
            }
        }

        /// <summary>
        /// Select does not refresh this button itself; its look changes only when Refresh is
        /// called.
        /// </summary>
        public void Select()
        {
            CharacterManager.Instance.SelectCharacterById(Character.ID);

            if (_onSelect != null)
            {
                _onSelect();
            }
        }
    }
}
