/*
 * Table of evolution rows keyed by string ID, with only the base lookups.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	#region data wrappers
	public class EvolutionWrapper: BaseGameData<EvolutionData, string>
	{
		public EvolutionWrapper()
		{
		}

	}
	#endregion data wrappers
}
