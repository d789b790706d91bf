/*
 * Deserialization shapes for a list of received achievements, read from an "items" array, each
 * resolved by id against the achievement game data.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace BELNEZA.Client
{
    public class AchievementsWrapper
    {
        [JsonProperty("items")]
        public List<AchievementReceived> Achievements;
    }

    public class AchievementReceived
    {
        [JsonProperty("id")]
        public string Id;

        public Gamedata.AchievementData GetAchievementData()
        {
            return GamedataManager.Instance.Gamedata.Achievements.FindByPK(Id);
        }
    }
}
