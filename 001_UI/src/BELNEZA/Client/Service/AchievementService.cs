/*
 * Client calls for achievements and quests. GetAchievements fetches both lists and clears the
 * three quest notification categories. It then pushes each achievement's progress percentage to
 * AchievementsManager and re-stores notifications for completed display achievements and daily
 * quests, all before handing the result to the callback. ClaimAchievement posts one achievement id
 * and reports only success or error. Both methods forward a ResponseError unchanged and pass null
 * data on failure.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using BELNEZA.Events;
using Newtonsoft.Json;

namespace BELNEZA.Client.Service
{
	public class ClaimAchievementRequest
	{
		/// <summary>
		/// Serialized under its own field name, a_id, because it has no JsonProperty attribute.
		/// </summary>
		public string a_id;
	}

    public class AchievementsQuestsResponse
    {
        [JsonProperty ("achievements")]
        public List<Achievement> Achievements;

        [JsonProperty ("quests")]
        public List<Quest> Quests;
    }

	public class AchievementService
	{
		#region Constructors
		public AchievementService ()
		{
		}
		#endregion
		#region Methods

		/// <summary>
		/// On success the callback receives res.result even when it is null; progress and
		/// notification updates run first, so the callback sees them already applied.
		/// </summary>
		public void GetAchievements(Action<ResponseError, AchievementsQuestsResponse> callback)
		{
			ClientManager.Instance.Client.At ("/achievements").Get<OZResponseWrapper<AchievementsQuestsResponse>> ((err, res) => 
				{
					if(err != null)
					{
						callback.Invoke (err, null);
					}
					else
					{
                        //reset notifications
                        NotificationsManager.Instance.RemoveAllNotifications(NotificationType.QUESTS);
                        NotificationsManager.Instance.RemoveAllNotifications(NotificationType.DAILY_QUESTS);
                        NotificationsManager.Instance.RemoveAllNotifications(NotificationType.STORY_QUESTS);

						//Get new stuff
						if(res.result != null)
						{
							// The three categories are already cleared at this point, so a null
							// result leaves them empty while still reaching the callback.
							if(res.result.Achievements != null)
							{							
								for(int i = 0 ; i < res.result.Achievements.Count ; i++)
								{
									Achievement a = res.result.Achievements[i];
									AchievementData d = a.GetAchievementData();
									// Achievements with no matching gamedata entry get no progress
									// update.
									if(d != null)
                                    {
									    float achievementProgress = 0.0f;

									    //Completed should always take priority. Some achievement types list progress incorrectly when it's just one condition
									    if(a.Completed)
                                        {
										    achievementProgress = 100.0f;
									    }
                                        else
                                        {
										    // This is float division: progress 3 of total 4 gives
										    // 75, and a zero Total gives Infinity or NaN rather
										    // than throwing.
										    achievementProgress = ((float)a.Progress / (float)a.Total) * 100.0f;
									    }

										AchievementsManager.Instance.UpdateAchievement(d, achievementProgress);
									}
								}
								
								//Refresh notification package if the server responded with achievements
                                List<Achievement> displayAchievements = GamedataManager.Instance.Gamedata.Achievements.GetDisplayAchievements (res.result.Achievements);
                                // Only the gamedata-filtered display subset feeds notifications,
                                // not the full list.
                                UpdateAchievementNotifications (displayAchievements);
							}

                            if(res.result.Quests != null)
                            {
                                for(int i = 0 ; i < res.result.Quests.Count ; i ++)
                                {
                                    Quest q = res.result.Quests[i];

                                    // Non-daily quests add no notifications here; each daily quest
                                    // is matched against the full achievement list, which is null
                                    // if the server sent none.
                                    if(q.Type == QuestType.DAILY)
                                    {
                                        List<Achievement> dailyAchievements = GamedataManager.Instance.Gamedata.Achievements.GetDisplayDailyQuests(q, res.result.Achievements);
                                        UpdateAchievementNotifications(dailyAchievements);
                                    }
                                }
                            }
						}
						callback.Invoke (null, res.result);
					}
				}
			);
		}

		public void ClaimAchievement(Achievement achievement, Action<ResponseError> callback)
		{
			ClaimAchievementRequest body = new ClaimAchievementRequest ();
			// Only the id is sent; the response body is parsed but its content is discarded.
			body.a_id = achievement.ID;
			ClientManager.Instance.Client.At ("/achievements/claim").Body (body).Post<OZResponseWrapper<AchievementsQuestsResponse>> ((err, res) => 
				{
					if(err != null)
					{
						callback.Invoke (err);
					}
					else
					{
						callback.Invoke (null);
					}
				}
			);
		}

        /// <summary>
        /// Each completed achievement is stored under QUESTS and under exactly one of DAILY_QUESTS
        /// or STORY_QUESTS; incomplete ones are ignored.
        /// </summary>
        private void UpdateAchievementNotifications(List<Achievement> achievements)
        {
            for (int i = 0; i < achievements.Count; i++)
            {
                if (achievements[i].Completed)
                {
                    NotificationsManager.Instance.StoreNewNotification(NotificationType.QUESTS, achievements[i].ID);
                    string resetFreq = achievements[i].GetAchievementData().ResetFreq;
                    // This is an exact, case-sensitive match on "DAILY"; any other value, null or
                    // empty, files the achievement under story quests.
                    if(!string.IsNullOrEmpty(resetFreq) && resetFreq.Equals("DAILY"))
                    {
                        NotificationsManager.Instance.StoreNewNotification(NotificationType.DAILY_QUESTS, achievements[i].ID);
                    }
                    else
                    {
                        NotificationsManager.Instance.StoreNewNotification(NotificationType.STORY_QUESTS, achievements[i].ID);
                    }
                }
            }
        }

		#endregion
	}
}
