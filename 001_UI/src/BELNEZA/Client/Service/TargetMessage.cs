/*
 * Pairs a match identifier with one integer target under the keys match_id and target.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Target message.
    /// </summary>
    public class TargetMessage
    {
        [JsonProperty(PropertyName = "match_id")]
        public string match_id;

        [JsonProperty(PropertyName = "target")]
        public int target;
    }
}
