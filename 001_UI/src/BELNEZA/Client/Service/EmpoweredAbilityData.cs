/*
 * Records an ability identifier and a count for one actor's unique id, read from the keys srcUid,
 * abilityId and count.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Empowered ability data.
    /// </summary>
    public class EmpoweredAbilityData
    {
        [JsonProperty(PropertyName = "srcUid")]
        public int ActorUID;

        [JsonProperty(PropertyName = "abilityId")]
        public string AbilityID;

        [JsonProperty(PropertyName = "count")]
        public int Count;
    }
}
