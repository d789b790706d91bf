/*
 * Offers to cover a shortfall in another currency by spending hard currency. SetUpPopup fills the
 * title, a description with the missing amount, and a button label with the hard currency cost.
 * The buy button either buys the missing amount through the products manager and reports success
 * to the controller, or, when the premium balance is too low, has the controller show the
 * go-to-store popup and then hides itself.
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
    public class UpsellCurrencyPopup : UpsellPopup
    {
        #region Overrides
        protected override void SetUpPopup()
        {
            if (TitleText != null)
            {
                TitleText.text = LocalizationManager.Instance.Localize("ID_0_1_UPSELL_ESSENCE");
            }

            if (DialogueText != null)
            {
                var currencyIcon = string.Empty;
                // Only soft currency gets an inline sprite tag, index 0 of the "currency" sprite
                // asset. Other types leave that placeholder empty.
                switch (_currencyMissing)
                {
                    case Consumables.Types.SoftCurrency:
                        currencyIcon = string.Format("<sprite=\"currency\" index={0}>",0);
                        break;
               
                }

                DialogueText.text = string.Format(LocalizationManager.Instance.Localize("ID_0_1_UPSELL_ESSENCE_DESCRIPTION"), currencyIcon,_amountMissing);
            }

            if (ButtonText != null)
            {
                var hardCurrencyIcon = string.Format("<sprite=\"currency\" index={0}>", 2);
                var confirmPhrase = LocalizationManager.Instance.Localize("ID_BUTTON_USE");
                ButtonText.text = string.Format("{0} {1} {2}", confirmPhrase, hardCurrencyIcon, ConvertToHardCurrency(_currencyMissing, _amountMissing));
            }
        }
        #endregion

        #region Private
        private int ConvertToHardCurrency(Consumables.Types type, int amount)
        {
            
            // Divides in floating point and rounds up, so 250 missing at a rate of 100 costs 3.
            // The type argument is not used.
            var hardConversion = Mathf.CeilToInt((float)amount / (float)GamedataManager.Instance.Gamedata.Constants.GetGemToEssencesConversionRate());
            return hardConversion;
        }

        private void BuyMissingCurrency()
        {
            var amountNeeded = ConvertToHardCurrency(_currencyMissing, _amountMissing);
            if (ClientManager.Instance.UserStat.TotalPremiumCurrency >= amountNeeded)
            {
                WindowsManager.ShowThrobber("default_throbber", true);
                // The throbber hides on any result, but only a null error completes the upsell. On
                // an error the popup stays open.
                ProductsManager.Instance.PurchaseEssence(_amountMissing, (err) =>
                {
                    WindowsManager.HideThrobber("default_throbber", true);
                    if (err == null)
                    {
                        _controller.UpsellComplete();
                    }
                });
            }
            else
            {
                // The controller shows the store popup first, and then this popup deactivates
                // itself.
                _controller.ShowGoToStore();
                Exit();
            }
           
        }
        #endregion

        #region UI Events
        public void OnBuyWithHardCurrencyButton()
        {
            BuyMissingCurrency();

           
        }

        #endregion
    }
}
