/*
 * JSON shapes for per-user settings: language, string flags under "fte", a rate-prompt flag, and
 * three audio volumes that keep their default of 1 when the JSON omits them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Model
{
	public class UserSettings
	{
        [JsonProperty("options")]
		public Options Options;
        [JsonProperty("lang")]
		public string Language;
		[JsonProperty("fte")]
		public List<string> FTE;
		[JsonProperty("rate")]
		public bool RateMyAppComplete;
	}
	
	public class Options
	{
		[JsonProperty("music")]
		public float musicVol = 1f;
		[JsonProperty("sfx")]
		public float sfxVol = 1f;
		[JsonProperty("ambience")]
		public float ambienceVol = 1f;
	}
}
