/*
 * Results window shown after a Rainbow Road event battle. On a win it lists one cell per unlocked
 * hero, selected hero first, and each cell applies the battle's restored-health fraction to that
 * hero. The continue button fades out and then runs the stored callback. The abilities button
 * opens the ability loadout book with the event campaign as the mode to return to. The potion and
 * switch buttons go straight back to the event campaign mode with a fresh config.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone;
using static BELNEZA.AssetManager;
using BELNEZA;
using BELNEZA.Client.Service;
using Dialogs;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class RainbowRoadBattleResultsController : WindowController
	{
		public Transform CellContainer;
		private System.Action _onContinue;

		public void Init( ResultsConfig resultsConfig, System.Action onContinue )
		{
			_onContinue = onContinue;

			// On a loss nothing is listed and no health is restored.
			if(resultsConfig.Win)
			{
				var battle = resultsConfig.CampaignData.GetBattle();

				var characters = new List<Character>();
				characters.Add( CharacterManager.Instance.SelectedCharacter );
				// Skips the selected hero by ID so it appears once, at the top, with the rest in
				// the manager's order.
				for(int i = 0; i < CharacterManager.Instance.Characters.Count; i++)
				{
					if(CharacterManager.Instance.Characters[i].ID.Equals(CharacterManager.Instance.SelectedCharacter.ID))
					{
						continue;
					}
					characters.Add( CharacterManager.Instance.Characters[i] );
				}

				for(int i = 0; i < characters.Count; i++)
				{
					var character = characters[i];
					if(!character.Unlocked)
					{
						continue;
					}

					//=== BUILD PLAYER CELL
					var playerCell = UIManager.LoadPrefab( "UI/23.0_RainbowRoad/PlayerWinWidget", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY );
					// Passing false keeps the cell's local layout values instead of its world
					// position when it joins the container.
					playerCell.transform.SetParent( CellContainer, false );

					//=== INIT PLAYER INFO
					var playerCellController = playerCell.GetComponent<RainbowRoadBattleResultsCellController>();
					// Every hero gets the same restore fraction; the cell decides whether a downed
					// hero receives it.
					playerCellController.Init( character, battle.GetHealthRestored() );
				}
			}
		}

		public void OnClickContinue()
		{
			WindowsManager.Instance.FadeOutToLoadingView( () => 
			{
				// Runs once the screen has faded out, so the window closes behind the loading view
				// before the callback.
				Close();

				//=== CALLBACK
				if(_onContinue != null)
				{
					_onContinue();
				}
			}, null, true );
		}

		public void OnClickAbilities()
		{
			//=== GET EVENT DATA
			var eventConfig = new EventCampaignMode.Config(); 

			//=== SET MODE
			var bookModeConfig = new BookMode.Config();
			bookModeConfig.PrevModeData = eventConfig;
			// A new default event campaign config is recorded as the previous mode, so backing out
			// of the book lands on the event campaign.
			bookModeConfig.PrevModeType = GameModeManager.GameModeType.EventCampaignMode;

			switch(WindowsManager.Instance.GetScreenRatio())
			{
				case ScreenRatio.SixteenByNine:
				{
					bookModeConfig.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout";
					break;
				}
				// Any ratio other than 16:9 uses the 4:3 loadout layout.
				default:
				case ScreenRatio.FourByThree:
				{
					bookModeConfig.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout43";
					break;
				}
			}

			GameModeManager.Instance.SetMode( GameModeManager.GameModeType.BookMode, bookModeConfig, () => 
			{
				Close();
			}, false );
		}

		public void OnClickUsePotion()
		{
			//=== GET EVENT DATA
			var eventConfig = new EventCampaignMode.Config(); 

			GameModeManager.Instance.SetMode( GameModeManager.GameModeType.EventCampaignMode, eventConfig, () => 
			{
				Close();
			}, false );
		}

		public void OnClickSwitch()
		{
			//=== GET EVENT DATA
			var eventConfig = new EventCampaignMode.Config(); 

			GameModeManager.Instance.SetMode( GameModeManager.GameModeType.EventCampaignMode, eventConfig, () => 
			{
				Close();
			}, false );
		}
	}
}
