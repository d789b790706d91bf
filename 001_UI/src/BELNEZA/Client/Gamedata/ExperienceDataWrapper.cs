/*
 * Turns XP into progress toward the next level.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	#region data wrappers
	public class ExperienceDataWrapper: BaseGameData<ExperienceData, int>
	{
		public ExperienceDataWrapper()
		{
		}

      public float CompletedLevelPercentage(int level, int xp)
      {
         // Reads row level+1, so level 4 with xp 150 and a row-5 XpReq of 200 gives 0.75; no next
         // row gives 1.0, and results above 1 are clamped.
         var levelData = FindByPK(level + 1);
         if (levelData == null)
            return 1.0f;

         float percentage = (float)xp / (float)levelData.XpReq;
         if (percentage > 1.0f)
            percentage = 1.0f;
         return percentage;
      }
	}
	#endregion data wrappers
}
