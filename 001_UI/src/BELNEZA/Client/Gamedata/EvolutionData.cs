/*
 * One step in a linked chain of evolution rows. Each step carries its level, level requirement,
 * skin, stat and unlocked gem slots, plus NextEvoId naming the following step. Next-step lookups
 * go through the shared Evolution table. A null or empty NextEvoId marks the last step, and
 * lookups on that step return null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata
{
	#region game data models
	public class EvolutionData
	{
		#region serialized members

		/// <summary>
		/// (primary key)
		/// </summary>
		[JsonProperty("id")]
		public string ID;

		[JsonProperty("stat")]
		public string Stat;

        [JsonProperty("skin")]
        public string Skin;

        [JsonProperty("level")]
        [JsonConverter( typeof(SafeIntJsonConverter) )]
        public SafeInt Level;

        [JsonProperty("level_req")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt LevelRequired;

        [JsonProperty("next_id")]
        public string NextEvoId;

        [JsonProperty("gem_slots_unlocked")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt GemSlotsUnlocked;
		#endregion serialized members

		#region other members
        /// <summary>
        /// Despite the region name, these lists carry JsonProperty and are deserialized like the
        /// fields above.
        /// </summary>
        [JsonProperty("chr_req_items")]
        public List<GamedataKeyValueStringInteger> CharacterRequiredItems;
        [JsonProperty("abil_req_items")]
        public List<GamedataKeyValueStringInteger> AbilityRequiredItems;
		#endregion other members

		#region methods
        /// <summary>
        /// Returns the requirements of the next step, not this one; gives null at the end of the
        /// chain or when the next ID has no row.
        /// </summary>
        public List<GamedataKeyValueStringInteger> GetNextEvoCharacterRequiredItems()
        {
            EvolutionData evoData = GetNextEvoDataInternal();
            if ( evoData == null )
            {
                return null;
            }

            return evoData.CharacterRequiredItems;
        }

        public EvolutionData GetNextEvoData()
        {                                    
            return GetNextEvoDataInternal();
        }

		private EvolutionData GetNextEvoDataInternal()
		{
			if (NextEvoId == null || NextEvoId == string.Empty)
			{
				return null;
			}

			EvolutionData nextEvoData = GamedataManager.Instance.Gamedata.Evolution.FindByPK(NextEvoId);
			if (nextEvoData == null)
			{
				return null;
			}

			return nextEvoData;
		}
		#endregion methods
	}
	#endregion game data models

}
