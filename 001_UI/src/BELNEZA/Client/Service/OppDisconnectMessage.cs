using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Opp disconnect message.
    /// </summary>
    public class OppDisconnectMessage
    {
        /// <summary>
        /// Only the match is named; the message carries no player data.
        /// </summary>
        [JsonProperty(PropertyName = "match_id")]
        public string match_id;
    }
}
