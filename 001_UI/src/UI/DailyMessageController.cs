/*
 * Runs a paged window of daily specials. Refresh gets the specials from ProductsManager and drops
 * any non-"motd_" bundle with fewer than two featured items. It then sets _maxIndex to the number
 * of specials left. Pages run from 0 to _maxIndex inclusive: each special has its own page and the
 * last page shows the prism shop. NextItem and PreviousItem wrap the index and pass it to
 * UpdateCurrentIndex, which moves the lit pip before DisplayCurrent switches views. Purchases from
 * the views come back through OnPurchaseProduct, which buys the product, reloads the product list
 * and refreshes the pages.
 */
using System;
using System.Collections.Generic;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI {
    public class DailyMessageController : BELNEZA.Keystone.UI.WindowController {
        [SerializeField] private PrismShopScrollViewController _PrismShopView;
        [SerializeField] private DailyMessageBundleView _BundleView;
        [SerializeField] private EventMessageBundleView _MessageView;
        /// <summary>
        /// Holds one pip per page, in page order, so a page index is also a pip index.
        /// CreateToggles rebuilds it on each Refresh.
        /// </summary>
        private List<ToggleImageWidgetController> _toggleImageWidgets = new List<ToggleImageWidgetController>();
        [SerializeField] private Transform _togglePipsGroup;
        [SerializeField] private FreeProductDisplayController _FreeBronzeController;
        [SerializeField] private FreeProductDisplayController _FreeSilverController;
        [SerializeField] private GameObject[] _HideWhenSingleItem;

        /// <summary>
        /// The current page. Valid values are 0 through _maxIndex, and _maxIndex itself is the
        /// prism shop page.
        /// </summary>
        private int _currentIndex = 0;
        /// <summary>
        /// Equals the number of kept specials, so it is also the index of the prism shop page at
        /// the end. A value of 0 means the shop page is the only page.
        /// </summary>
        private int _maxIndex = 0;
        /// <summary>
        /// Set while this window is not top-most, so Update can refresh once when it is top-most
        /// again.
        /// </summary>
        private bool _inStore = false;
        private List<Product> _specials = new List<Product>();

        protected override void Awake() {
            base.Awake();
            AudioManager.Instance.PlayFromAudioBank("ui_chain_drop");
        }

        protected override void Start() {
            base.Start();
            Refresh();
        }

        /// <summary>
        /// Refreshes only on the first frame after the window becomes top-most again. While it
        /// stays on top, nothing repeats.
        /// </summary>
        void Update() {
            if (TopMostWindow) {
                if (_inStore) {
                    _inStore = false;
                    Refresh();
                }
            } else {
                _inStore = true;
            }
        }
        
        public override void Refresh() {
            _specials = ProductsManager.Instance.GetSpecials(true);

            //Filter results.
            if (_specials != null && _specials.Count > 0) {
                // Walks backwards so RemoveAt does not shift entries that are still to be checked.
                // An ID containing "motd_" is always kept as a message page. Any other special
                // needs at least two featured items to stay.
                for(int i = _specials.Count - 1; i >=0; i--) {
                    if (_specials[i].ID.Contains("motd_")) {
                        continue;
                    }
                    else {
                        if (_specials[i].FeaturedItems.Count < 2) {
                            _specials.RemoveAt(i);
                        }
                    }
                }
            }

            //check if all items got filtered out
            if(_specials == null || _specials.Count == 0) {
                _currentIndex = 0;
                _maxIndex = 0;
            }
            else {
                // With 3 kept specials, _maxIndex is 3: pages 0 to 2 are specials and page 3 is
                // the prism shop.
                _maxIndex = _specials.Count;
                
                // Clamps an index left over from an earlier, longer list. The test is strict
                // because _maxIndex is itself a valid page.
                if (_currentIndex > _maxIndex) {
                    _currentIndex = _maxIndex;
                }
            }
            
            // The pips must exist before DisplayCurrent runs, because it lights the pip at
            // _currentIndex.
            CreateToggles();
            DisplayCurrent();
            _FreeBronzeController.Init(FreeProductDisplayController.Type.GACHA_BRONZE);
            _FreeSilverController.Init(FreeProductDisplayController.Type.GACHA_SILVER);
        }

        private void CreateToggles() {        
            //Clear any dupes
            for (int i = _toggleImageWidgets.Count - 1; i >= 0; i--) {
                Destroy(_toggleImageWidgets[i].gameObject);
                _toggleImageWidgets.RemoveAt(i);
            }
            
            // When there are no specials the shop is the only page, so every object in
            // _HideWhenSingleItem is hidden. Otherwise they are all shown.
            if (_maxIndex == 0) {
                for (int i = 0; i < _HideWhenSingleItem.Length; i++) {
                    _HideWhenSingleItem[i].gameObject.SetActive(false);
                }
            }
            else {
                for (int i = 0; i < _HideWhenSingleItem.Length; i++) {
                    _HideWhenSingleItem[i].gameObject.SetActive(true);
                }
            }
            
            //Create Pips
            for (int i = 0; i <= _maxIndex; i++) {

                GameObject pip = UIManager.LoadPrefab("UI/9.0_Store/PipGroup", true, true, AssetStorage.TEMPORARY);

                if (pip != null) {
                    pip.transform.SetParent(_togglePipsGroup, false);

                    ToggleImageWidgetController toggleImageWidgetController = pip.GetComponent<ToggleImageWidgetController>();
                    if (toggleImageWidgetController != null) {
                        _toggleImageWidgets.Add(toggleImageWidgetController);
                    }
                }
            }
        }

        /// <summary>
        /// Steps forward, wrapping from the shop page (_maxIndex) back to page 0.
        /// </summary>
        public void NextItem() {
            int newIndex = _currentIndex;

            if (_currentIndex + 1 > _maxIndex) {
                newIndex = 0;
            } else {
                newIndex++;
            }

            UpdateCurrentIndex(newIndex);
        }

        /// <summary>
        /// Steps back, wrapping from page 0 to the shop page.
        /// </summary>
        public void PreviousItem() {
            int newIndex = _currentIndex;

            if (_currentIndex - 1 < 0) {
                newIndex = _maxIndex;
            } else {
                newIndex--;
            }

            UpdateCurrentIndex(newIndex);
        }

        void UpdateCurrentIndex(int newIndex) {
            // Turns off the old pip before the index changes. DisplayCurrent then lights the new
            // one.
            _toggleImageWidgets[_currentIndex].Toggle(false);
            _currentIndex = newIndex;

            DisplayCurrent();
        }

        void DisplayCurrent() {
            _toggleImageWidgets[_currentIndex].Toggle(true);

            // Indexes below _maxIndex are specials. An ID containing "motd_" selects the message
            // view, and any other ID selects the bundle view. Both views receive OnPurchaseProduct
            // and Refresh as their callbacks.
            if (_currentIndex < _maxIndex) {
                if (_specials[_currentIndex].ID.Contains("motd_")) {
                    _MessageView.gameObject.SetActive(true);
                    _PrismShopView.gameObject.SetActive(false);
                    _BundleView.gameObject.SetActive(false);

                    _MessageView.Init(_specials[_currentIndex], OnPurchaseProduct, Refresh);
                }
                else {
                    if (_MessageView.gameObject.activeSelf) {
                        _MessageView.gameObject.SetActive(false);
                    }

                    if (_PrismShopView.gameObject.activeSelf) {
                        _PrismShopView.gameObject.SetActive(false);
                    }

                    if (!_BundleView.gameObject.activeSelf) {
                        _BundleView.gameObject.SetActive(true);
                    }

                    _BundleView.Init(_specials[_currentIndex], OnPurchaseProduct, Refresh);
                }
            } else {
                // Here the index equals _maxIndex, so only the prism shop view stays active and
                // its products are reloaded.
                if (_MessageView.gameObject.activeSelf) {
                    _MessageView.gameObject.SetActive(false);
                }

                if (!_PrismShopView.gameObject.activeSelf) {
                    _PrismShopView.gameObject.SetActive(true);
                }

                _PrismShopView.UpdateProducts();

                if (_BundleView.gameObject.activeSelf) {
                    _BundleView.gameObject.SetActive(false);
                }
            }
        }

        void OnPurchaseProduct(Product product) {
            // The purchase goes ahead if UserCanBuy accepts the product or if its CurrencyType is
            // 19. Otherwise the upsell branch below runs.
            if (ProductsManager.Instance.UserCanBuy(product) || product.CurrencyType == 19) {
                
                WindowsManager.ShowThrobber("default_throbber", true);
                
                // After the buy call answers, the product list is fetched again before any result
                // is shown.
                ProductsManager.Instance.BuyProduct(product, (ResponseError err, ProductDropWrapper droplist) => {
                    Action onPurchaseComplete = () => {
                        WindowsManager.HideThrobber("default_throbber", true);

                        //Check if we actually received our purchases, throw appropriate message:
                        if (droplist != null && droplist.Drops != null && droplist.Drops.Count > 0) {
                            bool hasHardCurrency = false;
                            bool hasSoftCurrency = false;

                            // Each flag is set if any featured item has that currency type. A
                            // product can set both flags, in which case both flying effects play.
                            if (product.FeaturedItems.Count > 0) {

                                if (product.FeaturedItems.Count > 1) {
                                    for (int i = 0; i < product.FeaturedItems.Count; i++) {
                                        if (product.FeaturedItems[i].ConsumableType() == BELNEZA.Client.Consumables.Types.HardCurrency) {
                                            hasHardCurrency = true;
                                        } else if (product.FeaturedItems[i].ConsumableType() == BELNEZA.Client.Consumables.Types.SoftCurrency) {
                                            hasSoftCurrency = true;
                                        }
                                    }
                                } else {
                                    switch(product.FeaturedItems[0].ConsumableType()) {
                                        case BELNEZA.Client.Consumables.Types.SoftCurrency: hasSoftCurrency = true; break;
                                        case BELNEZA.Client.Consumables.Types.HardCurrency: hasHardCurrency = true; break;
                                    }
                                }
                            }

                            var fxList = new List<FXFlyingType>();
                            if (hasHardCurrency) {
                                fxList.Add(FXFlyingType.EMERALDS);
                            }

                            if (hasSoftCurrency) {
                                fxList.Add(FXFlyingType.ESSENCE);
                            }

                            StoreUtilities.ShowPurchaseConfirmation(fxList);

                            GameEventsManager.Instance.BroadcastMessage("PRODUCT_PURCHASE_SUCCESSFUL");
                        } else {
                                GameEventsManager.Instance.BroadcastMessage("PRODUCT_PURCHASE_FAILED");

                                StoreUtilities.ShowPurchaseError();
                        }
                    };

                    WindowsManager.ShowThrobber("default_throbber", true);

                    // onPurchaseComplete runs only after the product list returns: it hides the
                    // throbber and shows the outcome. Refresh then rebuilds the pages from the
                    // updated data.
                    ProductsManager.Instance.GetProductsList((List<Product> products) => {
                        onPurchaseComplete();

                        Refresh();
                    });
                });
            } else {
                // If the product cannot be bought, opens the hard-currency upsell popup. Its
                // callback opens the store on the Vault filter.
                UpsellPopupController upsell = WindowsManager.Instance.OpenWindow(
                    "UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP).GetComponent<UpsellPopupController>();

                upsell.Init(UpsellPopupController.UpsellState.BuyHardCurrency, true, product, () =>
                {
                    StoreController storeWindow = WindowsManager.Instance.OpenWindow(
                        "UI/9.0_Store/9.2_Store", UILayer.POPUP).GetComponent<StoreController>();
                        
                    storeWindow.Init(StoreController.StoreFilter.Vault);
                });
            }
        }

        /// <summary>
        /// Opens the store window on the Prism filter. If that leaves this window no longer
        /// top-most, Update refreshes it once it is on top again.
        /// </summary>
        public void GoToStore() {
            StoreController storeWindow = WindowsManager.Instance.OpenWindow(
                "UI/9.0_Store/9.2_Store", UILayer.POPUP).GetComponent<StoreController>();
                        
            storeWindow.Init(StoreController.StoreFilter.Prism);
        }
    }
}
