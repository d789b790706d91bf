using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Check connection message.
    /// </summary>
    public class CheckConnectionMessage
    {
        /// <summary>
        /// Only the match is named; the message carries no player data.
        /// </summary>
        [JsonProperty(PropertyName = "match_id")]
        public string match_id;
    }
}
