/*
 * Offers the player an energy refill. Init looks up the refill item ID, then shows the use group
 * if the player holds any of that item, or the buy group with a price if not. OnClickUse consumes
 * one item. OnClickBuy first rejects the purchase when energy is already full, then calls
 * BuyRefill if premium currency covers the price; BuyRefill buys the product and uses the item
 * straight away. If the player has too little currency, the hard-currency upsell popup opens
 * instead. Init must run before either click handler, because both rely on _energyPotionId.
 */
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;
using TMPro;

namespace UI {
    public class EnergyUpsellPopupController : BELNEZA.Keystone.UI.WindowController {

        public TextMeshProUGUI HeaderText;
        public TextMeshProUGUI BuyDialogueText;
        public TextMeshProUGUI BuyButtonText;

        public TextMeshProUGUI UseDialogueText;
        public TextMeshProUGUI PotionQtyText;

        public GameObject UsePotionGroup;
        public GameObject BuyPotionGroup;
        
        /// <summary>
        /// Set by Init and read by the setup methods and both click handlers.
        /// </summary>
        private string _energyPotionId;

        public void Init() {
            _energyPotionId = GamedataManager.Instance.Gamedata.Constants.GetPVERefillItemId();
            int qty = InventoryManager.Instance.GetQuantity(_energyPotionId);

            HeaderText.text = LocalizationManager.Instance.Localize("ID_9_5_3_UPSELL_ENERGY_REFILL_HEADER");

            if (qty > 0) {
                SetupUsePotionGroup();
            } else {
                SetupBuyPotionGroup();
            }
        }

        void SetupUsePotionGroup() {
            UseDialogueText.text = LocalizationManager.Instance.Localize("ID_9_5_3_UPSELL_ENERGY_REFILL_USE");
            // Reads the quantity again rather than taking it from Init, and shows it as "x"
            // followed by the count, e.g. "x3".
            PotionQtyText.text = "x" + InventoryManager.Instance.GetQuantity(_energyPotionId);

            BuyPotionGroup.SetActive(false);
            UsePotionGroup.SetActive(true);
        }

        void SetupBuyPotionGroup() {
            BuyDialogueText.text = LocalizationManager.Instance.Localize("ID_9_5_3_UPSELL_ENERGY_REFILL_BUY");
            Product refillProduct = ProductsManager.Instance.GetProductById(GamedataManager.Instance.Gamedata.Constants.GetPVERefillProductId());
            // The cast drops any fractional part of Price, so 49.9 shows as 49.
            int price = (int)refillProduct.Price;
            // Builds a TextMeshPro sprite tag whose index is the hard-currency enum value. The
            // button then reads: localized label, currency icon, price.
            string currencySprite =  string.Format("<sprite=\"currency\" index={0}>", (int)BELNEZA.Client.Consumables.Types.HardCurrency);
            string buttonText = LocalizationManager.Instance.Localize("ID_BUTTON_USE");
            BuyButtonText.text = string.Format("{0} {1} {2}", buttonText, currencySprite, price);

            BuyPotionGroup.SetActive(true);
            UsePotionGroup.SetActive(false);
        }

        public void OnClickUse() {
            WindowsManager.ShowThrobber("default_throbber", true);

            InventoryManager.Instance.UsePotion(_energyPotionId, null, response => {
                // The flying energy effect plays only when the response is null. The window closes
                // and the throbber hides in either case.
                if (response == null) {
                    GlobalTopBarController.PlayFlyFX(FXFlyingType.ENERGY);
                }

                Close();

                WindowsManager.HideThrobber("default_throbber", true);
            });
        }

        public void OnClickBuy() {
            // Shows an alert instead of buying when energy is already at or above the maximum.
            if (ClientManager.Instance.UserStat.PVE.EnergyLeft() >= ClientManager.Instance.UserStat.PVE.MaxEnergy()) {
                Alert.Config alertConfig = new Alert.Config() {
                    Title = LocalizationManager.Instance.Localize("ID_9_5_3_UPSELL_MAX_ENERGY_HEADER"),
                    Message = LocalizationManager.Instance.Localize("ID_9_5_3_UPSELL_MAX_ENERGY_TEXT")
                };

                Alert.Show(alertConfig);
            } else {
                Product refillProduct = ProductsManager.Instance.GetProductById(GamedataManager.Instance.Gamedata.Constants.GetPVERefillProductId());
                // Compares total premium currency with the refill price. If there is too little,
                // the upsell popup opens with no completion callback.
                if (ClientManager.Instance.UserStat.TotalPremiumCurrency >= refillProduct.Price) {
                    BuyRefill();
                } else {
                    UI.UpsellPopupController upsell = WindowsManager.Instance.OpenWindow(
                        "UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP).GetComponent<UpsellPopupController>();                     

                    upsell.Init(UI.UpsellPopupController.UpsellState.BuyHardCurrency, false, refillProduct, null);                                      
                }
            }
        }

        void BuyRefill() {
            Product refillProduct = ProductsManager.Instance.GetProductById(GamedataManager.Instance.Gamedata.Constants.GetPVERefillProductId());

            WindowsManager.ShowThrobber("default_throbber", true);

            // Uses the potion as soon as the buy call answers, so buying and refilling happen in
            // one step for the player.
            ProductsManager.Instance.BuyProduct(refillProduct, (err, products) => {
                WindowsManager.ShowThrobber("default_throbber", true);
                
                InventoryManager.Instance.UsePotion(_energyPotionId, null, response => {
                    if (response == null) {
                        GlobalTopBarController.PlayFlyFX(FXFlyingType.ENERGY);
                    }

                    Close();

                    WindowsManager.HideThrobber("default_throbber", true);
                });
            });
        }
    }
}
