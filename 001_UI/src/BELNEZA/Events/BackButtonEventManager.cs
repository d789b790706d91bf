/*
 * Sends the global back-button event to the most recently registered live controller. If no
 * controller is registered and the game is in its main mode, it asks the player whether to quit
 * instead. The singleton is created lazily, and its constructor subscribes to the event, so no
 * press is handled until something first reads Instance, as a controller does on enable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using BELNEZA.Keystone.UI;

using BELNEZA.FTE;

namespace BELNEZA.Events
{
	public class BackButtonEventManager
	{
		private static BackButtonEventManager _instance;
		private List<BackButtonEventController> _backButtons = new List<BackButtonEventController>();

		public BackButtonEventManager()
		{
			GameEventsManager.Instance.RegisterListener(GameEventsConstants.BACK_BUTTON_PRESSED, OnBackButtonPressed);
		}

		public static BackButtonEventManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new BackButtonEventManager();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Duplicates are ignored, so a controller re-enabled while still listed keeps its earlier
		/// position rather than moving to the end.
		/// </summary>
		public void RegisterBackButton(BackButtonEventController controller)
		{
			if (!_backButtons.Contains(controller))
			{
				_backButtons.Add(controller);
			}
		}

		public void UnregisterBackButton(BackButtonEventController controller)
		{
			if (_backButtons.Contains(controller))
			{
				_backButtons.Remove(controller);
			}
		}

		private void OnBackButtonPressed()
		{
			// Don't enable back button while a tutorial is running
			if (FtueManager.Instance.InTutorial)
			{
				return;
			}

			// Loop through the buttons in reverse order
			for (int i = _backButtons.Count - 1; i >= 0; i--)
			{
				// Unity equality treats destroyed controllers as null, so they are skipped and the
				// next older one is tried. The first live one handles the press and ends it.
				if (_backButtons[i] != null)
				{
					_backButtons[i].OnBackButtonEvent();
					return;
				}
			}

			// Generic Back button logic here
			if (GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.MainMode)
			{
				Alert.Config config = new Alert.Config();
				config.Title = LocalizationManager.Instance.Localize("ID_QUITGAME_TITLE");
				config.Message = LocalizationManager.Instance.Localize("ID_QUITGAME_MESSAGE");
				config.WindowActions = new List<Action>() { OnConfirmQuit };
				config.ButtonInfo = new List<string>() { LocalizationManager.Instance.Localize("ID_QUITGAME_QUIT") };

				Alert.Show(config);
			}
		}

		private void OnConfirmQuit()
		{
			// Ends the app at once by killing the current process.
			Process.GetCurrentProcess().Kill();
		}
		
		~BackButtonEventManager()
		{
			GameEventsManager.Instance.UnregisterListener(GameEventsConstants.BACK_BUTTON_PRESSED, OnBackButtonPressed);
		}
	}
}
