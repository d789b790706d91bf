/*
 * Drives one store cell. Init stores the product and wires the purchase callbacks. It then sets up
 * an expiry timer or one-time message, promo text, and a subscription or video-ad cooldown, and
 * finally calls Refresh. Refresh writes the price and rebuilds the cell in one of two ways: as a
 * bundle when there is more than one featured item, or as a single item whose card prefab is
 * loaded under CardViewContainer. OnPurchase either warns that billing is unavailable or opens the
 * popup that matches the product kind, handing it the stored callbacks. For single items,
 * OnPurchase reads _productType and _cardProduct, which only Refresh sets, so Init must have run
 * first.
 */
using System;
using UnityEngine;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using UI;
using TMPro;

namespace UI
{
    public class EventStoreWidgetController : ScrollViewCell
    {
        public TextMeshProUGUI Name;
        public SaleTextController Price;
        public SaleTextController Description;
        public UnityEngine.UI.Image Icon;
        public TimerWidgetController Timer;
        public TimerWidgetController CooldownTimer;
        public TextMeshProUGUI BundleDescription;
        public Transform CardViewContainer;
        public GameObject MessageObject;
        public GameObject PromoTextObject;
        public TextMeshProUGUI PromoText;
        public ButtonBaseController ButtonController;
        public AbilityCardView CardView;
        public GameObject BGImageBundle;

        /// <summary>
        /// The product this cell shows; every method reads it, so Init must be called before
        /// anything else.
        /// </summary>
        Product _product;
        /// <summary>
        /// Adapter over the onPurchase given to Init, for popups that take IGenericProduct; the
        /// cast uses as, so a value that is not a Product reaches onPurchase as null.
        /// </summary>
        Action<IGenericProduct> _onPurchaseGeneric;
        Action<Product> _onPurchase;
        /// <summary>
        /// Card prefab instance loaded by RefreshSingleItem; Refresh destroys it before rebuilding
        /// so repeated refreshes do not stack cards in the container.
        /// </summary>
        GameObject _cardObject;
        /// <summary>
        /// Card model handed to the card popup by OnBuyICard; set for Ability and Companion items,
        /// cleared for treasure items, left untouched for Character items.
        /// </summary>
        ICard _cardProduct;
        /// <summary>
        /// Resolved by GetProductTypeAndId in RefreshSingleItem, where a recipe that drops a
        /// character becomes Character; bundles never set it, but OnPurchase handles bundles before
        /// reading it.
        /// </summary>
        Types _productType;
        /// <summary>
        /// Used as an "x{qty}" price prefix when above 1 and passed to the card popup as the
        /// amount.
        /// </summary>
        int _productQty;

        public void Init(Product product, Action<Product> onPurchase, Action onTimerEnd)
        {
            _product = product;
            _productQty = StoreUtilities.ProductQuantity(_product);
            _onPurchase = onPurchase;
            // Wraps onPurchase so popups that take Action<IGenericProduct> can still report back
            // to the caller.
            _onPurchaseGeneric = (genericProduct) =>
            {
                onPurchase.Invoke(genericProduct as Product);
            };
            // A positive ExpiresAt marks a limited-time product: the timer counts down to it and
            // calls onTimerEnd, which is optional and null-checked in each timer callback.
            if (_product.ExpiresAt > 0)
            {
                MessageObject.SetActive(false);
                Timer.gameObject.SetActive(true);
                Timer.Init((long)_product.ExpiresAt, () =>
                {
                    if (onTimerEnd != null)
                    {
                        onTimerEnd.Invoke();
                    }
                });
            }
            else
            {
                Timer.gameObject.SetActive(false);
                // Without an expiry, the message object shows only for one-time-only products.
                MessageObject.SetActive(_product.OneTimeOnly);
            }

            //Populate Description from CatalogData if it exists
            CatalogData data = _product.GetCatalogData();
            // PromoTextObject and PromoText are optional; promo text shows only when catalog data
            // exists with a non-empty ProductDesc.
            if (PromoTextObject != null)
            {
                if (data != null && !String.IsNullOrEmpty(data.ProductDesc))
                {
                    PromoTextObject.SetActive(true);
                    if (PromoText != null)
                    {
                        PromoText.text = data.GetLocalizedProductDesc();
                    }
                }
                else
                {
                    PromoTextObject.SetActive(false);
                }
            }

            // The cooldown timer has a priority order: an active subscription first, then the
            // video-ad category, otherwise hidden.
            if (CooldownTimer != null)
            {
                if (_product.IsSubscriptionActive())
                {
                    CooldownTimer.gameObject.SetActive(true);
                    int daysLeft = _product.SubscriptionDaysRemaining();
                    // With less than a whole day left, the timer counts down live to
                    // SubscriptionExpiresAt; otherwise it shows static text, e.g. 3 days remaining
                    // fills the localized days-left format with 3.
                    if (daysLeft <= 0)
                    {
                        CooldownTimer.Init(_product.SubscriptionExpiresAt,
                            () =>
                            {
                                if (onTimerEnd != null)
                                {
                                    onTimerEnd.Invoke();
                                }
                        });
                    }
                    else
                    {
                        CooldownTimer.TimeLabel.text = String.Format(LocalizationManager.Instance.Localize("ID_TIMER_DAYS_LEFT"), daysLeft);
                    }
                }
                else if (data != null && data.Category.Equals(ProductsManager.ProductCategory.VIDEO_AD.ToString()))
                {
                    // For video-ad products the timer shows only while the ad inventory token is
                    // on cooldown, counting down to that token's ExpiresAt.
                    CooldownTimer.gameObject.SetActive(true);
                    InventoryToken fyberToken = FyberUtils.GetFyberEmeraldProductToken();
                    if (FyberUtils.IsOnCooldown(fyberToken))
                    {
                        CooldownTimer.Init((long)fyberToken.ExpiresAt,
                            () =>
                            {
                                if (onTimerEnd != null)
                                {
                                    onTimerEnd.Invoke();
                                }
                        });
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

            // Runs last because it reads _productQty and _product set above and builds the price
            // and card layout.
            Refresh();
        }

        public void OnPurchase()
        {
            // The billing check comes first: an IAP product with no billing service shows an alert
            // and returns before any popup opens.
            if (_product.IsIAP() && !InAppPurchaseAvailable())
            {
                string message = string.Empty;
                message = LocalizationManager.Instance.Localize("ID_STORE_IAP_SIGN_IN_ANDROID");

                Alert.Config config = new Alert.Config
                {
                    Title = LocalizationManager.Instance.Localize("ID_STORE_IAP_UNAVAILABLE"),
                    Message = message,
                    UILayer = UILayer.POPUP
                };

                Alert.Show(config);
                return;
            }

            // Club cards are checked before category, so they always get the subscription-info
            // popup, which receives _onPurchase and triggers the purchase itself.
            if (_product.ClubCard)
            {
                GameObject prefab = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.2.5_SubscriptionInfo", UILayer.POPUP);
                if (prefab != null)
                {
                    StoreBundleInfoController bundleInfoController = prefab.GetComponent<StoreBundleInfoController>();
                    if (bundleInfoController != null)
                    {
                        bundleInfoController.Init(_product, _onPurchase);
                    }
                }
            }
            else if (_product.Category.Equals(ProductsManager.ProductCategory.VIDEO_AD.ToString()))
            {
                // Video-ad products skip any confirmation popup and go straight to the purchase
                // callback.
                _onPurchase.Invoke(_product);
            }
            else if (IsBundle())
            {
                GameObject prefab = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.2.1_BundleInfo", UILayer.POPUP);
                if (prefab != null)
                {
                    StoreBundleInfoController bundleInfoController = prefab.GetComponent<StoreBundleInfoController>();
                    if (bundleInfoController != null)
                    {
                        bundleInfoController.Init(_product, _onPurchase);
                    }
                }
            }
            else
            {
                // Single items branch on the type resolved during Refresh: Ability and Companion
                // share the card popup, and everything else, including treasure consumables, uses
                // the item info popup.
                switch (_productType)
                {
                    case Types.Character:
                        OnBuyCharacterItem();
                        break;
                    case Types.Ability:
                    case Types.Companion:
                        OnBuyICard();
                        break;
                    default:
                        OnBuyItem();
                        break;
                }
            }
        }

        /// <summary>
        /// Re-resolves the id through GetProductTypeAndId, so a recipe that drops a character
        /// yields the character's key; the resolved type is not used here.
        /// </summary>
        void OnBuyCharacterItem()
        {
            string cardId;
            Types type;
            GetProductTypeAndId(out type, out cardId);
            GameObject window = null;

            window = WindowsManager.Instance.OpenWindow("UI/1.0_Results/1.3.1_EnemyInfo", UILayer.POPUP);
            if (window != null)
            {
                CharacterInfoPopupController characterInfoPopup = window.GetComponent<CharacterInfoPopupController>();
                if (window != null)
                {
                    Character character = CharacterManager.Instance.GetCharacterByID(cardId);
                    // Opens the character info popup in store view, passing the generic callback
                    // so a buy from there reaches onPurchase.
                    characterInfoPopup.InitStoreView(character, _product, _onPurchaseGeneric);

                }
            }
        }

        void OnBuyICard()
        {
            GameObject window;
            // The popup prefab depends on the card kind stored by RefreshSingleItem: ability cards
            // get the ability card view, anything else gets the companion card view.
            if (_cardProduct.GetCardType() == ICardType.ABILITY)
            {
                window = WindowsManager.Instance.OpenWindow("UI/7.0_Abilities/7.3.1_CardView", UILayer.POPUP);
            }
            else
            {
                window = WindowsManager.Instance.OpenWindow("UI/7.0_Abilities/17.3.3_CompanionCardView", UILayer.POPUP);
            }
            CardPopupController cardPopup = window.GetComponent<CardPopupController>();
            cardPopup.Init(_cardProduct, true, null, AbilityBase.CardMode.STORE);
            // The popup gets the product, callback and quantity after being initialised in store
            // mode with the card.
            cardPopup.SetProduct(_product, _onPurchaseGeneric, _productQty);
        }

        void OnBuyItem()
        {
            // Items without a card view, such as treasure consumables, open the generic item info
            // popup.
            GameObject window = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.2.2_ItemInfo", UILayer.POPUP);
            if (window != null)
            {
                StoreItemInfoController itemInfoController = window.GetComponent<StoreItemInfoController>();
                if (itemInfoController != null)
                {
                    itemInfoController.Init(_product, _onPurchaseGeneric, _product.CurrencyType == 8);
                }
            }
        }

        void RefreshBundle()
        {
            // Lays out a multi-item product; the background, name, description, price, icon and
            // button state are all written here.
            BGImageBundle.SetActive(true);

            CatalogData data = _product.GetCatalogData();
            // With no catalog data this returns early, leaving the price text that Refresh already
            // set and no name, icon or button update.
            if (data == null)
            {
                return;
            }
            Name.text = data.GetLocalizedName();

            CardView.gameObject.SetActive(true);

            // The original (non-sale) counterpart of this product, used to show a before/after
            // price pair.
            Product originalProduct = ProductsManager.Instance.GetOriginalProduct(_product);
            //Description
            if (data.Category.Equals(ProductsManager.ProductCategory.VIDEO_AD.ToString()))
            {
                // Video-ad bundles show the watch label instead of a price, and the price block
                // below is skipped so this label stays.
                Price.SetText(LocalizationManager.Instance.Localize("ID_PRODUCT_VIDEO_PRICE_WATCH"));
                Description.Toggle(false);
                BundleDescription.gameObject.SetActive(true);
                BundleDescription.text = data.GetLocalizedDesc();
            }
            else
            {
                Description.Toggle(false);
                BundleDescription.gameObject.SetActive(true);
                BundleDescription.text = data.GetLocalizedDesc();
            }

            //Price
            if (!data.Category.Equals(ProductsManager.ProductCategory.VIDEO_AD.ToString()))
            {
                string originalPrice = string.Empty;
                if (originalProduct != null)
                {
                    originalPrice = ProductsManager.Instance.FormatPrice(originalProduct);
                }

                string productPrice = ProductsManager.Instance.FormatPrice(_product);
                // Both prices are shown only when an original exists and formats differently, e.g.
                // original "$9.99" and current "$4.99" show both, while equal strings show one.
                if (originalProduct != null && !originalPrice.Equals(productPrice))
                {
                    Price.SetText(originalPrice, productPrice);
                }
                else
                {
                    Price.SetText(productPrice);
                }
            }
            SetIcon(data);

            //Set Button
            if (_product.IsIAP() && !InAppPurchaseAvailable())
            {
                ButtonController.SetState(ButtonState.DISABLED);
                // After DISABLED, the underlying button is set back to interactable, so taps still
                // arrive.
                ButtonController.Button.interactable = true;
            }
            else
            {
                ButtonController.SetState(ButtonState.IDLE);
            }

            if (_product.IsSubscriptionActive())
            {
                ButtonController.SetState(ButtonState.DISABLED);
                ButtonController.Button.interactable = true;
            }

            // The video-ad cooldown is applied last and overrides the billing and subscription
            // states set above.
            if (_product.Category.Equals(ProductsManager.ProductCategory.VIDEO_AD.ToString()))
            {
                if (FyberUtils.IsOnCooldown(FyberUtils.GetFyberEmeraldProductToken()))
                {
                    ButtonController.SetState(ButtonState.DISABLED);
                }
                else
                {
                    ButtonController.SetState(ButtonState.IDLE);
                }
            }
        }

        void RefreshSingleItem()
        {
            // Hides all bundle-only elements; a single item is represented only by the loaded card
            // prefab.
            BGImageBundle.SetActive(false);
            Name.gameObject.SetActive(false);
            Description.gameObject.SetActive(false);
            BundleDescription.gameObject.SetActive(false);
            Icon.gameObject.SetActive(false);
            CardView.gameObject.SetActive(false);

            string cardId;
            GetProductTypeAndId(out _productType, out cardId);

            // The prefab path depends on the resolved consumable type and id, and the asset goes
            // to temporary storage.
            _cardObject = UIManager.LoadPrefab(CardPrefabsHelper.GetCardPrefabPathForConsumable(this._productType, cardId), true, true, AssetStorage.TEMPORARY);
            // Passing false keeps the prefab's local position and scale relative to the container
            // instead of preserving its world placement.
            _cardObject.transform.SetParent(CardViewContainer, false);
            if (_productType == Types.Ability)
            {
                AbilityCardButton cardView = _cardObject.GetComponent<AbilityCardButton>();
                Ability ability = CharacterManager.Instance.GetAbilityFromCharacterById(cardId);
                // An ability the player does not own gets a placeholder carrying only the id so
                // the card can still render.
                if (ability == null)
                {
                    ability = new Ability();
                    ability.Id = cardId;
                }
                _cardProduct = ability;
                cardView.Init(ability, AbilityBase.CardMode.STORE);

            }
            else if (_productType == Types.Companion)
            {
                AbilityCardButton companionCardView = _cardObject.GetComponent<AbilityCardButton>();
                Companion companion = CharacterManager.Instance.GetPlayerCompanionById(cardId);
                if (companion == null)
                {
                    companion = new Companion();
                    companion.ID = cardId;
                }

                _cardProduct = companion;
                companionCardView.Init(companion, AbilityBase.CardMode.STORE);
            }
            else if (_productType == Types.Character)
            {
                CharacterCard cardView = _cardObject.GetComponent<CharacterCard>();
                Character character = CharacterManager.Instance.GetCharacterByID(cardId);
                if (character == null)
                {
                    character = new Character { ID = cardId };
                }

                cardView.Init(character);
            }
            else
            {
                // Cleared so a card from an earlier refresh is not reused by OnPurchase for a
                // treasure item.
                _cardProduct = null;
                TreasureSummaryWidgetController treasure = _cardObject.GetComponent<TreasureSummaryWidgetController>();
                treasure.AmountObject.SetActive(false);
                // The treasure widget is built from the first featured item only.
                treasure.Init(new TreasureSummaryController.TreasureConfig(FindByProduct(_product.FeaturedItems[0])));
                treasure.SetSmallDescriptionText();
            }
        }


        /// <summary>
        /// Reads only the first featured item, so FeaturedItems must hold at least one entry. A
        /// Recipe whose id maps to a character drop is reported as Character with the drop's key;
        /// any other recipe stays Recipe with its own id.
        /// </summary>
        void GetProductTypeAndId(out Types productType, out string productId)
        {
            Types type = _product.FeaturedItems[0].ConsumableType();
            productType = type;
            productId = _product.FeaturedItems[0].GetID();
            ////handle recipe
            if (type == Types.Recipe) //get id to formatted based on the proper type
            {
                var character_drop = GetCharacterDropFromRecipe(_product.FeaturedItems[0].GetID());
                if (character_drop != null)
                {
                    productType = Types.Character;
                    productId = character_drop.Key;
                }
            }
        }


        /// <summary>
        /// True when the first featured item's id has a character drop; the item's type is not
        /// checked first.
        /// </summary>
        bool IsCharacter()
        {
            var character_drop = GetCharacterDropFromRecipe(_product.FeaturedItems[0].GetID());
            if (character_drop != null)
            {
                return true;
            }

            return false;
        }

        void Refresh()
        {
            string price;
            // Quantity prefixes the formatted price, e.g. quantity 3 and "100" gives "x3 100";
            // quantities of 1 or less show the plain price.
            if (_productQty > 1)
            {
                price = string.Format("x{0} {1}", _productQty, ProductsManager.Instance.FormatPrice(_product));
            }
            else
            {
                price = ProductsManager.Instance.FormatPrice(_product);
            }

            Price.SetText(price);

            if (_cardObject != null)
            {
                // Removes the previous card before the layout is rebuilt; Unity destroys it at the
                // end of the frame.
                Destroy(_cardObject);
            }

            if (IsBundle())
            {
                RefreshBundle();
            }
            else
            {
                RefreshSingleItem();
            }
        }

        bool IsBundle()
        {
            // Zero or one featured item counts as a single item.
            return _product.FeaturedItems.Count > 1;
        }

        void SetIcon(CatalogData catalogData)
        {
            // An empty icon path changes nothing. A path containing "show_card:" shows a card; any
            // other path loads a sprite into Icon.
            string iconPath = catalogData.GetIconPath();
            if (!String.IsNullOrEmpty(iconPath))
            {
                if (iconPath.Contains("show_card:"))
                {
                    if (CardViewContainer != null)
                    {
                        CardView.gameObject.SetActive(true);
                    }

                    // Display the card by finding the ID/key from the icon_path and initializing CharacterCard
                    string[] cardIdStrings = iconPath.Split(new char[] { ':' });
                    if (cardIdStrings.Length < 2)
                    {
                        Debug.LogError("Invalid icon format:" + iconPath);
                        return;
                    }

                    string cardId = cardIdStrings[1];
                    ICard card = null;
                    // An id found in the abilities table becomes an Ability; any other id is
                    // treated as a Companion. Unowned cards of either kind get a level 1
                    // placeholder.
                    if (GamedataManager.Instance.Gamedata.Abilities.FindByPK(cardId) != null)
                    { // construct user card
                        Ability temp = CharacterManager.Instance.GetAbilityFromCharacterById(cardId);
                        if (temp == null)
                        {
                            temp = new Ability();
                            temp.Id = cardId;
                            temp.Level = 1;
                        }
                        card = temp;
                    }
                    else
                    {
                        Companion temp = CharacterManager.Instance.GetPlayerCompanionById(cardId);
                        if (temp == null)
                        {
                            temp = new Companion();
                            temp.ID = cardId;
                            temp.Level = 1;
                        }
                        card = temp;
                    }
                    CardView.Init(card, AbilityBase.CardMode.STORE);
                }
                else
                {
                    if (CardViewContainer != null)
                    {
                        CardView.gameObject.SetActive(false);
                    }
                    if (Icon != null)
                    {
                        Icon.gameObject.SetActive(true);
                        Icon.sprite = UIManager.LoadSprite(catalogData.GetIconPath(), false, AssetStorage.TEMPORARY);
                    }
                }
            }
        }

        bool InAppPurchaseAvailable()
        {
            // Billing counts as available only when the manager instance exists and reports
            // IsBillingAvailable.
            return InAppPurchaseManager.Instance != null && InAppPurchaseManager.Instance.IsBillingAvailable;
        }

        void OnDestroy()
        {
            // Drops this cell's references to the icon sprite that SetIcon loaded into temporary
            // storage.
            if (Icon != null)
            {
                Icon.sprite = null;
                Icon = null;
            }
        }
    }
}
