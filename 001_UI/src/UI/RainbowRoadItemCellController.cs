/*
 * Shows one potion in a selectable list cell: its icon and owned amount, a checkbox, and either a
 * use or a buy button. Init must run first, because it stores the item and the two callbacks that
 * OnToggle and OnBuy pass that item to. Until then, both click handlers do nothing.
 */
using System;
using BELNEZA.Client;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class RainbowRoadItemCellController : ScrollViewCell
    {
        public GameObject UseButtonParent;
        public GameObject BuyButtonParent;
        public ButtonBaseController UseButton;
        public ButtonBaseController BuyButton;
        public TMPro.TextMeshProUGUI Cost;
        public TMPro.TextMeshProUGUI Status;

        [SerializeField]
        private TreasureSummaryWidgetController _controller;
        [SerializeField]
        private CheckboxWidgetController _checkBox;

        private ItemData _item;
        private Action<ItemData> _onToggle;
        private Action<ItemData> _onBuy;
        private bool _selected;

        public void Init(InventoryItem inventoryItem, ItemData item, bool isSelected, bool isUsable, Action<ItemData> onToggle, Action<ItemData> onBuy)
        {
            _item = item;
            _onToggle = onToggle;
            _onBuy = onBuy;
            // The consumable from the inventory entry drives the summary widget. The quantity is
            // shown separately as "x{n}", so an entry with quantity 0 reads "x0".
            var itemReward = inventoryItem.GetConsumable();

            if (_controller != null)
            {
                _controller.Init(new TreasureSummaryController.TreasureConfig(itemReward));
                _controller.AmountObject.SetActive(true);
                _controller.Amount.text = string.Format("x{0}", inventoryItem.Quantity);
            }

            // The buy button replaces the use button only when none are owned and the item is
            // usable. With quantity 0 and isUsable false, the use button stays visible but is
            // disabled below.
            if (inventoryItem.Quantity < 1 && isUsable)
            {
                UseButtonParent.SetActive(false);
                BuyButtonParent.SetActive(true);
                // The localized buy label is a format string; the price from EventBattleUtility
                // fills its first placeholder.
                Cost.SetText(string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_BUY_WITH_CURRENCY"), 
                    EventBattleUtility.GetPriceForPotion(item)));
            }
            else
            {
                UseButtonParent.SetActive(true);
                BuyButtonParent.SetActive(false);
            }

            if (!isUsable)
            {
                UseButton.SetState(ButtonState.DISABLED);
            }
            else
            {
                UseButton.SetState(ButtonState.IDLE);
            }

            _selected = isSelected;
            _checkBox.SetCheck(isSelected);
        }

        /// <summary>
        /// The callback runs before the local flag flips, and the checkbox then mirrors the flipped
        /// flag. With no callback set, a click leaves the checkbox as it was.
        /// </summary>
        public void OnToggle()
        {
            if (_onToggle != null)
            {
                _onToggle(_item);
                _selected = !_selected;
                _checkBox.SetCheck(_selected);
            }
        }

        public void OnBuy()
        {
            if (_onBuy != null)
                _onBuy(_item);
        }
    }
}
