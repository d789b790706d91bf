/*
 * One localization entry: a string id and its text from key desc.
 */
using UnityEngine;
using JsonFx.Json;
using Newtonsoft.Json;
using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client.Gamedata
{
	public class LocalizationData
	{
		[JsonProperty("id")]
		public string ID;

		[JsonProperty("desc")]
		public string Text;
	}
}
