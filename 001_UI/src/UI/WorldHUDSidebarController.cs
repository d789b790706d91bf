/*
 * Side panel buttons that play a sound and then open a window. Quests goes through SwitchMode,
 * which records the current mode as the previous one, switches to BookMode, and opens the book of
 * records window in the SetMode callback.
 */
using UnityEngine;
using System;
using BELNEZA.Keystone.UI;

namespace UI {
	public class WorldHUDSideBarController : WindowController {
	
		public void OpenQuests() {
			AudioManager.Instance.PlayFromAudioBank("hub_bookofrecords");

			var config = new BookMode.Config();
			config.HudPrefab = "UI/3.0_Quests/3.1_Quest";
			config.CamClip = "s_frontend_oz_book_no_tray";
			config.FTE_ID = "fte_quests";
			
			SwitchMode(config, GameModeManager.GameModeType.BookMode, () => {
				WindowsManager.Instance.OpenWindow("UI/3.0_Quests/3_BookOfRecords");
			});
		}
		
		public void OpenMail() {
			AudioManager.Instance.PlayFromAudioBank("hub_mailbox");
			WindowsManager.Instance.OpenWindow("UI/10.0_Mailbox/10_Mailbox");
		}	
		
		public void OpenStore() {
			AudioManager.Instance.PlayFromAudioBank("hub_store");
			WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.2_Store");
		}

		/// <summary>
		/// cb is optional, and the wrapping lambda invokes it only when it is set.
		/// </summary>
		private void SwitchMode(BaseModeConfig config, GameModeManager.GameModeType type, Action cb = null)
		{
			config.PrevModeType = GameModeManager.Instance.CurrentModeType;
			config.PrevModeData = GameModeManager.Instance.CurrentModeData;
			GameModeManager.Instance.SetMode(type, config, () =>
			{
				cb?.Invoke();
			}, false);
		}
	}
}
