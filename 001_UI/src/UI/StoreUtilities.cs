/*
 * Shows the store's purchase-confirmation and purchase-error alerts, and runs prism-shop
 * purchases. The purchase methods check the player's balance in the item's currency. If the
 * balance covers the price, they call the products manager and show a throbber until it replies.
 * If it does not, they open the upsell popup, whose continuation calls the same purchase method
 * again. The confirmation methods can also trigger flying currency effects on the global top bar.
 * The class keeps no state of its own besides two static popup references.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;

namespace UI
{
	public class StoreUtilities
	{
		// the ability popup
		public static CardPopupController OpenAbilityPopup = null;

		// the prism popup
		public static WindowController OpenPrismPopup = null;

        // functions
        public static void ShowPurchaseConfirmation(FXFlyingType fxType = FXFlyingType.NONE)
        {
            // build the config & show
            Alert.Config cfg = new Alert.Config ();
            cfg.Title = LocalizationManager.Instance.Localize ("ID_9_5_3_3_PURCHASE_CONFIRMATION_TITLE");
            cfg.Message = LocalizationManager.Instance.Localize ("ID_9_5_3_3_PURCHASE_CONFIRMATION_BODY");
            cfg.PrefabName = "UI/9.0_Store/9.5.3.3_PurchaseConfirmed";
            cfg.UILayer = UILayer.POPUP;
            Alert.Show (cfg);

            // Play Flight FX
            if (fxType != FXFlyingType.NONE)
            {
                GlobalTopBarController.PlayFlyFX(fxType);
            }
        }

		/// <summary>
		/// Shows the purchase confirmation.
		/// </summary>
		/// <param name="fxList">Resource type list List for the Flying FX</param>
        public static void ShowPurchaseConfirmation(List<FXFlyingType> fxList)
        {
            // build the config & show
            Alert.Config cfg = new Alert.Config ();
            cfg.Title = LocalizationManager.Instance.Localize ("ID_9_5_3_3_PURCHASE_CONFIRMATION_TITLE");
            cfg.Message = LocalizationManager.Instance.Localize ("ID_9_5_3_3_PURCHASE_CONFIRMATION_BODY");
            cfg.PrefabName = "UI/9.0_Store/9.5.3.3_PurchaseConfirmed";
            cfg.UILayer = UILayer.POPUP;
            Alert.Show (cfg);

            // Play Flight FX
            if (fxList != null && fxList.Count > 0)
            {
                for (int i = 0; i < fxList.Count; i++)
                {
                    // NONE entries are skipped, and each other entry plays its own effect, so a
                    // type listed twice flies twice.
                    if (fxList [i] != FXFlyingType.NONE)
                    {
                        GlobalTopBarController.PlayFlyFX(fxList[i]);
                    }
                }
            }
        }

		/// <summary>
		/// No PrefabName is set here, so the alert uses the default Alert prefab, unlike the
		/// confirmation alerts.
		/// </summary>
		public static void ShowPurchaseError()
		{
			// build the config
			Alert.Config cfg = new Alert.Config ();
			cfg.Title = LocalizationManager.Instance.Localize ("ID_9_5_3_3_PURCHASE_ERROR_TITLE");
			cfg.Message = LocalizationManager.Instance.Localize ("ID_9_5_3_3_PURCHASE_ERROR_BODY");
			cfg.UILayer = UILayer.POPUP;
			Alert.Show (cfg);
		}

        /// <summary>
        /// Buys one prism shop item, or sends the player to the upsell popup when they cannot
        /// afford it; inStore and the price are passed through to that popup.
        /// </summary>
        public static void OnPurchasePrism(PrismShopItem product, bool inStore, System.Action callback)
        {
            // The currency type enum is cast to int to look up the balance; for example, a balance
            // of 40 against a Price of 50 takes the upsell branch.
            if (ClientManager.Instance.UserStat.GetCurrency((int)product.GenericProductCurrencyType) >= product.Price)
            {
                WindowsManager.ShowThrobber("default_throbber", true);
                ProductsManager.Instance.BuyPrismShopItem(product, (ResponseError err, PrismShop shop) =>
                {
                    WindowsManager.HideThrobber("default_throbber", true);
                    // The callback below runs on both success and failure, after any error alert
                    // has been shown.
                    if (err != null || shop == null)
                    {
                        // client and/or server side error
                        ShowPurchaseError();
                    }

                    if (callback != null)
                    {
                        callback();
                    }
                });
            }
            else
            {
                // take me to use other currency page
                UpsellPopupController controller = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP).GetComponent<UpsellPopupController>();
                // When the upsell continuation fires, the whole method re-runs, so the balance is
                // checked again and the upsell can open again if it is still short.
                controller.Init(UpsellPopupController.UpsellState.UseOtherCurrency, 
                    inStore, product.Price, () =>
                    {
                        OnPurchasePrism(product, inStore, callback);
                    });
            }
        }

        /// <summary>
        /// Same flow as OnPurchasePrism, but it uses PriceMulti for both the balance check and the
        /// upsell, and calls the multiple-item purchase.
        /// </summary>
        public static void OnPurchaseMultiplePrism(PrismShopItem product, bool inStore, System.Action callback)
        {
            if (ClientManager.Instance.UserStat.GetCurrency((int)product.GenericProductCurrencyType) >= product.PriceMulti)
            {
                WindowsManager.ShowThrobber("default_throbber", true);
                ProductsManager.Instance.BuyMultiplePrismShopItems(product, (ResponseError err, PrismShop shop) =>
                {
                    WindowsManager.HideThrobber("default_throbber", true);
                    if (err != null || shop == null)
                    {
                        // client and/or server side error
                        ShowPurchaseError();
                    }

                    if (callback != null)
                    {
                        callback();
                    }
                });
            }
            else
            {
                // take me to use other currency page
                UpsellPopupController controller = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP).GetComponent<UpsellPopupController>();
                controller.Init(UpsellPopupController.UpsellState.UseOtherCurrency,
                    inStore, product.PriceMulti, () =>
                    {
                        OnPurchaseMultiplePrism(product, inStore, callback);
                    });
            }
        }

        /// <summary>
        /// Returns the quantity of the first featured item only, or 0 when the product has no
        /// featured items.
        /// </summary>
        public static int ProductQuantity(Product product)
        {
            return product.FeaturedItems.Count > 0 ? product.FeaturedItems[0].Quantity : 0;
        }

	}
}
