using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Opp reconnect message.
    /// </summary>
    public class OppReconnectMessage
    {
        /// <summary>
        /// Only the match is named; the message carries no player data.
        /// </summary>
        [JsonProperty(PropertyName = "match_id")]
        public string match_id;
    }
}
