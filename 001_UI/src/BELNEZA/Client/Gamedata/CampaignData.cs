using UnityEngine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BELNEZA.Client.Gamedata
{
    /// <summary>
    /// This is one campaign map node: its unlock rules, rewards, drop tables, and the battle it
    /// points to.
    /// </summary>
    public class CampaignData 
    {
        /// <summary>
        /// Id of the campaign data
        /// </summary>
        [JsonProperty("id")]
        public string ID;
        
        /// <summary>
        /// Prereq ID
        /// </summary>
        [JsonProperty("prereq")]
        public string PreReqID;

        /// <summary>
        /// item prereq
        /// </summary>
        [JsonProperty("items_prereq")]
        public List<GamedataKeyValueStringInteger> ItemsPreReq;

        [JsonProperty("fid")]
        public string FriendlyName;

        /// <summary>
        /// char prereq
        /// </summary>
        [JsonProperty("chr_prereq")]
        public string CharacterToSelect;

        /// <summary>
        /// If a battle you can replay or not
        /// </summary>
        [JsonProperty("replay")]
        public bool Replay;

        [JsonProperty("chapter")]
        public int Chapter;

        [JsonProperty("diff")]
        public int Difficulty;

        [JsonProperty("node_id")]
        public int Node;
        
        [JsonProperty("nid")]
        public string NodeType;

        /// <summary>
        /// Node ID
        /// </summary>
        [JsonProperty("tid")]
        public string NodeTypeID;

        [JsonProperty("ltid")]
        public string LoadingTip;

        /// <summary>
        /// Dialog intro
        /// </summary>
        [JsonProperty("diid")]
        public string DialogIntro;

        /// <summary>
        /// Dialog outro
        /// </summary>
        [JsonProperty("doid")]
        public string DialogOutro;

        /// <summary>
        /// Energy required to start battle
        /// </summary>
        [JsonProperty("energy")]
        public int EnergyRequired;

        /// <summary>
        /// Player experience for completion
        /// </summary>
        [JsonProperty("p_xp")]
        public int PlayerXP;

        /// <summary>
        /// Character experience for winning
        /// </summary>
        [JsonProperty("chr_win_xp")]
        public int CharacterWinXP;

        /// <summary>
        /// Character xp for losing
        /// </summary>
        [JsonProperty("chr_lose_xp")]
        public int CharacterLoseXP;

		/// <summary>
		/// Dream Shards given on battle win.
		/// </summary>
		[JsonProperty("w_gold")]
		public int CurrencyWin;

		/// <summary>
		/// Dream Shards given on battle loss.
		/// </summary>
		[JsonProperty("l_gold")]
		public int CurrencyLose;

        [JsonProperty("br_g")]
        public List<GamedataKeyValueStringInteger> GuaranteedBronze;

        [JsonProperty("si_g")]
        public List<GamedataKeyValueStringInteger> GuaranteedSilver;

        [JsonProperty("go_g")]
        public List<GamedataKeyValueStringInteger> GuaranteedGold;

        /// <summary>
        /// Random featured items
        /// </summary>
        [JsonProperty("ft_item")]
        public List<string> FeaturedItems;

        /// <summary>
        /// Turn required
        /// </summary>
        [JsonProperty("star_turn_req")]
        public int TurnReqForStar;

        /// <summary>
        /// Health required
        /// </summary>
        [JsonProperty("star_health_req")]
        public float HealthReqForStar;

		/// <summary>
		/// ID of the path to follow in this battle.
		/// </summary>
		[JsonProperty("path_id")]
		public int PathID;

		/// <summary>
		/// Percentage chance to follow the specifed path ID at runtime.
		/// </summary>
		[JsonProperty("path_perc")]
		public float PathPercentage;
        
        /// <summary>
        /// This field is not read anywhere in the code shown.
        /// </summary>
        private CampaignData _protoQuestData;
        
        private BattleData _battleData;

        private static string BATTLE_TYPE = "Battle";

        /// <summary>
        /// Get the battle associated with this CampaignData
        /// </summary>
        /// <returns> Associated BattleData </returns>
        public BattleData GetBattle()
        {
            //if battledata was set on proto quest data, use that
            if (_battleData != null) return _battleData;

			// Only nodes whose type is "Battle" look up a battle, using NodeTypeID as the battle's
			// key.
			if (this.NodeType != BATTLE_TYPE) return null;
            else return GamedataManager.Instance.Gamedata.Battle.FindByPK(NodeTypeID);
        }

		/// <summary>
		/// Gets the icon identifier for this quest data.
		/// </summary>
		/// <returns>The icon identifier.</returns>
		public string GetIconId()
		{
			var battle = GetBattle();
			if (battle == null)
			{
				// Nodes that are not battles use their node type as the icon id.
				return NodeType;
			}

			// A battle with no type gets the plain "Battle" icon.
			if (string.IsNullOrEmpty(battle.BattleType))
			{
				return BATTLE_TYPE;
			}

			return battle.BattleType;
		}

        /// <summary>
        ///  Check if this CampaignData has an associated BattleData with BattleType = "Boss"
        /// </summary>
        /// <returns> True if the battleType = "Boss"; Otherwise false</returns>
        public bool IsBossFight()
        {
            var battle = GetBattle();
            if (battle == null) return false; //if battle is null, then no battledata

			if (String.IsNullOrEmpty(battle.BattleType)) return false;

			// The comparison is exact and case-sensitive.
			return battle.BattleType.Equals("Boss");
        }

		/// <summary>
		/// Gets the localized name of the quest stored in FriendlyName.
		/// </summary>
		/// <returns>The localized name.</returns>
		public string GetLocalizedName() {
			return LocalizationManager.Instance.Localize(this.FriendlyName);

		}

        /// <summary>
        /// Copies some important data from the given campaign data to this one and gives this one
        /// a new, empty BattleData.
        /// </summary>
        public void SetProtoQuestData(CampaignData data)
        {
            // Only the identity and position fields are copied. Rewards, drops and energy keep
            // this object's values. The empty BattleData then takes priority in GetBattle.
            ID = data.ID;
            PreReqID = data.PreReqID;
            FriendlyName = data.FriendlyName;
            Chapter = data.Chapter;
            Difficulty = data.Difficulty;
            Node = data.Node;
            _battleData = new BattleData();
        }

        /// <summary>
        /// Determines if the item for given id is only dropped during a single complete for this data.
        /// </summary>
        /// <param name="id">The item id</param>
        /// <returns>True if the item is only dropped once during this campaign otherwise false</returns>
        public bool IsItemOneTimeDrop(string id)
        {
            // Any bronze drop counts as a one-time drop. Silver, gold and featured items are not
            // checked.
            if (GuaranteedBronze == null) return false;
            for (int i = 0; i < GuaranteedBronze.Count; i++)
            {
                if (GuaranteedBronze[i].Key.Equals(id)) return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the unique treasures that can drop from this campaign data.
        /// </summary>
        public List<IConsumable> GetDisplayTreasures()
        {
            // Bronze, silver and gold keys are de-duplicated against each other, but featured
            // items are appended without that check, so one id can appear twice.
            List<string> uniqueList = new List<string>();

            SearchUniqueItems(GuaranteedBronze, uniqueList);
            SearchUniqueItems(GuaranteedSilver, uniqueList);
            SearchUniqueItems(GuaranteedGold, uniqueList);
            
            if (FeaturedItems != null && FeaturedItems.Count > 0)
            {
                uniqueList.AddRange(FeaturedItems);
            }

            List <IConsumable> treasures = new List<IConsumable>();
            foreach(string itemId in uniqueList)
            {
                // Each item is looked up by key, and the result is added as returned.
                treasures.Add(Consumables.FindItemByKey(itemId));
            }
            return treasures;
        }

        public void SearchUniqueItems(List<GamedataKeyValueStringInteger> items, List<string> uniqueList)
        {
            // A null drop list adds nothing.
            if (items == null) return;
            foreach(GamedataKeyValueStringInteger itemData in items)
            {
                if(!uniqueList.Contains(itemData.Key))
                {
                    uniqueList.Add(itemData.Key);
                }
            }
        }

        private void AddFromDrops(Dictionary<string, IConsumable> uniqueDict, List<GamedataKeyValueStringInteger> drops)
        {
            for (int i = 0; i < drops.Count; i++)
            {
                // The first occurrence of each key is kept, so later duplicates are skipped
                // without a lookup.
                if (uniqueDict.ContainsKey(drops[i].Key))
                {
                    continue;
                }

                IConsumable con = Consumables.FindItemByKey(drops[i].Key);
                uniqueDict.Add(drops[i].Key, con);
            }
        }
    }
}
