/*
 * Offers to continue a fight. Init stores the give-up and revived callbacks and shows the
 * use-potion group when the inventory holds a revive potion; otherwise it shows the buy group with
 * single and bundle prices. Reviving goes through CampaignManager, and a server error switches the
 * popup to the buy group. A single potion is bought with premium currency, or through a checkout
 * for a currency pack whose purchase retries the single buy. Successful purchases switch to the
 * use group, and every server call is wrapped in the default throbber.
 */
using System;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace UI
{
    // Revive popup: uses a revive potion or offers to buy one to continue the fight

    public class RevivePopupController : WindowController
    {
        public TextMeshProUGUI BuySingleCostText;
        public TextMeshProUGUI BuyBundleCostText;

        public TextMeshProUGUI PotionQtyText;
        public GameObject UsePotionGroup;
        public GameObject BuyPotionGroup;

        Action _onGiveUp;
        Action _onRevived;
        Action _onBuyOne;
        Action _onBuyTen;

        /// <summary>
        /// Both callbacks may be null, since each is checked before it is invoked. The popup closes
        /// after giving up or after a successful revive.
        /// </summary>
        public void Init(Action onGiveUp, Action onRevived)
        {
            _onGiveUp = onGiveUp;
            _onRevived = onRevived;

            // The revive potion's item ID comes from the gamedata constants; any quantity above
            // zero shows the use group.
            var potionId = GamedataManager.Instance.Gamedata.Constants.GetRevivePotionItemId();
            var potionQty = InventoryManager.Instance.GetQuantity(potionId);

            if (potionQty > 0)
            {
                SetupUsePotionGroup();
            }
            else
            {
                SetupBuyPotionGroup();
            }
        }

        private void SetupUsePotionGroup()
        {
            var potionId = GamedataManager.Instance.Gamedata.Constants.GetRevivePotionItemId();

            // Quantity is read again from the inventory, so the label reflects any potions just
            // bought.
            PotionQtyText.text = ("x" + InventoryManager.Instance.GetQuantity(potionId));

            BuyPotionGroup.SetActive(false);
            UsePotionGroup.SetActive(true);
        }

        /// <summary>
        /// The single-potion text fills the localized format with the product's raw Price. The
        /// bundle text passes the first featured item's quantity and the price string from
        /// ProductsManager.FormatPrice as its two arguments.
        /// </summary>
        private void SetupBuyPotionGroup()
        {
            //single potion
            Product singlePack = ProductsManager.Instance.GetProductById(GamedataManager.Instance.Gamedata.Constants.GetRevivePotionProductId());
            ItemData itemData = GamedataManager.Instance.Gamedata.Items.FindByPK(GamedataManager.Instance.Gamedata.Constants.GetRevivePotionBundleId());
            string buyFormat = LocalizationManager.Instance.Localize("ID_BUTTON_BUY_MULTI_WITH_CURRENCY");
            string itemPrice = string.Format(buyFormat,singlePack.Price);

            BuySingleCostText.text = itemPrice;

            //potion bundle
            Product bundle = ProductsManager.Instance.GetProductById(GamedataManager.Instance.Gamedata.Constants.GetRevivePotionBundleId());
            string buyAllFormat = LocalizationManager.Instance.Localize("ID_BUTTON_BUY_MULTI_WITH_REAL_CURRENCY");
            int demandQuantity = bundle.FeaturedItems[0].GetQuantity();
            string allItemPrice = string.Format(buyAllFormat, demandQuantity ,ProductsManager.Instance.FormatPrice(bundle));

            BuyBundleCostText.text = allItemPrice;

            BuyPotionGroup.SetActive(true);
            UsePotionGroup.SetActive(false);
        }

        public void OnClickGiveUp()
        {
            if (_onGiveUp != null)
            {
                _onGiveUp();
            }
            Close();
        }

        public void OnClickRevive()
        {
            WindowsManager.ShowThrobber("default_throbber");

            // On error the popup switches to the buy offer instead of closing. On success,
            // onRevived runs before Close.
            CampaignManager.Instance.ReviveBattle((ResponseError error) =>
            {
                WindowsManager.HideThrobber("default_throbber");

                if (error != null)
                {
                    SetupBuyPotionGroup();
                    return;
                }

                if (_onRevived != null)
                {
                    _onRevived();
                }

                Close();
            });

        }

        /// <summary>
        /// A premium balance of at least the single price buys the potion directly. Otherwise the
        /// item-info store window opens with the upsell product, and BuyEmeraldProduct is passed as
        /// its purchase callback.
        /// </summary>
        public void OnBuySingle()
        {
            //get the single potion product
            Product singlePack = ProductsManager.Instance.GetProductById(GamedataManager.Instance.Gamedata.Constants.GetRevivePotionProductId());

            //check if the premium currency is enough to buy then buy
            if (ClientManager.Instance.UserStat.TotalPremiumCurrency >= singlePack.Price)
            {
                WindowsManager.ShowThrobber("default_throbber");

                ProductsManager.Instance.BuyProduct(singlePack, delegate (ResponseError err, ProductDropWrapper response)
                {
                    WindowsManager.HideThrobber("default_throbber");
                    WindowsManager.HideThrobber("default_throbber");

                    if (response == null || response.Drops == null)
                    {
                        StoreUtilities.ShowPurchaseError();
                        return;
                    }

                    SetupUsePotionGroup();
                });

            }
            else //Not enough premium currency, shows the checkout popup for the upsell product
            {
                var baseStorePopup = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.2.2_ItemInfo", UILayer.POPUP);
                if (baseStorePopup != null)
                {
                    var storePopup = baseStorePopup.GetComponent<StoreItemInfoController>();

                    if (storePopup != null)
                    {
                        var checkoutInfo = (StoreCheckoutInfoController)storePopup;
                        var singleDmblrProduct = ProductsManager.Instance.GetProductById(GamedataManager.Instance.Gamedata.Constants.GetReviveUpsellProductId());
                        checkoutInfo.Init(singleDmblrProduct, BuyEmeraldProduct);
                    }
                }
            }


        }

        /// <summary>
        /// Buys the currency pack chosen in the checkout, then runs OnBuySingle again. That call
        /// buys the potion if the new balance covers its price, or else opens the checkout again.
        /// </summary>
        public void BuyEmeraldProduct(Product hardCurrencyPack)
        {
            WindowsManager.ShowThrobber("default_throbber");

            ProductsManager.Instance.BuyProduct(hardCurrencyPack, delegate (ResponseError err, ProductDropWrapper response)
            {
                WindowsManager.HideThrobber("default_throbber");

                if (response == null || response.Drops == null || err != null)
                {
                    StoreUtilities.ShowPurchaseError();
                    return;
                }

                OnBuySingle();

            });

        }

        /// <summary>
        /// The bundle is bought directly through ProductsManager. A response with drops switches to
        /// the use group, and anything else shows the purchase error.
        /// </summary>
        public void OnBuyBundle()
        {
            //get the potion bundle product
            Product bundlePack = ProductsManager.Instance.GetProductById(GamedataManager.Instance.Gamedata.Constants.GetRevivePotionBundleId());

            WindowsManager.ShowThrobber("default_throbber");

            ProductsManager.Instance.BuyProduct(bundlePack, delegate (ResponseError err, ProductDropWrapper response)
            {
                WindowsManager.HideThrobber("default_throbber");

                if (response == null || response.Drops == null)
                {
                    StoreUtilities.ShowPurchaseError();
                    return;
                }

                SetupUsePotionGroup();

            });
        }

    }
}
