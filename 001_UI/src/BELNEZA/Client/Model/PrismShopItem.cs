/*
 * A prism shop product. It inherits the drop fields (type, key, value, bonus) from ProductDrop,
 * adds price and purchase flags, and exposes itself as an IGenericProduct.
 */
namespace BELNEZA.Client.Model
{
	using Newtonsoft.Json;
	using BELNEZA.Client.Gamedata;

	public class PrismShopItem : ProductDrop, IGenericProduct
	{
		/// <summary>
		/// Shop slot uid; this is distinct from GenericProductID and ItemID, which both return the
		/// inherited Key.
		/// </summary>
		[JsonProperty("_uid")]
		public int ID;

		[JsonProperty("price")]
		public int Price;

		[JsonProperty("bought")]
		public bool Bought;

		[JsonProperty("price_multi")]
		public int PriceMulti;

		[JsonProperty("multi")]
		public bool BuyMulti;

		[JsonIgnore]
		public string GenericProductID
		{
			get { return this.GetID(); }
		}

		[JsonIgnore]
		public System.Type GenericProductType
		{
			get { return typeof(PrismShopItem); }
		}

		[JsonIgnore]
		public float GenericProductPrice
		{
			get { return this.Price; }
		}

		[JsonIgnore]
		public string ItemID
		{
			get { return this.GetID(); }
		}

		[JsonIgnore]
		public Consumables.Types GenericProductCurrencyType
		{
			// Always prism currency, whatever the item.
			get { return Consumables.Types.PrismCurrency; }
		}

		[JsonIgnore]
		public Consumables.Types GenericProductConsumableType
		{
			get { return this.ConsumableType(); }
		}

		[JsonIgnore]
		public IConsumable GenericProductGetConsumble
		{
			// The item is its own consumable, since ProductDrop implements IConsumable.
			get { return this; }
		}
	}
}
