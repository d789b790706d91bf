/*
 * Token counts with an expiry time; Total adds the inventory and count fields, so 3 and 2 give 5.
 */
namespace BELNEZA.Client.Model
{
	using Newtonsoft.Json;

	public class ProductTokens
	{
		[JsonProperty("inventory")]
		public int Inventory;

		[JsonProperty("c")]
		public int Count;

		[JsonProperty("e_at")]
		public long ExpiresAt;

		public int Total
		{
			get
			{
				return this.Inventory + this.Count;
			}
		}
	}
}
