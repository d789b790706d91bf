/*
 * Carries one stat's id, description, Base and Max and turns them into a level-based value.
 * ValueOf fills an instance from a StatData row by reading, through reflection, the fields named
 * key plus Base and key plus Max.
 */
using System;
using System.Reflection;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata
{

    public class StatInfo
    {
        #region ***** Instance Fields  *****
        public string Description;
        public string ID;
        public int Base;
        public int Max;
        #endregion

        #region ***** Constructors  *****
        public StatInfo()
        {
        }

        public StatInfo(StatInfo stat)
        {
            ID = stat.ID;
            Description = stat.Description;
            Base = stat.Base;
            Max = stat.Max;
        }

        #endregion

        #region ***** Public Methods  *****

        /// <summary>
        /// Rarity -1 selects character growth from Base, Max and level; any other rarity is passed
        /// to companion growth.
        /// </summary>
        public int Growth(int level, int rarity = -1)
        {
            if (rarity == -1)
            {
                return GameplayUtility.CalculateCharacterStatGrowth(Base, Max, level);
            }
            return GameplayUtility.CalculateCompanionStatGrowth(Base, Max, rarity, level);
        }

        public static StatInfo ValueOf(StatData data, string key)
        {
            return new StatInfo() { ID = key, Description = key, Base = GetValue(data, key + "Base"), Max = GetValue(data, key + "Max") };
        }


        #endregion

        #region ***** Private Methods ******

        /// <summary>
        /// Finds a public field by its exact, case-sensitive name; a missing field gives 0, and a
        /// field that is not a SafeInt makes the cast throw.
        /// </summary>
        static int GetValue(StatData data, string property)
        {
            Type dataType = data.GetType();
            FieldInfo field = dataType.GetField(property);
            if (field == null)
                return 0;
            return ((SafeInt)field.GetValue(data)).GetValue();
        }

        #endregion
    }
}
