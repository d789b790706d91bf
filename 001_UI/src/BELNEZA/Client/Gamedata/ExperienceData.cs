/*
 * One row of the level table, keyed by Level, with its XpReq and XpTot amounts.
 */
using System;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	#region game data models
	public class ExperienceData
	{

        #region serialized members
		[JsonProperty("level")]
		public Int32 Level;

		[JsonProperty("exp_req")]
		public Int32 XpReq;

		[JsonProperty("exp_tot")]
		public Int32 XpTot;

		#endregion serialized members
	}
	#endregion game data models

}
