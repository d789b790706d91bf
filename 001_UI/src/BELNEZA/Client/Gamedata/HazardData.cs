/*
 * Holds one hazard definition read from JSON: id, friendly name, icon, family, HUD display string,
 * a hazard type enum, target id, modifier value, trigger count from key dur, and tag filter.
 */
using BELNEZA.Client;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	public class HazardData
	{
		[JsonProperty("id")]
		public string ID;

		[JsonProperty("fid")]
		public string FriendlyName;

		[JsonProperty("icon")]
		public string Icon;

		[JsonProperty("family")]
		public string Family;

		[JsonProperty("hpbar")]
		public string HUDDisplay;

		[JsonProperty("htype")]
		public GameplayCommon.HazardTypes HazardType;

		[JsonProperty("tid")]
		public string TargetID;

		[JsonProperty("mod")]
		public int ModValue;

		[JsonProperty("dur")]
		public int TriggerCount;

		[JsonProperty("tfilter")]
		public string TagFilter;
	}
}
