/*
 * Fills a scroll-view card from a treasure config: icon, localized name and description, and an
 * amount label. The config is kept so OnClickCard can open the item view popup. It passes either
 * the bare treasure with extras hidden plus the current quantity visibility, or the whole config
 * with this widget. ShowQuantity and IsQuantityVisible both use AmountObject, so what the popup is
 * told follows the visibility that was last set.
 */
using static BELNEZA.Client.Consumables;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Shows a summary of a reward "bundle"
    /// </summary>
    public class TreasureSummaryWidgetController : ScrollViewCell
    {
        public Image Icon;
        public TMPro.TextMeshProUGUI Name;
        public TMPro.TextMeshProUGUI Description;
        public GameObject AmountObject;
        public TMPro.TextMeshProUGUI Amount;
        public Button Button;

        /// <summary>
        /// When true, OnClickCard opens the item view in its reduced form instead of passing the
        /// full config.
        /// </summary>
        internal bool PopupHideExtras = false;

        private TreasureSummaryController.TreasureConfig _treasure;

        public void Init(TreasureSummaryController.TreasureConfig treasure)
        {
            _treasure = treasure;

            Icon.sprite = UIManager.LoadSprite(treasure.Treasure.GetIcon());
            Name.text = treasure.Treasure.GetLocalizedName();
            Description.text = treasure.Treasure.GetLocalizedDescription();

            // The amount is filled only when both the container and the label are assigned.
            // Whether it shows is left to ShowQuantity.
            if (AmountObject != null && Amount != null)
            {
                // show team xp and currency types with xp letters
                if (treasure.Treasure.ConsumableType() == Types.TeamXP)
                {
                    // Team XP reads, for example, 250xp. Every other type reads x250.
                    Amount.text = treasure.Treasure.GetQuantity() + "xp";
                }
                else
                {
                    Amount.text = "x" + treasure.Treasure.GetQuantity();
                }
            }
        }

        /// <summary>
        /// <para>Used to turn on/off the quantity display of an individual widget for when a summary has both</para>
        /// <para>quantity views and non-quantity views mixed</para>
        /// </summary>
        /// <param name="active"></param>
        public void ShowQuantity(bool active)
        {
            if (AmountObject != null)
            {
                AmountObject.SetActive(active);
            }
        }

        public bool IsQuantityVisible()
        {
            // Reports false when no AmountObject is assigned. activeSelf reflects only this
            // object's own flag, not its parents'.
            bool quantityActive = false;
            if (AmountObject != null)
            {
                quantityActive = AmountObject.activeSelf;
            }

            return quantityActive;
        }

        public void SetSmallDescriptionText()
        {
            Description.fontSizeMax = 10;
        }

        public void SetInteractable(bool interactable)
        {
            if (Button != null)
            {
                Button.interactable = interactable;
            }
        }

        public void OnClickCard()
        {
            // The result of OpenWindow is cast to GameObject. If that gives null, the click does
            // nothing.
            var item = WindowsManager.Instance.OpenWindow("UI/0.0_Global/0.4.2_ItemView", UILayer.POPUP) as GameObject;
            if (item != null)
            {
                var itemController = item.GetComponent<ItemViewController>();
                
                if (PopupHideExtras)
                {
                    itemController.Init(_treasure.Treasure, true, IsQuantityVisible());
                }
                else
                {
                    itemController.Init(_treasure, this);
                }
            }
        }
    }
}
