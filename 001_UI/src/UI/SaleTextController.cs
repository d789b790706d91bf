/*
 * Shows a single text normally; when a sale text is given, it switches to a sale view that holds
 * both the original text and the sale text.
 */
using TMPro;
using UnityEngine;

namespace UI {
    /// <summary>
    /// Info widget for showing regular items with ability to convert to a sales widget.
    /// </summary>
    public class SaleTextController : MonoBehaviour {

        public TextMeshProUGUI DefaultText;
        public GameObject OnSaleObject;
        public TextMeshProUGUI OriginalText;
        public TextMeshProUGUI SaleText;

        public void SetText(string originalText, string saleText = "") {
            
            bool onSale = !string.IsNullOrEmpty(saleText);

            DefaultText.gameObject.SetActive(! onSale);
            OnSaleObject.SetActive(onSale);

            if (onSale) {
                OriginalText.text = originalText;
                SaleText.text = saleText;
            }
            else {
                DefaultText.text = originalText;
            }
        }

        /// <summary>
        /// Sets both views to the same state, so this shows or hides the whole widget rather than
        /// choosing between the two views.
        /// </summary>
        public void Toggle(bool on) {
            DefaultText.gameObject.SetActive(on);
            OnSaleObject.SetActive(on);
        }
    }
}
