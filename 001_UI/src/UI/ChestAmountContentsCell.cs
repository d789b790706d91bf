using TMPro;
using UnityEngine;

namespace UI {
    /// <summary>
    /// One row of a chest's drop summary: a currency range ("20-80" essence) or a count of cards
    /// of at least one rarity. Sibling of <see cref="ProductContentsCellController"/>.
    /// </summary>
    public class ChestAmountContentsCell : MonoBehaviour {

        public class Config {
            public string Amount;
            public string Title;
            /// <summary>-1 for currency rows, else the card rarity.</summary>
            public int Rarity;
            public BELNEZA.Client.Consumables.Types ConsumableType;
        }

        [SerializeField] AbilityRarityGem _RarityIcon;
        [SerializeField] GameObject _SoftCurrencyIcon;
        [SerializeField] GameObject _HardCurrencyIcon;
        [SerializeField] TextMeshProUGUI _TitleText;
        [SerializeField] TextMeshProUGUI _AmountText;

        /// <summary>
        /// Shows exactly one icon: the currency's for currency rows, the rarity gem for card rows.
        /// </summary>
        public void Init(Config config) {
            _TitleText.text = config.Title;
            _AmountText.text = config.Amount;

            bool soft = config.ConsumableType == BELNEZA.Client.Consumables.Types.SoftCurrency;
            bool hard = config.ConsumableType == BELNEZA.Client.Consumables.Types.HardCurrency;

            if (_SoftCurrencyIcon != null) {
                _SoftCurrencyIcon.SetActive(soft);
            }
            if (_HardCurrencyIcon != null) {
                _HardCurrencyIcon.SetActive(hard);
            }
            if (_RarityIcon != null) {
                bool showRarity = !soft && !hard && config.Rarity >= 0;
                _RarityIcon.gameObject.SetActive(showRarity);
                if (showRarity) {
                    _RarityIcon.Init(config.Rarity);
                }
            }
        }
    }
}
