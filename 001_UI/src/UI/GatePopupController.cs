/*
 * Shows a gate that needs items before it opens and lists each required item with owned and needed
 * progress. Init disables the unlock button and then fetches the inventory asynchronously. The
 * callback builds _reqItems, enables the button only if every item is complete, and marks the
 * scroll view dirty so it rebuilds through CellCount, GetCellPath and SetCell. OnUnlock completes
 * the gate and, on success, runs the callback before the window closes.
 */
namespace UI
{
	using BELNEZA.Client;
	using BELNEZA.Client.Gamedata;
	using BELNEZA.Keystone.UI;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class GatePopupController : WindowController, IScrollViewDelegate
	{
		[UnityEngine.SerializeField] public ScrollView ScrollView;
		[UnityEngine.SerializeField] public Image Presenter;
		[UnityEngine.SerializeField] public TextMeshProUGUI Description;
		[UnityEngine.SerializeField] public ButtonBaseController UnlockButton;

		private CampaignData _campaignData;
		/// <summary>
		/// Only the inventory callback fills this list, and Init appends to it without clearing it.
		/// </summary>
		private System.Collections.Generic.List<RequiredItemConfig> _reqItems = new System.Collections.Generic.List<RequiredItemConfig>();
		private System.Action _onUnlock;

		public class RequiredItemConfig
		{
			public string ID;
			public Sprite ItemIcon;
			public string Progress;
			public bool Complete;
		}

		public void Init(CampaignData campaignData, System.Action onUnlock)
		{
			_campaignData = campaignData;
			_onUnlock = onUnlock;

			ScrollView.Delegate = this;

			UnlockButton.SetState(ButtonState.DISABLED);
			Description.text = string.Empty;

			InventoryManager.Instance.GetInventory((err, inventory) =>
			{
				// On error the button stays disabled, the description stays empty and no rows are
				// added.
				if(err != null)
				{
					return;
				}

				for(int i = 0; i < _campaignData.ItemsPreReq.Count; i++)
				{
					ItemData itemData = GamedataManager.Instance.Gamedata.Items.FindByPK(_campaignData.ItemsPreReq[i].Key);
					RequiredItemConfig config = new RequiredItemConfig();
					config.ID = itemData.ID;
					config.ItemIcon = UIManager.LoadSprite(itemData.GetIcon());

					int itemQuantity = inventory.GetItemQuantity(itemData.ID);
					int itemExpectedQuantity = _campaignData.ItemsPreReq[i].GetValue();
					// Owning 3 of 5 needed gives Progress "3/5" and Complete false, while 5 of 5
					// gives Complete true.
					config.Complete = itemQuantity >= itemExpectedQuantity;
					config.Progress = itemQuantity + "/" + itemExpectedQuantity;

					_reqItems.Add(config);
				}

				// An empty requirement list leaves allComplete true, which enables the unlock
				// button.
				bool allComplete = true;
				for(int i = 0; i < _reqItems.Count; i++)
				{
					if(!_reqItems[i].Complete)
					{
						allComplete = false;
					}
				}

				if(allComplete)
				{
					UnlockButton.SetState(ButtonState.IDLE);
					Description.text = LocalizationManager.Instance.Localize("ID_2_2_3_GATELOCK_TEXT_AVAILABLE");
				}
				else
				{
					Description.text = LocalizationManager.Instance.Localize("ID_2_2_3_GATELOCK_TEXT");
				}

				ScrollView.SetDirty();
			});
		}

		public void OnUnlock()
		{
			WindowsManager.ShowThrobber();

			CampaignManager.Instance.CompleteGate(_campaignData, 1, (err, res) =>
			{
				WindowsManager.HideThrobber();

				// On error the window stays open and _onUnlock is not called.
				if(err != null)
				{
					return;
				}

				if(_onUnlock != null)
				{
					_onUnlock();
				}

				Close();
			});
		}

		#region IScrollViewDelegate
		public int CellCount()
		{
			return _reqItems.Count;
		}

		public string GetCellPath(int index)
		{
			return "UI/Widgets/ItemCellWidget";
		}

		public void SetCell(int index, ScrollViewCell cell)
		{
			ItemCellWidgetController itemCell = cell.GetComponent<ItemCellWidgetController>();
			// Every row uses the Recipe consumable type for its item cell.
			itemCell.Init(_reqItems[index].ItemIcon, _reqItems[index].ID, _reqItems[index].Progress, _reqItems[index].Complete, BELNEZA.Client.Consumables.Types.Recipe);
		}
		#endregion
	}
}
