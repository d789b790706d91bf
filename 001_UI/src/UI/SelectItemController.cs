/*
 * Window that lists inventory items in a ScrollView and acts as its delegate. Every cell uses the
 * same prefab path, and SetCell sets up each cell with its item and OnItemSelected, which passes
 * the click to the caller's callback. Init must run before the scroll view asks for cells; an
 * empty list shows NoItemsObject.
 */
using System;
using System.Collections.Generic;
using static BELNEZA.AssetManager;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class SelectItemController : WindowController, IScrollViewDelegate
	{
		public ScrollView ScrollView;

		public Image CharacterImage;

		public TMPro.TextMeshProUGUI LevelText;

		public ProgressBarWidgetController LevelBar;

		public ButtonBaseController CloseButton;

		public GameObject NoItemsObject;

		private List<InventoryItem> _items;

		private string _cellPrefab;

		private Action<InventoryItem> _onSelect;

		public void Init(List<InventoryItem> items, string cellPrefab, Action<InventoryItem> onSelect)
		{
			ScrollView.Delegate = this;
			_items = items;
			_cellPrefab = cellPrefab;
			_onSelect = onSelect;
			NoItemsObject.SetActive(_items.Count <= 0);
		}

		private void OnItemSelected(InventoryItem item)
		{
			// Called without a null check, so Init needs a non-null callback.
			_onSelect(item);
		}

		public int CellCount()
		{
			return _items.Count;
		}

		public string GetCellPath(int index)
		{
			return _cellPrefab;
		}

		public void SetCell(int index, ScrollViewCell cell)
		{
			SelectItemCellController component = cell.GetComponent<SelectItemCellController>();
			component.Init(_items[index], OnItemSelected);
		}
	}
}
