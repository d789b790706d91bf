/*
 * Fills one store scroll-view cell from a Product: its name, price, description, icon or card
 * preview, expiry timer and cooldown timer. Init stores the product and purchase callback, sets up
 * the timers and promo text, then calls Refresh. Refresh draws the text, the sale strike-through
 * against the original product, the icon, and the button state. OnPurchase either shows an alert
 * when in-app billing is unavailable, or opens the subscription, bundle or item info popup, which
 * receives the stored purchase callback. For video-ad products it calls that callback directly.
 * Both timers call the onTimerEnd callback from Init when they finish.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;

namespace UI
{
    /// <summary>
    /// Each serialized field may be left unassigned in some prefabs; the code null-checks
    /// PromoTextObject, PromoText, CooldownTimer, CardViewContainer and Icon, but uses the other
    /// fields directly.
    /// </summary>
    public class StoreWidgetController : ScrollViewCell
    {
        public TextMeshProUGUI Name;
		public SaleTextController Price;
		public SaleTextController Description;
        public Image Icon;
        public TimerWidgetController Timer;
        public TimerWidgetController CooldownTimer;

        public TextMeshProUGUI BundleDescription;

        public GameObject CardViewContainer;
        public AbilityCardView CardView;

        public GameObject MessageObject;
        public GameObject PromoTextObject;

        public TextMeshProUGUI PromoText;

        public ButtonBaseController ButtonController;

        /// <summary>
        /// Set by Init; OnPurchase and Refresh both read these fields, so Init must run before
        /// either is called.
        /// </summary>
        Product _product;
        Action<Product> _onPurchase;

        public void Init(Product product, Action<Product> onPurchase, Action onTimerEnd)
        {
            _product = product;
            _onPurchase = onPurchase;

            // A positive ExpiresAt means a limited-time offer, so the countdown takes the place of
            // the message object.
            if (_product.ExpiresAt > 0)
            {
                MessageObject.SetActive(false);
                Timer.gameObject.SetActive(true);
                Timer.Init(_product.ExpiresAt, () =>
                {
                    if (onTimerEnd != null)
                    {
                        onTimerEnd();
                    }
                }, false);
            }
            else
            {
                Timer.gameObject.SetActive(false);
                // With no expiry, the message object is shown only for one-time-only products.
                MessageObject.SetActive(_product.OneTimeOnly);
            }

            CatalogData CD = _product.GetCatalogData();
            if (PromoTextObject != null)
            {
                // The promo banner appears only when the catalog entry has a non-empty
                // ProductDesc; a missing catalog entry hides it.
                if (CD != null && !String.IsNullOrEmpty(CD.ProductDesc))
                {
                    PromoTextObject.SetActive(true);
                    if (PromoText != null)
                    {
                        PromoText.text = CD.GetLocalizedProductDesc();
                    }
                }
                else
                {
                    PromoTextObject.SetActive(false);
                }
            }

            if (CooldownTimer != null)
            {
                // An active subscription takes priority over the video-ad cooldown for the use of
                // CooldownTimer.
                if (_product.IsSubscriptionActive())
                {
                    CooldownTimer.gameObject.SetActive(true);
                    int days = _product.SubscriptionDaysRemaining();

					// With no whole days left, a live countdown to SubscriptionExpiresAt is shown;
					// otherwise the label is set once, for example with 3 formatted into the
					// localized days-left text, and is not updated.
					if (days <= 0)
					{
						CooldownTimer.Init(_product.SubscriptionExpiresAt, () =>
							{
								if (onTimerEnd != null)
								{
									onTimerEnd();

								}
							}, false);
					}
					else {
						CooldownTimer.TimeLabel.text = String.Format(LocalizationManager.Instance.Localize("ID_TIMER_DAYS_LEFT"), days);
					}
                }
                else if(CD != null && CD.Category.Equals(ProductsManager.ProductCategory.VIDEO_AD.ToString()))
                {
                    // For video-ad products, the timer is visible only while the token from
                    // FyberUtils is on cooldown, counting down to that token's ExpiresAt.
                    CooldownTimer.gameObject.SetActive(true);
                    InventoryToken fyberToken = FyberUtils.GetFyberEmeraldProductToken();
                    if (FyberUtils.IsOnCooldown(fyberToken))
                    {
                        CooldownTimer.Init(fyberToken.ExpiresAt, () =>
                            {
                                if (onTimerEnd != null)
                                {
                                    onTimerEnd();
                                }
                            }, false);
                    }
                    else
                    {
                        CooldownTimer.gameObject.SetActive(false);
                    }
                }
                else
                {
                    CooldownTimer.gameObject.SetActive(false);
                }
            }

            // Refresh runs last, so it sees the stored product.
            Refresh();
        }

        /// <summary>
        /// Routing order matters: club cards go to the subscription popup even if they hold several
        /// items, then video ads, then multi-item bundles; products with zero or one featured item
        /// open the single-item popup.
        /// </summary>
        public void OnPurchase()
        {
            // Billing availability is checked first, so an IAP product shows only this alert and
            // opens no popup.
            if (_product.IsIAP() && !InAppPurchaseAvailable())
            {
                string message = string.Empty;

                message = LocalizationManager.Instance.Localize("ID_STORE_IAP_SIGN_IN_ANDROID");

                Alert.Config cfg = new Alert.Config();
                cfg.Title = LocalizationManager.Instance.Localize("ID_STORE_IAP_UNAVAILABLE");
                cfg.Message = message;            
                cfg.UILayer = UILayer.POPUP;
                Alert.Show(cfg);
                return;
            }

            if (_product.ClubCard)
            {
                GameObject go = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.2.5_SubscriptionInfo", UILayer.POPUP);
                if (go != null)
                {
                    StoreBundleInfoController controller = go.GetComponent<StoreBundleInfoController>();
                    if (controller != null)
                    {
                        controller.Init(_product, _onPurchase);
                    }
                }

            }
            else if(_product.Category.Equals(ProductsManager.ProductCategory.VIDEO_AD.ToString()))
            {
                // Video ads skip any info popup and go straight to the purchase callback.
                _onPurchase(_product);
            }
            else if (_product.FeaturedItems.Count > 1)
            {
                // Popups are opened by prefab path; if the window or its controller is missing,
                // nothing else happens.
                GameObject go = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.2.1_BundleInfo", UILayer.POPUP);
                if (go != null)
                {
                    StoreBundleInfoController controller = go.GetComponent<StoreBundleInfoController>();
                    if (controller != null)
                    {
                        controller.Init(_product, _onPurchase);
                    }
                }
            }
            else
            {
                GameObject go = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.2.2_ItemInfo", UILayer.POPUP);
                if (go != null)
                {
                    StoreItemInfoController controller = go.GetComponent<StoreItemInfoController>();
                    if (controller != null)
                    {
                        controller.Init(_product, _onPurchase);
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the cell from the product's catalog data, compared against the original product
        /// when ProductsManager reports one, so sale prices and quantities can be shown struck
        /// through.
        /// </summary>
        void Refresh()
        {
            CatalogData catalogData = _product.GetCatalogData();
            // Without catalog data the whole cell, including the button state, is left as it was.
            if (catalogData == null)
            {
                return;
            }

            Name.text = catalogData.GetLocalizedName();

            Product origProduct = ProductsManager.Instance.GetOriginalProduct(_product);

            // A video ad shows a watch label as its price and the catalog description as its body.
            if (catalogData.Category.Equals(ProductsManager.ProductCategory.VIDEO_AD.ToString()))
            {
                Price.SetText(LocalizationManager.Instance.Localize("ID_PRODUCT_VIDEO_PRICE_WATCH"), string.Empty);
                Description.Toggle(false);
                BundleDescription.gameObject.SetActive(true);
                BundleDescription.text = catalogData.GetLocalizedDesc();
            }
            else if (_product.FeaturedItems.Count == 0)
            {
                // Products with no featured items show the catalog description in the sale-text
                // description.
                Description.Toggle(true);
                BundleDescription.gameObject.SetActive(false);

                Description.SetText(catalogData.GetLocalizedDesc(), string.Empty);
            }
            else if (_product.FeaturedItems.Count == 1 && !_product.ClubCard)
            {
                // Only a single currency item, and only when the product is not a club card, shows
                // an amount line; other single items fall back to the bundle description.
                Consumables.Types type = _product.FeaturedItems[0].ConsumableType();
                if (Consumables.IsCurrency(type))
                {
                    Description.Toggle(true);
                    BundleDescription.gameObject.SetActive(false);

                    string striked = string.Empty;
                    string quantity = string.Empty;

                    // Both strings get the same sprite prefix, so the comparison below differs
                    // only when the quantities differ; currency types other than these two get no
                    // prefix.
                    switch (type)
                    {
                        case Consumables.Types.SoftCurrency:
                            quantity = "<sprite=\"currency\" index=0> ";
                            striked = "<sprite=\"currency\" index=0> ";
                            break;
                        case Consumables.Types.HardCurrency:
                            quantity = "<sprite=\"currency\" index=2> ";
                            striked = "<sprite=\"currency\" index=2> ";
                            break;
                    }

                    if (origProduct != null)
                    {
                        striked = striked + origProduct.FeaturedItems[0].GetQuantity();
                    }

                    quantity = quantity + _product.FeaturedItems[0].GetQuantity();

                    // For example, an original quantity of 100 and a current one of 150 pass 100
                    // as the struck text and 150 as the sale text; equal quantities show just the
                    // current amount.
                    if (origProduct != null && !striked.Equals(quantity))
                    {
                        Description.SetText(striked, quantity);
                    }
                    else
                    {
                        Description.SetText(quantity, string.Empty);
                    }

                }
                else
                {
                    Description.Toggle(false);
                    BundleDescription.gameObject.SetActive(true);
                    BundleDescription.text = catalogData.GetLocalizedDesc();
                }
            }
            else
            {
                Description.Toggle(false);
                BundleDescription.gameObject.SetActive(true);
                BundleDescription.text = catalogData.GetLocalizedDesc();
            }

            // The price line uses the same strike-through rule with formatted prices; video ads
            // keep the watch label set above.
            if (!catalogData.Category.Equals(ProductsManager.ProductCategory.VIDEO_AD.ToString()))
            {
                string striked = string.Empty;

                if (origProduct != null)
                {
                    striked = ProductsManager.Instance.FormatPrice(origProduct);
                }

                string cost = ProductsManager.Instance.FormatPrice(_product);

                if (origProduct != null && !striked.Equals(cost))
                {
                    Price.SetText(striked, cost);
                }
                else
                {
                    Price.SetText(cost, string.Empty);
                }
            }

            SetIcon(catalogData);

            //If Billing unavailable disable our button
            if (_product.IsIAP() && !InAppPurchaseAvailable())
            {
                ButtonController.SetState(ButtonState.DISABLED);
                // The button looks disabled but stays interactable, so OnPurchase can still show
                // the billing-unavailable alert.
                ButtonController.Button.interactable = true;
            }
            else
            {
                ButtonController.SetState(ButtonState.IDLE);
            }

            if(_product.IsSubscriptionActive())
            {
                // An active subscription overrides the billing result above and shows the button
                // as disabled.
                ButtonController.SetState(ButtonState.DISABLED);
                ButtonController.Button.interactable = true;
            }

            if(_product.Category.Equals(ProductsManager.ProductCategory.VIDEO_AD.ToString()))
            {
                // For video ads this check comes last, so it decides the final button state.
                if(FyberUtils.IsOnCooldown(FyberUtils.GetFyberEmeraldProductToken()) == true)
                {
                    ButtonController.SetState(ButtonState.DISABLED);
                }
                else
                {
                    ButtonController.SetState(ButtonState.IDLE);
                }
            }
        }

        /// <summary>
        /// A path containing "show_card:" shows a card preview for the id after the colon; any
        /// other non-empty path loads a sprite into Icon.
        /// </summary>
        private void SetIcon(CatalogData catalogData)
        {
           
            string path = catalogData.GetIconPath();
            // An empty path changes nothing, so the previous icon or card view stays as it was.
            if (!string.IsNullOrEmpty(path))
            {
                if (path.Contains("show_card:"))
                {
                    if(CardViewContainer != null)
                    {
                        CardViewContainer.SetActive(true);
                    }
                    // Only the segment right after the first colon is used as the id.
                    string[] parts = path.Split(':');
                    if (parts.Length < 2)
                    {
                        Debug.LogError("Invalid icon format:" + path);
                        return;
                    }

                    string id = parts[1];

                    ICard card = null;

                    // The id is looked up first as an ability in game data; if none matches, it is
                    // treated as a companion id.
                    AbilityData ability = BELNEZA.Client.GamedataManager.Instance.Gamedata.Abilities.FindByPK(id);
                    if (ability != null)
                    {
                        Ability userAbility = CharacterManager.Instance.GetAbilityFromCharacterById(id);
                        if (userAbility == null)
                        {
                            // When the player does not own the card, a level-1 placeholder is
                            // built so the store can still preview it.
                            userAbility = new Ability();
                            userAbility.Id = id;
                            userAbility.Level = 1;
                        }
                        card = userAbility;
                    }
                    else
                    {
                        Companion companion = CharacterManager.Instance.GetPlayerCompanionById(id);
                        if (companion == null)
                        {
                            companion = new Companion();
                            companion.ID = id;
                            companion.Level = 1;
                        }
                        card = companion;
                    }
                    CardView.Init(card, AbilityBase.CardMode.STORE);
                }
                else
                {
                    if(CardViewContainer != null)
                    {
                        CardViewContainer.SetActive(false);
                    }
                    if (Icon != null)
                    {
                        // The sprite is loaded with temporary asset storage; OnDestroy clears this
                        // reference.
                        Icon.sprite = UIManager.LoadSprite(catalogData.GetIconPath(), false, AssetStorage.TEMPORARY);
                    }
                }
            }               
        }

        bool InAppPurchaseAvailable()
        {
            // A missing InAppPurchaseManager instance counts as billing unavailable.
            return InAppPurchaseManager.Instance != null && InAppPurchaseManager.Instance.IsBillingAvailable;
        }

        void OnDestroy()
        {
            if (Icon != null)
            {
                // Clears the temporary sprite reference and the Icon field when the cell is
                // destroyed.
                Icon.sprite = null;
                Icon = null;
            }
        }
    }
}
