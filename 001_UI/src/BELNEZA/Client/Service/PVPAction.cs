/*
 * Represents one player action in a PvP match as JSON. It holds the chosen action and position, a
 * target, the turn count and index of the action, a relinquish-control flag, the acting unit's
 * unique id, and the resulting outputs, ability and property lists. The constructor sets the
 * starting values, and ToString formats the scalar fields into one line of text.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Pvp action.
    /// </summary>
    public class PVPAction
    {
        [JsonProperty(PropertyName = "match_id")]
        public string match_id;

        [JsonProperty(PropertyName = "action_id")]
        public string action_id;

        [JsonProperty(PropertyName = "pos_index")]
        public int pos_index;

        [JsonProperty(PropertyName = "target")]
        public int target;

        [JsonProperty(PropertyName = "turn_count")]
        public int TurnCount;

        [JsonProperty(PropertyName = "turn_index")]
        public int TurnIndex;

        [JsonProperty(PropertyName = "relinquish_control")]
        public bool RelinquishControl;

        [JsonProperty(PropertyName = "srcUid")]
        public int SourceUniqueID;
        
        [JsonProperty(PropertyName = "output")]
        public List<OutputData> Output = new List<OutputData>();

        [JsonProperty(PropertyName = "equipped")]
        public List<EquippedAbilityData> EquippedAbilities = new List<EquippedAbilityData>();

        [JsonProperty(PropertyName = "empowered")]
        public List<EmpoweredAbilityData> EmpoweredAbilities = new List<EmpoweredAbilityData>();

        [JsonProperty(PropertyName = "active_properties")]
        public List<ActivePropertyData> ActiveProperties = new List<ActivePropertyData>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BELNEZA.Client.Service.PVPAction"/> class.
        /// </summary>
        public PVPAction()
        {
            // Json.NET runs this constructor first and then sets the fields present in the JSON,
            // so these values remain only for keys that are missing.
            TurnCount = 0;
            Output = new List<OutputData>();
            // Starts as an empty string rather than null, so ToString and other string uses see a
            // non-null value until a match id is set.
            match_id = string.Empty;
            // Starts at -1, not the default 0, so an action whose turn_index was never set does
            // not look like index 0.
            TurnIndex = -1;
        }

        public override string ToString()
        {
            // Lists only the eight scalar fields and leaves out the four lists, so two actions
            // with different outputs can print the same text.
            return string.Format("[PVPAction: match_id={0}, action_id={1}, pos_index={2}, target={3}, TurnCount={4}, RelinquishControl={5}, SourceUniqueID={6}, TurnIndex={7}]", match_id, action_id, pos_index, target, TurnCount, RelinquishControl, SourceUniqueID, TurnIndex);
        }
    }
}
