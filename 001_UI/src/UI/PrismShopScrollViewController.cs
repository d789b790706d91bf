/*
 * Fills a scroll view with prism shop items, one daily-widget cell per product. UpdateProducts
 * pulls the current shop from ProductsManager and closes an ability popup whose product is gone.
 * It then either shows an error and stops when there are no products, or marks the view dirty and
 * clears every true prism-shop notification flag. Purchases from a cell go through StoreUtilities
 * and call UpdateProducts again when they complete.
 */
using UnityEngine;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;

namespace UI
{
    public class PrismShopScrollViewController : MonoBehaviour, IScrollViewDelegate
    {

        [SerializeField]
        private ScrollView ScrollView;

        private PrismShop _prismShop;

        private void Awake()
        {
            // Set in Awake so the scroll view has its delegate before any update marks it dirty.
            ScrollView.Delegate = this;
        }

        public void UpdateProducts()
        {
            // An open ability popup is closed when no item of the current shop has its id. When
            // the shop is missing, any open popup closes.
            PrismShop newShop = ProductsManager.Instance.PrismShop;
            if (StoreUtilities.OpenAbilityPopup != null)
            {
                if(newShop == null || newShop.Products == null || !newShop.Products.Exists(p => p.GetID() == StoreUtilities.OpenAbilityPopup.GetProductId()))
                {
                    StoreUtilities.OpenAbilityPopup.Close();
                    StoreUtilities.OpenAbilityPopup = null;
                }
            }

            // Stored before the emptiness check, so after a failed update _prismShop holds the
            // null or empty shop that CellCount will read.
            _prismShop = newShop;
            if (_prismShop == null || _prismShop.Products == null || _prismShop.Products.Count == 0)
            {
                ClientErrorManager.ShowErrorMessage("ID_ERROR_PROCESSING_REQUEST");
                return;
            }
            
            ScrollView.SetDirty();
            // Reset the notification state so the ... is no longer showing
            Dictionary<string, object> notifications = NotificationsManager.Instance.GetNotificationsForType(NotificationType.PRISM_SHOP);
            // Keys are collected first, so the store calls run only after enumeration of the
            // notification dictionary ends.
            List<string> cardsToReset = new List<string>();
            foreach (string cardKey in notifications.Keys)
            {
                // Only entries holding boolean true are reset; other values are left as they are.
                if (notifications[cardKey] is bool && (bool)notifications[cardKey] == true)
                {
                    cardsToReset.Add(cardKey);
                }
            }
            
            foreach (var cardKey in cardsToReset)
            {
                NotificationsManager.Instance.StoreNewNotification(NotificationType.PRISM_SHOP, cardKey, false);
            }
        }

        private void OnPurchasePrism(PrismShopItem product)
        {
            // Once the purchase flow finishes, the shop is reloaded, which also rechecks any open
            // ability popup.
            StoreUtilities.OnPurchasePrism(product, false, () =>
            {
                UpdateProducts();
            });
        }
        private void OnPurchasePrismMultiple(PrismShopItem product)
        {
            StoreUtilities.OnPurchaseMultiplePrism(product, false, () =>
            {
                UpdateProducts();
            });
        }

        #region IScrollViewDelegate Members

        public int CellCount()
        {
            return _prismShop.Products.Count;
        }

        public string GetCellPath(int index)
        {
            // Every cell uses the same prefab regardless of index.
            return ("UI/9.0_Store/StoreDailyWidget");
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            PrismWidgetController widget = cell.GetComponent<PrismWidgetController>();
            widget.Init(_prismShop.Products[index], OnPurchasePrism, OnPurchasePrismMultiple);
        }

        #endregion
    }
}
