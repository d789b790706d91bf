/*
 * Lists the ingredients of the selected gem recipe in a scroll view and answers whether the
 * inventory covers them. Init replaces the ingredient list and redraws. Each cell shows the owned
 * amount against the required amount, read from InventoryManager at the time the cell is set.
 */
using UnityEngine;
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client;

namespace UI
{
    public class GemCraftRecipeController : MonoBehaviour, IScrollViewDelegate
    {
		private void Awake()
		{
			this.RecipeScrollView.Delegate = this;
		}

		public void Init(List<IConsumable> recipeItems)
		{
			this._recipeItems = recipeItems;
			this.RecipeScrollView.SetDirty();
		}

		/// <summary>
		/// Returns true unless some ingredient is owned in a smaller quantity than needed; an empty
		/// list counts as enough. It stops at the first shortfall.
		/// </summary>
		public bool HasEnoughRecipes()
		{
			bool hasEnoughRecipes = true;
			foreach(IConsumable recipeItem in this._recipeItems)
			{
				int ownedQuantity = InventoryManager.Instance.GetQuantity(recipeItem.GetID());
				if(ownedQuantity < recipeItem.GetQuantity())
				{
					hasEnoughRecipes = false;
					break;
				}
			}

			return hasEnoughRecipes;
		}

		public int CellCount()
		{
			return this._recipeItems.Count;
		}

		public string GetCellPath(int index)
		{
			return "UI/Widgets/ItemCellWidget";
		}

		public void SetCell(int index, ScrollViewCell cell) {
			if(this._recipeItems != null) {
				ItemCellWidgetController itemCell = cell.GetComponent<ItemCellWidgetController>();
				int ownedQuantity = InventoryManager.Instance.GetQuantity(this._recipeItems[index].GetID());
				itemCell.Init(this._recipeItems[index], ownedQuantity, true, false);
				// The amount label reads owned over required, such as "3/5" for 3 owned of 5
				// needed.
				itemCell.SetAmountText(ownedQuantity + "/" + this._recipeItems[index].GetQuantity());
			}
		}

		public ScrollView RecipeScrollView;

		private List<IConsumable> _recipeItems = new List<IConsumable>();
    }
}
