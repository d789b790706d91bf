/*
 * Defines the JSON shapes for campaign data: Campaigns bundles the campaign list with rainbow road
 * event windows and PvP season info. CampaignInfo names a chapter, difficulty and node and can
 * carry potion ids taken from item data. CampaignCompletedResponse extends Campaigns with
 * character progress and drops, turning raw drop pairs into consumables through
 * Consumables.GetRewardConsumables whenever Drops is read.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Service;

namespace BELNEZA.Client.Model
{
    public class Campaigns
    {
        [JsonProperty("campaigns")]
        public List<Campaign> Items;
        [JsonProperty("rainbow")]
        public List<RainbowRoadEvent> RainbowRoadEvent;
        [JsonProperty("pvpInfo")]
        public PVPSeasonInfo PVPSeasonInfo;
    }

    public class CampaignInfo
    {
        [JsonProperty("chapter")]
        public int Chapter;

        [JsonProperty("difficulty")]
        public int Difficulty;

        [JsonProperty("node")]
        public int Node;

        [JsonProperty("value")]
        public int Value;

        [JsonProperty("potions")]
        public List<string> Potions;

        /// <summary>
        /// Leaves every field at its default, which gives Newtonsoft.Json a constructor to use when
        /// deserializing.
        /// </summary>
        public CampaignInfo()
        {

        }

        /// <summary>
        /// Copies only position fields from the game data, leaving Value at zero and Potions null.
        /// </summary>
        public CampaignInfo(CampaignData campaignData)
        {
            Chapter = campaignData.Chapter;
            Difficulty = campaignData.Difficulty;
            Node = campaignData.Node;
        }

        public CampaignInfo(int chapter, int difficulty)
        {
            Chapter = chapter;
            Difficulty = difficulty;
        }

        public CampaignInfo(int chapter, int difficulty, int node)
        {
            Chapter = chapter;
            Difficulty = difficulty;
            Node = node;
        }

        /// <summary>
        /// Replaces any earlier Potions list on each call and stores only item IDs; a null input
        /// gives an empty list, not null.
        /// </summary>
        public void AddConsumables(List<ItemData> consumables)
        {
            Potions = new List<string>();
            if (consumables != null)
            {
                for (int i = 0; i < consumables.Count; i++)
                {
                    Potions.Add(consumables[i].ID);
                }
            }
        }
    }

    public class CampaignCompletedResponse : Campaigns
    {
        [JsonProperty("chr_xp")]
        public int UpdatedCharacterXP;
        [JsonProperty("chr_level")]
        public int UpdatedCharacterLevel;
        [JsonProperty("q_drops")]
        public List<GamedataKeyValueStringInteger> DropsKeyValue;
        [JsonProperty("category_drops")]
        public List<string> CategoryDrops;

        /// <summary>
        /// With no JsonProperty attribute, Newtonsoft.Json matches these fields by their own names.
        /// </summary>
        public bool NewChapterUnlocked;
        public bool LastAvailableChapterComplete;

        /// <summary>
        /// Rebuilt from DropsKeyValue on every read, and ignored so it is never written back to
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public List<IConsumable> Drops
        {
            get
            {
                return Consumables.GetRewardConsumables(DropsKeyValue);
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when there are no category drops.
        /// </summary>
        public string GetFirstCategory()
        {
            if (CategoryDrops == null || CategoryDrops.Count == 0)
            {
                return string.Empty;
            }
            return CategoryDrops[0];
        }
    }

    public class RainbowRoadEvent
    {
        [JsonProperty("start")]
        public long Start;
        [JsonProperty("end")]
        public long End;
        [JsonProperty("_id")]
        public string Id;
    }
}
