/*
 * Holds what a client needs to begin a match: identifier, seed, outputs so far, last turn count
 * and index, and the equipped, empowered, active-property and per-actor turn-count lists. Apart
 * from Output, every list starts empty, so it is non-null if its key is missing.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Start game message.
    /// </summary>
    public class StartGameMessage
    {
        [JsonProperty(PropertyName = "match_id")]
        public string match_id;

        [JsonProperty(PropertyName = "seed")]
        public int seed;

        [JsonProperty(PropertyName = "output")]
        public List<OutputData> Output;

        [JsonProperty (PropertyName = "last_turn_count")]
        public int LastTurnCount;

        [JsonProperty (PropertyName = "last_turn_index")]
        public int LastTurnIndex;

        [JsonProperty(PropertyName = "equipped_abilities")]
        public List<EquippedAbilityData> EquippedAbilities = new List<EquippedAbilityData>();

        [JsonProperty(PropertyName = "empowered_abilities")]
        public List<EmpoweredAbilityData> EmpoweredAbilities = new List<EmpoweredAbilityData>();

        [JsonProperty(PropertyName = "active_properties")]
        public List<ActivePropertyData> ActiveProperties = new List<ActivePropertyData>();

        /// <summary>
        /// A List here, while MatchReconnectMessage reads the same key into an int array.
        /// </summary>
        [JsonProperty(PropertyName = "actor_turn_counts")]
        public List<int> ActorTurnCounts = new List<int>();
    }
}
