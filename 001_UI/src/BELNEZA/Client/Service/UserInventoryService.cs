/*
 * Wraps the inventory HTTP endpoints for the client. Each method builds an optional request body
 * and sends it through the shared client held by ClientManager.Instance. It then reports back
 * through a callback, passing either the error with a null result, or a null error with the
 * unwrapped result. Responses arrive wrapped in OZResponseWrapper and are unwrapped before the
 * callback runs. The service keeps no state of its own, and the small classes at the end define
 * the request bodies and the potion response.
 */
using System;
using BELNEZA.Client.Model;
using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// User inventory service.
    /// </summary>
    public class UserInventoryService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BELNEZA.Client.Service.UserInventoryService"/> class.
        /// </summary>
        public UserInventoryService()
        {

        }

        /// <summary>
        /// Gets the inventory.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void GetInventory(Action<ResponseError, Inventory> callback)
        {
            // Issues a GET to /inventory with no body; the expected type is the wrapper, not
            // Inventory itself.
            ClientManager.Instance.Client.At("/inventory").Get<OZResponseWrapper<Inventory>>((err, res) => {
                if (err != null)
                {
                    // Reports the error with a null result, then returns so the success path,
                    // which reads res.result, does not run.
                    callback(err, null);
                    return;
                }
                // Unwraps the result from the response wrapper so the caller receives only the
                // Inventory.
                callback(null, res.result);
            });
        }

        /// <summary>
        /// Sells the item.
        /// </summary>
        /// <param name="itemId">Item identifier.</param>
        /// <param name="quantity">Quantity.</param>
        /// <param name="callback">Callback.</param>
        public void SellItem(string itemId, int quantity, Action<ResponseError, Inventory> callback)
        {
            // The quantity is passed through as given; no check is made here for zero or negative
            // values.
            SellItemRequest req = new SellItemRequest();

            req.item_id = itemId;
            req.qty = quantity;

            // Posts to /inventory/sell and expects the updated Inventory back, the same result
            // type as GetInventory.
            ClientManager.Instance.Client.At("/inventory/sell").Body(req).Post<OZResponseWrapper<Inventory>> ((err, res) => {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }
                callback(null, res.result);
            });
        }

        /// <summary>
        /// Crafts the gem.
        /// </summary>
        /// <param name="gemId">Gem identifier.</param>
        /// <param name="quantity">Quantity.</param>
        /// <param name="callback">Callback.</param>
        public void CraftGem(string gemId, int quantity, Action<ResponseError, Inventory> callback)
        {
            CraftGemRequest req = new CraftGemRequest();

            req.gem_id = gemId;
            req.qty = quantity;

            // Follows the same flow as SellItem but posts to /inventory/gem/craft with gem_id and
            // qty.
            ClientManager.Instance.Client.At("/inventory/gem/craft").Body(req).Post<OZResponseWrapper<Inventory>> ((err, res) => {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }
                callback(null, res.result);
            });
        }

        /// <summary>
        /// Uses the potion.
        /// </summary>
        /// <param name="potionId">Potion identifier.</param>
        /// <param name="targetId">Target identifier.</param>
        /// <param name="callback">Callback.</param>
        public void UsePotion(string potionId, string targetId, Action<ResponseError, UsePotionResponse> callback)
        {
            UsePotionRequest req = new UsePotionRequest();
            req.potion_id = potionId;
            req.target_id = targetId;

            // Unlike the other methods, the result is a UsePotionResponse, whose Inventory field
            // holds the inventory from the key inventory.
            ClientManager.Instance.Client.At("/inventory/potion/use").Body(req).Post<OZResponseWrapper<UsePotionResponse>>((err, res) =>
            {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }
                callback(null, res.result);
            });
        }
    }

    /// <summary>
    /// Body for SellItem; its fields carry no JsonProperty attributes, unlike the message classes.
    /// </summary>
    public class SellItemRequest
    {
        public string item_id;
        public int qty;
    }

    public class CraftGemRequest
    {
        public string gem_id;
        public int qty;
    }

    public class UsePotionRequest
    {
        public string potion_id;
        public string target_id;
    }

    /// <summary>
    /// Result type for UsePotion; it wraps the Inventory under the JSON key inventory.
    /// </summary>
    public class UsePotionResponse
    {
        [JsonProperty("inventory")]
        public Inventory Inventory;
    }
}
