/*
 * Footer buttons for the old hub. They open the inventory window or switch game modes through
 * GameModeManager. The heroes, abilities and gacha switches store the current mode type and data
 * as the previous mode in their configs. GoToHub switches to MainMode with a blank config.
 * GlobalTopBarController can hide the hub and gacha buttons.
 */
using UnityEngine;
using BELNEZA.Keystone.UI;

namespace UI {
	public class WorldHUDBottomBarController : WindowController {

		public GameObject HubButton;
		public GameObject GachaButton;

		public void OpenInventory() {
			WindowsManager.Instance.OpenWindow("UI/13.0_Inventory/13_InventoryScreen");
		}

		public void OpenHeroes()
		{
			var characterManagementParams = new CharacterManagementMode.Config ();
			characterManagementParams.PrevModeType = GameModeManager.Instance.CurrentModeType;
			characterManagementParams.PrevModeData = GameModeManager.Instance.CurrentModeData;
			
			GameModeManager.Instance.SetMode(GameModeManager.GameModeType.CharacterManagementMode, characterManagementParams, null, false);
		}

		public void OpenAbilities() {
			var config = new BookMode.Config();
			// Uses the 16:9 loadout prefab, or the alternative for any other ratio. This is the
			// only switch here that passes true as SetMode's last argument.
			if (WindowsManager.Instance.GetScreenRatio() == ScreenRatio.Ratio16x9)
			{
				config.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout";
			}
			else
			{
				config.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout43";
			}
			
			config.PrevModeType = GameModeManager.Instance.CurrentModeType;
			config.PrevModeData = GameModeManager.Instance.CurrentModeData;
			GameModeManager.Instance.SetMode(GameModeManager.GameModeType.BookMode, config, null, true);
		}
		
		public void OpenGacha() {
			var mainModeConfig = new MainMode.Config();
 			mainModeConfig.OpenGacha = true;
			mainModeConfig.PrevModeType = GameModeManager.Instance.CurrentModeType;
			mainModeConfig.PrevModeData = GameModeManager.Instance.CurrentModeData;
			GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, mainModeConfig, null, false);
		}
		
		public void GoToHub(){
			var config = new MainMode.Config();
			GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, config, null, false);
		}

		public void ToggleHubButton(bool on) {
			if(HubButton != null)
				HubButton.SetActive(on);
		}

		public void ToggleGachaButton(bool on) {
			if(GachaButton != null)
				GachaButton.SetActive(on);
		}
	}
}
