namespace BELNEZA.Client.Gamedata {
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using BELNEZA.Keystone;
    using Newtonsoft.Json;
    /// <summary>
    /// Battle property definition read from JSON; values are set only by deserialization through
    /// the private setters.
    /// </summary>
    public class PropertyData {

        /// <summary>
        /// Older spelling of the property types, kept for the callers that still use it.
        /// </summary>
        public static class PROPERTY_TYPES {
            public const GameplayCommon.PropertyTypes DAMAGE = GameplayCommon.PropertyTypes.DAMAGE;
        }

        /// <summary>
        /// property I.D. Stats are their ID.
        /// </summary>
		[JsonProperty("id")]
		public string ID;

        /// <summary>
        /// This is the Property's family, the type of state. E.g. Heal, Poison, Stun etc.
        /// </summary>
		[JsonProperty("fam")]
        public string Family { get; private set;}

        /// <summary>
        /// This will determine how attribute modifiers change a facet if the property is a property modifier.
        /// Dev Notes: Not applicable in the move data, only for in-battle properties.
        /// </summary>
        [JsonProperty("mtyp")]
        public GameplayCommon.ModTypes ModType { get; private set;}

        /// <summary>
        /// Picks the kind of property this is, separately from the Family that names its state.
        /// </summary>
        [JsonProperty("ptyp")]
        public GameplayCommon.PropertyTypes PropertyType { get; private set;}

        /// <summary>
        /// This is the property's textID, the description is the description of this property.
        /// </summary>
        [JsonProperty("tid")]
        public string TID { get; private set;}

        /// <summary>
        /// This is the power of the property, before any increases. I.e. a heal for 100.
        /// </summary>
        [JsonProperty("base_pow"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt BasePower{ get; private set;}

        /// <summary>
        /// This is the maximum power of a property, before resistances and other reductions.
        /// </summary>
        [JsonProperty("max_pow"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt MaxPower { get; private set; }

        /// <summary>
        /// A set multiplier for how much health to normalize to reduce /boost.
        /// </summary>
        [JsonProperty("hitval"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt HitValue { get; private set; }

        /// <summary>
        /// Stat this is based on, e.g. strength.
        /// </summary>
        [JsonProperty("attribute")]
        public string Attribute { get; private set; }

        /// <summary>
        /// This is the percentage of the stat, the base from which we will calculate the modifier
        /// </summary>
        [JsonProperty("att_bas"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt AttributeBase { get; private set; }

        /// <summary>
        /// This is the value the stat is modded by.
        /// </summary>
        [JsonProperty("att_mult"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt AttributeMod { get; private set; }

        /// <summary>
        /// This is the owner of the attribute, e.g. the specific henchman
        /// that this attribute applies to. Given via Henchman ID.
        /// </summary>
        [JsonProperty("att_src")]
        public string AttributeSource { get; private set; }

        /// <summary>
        /// This is how long the property lasts. -1 for infinite, 0 for instant, 1 and n for a positive integer.
        /// </summary>
        [JsonProperty("dur"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Duration { get; private set; }

        /// <summary>
        /// This is set if the property can be stacked. This is only set from states, stacking will replace existing properties
        /// if the property is a move property.
        /// </summary>
        [JsonProperty("stack"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Stack { get; private set; }

        /// <summary>
        /// This is how likely the property will apply in a hit.
        /// </summary>
        [JsonProperty("hitchance"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Chance { get; private set; }

        /// <summary>
        /// This is the rate the ability will crit at.
        /// </summary>
        [JsonProperty("crit_rate"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt CritRate { get; private set; }

        /// <summary>
        /// This is the additional damage multiplier a property will deal if it hits critically.
        /// </summary>
        [JsonProperty("crit_dmg"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt CritDamage { get; private set; }

        /// <summary>
        /// This is set true if the property cannot be dodged.
        /// </summary>
        [JsonProperty("precise")]
        public bool PreciseHit { get; private set; }

        /// <summary>
        /// This is set if the attribute effect can be changed. (mathematical only)
        /// </summary>
        [JsonProperty("modable")]
        public bool CanModAttribute { get; private set; }

        /// <summary>
        /// Read as a SafeInt like the other numeric fields, so the JSON value goes through
        /// SafeIntJsonConverter.
        /// </summary>
        [JsonProperty("mid"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt MightID { get; private set; }

        /// <summary>
        /// Read through SafeIntJsonConverter, like MightID.
        /// </summary>
        [JsonProperty("mwt"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt MightWeight { get; private set; }

        /// <summary>
        /// Like a stat mod, this is a percent.
        /// </summary>
        [JsonProperty("mmod"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt MightMod { get; private set; }
		
		/// <summary>
		/// Returns null when no family is set, so callers must check for null before use.
		/// </summary>
		public FamilyData GetFamilyData()
		{
			if(string.IsNullOrEmpty(Family))
				return null;
			// Looks up the family through the global GamedataManager, so the game data has to be
			// loaded before this is called.
			return GamedataManager.Instance.Gamedata.Families.FindByPK(Family);
		}
    }
}
