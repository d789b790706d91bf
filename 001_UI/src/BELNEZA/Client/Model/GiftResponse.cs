/*
 * Response shapes for claiming gifts, which returns the claimed gift uids, and for listing gifts.
 */
using System.Collections.Generic;

namespace BELNEZA.Client.Model
{
	using Newtonsoft.Json;

    public class ClaimGiftResponse
    {
	    [JsonProperty("gift_uid")]
	    public List<string> giftsClaimed;
    }

	public class GetGiftsResponse
	{
		[JsonProperty("gifts")]
		public List<Gift> Gifts;
	}
}
