/*
 * Holds the list of companions that JSON reads from a "companions" key.
 */
namespace BELNEZA.Client.Model
{
	using System.Collections.Generic;
	using Newtonsoft.Json;

	public class CompanionWrapper
	{
		[JsonProperty("companions")]
		public List<Companion> Companions;
	}
}
