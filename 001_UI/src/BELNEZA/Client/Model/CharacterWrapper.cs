/*
 * Deserialization target holding the characters and companions lists found under their JSON keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Client.Gamedata;
using GameplayCommon;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Model
{
	public class CharacterWrapper
	{
		[JsonProperty("characters")]
		public List<Character> Characters;
		[JsonProperty("companions")]
		public List<Companion> Companions;
	}
}
