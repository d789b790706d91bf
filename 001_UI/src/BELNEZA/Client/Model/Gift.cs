/*
 * Describes one gift message read from JSON, with its sender, text, item list, UTC timestamp, a
 * type tag and an optional payload; helpers turn the timestamp into local text and test the type
 * tag.
 */
namespace BELNEZA.Client.Model
{
	using Newtonsoft.Json;
	using System.Collections.Generic;
	using BELNEZA.Client.Gamedata;

	public class Gift
	{
		[JsonProperty("_id")]
		public string ID;

		[JsonProperty("_uid")]
		public string UID;

		[JsonProperty("subject")]
		public string Subject;

		[JsonProperty("from")]
		public string From;

		[JsonProperty("message")]
		public string Message;

		[JsonProperty("orig_items")]
		public List<GiftItem> Items;

		[JsonProperty("timestamp")]
		public long TimeStamp;

		[JsonProperty("type")]
		public string Type;

		[JsonProperty("payload")]
		public GiftMessagePayload Payload;

		public string FormattedTimestamp()
		{
			// Converts the UTC timestamp to local time through ClientManager, then formats it with
			// the "F" full date and time pattern of the current culture.
			return ClientManager.Instance.GetLocalTimeByUTCTimestamp(this.TimeStamp).ToString("F");
		}

		public bool IsRainbowRoadGift()
		{
			// True only for the exact, case-sensitive tag "rainbow_road"; a null or empty Type
			// gives false, and the PvP check below works the same way.
			return !string.IsNullOrEmpty(this.Type) && this.Type.Equals("rainbow_road");
		}

		public bool IsPvpSeasonGift()
		{
			return !string.IsNullOrEmpty(this.Type) && this.Type.Equals("pvp_seasons");
		}
	}
}
