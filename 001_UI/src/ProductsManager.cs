/*
 * Keeps the client's store catalog: it loads products and the prism shop from the product service,
 * attaches platform store prices to in-app products, and indexes products by ID so callers can
 * look them up by sale, split or gacha-pack variants. Purchases go through BuyProduct, which
 * either hands in-app items to InAppPurchaseManager and holds the result callback in
 * _inAppPurchaseCallback, or calls the service directly. BuyProductCallback then applies drops,
 * syncs free-token counts and settles both callbacks. In-app receipts are written to encrypted
 * player prefs before the server call and removed once the server accepts or rejects them, so
 * ValidateOldReceipts can resubmit what is left. Rewarded-video and offer-wall ads share
 * _tapdaqCallBack and _tapdaqRequestProductId: a request sets them, ad events report aborts, and
 * WaitForAdRewards polls the server until the reward is confirmed or the attempts run out.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;

public class ProductsManager : MonoBehaviour
{
	/// <summary>
	/// Product.Category is a string, and every check in this class compares it with one of these
	/// names through ToString(). Renaming a member therefore changes which server category it
	/// matches, for example "GACHA" or "HIDDEN".
	/// </summary>
	public enum ProductCategory
	{
		PRISM = 0,
		GACHA = 1,
		ESSENCE = 2,
		SPECIALS = 3,
		ITEMS = 4,
		VAULT = 5,
		OFFER = 6,
		HIDDEN = 7,
		PVP_CHEST = 8,
		SUBSCRIPTION = 9,
		VIDEO_AD = 10,
		RAINBOW_ROAD = 11
	}

	/// <summary>
	/// Replaced wholesale by UpdateProducts, which keeps a reference to the list it is given and
	/// inserts display copies into it.
	/// </summary>
	private List<Product> _products = new List<Product>();

	/// <summary>
	/// Maps product ID to the first product with that ID in _products; it is rebuilt on every
	/// UpdateProducts.
	/// </summary>
	private Dictionary<string, Product> _productsMap = new Dictionary<string, Product>();

	private const string SALE_SUFFIX = "_sale";

	private List<CatalogData> _uniqueGachaPacks = new List<CatalogData>();

	private PrismShop _prismShop;

	private Action<ResponseError, ProductDropWrapper> _inAppPurchaseCallback;

	private Action<ResponseError, ProductDropWrapper> _tapdaqCallBack;

	/// <summary>
	/// The tag passed to IsTapdaqRewardsReady while polling; ShowRewardedVideo sets it on each ad
	/// request.
	/// </summary>
	private string _tapdaqRequestProductId;

	/// <summary>
	/// The current offer-wall placement; it is recreated after every dismiss or request failure so
	/// a fresh one is loading for the next show.
	/// </summary>
	private TapjoyUnity.TJPlacement placement;

	/// <summary>
	/// Set in Awake, so Instance is null until this component has awoken.
	/// </summary>
	private static ProductsManager _instance;

	/// <summary>
	/// Key in EncryptedPlayerPrefs under which the pending in-app purchases are stored as JSON.
	/// </summary>
	private static string LOCAL_PURCHASES_KEY = "__local_purchases__";

	public List<Product> Products => _products;

	public PrismShop PrismShop => _prismShop;

	public static ProductsManager Instance => _instance;

	public void Awake()
	{
		_instance = this;
	}

	/// <summary>
	/// Drops any pending in-app result callback, so a later purchase result is delivered to no one
	/// through that path.
	/// </summary>
	public void ResetIAPCallback()
	{
		_inAppPurchaseCallback = null;
	}

	/// <summary>
	/// Lookup falls back through three keys. Example: for "pack", if "pack" is absent it tries
	/// "pack_split", then "pack_split_a", then "pack_split_b". The error message names the "_split"
	/// form.
	/// </summary>
	public Product GetSplitProductById(string id)
	{
		if (!_productsMap.ContainsKey(id))
		{
			id += "_split";
			if (!_productsMap.ContainsKey(id))
			{
				string key = id + "_a";
				string key2 = id + "_b";
				if (_productsMap.ContainsKey(key))
				{
					return _productsMap[key];
				}
				if (_productsMap.ContainsKey(key2))
				{
					return _productsMap[key2];
				}
				ClientErrorManager.HandleError("Split product " + id + " does not exist");
				return null;
			}
		}
		return _productsMap[id];
	}

	/// <summary>
	/// A sale variant wins over the base product. Example: for "gems", "gems_sale" is returned
	/// whenever it is loaded; "gems" is used only otherwise. A null id returns null without
	/// reporting an error.
	/// </summary>
	public Product GetProductById(string id)
	{
		if (id == null)
		{
			return null;
		}
		string key = id + "_sale";
		if (_productsMap.ContainsKey(key))
		{
			return _productsMap[key];
		}
		if (_productsMap.ContainsKey(id))
		{
			return _productsMap[id];
		}
		ClientErrorManager.HandleError("Product " + id + " does not exist");
		return null;
	}

	/// <summary>
	/// Reverses the sale naming: "gems_sale" maps back to "gems". Products without the suffix, or
	/// whose base is not loaded, yield null.
	/// </summary>
	public Product GetOriginalProduct(Product product)
	{
		if (product == null || !product.ID.EndsWith("_sale"))
		{
			return null;
		}
		string key = product.ID.Substring(0, product.ID.Length - "_sale".Length);
		if (_productsMap.ContainsKey(key))
		{
			return _productsMap[key];
		}
		return null;
	}

	/// <summary>
	/// On a service error the callback is never invoked; only a successful list is priced and
	/// stored.
	/// </summary>
	public void GetProductsList(Action<List<Product>> callback)
	{
		ClientManager.Instance.ProductService.List(delegate(ResponseError err, List<Product> list)
		{
			if (err == null)
			{
				UpdateProductsWithIAP(list, callback);
			}
		});
	}

	/// <summary>
	/// Groups products by store bundle ID, asks the platform store for those bundles, copies the
	/// returned ProductInfo onto every product sharing a bundle, and only then stores the list and
	/// calls back. A null list shows an error and never calls back.
	/// </summary>
	private void UpdateProductsWithIAP(List<Product> list, Action<List<Product>> callback)
	{
		Dictionary<string, List<Product>> inAppPurchaseMap = new Dictionary<string, List<Product>>();
		List<string> inAppPurchaseIds = new List<string>();
		if (list == null)
		{
			ClientErrorManager.ShowErrorMessage("ID_ERROR_PROCESSING_REQUEST");
			return;
		}
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null)
			{
				if (list[i].ProductBundleId != null)
				{
					if (!inAppPurchaseMap.ContainsKey(list[i].ProductBundleId))
					{
						inAppPurchaseMap[list[i].ProductBundleId] = new List<Product>();
					}
					inAppPurchaseMap[list[i].ProductBundleId].Add(list[i]);
					// One entry is added per product, so a bundle shared by several products
					// appears in the request more than once.
					inAppPurchaseIds.Add(list[i].ProductBundleId);
				}
			}
		}
		// With no in-app products there is nothing to price, so the list is stored and returned
		// right away without the throbber.
		if (inAppPurchaseIds.Count == 0)
		{
			UpdateProducts(list);
			callback(list);
		}
		else
		{
			WindowsManager.ShowThrobber("server_throbber");
			InAppPurchaseManager.Instance.GetProducts(inAppPurchaseIds, delegate
			{
				WindowsManager.HideThrobber("server_throbber");
				foreach (string item in inAppPurchaseIds)
				{
					if (InAppPurchaseManager.Instance.ProductList.ContainsKey(item))
					{
						InAppPurchaseManager.ProductInfo productInfo = InAppPurchaseManager.Instance.ProductList[item];
						if (productInfo != null && inAppPurchaseMap.ContainsKey(item))
						{
							foreach (Product item2 in inAppPurchaseMap[item])
							{
								item2.ProductInfo = productInfo;
							}
						}
					}
				}
				// Stored only after prices are attached, so FilterByCategory can already see
				// ProductInfo on in-app products.
				UpdateProducts(list);
				callback(list);
			});
		}
	}

	/// <summary>
	/// Linear scan of the current list; the first product with this bundle ID wins, and null comes
	/// back if none matches.
	/// </summary>
	public Product FindProductByBundleId(string bundleId)
	{
		for (int i = 0; i < _products.Count; i++)
		{
			if (bundleId == _products[i].ProductBundleId)
			{
				return _products[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Used at startup through OnClientDataDownloaded. The prism shop is updated before products
	/// are processed, and the callback fires only after store prices have been fetched.
	/// </summary>
	public void GetProductsAndPrismShop(Action<ResponseError, StoreResponse> callback)
	{
		ClientManager.Instance.ProductService.GetProductsAndPrismShop(delegate(ResponseError err, StoreResponse result)
		{
			if (err != null)
			{
				callback(err, null);
			}
			else
			{
				UpdatePrismShop(result.PrismShop);
				// Products with no catalog row are dropped here, so later code such as BuyProduct
				// can call GetCatalogData() on stored products.
				result.Products.RemoveAll((Product product) => product.GetCatalogData() == null);
				UpdateProductsWithIAP(result.Products, delegate
				{
					callback(null, result);
				});
			}
		});
	}

	public void StartPVPChestTimer(string recipeId, string productId, Action<ResponseError> callback)
	{
		ClientManager.Instance.ProductService.StartPVPChestTimer(recipeId, productId, callback);
	}

	/// <summary>
	/// The counts are added to Tokens.Inventory, not assigned, so passing the same counts twice
	/// doubles them. Gacha products then have their notification stored or removed according to
	/// whether any tokens remain.
	/// </summary>
	public void UpdateProductsWithRecipes(Dictionary<string, int> recipesCount)
	{
		if (recipesCount == null)
		{
			return;
		}
		foreach (Product value in _productsMap.Values)
		{
			if (!string.IsNullOrEmpty(value.RecipeName) && recipesCount.ContainsKey(value.RecipeName))
			{
				value.Tokens.Inventory += recipesCount[value.RecipeName];
				if (value.Category.Equals(ProductCategory.GACHA.ToString()))
				{
					if (value.Tokens.Count > 0 || value.Tokens.Inventory > 0)
					{
						NotificationsManager.Instance.StoreNewNotification(NotificationType.GACHA, value.ID, value);
					}
					else
					{
						NotificationsManager.Instance.RemoveNotification(NotificationType.GACHA, value.ID);
					}
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the ID map, refreshes gacha notifications, then handles catalog rows that name an
	/// OriginalProduct. The original is hidden and a JSON deep copy of the replacing product,
	/// carrying the original's former category, is inserted at the original's position.
	/// </summary>
	private void UpdateProducts(List<Product> products)
	{
		_products = products;
		_productsMap = new Dictionary<string, Product>();
		for (int i = 0; i < _products.Count; i++)
		{
			// Duplicate IDs keep only their first occurrence in the map.
			if (!_productsMap.ContainsKey(_products[i].ID))
			{
				_productsMap.Add(_products[i].ID, _products[i]);
			}
		}
		// Records where each ID first appears before any insertions, so copy positions are
		// computed against the unshifted list.
		Dictionary<string, int> firstIndexById = new Dictionary<string, int>();
		for (int j = 0; j < _products.Count; j++)
		{
			if (_products[j].Category.Equals(ProductCategory.GACHA.ToString()))
			{
				if (_products[j].Tokens.Count > 0 || _products[j].Tokens.Inventory > 0)
				{
					NotificationsManager.Instance.StoreNewNotification(NotificationType.GACHA, _products[j].ID, _products[j]);
				}
				else
				{
					NotificationsManager.Instance.RemoveNotification(NotificationType.GACHA, _products[j].ID);
				}
			}
			if (!firstIndexById.ContainsKey(_products[j].ID))
			{
				firstIndexById.Add(_products[j].ID, j);
			}
		}
		List<Product> copies = new List<Product>();
		List<int> copyPositions = new List<int>();
		for (int k = 0; k < _products.Count; k++)
		{
			CatalogData catalogData = GamedataManager.Instance.Gamedata.Catalog.FindByPK(_products[k].ID);
			if (catalogData == null || string.IsNullOrEmpty(catalogData.OriginalProduct) || !_productsMap.ContainsKey(catalogData.OriginalProduct))
			{
				continue;
			}
			string category = _productsMap[catalogData.OriginalProduct].Category;
			// The original is looked up through the map, so it is hidden in place even though the
			// copy is built from a different product.
			_productsMap[catalogData.OriginalProduct].Category = ProductCategory.HIDDEN.ToString();
			// The JSON round-trip gives an independent Product, so changing the copy's Category
			// leaves _products[k] untouched.
			string value = JsonConvert.SerializeObject(_products[k]);
			Product product = JsonConvert.DeserializeObject<Product>(value);
			product.Category = category;
			copies.Add(product);
			// For vault and essence originals the replacing product itself is hidden too, so only
			// the copy shows in that category.
			if (category.Equals(ProductCategory.VAULT.ToString()) || category.Equals(ProductCategory.ESSENCE.ToString()))
			{
				_products[k].Category = ProductCategory.HIDDEN.ToString();
			}
			if (firstIndexById.ContainsKey(catalogData.OriginalProduct))
			{
				// Each earlier insertion shifts later indexes by one, hence the added count.
				// Example: originals at indexes 2 and 5 give positions 2 and 6. The copy takes the
				// original's slot, and the hidden original moves one step later.
				copyPositions.Add(firstIndexById[catalogData.OriginalProduct] + copyPositions.Count);
			}
		}
		// Insertion happens only when every copy got a position; otherwise the copies are
		// discarded and the list keeps its original order.
		if (copies.Count > 0 && copies.Count == copyPositions.Count)
		{
			for (int l = 0; l < copies.Count; l++)
			{
				_products.Insert(copyPositions[l], copies[l]);
			}
		}
	}

	/// <summary>
	/// Products whose ID contains "motd_" are left out unless includeEvents is set. When they are
	/// included, the first such product found at index 1 or later is moved to the front; only one
	/// is moved.
	/// </summary>
	public List<Product> GetSpecials(bool includeEvents = false)
	{
		List<Product> candidates = FilterByCategory(ProductCategory.SPECIALS);
		List<Product> specials = new List<Product>();
		for (int i = 0; i < candidates.Count; i++)
		{
			if (!candidates[i].ID.Contains("motd_") || includeEvents)
			{
				specials.Add(candidates[i]);
			}
		}
		if (includeEvents)
		{
			for (int j = 0; j < specials.Count; j++)
			{
				if (j > 0 && specials[j].ID.Contains("motd_"))
				{
					Product value = specials[j];
					specials.RemoveAt(j);
					specials.Insert(0, value);
					break;
				}
			}
		}
		// Video-ad products are appended after the specials only when Fyber is enabled.
		if (FyberUtils.IsFyberEnabled())
		{
			specials.AddRange(FilterByCategory(ProductCategory.VIDEO_AD));
		}
		return specials;
	}

	/// <summary>
	/// Builds the same list as GetSpecials(false), so event products do not count.
	/// </summary>
	public bool SpecialsExist()
	{
		List<Product> specials = GetSpecials();
		return specials.Count > 0;
	}

	/// <summary>
	/// Matches the string category against the enum name. Products of currency type 19 are returned
	/// only once ProductInfo has been attached by UpdateProductsWithIAP; all other products are
	/// returned as soon as their category matches.
	/// </summary>
	public List<Product> FilterByCategory(ProductCategory category)
	{
		List<Product> list = new List<Product>();
		for (int i = 0; i < _products.Count; i++)
		{
			if (_products[i].Category == category.ToString())
			{
				if (_products[i].CurrencyType != 19)
				{
					list.Add(_products[i]);
				}
				else if (_products[i].ProductInfo != null)
				{
					list.Add(_products[i]);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Returns the catalog rows of listed gacha products whose catalog ID equals id; several
	/// products can share one catalog ID.
	/// </summary>
	public List<CatalogData> GetGachaCatalogsForID(string id)
	{
		List<Product> gachaProducts = FilterByCategory(ProductCategory.GACHA);
		List<CatalogData> catalogs = new List<CatalogData>();
		for (int i = 0; i < gachaProducts.Count; i++)
		{
			CatalogData catalogData = gachaProducts[i].GetCatalogData();
			if (catalogData != null && catalogData.ID == id)
			{
				catalogs.Add(catalogData);
			}
		}
		return catalogs;
	}

	/// <summary>
	/// Keeps the first catalog row seen for each catalog ID, so gacha products sharing a pack
	/// collapse into a single entry.
	/// </summary>
	public List<CatalogData> GetUniqueGachaPacks()
	{
		List<Product> gachaProducts = FilterByCategory(ProductCategory.GACHA);
		Dictionary<string, CatalogData> packsById = new Dictionary<string, CatalogData>();
		for (int i = 0; i < gachaProducts.Count; i++)
		{
			if (gachaProducts[i] == null)
			{
				continue;
			}
			CatalogData catalogData = gachaProducts[i].GetCatalogData();
			if (catalogData != null && !packsById.ContainsKey(catalogData.ID))
			{
				packsById.Add(catalogData.ID, catalogData);
			}
		}
		return new List<CatalogData>(packsById.Values);
	}

	/// <summary>
	/// Catalog rows with no loaded product are skipped, so the result can be shorter than the
	/// catalog's list for this pack.
	/// </summary>
	public List<Product> GetProductsForGachaPack(CatalogData pack)
	{
		List<CatalogData> catalogs = GamedataManager.Instance.Gamedata.Catalog.FindMultipleByPK(pack.ID);
		List<Product> products = new List<Product>();
		for (int i = 0; i < catalogs.Count; i++)
		{
			if (_productsMap.ContainsKey(catalogs[i].ProductId))
			{
				products.Add(_productsMap[catalogs[i].ProductId]);
			}
		}
		return products;
	}

	/// <summary>
	/// In-app products go to the platform store, and their result is later delivered through
	/// _inAppPurchaseCallback by PurchaseFailed or BuyProductCallback. Everything else is bought
	/// directly through the service, or through an ad for video-ad catalog entries.
	/// </summary>
	public void BuyProduct(Product product, Action<ResponseError, ProductDropWrapper> callback)
	{
		if (product.IsIAP())
		{
			// Without a bundle ID or with billing unavailable, the callback receives null for both
			// the error and the result.
			if (string.IsNullOrEmpty(product.ProductBundleId) || !InAppPurchaseManager.Instance.IsBillingAvailable)
			{
				ClientErrorManager.HandleError("Invalid Product ID");
				callback(null, null);
				return;
			}
			_inAppPurchaseCallback = callback;
			InAppPurchaseManager.Instance.PurchaseItem(product);
		}
		else
		{
			// Cleared so an older in-app callback cannot fire for this direct purchase in
			// BuyProductCallback.
			_inAppPurchaseCallback = null;
			if (product.GetCatalogData().Category == ProductCategory.VIDEO_AD.ToString())
			{
				RequestFyberStoreEmeraldsAd(callback);
				return;
			}
			bool useFreeTokens = false;
			if (product.Tokens != null)
			{
				// Free tokens are spent whenever any remain, so a product with tokens is never
				// charged its price here.
				useFreeTokens = (product.Tokens.Total > 0);
			}
			CallBuyProduct(product, useFreeTokens, null, callback);
		}
	}

	public void ClaimStarChest(Action<ResponseError, ProductDropWrapper> callback)
	{
		ClientManager.Instance.ProductService.ClaimStarChest(callback);
	}

	/// <summary>
	/// On success the returned token state is copied onto the product and onto the stored map
	/// entry, so both stay in step when they are different objects. The next-claim time is set on
	/// the passed product only.
	/// </summary>
	public void ClaimSubscription(Product product, Action<ResponseError, ProductDropWrapper> callback)
	{
		ClientManager.Instance.ProductService.ClaimSubscription(product.ID, delegate(ResponseError err, ProductDropWrapper res)
		{
			if (err != null)
			{
				callback(err, null);
			}
			else
			{
				if (res.Tokens != null)
				{
					product.Tokens.Count = res.Tokens.Count;
					product.Tokens.Inventory = res.Tokens.Inventory;
					product.Tokens.ExpiresAt = res.Tokens.ExpiresAt;
					if (_productsMap.ContainsKey(product.ID))
					{
						_productsMap[product.ID].Tokens.Count = product.Tokens.Count;
						_productsMap[product.ID].Tokens.Inventory = product.Tokens.Inventory;
						_productsMap[product.ID].Tokens.ExpiresAt = product.Tokens.ExpiresAt;
					}
				}
				product.SubscriptionNextClaimAt = res.SubscriptionNextClaimAt;
				callback(null, res);
			}
		});
	}

	/// <summary>
	/// Errors from the store are marked silent and sent to the pending in-app callback, which is
	/// then cleared so it fires at most once.
	/// </summary>
	public void PurchaseFailed(string error)
	{
		if (_inAppPurchaseCallback != null)
		{
			ResponseError responseError = new ResponseError();
			responseError.message = error;
			responseError.silent = true;
			_inAppPurchaseCallback(responseError, null);
		}
		_inAppPurchaseCallback = null;
	}

	/// <summary>
	/// For in-app products the receipt is saved locally before the server call, so a crash or
	/// network failure leaves it for ValidateOldReceipts to resubmit.
	/// </summary>
	public void CallBuyProduct(Product product, bool useFreeTokens, string receipt, Action<ResponseError, ProductDropWrapper> callback)
	{
		if (product.IsIAP())
		{
			StoreLocalPurchase(product.ID, receipt);
		}
		ClientManager.Instance.ProductService.Buy(product.ID, useFreeTokens, receipt, delegate(ResponseError err, ProductDropWrapper response)
		{
			BuyProductCallback(product, useFreeTokens, receipt, err, response, callback);
		});
	}

	private void BuyProductCallback(Product product, bool useFreeTokens, string receipt, ResponseError err, ProductDropWrapper response, Action<ResponseError, ProductDropWrapper> callback)
	{
		if (err != null)
		{
			// A 400 to 419 response on an in-app purchase drops the saved receipt so it is not
			// resubmitted; other failures keep it for a later retry.
			if (product.IsIAP() && err.statusCode >= 400 && err.statusCode <= 419)
			{
				DeleteLocalPurchase(product.ID, receipt);
			}
			if (_inAppPurchaseCallback != null)
			{
				_inAppPurchaseCallback(err, null);
				_inAppPurchaseCallback = null;
			}
			if (callback != null)
			{
				callback(err, null);
			}
		}
		else
		{
			List<IConsumable> list = new List<IConsumable>();
			for (int i = 0; i < response.Drops.Count; i++)
			{
				list.Add(response.Drops[i]);
			}
			// The source tag tells the drop handler whether the purchase was paid or made with
			// free tokens.
			if (useFreeTokens)
			{
				Consumables.UpdateClientWithDrops(list, "product_buy_free");
			}
			else
			{
				Consumables.UpdateClientWithDrops(list, "product_buy");
			}
			if (useFreeTokens && response.Tokens != null)
			{
				product.Tokens.Count = response.Tokens.Count;
				product.Tokens.Inventory = response.Tokens.Inventory;
				product.Tokens.ExpiresAt = response.Tokens.ExpiresAt;
				if (_productsMap.ContainsKey(product.ID))
				{
					_productsMap[product.ID].Tokens.Count = product.Tokens.Count;
					_productsMap[product.ID].Tokens.Inventory = product.Tokens.Inventory;
					_productsMap[product.ID].Tokens.ExpiresAt = product.Tokens.ExpiresAt;
				}
			}
			// Products with growth data cause the whole product list to be reloaded, and the
			// result of that reload is ignored.
			if (product.GetCatalogData().Growth != null)
			{
				GetProductsList(delegate
				{
				});
			}
			// Both the pending in-app callback and the direct callback receive the same response
			// when both are set.
			if (_inAppPurchaseCallback != null)
			{
				_inAppPurchaseCallback(null, response);
				_inAppPurchaseCallback = null;
			}
			if (callback != null)
			{
				callback(null, response);
			}
			// The local receipt is removed only after callbacks run, and revenue is reported with
			// the server's receipt as the order ID.
			if (product.IsIAP())
			{
				DeleteLocalPurchase(product.ID, receipt);
				string orderId = response.receipt;
				AnalyticsManager.Instance.ReportRevenueEvent(product, orderId);
			}
		}
	}

	/// <summary>
	/// Shares BuyProductCallback with normal purchases, with no free tokens and no receipt.
	/// </summary>
	public void BuyPVPChestWithTimer(Product product, Action<ResponseError, ProductDropWrapper> callback)
	{
		ClientManager.Instance.ProductService.BuyPVPChestWithTimer(product.ID, delegate(ResponseError err, ProductDropWrapper response)
		{
			BuyProductCallback(product, false, null, err, response, callback);
		});
	}

	/// <summary>
	/// First moves the Android store's pending items into the local purchase store and clears that
	/// list. It then resubmits only the oldest stored purchase, consuming it on the device when the
	/// server accepts it. done is called on every path, including when there is nothing to send.
	/// </summary>
	public void ValidateOldReceipts(Action done)
	{
		InAppPurchase_Android inAppPurchase_Android = (InAppPurchaseManager.Instance as InAppPurchase_Android);
		for (int i = 0; i < inAppPurchase_Android.itemList.Count; i++)
		{
			Product product = FindProductByBundleId(inAppPurchase_Android.itemList[i].bundleId);
			if (product != null)
			{
				StoreLocalPurchase(product.ID, inAppPurchase_Android.itemList[i].token);
			}
		}
		inAppPurchase_Android.itemList.Clear();
		LocalPurchaseData localPurchases = GetLocalPurchases();
		if (localPurchases == null || localPurchases.Purchases == null || localPurchases.Purchases.Count <= 0)
		{
			done();
			return;
		}
		// Only one purchase is resubmitted per call; the rest wait for later calls.
		LocalPurchase localPurchase = localPurchases.Purchases[0];
		if (!_productsMap.ContainsKey(localPurchase.ProductId))
		{
			done();
			return;
		}
		Product product2 = _productsMap[localPurchase.ProductId];
		CallBuyProduct(product2, false, localPurchase.Receipt, delegate(ResponseError err, ProductDropWrapper res)
		{
			if (err == null)
			{
				AndroidJavaObject androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
				androidJavaObject.Call("ConsumeProduct", product2.ProductBundleId);
			}
			done();
		});
	}

	public void IsFyberRewardsReady(string productId, Action<ResponseError> callback)
	{
		ClientManager.Instance.ProductService.IsFyberRewardsReady(productId, callback);
	}

	public void IsTapdaqRewardsReady(string productId, Action<ResponseError> callback)
	{
		ClientManager.Instance.ProductService.IsTapdaqRewardsReady(productId, callback);
	}

	/// <summary>
	/// Deleting first keeps the store free of duplicate entries for this product or receipt before
	/// the new entry is appended.
	/// </summary>
	public void StoreLocalPurchase(string productId, string receipt)
	{
		DeleteLocalPurchase(productId, receipt);
		LocalPurchaseData localPurchases = GetLocalPurchases();
		localPurchases.Purchases.Add(new LocalPurchase(productId, receipt));
		SaveLocalPurchases(localPurchases);
	}

	/// <summary>
	/// Keeps only entries whose receipt and product ID both differ, so an entry matching either one
	/// is removed. Example: deleting ("gems", "r1") also removes a stored ("gems", "r2").
	/// </summary>
	private void DeleteLocalPurchase(string productId, string receipt)
	{
		LocalPurchaseData localPurchases = GetLocalPurchases();
		List<LocalPurchase> list = new List<LocalPurchase>();
		for (int i = 0; i < localPurchases.Purchases.Count; i++)
		{
			if (localPurchases.Purchases[i].Receipt != receipt && localPurchases.Purchases[i].ProductId != productId)
			{
				list.Add(localPurchases.Purchases[i]);
			}
		}
		localPurchases.Purchases = list;
		SaveLocalPurchases(localPurchases);
	}

	/// <summary>
	/// An empty or missing value yields a fresh LocalPurchaseData instead of null.
	/// </summary>
	private LocalPurchaseData GetLocalPurchases()
	{
		string @string = EncryptedPlayerPrefs.GetString(LOCAL_PURCHASES_KEY);
		if (string.IsNullOrEmpty(@string))
		{
			return new LocalPurchaseData();
		}
		return JsonConvert.DeserializeObject<LocalPurchaseData>(@string);
	}

	private void SaveLocalPurchases(LocalPurchaseData data)
	{
		string value = JsonConvert.SerializeObject(data);
		EncryptedPlayerPrefs.SetString(LOCAL_PURCHASES_KEY, value);
	}

	/// <summary>
	/// Any remaining tokens or a video-ad category allow the purchase regardless of price.
	/// Otherwise the matching balance is compared with Price, where the currency enum's GetHashCode
	/// serves as its integer code. Other currency types return false.
	/// </summary>
	public bool UserCanBuy(Product product)
	{
		if (product.Tokens.Count > 0 || product.Tokens.Inventory > 0)
		{
			return true;
		}
		if (product.Category.Equals(ProductCategory.VIDEO_AD.ToString()))
		{
			return true;
		}
		if (product.CurrencyType == Consumables.Types.SoftCurrency.GetHashCode())
		{
			return (int)ClientManager.Instance.UserStat.SoftCurrency >= product.Price;
		}
		if (product.CurrencyType == Consumables.Types.HardCurrency.GetHashCode())
		{
			return ClientManager.Instance.UserStat.TotalPremiumCurrency >= product.Price;
		}
		if (product.CurrencyType == Consumables.Types.PrismCurrency.GetHashCode())
		{
			return (int)ClientManager.Instance.UserStat.PrismCurrency >= product.Price;
		}
		return false;
	}

	/// <summary>
	/// Goes through PrismCallback, so the cached shop and its notification update before the
	/// callback runs.
	/// </summary>
	public void GetPrismShop(Action<ResponseError, PrismShop> callback)
	{
		ClientManager.Instance.ProductService.GetPrismShop(delegate(ResponseError err, PrismShop prism)
		{
			PrismCallback(err, prism, callback);
		});
	}

	public void BuyPrismShopItem(PrismShopItem item, Action<ResponseError, PrismShop> callback)
	{
		ClientManager.Instance.ProductService.BuyPrismShopItem(item, delegate(ResponseError err, PrismShop prism)
		{
			if (err != null)
			{
				callback(err, null);
			}
			else
			{
				// Drops are applied before PrismCallback, so the client already holds the item
				// when the caller sees the refreshed shop.
				Consumables.UpdateClientWithDrops(new List<IConsumable>
				{
					item
				}, "prismshop_buy");
				PrismCallback(err, prism, callback);
				if (err == null)
				{
					GameEventsManager.Instance.BroadcastMessage("PRODUCT_PURCHASE_SUCCESSFUL");
				}
				else
				{
					GameEventsManager.Instance.BroadcastMessage("PRODUCT_PURCHASE_FAILED");
				}
			}
		});
	}

	public void BuyMultiplePrismShopItems(PrismShopItem item, Action<ResponseError, PrismShop> callback)
	{
		ClientManager.Instance.ProductService.BuyMultiplePrismShopItems(item, delegate(ResponseError err, PrismShop prism)
		{
			if (err != null)
			{
				callback(err, null);
			}
			else
			{
				// Overwrites the caller's item quantity with the configured multi-buy amount, so
				// the drop grants that many.
				item.Quantity = GamedataManager.Instance.Gamedata.Constants.GetPrismShopBuyMultipleAmount();
				Consumables.UpdateClientWithDrops(new List<IConsumable>
				{
					item
				}, "prismshop_multiplebuy");
				PrismCallback(err, prism, callback);
				if (err == null)
				{
					GameEventsManager.Instance.BroadcastMessage("PRODUCT_PURCHASE_SUCCESSFUL");
				}
				else
				{
					GameEventsManager.Instance.BroadcastMessage("PRODUCT_PURCHASE_FAILED");
				}
			}
		});
	}

	/// <summary>
	/// Goes through PrismCallback like the other shop calls, so a paid refresh replaces the cached
	/// shop and resets its notification.
	/// </summary>
	public void PayToRefreshPrismShop(Action<ResponseError, PrismShop> callback)
	{
		ClientManager.Instance.ProductService.PayToRefreshPrismShop(delegate(ResponseError err, PrismShop prism)
		{
			PrismCallback(err, prism, callback);
		});
	}

	public void PurchaseEssence(int essenceQuantity, Action<ResponseError> callback)
	{
		ClientManager.Instance.ProductService.PurchaseEssence(essenceQuantity, callback);
	}

	/// <summary>
	/// On error the cached shop is left untouched and the callback gets a null shop.
	/// </summary>
	private void PrismCallback(ResponseError error, PrismShop prism, Action<ResponseError, PrismShop> callback)
	{
		if (error != null)
		{
			callback(error, null);
		}
		else
		{
			UpdatePrismShop(prism);
			callback(null, prism);
		}
	}

	/// <summary>
	/// The notification ID changes with ExpiresAt. Example: ExpiresAt 12345 gives
	/// "PRISM_SHOP_12345". If that ID already holds a bool, the shop rotation is already flagged
	/// and nothing changes; otherwise all older prism-shop notifications are removed and the new
	/// one is stored.
	/// </summary>
	private void UpdatePrismShop(PrismShop shop)
	{
		_prismShop = shop;
		object notificationForID = NotificationsManager.Instance.GetNotificationForID(NotificationType.PRISM_SHOP, "PRISM_SHOP_" + shop.ExpiresAt);
		if (notificationForID is bool)
		{
			return;
		}
		Dictionary<string, object> notificationsForType = NotificationsManager.Instance.GetNotificationsForType(NotificationType.PRISM_SHOP);
		List<string> list = new List<string>();
		if (notificationsForType != null)
		{
			foreach (string key in notificationsForType.Keys)
			{
				list.Add(key);
			}
		}
		for (int i = 0; i < list.Count; i++)
		{
			NotificationsManager.Instance.RemoveNotification(NotificationType.PRISM_SHOP, list[i]);
		}
		NotificationsManager.Instance.StoreNewNotification(NotificationType.PRISM_SHOP, "PRISM_SHOP_" + shop.ExpiresAt, true);
	}

	/// <summary>
	/// With free tokens the text becomes the localized free label plus the count, for example "Free
	/// (3)"; otherwise it is the price. The sprite tag chosen by currency is prefixed to that text.
	/// In-app products use the store's localized price, or "$" plus Price plus " USD" before prices
	/// arrive, and only when the currency type is 19.
	/// </summary>
	public string FormatPrice(Product p)
	{
		string text = string.Empty;
		text = ((p == null || p.Tokens == null || p.Tokens.Total <= 0) ? p.Price.ToString() : (LocalizationManager.Instance.Localize("ID_BUTTON_FREE") + " (" + p.Tokens.Total + ")"));
		string result = string.Empty;
		switch ((Consumables.Types)p.CurrencyType)
		{
		case Consumables.Types.SoftCurrency:
			result = "<sprite=\"currency\" index=0>" + text;
			break;
		case Consumables.Types.HardCurrency:
			result = "<sprite=\"currency\" index=2>" + text;
			break;
		case Consumables.Types.PrismCurrency:
			result = "<sprite=\"currency\" index=4>" + text;
			break;
		case Consumables.Types.InAppPurchase:
			if (p.CurrencyType == 19)
			{
				result = ((p.ProductInfo != null) ? p.ProductInfo.price : ("$" + p.Price + " USD"));
			}
			break;
		default:
			result = text;
			break;
		}
		return result;
	}

	/// <summary>
	/// Products defer to the other overload; other generic products get only the three
	/// sprite-prefixed currencies or plain text, with no in-app case.
	/// </summary>
	public string FormatPrice(IGenericProduct genericProduct)
	{
		Product product = genericProduct as Product;
		if (product != null)
		{
			return FormatPrice(product);
		}
		string text = genericProduct.GenericProductPrice.ToString();
		string result = string.Empty;
		switch (genericProduct.GenericProductCurrencyType)
		{
		case Consumables.Types.SoftCurrency:
			result = "<sprite=\"currency\" index=0>" + text;
			break;
		case Consumables.Types.HardCurrency:
			result = "<sprite=\"currency\" index=2>" + text;
			break;
		case Consumables.Types.PrismCurrency:
			result = "<sprite=\"currency\" index=4>" + text;
			break;
		default:
			result = text;
			break;
		}
		return result;
	}

	/// <summary>
	/// Each ad request replaces _tapdaqCallBack, so only the latest caller is answered. The user ID
	/// and an ad tag are joined with "###" and passed on with the ad. Only this request may use the
	/// offer wall, when that is enabled.
	/// </summary>
	public void RequestFyberStoreEmeraldsAd(Action<ResponseError, ProductDropWrapper> callback)
	{
		_tapdaqCallBack = callback;
		string userIDandProductToHash = ClientManager.Instance.User.Id + "###tapjoy_store_emeralds";
		ShowRewardedVideo("rewarded-video", userIDandProductToHash, FyberUtils.IsOfferWallEnabled());
	}

	public void RequestPVPChestAd(Action<ResponseError, ProductDropWrapper> callback)
	{
		_tapdaqCallBack = callback;
		string userIDandProductToHash = ClientManager.Instance.User.Id + "###tapdaq_pvp_chest";
		ShowRewardedVideo("rewarded-video", userIDandProductToHash);
	}

	public void RequestPrismRefreshAd(Action<ResponseError, ProductDropWrapper> callback)
	{
		_tapdaqCallBack = callback;
		string userIDandProductToHash = ClientManager.Instance.User.Id + "###tapdaq_prism_refresh";
		ShowRewardedVideo("rewarded-video", userIDandProductToHash);
	}

	/// <summary>
	/// Left empty; setup happens in Awake and OnEnable.
	/// </summary>
	public void Start()
	{
	}

	/// <summary>
	/// Sent by ClientManager once the user's data has arrived: the products and the prism shop load then, since
	/// card views, chest slots and the revive offer read them before any store is opened.
	/// </summary>
	private void OnClientDataDownloaded()
	{
		// Errors are only logged; on success GetProductsAndPrismShop has already stored the
		// products and the shop.
		GetProductsAndPrismShop(delegate(ResponseError err, StoreResponse store)
		{
			if (err != null)
			{
				Debug.LogError("Products not loaded: " + err.message);
			}
		});
	}

	/// <summary>
	/// Each handler added here is removed in OnDisable with the same method, so disabling and
	/// re-enabling does not subscribe twice.
	/// </summary>
	public void OnEnable()
	{
		TapjoyUnity.Tapjoy.OnConnectSuccess += HandleConnectSuccess;
		TapjoyUnity.Tapjoy.OnConnectFailure += HandleConnectFailure;
		Tapdaq.TDCallbacks.TapdaqConfigLoaded += OnTapdaqConfigLoaded;
		Tapdaq.TDCallbacks.TapdaqConfigFailedToLoad += OnTapdaqConfigFailToLoad;
		Tapdaq.TDCallbacks.AdAvailable += OnAdAvailable;
		Tapdaq.TDCallbacks.AdNotAvailable += OnAdNotAvailable;
		Tapdaq.TDCallbacks.AdWillDisplay += OnAdStart;
		Tapdaq.TDCallbacks.AdDidDisplay += OnAdFinished;
		Tapdaq.TDCallbacks.RewardVideoValidated += OnRewardVideoValidated;
		TapjoyUnity.TJPlacement.OnContentReady += HandlePlacementContentReady;
		TapjoyUnity.TJPlacement.OnContentDismiss += HandlePlacementContentDismiss;
		TapjoyUnity.TJPlacement.OnRequestFailure += HandlePlacementContentRequestFailure;
		TapjoyUnity.Tapjoy.OnGetCurrencyBalanceResponse += HandleGetCurrencyBalanceResponse;
		TapjoyUnity.Tapjoy.OnGetCurrencyBalanceResponseFailure += HandleGetCurrencyBalanceResponseFailure;
	}

	public void OnDisable()
	{
		TapjoyUnity.Tapjoy.OnConnectSuccess -= HandleConnectSuccess;
		TapjoyUnity.Tapjoy.OnConnectFailure -= HandleConnectFailure;
		Tapdaq.TDCallbacks.TapdaqConfigLoaded -= OnTapdaqConfigLoaded;
		Tapdaq.TDCallbacks.TapdaqConfigFailedToLoad -= OnTapdaqConfigFailToLoad;
		Tapdaq.TDCallbacks.AdAvailable -= OnAdAvailable;
		Tapdaq.TDCallbacks.AdNotAvailable -= OnAdNotAvailable;
		Tapdaq.TDCallbacks.AdWillDisplay -= OnAdStart;
		Tapdaq.TDCallbacks.AdDidDisplay -= OnAdFinished;
		Tapdaq.TDCallbacks.RewardVideoValidated -= OnRewardVideoValidated;
		TapjoyUnity.TJPlacement.OnContentReady -= HandlePlacementContentReady;
		TapjoyUnity.TJPlacement.OnContentDismiss -= HandlePlacementContentDismiss;
		TapjoyUnity.TJPlacement.OnRequestFailure -= HandlePlacementContentRequestFailure;
		TapjoyUnity.Tapjoy.OnGetCurrencyBalanceResponse -= HandleGetCurrencyBalanceResponse;
		TapjoyUnity.Tapjoy.OnGetCurrencyBalanceResponseFailure -= HandleGetCurrencyBalanceResponseFailure;
	}

	private void HandleConnectSuccess()
	{
		// Once Tapjoy connects, an offer-wall placement starts loading and Tapdaq is initialised;
		// OnTapdaqConfigLoaded then preloads a rewarded video.
		placement = TapjoyUnity.TJPlacement.CreatePlacement("offerwall");
		placement.RequestContent();
		Tapdaq.AdManager.Init();
	}

	private void HandleConnectFailure()
	{
		Debug.LogError("--------------");
		Debug.LogError("TAPJOY FAILED");
		Debug.LogError("--------------");
	}

	private void OnTapdaqConfigLoaded()
	{
		Debug.LogError("Tapdaq ready to use");
		Tapdaq.AdManager.LoadRewardedVideo("rewarded-video");
	}

	private void OnTapdaqConfigFailToLoad(Tapdaq.TDAdError error)
	{
		Debug.LogError("Tapdaq failed to initialise" + error);
	}

	/// <summary>
	/// Unity calls this on pause and resume; it is forwarded so Tapdaq can track the app's state.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		Tapdaq.AdManager.OnApplicationPause(pauseStatus);
	}

	private void OnAdAvailable(Tapdaq.TDAdEvent e)
	{
		if (e.adType == "REWARD_AD" && e.tag == "rewarded-video")
		{
			Debug.LogError("Add has been loaded");
		}
	}

	/// <summary>
	/// Ends a pending ad request as aborted. A missing callback is replaced by a no-op, and the
	/// callback is not cleared, so it stays set for later ad events.
	/// </summary>
	public void OnAdNotAvailable(Tapdaq.TDAdEvent ad)
	{
		AudioManager.Instance.ResumeLastMusicAudio();
		Debug.LogError("No video available");
		if (_tapdaqCallBack == null)
		{
			_tapdaqCallBack = delegate
			{
			};
		}
		_tapdaqCallBack(ResponseError.Aborted(), null);
	}

	public void OnAdStart(Tapdaq.TDAdEvent ad)
	{
		Debug.LogError("On Ad start!");
		AnalyticsManager.Instance.ReportActivityEvent("nx_ad_impression", "placeholder");
	}

	public void OnAdFinished(Tapdaq.TDAdEvent ad)
	{
		Debug.LogError("On Ad finish!");
	}

	/// <summary>
	/// Three paths: show the offer wall if it is ready, show a loaded Tapdaq rewarded video, or
	/// start loading again and report an abort right away. The first argument is stored for reward
	/// polling; every caller in this class passes "rewarded-video".
	/// </summary>
	public void ShowRewardedVideo(string productID, string userIDandProductToHash, bool showTapJoyOfferWall = false)
	{
		_tapdaqRequestProductId = productID;
		if (showTapJoyOfferWall)
		{
			if (placement != null && placement.IsContentReady())
			{
				placement.ShowContent();
			}
			else
			{
				// An unready offer wall is replaced with a new placement so the next attempt can
				// succeed, and the current request is aborted.
				if (_tapdaqCallBack == null)
				{
					_tapdaqCallBack = delegate
					{
					};
				}
				placement = TapjoyUnity.TJPlacement.CreatePlacement("offerwall");
				placement.RequestContent();
				_tapdaqCallBack(ResponseError.Aborted(), null);
			}
		}
		else if (Tapdaq.AdManager.IsRewardedVideoReady("rewarded-video"))
		{
			Debug.LogError("About to show add");
			// Music is stopped while the video plays and resumed by OnRewardVideoValidated,
			// OnAdNotAvailable or WaitForAdRewards.
			AudioManager.Instance.StopMusic();
			Tapdaq.AdManager.ShowRewardVideo("rewarded-video", userIDandProductToHash);
		}
		else
		{
			if (_tapdaqCallBack == null)
			{
				_tapdaqCallBack = delegate
				{
				};
			}
			Debug.LogError("Add not available. Going to load for it again!");
			Tapdaq.AdManager.LoadRewardedVideo("rewarded-video");
			_tapdaqCallBack(ResponseError.Aborted(), null);
		}
	}

	/// <summary>
	/// An invalid reward ends the request as aborted; a valid one starts polling the server from
	/// attempt 0.
	/// </summary>
	private void OnRewardVideoValidated(Tapdaq.TDVideoReward videoReward)
	{
		Debug.LogError(string.Concat("I got ", videoReward.RewardAmount, " of ", videoReward.RewardName, "   tag=", videoReward.Tag, " IsRewardValid ", videoReward.RewardValid, " CustomJson: ", videoReward.RewardJson));
		AudioManager.Instance.ResumeLastMusicAudio();
		AnalyticsManager.Instance.ReportActivityEvent("nx_ad_engagement", "placeholder");
		if (_tapdaqCallBack == null)
		{
			_tapdaqCallBack = delegate
			{
			};
		}
		if (!videoReward.RewardValid)
		{
			_tapdaqCallBack(ResponseError.Aborted(), null);
			return;
		}
		WaitForAdRewards(0);
	}

	private void HandlePlacementContentReady(TapjoyUnity.TJPlacement placementCalled)
	{
		Debug.LogError("Tapjoy: HandlePlacementContentReady()");
	}

	/// <summary>
	/// Every failure immediately creates and requests a new offer-wall placement.
	/// </summary>
	private void HandlePlacementContentRequestFailure(TapjoyUnity.TJPlacement placementCalled, string error)
	{
		Debug.LogError("Tapjoy: HandlePlacementContentRequestFailure()");
		placement = TapjoyUnity.TJPlacement.CreatePlacement("offerwall");
		placement.RequestContent();
	}

	/// <summary>
	/// Only the current placement counts; closing it starts reward polling and prepares a new
	/// placement for the next show.
	/// </summary>
	private void HandlePlacementContentDismiss(TapjoyUnity.TJPlacement placementCalled)
	{
		Debug.LogError("Tapjoy: HandlePlacementContentDismiss()");
		if (placementCalled == placement)
		{
			placement = TapjoyUnity.TJPlacement.CreatePlacement("offerwall");
			placement.RequestContent();
			WaitForAdRewards(0);
		}
	}

	public void HandleGetCurrencyBalanceResponse(string currencyName, int balance)
	{
		Debug.LogError("Tapjoy: HandleGetCurrencyBalanceResponse() currencyName: " + currencyName + ", balance: " + balance);
	}

	public void HandleGetCurrencyBalanceResponseFailure(string error)
	{
		Debug.LogError("Tapjoy: HandleGetCurrencyBalanceResponseFailure() error: " + error);
	}

	/// <summary>
	/// Polls the server, waiting WaitSeconds() between checks, and retries on each error. Example:
	/// with MaxServerAttempts() of 3, attempts 0 to 3 each query the server, and attempt 4 reports
	/// a timeout. Success answers with an empty ProductDropWrapper.
	/// </summary>
	public void WaitForAdRewards(int attempt)
	{
		if (attempt > FyberUtils.MaxServerAttempts())
		{
			AudioManager.Instance.ResumeLastMusicAudio();
			_tapdaqCallBack(ResponseError.TimedOut(), null);
			return;
		}
		EasyTimer.SetTimeout(delegate
		{
			// The timer callback is moved onto the main thread before the service call and any
			// Unity work.
			MainThreadManager.Instance.QueueEvent(delegate
			{
				IsTapdaqRewardsReady(_tapdaqRequestProductId, delegate(ResponseError err)
				{
					if (err != null)
					{
						Debug.LogError("Retrying call due to error " + err + " and the attempts are : " + attempt);
						WaitForAdRewards(attempt + 1);
					}
					else
					{
						AudioManager.Instance.ResumeLastMusicAudio();
						_tapdaqCallBack(null, new ProductDropWrapper());
					}
				});
			});
		}, FyberUtils.WaitSeconds() * 1000);
	}
}
