/*
 * Result of a product claim: the granted drops, the tokens, the next subscription claim time and a
 * receipt id.
 */
namespace BELNEZA.Client.Model
{
	using System.Collections.Generic;
	using Newtonsoft.Json;

	public class ProductDropWrapper
	{
		[JsonProperty("drops")]
		public List<ProductDrop> Drops;

		[JsonProperty("tokens")]
		public ProductTokens Tokens;

		[JsonProperty("next_claim")]
		public int SubscriptionNextClaimAt;

		/// <summary>
		/// Starts as empty rather than null, so it stays empty if the JSON has no such key.
		/// </summary>
		[JsonProperty("receipt_id")]
		public string receipt = string.Empty;
	}
}
