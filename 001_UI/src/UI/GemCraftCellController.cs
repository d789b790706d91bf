using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;

namespace UI
{
	// Token: 0x020002D9 RID: 729
	public class GemCraftCellController : ScrollViewCell
	{
		// Token: 0x06002BFB RID: 11259 RVA: 0x00121898 File Offset: 0x0011FC98
		public void Init(GemData gem, GemCraftController parent)
		{
			this._gemData = gem;
			this._parent = parent;
			this.Icon.sprite = UIManager.LoadSprite(gem.GetIcon(), false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
			this.GemNameText.text = gem.GetLocalizedName();

			// Gems above the player's level show the unlock requirement in red and set the
			// animator's Active flag to false.
			if(gem.RequiredLevel > ClientManager.Instance.UserStat.Level)
			{
				this.LockLevelText.text = "<font=\"CHAPARRALPRO-BOLD SDF\" material=\"CHAPARRALPRO-red\">" + string.Format(LocalizationManager.Instance.Localize("ID_5_3_UNLOCK_DESCRIPTION"), gem.RequiredLevel) + "</font>";

				this.CellAnimator.SetBool("Active", false);
			}
			else
			{
				this.LockLevelText.text = gem.GetLocalizedDescription();

				this.CellAnimator.SetBool("Active", true);
			}

			this.SetCraftable();
			this.SetSelected(false);
		}

		// Token: 0x06002BFC RID: 11260 RVA: 0x00121993 File Offset: 0x0011FD93
		public void OnClick()
		{
			this._parent.SelectGem(this._gemData, this);
			this.SetSelected(true);
		}

		// Token: 0x06002BFD RID: 11261 RVA: 0x001219AF File Offset: 0x0011FDAF
		public void SetSelected(bool selected)
		{
			this.CellAnimator.SetBool("Selected", selected);
		}

        private void SetCraftable()
		{
			bool canCraft = true;
			// Starts at int.MaxValue so that the first required item sets the minimum. With no
			// required items the count shown stays at int.MaxValue.
			int maxCraftable = int.MaxValue;

			foreach(GamedataKeyValueStringInteger requiredItem in this._gemData.RequiredItems)
			{
				int quantity = InventoryManager.Instance.GetQuantity(requiredItem.Key);
				if (quantity < requiredItem.GetValue())
				{
					canCraft = false;
					break;
				}

				// This is integer division, so the result is already floored. For example owning 7
				// with 3 needed allows 2 crafts, and the item that allows the fewest sets the
				// total.
				int craftable = Mathf.FloorToInt(quantity / requiredItem.GetValue());
				if(craftable < maxCraftable)
				{
					maxCraftable = craftable;
				}
			}

			// When any item is short, the count text is left with whatever it showed before.
			if(canCraft && this.CraftableText != null)
			{
				this.CraftableText.text = maxCraftable.ToString();
			}

			if(this.NotificationWidget != null)
			{
				// The badge shows only when the gem is both affordable and unlocked.
				this.NotificationWidget.SetActive(canCraft && this._gemData.RequiredLevel <= ClientManager.Instance.UserStat.Level);
			}
		}

		// Token: 0x04002B61 RID: 11105
		public Image Icon;

		// Token: 0x04002B62 RID: 11106
		public Animator CellAnimator;

		// Token: 0x04002B63 RID: 11107
		public TextMeshProUGUI GemNameText;

		// Token: 0x04002B64 RID: 11108
		public TextMeshProUGUI LockLevelText;

		// Token: 0x04002B65 RID: 11109
		public TextMeshProUGUI CraftableText;

		// Token: 0x04002B66 RID: 11110
		public GameObject NotificationWidget;

		// Token: 0x04002B67 RID: 11111
		private GemCraftController _parent;

		// Token: 0x04002B68 RID: 11112
		private GemData _gemData;
	}
}
