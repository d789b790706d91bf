// Stand-in for the game's server: the store (the client's ProductService). Products, their prices and drops come from the
// server's product table (stubs/GameServer/Data/products.json), the prism shop's offers from Data/prismshop.json, the
// rules' numbers from the game data's constants. Purchases in the game's currencies are paid from the player's balance and
// refused when it is short. A real-money product is granted only for a store receipt the server has validated; this
// stand-in has no store to validate a receipt with, so it grants none. There is no ad network: ad rewards are never ready.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class StoreRoutes : IRouteModule
    {
        const int Soft = 6, Hard = 7, Prism = 8, RealMoney = 19;

        readonly List<JObject> products = (ReadServerFile("products.json") as JArray)?.OfType<JObject>().ToList() ?? new();
        readonly JObject prismTable = ReadServerFile("prismshop.json") as JObject ?? new JObject();
        readonly Dictionary<string, Holdings> holdings = new();

        /// <summary>What the store keeps of a player besides the stats and inventory.</summary>
        sealed class Holdings
        {
            public readonly HashSet<string> Bought = new();
            /// <summary>Free tokens left per product, and when they come back (Unix seconds, 0: not used).</summary>
            public readonly Dictionary<string, (int Count, long Back)> Free = new();
            public readonly Dictionary<string, (long Expires, long NextClaim)> Subscriptions = new();
            public JObject PrismShop;
        }

        public void Register(Routes r)
        {
            r.Route("GET", "/products", c => c.Ok(new JObject { ["products"] = ProductList(c) }));
            r.Route("GET", "/products/store", c => c.Ok(new JObject { ["products"] = ProductList(c), ["prism"] = PrismShop(c) }));
            r.Route("POST", "/product/buy", Buy);
            r.Route("POST", "/product/pvpchest/timer", StartChestTimer);
            r.Route("POST", "/product/pvpchest/buy", BuyChestWithTimer);
            r.Route("POST", "/product/starchest/claim", ClaimStarChest);
            r.Route("POST", "/product/subscription/claim", ClaimSubscription);
            r.Route("POST", "/product/fyber/ready", c => c.Error(404, "ID_ERROR_REWARD_NOT_READY"));
            r.Route("POST", "/product/tapdaq/ready", c => c.Error(404, "ID_ERROR_REWARD_NOT_READY"));
            r.Route("POST", "/product/essence/buy", BuyEssence);
            r.Route("GET", "/prismshop", c => c.Ok(PrismShop(c)));
            r.Route("POST", "/prismshop/refresh", RefreshPrismShop);
            r.Route("POST", "/prismshop/buy", c => BuyPrismItem(c, false));
            r.Route("POST", "/prismshop/buy-multiple", c => BuyPrismItem(c, true));
        }

        Holdings Of(Player p) => holdings.TryGetValue(p.Id, out var h) ? h : holdings[p.Id] = new Holdings();

        static long Now() => (long)State.Now();

        JObject Product(string id) => products.FirstOrDefault(p => (string)p["_id"] == id);

        /// <summary>The products the player can see, with the player's tokens: free pulls, and for a product opened with a
        /// recipe (chests, coins) the recipes held.</summary>
        JArray ProductList(Call c)
        {
            var list = new JArray();
            foreach (JObject row in products)
            {
                string id = (string)row["_id"];
                long expires = (long?)row["expires"] ?? 0;
                if ((expires > 0 && expires <= Now()) || ((bool?)row["one_time_only"] == true && Of(c.Player).Bought.Contains(id)))
                    continue;
                var product = (JObject)row.DeepClone();
                product["tokens"] = Tokens(c, row);
                if (Of(c.Player).Subscriptions.TryGetValue(id, out var sub))
                {
                    product["sub_exp_at"] = sub.Expires;
                    product["sub_next_claim"] = sub.NextClaim;
                }
                list.Add(product);
            }
            return list;
        }

        (int Count, long Back) FreeTokens(Call c, JObject product)
        {
            string id = (string)product["_id"];
            var free = Of(c.Player).Free.TryGetValue(id, out var f) ? f : ((int?)product["tokens"]?["c"] ?? 0, 0L);
            if (free.Item2 > 0 && free.Item2 <= Now())
                free = ((int?)product["tokens"]?["c"] ?? 0, 0L);
            return free;
        }

        JObject Tokens(Call c, JObject product)
        {
            var free = FreeTokens(c, product);
            string recipe = (string)product["recipe_name"];
            return new JObject { ["inventory"] = Held(c.Player, recipe), ["c"] = free.Count, ["e_at"] = free.Back };
        }

        /// <summary>{product_id, use_free_tokens, receipt}: pays the product with a free token, one of its recipes or its
        /// price, and grants its drops.</summary>
        Reply Buy(Call c)
        {
            JObject product = Product(c.Str("product_id"));
            if (product == null)
                return c.Error(404, "ID_ERROR_PRODUCT_NOT_FOUND");
            string id = (string)product["_id"];
            Player p = c.Player;
            Holdings h = Of(p);
            long expires = (long?)product["expires"] ?? 0;
            if ((expires > 0 && expires <= Now()) || ((bool?)product["one_time_only"] == true && h.Bought.Contains(id)))
                return c.Error(400, "ID_ERROR_PRODUCT_NOT_AVAILABLE");
            int currency = (int?)product["currencyType"] ?? 0;
            if (currency == RealMoney)
                // No receipt, or one that cannot be validated: this stand-in has no store to ask, so nothing is granted.
                return c.Error(400, string.IsNullOrEmpty(c.Str("receipt")) ? "ID_ERROR_RECEIPT_REQUIRED" : "ID_ERROR_RECEIPT_INVALID");

            bool chest = (string)product["category"] == "PVP_CHEST";
            string recipe = (string)product["recipe_name"];
            JObject timer = chest ? ChestTimer(c) : null;
            if (c.Bool("use_free_tokens"))
            {
                var free = FreeTokens(c, product);
                if (chest)
                {
                    // A chest opens for free once its unlock timer has run out.
                    if (timer == null || (string)timer["ref_id"] != id || (long)timer["e_at"] > Now())
                        return c.Error(400, "ID_17_5_CHEST_NOT_READY");
                    if (!TakeRecipe(p, recipe))
                        return c.Error(400, "ID_ERROR_PRODUCT_NOT_AVAILABLE");
                    p.Tokens.Remove(timer);
                }
                else if (free.Count > 0)
                {
                    int refresh = (int?)product["token_refresh"] ?? 0;
                    h.Free[id] = (free.Count - 1, free.Back > 0 ? free.Back : refresh > 0 ? Now() + refresh * 3600L : 0);
                }
                else if (!TakeRecipe(p, recipe))
                    return c.Error(400, "ID_ERROR_NO_FREE_TOKENS");
            }
            else
            {
                if (chest && Held(p, recipe) <= 0)
                    return c.Error(400, "ID_ERROR_PRODUCT_NOT_AVAILABLE");
                if (!Pay(p, currency, (int)Math.Ceiling((double?)product["price"] ?? 0)))
                    return c.Error(400, "ID_ERROR_NOT_ENOUGH_CURRENCY");
                if (chest)
                {
                    TakeRecipe(p, recipe);
                    // The timer names the chest by product only: it was this chest's own when no other of that product is left.
                    if (timer != null && (string)timer["ref_id"] == id && Held(p, recipe) == 0)
                        p.Tokens.Remove(timer);
                }
            }
            h.Bought.Add(id);
            return Grant(c, product, Drops(product));
        }

        /// <summary>{recipe_id, product_id}: starts the unlock timer of a held chest, token_refresh hours long; one at a time.</summary>
        Reply StartChestTimer(Call c)
        {
            JObject product = Product(c.Str("product_id"));
            string recipe = c.Str("recipe_id");
            if (product == null || (string)product["category"] != "PVP_CHEST" || (string)product["recipe_name"] != recipe)
                return c.Error(404, "ID_ERROR_PRODUCT_NOT_FOUND");
            if (Held(c.Player, recipe) <= 0)
                return c.Error(400, "ID_ERROR_PRODUCT_NOT_AVAILABLE");
            if (ChestTimer(c) != null)
                return c.Error(400, "ID_17_5_CHEST_TIMER_RUNNING");
            c.Player.Tokens.Add(new JObject
            {
                ["id"] = ChestTimerId(c), ["e_at"] = Now() + ((int?)product["token_refresh"] ?? 0) * 3600L, ["ref_id"] = (string)product["_id"],
            });
            return c.Ok(null, inventory: true);
        }

        /// <summary>{product_id}: opens the chest whose timer runs, for its price scaled by the time left (rounded up).</summary>
        Reply BuyChestWithTimer(Call c)
        {
            JObject product = Product(c.Str("product_id"));
            JObject timer = ChestTimer(c);
            if (product == null || timer == null || (string)timer["ref_id"] != (string)product["_id"])
                return c.Error(404, "ID_ERROR_PRODUCT_NOT_FOUND");
            double duration = ((int?)product["token_refresh"] ?? 0) * 3600.0;
            double left = Math.Max(0, (long)timer["e_at"] - State.Now());
            int cost = duration <= 0 ? 0 : (int)Math.Ceiling(((double?)product["price"] ?? 0) * left / duration);
            if (!Pay(c.Player, (int?)product["currencyType"] ?? Hard, cost))
                return c.Error(400, "ID_ERROR_NOT_ENOUGH_CURRENCY");
            c.Player.Tokens.Remove(timer);
            TakeRecipe(c.Player, (string)product["recipe_name"]);
            return Grant(c, product, Drops(product));
        }

        /// <summary>Opens the star chest for the required number of star recipes, then it rests token_refresh hours.</summary>
        Reply ClaimStarChest(Call c)
        {
            string recipe = c.Data.Constant("pvp_star_chest_recipe") ?? "pvp_star_chest";
            string tokenId = c.Data.Constant("PVP_STAR_TIMER_TOKEN_ID") ?? "pvp_star_timer";
            int required = c.Data.IntConstant("pvp_star_chest_required_count", 10);
            JObject product = products.FirstOrDefault(p => (string)p["recipe_name"] == recipe);
            if (product == null)
                return c.Error(404, "ID_ERROR_PRODUCT_NOT_FOUND");
            Player p = c.Player;
            JObject rest = p.Tokens.OfType<JObject>().FirstOrDefault(t => (string)t["id"] == tokenId);
            if (rest != null && (long)rest["e_at"] > Now())
                return c.Error(400, "ID_17_5_CHEST_NOT_READY");
            if (Held(p, recipe) < required)
                return c.Error(400, "ID_ERROR_NOT_ENOUGH_STARS");
            p.Recipes[recipe] -= required;
            if (rest != null)
                p.Tokens.Remove(rest);
            p.Tokens.Add(new JObject { ["id"] = tokenId, ["e_at"] = Now() + ((int?)product["token_refresh"] ?? 0) * 3600L, ["ref_id"] = (string)product["_id"] });
            return Grant(c, product, Drops(product));
        }

        /// <summary>{product_id}: a running subscription's share, once a day. Subscriptions are bought with real money.</summary>
        Reply ClaimSubscription(Call c)
        {
            JObject product = Product(c.Str("product_id"));
            if (product == null || (bool?)product["club"] != true)
                return c.Error(404, "ID_ERROR_PRODUCT_NOT_FOUND");
            string id = (string)product["_id"];
            Holdings h = Of(c.Player);
            if (!h.Subscriptions.TryGetValue(id, out var sub) || sub.Expires <= Now())
                return c.Error(400, "ID_ERROR_SUBSCRIPTION_INACTIVE");
            if (sub.NextClaim > Now())
                return c.Error(400, "ID_ERROR_SUBSCRIPTION_CLAIMED");
            h.Subscriptions[id] = (sub.Expires, Now() + 86400);
            return Grant(c, product, Drops(product));
        }

        /// <summary>{qty}: essence bought with hard currency at the game data's rate (essence per unit, rounded up).</summary>
        Reply BuyEssence(Call c)
        {
            int qty = c.Int("qty");
            double rate = double.TryParse(c.Data.Constant("essence_conversion"), out double r) && r > 0 ? r : 1;
            if (qty <= 0)
                return c.Error(400, "ID_ERROR_PROCESSING_REQUEST");
            if (!Pay(c.Player, Hard, (int)Math.Ceiling(qty / rate)))
                return c.Error(400, "ID_ERROR_NOT_ENOUGH_CURRENCY");
            c.Player.Soft += qty;
            return c.Ok(new JObject { ["drops"] = new JArray(Drop(Soft, null, qty)) });
        }

        /// <summary>The current rotation; a new one when it has run out.</summary>
        JObject PrismShop(Call c)
        {
            Holdings h = Of(c.Player);
            if (h.PrismShop == null || (long)h.PrismShop["expires_at"] <= Now())
                h.PrismShop = NewRotation(c, 0);
            return h.PrismShop;
        }

        /// <summary>A random pick of size offers from the table; the multiple bundle costs qty times the price, less the
        /// game data's discount.</summary>
        JObject NewRotation(Call c, int paidRefreshes)
        {
            int qty = c.Data.IntConstant("prism_shop_multi_qty", 10), discount = c.Data.IntConstant("prism_shop_multi_discount_percentage", 0);
            var offers = (prismTable["offers"] as JArray)?.OfType<JObject>().OrderBy(_ => Random.Shared.Next()).Take((int?)prismTable["size"] ?? 4).ToList() ?? new();
            var items = new JArray();
            for (int i = 0; i < offers.Count; i++)
            {
                JObject item = Drop((int)offers[i]["type"], (string)offers[i]["key"], (int?)offers[i]["value"] ?? 1);
                int price = (int?)offers[i]["price"] ?? 0;
                item["_uid"] = i + 1;
                item["price"] = price;
                item["bought"] = false;
                item["multi"] = (bool?)offers[i]["multi"] ?? false;
                item["price_multi"] = price * qty * (100 - discount) / 100;
                items.Add(item);
            }
            return new JObject
            {
                ["_pid"] = Guid.NewGuid().ToString("N"), ["expires_at"] = Now() + ((int?)prismTable["rotation_hours"] ?? 24) * 3600L,
                ["p_count"] = paidRefreshes, ["products"] = items, ["price"] = (int?)prismTable["refresh_price"] ?? 0,
            };
        }

        /// <summary>A new rotation for its refresh price in hard currency.</summary>
        Reply RefreshPrismShop(Call c)
        {
            JObject shop = PrismShop(c);
            if (!Pay(c.Player, Hard, (int)shop["price"]))
                return c.Error(400, "ID_ERROR_NOT_ENOUGH_CURRENCY");
            Of(c.Player).PrismShop = NewRotation(c, (int)shop["p_count"] + 1);
            return c.Ok(Of(c.Player).PrismShop);
        }

        /// <summary>{uid}: one offer of the rotation, once, for prisms: its value, or with multiple the game data's quantity at
        /// the bundle price.</summary>
        Reply BuyPrismItem(Call c, bool multiple)
        {
            JObject shop = PrismShop(c);
            JObject item = (shop["products"] as JArray)?.OfType<JObject>().FirstOrDefault(i => (int)i["_uid"] == c.Int("uid", -1));
            if (item == null || (bool)item["bought"] || (multiple && !(bool)item["multi"]))
                return c.Error(400, "ID_ERROR_PRODUCT_NOT_AVAILABLE");
            if (!Pay(c.Player, Prism, (int)item[multiple ? "price_multi" : "price"]))
                return c.Error(400, "ID_ERROR_NOT_ENOUGH_CURRENCY");
            item["bought"] = true;
            int qty = multiple ? c.Data.IntConstant("prism_shop_multi_qty", 10) : (int)item["value"];
            // The client adds the item to its inventory itself, so the answer's inventory is the one before it.
            Reply reply = c.Ok(shop, inventory: true);
            GrantDrop(c, Drop((int)item["type"], (string)item["key"], qty));
            return reply;
        }

        /// <summary>What a product gives: a gacha pulls tot_drops of its items at random, anything else gives them all.</summary>
        static List<JObject> Drops(JObject product)
        {
            var items = (product["items"] as JArray)?.OfType<JObject>().ToList() ?? new();
            if ((bool?)product["gacha"] != true || items.Count == 0)
                return items.Select(i => (JObject)i.DeepClone()).ToList();
            int pulls = Math.Max(1, (int?)product["tot_drops"] ?? 1);
            return Enumerable.Range(0, pulls).Select(_ => (JObject)items[Random.Shared.Next(items.Count)].DeepClone()).ToList();
        }

        /// <summary>Answers with the drops as a ProductDropWrapper. Currencies are granted before the answer is written, so
        /// its stats hold them; the other drops after, because the client adds those to its inventory itself.</summary>
        Reply Grant(Call c, JObject product, List<JObject> drops)
        {
            foreach (JObject d in drops.Where(d => IsCurrency((int?)d["type"] ?? 0)))
                GrantDrop(c, d);
            var result = new JObject
            {
                ["drops"] = new JArray(drops), ["tokens"] = Tokens(c, product), ["receipt_id"] = "",
                ["next_claim"] = Of(c.Player).Subscriptions.TryGetValue((string)product["_id"], out var sub) ? sub.NextClaim : 0,
            };
            Reply reply = c.Ok(result, inventory: true);
            foreach (JObject d in drops.Where(d => !IsCurrency((int?)d["type"] ?? 0)))
                GrantDrop(c, d);
            return reply;
        }

        static bool IsCurrency(int type) => type == Soft || type == Hard || type == Prism;

        static void GrantDrop(Call c, JObject drop)
        {
            int type = (int?)drop["type"] ?? 0;
            int qty = ((int?)drop["value"] ?? 0) + ((int?)drop["bonus"] ?? 0);
            // A drop without a key is a currency or potion named by its type: the item of that type.
            string key = (string)drop["key"] ?? (string)c.Data.Items("items").FirstOrDefault(i => (int?)i["type"] == type)?["id"];
            if (key == null || !c.Player.Grant(c.Data, key, qty))
                Server.Log("drop " + (key ?? "type " + type) + " not granted");
        }

        static JObject Drop(int type, string key, int value) => new() { ["type"] = type, ["key"] = key, ["value"] = value, ["bonus"] = 0 };

        /// <summary>Takes the price from the player's balance; false, taking nothing, when it is short. Hard currency comes
        /// from the earned emeralds first, then the bought ones.</summary>
        static bool Pay(Player p, int currency, int price)
        {
            if (price <= 0)
                return true;
            switch (currency)
            {
                case Soft when p.Soft >= price: p.Soft -= price; return true;
                case Prism when p.Prism >= price: p.Prism -= price; return true;
                case Hard when p.Premium + p.Iap >= price:
                    int fromPremium = Math.Min(p.Premium, price);
                    p.Premium -= fromPremium;
                    p.Iap -= price - fromPremium;
                    return true;
                default: return false;
            }
        }

        static int Held(Player p, string recipe) => string.IsNullOrEmpty(recipe) ? 0 : p.Recipes.GetValueOrDefault(recipe);

        static bool TakeRecipe(Player p, string recipe)
        {
            if (Held(p, recipe) <= 0)
                return false;
            p.Recipes[recipe]--;
            return true;
        }

        static string ChestTimerId(Call c) => c.Data.Constant("PVP_CHEST_TIMER_TOKEN_ID") ?? "pvp_chest_timer";

        static JObject ChestTimer(Call c) => c.Player.Tokens.OfType<JObject>().FirstOrDefault(t => (string)t["id"] == ChestTimerId(c));

        /// <summary>A file of the server's own tables (stubs/GameServer/Data); null if none.</summary>
        static JToken ReadServerFile(string name)
        {
            // The server's own tables, beside its code (stubs/GameServer/Data).
            var source = typeof(StoreRoutes).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false)
                .Cast<System.Reflection.AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "SourceRoot")?.Value;
            string file = Path.Combine(source ?? ".", "stubs", "GameServer", "Data", name);
            return File.Exists(file) ? JToken.Parse(File.ReadAllText(file)) : null;
        }
    }
}
