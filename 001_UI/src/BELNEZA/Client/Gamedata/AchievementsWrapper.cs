using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Client.Model;

namespace BELNEZA.Client.Gamedata
{
	///<summary>
	/// Wrapper for all the Achievements in game data.
	/// </summary>
	public class AchievementsWrapper : BaseGameData<AchievementData, String>
	{
		/// <summary>
		/// Returns achievements only (those that do not reset time basis).
		/// </summary>
		public List<AchievementData> GetAchievements()
		{
			List<AchievementData> achievements = new List<AchievementData>();
			for (int i = 0; i < this.Items.Count; i++)
			{
				// Entries with a reset frequency are repeating quests, so only those without one
				// count as achievements.
				if (this.Items[i].ResetFreq == null)
				{
					achievements.Add(this.Items[i]);
				}
			}
			return achievements;
		}

        /// <summary>
        /// Returns achievements that player is on only
        /// and turns their current status into format player expects
        /// </summary>
        public List<Achievement> GetDisplayAchievements(List<Achievement> achievements)
        {
            List<Achievement> displayAchievements = new List<Achievement>();
            // This reads from the global game data instance rather than from this wrapper's own
            // Items.
            foreach (AchievementData aData in GamedataManager.Instance.Gamedata.Achievements.GetAchievements())
            {
                // The player's saved entry is matched to the data entry by id, and it is null if
                // the player has no progress on it yet.
                Achievement a = achievements.Find(achievement => aData.Id.Equals(achievement.ID));

                // Filter out going forward unless we are set to to show all quests.
                // We also need to check if this achievement has a prereq. If so, make sure the prereq is completed before we show the current quest.
                if (!Setup.ShowAllQuests && aData.Prereq != null && !achievements.Exists(achievement => (aData.Prereq.Equals(achievement.ID) && achievement.Completed)))
                {
                    continue;
                }

                if (a != null)
                {
                    // Player already claimed, we don't show these.
                    if (a.Claimed)
                    {
                        continue;
                    }
                    else if (a.Completed)
                    {
                        // change the progress to max
                        a.Progress = a.Total;
                    }
                }
                else
                {
                    // An achievement with no saved progress is shown as a fresh entry with a
                    // progress of 0 out of 1.
                    a = new Achievement();
                    a.ID = aData.Id;
                    a.Completed = false;
                    a.Claimed = false;
                    a.Progress = 0;
                    a.Total = 1;
                }
                displayAchievements.Add(a);
            }
            return displayAchievements;
        }

        /// <summary>
        /// Returns Daily quests that the player is on only
        /// and turns their current status into format player expects
        /// </summary>
        public List<Achievement> GetDisplayDailyQuests(Quest quest, List<Achievement> achievements)
        {
            List<Achievement> displayAchievements = new List<Achievement>();
            for (int i = 0; i < quest.Achievements.Count; i++)
            {
                // We need to check if this achievement has a prereq as all these quests are accessible at once.
                if (quest.Achievements[i].GetAchievementData().Prereq != null && !achievements.Exists(achievement => (quest.Achievements[i].GetAchievementData().Prereq.Equals(achievement.ID) && achievement.Completed)))
                {
                    continue;
                }
                // Claimed daily quests are hidden.
                if (quest.Achievements[i].Claimed)
                {
                    continue;
                }

                displayAchievements.Add(quest.Achievements[i]);
            }
            return displayAchievements;
        }
    }
}
