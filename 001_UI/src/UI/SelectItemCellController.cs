/*
 * Scroll view cell that shows one inventory item as a card with its quantity and reports clicks
 * with that item. The card prefab is loaded on the first Init only, picked by that item's
 * consumable type, and re-initialised for later items when the cell is reused.
 */
using System;
using static BELNEZA.AssetManager;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
	public class SelectItemCellController : ScrollViewCell
	{
		public ButtonBaseController SelectButton;

		public Transform CardContainer;

		private TreasureSummaryWidgetController _controller;

		private InventoryItem _item;

		private Action<InventoryItem> _onSelect;

		public void Init(InventoryItem item, Action<InventoryItem> onSelect)
		{
			_item = item;
			_onSelect = onSelect;
			IConsumable consumable = item.GetConsumable();
			if (_controller == null)
			{
				GameObject gameObject = UIManager.LoadPrefab(CardPrefabsHelper.GetCardPrefabPathForConsumable(consumable.ConsumableType(), consumable.GetID()), true, true, AssetStorage.TEMPORARY);
				if (gameObject != null)
				{
					gameObject.transform.SetParent(CardContainer, false);
					_controller = gameObject.GetComponent<TreasureSummaryWidgetController>();
				}
			}
			if (_controller != null)
			{
				_controller.Init(new TreasureSummaryController.TreasureConfig(consumable));
				_controller.AmountObject.SetActive(true);
				// Quantity shown with an "x" prefix, e.g. "x3".
				_controller.Amount.text = "x" + item.Quantity;
			}
		}

		/// <summary>
		/// Reports the item from the most recent Init.
		/// </summary>
		public void OnSelect()
		{
			if (_onSelect != null)
			{
				_onSelect(_item);
			}
		}
	}
}
