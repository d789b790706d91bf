/*
 * Wraps a list of ability identifiers; the list starts empty, so it is non-null when ability_ids
 * is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Equipped ability data.
    /// </summary>
    public class EquippedAbilityData
    {
        [JsonProperty(PropertyName = "ability_ids")]
        public List<string> AbilityIDs = new List<string>();
    }
}
