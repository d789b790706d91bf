using System;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    /// <summary>
    /// Generic Key value class specifically for string, int storing.
    /// </summary>
    public class GamedataKeyValueStringInteger
    {
        [JsonProperty("k")]
        public string Key;

        // Json converts from a string to an int value here.  Get access to the value via the GetValue() function.
        [JsonProperty("v")]
        public string _value;

        /// <summary>
        /// Null or non-numeric text gives 0 instead of throwing.
        /// </summary>
        public int GetValue()
        {
            try
            {
                return int.Parse(_value);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
