/*
 * Holds the fields of an Android purchase receipt and fills them from a JSON response. The
 * response's purchaseInfo text is applied onto this instance, and any parse failure is logged
 * instead of thrown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class AndroidReceipt : Receipt
{
	[JsonProperty("purchaseTime")]
	public long purchaseTime;
	[JsonProperty("purchaseState")]
	public int purchaseState;

    [JsonProperty("notificationId")]
    public string notificationId = string.Empty;

    [JsonProperty("orderId")]
    public string orderId = string.Empty;

    [JsonProperty("packageName")]
    public string packageName = string.Empty;

    [JsonProperty("productId")]
    public string productId = string.Empty;

	public AndroidReceipt()
		: base()
	{
	}
	
	public void ParseReceipt(string s)
	{
		try
		{
			var responseData = JObject.Parse(s);
			// A missing purchaseInfo member makes the indexer yield null, so ToString throws and
			// the catch logs it. Otherwise its text is parsed again by PopulateObject.
			var purchaseInfo = responseData["purchaseInfo"].ToString();

			JsonConvert.PopulateObject(purchaseInfo, this);
		}
		catch
		{
			UnityEngine.Debug.LogError("AndroidReceipt: Unable to parse Receipt");
		}
	}
}
