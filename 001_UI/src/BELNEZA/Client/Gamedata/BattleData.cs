using UnityEngine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;
using UnityEngine.SceneManagement;

namespace BELNEZA.Client.Gamedata
{
    /// <summary>
    /// This is the design data for one battle: the enemies with their base levels, the level
    /// scaling limits, and the per-battle overrides.
    /// </summary>
    public class BattleData 
    {
        /// <summary>
        /// Id of the battle data
        /// </summary>
        [JsonProperty("id")]
        public string ID;

        /// <summary>
        /// Description ID
        /// </summary>
        [JsonProperty("did")]
        public string Description;

        /// <summary>
        /// Might
        /// </summary>
        [JsonProperty("might")]
        public int RecommendedMight;

		/// <summary>
		/// Recommended player levels of this battle
		/// </summary>
		[JsonProperty("rec_lv")]
		public int RecommendedLevel;

		/// <summary>
		/// Ideal level for this battle
		/// </summary>
		[JsonProperty("lvideal")]
		public int IdealLevel;

		/// <summary>
		/// Maximum increment to adjust difficulty by.
		/// </summary>
		[JsonProperty("lvdeltau")]
		public int LevelDeltaUpper;

		/// <summary>
		/// Minimum increment to adjust difficulty by.
		/// </summary>
		[JsonProperty("lvdeltad")]
		public int LevelDeltaLower;

		/// <summary>
		/// List of hazard ids
		/// </summary>
		[JsonProperty("hazards")]
		public List<string> Hazards;

		/// <summary>
		/// Recommended character for defeating this battle
		/// </summary>
		[JsonProperty("rec_ch")]
		public string RecommendedCharacter;

        /// <summary>
        /// Battle type
        /// </summary>
        [JsonProperty("battle_type")]
        public string BattleType;
        
        /// <summary>
        /// Scene ID
        /// </summary>
        [JsonProperty("sid")]
        public string SceneID;
        
        /// <summary>
        /// Enemies for this battle
        /// </summary>
        [JsonProperty("enemies")]
        public List<GamedataKeyValueStringInteger> _enemies;

        [JsonProperty("ai_overrides")]
        public List<string> AIOverrides;

        /// <summary>
        /// Percentage to refill character health with according to string, percentage is going to be XX%, where value should only be set between 00 and 10. ex X would be 10%
        /// </summary>
        [JsonProperty("health_restored")]
        public string _healthRestored;

		/// <summary>
		/// Enemies that you will face in battle.
		/// </summary>
		public List<Character> Enemies
        {
            // Every read builds new enemy objects with no level shift, so results should be cached
            // by the caller rather than read repeatedly.
            get { return CreateEnemies(); }
        }

		/// <summary>
		/// Gets enemies with a level delta applied to them.
		/// </summary>
		/// <returns>The adjusted enemies.</returns>
		/// <param name="playerLevel">Player level.</param>
		public List<Character> GetAdjustedEnemies(int playerLevel)
		{
            // Calculate the deltaLevel for enemies
            int deltaLevel = 0;
            // An IdealLevel of zero or below turns off level scaling.
            if(IdealLevel > 0)
            {
			    // The player's distance from the ideal level is clamped to the range from
			    // LevelDeltaLower to LevelDeltaUpper. For example, with ideal 10, range -2 to 3
			    // and player level 20, the shift is +3.
			    deltaLevel = Mathf.Clamp(playerLevel - IdealLevel, LevelDeltaLower, LevelDeltaUpper);
            }

			return CreateEnemies(deltaLevel);
		}

        /// <summary>
        /// Return the percentage float of health that is restored.
        /// </summary>
        public float GetHealthRestored()
        {
            // A missing value restores no health.
            if(string.IsNullOrEmpty(_healthRestored))
            {
                return 0f;
            }

            // Parse string to int
            int healthRestored = 0;
            // The stored value is a whole percent, so "10" gives 0.1. Text that cannot be parsed
            // gives 0.
            if(int.TryParse(_healthRestored, out healthRestored))
            {
                // Convert XX string into XX% float value
                return healthRestored / 100f;
            }
            return 0f;
        }
        
        /// <summary>
        /// The list keeps the same slots as _enemies, including null slots, so position i still
        /// lines up with AIOverrides[i].
        /// </summary>
        private List<Character> CreateEnemies(int levelDelta = 0)
        {
		    List<Character> enemyList = new List<Character>();

            for(int i = 0; i < _enemies.Count; i++)
            {
                // It's ok if there's a mismatch in enemy and ai arrays or if names are not given for the enemies.
				// A mismatch is OK because some battles require empty enemy positions to AI overrides.
				// Will not work the other way around though, just keep in mind.
                if(_enemies[i] == null)
                {
                    enemyList.Add(null);
                    continue;
                }

                GamedataKeyValueStringInteger kvp = _enemies[i];
                // The shift is added to each enemy's base level from the table.
                enemyList.Add(Character.CreateEnemyById(kvp.Key, kvp.GetValue() + levelDelta));
            }

            return enemyList;
        }
    }
}
