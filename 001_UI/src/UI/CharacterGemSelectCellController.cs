/*
 * Fills a recycled scroll-view cell for one inventory gem and reports the player's choice. The
 * card prefab is created only on the first Init and cached in _controller. Later Inits on a reused
 * cell re-initialise that same card with the new consumable and quantity. OnEquip passes the gem
 * stored by Init to the callback.
 */
namespace UI
{
	using BELNEZA.Client;
	using BELNEZA.Client.Gamedata;
	using BELNEZA.Keystone.UI;
	using UnityEngine;

	public class CharacterGemSelectCellController : ScrollViewCell
	{
		[UnityEngine.SerializeField] public ButtonBaseController EquipButton;
		[UnityEngine.SerializeField] public TMPro.TextMeshProUGUI Cost;
		[UnityEngine.SerializeField] public Transform CardContainer;

		private TreasureSummaryWidgetController _controller;
		private GemData _gem;
		private System.Action<GemData> _onSelect;

		public void Init(BELNEZA.Client.Model.InventoryItem inventoryItem, GemData gem, System.Action<GemData> onSelect)
		{
			_gem = gem;
			_onSelect = onSelect;

			IConsumable consumable = inventoryItem.GetConsumable();
			// Skipping creation when _controller is already set keeps reused cells from collecting
			// extra cards.
			if(_controller == null)
			{
				GameObject cardPrefab = UIManager.LoadPrefab(CardPrefabsHelper.GetCardPrefabPathForConsumable(consumable.ConsumableType(), consumable.GetID()));
				
				if(cardPrefab != null)
				{
					cardPrefab.transform.SetParent(CardContainer.transform, false);
					_controller = cardPrefab.GetComponent<TreasureSummaryWidgetController>();
				}
			}

			if(_controller != null)
			{
				_controller.Init(new TreasureSummaryController.TreasureConfig(consumable));
				_controller.AmountObject.SetActive(true);
				_controller.Amount.text = "x" + inventoryItem.Quantity;
			}
			
			// A positive socket cost shows the priced pattern, so a cost of 200 fills {0} with
			// 200. Zero or a negative cost shows the plain equip label.
			if(gem.SocketCost > 0)
			{
				Cost.text = string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_EQUIPGEM"), gem.SocketCost);
			}
			else
			{
				Cost.text = LocalizationManager.Instance.Localize("ID_BUTTON_EQUIP");
			}
		}

		public void OnEquip()
		{
			if(_onSelect != null)
			{
				_onSelect(_gem);
			}
		}
	}
}
