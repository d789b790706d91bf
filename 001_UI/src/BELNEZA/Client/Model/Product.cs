/*
 * Describes a store product read from JSON, with its price, currency, flags for gacha, prism and
 * club offers, featured drops, tokens and subscription times, and exposes it as an
 * IGenericProduct. The item id, consumable type and consumable all come from the first featured
 * drop; with no drops they fall back to null or Ability. Subscription checks compare the stored
 * times with ClientManager's UTC clock, and catalog data is looked up by product id.
 */
namespace BELNEZA.Client.Model
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;
	using BELNEZA.Client.Gamedata;

	public class Product : IGenericProduct
	{
		[JsonProperty("_id")]
		public string ID;

		[JsonProperty("name")]
		public string Name;

		[JsonProperty("desc")]
		public string Description;

		/// <summary>
		/// Numeric currency code. GenericProductCurrencyType casts it to Consumables.Types, and
		/// IsIAP compares it with IAPCurrency.
		/// </summary>
		[JsonProperty("currencyType")]
		public int CurrencyType;

		[JsonProperty("price")]
		public float Price;

		[JsonProperty("gacha")]
		public bool Gacha;

		[JsonProperty("one_time_only")]
		public bool OneTimeOnly;

		[JsonProperty("tot_drops")]
		public int TotalDrops;

		[JsonProperty("prism")]
		public bool Prism;

		[JsonProperty("prism_refresh")]
		public int PrismRefresh;

		[JsonProperty("club")]
		public bool ClubCard;

		[JsonProperty("club_card_days")]
		public int ClubCardDays;

		[JsonProperty("bundle_id")]
		public string ProductBundleId;

		[JsonProperty("items")]
		public List<ProductDrop> FeaturedItems;

		[JsonProperty("tokens")]
		public ProductTokens Tokens;

		[JsonProperty("token_refresh")]
		public int TokenRefresh;

		[JsonProperty("expires")]
		public int ExpiresAt;

		[JsonProperty("category")]
		public string Category;

		[JsonProperty("recipe_name")]
		public string RecipeName;

		[JsonProperty("sub_exp_at")]
		public int SubscriptionExpiresAt;

		[JsonProperty("sub_next_claim")]
		public int SubscriptionNextClaimAt;

		public InAppPurchaseManager.ProductInfo ProductInfo;

		[JsonIgnore]
		public string GenericProductID
		{
			get { return this.ID; }
		}

		[JsonIgnore]
		public Type GenericProductType
		{
			get { return typeof(Product); }
		}

		[JsonIgnore]
		public float GenericProductPrice
		{
			get { return this.Price; }
		}

		[JsonIgnore]
		public string ItemID
		{
			get
			{
				// Only the first featured drop counts. With an empty list the exception is caught
				// right here, so callers get null rather than an exception.
				if (this.FeaturedItems.Count > 0)
				{
					return this.FeaturedItems[0].GetID();
				}
				else
				{
					try {
						throw new InvalidOperationException("If the product doesn't have a featured item we can't get an ID, returning null");
					} catch (InvalidOperationException) {
						return null;
					}
				}
			}
		}

		[JsonIgnore]
		public Consumables.Types GenericProductCurrencyType
		{
			get { return (Consumables.Types)this.CurrencyType; }
		}

		[JsonIgnore]
		public Consumables.Types GenericProductConsumableType
		{
			get
			{
				// An empty list falls back to Consumables.Types.Ability instead of failing.
				if (this.FeaturedItems.Count > 0)
				{
					return this.FeaturedItems[0].ConsumableType();
				}
				else
				{
					try
					{
						throw new InvalidOperationException("If the product doesn't have a featured item we can't get a consumable type, returning ability type");
					}
					catch (InvalidOperationException)
					{
						return Consumables.Types.Ability;
					}
				}
			}
		}

		[JsonIgnore]
		public IConsumable GenericProductGetConsumble
		{
			get
			{
				// Returns the first drop itself, since ProductDrop is an IConsumable; an empty
				// list gives null.
				if (this.FeaturedItems.Count > 0)
				{
					return this.FeaturedItems[0];
				}
				else
				{
					try
					{
						throw new InvalidOperationException("If the product doesn't have a featured item we can't get a consumable, returning null");
					}
					catch (InvalidOperationException)
					{
						return null;
					}
				}
			}
		}

		public bool IsSubscriptionActive()
		{
			double currentTime = ClientManager.Instance.GetUTCTime();
			// Strict comparison: a subscription that expires exactly now counts as inactive.
			return this.SubscriptionExpiresAt > currentTime;
		}

		public int SubscriptionDaysRemaining()
		{
			double diff = this.SubscriptionExpiresAt - ClientManager.Instance.GetUTCTime();
			// Gives whole days, truncated toward zero. For example, 200000 s left gives 2.31, so
			// 2, and 50000 s past expiry gives -0.58, so 0.
			return (int)(diff/86400d);
		}

		public CatalogData GetCatalogData()
		{
			return GamedataManager.Instance.Gamedata.Catalog.FindByProductId(this.ID);
		}

		public string GetCurrencyIconPath()
		{
			// The icon path is the fixed folder plus the text form of whatever Consumables.GetType
			// returns for the stored currency number.
			return "UI/CommonIcons/Currency/" + Consumables.GetType(this.CurrencyType).ToString();
		}

		public bool IsIAP()
		{
			return (int)Consumables.Types.IAPCurrency == this.CurrencyType;
		}
	}
}
