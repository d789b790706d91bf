/*
 * A scroll-list cell for one inventory item that opens the sell popup when clicked. Init fills the
 * icon, ID and quantity and subscribes to the popup's enable and disable broadcasts. These toggle
 * _popupOpen, so further clicks do nothing while a popup is shown. OnDestroy removes both
 * listeners.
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
	public class InventoryWidgetController : ScrollViewCell 
	{
        public Image Icon;
		public TextMeshProUGUI Name;
		public TextMeshProUGUI Amount;

        private InventoryItem _data;
        /// <summary>
        /// Set true and false only by the popup's OnEnable and OnDisable broadcasts, never by the
        /// click itself.
        /// </summary>
        private bool _popupOpen = false;

        public void Init(InventoryItem item)
        {
            _data = item;
            Icon.sprite = UIManager.LoadSprite(item.GetConsumable().GetIcon(),false, AssetStorage.TEMPORARY);
            Name.text = item.ID;
            Amount.text = "x"+item.Quantity;

			// Listening starts in Init rather than OnEnable, so a cell that was never initialised
			// never blocks clicks.
			GameEventsManager.Instance.RegisterListener("INVENTORY_POPUP_ENABLED", PopupEnabled);
            GameEventsManager.Instance.RegisterListener("INVENTORY_POPUP_DISABLED", PopupDisabled);
        }

		public void OnClick()
		{
            if(_popupOpen) return;

            // The popup's OnEnable broadcast sets _popupOpen before the next click can arrive.
            GameObject simpleTextOverlay = WindowsManager.Instance.OpenWindow("UI/13.0_Inventory/13.4_InventorySellPopup", global::BELNEZA.Keystone.UI.UILayer.POPUP);
			InventorySellPopupController messageOverlay = simpleTextOverlay.GetComponent<InventorySellPopupController>();
			messageOverlay.Init(_data);
		}

        private void PopupEnabled()
        {
            _popupOpen = true;
        }

        private void PopupDisabled()
        {
            _popupOpen = false;
        }

        private void OnDestroy()
        {
            GameEventsManager.Instance.UnregisterListener("INVENTORY_POPUP_ENABLED", PopupEnabled);
            GameEventsManager.Instance.UnregisterListener("INVENTORY_POPUP_DISABLED", PopupDisabled);
        }
	}
}
