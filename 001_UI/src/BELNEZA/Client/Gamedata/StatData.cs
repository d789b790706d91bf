/*
 * Holds one string-keyed row of stat ranges, each stat stored as a Base and Max pair of SafeInt
 * fields, and serves them as StatInfo objects. GetInfo builds a StatInfo by reflection the first
 * time a StatDataType is asked for and caches it; Growth and GetStatInfoList both go through
 * GetInfo, so they share those cached objects.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata
{
    public class StatWrapper : BaseGameData<StatData, string>
    {
    }

    public class StatData
    {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("init_base"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt InitiativeBase;

        [JsonProperty("init_max"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt InitiativeMax;

        [JsonProperty("hp_base"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt HealthBase;

        [JsonProperty("hp_max"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt HealthMax;

        [JsonProperty("str_base"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt StrengthBase;

        [JsonProperty("str_max"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt StrengthMax;

        [JsonProperty("def_base"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt DefenseBase;

        [JsonProperty("def_max"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt DefenseMax;

        [JsonProperty("eva_base"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt EvasionBase;

        [JsonProperty("eva_max"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt EvasionMax;

        [JsonProperty("crit_base"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt LuckBase;

        [JsonProperty("crit_max"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt LuckMax;

        [JsonProperty("offset"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Offset;

        /// <summary>
        /// Per-row cache that is never cleared: a field changed after the first GetInfo for a type
        /// is not seen again for that type.
        /// </summary>
        Dictionary<StatDataType, StatInfo> _typeCache = new Dictionary<StatDataType, StatInfo>();
        List<StatInfo> _typeListCache = new List<StatInfo>();

        /// <summary>
        /// Leaving rarity at -1 gives character growth; any other rarity gives companion growth, as
        /// chosen in StatInfo.Growth.
        /// </summary>
        public int Growth(StatDataType type, int level, int rarity = -1)
        {
            return GetInfo(type).Growth(level, rarity);
        }

        public StatInfo GetInfo(StatDataType type)
        {
            if (!_typeCache.ContainsKey(type))
            {
                // The enum name picks the fields, so a member named Health reads HealthBase and
                // HealthMax; a name with no such fields gives 0 for both.
                _typeCache.Add(type, StatInfo.ValueOf(this, type.ToString()));
            }
            return _typeCache[type];
        }

        public List<StatInfo> GetStatInfoList()
        {
           // Filled only once, while empty; callers all get this same list, so changing it changes
           // later results.
           if (_typeListCache.Count > 0)
                return _typeListCache;

            string[] names = Enum.GetNames(typeof(StatDataType));
            for (int i = 0; i < names.Length; i++)
            {
                // Each name is parsed back to its enum value so the entry comes from, or lands in,
                // the shared per-type cache.
                StatDataType statType = (StatDataType)Enum.Parse(typeof(StatDataType), names[i]);
                _typeListCache.Add(GetInfo(statType));
            }
            return _typeListCache;        
        }

    }

    
}
