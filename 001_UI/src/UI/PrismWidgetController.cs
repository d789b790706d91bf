/*
 * Shows one prism-shop product as a scroll cell, with a price label and a card prefab chosen by
 * the product's consumable type, and opens a details popup when the cell is tapped. Init stores
 * the product and the two purchase callbacks, then Refresh builds the visuals and sets
 * _cardProduct. OnPurchase later reads _cardProduct to choose between the item-info popup and the
 * card popup. Open popups are kept in static slots on StoreUtilities, so opening one closes the
 * previous one, and Refresh can push new data into a card popup that still shows the same product.
 */
using System;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace UI {
    public class PrismWidgetController : ScrollViewCell {

        public Transform CardContainer;
        public TextMeshProUGUI Price;

        private PrismShopItem _product;
        private Action<PrismShopItem> _onPurchase;
        private Action<PrismShopItem> _onPurchaseMultiple;
        private GameObject _cardObject;
        /// <summary>
        /// Refresh sets this to the ability or companion on show, or to null for any other
        /// consumable; OnPurchase branches on it, so Init must have run before a tap.
        /// </summary>
        private ICard _cardProduct;

        public void Init(PrismShopItem product, Action<PrismShopItem> onPurchase, Action<PrismShopItem> onPurchaseMultiple) {
            _product = product;
            _onPurchase = onPurchase;
            _onPurchaseMultiple = onPurchaseMultiple;
            Refresh();
        }

        /// <summary>
        /// The product and both callbacks are passed on unchanged, so a purchase started from
        /// either popup reaches the same handlers as this cell.
        /// </summary>
        public void OnPurchase() {

            if (_cardProduct == null) {
                // Only one item-info popup stays open: a popup remembered in the shared slot is
                // closed and cleared before a new one is opened and stored there.
                if (StoreUtilities.OpenPrismPopup != null) {
                    StoreUtilities.OpenPrismPopup.Close();
                    StoreUtilities.OpenPrismPopup = null;
                }
                var rObj = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.2.2_ItemInfo", UILayer.POPUP);
                if (rObj != null) {
                    var popup = rObj.GetComponent<StoreItemInfoController>();
                    if (popup != null) {
                        popup.Init(_product, _onPurchase, _onPurchaseMultiple);
                        StoreUtilities.OpenPrismPopup = popup;
                    }
                }
            }
            else {
                if (StoreUtilities.OpenAbilityPopup != null) {
                    StoreUtilities.OpenAbilityPopup.Close();
                    StoreUtilities.OpenAbilityPopup = null;
                }
                GameObject instance = null;
                // Abilities open the ability card view; any other card type, which Refresh only
                // produces for companions, opens the companion card view.
                if (_cardProduct.GetCardType() == ICardType.ABILITY) {
                    instance = WindowsManager.Instance.OpenWindow("UI/7.0_Abilities/7.3.1_CardView", UILayer.POPUP);
                }
                else {
                    instance = WindowsManager.Instance.OpenWindow("UI/7.0_Abilities/17.3.3_CompanionCardView", UILayer.POPUP);
                }
                StoreUtilities.OpenAbilityPopup = instance.GetComponent<CardPopupController>();
                StoreUtilities.OpenAbilityPopup.Init(_cardProduct, true, null, AbilityBase.CardMode.STORE);
                StoreUtilities.OpenAbilityPopup.SetPrismProduct(_product, _onPurchase, _onPurchaseMultiple);
            }
        }

        private void Refresh() {
            // Builds a TextMeshPro inline sprite tag for sprite 0 of the "currency" sprite asset,
            // then a space and the price, so a price of 250 reads as that sprite followed by "
            // 250".
            Price.text = string.Format("<sprite=\"currency\" index={0}>", 0) + " " + _product.Price;
            // Destroys the previous card so that calling Init again on a reused cell doesn't leave
            // two cards in the container.
            if (_cardObject != null) {
                Destroy(_cardObject);
            }
            var type = _product.ConsumableType();
            _cardObject = UIManager.LoadPrefab(CardPrefabsHelper.GetCardPrefabPathForConsumable(type, _product.GetID()), true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            // Passing false keeps the prefab's local position, rotation and scale relative to the
            // container rather than its world placement.
            _cardObject.transform.SetParent(CardContainer, false);
            if (type == Consumables.Types.Ability) {
                var card = _cardObject.GetComponent<AbilityCardButton>();
                var ability = CharacterManager.Instance.GetAbilityFromCharacterById(_product.GetID());
                // If the player doesn't own the ability, a new Ability holding only the product ID
                // is built so the card can still be drawn.
                if (ability == null) {
                    ability = new Ability();
                    ability.Id = _product.GetID();
                }
                _cardProduct = ability;
                card.Init(ability, AbilityBase.CardMode.STORE);
                // A card popup that is already open for this same product ID is refreshed with the
                // new card data and callbacks.
                if (StoreUtilities.OpenAbilityPopup != null && StoreUtilities.OpenAbilityPopup.GetProductId().Equals(_product.GetID())) {
                    StoreUtilities.OpenAbilityPopup.RefreshShopPopup(ability, _product, _onPurchase, _onPurchaseMultiple);
                }
            }
            else if (type == Consumables.Types.Companion) {
                var card = _cardObject.GetComponent<AbilityCardButton>();
                var companion = CharacterManager.Instance.GetPlayerCompanionById(_product.GetID());
                if (companion == null) {
                    companion = new Companion();
                    companion.ID = _product.GetID();
                }
                _cardProduct = companion;
                card.Init(companion, AbilityBase.CardMode.STORE);
                if (StoreUtilities.OpenAbilityPopup != null && StoreUtilities.OpenAbilityPopup.GetProductId().Equals(_product.GetID())) {
                    StoreUtilities.OpenAbilityPopup.RefreshShopPopup(companion, _product, _onPurchase, _onPurchaseMultiple);
                }
            }
            else {
                // Non-card products clear _cardProduct so a tap opens the item-info popup, and
                // they show a treasure summary with its amount hidden.
                _cardProduct = null;
                var widget = _cardObject.GetComponent<TreasureSummaryWidgetController>();
                widget.AmountObject.SetActive(false);
                widget.Init(new TreasureSummaryController.TreasureConfig(Consumables.FindByProduct(_product)));
                widget.SetSmallDescriptionText();
            }
        }
    }
}
