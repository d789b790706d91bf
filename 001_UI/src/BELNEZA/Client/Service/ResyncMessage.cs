/*
 * Has the same shape as DesyncMessage: a match identifier and an output list that stays null when
 * the JSON omits it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Resync message.
    /// </summary>
    public class ResyncMessage
    {
        [JsonProperty(PropertyName = "match_id")]
        public string match_id;

        [JsonProperty(PropertyName = "output")]
        public List<OutputData> Output;
    }
}
