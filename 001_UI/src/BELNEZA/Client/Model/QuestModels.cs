/*
 * Holds server-side quest progress: each Achievement carries the player's progress and claim state
 * for one achievement ID and resolves its static definition from gamedata on demand. Quest groups
 * a set of achievements under a type with an expiry timestamp.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client.Model
{
    public class Achievement
    {
        [JsonProperty("id")]
        public string ID;
        [JsonProperty("completed")]
        public bool Completed;
        [JsonProperty("progress")]
        public int Progress;
        [JsonProperty("total")]
        public int Total;
        [JsonProperty("claimed")]
        public bool Claimed;

        /// <summary>
        /// Gets the achievement data from the gamedata.
        /// </summary>
        /// <returns>The achievement data.</returns>
        public AchievementData GetAchievementData()
        {
            // The lookup runs on every call; the result is not cached on the instance.
            return GamedataManager.Instance.Gamedata.Achievements.FindByPK(ID);
        }
    }

    public class Quest
    {
        [JsonProperty("type")]
        public QuestType Type;
        [JsonProperty("e_at")]
        public long ExpiresAt;
        [JsonProperty("items")]
        public List<Achievement> Achievements;
    }
}
