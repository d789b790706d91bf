/*
 * Base popup for the upsell flow; the controller also uses it directly as the go-to-store popup.
 * Init stores the controller, state, currency and missing amount, then calls the virtual
 * SetUpPopup, which subclasses replace to fill their own texts. The main button hides the popup
 * and then runs the completion callback.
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
    public class UpsellPopup : MonoBehaviour
    {
        #region UI Properties
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI DialogueText;
        public GameObject Button;
        public TextMeshProUGUI ButtonText;
        #endregion

        #region Protected Properties
        protected UpsellPopupController.UpsellState _currentState;
        protected System.Action _onCompleteCallback;
        protected Consumables.Types _currencyMissing;
        protected int _amountMissing;
        protected UpsellPopupController _controller;
        #endregion
        #region Public Methods
        public virtual void Init(UpsellPopupController controller, UpsellPopupController.UpsellState currentState, Consumables.Types currencyType, int amountMissing, System.Action onComplete = null)
        {
            _controller = controller;
            _currentState = currentState;
            _currencyMissing = currencyType;
            _amountMissing = amountMissing;

            // A null onComplete keeps any callback stored by an earlier Init instead of clearing
            // it.
            if (onComplete != null)
            {
                _onCompleteCallback = onComplete;
            }
            SetUpPopup();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// The base only fills texts for BuyHardCurrency. Other states leave the texts as set in
        /// the prefab.
        /// </summary>
        protected virtual void SetUpPopup()
        {
            switch (_currentState)
            {
                case UpsellPopupController.UpsellState.BuyHardCurrency:

                    InitGoToStore();
                    break;

            }

        }

        #endregion

        private void InitGoToStore()
        {
            _currentState = UpsellPopupController.UpsellState.BuyHardCurrency;
            if (TitleText != null)
            {
                TitleText.text = LocalizationManager.Instance.Localize("ID_0_1_UPSELL_CURRENCY");
            }

            if (DialogueText != null)
            {
                DialogueText.text = LocalizationManager.Instance.Localize("ID_0_1_UPSELL_CURRENCY_DESCRIPTION");

            }

           
        }
       

        #region UI Events
        /// <summary>
        /// Exit runs first, so the popup is already inactive when the callback runs. For the
        /// go-to-store popup, the callback is the controller's OnStoreButtonClick.
        /// </summary>
        public void OnMainButtonClick()
        {
            Exit();
           

            if (_onCompleteCallback != null)
            {
                _onCompleteCallback.Invoke();
            }
        }

        /// <summary>
        /// The base only deactivates this GameObject; the controller's window stays open.
        /// </summary>
        public virtual void Exit()
        {
            
            this.gameObject.SetActive(false);


        }
        #endregion
    }
}
