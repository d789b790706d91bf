/*
 * Gives the JSON shape of one emote-response rule for PvP, kept in a string-keyed game-data table:
 * an event and a condition made of a variable, operator, value and comparison type, plus an
 * interval, delays, condition targets and the response emotes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using static BridaRio.Variables;
namespace BELNEZA.Client.Gamedata
{
    public class PVPEmotesAIWrapper : BaseGameData<PVPEmotesAIData, string>
    {
    }

    public class PVPEmotesAIData
    {
        [JsonProperty("action_id")]
        public string ActionID;

        [JsonProperty("event")]
        public string Event;

        [JsonProperty("condition_var")]
        public string ConditionVariable;

        [JsonProperty("condition_op")]
        public string ConditionOperator;

        [JsonProperty("condition_val")]
        public string ConditionValue;

        [JsonProperty("interval")]
        public float Interval = 10f;

        [JsonProperty("delay")]
        public List<float> Delay = new List<float>();

        [JsonProperty("condition_targ")]
        public List<string> ConditionTargets = new List<string>();

        [JsonProperty("res_emote_id")]
        public List<GamedataKeyValueStringInteger> ResponseEmotes = new List<GamedataKeyValueStringInteger>();
        
        /// <summary>
        /// When the JSON has no condition_typ key, the condition is compared as STRING.
        /// </summary>
        [JsonProperty("condition_typ")]
        public ComparisonTypes ConditionType = ComparisonTypes.STRING;

    }
}
