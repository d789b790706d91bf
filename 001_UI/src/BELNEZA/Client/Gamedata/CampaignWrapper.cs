using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Client.Model;

namespace BELNEZA.Client.Gamedata
{
    /// <summary>
    /// Campaign nodes are keyed by their string id. Filtering scans the whole table on each call.
    /// </summary>
    public class CampaignWrapper : BaseGameData<CampaignData, String>
    {
		/// <summary>
		/// Filters all campaign data by campaign difficulty and chapter.
		/// </summary>
		/// <param name="campaign">Campaign.</param>
        public List<CampaignData> FilterByCampaign(Campaign campaign)
        {
            List<CampaignData> filteredList = new List<CampaignData>();
            for(int i = 0; i < this.Items.Count; i++)
            {
                // A node must match both the chapter and the difficulty.
                if(this.Items[i].Chapter == campaign.Chapter && this.Items[i].Difficulty == campaign.Difficulty)
                {
                    filteredList.Add(this.Items[i]);
                }
            }
            return filteredList;
        }

        /// <summary>
        /// Returns all campaign data in a pointer-free list
        /// </summary>
        public List<CampaignData> GetAllCampaignData()
        {
            // This is a new list holding the same CampaignData objects, so changing the list does
            // not change the table, but changing an entry does.
            return new List<CampaignData>(this.Items);
        }

        /// <summary>
        /// Get all campaign data that has the specified itemId in either its guaranteed bronze or featured item lists.
        /// Return a list of campaign data paired with the number of times that itemId appears in it's drops
        /// </summary>
        public List<KeyValuePair<CampaignData, int>> GetAllCampaignDataForItem(string itemId)
        {
            List<KeyValuePair<CampaignData, int>> aggregateCampaignData = new List<KeyValuePair<CampaignData, int>>();
            // Null Items and null drop lists are treated as empty here.
            int campaignCount = Items == null ? 0 : Items.Count;
            for (int i = 0; i < campaignCount; i++)
            {
                CampaignData data = Items[i];
                int count = 0;

                int g_bCount = data.GuaranteedBronze == null ? 0 : data.GuaranteedBronze.Count;
                for (int j = 0; j < g_bCount; j++)
                {
                    // Bronze drops add their quantity and each featured entry adds one. For
                    // example, a bronze drop of 3 plus one featured entry gives a count of 4.
                    if (!string.IsNullOrEmpty(data.GuaranteedBronze[j].Key)
                        && data.GuaranteedBronze[j].Key.Equals(itemId))
                        count += data.GuaranteedBronze[j].GetValue();
                }

                int f_count = data.FeaturedItems == null ? 0 : data.FeaturedItems.Count;
                for (int j = 0; j < f_count; j++)
                {
                    if (!string.IsNullOrEmpty(data.FeaturedItems[j])
                        && data.FeaturedItems[j].Equals(itemId))
                        count++;
                }

                // Nodes that never drop the item are left out.
                if (count > 0)
                {
                    aggregateCampaignData.Add(new KeyValuePair<CampaignData,int>(data, count));
                }
            }
            return aggregateCampaignData;
        }
        
        /// <summary>
		/// Gets the first instance of campaign data of the specified chapter, difficulty, and node.
		/// </summary>
		/// <param name="chapter">Chapter.</param>
		/// <param name="difficulty">Difficulty.</param>
		/// <param name="node">Node.</param>
        public CampaignData GetCampaignData(int chapter, int difficulty, int node)
        {
            for (int i = 0; i < this.Items.Count; i++)
            {
                // The first match in table order wins, and null is returned when nothing matches.
                if (this.Items[i].Chapter == chapter && this.Items[i].Difficulty == difficulty && this.Items[i].Node == node)
                {
                    return this.Items[i];
                }   
            }
            return null;
        }

        /// <summary>
		/// Gets the total unlocked nodes by campaign (how many other nodes rely on this node).
		/// </summary>
		/// <returns>The unlocked nodes.</returns>
		/// <param name="campaignData">Campaign data.</param>
        public int TotalUnlockedNodes(CampaignData campaignData)
        {
			int count = 0;
			for(int i = 0; i < this.Items.Count; i++)
			{
                // Nodes with a null PreReqID rely on no other node and are skipped.
                if(this.Items[i] != null && this.Items[i].PreReqID != null && this.Items[i].PreReqID.Equals(campaignData.ID))
				{
                    count++;
				}
			}
			return count;
        }

        /// <summary>
        /// Gets all campaign data for the Rainbow Road campaign, manually put all chapters with a 1000 number prefix
        /// for it to be detected and added.  This was not dynamically done due to the way Rainbow road was going to 
        /// be implemented, in back end files.
        /// </summary>
        /// <returns>The rainbow road campaign data.</returns>
        public List<CampaignData> GetRainbowRoadCampaignData()
        {
            List<CampaignData> rainbowRoadData = new List<CampaignData>();
            for (int i = 0; i < this.Items.Count; i++)
            {
                // Rainbow Road chapters are the ones numbered 1000 or higher.
                if (this.Items[i] != null && this.Items[i].Chapter >= 1000)
                {
                    rainbowRoadData.Add(this.Items[i]);
                }
            }
            return rainbowRoadData;
        }

        /// <summary>
        /// Gets the chapter prereq.  
        /// </summary>
        /// <returns>The chapter prereq.</returns>
        /// <param name="chapter">Chapter.</param>
        public string GetChapterPrereq(int chapter)
        {
            // An empty string means no node in the chapter was found. The first node in table
            // order supplies the prereq.
            string prereq = string.Empty;
            for(int i = 0; i < this.Items.Count; i++)
            {
                if (this.Items[i] != null && this.Items[i].Chapter == chapter)
                {
                    prereq = this.Items[i].PreReqID;
                    break;
                }
            }
            return prereq;
        }
    }
}
