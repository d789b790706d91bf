/*
 * Token entry read from JSON: its id, expiry time and a reference id.
 */
namespace BELNEZA.Client.Model
{
	using Newtonsoft.Json;

	public class InventoryToken
	{
		[JsonProperty("id")]
		public string Id;

		[JsonProperty("e_at")]
		public int ExpiresAt;

		[JsonProperty("ref_id")]
		public string ReferenceId;
	}
}
