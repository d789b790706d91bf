/*
 * Represents one selectable character entry on the character management screen. Init stores the
 * owning controller and the character, loads an icon from a path built from the character data ID,
 * and shows the level. Select marks the button as selected and reports the character to the owning
 * controller. Deselect only resets the button state and does not notify the controller.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CharacterManagementSelectCharacterController : MonoBehaviour
    {
        public Image CharacterIcon;
        public ButtonBaseController ButtonController;
        public TMPro.TextMeshProUGUI Level;

        private CharacterManagementController _managementController;
        public BELNEZA.Client.Model.Character Character { get; private set; }

        public void Init(CharacterManagementController controller, BELNEZA.Client.Model.Character character)
        {
            _managementController = controller;
            Character = character;
            CharacterIcon.sprite = UIManager.LoadSprite("UI/CommonIcons/icon_" + character.GetCharacterData().ID);
            Refresh();
        }

        public void Refresh()
        {
            // Level is optional. When it is unassigned, Refresh does nothing.
            if (Level != null)
            {
                Level.SetText(Character.Level.ToString());
            }
        }

        public void Select()
        {
            ButtonController.SetState(ButtonState.SELECTED);
            _managementController.SelectCharacter(Character);
        }

        public void Deselect()
        {
            ButtonController.SetState(ButtonState.IDLE);
        }

    }
}
