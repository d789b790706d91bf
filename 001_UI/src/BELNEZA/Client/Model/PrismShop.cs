/*
 * One prism shop offer set from JSON: its id, expiry time, refresh count and refresh price, plus
 * the list of products.
 */
namespace BELNEZA.Client.Model
{
	using Newtonsoft.Json;
	using System.Collections.Generic;

	public class PrismShop
	{
		[JsonProperty("_pid")]
		public string ID;

		[JsonProperty("expires_at")]
		public long ExpiresAt;

		[JsonProperty("p_count")]
		public int RefreshCount;

		[JsonProperty("products")]
		public List<PrismShopItem> Products;

		[JsonProperty("price")]
		public int RefreshPrice;
	}
}
