/*
 * Holds a manifest of assets that Newtonsoft.Json maps to snake_case keys: a list of entries, each
 * with a name, an uncompressed name, a CRC and a size, plus a constructor that copies an entry
 * field by field.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

/// <summary>
/// Manifest information to describe all assets to be supported.
/// </summary>
[System.Serializable]
public class ManifestInfo
{
    /// <summary>
    /// Starts as an empty list, so it is empty rather than null when the JSON has no "asset_list"
    /// key.
    /// </summary>
    [JsonProperty(PropertyName = "asset_list")]
    public List<ManifestAsset> assetList = new List<ManifestAsset>();

    [System.Serializable]
    public class ManifestAsset
    {
        [JsonProperty(PropertyName = "asset_id")]
        public string assetName = string.Empty;

        [JsonProperty(PropertyName = "uncompressed_asset_id")]
        public string uncompressed_assetName = string.Empty;

        [JsonProperty(PropertyName = "asset_crc")]
        public UInt32 assetCRC = 0;

        [JsonProperty(PropertyName = "asset_size")]
        public long assetSize = 0;

        /** Constructor */
        public ManifestAsset() { }

        /** Build from an existing object */
        public ManifestAsset(ManifestAsset src)
        {
            // Copies all four fields; the strings are immutable, so the copy and src share no
            // mutable state, and a null src throws NullReferenceException.
            assetName = src.assetName;
            uncompressed_assetName = src.uncompressed_assetName;
            assetCRC = src.assetCRC;
            assetSize = src.assetSize;
        }
    }
}
