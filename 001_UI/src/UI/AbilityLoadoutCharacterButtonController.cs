/*
 * Character button for the ability loadout screen that forwards selection to an
 * EquipLoadoutController and sets the new and upgradable ability badges for the character's class.
 */
namespace UI
{
    using BELNEZA.Client.Model;
    using BELNEZA.Events;
    using UnityEngine.UI;

    public class AbilityLoadoutCharacterButtonController : SelectCharacterButtonController
    {
        public NotificationsCharacterAbilityController NewAbilityNotification;
        public NotificationsCharacterAbilityController UpgradableAbilityNotification;

        private EquipLoadoutController _loadoutController;

        public Character LoadoutCharacter
        {
            get { return _character; }
            private set { _character = value; }
        }

        public Button CharacterButton
        {
            get
            {
                if (Button != null)
                {
                    return Button.Button;
                }

                return null;
            }

            private set { }
        }

        public void Init(Character character, EquipLoadoutController loadoutController)
        {
            // The cast selects the base overload that takes an Action<Character>, passing no
            // callback; selection instead goes through Select.
            this.Init(character, (System.Action<Character>)null);

            this._loadoutController = loadoutController;

            if (UpgradableAbilityNotification != null)
            {
                UpgradableAbilityNotification.SetType(character.GetCharacterData().ClassType, NotificationType.ABILITIES_UPGRADABLE);
            }

            if (NewAbilityNotification != null)
            {
                NewAbilityNotification.SetType(character.GetCharacterData().ClassType, NotificationType.ABILITIES);
            }

            // Locked characters still get their badges set up before the locked look is applied.
            if (!CharacterManager.Instance.IsCharacterUnlocked(character.ID))
            {
                SetLocked();
            }
        }

        /// <summary>
        /// Marks this button selected before asking the loadout controller to switch character; the
        /// two-argument Init must have run so that _loadoutController is set.
        /// </summary>
        public void Select(bool loadLastPage = false)
        {
            SetSelected();
            _loadoutController.SelectCharacter(LoadoutCharacter, this, loadLastPage);
        }

        public void Deselect()
        {
            SetIdle();
        }
    }
}
