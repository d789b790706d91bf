/*
 * Shows one store product as a bundle panel. Init stores the product and replaces any featured
 * item whose ID matches a gamedata constant with a fixed one-item drop. It then fills the title,
 * price, promo text, icon and optional expiry timer, and gives the featured items to the scroll
 * view. The scroll view builds one cell per drop by calling back through the IScrollViewDelegate
 * methods, since this object is registered as its delegate in Awake. BuyCurrentProduct opens a
 * bundle-info or item-info popup with the stored purchase callback, so Init must run first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Gamedata;

namespace UI
{
    public class DailyMessageBundleView : MonoBehaviour, IScrollViewDelegate {

        [SerializeField] private ScrollView _ContentsScrollView;
        [SerializeField] private Image _BundleImage;
        [SerializeField] private TextMeshProUGUI _BundleTitle;
        [SerializeField] private TextMeshProUGUI _BundlePrice;
        [SerializeField] private TimerWidgetController _Timer;
        [SerializeField] private GameObject _CardViewContainer;
        [SerializeField] private AbilityCardView _CardView;
        [SerializeField] private GameObject PromoTextObject;
        [SerializeField] private TextMeshProUGUI PromoText;

        // Logic
        protected Product _product;
        protected System.Action<Product> _onPurchase;

        protected List<ProductDrop> _bundleContents = new List<ProductDrop>();

        private void Awake()
        {
            // Registering in Awake lets the scroll view ask for cells before Init; until then the
            // list is the empty default and CellCount returns 0.
            _ContentsScrollView.Delegate = this;
        }

        public void Init(Product product, System.Action<Product> onPurchase, System.Action onTimerEnd) {
            _product = product;

            // Check to see if we need to override any items
            for (int i = 0; i < _product.FeaturedItems.Count; ++i)
            {
                // Items with a null or empty ID are skipped before the comparison. A replacement
                // is written into the product's own list, so the caller's product object is
                // changed as well.
                if (!string.IsNullOrEmpty(_product.FeaturedItems[i].GetID()) &&
                    _product.FeaturedItems[i].GetID().Equals(GamedataManager.Instance.Gamedata.Constants.GetStringConstant("jack_recipe_item_ref")))
                {
                    ProductDrop drop = new ProductDrop();
                    drop.Key = "jack";
                    drop.Quantity = 1;
                    drop.Type = 1;
                    _product.FeaturedItems[i] = drop;
                }
            }

            // The scroll view reads the product's list itself, not a copy. SetDirty makes the
            // scroll view rebuild its cells from that list.
            _bundleContents = _product.FeaturedItems;
            _ContentsScrollView.SetDirty();

            _onPurchase = onPurchase;

            if (_BundleTitle != null)
            {
                _BundleTitle.text = _product.GetCatalogData().GetLocalizedName();
            }

            if (_BundlePrice != null)
            {
                _BundlePrice.text = ProductsManager.Instance.FormatPrice(_product);
            }

            SetIcon(_product.GetCatalogData());

            CatalogData catalogData = _product.GetCatalogData();
            // The promo row is shown only when the catalog entry has a non-empty ProductDesc, and
            // it displays the localized form of that text.
            if(PromoTextObject != null)
            {
                if(catalogData != null && !string.IsNullOrEmpty(catalogData.ProductDesc))
                {
                    PromoTextObject.SetActive(true);
                    if(PromoText != null)
                    {
                        PromoText.text = catalogData.GetLocalizedProductDesc();
                    }
                }
                else
                {
                    PromoTextObject.SetActive(false);
                }
            }


            // An ExpiresAt of zero or less means the product has no timer, so the widget is
            // hidden. The lambda lets onTimerEnd be null.
            if (_product.ExpiresAt > 0) {
                _Timer.gameObject.SetActive(true);
                _Timer.Init(_product.ExpiresAt, () => {
                    if(onTimerEnd != null)
                    {
                        onTimerEnd();
                    }
                }, false);
            } else {
                _Timer.gameObject.SetActive(false);
            }            
        }

        /// <summary>
        /// An icon path containing "show_card:" shows a card view, and any other non-empty path
        /// loads a sprite. An empty path changes neither.
        /// </summary>
        private void SetIcon(BELNEZA.Client.Gamedata.CatalogData catalogData)
        {
            string iconPath = catalogData.GetIconPath();
            if (!string.IsNullOrEmpty(iconPath))
            {
                // If the catalog_data from gamedata contains an icon that contains "show_card", then grab the card (ability or companion), and show it (CardView prefab) in lieu of an Image
                if (iconPath.Contains("show_card:"))
                {
                    if (_CardViewContainer != null)
                    {
                        _CardViewContainer.SetActive(true);
                    }
                    string[] info = iconPath.Split(':');
                    if (info.Length < 2)
                    {
                        Debug.LogError("Invalid icon format:" + iconPath);
                        return;
                    }
                    // Only the second colon-separated part is used, so "show_card:abc" gives id
                    // "abc" and "show_card:a:b" gives "a".
                    string id = info[1];

                    //Get Character Ability Card
                    BELNEZA.Client.Gamedata.AbilityData abilityData = GamedataManager.Instance.Gamedata.Abilities.FindByPK(id);
                    ICard card = null;

                    // An id found in ability gamedata is shown as an ability. Otherwise it is
                    // treated as a companion id. Either way the player's own copy is used when
                    // present, or else a level-1 preview instance.
                    if (abilityData != null)
                    {
                        //Found Ability...
                        Ability ability = CharacterManager.Instance.GetAbilityFromCharacterById(id);

                        if (null == ability)
                        {
                            //Create Dummy Ability for Previewing Purposes
                            ability = new Ability() { Id = id, Level = 1 };
                        }
                        card = ability;
                    }
                    else
                    {
                        //Get Companion Card
                        var companion = CharacterManager.Instance.GetPlayerCompanionById(id);

                        if (null == companion)
                        {
                            //Create Dummy Companion for Previewing Purposes
                            companion = new Companion() { ID = id, Level = 1 };
                        }
                        card = companion;
                    }

                    // The card is always shown in STORE mode, whichever kind it is.
                    _CardView.Init(card, AbilityBase.CardMode.STORE);
                }
                else
                {
                    // The sprite branch hides the card container so that only the image shows.
                    if (_CardViewContainer != null)
                    {
                        _CardViewContainer.SetActive(false);
                    }

                    if (_BundleImage != null)
                    {
                        _BundleImage.sprite = UIManager.LoadSprite(catalogData.GetIconPath());
                    }
                }
            }
        }

        /// <summary>
        /// More than one featured item opens the bundle popup; one or none opens the single-item
        /// popup. Both get the product and purchase callback stored by Init.
        /// </summary>
        public void BuyCurrentProduct() {
            // Show store product info
            if (_product.FeaturedItems.Count > 1) {
                GameObject bundleInfo = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.2.1_BundleInfo", UILayer.POPUP);
                if(bundleInfo != null) {
                    StoreBundleInfoController storeBundleInfo = bundleInfo.GetComponent<StoreBundleInfoController>();
                    if (storeBundleInfo != null)
                    {
                        storeBundleInfo.Init(_product, _onPurchase);
                    }
                }
            } else {
                GameObject itemInfo = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.2.2_ItemInfo", UILayer.POPUP);
                if(itemInfo != null) {
                    StoreItemInfoController storeItemInfo = itemInfo.GetComponent<StoreItemInfoController>();
                    if (storeItemInfo != null)
                    {
                        storeItemInfo.Init(_product, _onPurchase);
                    }
                }
            }
        }

        public int CellCount()
        {
            return _bundleContents.Count;
        }

        public string GetCellPath(int index)
        {
            // All cells use the same prefab, whatever the index.
            return "UI/9.0_Store/BundleCell";
        }

        /// <summary>
        /// The index comes from the scroll view and is expected to be below CellCount.
        /// </summary>
        public void SetCell(int index, ScrollViewCell cell)
        {
            if (_bundleContents != null)
            {
                StoreBundleCellController cellController = cell.GetComponent<StoreBundleCellController>();
                cellController.Init(_bundleContents[index]);
            }
        }
    }
}
