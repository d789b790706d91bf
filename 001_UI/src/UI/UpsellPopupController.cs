/*
 * Window that picks which upsell popup to show when the player lacks currency. Both Init overloads
 * record the state, the completion callback and whether the store is already open, and show the
 * premium balance. Each then either opens the currency upsell popup with the computed shortfall or
 * switches to the go-to-store popup. The popups call back into ShowGoToStore, UpsellComplete and
 * OnStoreButtonClick; the last two close the window.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone;
using UnityEngine.Events;
using Doozy.Engine;
using Doozy.Engine.UI;
using TMPro;

namespace UI
{
    public class UpsellPopupController : WindowController
    {
        #region States
        /// <summary>
        /// UseOtherCurrency offers to pay the shortfall in hard currency; BuyHardCurrency sends the
        /// player to the store.
        /// </summary>
        public enum UpsellState
        {
            UseOtherCurrency,
            BuyHardCurrency
        }
       

        #endregion

        #region Public Properties
        public UpsellPopup GoToStorePopup;
        public UpsellCurrencyPopup UpsellPopup;
        public TextMeshProUGUI EmeraldsAmount;
        #endregion

        #region Private Properties
        private UpsellState _currentState = UpsellState.UseOtherCurrency;
        private Product _incomingProduct;
        private System.Action _onCompleteCallback;
        /// <summary>
        /// True when the window was opened from the store. The store button then reuses the open
        /// store instead of opening a new one.
        /// </summary>
        private bool _inStore = false;
        #endregion
        #region Unity Methods
        protected virtual void Start()
        {
            base.Start();
        }

        #endregion
        #region Public Methods
        public void Init(UpsellState upsellState, bool inStore, int cost, System.Action onComplete = null)
        {
            _currentState = upsellState;
            _onCompleteCallback = onComplete;
            _inStore = inStore;
            if (EmeraldsAmount != null)
            {
                EmeraldsAmount.text = ClientManager.Instance.UserStat.TotalPremiumCurrency.ToString();
            }
            switch (_currentState)
            {
                case UpsellState.UseOtherCurrency:
                    UpsellPopup.gameObject.SetActive(true);
                    // The shortfall is the absolute difference between the soft balance and the
                    // cost, so 300 held against a cost of 500 gives 200.
                    var missing = Mathf.Abs((int)(ClientManager.Instance.UserStat.SoftCurrency - cost));
                    Consumables.Types type = Consumables.Types.SoftCurrency;
                    UpsellPopup.Init(this, upsellState, type, missing, onComplete);
                    break;
                case UpsellState.BuyHardCurrency:
                    this.ShowGoToStore();
                    break;
            }

        }

        public void Init(UpsellState upsellState, bool inStore, Product product, System.Action onComplete = null)
        {
            _incomingProduct = product;
            _currentState = upsellState;
            _onCompleteCallback = onComplete;
            _inStore = inStore;

            if (EmeraldsAmount != null)
            {
                EmeraldsAmount.text = ClientManager.Instance.UserStat.TotalPremiumCurrency.ToString();
            }
            switch (_currentState)
            {
                case UpsellState.UseOtherCurrency:
                    UpsellPopup.gameObject.SetActive(true);
                    // Same calculation with the product price cast to int. The currency type
                    // passed on comes from the product.
                    var missing = Mathf.Abs((int)(ClientManager.Instance.UserStat.SoftCurrency - (int)_incomingProduct.Price));
                    Consumables.Types type = (Consumables.Types)product.CurrencyType;
                    UpsellPopup.Init(this, upsellState, type, missing, onComplete);
                    break;
                case UpsellState.BuyHardCurrency:
                    this.ShowGoToStore();
                    break;
            }
        }

        public void ShowGoToStore()
        {

            _currentState = UpsellState.BuyHardCurrency;
            // The go-to-store popup gets hard currency, a zero amount and OnStoreButtonClick as
            // its completion, so its main button leads to the store. Init runs before activation,
            // so the texts are set before the popup shows.
            GoToStorePopup.Init(this, _currentState, Consumables.Types.HardCurrency, 0, OnStoreButtonClick);
            GoToStorePopup.gameObject.SetActive(true);
        }
        #endregion

        #region UI Events
        public void OnStoreButtonClick()
        {
            // The throbber is shown and hidden within this one call.
            WindowsManager.ShowThrobber("default_throbber", true);

            if (!_inStore)
            {
                AudioManager.Instance.PlayFromAudioBank("hub_store");
                // Opened as a popup-layer window and set to the Vault filter.
                StoreController controller = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.2_Store", UILayer.POPUP).GetComponent<StoreController>();

                controller.Init(StoreController.StoreFilter.Vault);

            }
            else
            {
                // Reuses whichever StoreController FindObjectOfType returns. If none is found, no
                // store is changed, but this window still closes.
                StoreController controller = FindObjectOfType<StoreController>();
                if (controller != null)
                {
                   
                    controller.Init(StoreController.StoreFilter.Vault);

                }
            }
            Close();
            WindowsManager.HideThrobber("default_throbber", true);
        }

        /// <summary>
        /// The currency popup calls this after a successful purchase. It runs the original callback
        /// before closing.
        /// </summary>
        public void UpsellComplete()
        {
            if (_onCompleteCallback != null)
            {
                _onCompleteCallback.Invoke();
            }
            Close();
        }

        /// <summary>
        /// Hides the base Close with new and only forwards to it, so calls made through a
        /// WindowController reference go straight to the base.
        /// </summary>
        public new void Close()
        {
            base.Close();
        }
        #endregion
    }
}
