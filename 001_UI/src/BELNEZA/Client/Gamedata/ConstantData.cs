/*
 * One key–value row of the constants table; values stay strings and are parsed by
 * ConstantWrapper's typed getters.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    #region game data models
    public class ConstantData
    {
        #region serialized members
        /// <summary>
        /// (primary key)
        /// </summary>
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("value")]
        public string Value;

        #endregion serialized members
    }
    #endregion game data models

}
