/*
 * A popup window that shows the card for one consumable next to how many of it the player owns.
 * Every Init overload stores a treasure config and then calls InitInternal. InitInternal either
 * clones a supplied card widget or loads the card prefab chosen from the consumable's type and ID,
 * places it under _CardContainer, and fills in the optional inventory cell and count.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client.Gamedata;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;
using UI;

namespace UI
{
	public class ItemViewController : WindowController 
	{
		[SerializeField]
		private Transform _CardContainer;
		
		//ItemCell
		[SerializeField]
		private GameObject _InventoryObject;
		[SerializeField]
		private TextMeshProUGUI _InventoryCount;
		[SerializeField]
		private ItemCellWidgetController _ItemCell;

		[SerializeField]
		private Animator _Animator;

		TreasureSummaryController.TreasureConfig _treasure;
		TreasureSummaryWidgetController _treasureWidget;	
		
		public void Init(TreasureSummaryController.TreasureConfig treasure, TreasureSummaryWidgetController widget = null)
		{
			_treasure = treasure;
			InitInternal(widget);
		}

		public void Init(IConsumable consumable, TreasureSummaryWidgetController widget = null)
		{
			_treasure = new TreasureSummaryController.TreasureConfig(consumable);
			
			InitInternal(widget);
		}

		/// <summary>
		/// The animator trigger fires before the card is built. showQuantity is applied after
		/// InitInternal, because InitInternal always hides the card's quantity.
		/// </summary>
		public void Init(IConsumable consumable, bool hideExtras, bool showQuantity)
		{
			_treasure = new TreasureSummaryController.TreasureConfig(consumable);
	        if(_Animator != null && hideExtras)
	        {
	            _Animator.SetTrigger("HideExtras");
	        }
			InitInternal(null);

			// Relies on InitInternal having created _treasureWidget; if no card prefab loaded there
			// is no card to update.
			if(_treasureWidget != null)
			{
				_treasureWidget.ShowQuantity(showQuantity);
			}
		}
		
		private void InitInternal(TreasureSummaryWidgetController widget)
		{
			if(widget != null)
			{
				// The clone is a new copy, so the caller's widget is left untouched.
				_treasureWidget = (GameObject.Instantiate(widget) as TreasureSummaryWidgetController).GetComponent<TreasureSummaryWidgetController>();
			}
			else
			{
				var go = UIManager.LoadPrefab(CardPrefabsHelper.GetCardPrefabPathForConsumable(_treasure.Treasure.ConsumableType(), _treasure.Treasure.GetID()), true, true);
				
				if (go != null)
				{
					_treasureWidget = go.GetComponent<TreasureSummaryWidgetController>();
				}
			}
			
			if(_treasureWidget != null)
			{
				// The false argument lets the card take on the container's layout rather than
				// keeping its world position.
				_treasureWidget.gameObject.transform.SetParent(_CardContainer, false);
				_treasureWidget.Init(_treasure);
				
				// The card is display-only in this popup.
				_treasureWidget.SetInteractable(false);
				
				_treasureWidget.ShowQuantity(false);
			}	

			if(_InventoryObject != null)
			{
	            // TeamXPs don't have quantities (since they're transferred to characters by default)
				if(_treasure.Treasure.ConsumableType() == BELNEZA.Client.Consumables.Types.TeamXP)
				{
					_InventoryObject.SetActive(false);
				}
				else
				{
					_InventoryObject.SetActive(true);

					if (_ItemCell != null)
					{
						// Passing -1 shows the item's own quantity, and passing showQuantity false
						// hides the cell's InventoryGroup.
						_ItemCell.Init (_treasure.Treasure, -1, false, false);
					}
				}
			}

			if(_InventoryCount != null)
			{
				int quantity = 0;

				// Currencies are read from the user stats, with soft currency cast to int. Every
				// other type is counted by ID in the inventory. For example, owning 7 of an item
				// shows "x7".
				switch(_treasure.Treasure.ConsumableType())
				{
					case BELNEZA.Client.Consumables.Types.SoftCurrency:
							quantity = (int)BELNEZA.Client.ClientManager.Instance.UserStat.SoftCurrency;
						break;
					case BELNEZA.Client.Consumables.Types.HardCurrency:
							quantity = BELNEZA.Client.ClientManager.Instance.UserStat.TotalPremiumCurrency;
						break;
					default:
							quantity = InventoryManager.Instance.GetQuantity(_treasure.Treasure.GetID());
						break;
				}

				_InventoryCount.text = "x" + quantity;
			}
		}
	}
}
