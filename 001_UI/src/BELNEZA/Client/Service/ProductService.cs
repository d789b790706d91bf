using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;
using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Store products, purchases, chests, subscriptions and the prism shop. Everything bought is
    /// granted by the server: a real-money product is paid for with the store's receipt, which the
    /// server validates before it grants anything, and the drops it answers with are what the
    /// caller hands on to the client.
    /// </summary>
    public class ProductService
    {
        public ProductService()
        {

        }

        public void List(Action<ResponseError, List<Product>> callback)
        {
            ClientManager.Instance.Client.At("/products").Get<OZResponseWrapper<ProductWrapper>>((err, res) =>
            {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }
                callback(null, res.result != null ? res.result.Products : null);
            });
        }

        /// <summary>
        /// The products and the current prism shop in one answer, for the store screen.
        /// </summary>
        public void GetProductsAndPrismShop(Action<ResponseError, StoreResponse> callback)
        {
            ClientManager.Instance.Client.At("/products/store").Get<OZResponseWrapper<StoreResponse>>((err, res) =>
            {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }
                callback(null, res.result);
            });
        }

        /// <summary>
        /// Buys a product with its currency, with the player's free tokens for it, or, for a
        /// real-money product, with the store receipt of the payment.
        /// </summary>
        public void Buy(string productId, bool useFreeTokens, string receipt, Action<ResponseError, ProductDropWrapper> callback)
        {
            BuyProductRequest req = new BuyProductRequest();
            req.product_id = productId;
            req.use_free_tokens = useFreeTokens;
            req.receipt = receipt;
            PostForDrops("/product/buy", req, callback);
        }

        /// <summary>
        /// Opens a PVP chest whose unlock timer still runs, paying to skip the rest of it.
        /// </summary>
        public void BuyPVPChestWithTimer(string productId, Action<ResponseError, ProductDropWrapper> callback)
        {
            BuyProductRequest req = new BuyProductRequest();
            req.product_id = productId;
            PostForDrops("/product/pvpchest/buy", req, callback);
        }

        /// <summary>
        /// Starts the unlock timer of the PVP chest made from that recipe.
        /// </summary>
        public void StartPVPChestTimer(string recipeId, string productId, Action<ResponseError> callback)
        {
            PVPChestTimerRequest req = new PVPChestTimerRequest();
            req.recipe_id = recipeId;
            req.product_id = productId;
            ClientManager.Instance.Client.At("/product/pvpchest/timer").Body(req).Post<OZResponseWrapper<ProductDropWrapper>>((err, res) =>
            {
                callback(err);
            });
        }

        public void ClaimStarChest(Action<ResponseError, ProductDropWrapper> callback)
        {
            PostForDrops("/product/starchest/claim", new Dictionary<string, object>(), callback);
        }

        /// <summary>
        /// Claims today's share of a subscription product.
        /// </summary>
        public void ClaimSubscription(string productId, Action<ResponseError, ProductDropWrapper> callback)
        {
            BuyProductRequest req = new BuyProductRequest();
            req.product_id = productId;
            PostForDrops("/product/subscription/claim", req, callback);
        }

        /// <summary>
        /// Whether the ad network has confirmed the rewarded video to the server; an error means
        /// not yet. The caller polls, so its errors stay silent.
        /// </summary>
        public void IsFyberRewardsReady(string productId, Action<ResponseError> callback)
        {
            CheckRewardsReady("/product/fyber/ready", productId, callback);
        }

        public void IsTapdaqRewardsReady(string productId, Action<ResponseError> callback)
        {
            CheckRewardsReady("/product/tapdaq/ready", productId, callback);
        }

        public void GetPrismShop(Action<ResponseError, PrismShop> callback)
        {
            ClientManager.Instance.Client.At("/prismshop").Get<OZResponseWrapper<PrismShop>>((err, res) =>
            {
                PrismShopCallback(err, res, callback);
            });
        }

        /// <summary>
        /// Pays the shop's RefreshPrice for a new rotation.
        /// </summary>
        public void PayToRefreshPrismShop(Action<ResponseError, PrismShop> callback)
        {
            ClientManager.Instance.Client.At("/prismshop/refresh").Post<OZResponseWrapper<PrismShop>>((err, res) =>
            {
                PrismShopCallback(err, res, callback);
            });
        }

        public void BuyPrismShopItem(PrismShopItem item, Action<ResponseError, PrismShop> callback)
        {
            BuyPrismShopItem("/prismshop/buy", item, callback);
        }

        /// <summary>
        /// Buys the offer's multiple bundle at its PriceMulti.
        /// </summary>
        public void BuyMultiplePrismShopItems(PrismShopItem item, Action<ResponseError, PrismShop> callback)
        {
            BuyPrismShopItem("/prismshop/buy-multiple", item, callback);
        }

        /// <summary>
        /// Buys the missing essence with premium currency at the game data's conversion rate.
        /// </summary>
        public void PurchaseEssence(int quantity, Action<ResponseError> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["qty"] = quantity;
            ClientManager.Instance.Client.At("/product/essence/buy").Body(body).Post<OZResponseWrapper<ProductDropWrapper>>((err, res) =>
            {
                callback(err);
            });
        }

        private void PostForDrops(string path, object body, Action<ResponseError, ProductDropWrapper> callback)
        {
            ClientManager.Instance.Client.At(path).Body(body).Post<OZResponseWrapper<ProductDropWrapper>>((err, res) =>
            {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }
                callback(null, res.result);
            });
        }

        private void CheckRewardsReady(string path, string productId, Action<ResponseError> callback)
        {
            BuyProductRequest req = new BuyProductRequest();
            req.product_id = productId;
            ClientManager.Instance.Client.At(path).Background().Body(req).Post<OZResponseWrapper<ProductDropWrapper>>((err, res) =>
            {
                callback(err);
            });
        }

        private void BuyPrismShopItem(string path, PrismShopItem item, Action<ResponseError, PrismShop> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["uid"] = item.ID;
            ClientManager.Instance.Client.At(path).Body(body).Post<OZResponseWrapper<PrismShop>>((err, res) =>
            {
                PrismShopCallback(err, res, callback);
            });
        }

        private void PrismShopCallback(ResponseError err, OZResponseWrapper<PrismShop> res, Action<ResponseError, PrismShop> callback)
        {
            if (err != null)
            {
                callback(err, null);
                return;
            }
            callback(null, res.result);
        }
    }

    /// <summary>
    /// Field names double as JSON keys. receipt is the store's proof of a real-money payment and
    /// stays null for anything else.
    /// </summary>
    public class BuyProductRequest
    {
        public string product_id;
        public bool use_free_tokens;
        public string receipt;
    }

    /// <summary>
    /// Field names double as JSON keys.
    /// </summary>
    public class PVPChestTimerRequest
    {
        public string recipe_id;
        public string product_id;
    }

    /// <summary>
    /// The store screen's data: every product and the current prism shop.
    /// </summary>
    public class StoreResponse
    {
        [JsonProperty("products")]
        public List<Product> Products;
        [JsonProperty("prism")]
        public PrismShop PrismShop;
    }
}
