/*
 * Base checkout window for buying a store product. Init stores the product and the purchase
 * callback, then runs SetupCard and SetupPopup in that order; both are virtual so subclasses can
 * extend them. SetupCard fills the store widget and an inventory line showing how much of the
 * relevant currency or item the player holds, and SetupPopup shows the buy button with a price
 * label. While enabled, the window listens for purchase result events and closes itself on either
 * success or failure, while OnClickBuy only hands the product to the callback.
 */
using System;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace UI {
    /// <summary>
    /// Widget Info controller that helps display when player is checking out to purchase 
    /// <see cref="StoreCardInfoController"/> 
    /// </summary>

    public class StoreCheckoutInfoController : WindowController {

        protected BELNEZA.Client.Model.Product _product;
        protected Action<BELNEZA.Client.Model.Product> _onPurchase;

        /// <summary>
        /// A pair of text fields for one buy button, marked Serializable so it can be set in the
        /// inspector.
        /// </summary>
        [Serializable]
        public class ButtonView {
            public TextMeshProUGUI TopText;
            public TextMeshProUGUI BotText;
        }

        [SerializeField] protected StoreWidgetController _StoreWidget;
        [SerializeField] protected TextMeshProUGUI _ButtonText;
        [SerializeField] protected ButtonBaseController _BuyButton;
        [SerializeField] protected TextMeshProUGUI _InventoryText;
        [SerializeField] protected GameObject _ButtonsGroup;
        [SerializeField] protected ButtonView _BuyOnceButton;
        [SerializeField] protected ButtonView _BuyMultiButton;
        [SerializeField] protected TextMeshProUGUI _BuyMultiSaleTagText;
        [SerializeField] protected ItemCellWidgetController _ItemCellWidget;

        protected virtual void OnEnable() {
            // Listeners are added in OnEnable and removed in OnDisable using the same handlers, so
            // only an enabled window reacts to purchase results.
            BELNEZA.Events.GameEventsManager.Instance.RegisterListener("PRODUCT_PURCHASE_SUCCESSFUL", OnPurchaseSuccessfull);
            BELNEZA.Events.GameEventsManager.Instance.RegisterListener("PRODUCT_PURCHASE_FAILED", OnPurchaseFailed);
        }

        protected virtual void OnDisable() {
            BELNEZA.Events.GameEventsManager.Instance.UnregisterListener("PRODUCT_PURCHASE_SUCCESSFUL", OnPurchaseSuccessfull);
            BELNEZA.Events.GameEventsManager.Instance.UnregisterListener("PRODUCT_PURCHASE_FAILED", OnPurchaseFailed);
        }

        public void Init(BELNEZA.Client.Model.Product product, Action<BELNEZA.Client.Model.Product> onPurchase) {
            _product = product;
            _onPurchase = onPurchase;
            SetupCard();
            SetupPopup();
        }


        #region CARD
        protected virtual void SetupCard() {

            // The widget receives no callbacks here, so it only displays the product.
            _StoreWidget.Init(_product, null, null);

            if (_InventoryText != null) {
                // A product priced in prism currency shows the player's prism balance and an icon
                // built from a drop keyed "pc", with -1 passed as the item cell's quantity.
                if (_product.CurrencyType == Consumables.Types.PrismCurrency.GetHashCode()) {
                    _InventoryText.text = "x" + ClientManager.Instance.UserStat.PrismCurrency;
                    _ItemCellWidget.gameObject.SetActive(true);
                    BELNEZA.Client.Model.ProductDrop prodDrop = new BELNEZA.Client.Model.ProductDrop();
                    prodDrop.Key = "pc";
                    prodDrop.Type = Consumables.Types.PrismCurrency.GetHashCode();
                    _ItemCellWidget.Init(prodDrop, -1, false, false);
                } else {
                    Consumables.Types itemType = _product.FeaturedItems[0].ConsumableType();

                    // A single currency item in a product that isn't a club card shows the
                    // player's balance: the soft currency balance or the total premium currency,
                    // while any other currency type leaves only "x". All other products show the
                    // inventory count held for the product ID.
                    if (_product.FeaturedItems.Count == 1 && !_product.ClubCard && Consumables.IsCurrency(itemType)) {
                        string itemCount = "x";
                        switch (itemType) {
                            case Consumables.Types.SoftCurrency:
                                itemCount += ClientManager.Instance.UserStat.SoftCurrency;
                                break;
                            case Consumables.Types.HardCurrency:
                                itemCount += ClientManager.Instance.UserStat.TotalPremiumCurrency;
                                break;
                            default:
                                break;
                        }
                        _InventoryText.text = itemCount;
                    } else {
                        _InventoryText.text = "x" + InventoryManager.Instance.GetQuantity(_product.ID);
                    }

                    if (_ItemCellWidget != null) {
                        // The item cell shows the first featured item as the product's icon.
                        if (_product.FeaturedItems != null && _product.FeaturedItems[0] != null) {
                            _ItemCellWidget.gameObject.SetActive(true);
                            _ItemCellWidget.Init(_product.FeaturedItems[0], -1, false, false);
                        }
                        else {
                            _ItemCellWidget.gameObject.SetActive(false);
                        }
                    }
                }
            }

        }
        #endregion


        #region POPUP
        protected virtual void SetupPopup() {

            if (_BuyButton != null) {
                _BuyButton.gameObject.SetActive(true);
            }

            if (_ButtonText != null) {
                string text = string.Empty;
                // Soft and hard currency prices use currency sprites 0 and 2 followed by the
                // number, so a hard-currency price of 100 gives the sprite-2 tag then "100"; any
                // other currency type is formatted by ProductsManager.
                if (_product.CurrencyType == Consumables.Types.SoftCurrency.GetHashCode()) {
                    text = "<sprite=\"currency\" index=0>" + _product.Price;
                }
                else if (_product.CurrencyType == Consumables.Types.HardCurrency.GetHashCode()) {
                    text = "<sprite=\"currency\" index=2>" + _product.Price;
                }
                else {
                    text = ProductsManager.Instance.FormatPrice(_product);
                }
                // The price text fills the {0} of the localized buy label.
                _ButtonText.text = string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_BUY_WITH_CURRENCY"), text);
            }

            if (_ButtonsGroup != null) {
                _ButtonsGroup.SetActive(false);
            }
        }


        /// <summary>
        /// This only invokes the callback; the window stays open until a purchase result event
        /// arrives.
        /// </summary>
        public virtual void OnClickBuy() {
            if (_onPurchase != null) {
                _onPurchase.Invoke(_product);
            }
        }

        #endregion


        /// <summary>
        /// Success and failure both close the window.
        /// </summary>
        protected virtual void OnPurchaseSuccessfull() {
            Close();
        }

        protected virtual void OnPurchaseFailed() {
            Close();
        }
    }
}
