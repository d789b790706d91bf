/*
 * Shows the player's inventory in a scroll view with four filter tabs. Refresh fetches the
 * inventory asynchronously, removes hidden recipes, and resets the filter to ALL. Each filter
 * method sets the tab states and title, then marks the scroll view dirty so it asks the
 * IScrollViewDelegate methods again for the cell count and each cell's content. Every cell uses
 * the same widget prefab.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using TMPro;

namespace UI {
	public class InventoryController : WindowController, IScrollViewDelegate {
		
		public ScrollView ScrollView;
		public Transform InventoryContainer;
		public TextMeshProUGUI InventoryLabel;

		public ButtonBaseController AllButton;
		public ButtonBaseController ItemsButton;
		public ButtonBaseController PotionsButton;
		public ButtonBaseController GemsButton;
		
		public FXUIOriginController FXOrigin;
		
		private int _cellCount = 0;
		private Inventory _inventory;
		private Filters _filterBy;
		
		public enum Filters {
			ALL,
			ITEMS,
			POTIONS,
			GEMS
		}

		protected override void Awake () {
			base.Awake ();
			
			// The delegate is set before the first Refresh. CellCount returns 0 until the
			// inventory arrives, so SetCell is not reached before then.
			ScrollView.Delegate = this;
			Refresh();
		}
		
		public override void Refresh () {
            base.Refresh();

			// On error, the callback returns without changes, so the previous list and filter stay
			// shown. Every successful fetch, including the one after a sell, resets the filter to
			// ALL.
			InventoryManager.Instance.GetInventory((err, inventory) => {
				if (err != null)
					return;

				_inventory = inventory;
	            FilterVisibleItems();
				FilterByAll();
            });
		}
		
		public void OnSell() {
			FXUIManager.Instance.PlayFlyingFX(FXFlyingType.ESSENCE, FXOrigin);
			Refresh();
		}
		
		public void FilterByAll() {
			_filterBy = Filters.ALL;
			UpdateView();
			ScrollView.SetDirty ();
		}

		public void FilterByGems() {
			_filterBy = Filters.GEMS;
			UpdateView();
			ScrollView.SetDirty ();
		}

		public void FilterByItems() {
			_filterBy = Filters.ITEMS;
			UpdateView();
			ScrollView.SetDirty ();
		}

		public void FilterByPotions() {
			_filterBy = Filters.POTIONS;
			UpdateView();
			ScrollView.SetDirty ();
		}

		public void ClearContainer ()	{
			foreach (Transform t in InventoryContainer)
				GameObject.Destroy(t.gameObject);
		}
		
		/**
		 * Remove items flagged as hidden from the inventory
		 */
		private void FilterVisibleItems () {
			// Walks backward so RemoveAt does not shift indices still to be visited. Only Recipes
			// are filtered, and entries with no game data item are kept.
			for(int i = _inventory.Recipes.Count - 1; i >= 0; i--) {
				var item = GamedataManager.Instance.Gamedata.Items.FindByPK(_inventory.Recipes[i].ID);
				if(item != null && item.IsHidden)
					_inventory.Recipes.RemoveAt(i);
			}
		}

		private void UpdateView () {

			//Set all the buttons to off state
			AllButton.SetState(ButtonState.IDLE);
			GemsButton.SetState(ButtonState.IDLE);
			ItemsButton.SetState(ButtonState.IDLE);
			PotionsButton.SetState(ButtonState.IDLE);

			//Turn on the approproate button
			string label = string.Empty;
			switch(_filterBy)
			{
				case Filters.ALL:
					AllButton.SetState(ButtonState.SELECTED);
					label = "ID_BUTTON_ALL";
					break;

				case Filters.ITEMS:
					ItemsButton.SetState(ButtonState.SELECTED);
					label = "ID_BUTTON_ITEMS";
					break;

				case Filters.GEMS:
					GemsButton.SetState(ButtonState.SELECTED);
					label = "ID_BUTTON_GEMS";
					break;

				case Filters.POTIONS:
					PotionsButton.SetState(ButtonState.SELECTED);
					label = "ID_BUTTON_POTIONS";
					break;
			}

			InventoryLabel.text = LocalizationManager.Instance.Localize(label);
		}

		//MARK: - IScrollViewDelegate

		public int CellCount()
		{
			// ALL is the sum of the three lists; for example, 4 recipes, 2 potions and 3 gems give
			// 9.
			if(_inventory != null)
			{
				switch(_filterBy)
				{
					case Filters.ALL:
						return (_inventory.Recipes.Count + _inventory.Potions.Count + _inventory.Gems.Count);
					case Filters.GEMS:
						return _inventory.Gems.Count;
					case Filters.POTIONS:
						return _inventory.Potions.Count;
						
					case Filters.ITEMS:
						return _inventory.Recipes.Count;
				}
			}
			return 0;
		}

		public string GetCellPath (int index) {
			return "UI/Widgets/InventoryWidget";
		}

		public void SetCell(int index, ScrollViewCell cell)
		{
			var inventoryWidget = cell.GetComponent<InventoryWidgetController>();

			switch(_filterBy)
			{
				case Filters.ALL:
					// ALL builds a new combined list for every cell, in the order recipes, gems,
					// potions. With 4 recipes and 3 gems, index 5 maps to the second gem.
					List<InventoryItem> all =  new List<InventoryItem>(_inventory.Recipes);
					all.AddRange(_inventory.Gems);
					all.AddRange(_inventory.Potions);
					inventoryWidget.Init(all[index]);
					break;

				case Filters.GEMS:
					inventoryWidget.Init(_inventory.Gems[index]);
					break;

				case Filters.POTIONS:
					inventoryWidget.Init(_inventory.Potions[index]);
					break;

				case Filters.ITEMS:
					inventoryWidget.Init(_inventory.Recipes[index]);
					break;
			}
		}
	}
}
