/*
 * Manages the companion tray of a loadout screen. GetICardListForCharacter lists every non-hidden
 * companion in gamedata, using the player's owned copy where one exists and a level-1 companion
 * otherwise, and equippability is just the unlocked flag. GenerateTrayCards rebuilds the tray from
 * the selected character's companion IDs. UpdateCharacter writes the tray back into that ID list
 * and then passes the update on to the LoadoutController.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
	public class CompanionLoadoutController : EquipLoadoutTrayController
	{
		public override bool IsAbilityEquippable(ICard card)
		{
			return card.IsUnlocked();
		}

		public override bool IsAbilityEquipped(ICard card)
		{
			return LoadoutController.SelectedCharacter.SelectedCompanions.Contains(card.Id());
		}

		public override List<ICard> GetICardListForCharacter()
		{
			// Get the companion list from gamedata
			var companions = GamedataManager.Instance.Gamedata.Companions;
			// Returns null, not an empty list, when gamedata has no companion table.
			if (companions == null)
			{
				return null;
			}
			var companionList = companions.Items;

			List<ICard> cardList = new List<ICard>();
			for (int i = 0; i < companionList.Count; i++)
			{
				// Get the companion from the player
				ICard card = CharacterManager.Instance.GetPlayerCompanionById(companionList[i].ID);
				CompanionData companionData = companionList[i];
				if (companionData == null)
				{
					continue;
				}
				if (card == null) // If the player doesn't have the companion, then we'll create one at level 1
				{
					card = Companion.ValueOf(companionData, 1);
				}
				
				if (!card.IsHidden())
				{
					cardList.Add(card);
				}
			}
			return cardList;
		}
		
		public override void GenerateTrayCards()
		{
			this.ClearTray();
			
			List<Companion> companionList = new List<Companion>();

			// Returns after ClearTray, so a null selection leaves the tray empty.
			if (this.LoadoutController.SelectedCharacter.SelectedCompanions == null)
			{
				return;
			}
			// Add the selected companion(s)
			for (int i = 0; i < this.LoadoutController.SelectedCharacter.SelectedCompanions.Count; i++)
			{
				// Grab the companion from the CharacterManager
				foreach (Companion companion in CharacterManager.Instance.Companions)
				{
					// Tray order follows selection order, and a selected ID with no matching owned
					// companion is skipped.
					if (companion.ID == this.LoadoutController.SelectedCharacter.SelectedCompanions[i])
					{
						companionList.Add(companion);
						break;
					}
				}
			}
			
			// Add Card to correct slots
			for (int i = 0; i < companionList.Count; i++)
			{
				this.AddCardToTray(companionList[i], false);
			}
		}
		
		public override void UpdateCharacter(bool upgrade = true)
		{
			// The ID list is rebuilt from tray children in sibling order; children not registered
			// in _traySlots or holding no card are skipped.
			this.LoadoutController.SelectedCharacter.SelectedCompanions.Clear();
			
			for (int i = 0; i < this.CardTrayContainer.childCount; i++)
			{
				GameObject cardContainer = this.CardTrayContainer.GetChild(i).gameObject;
				if (!_traySlots.ContainsKey(cardContainer))
				{
					continue;
				}
				
				ICard card = _traySlots[cardContainer].Controller?.GetCardData();
				if (card != null)
				{
					this.LoadoutController.SelectedCharacter.SelectedCompanions.Add(card.Id());
				}
			}
			
			this.LoadoutController.UpdateCharacter(upgrade);
		}
	}
}
