/*
 * Starts a PVP match search. It opens a finding screen and sends the selected character plus its
 * selected companions in the request. When the reply arrives, it closes that screen, hands any
 * error to the error manager, and builds battle mode data from the venue and the opponent. It then
 * opens the pre-battle window with that data and also sets the battle mode.
 */
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UI;


namespace UI
{
	public class PVPController : WindowController
	{
		public void OnFindMatch()
		{
			//Show the finding opponent screen
			GameObject windowObject = WindowsManager.Instance.OpenWindow("UI/17.0_DailyPvp/17.1.3_Find", UILayer.POPUP);
			PVPFindOpponentController findController = null;
			if(windowObject != null)
			{
				findController = windowObject.GetComponent<PVPFindOpponentController>();
			}

			//Grab the character and its companions to send over
			List<string> characters = new List<string>();
			// The selected character goes first in the list, and its companions follow.
			characters.Add(CharacterManager.Instance.SelectedCharacter.ID);
			characters.AddRange(CharacterManager.Instance.SelectedCharacter.SelectedCompanions);

			ClientManager.Instance.PVPService.SendMatchRequest((MatchFoundResponse res, ResponseError err) =>
			{
				// The finding screen is closed whether or not the request failed; findController
				// is null when the window could not be opened.
				if(findController != null)
				{
					findController.Close();
				}
				
				if(err != null)
				{
					ClientErrorManager.HandleError(err);
					return;
				}

				string venue = res.venue;
				var opponents = new List<Character>();
				// A null opponent character list gives an empty list for building waves.
				if(res.opponent.characters != null)
				{
					opponents.AddRange(res.opponent.characters);
				}

				BattleManager.FightType type = res.IsAsync ? BattleManager.FightType.PVP_ASYNC : BattleManager.FightType.PVP_SYNC;
				// Companions takes the two entries at index 1 and 2 of pchars, skipping index 0,
				// so pchars needs at least three entries.
				var data = new BattleMode.ModeData
				{
					LevelID = venue,
					FightType = type,
					Slot = res.opponent.slot,
					Name = res.opponent.Nickname,
					Companions = res.pchars.GetRange(1, 2),
					Waves = BattleMode.ConstructWaves(opponents)
				};
				
				Debug.Log("Opponents: " + res.opponent.characters);	
				
				GameObject preBattleWindow = WindowsManager.Instance.OpenWindow("UI/17.0_DailyPvp/17.4.1_PreBattle", UILayer.CRITICAL);
				PVPVSController vsController = preBattleWindow.GetComponent<PVPVSController>();
				vsController.Init(data);
				
				GameModeManager.Instance.SetMode(GameModeManager.GameModeType.BattleMode, data, null, false);

			}, characters);
		}
	}
}
