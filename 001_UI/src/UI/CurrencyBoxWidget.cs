/*
 * Shows a currency icon next to an amount. ShowCurrency takes the amount as ready-made text.
 * ShowUserCurrency reads the player's current balance for the given type from the client manager's
 * user stats. Both pick the icon the same way and load it as a sprite from the UI bundle, and both
 * skip the icon or text field when it is unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static BELNEZA.AssetManager;
using BELNEZA.Client;

namespace UI
{
    public class CurrencyBoxWidget : MonoBehaviour
    {
        #region UI Properties
        public Image CurrencyIcon;
        public TextMeshProUGUI CurrencyAmount;
        #endregion

        #region Public Methods
        public void ShowCurrency(Consumables.Types currencyType, string amount)
        {
            string currencyIcon = string.Empty;
            // Types without their own case fall back to the hard currency icon.
            switch (currencyType)
            {
                case Consumables.Types.SoftCurrency:
                    currencyIcon = "UI/CommonIcons/Currency/icon_sc";
                    break;
                case Consumables.Types.HardCurrency:
                    currencyIcon = "UI/CommonIcons/Currency/icon_hc";
                    break;
                case Consumables.Types.PrismCurrency:
                    currencyIcon = "UI/CommonIcons/Currency/icon_pc";
                    break;
                default:
                    currencyIcon = "UI/CommonIcons/Currency/icon_hc";
                    break;
            }

            if (CurrencyIcon != null)
            {
                // LoadSprite returns null when the prefab or its Image is missing, which leaves
                // the icon without a sprite instead of failing here.
                CurrencyIcon.sprite = UIManager.LoadSprite(currencyIcon, false, AssetStorage.TEMPORARY);
            }

            if (CurrencyAmount != null)
            {
                CurrencyAmount.text = amount;
            }
        }

        public void ShowUserCurrency(Consumables.Types currencyType)
        {
            string currencyIcon = string.Empty;
            string amount = string.Empty;
            switch (currencyType)
            {
                case Consumables.Types.SoftCurrency:
                    currencyIcon = "UI/CommonIcons/Currency/icon_sc";
                    amount = ClientManager.Instance.UserStat.SoftCurrency.ToString();
                    break;
                case Consumables.Types.HardCurrency:
                    currencyIcon = "UI/CommonIcons/Currency/icon_hc";
                    // Hard currency shows TotalPremiumCurrency, the same total the default case
                    // uses. Any other type therefore shows the premium balance with the hard
                    // currency icon.
                    var totalHardCurrencies = ClientManager.Instance.UserStat.TotalPremiumCurrency;
                    amount = totalHardCurrencies.ToString();
                    break;
                case Consumables.Types.PrismCurrency:
                    currencyIcon = "UI/CommonIcons/Currency/icon_pc";
                    amount = ClientManager.Instance.UserStat.PrismCurrency.ToString();
                    break;
                default:
                    currencyIcon = "UI/CommonIcons/Currency/icon_hc";
                    amount = ClientManager.Instance.UserStat.TotalPremiumCurrency.ToString();
                    break;
            }

            if (CurrencyIcon != null)
            {
                CurrencyIcon.sprite = UIManager.LoadSprite(currencyIcon, false, AssetStorage.TEMPORARY);
            }

            if (CurrencyAmount != null)
            {
                CurrencyAmount.text = amount;
            }
        }
        #endregion
    }
}
