using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Google Play billing through the game's Android activity. Calls go to the activity's billing
/// methods with this object's name; the activity answers with UnitySendMessage to the
/// OnProductsQueried, OnPurchaseSucceeded and OnPurchaseFailed methods below.
/// </summary>
public class InAppPurchase_Android : InAppPurchaseManager
{
	/// <summary>
	/// A purchase the store holds that was not consumed yet, i.e. whose receipt the server may not
	/// have accepted. ProductsManager.ValidateOldReceipts replays them.
	/// </summary>
	public class PurchasedItem
	{
		public string bundleId;
		public string token;
	}

	/// <summary>
	/// What the activity answers to QueryProducts.
	/// </summary>
	private class QueryResult
	{
		public List<ProductInfo> products;
		public List<PurchasedItem> owned;
	}

	public List<PurchasedItem> itemList = new List<PurchasedItem>();

	private Action _productsCallback;

	public override bool IsBillingAvailable
	{
		get { return Activity().Call<bool>("IsBillingAvailable"); }
	}

	public override void GetProducts(List<string> ids, Action callback)
	{
		// Without billing there are no store prices, so the products priced in real money stay
		// unlisted and the caller goes on at once.
		if (!IsBillingAvailable)
		{
			callback();
			return;
		}
		_productsCallback = callback;
		Activity().Call("QueryProducts", gameObject.name, string.Join(",", ids.ToArray()));
	}

	public override void PurchaseItem(Product product)
	{
		if (!IsBillingAvailable || string.IsNullOrEmpty(product.ProductBundleId))
		{
			OnStorePurchaseFailed("ID_PURCHASE_FAILED");
			return;
		}
		Activity().Call("PurchaseProduct", gameObject.name, product.ProductBundleId);
	}

	private void OnProductsQueried(string json)
	{
		QueryResult result = JsonConvert.DeserializeObject<QueryResult>(json);
		if (result != null && result.products != null)
		{
			for (int i = 0; i < result.products.Count; i++)
			{
				_productList[result.products[i].id] = result.products[i];
			}
		}
		if (result != null && result.owned != null)
		{
			itemList.AddRange(result.owned);
		}
		Action callback = _productsCallback;
		_productsCallback = null;
		if (callback != null)
		{
			callback();
		}
		// The product list is in place now, so purchases the server has not accepted yet can be
		// replayed; one per query, the rest on a later one.
		ProductsManager.Instance.ValidateOldReceipts(delegate
		{
		});
	}

	private void OnPurchaseSucceeded(string json)
	{
		PurchasedItem item = JsonConvert.DeserializeObject<PurchasedItem>(json);
		if (item == null)
		{
			OnStorePurchaseFailed(null);
			return;
		}
		// The store item is consumed only once the server has accepted its receipt, so a lost
		// answer leaves it to be replayed.
		OnStorePurchase(item.bundleId, item.token, delegate(Product product)
		{
			Activity().Call("ConsumeProduct", product.ProductBundleId);
		});
	}

	private void OnPurchaseFailed(string error)
	{
		OnStorePurchaseFailed(error);
	}

	private static AndroidJavaObject Activity()
	{
		return new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
	}
}
