/*
 * Checkout popup for bundle products. On top of the base checkout view, it shows the product
 * description and lists each featured item in a scroll view, acting as that scroll view's
 * delegate. SetupPopup, which the base Init runs, also fills the list that CellCount and SetCell
 * read.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace UI {
    /// <summary>
    /// Helper script for displaying when player is checking out to purchase a Bundle.
    /// Handles display of bundle contents.
    /// <br/>
    /// <see cref="ProductContentsContainerController" />
    /// <br/>
    /// <see cref="StoreCheckoutInfoController" />
    /// </summary>

    public class StoreBundleInfoController : StoreCheckoutInfoController, IScrollViewDelegate {

        [SerializeField] ScrollView _ContentsScrollView;
        [SerializeField] TextMeshProUGUI _ProductInfoText;
        private List<ProductDrop> _bundleContents = new List<ProductDrop>();

        protected override void Awake() {
            base.Awake();
            // Registering as the delegate makes the scroll view call CellCount, GetCellPath and
            // SetCell below to build its cells.
            _ContentsScrollView.Delegate = this;
        }

        protected override void SetupPopup() {
            base.SetupPopup();
            if (_ProductInfoText != null) {   
                _ProductInfoText.text = _product.GetCatalogData().GetLocalizedProductDesc();
            }

            // This runs after base.SetupPopup, so for an active subscription it replaces the buy
            // text the base wrote and disables the button.
            if (_product.IsSubscriptionActive()) {
                if (_ButtonText != null) {
                    _ButtonText.text = LocalizationManager.Instance.Localize("ID_SUBSCRIPTION_PURCHASED");
                }
                if (_BuyButton != null) {
                    _BuyButton.SetState(ButtonState.DISABLED);
                }
            }

            // Each featured item whose ID equals the "jack_recipe_item_ref" constant is replaced
            // in the product's own list by a drop with key "jack", quantity 1 and type 1.
            for (int i = 0; i < _product.FeaturedItems.Count; i++) {
                if (!string.IsNullOrEmpty(_product.FeaturedItems[i].GetID()) && _product.FeaturedItems[i].GetID().Equals(BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetStringConstant("jack_recipe_item_ref"))) {
                    ProductDrop prodDrop = new ProductDrop();
                    prodDrop.Key = "jack";
                    prodDrop.Quantity = 1;
                    prodDrop.Type = 1;
                    _product.FeaturedItems[i] = prodDrop;
                }
            }
            // The cell list is the product's FeaturedItems list itself, so it includes the
            // replacements made above.
            _bundleContents = _product.FeaturedItems;
        }

        #region CELLS
        public int CellCount() {
            return _bundleContents.Count;
        }

        public string GetCellPath(int index) {
            // Every row uses the same bundle cell prefab, whatever the index.
            return "UI/9.0_Store/BundleCell";
        }

        public void SetCell(int index, ScrollViewCell cell) {
            if (_bundleContents != null) {
                StoreBundleCellController bundleCell = cell.GetComponent<StoreBundleCellController>();
                bundleCell.Init(_bundleContents[index]);
            }
        }
        #endregion
    }
}
