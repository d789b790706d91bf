/*
 * Switches a card popup's button area between three exclusive layouts: a pair of upgrade buttons,
 * a pair of buy buttons with a sale tag, or one buy button. Each Show method first hides the other
 * groups and then fills the visible group's labels from caller-supplied text, so only the last
 * call's layout stays visible. Groups and text labels are null-checked before use, so a missing
 * inspector link just skips that part.
 */
using UnityEngine;
using TMPro;
using BELNEZA.Client;

namespace UI 
{
    public class CardPopupButtonsController : MonoBehaviour
    {
        [SerializeField]
        private GameObject _UpgradeButtonsGroup = null;

        [SerializeField]
        private GameObject _BuyButtonsGroup = null;

        [SerializeField]
        private ButtonView _UpgradeMultiButton = null;

        [SerializeField]
        private ButtonView _UpgradeOnceButton = null;

        [SerializeField]
        private ButtonView _BuyMultiButton = null;

        [SerializeField]
        private ButtonView _BuyOnceButton = null;

        [SerializeField]
        private GameObject _SingleBuyButton = null;

        [SerializeField]
        private TextMeshProUGUI _SingleBuyButtonText = null;

        [SerializeField]
        private TextMeshProUGUI _BuyMultiSaleTagText = null;

        /// <summary>
        /// The first config fills the multi-upgrade button and the second the single-upgrade
        /// button, top and bottom text each.
        /// </summary>
        public void ShowMultiUpgrade(ButtonConfig upgradeMultiConfig, ButtonConfig upgradeOnceConfig)
        {
            ToggleObject(_SingleBuyButton, false);
            ToggleObject(_BuyButtonsGroup, false);
            ToggleObject(_UpgradeButtonsGroup, true);

            if (_UpgradeMultiButton.TopText != null)
            {
                _UpgradeMultiButton.TopText.text = upgradeMultiConfig.topText;
            }

            if (_UpgradeMultiButton.BotText != null)
            {
                _UpgradeMultiButton.BotText.text = upgradeMultiConfig.botText;
            }

            if (_UpgradeOnceButton.TopText != null)
            {
                _UpgradeOnceButton.TopText.text = upgradeOnceConfig.topText;
            }

            if (_UpgradeOnceButton.BotText != null)
            {
                _UpgradeOnceButton.BotText.text = upgradeOnceConfig.botText;
            }
        }

        public void ShowMultiBuy(ButtonConfig buyMultiConfig, ButtonConfig buyOnceConfig)
        {
            ToggleObject(_SingleBuyButton, false);
            ToggleObject(_BuyButtonsGroup, true);
            ToggleObject(_UpgradeButtonsGroup, false);

            // The sale tag text comes from a localized format filled with the prism-shop
            // buy-multiple discount from game data, not from the configs.
            if (_BuyMultiSaleTagText != null)
            {
                _BuyMultiSaleTagText.text = string.Format(LocalizationManager.Instance.Localize("ID_PRODUCT_SALE_MINUS_PERCENT_FORMAT"), GamedataManager.Instance.Gamedata.Constants.GetPrismShopBuyMultipleDiscount());
            }

            if (_BuyMultiButton.TopText != null)
            {
                _BuyMultiButton.TopText.text = buyMultiConfig.topText;
            }

            if (_BuyMultiButton.BotText != null)
            {
                _BuyMultiButton.BotText.text = buyMultiConfig.botText;
            }

            if (_BuyOnceButton.TopText != null)
            {
                _BuyOnceButton.TopText.text = buyOnceConfig.topText;
            }

            if (_BuyOnceButton.BotText != null)
            {
                _BuyOnceButton.BotText.text = buyOnceConfig.botText;
            }
        }

        /// <summary>
        /// The single button's text is one plain string rather than a ButtonConfig.
        /// </summary>
        public void ShowSingleBuy(string buttonText)
        {
            ToggleObject(_BuyButtonsGroup, false);
            ToggleObject(_UpgradeButtonsGroup, false);

            ToggleObject(_SingleBuyButton, true);

            if (_SingleBuyButtonText != null)
            {
                _SingleBuyButtonText.text = buttonText;
            }
        }

        /// <summary>
        /// Treats an unassigned object as nothing to toggle, which lets prefabs omit any of the
        /// groups.
        /// </summary>
        private void ToggleObject(GameObject obj, bool active)
        {
            if (obj != null)
            {
                obj.SetActive(active);
            }
        }

        /// <summary>
        /// Serializable so both text references of each button can be linked in the inspector.
        /// </summary>
        [System.Serializable]
        public class ButtonView
        {
            public TextMeshProUGUI TopText;

            public TextMeshProUGUI BotText;
        }

        /// <summary>
        /// Not serializable: a plain holder the caller fills per call to pass label strings.
        /// </summary>
        public class ButtonConfig
        {
            public string topText;

            public string botText;
        }
    }
}
