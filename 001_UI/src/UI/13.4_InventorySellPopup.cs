/*
 * Lets the player choose how many units of one inventory item to sell, then sends the sale. Init
 * stores the item, places a card prefab for its consumable in CardContainer and calls Refresh.
 * OnIncrease and OnDecrease move the shared _toSell count and call Refresh again, which redraws
 * the texts and enables or disables the arrow buttons. OnClick sends the item ID and count to
 * InventoryManager; on success it shows a confirmation alert, tells an InventoryController found
 * under the same parent, and closes. OnEnable and OnDisable broadcast the events that inventory
 * cells use to block a second popup.
 */
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class InventorySellPopupController : WindowController 
	{
		public Image Icon;
		public TextMeshProUGUI Title;
		public TextMeshProUGUI Description;
		public TextMeshProUGUI Amount;
        public TextMeshProUGUI EssenceValue;
        public ButtonBaseController UpButton;
        public ButtonBaseController DownButton;
        public GameObject CardContainer;

        private InventoryItem _data;
        /// <summary>
        /// Units picked for sale, kept between 1 and _data.Quantity by OnIncrease and OnDecrease.
        /// Init does not reset it, so it starts at 1 only on a fresh instance.
        /// </summary>
        private int _toSell = 1;

        /// <summary>
        /// Must run before any Refresh, because Refresh reads _data and dereferences it.
        /// </summary>
        public void Init(InventoryItem item)
        {
            _data = item;
            IConsumable consumable = _data.GetConsumable();

            // The card is optional. If the prefab fails to load, or has no
            // TreasureSummaryWidgetController, the rest of the popup is still filled by Refresh.
            GameObject card = UIManager.LoadPrefab(CardPrefabsHelper.GetCardPrefabPathForConsumable(consumable.ConsumableType(), consumable.GetID()), true, true, AssetStorage.TEMPORARY);
            if (card != null) {
				card.transform.SetParent(CardContainer.transform, false);
				TreasureSummaryWidgetController widget = card.GetComponent<TreasureSummaryWidgetController>();
				if (widget != null) {
					widget.Init(new TreasureSummaryController.TreasureConfig(consumable));
					widget.AmountObject.SetActive(true);
					// The card shows the whole stack size, not the amount chosen for sale.
					widget.Amount.text = "x" +_data.Quantity.ToString();
				}
            }
            Refresh();
        }

        public override void Refresh()
        {
			IConsumable consumable = _data.GetConsumable();
            Title.text = LocalizationManager.Instance.Localize("ID_HEADER_SELL")+" "+consumable.GetLocalizedName();
            Description.text = _toSell.ToString()+"/"+_data.Quantity;
			// Total payout for the chosen count. For example, 3 units at a sell value of 20 give
			// "x 60".
			Amount.text = "x "+(_toSell*consumable.GetSellValue());
            Icon.sprite = UIManager.LoadSprite(consumable.GetIcon(),false, AssetStorage.TEMPORARY);
			EssenceValue.text = ClientManager.Instance.UserStat.SoftCurrency.ToString();
			// Up is disabled once the count reaches the stack size, and Down once it is at 1. With
			// Quantity 1, both buttons are disabled.
			if(_toSell >= _data.Quantity){
				UpButton.SetState(ButtonState.DISABLED);
			}else{
				UpButton.SetState(ButtonState.IDLE);
			}
			if(_toSell <= 1){
				DownButton.SetState(ButtonState.DISABLED);
			}else{
				DownButton.SetState(ButtonState.IDLE);
			}
        }

		/// <summary>
		/// The clamp keeps the count from passing Quantity even if the button fires while disabled.
		/// </summary>
		public void OnIncrease(){
			_toSell+=1;
			if(_toSell > _data.Quantity){
	            _toSell = _data.Quantity;
			}
			Refresh();
		}

		public void OnDecrease(){
			_toSell-=1;
			if(_toSell < 1){
	            _toSell = 1;
			}
			Refresh();
		}

        public void OnClick()
        {
            WindowsManager.ShowThrobber("default_throbber");
			// Runs when the request ends. On an error the throbber is hidden, but the popup stays
			// open and no message is shown.
			InventoryManager.Instance.SellItem(_data.ID,_toSell,(err)=>{
				WindowsManager.HideThrobber("default_throbber");
				if(err == null){
					Alert.Config config = new Alert.Config
					{
						Title = LocalizationManager.Instance.Localize("ID_13_4_SELL_CONFIRMED_HEADER"),
						Message = LocalizationManager.Instance.Localize("ID_13_4_SELL_CONFIRMED_DESCRIPTION"),
						PrefabName = "UI/9.0_Store/9.5.3.3_PurchaseConfirmed",
						UILayer = BELNEZA.Keystone.UI.UILayer.POPUP
					};
					Alert.Show(config);
					// Searches the children of this popup's parent for the inventory list so it
					// can update after the sale. If none is found, only the alert and Close
					// happen.
					InventoryController ic = this.transform.parent.GetComponentInChildren<InventoryController>();
					if(ic != null){
						ic.OnSell();
					}
					Close();
				}
			});
        }

        /// <summary>
        /// The broadcast sets _popupOpen on every registered inventory cell, and OnDisable clears
        /// it again.
        /// </summary>
        private void OnEnable()
        {
            GameEventsManager.Instance.BroadcastMessage("INVENTORY_POPUP_ENABLED");
        }

        private void OnDisable()
        {
            GameEventsManager.Instance.BroadcastMessage("INVENTORY_POPUP_DISABLED");
        }
	}
}
