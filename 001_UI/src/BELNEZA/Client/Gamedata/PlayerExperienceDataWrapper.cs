/*
 * Computes progress through a level as xp over the next level's XpReq, capped at 1: xp 50 against
 * 200 gives 0.25, and a missing next level gives 1.
 */
namespace BELNEZA.Client.Gamedata
{
	public class PlayerExperienceDataWrapper : BaseGameData<PlayerExperienceData, int> 
	{
		public float CompletedLevelPercentage(int level, int xp)
		{
            ExperienceData data = FindByPK(level+1);
            if(data == null)
            {
                return 1.0f;
            }

            float percent = (float)xp / (float)data.XpReq;
            if(percent > 1f)
            {
                percent = 1f;
            }
            return percent;
		}
	}
}
