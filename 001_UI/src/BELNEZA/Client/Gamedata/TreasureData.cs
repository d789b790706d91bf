using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    /// <summary>
    /// Table of treasures keyed by string.
    /// </summary>
    public class TreasureWrapper : BaseGameData<TreasureData, string>
    {
    }

    public class TreasureData
    {
        /// <summary>
        /// Treasure I.D.
        /// </summary>
        [JsonProperty("id")]
        public string ID;

        /// <summary>
        /// Name of the treasure's asset.
        /// </summary>
        [JsonProperty("asset")]
        public string AssetName;
    }
}
