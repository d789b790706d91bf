/*
 * Lists a node's treasures in a scroll view and picks the cell prefab and setup by consumable
 * type. Abilities use ability cells in preview mode, and every other type uses a generic item
 * cell. Each cell shows the count and a checkmark when Obtained is set. Init must set the delegate
 * and list before the scroll view queries cells.
 */
namespace UI
{
	using System.Collections.Generic;
	using BELNEZA.Client.Gamedata;
	using BELNEZA.Keystone.UI;
	using BELNEZA.Client;
	using static BELNEZA.Client.Consumables;
	using UnityEngine;

	public class NodePopupTreasuresController : MonoBehaviour, IScrollViewDelegate
	{
		public class TreasureConfig
		{
			public int Count;
			public IConsumable Treasure;
			public bool Obtained;
		}

		[UnityEngine.SerializeField] public ScrollView ScrollView;

		private List<TreasureConfig> _treasures;
		private bool _showQuantity;

		public void Init(List<TreasureConfig> treasures, bool showQuantity = false)
		{
			ScrollView.Delegate = this;

			_treasures = treasures;
			_showQuantity = showQuantity;
		}

		#region IScrollViewDelegate
		public int CellCount()
		{
			return _treasures.Count;
		}

		public string GetCellPath(int index)
		{
			// This must agree with SetCell's switch, so that an Ability prefab here is handled by
			// the Ability case there.
			if(_treasures[index].Treasure.ConsumableType() == Types.Ability)
			{
				return "UI/7.0_Abilities/AbilityCellWidget";
			}

			return "UI/Widgets/ItemCellWidget";
		}

		public void SetCell(int index, ScrollViewCell cell)
		{
			Types treasureType = _treasures[index].Treasure.ConsumableType();
			switch(treasureType)
			{
				case Types.Ability:
				{
					AbilityCellController abilityCell = cell.GetComponent<AbilityCellController>();
					string abilityId = _treasures[index].Treasure.GetID();
					BELNEZA.Client.Model.Ability ability = CharacterManager.Instance.GetAbilityFromCharacterById(abilityId);
					// If no ability with this ID is found, a new Ability is built with this ID and
					// its level raised to 1 when it is not positive.
					if(ability == null)
					{
						ability = new BELNEZA.Client.Model.Ability();
						ability.Id = abilityId;
						if(ability.Level <= 0)
						{
							ability.Level = 1;
						}
					}

					abilityCell.SetPreviewMode(true);
					abilityCell.Init(ability, _treasures[index].Count, false);
					abilityCell.Checkmark.SetActive(_treasures[index].Obtained);
					break;
				}

				default:
				{
					ItemCellWidgetController inventoryMetadataWidget = cell.GetComponent<ItemCellWidgetController>();
					// Hides the prefab's InventoryGroup child when it has one.
					if(inventoryMetadataWidget.transform.Find("InventoryGroup") != null)
					{
						inventoryMetadataWidget.transform.Find("InventoryGroup").gameObject.SetActive(false);
					}
					// _showQuantity comes from Init, where it defaults to false.
					inventoryMetadataWidget.Init(_treasures[index].Treasure, _treasures[index].Count, _showQuantity, true);
					inventoryMetadataWidget.Checkmark.SetActive(_treasures[index].Obtained);
					break;
				}
			}			
		}
		#endregion
	}
}
