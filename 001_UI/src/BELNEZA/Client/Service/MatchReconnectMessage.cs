/*
 * Holds the state a client receives to rejoin a match: identifier, seed, last turn count and
 * index, per-actor turn counts, players, past turn outputs, and the equipped, empowered and
 * active-property lists that StartGameMessage and PVPAction also carry. Each list starts empty, so
 * it is non-null when its key is absent. ActorTurnCounts is an array with no initializer, so it
 * stays null in that case.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Match reconnect message.
    /// </summary>
    public class MatchReconnectMessage
    {
        /// <summary>
        /// Read from the key _id, unlike the match_id key used by the other message classes here.
        /// </summary>
        [JsonProperty(PropertyName = "_id")]
        public string MatchId;

        [JsonProperty(PropertyName = "seed")]
        public int Seed;

        [JsonProperty (PropertyName = "last_turn_count")]
        public int LastTurnCount;

        [JsonProperty (PropertyName = "last_turn_index")]
        public int LastTurnIndex;

        [JsonProperty(PropertyName = "async")]
        public bool AsyncMatch;

        [JsonProperty(PropertyName = "venue")]
        public string Venue;

        [JsonProperty(PropertyName = "actor_turn_counts")]
        public int[] ActorTurnCounts;


        [JsonProperty(PropertyName = "players")]
        public List<PlayerInfo> Players = new List<PlayerInfo>();

        [JsonProperty(PropertyName = "turns")]
        public List<OutputData> Turns = new List<OutputData>();

        [JsonProperty(PropertyName = "equipped_abilities")]
        public List<EquippedAbilityData> EquippedAbilities = new List<EquippedAbilityData>();

        [JsonProperty(PropertyName = "empowered_abilities")]
        public List<EmpoweredAbilityData> EmpoweredAbilities = new List<EmpoweredAbilityData>();

        [JsonProperty(PropertyName = "active_properties")]
        public List<ActivePropertyData> ActiveProperties = new List<ActivePropertyData>();
    }
}
