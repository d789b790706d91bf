using UnityEngine;
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client;

namespace UI
{
	// Token: 0x020002DB RID: 731
    public class GemCraftRecipeController : MonoBehaviour, IScrollViewDelegate
    {
		// Token: 0x06002C05 RID: 11269 RVA: 0x00121C8F File Offset: 0x0012008F
		private void Awake()
		{
			this.RecipeScrollView.Delegate = this;
		}

		// Token: 0x06002C06 RID: 11270 RVA: 0x00121C9D File Offset: 0x0012009D
		public void Init(List<IConsumable> recipeItems)
		{
			this._recipeItems = recipeItems;
			this.RecipeScrollView.SetDirty();
		}

		// Token: 0x06002C07 RID: 11271 RVA: 0x00121CB4 File Offset: 0x001200B4
		public bool HasEnoughRecipes()
		{
			bool hasEnoughRecipes = true;
			// All required items must be owned in full. The loop stops at the first one that is
			// short. An empty recipe counts as enough.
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

		// Token: 0x06002C08 RID: 11272 RVA: 0x00121D30 File Offset: 0x00120130
		public int CellCount()
		{
			return this._recipeItems.Count;
		}

		// Token: 0x06002C09 RID: 11273 RVA: 0x00121D3D File Offset: 0x0012013D
		public string GetCellPath(int index)
		{
			return "UI/Widgets/ItemCellWidget";
		}

		// Token: 0x06002C0A RID: 11274 RVA: 0x00121D44 File Offset: 0x00120144
		public void SetCell(int index, ScrollViewCell cell) {
			if(this._recipeItems != null) {
				ItemCellWidgetController itemCell = cell.GetComponent<ItemCellWidgetController>();
				int ownedQuantity = InventoryManager.Instance.GetQuantity(this._recipeItems[index].GetID());
				itemCell.Init(this._recipeItems[index], ownedQuantity, true, false);
				// Shows the owned amount against the required amount. For example "7/3" can show
				// more than is needed.
				itemCell.SetAmountText(ownedQuantity + "/" + this._recipeItems[index].GetQuantity());
			}
		}

		// Token: 0x04002B70 RID: 11120
		public ScrollView RecipeScrollView;

		// Token: 0x04002B71 RID: 11121
		private List<IConsumable> _recipeItems = new List<IConsumable>();
    }
}
