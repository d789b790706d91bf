/*
 * Selects first-time-experience rows: either a whole sequence sorted for one ID, or the opening
 * steps that match an ID fragment and a contextual flag.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	#region data wrappers
	public class FTEWrapper: BaseGameData<FTEData, string>
	{
		public FTEWrapper()
		{
		}
        public List<FTEData> GetFTESequence(string id)
        {
            List<FTEData> output = FindMultipleByPK (id);
            output.Sort ();
            return output;
        }
		public List<FTEData> GetAvailableFTE(string id = "fte", bool isContextual = false)
		{
			List<FTEData> fteList = new List<FTEData>();
			for (int i = 0; i < Items.Count; i++)
			{
				FTEData fteData = Items [i];
				// Contains matches anywhere in the ID, so the default "fte" picks every ID holding
				// that substring; only step 1 of each sequence qualifies.
				if ( fteData.ID.Contains( id ) && fteData.Sequence == 1 && isContextual == fteData.ContextualEnabled )
				{
					fteList.Add(fteData);
				}
			}

			return fteList;
		}
	}
	#endregion data wrappers
}
