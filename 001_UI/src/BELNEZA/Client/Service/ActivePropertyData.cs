/*
 * Carries one active property linking a source unit to a target unit as a Json.NET data object. It
 * maps short and snake-case JSON keys onto PascalCase fields and holds data only, with no
 * behavior.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Active property data.
    /// </summary>
    public class ActivePropertyData
    {
        [JsonProperty(PropertyName = "srcUid")]
        public int SourceUID;

        [JsonProperty(PropertyName = "trgUid")]
        public int TargetUID;

        [JsonProperty(PropertyName = "property_id")]
        public string PropertyID;

        [JsonProperty(PropertyName = "total_applied")]
        public int TotalApplied;

        [JsonProperty(PropertyName = "game_turn_added")]
        public int GameTurnAdded;

        [JsonProperty(PropertyName = "expiry")]
        public int Expiry;

        [JsonProperty(PropertyName = "affinity_icon_active")]
        public bool AffinityIconActiveProperty;

        /// <summary>
        /// Starts as an empty string rather than null, so it stays non-null when the JSON has no
        /// affinity_icon_id key.
        /// </summary>
        [JsonProperty(PropertyName = "affinity_icon_id")]
        public string AffinityIconID = string.Empty;
    }
}
