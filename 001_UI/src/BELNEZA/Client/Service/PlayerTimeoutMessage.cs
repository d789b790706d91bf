/*
 * Carries a match identifier, a boolean read from the key pc, and an integer read from the short
 * key tur into the field turn.
 */
using System;
using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Player timeout message.
    /// </summary>
    [Serializable]
    public class PlayerTimeoutMessage
    {
        [JsonProperty(PropertyName = "match_id")]
        public string match_id;

        [JsonProperty(PropertyName = "pc")]
        public bool pc;

        [JsonProperty(PropertyName = "tur")]
        public int turn;
    }
}
