using Client = BELNEZA.Client;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;
using BELNEZA.Events;
using static BELNEZA.AssetManager;

namespace UI
{
	/// <summary>
	/// Menu window that switches the game into book mode with the chosen HUD prefab.
	/// </summary>
	public class QuestsMenuController : WindowController
	{
		public void OpenQuests()
		{
			Close();

			SetBookMode("UI/3.0_Quests/3.1_Quest");
		}

		public void OpenAchievements()
		{
			Close();

			SetBookMode( "UI/4.0_Achievements/4_Achievements");
		}

		/// <summary>
		/// Left empty; the codex button does nothing.
		/// </summary>
		public void OpenCodex()
		{
			
		}

		/// <summary>
		/// Stores the current mode and its data so the book's back action can return to it; over a
		/// page of the book, the mode the book was opened from.
		/// </summary>
		private void SetBookMode( string hudPrefab )
		{
			Close();

			//=== CONFIG BOOK MODE
			var config = new BookMode.Config();
			config.HudPrefab = hudPrefab;
			config.CamClip = "s_frontend_oz_book_no_tray";

			var book = GameModeManager.Instance.CurrentModeData as BookMode.Config;
			config.PrevModeType = book != null ? book.PrevModeType : GameModeManager.Instance.CurrentModeType;
			config.PrevModeData = book != null ? book.PrevModeData : GameModeManager.Instance.CurrentModeData;

			//=== START BOOK (forced: over a page of the book, the book is already the mode)
			GameModeManager.Instance.SetMode( GameModeManager.GameModeType.BookMode, config, null, true );
		}
	}
}
