using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using UnityEngine;

/// <summary>
/// The billing front of the store. The platform class under it asks the device's store for the
/// prices of the bundle ids and makes the purchases; a purchase's receipt goes to ProductsManager,
/// which has the server validate it before anything is granted. Products are never granted here.
/// </summary>
public abstract class InAppPurchaseManager : MonoBehaviour
{
	/// <summary>
	/// The store's price of one bundle id: price is the store's formatted text, price_val the
	/// amount in currency (an ISO code), as the revenue events report them.
	/// </summary>
	public class ProductInfo
	{
		public string id;
		public string price;
		public string currency;
		public double price_val;
	}

	private static InAppPurchaseManager _instance;

	protected Dictionary<string, ProductInfo> _productList = new Dictionary<string, ProductInfo>();

	/// <summary>
	/// Made on first use, on its own object that outlives scene loads; the device's store answers
	/// by messages to that object. The Android store is the only platform this game has.
	/// </summary>
	public static InAppPurchaseManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("InAppPurchaseManager");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<InAppPurchase_Android>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Prices known so far, by bundle id.
	/// </summary>
	public Dictionary<string, ProductInfo> ProductList
	{
		get { return _productList; }
	}

	public abstract bool IsBillingAvailable { get; }

	/// <summary>
	/// Asks the store for the prices of the ids; callback runs once ProductList holds what the
	/// store knows of them (nothing when billing is unavailable).
	/// </summary>
	public abstract void GetProducts(List<string> ids, Action callback);

	/// <summary>
	/// Starts the store's payment for the product's bundle id. The outcome reaches the callback
	/// ProductsManager.BuyProduct keeps: drops after the server accepted the receipt, or an error.
	/// </summary>
	public abstract void PurchaseItem(Product product);

	/// <summary>
	/// The store took the payment: its receipt goes to the server; onAccepted runs once the server
	/// has validated it and granted the product.
	/// </summary>
	protected void OnStorePurchase(string bundleId, string receipt, Action<Product> onAccepted)
	{
		Product product = ProductsManager.Instance.FindProductByBundleId(bundleId);
		if (product == null || string.IsNullOrEmpty(receipt))
		{
			ProductsManager.Instance.PurchaseFailed("ID_ERROR_PROCESSING_REQUEST");
			return;
		}
		ProductsManager.Instance.CallBuyProduct(product, false, receipt, delegate(ResponseError err, ProductDropWrapper res)
		{
			if (err == null && onAccepted != null)
			{
				onAccepted(product);
			}
		});
	}

	protected void OnStorePurchaseFailed(string error)
	{
		ProductsManager.Instance.PurchaseFailed(string.IsNullOrEmpty(error) ? "ID_PURCHASE_FAILED" : error);
	}
}
