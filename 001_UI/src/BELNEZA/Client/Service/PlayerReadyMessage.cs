/*
 * Carries an identifier and a match identifier under the JSON keys id and match_id; it holds no
 * logic.
 */
using System;
using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Player ready message.
    /// </summary>
    [Serializable]
    public class PlayerReadyMessage
    {
        [JsonProperty(PropertyName = "id")]
        public string id;

        [JsonProperty(PropertyName = "match_id")]
        public string match_id;
    }
}
