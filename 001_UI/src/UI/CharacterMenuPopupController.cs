/*
 * Popup menu whose buttons switch game modes or open other windows from the current screen. Start
 * disables the hero button while character management mode is already active, and the inventory
 * button while the inventory screen is open. The two mode switches pass the current mode type and
 * data in their config as the previous mode, and close the popup in the SetMode callback. The
 * window openers close the popup first, then open the target window on the popup layer.
 */
using BELNEZA.Keystone.UI;
using UnityEngine;
using UI;

namespace UI
{
    public class CharacterMenuPopupController : WindowController
    {
        public ButtonBaseController HeroButton;
        public ButtonBaseController LoadoutButton;
        public ButtonBaseController InventoryButton;

        protected override void Start()
        {
            base.Start();

            if (GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.CharacterManagementMode)
            {
                HeroButton.SetState(ButtonState.DISABLED);
            }

            // This is the same path OpenInventory opens, so that button cannot reopen a screen
            // already showing.
            if(WindowsManager.Instance.IsWindowOpen("UI/13.0_Inventory/13_InventoryScreen"))
            {
                InventoryButton.SetState(ButtonState.DISABLED);
            }
        }

        public void OpenCharacterManagement()
        {
            var config = new CharacterManagementMode.Config();
            config.PrevModeType = GameModeManager.Instance.CurrentModeType;
            config.PrevModeData = GameModeManager.Instance.CurrentModeData;
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.CharacterManagementMode, config, () =>
            {
                Close();
            }, false);
        }

        public void OpenStore()
        {
            Close();
            WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.2_Store", UILayer.POPUP);
        }

        public void OpenBookOfRecords()
        {
            Close();
            WindowsManager.Instance.OpenWindow("UI/3.0_Quests/3_BookOfRecords", UILayer.POPUP);
        }

        public void OpenInventory()
        {
            Close();
            WindowsManager.Instance.OpenWindow("UI/13.0_Inventory/13_InventoryScreen", UILayer.POPUP);
        }

        public void OpenSpellbook()
        {
            BookMode.Config config = new BookMode.Config();

            // The HUD prefab depends on the screen ratio: the wide layout for WIDE screens, and
            // the layout with the 43 suffix for any other ratio.
            if(WindowsManager.Instance.GetScreenRatio() == ScreenRatio.WIDE)
                config.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout";
            else
                config.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout43";           

            config.PrevModeType = GameModeManager.Instance.CurrentModeType;
            config.PrevModeData = GameModeManager.Instance.CurrentModeData;
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.BookMode, config, () =>
            {
                Close();
            }, true);
        }
    }
}
