/*
 * A feature's unlock requirement: the feature ID and the user level, read as SafeInt, at which the
 * feature opens.
 */
using Newtonsoft.Json;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata
{
    #region game data models
    public class FeatureData
    {
        #region serialized members
        /// <summary>
        /// (primary key)
        /// </summary>
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("lvl")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Level;
        #endregion serialized members
    }
    #endregion game data models

}
