/*
 * Answers feature unlock questions by comparing each row's level with the current user level from
 * ClientManager.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    #region data wrappers
    public class FeatureWrapper : BaseGameData<FeatureData, string>
    {
        public FeatureWrapper()
        {
        }

		public List<FeatureData> GetAbilitySlotUnlockData()
		{
			List<FeatureData> data = new List<FeatureData>();
			// Tries keys ABIL_SLOT_1 to ABIL_SLOT_6; missing keys are skipped, so a list index
			// need not match the slot number.
			for ( int i = 1; i < 7; ++ i )
			{
				FeatureData result = FindByPK($"ABIL_SLOT_{i}");
				if ( result != null )
					data.Add(result);
			}

			return data;
		}
			
        public bool IsLocked(string featureID)
        {
            FeatureData data = FindByPK(featureID);
            // A feature with no row counts as unlocked; a feature is locked only while its level
            // exceeds the user's, so equal levels unlock it.
            if (data != null && (int)data.Level > (int)ClientManager.Instance.UserStat.Level)
            {
                return true;
            }
            return false;
        }

        public int GetUnlockLevel(string featureID)
        {
            FeatureData data = FindByPK(featureID);
            if (data != null )
            {
                return (int)data.Level;
            }
            return 0;
        }
	}
    #endregion data wrappers
}
