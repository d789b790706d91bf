/*
 * Renders one gem in the crafting list: icon, name, a lock message or description, a craftable
 * count and a notification marker. Animator booleans "Active" and "Selected" drive its visual
 * states. Clicking the cell passes the gem and the cell itself to the owning GemCraftController,
 * which then deselects the other cells. Init also recomputes how many copies the current inventory
 * can craft.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;

namespace UI
{
	public class GemCraftCellController : ScrollViewCell
	{
		public void Init(GemData gem, GemCraftController parent)
		{
			this._gemData = gem;
			this._parent = parent;
			this.Icon.sprite = UIManager.LoadSprite(gem.GetIcon(), false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
			this.GemNameText.text = gem.GetLocalizedName();

			// When the player is below the required level, the unlock text is wrapped in a red
			// font tag and the cell is animated as inactive. Otherwise it shows the gem
			// description.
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

		public void OnClick()
		{
			this._parent.SelectGem(this._gemData, this);
			this.SetSelected(true);
		}

		public void SetSelected(bool selected)
		{
			this.CellAnimator.SetBool("Selected", selected);
		}

        /// <summary>
        /// The craftable count is the smallest whole number of crafts any single ingredient allows.
        /// For example, owning 7 of an item that needs 3 allows 2, and 10 of one that needs 2
        /// allows 5, so the cell shows 2. If any ingredient is short, the loop stops and the count
        /// text is left untouched. With no required items, int.MaxValue is shown.
        /// </summary>
        private void SetCraftable()
		{
			bool canCraft = true;
			int maxCraftable = int.MaxValue;

			foreach(GamedataKeyValueStringInteger requiredItem in this._gemData.RequiredItems)
			{
				int quantity = InventoryManager.Instance.GetQuantity(requiredItem.Key);
				if (quantity < requiredItem.GetValue())
				{
					canCraft = false;
					break;
				}

				int craftable = Mathf.FloorToInt(quantity / requiredItem.GetValue());
				if(craftable < maxCraftable)
				{
					maxCraftable = craftable;
				}
			}

			if(canCraft && this.CraftableText != null)
			{
				this.CraftableText.text = maxCraftable.ToString();
			}

			if(this.NotificationWidget != null)
			{
				// The marker needs both conditions: enough ingredients and the required level
				// reached.
				this.NotificationWidget.SetActive(canCraft && this._gemData.RequiredLevel <= ClientManager.Instance.UserStat.Level);
			}
		}

		public Image Icon;

		public Animator CellAnimator;

		public TextMeshProUGUI GemNameText;

		public TextMeshProUGUI LockLevelText;

		public TextMeshProUGUI CraftableText;

		public GameObject NotificationWidget;

		private GemCraftController _parent;

		private GemData _gemData;
	}
}
