/*
 * Holds one character's deserialized data (class, affinity, element and ailment lists, ability
 * IDs) and presents it as a consumable with a fixed type, an icon path built from the ID,
 * localized text and a quantity. Ability IDs are resolved into AbilityData through the shared
 * GamedataManager tables on each request, so results follow whatever those tables hold at call
 * time. Two class checks classify characters: an instance test over four classes, and a static
 * test that also accepts JACK.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using GameplayCommon;

namespace BELNEZA.Client.Gamedata
{
	#region game data models

	public class CharacterData : IConsumable
	{
		#region serialized members

		/// <summary>
		/// (primary key)
		/// </summary>

		[JsonProperty("id")]
		public string ID;

		[JsonProperty("mid")]
		public string ModelID;

		[JsonProperty("fid")]
		public string FriendlyName;

		[JsonProperty("did")]
		public string Description;

		[JsonProperty("cls")]
		public GameplayCommon.ClassTypes ClassType;

		[JsonProperty("atyp")]
		public GameplayCommon.AffinityTypes AffinityType;

		[JsonProperty("eid")]
		public string EvoLookup;

		[JsonProperty("base_abil")]
		public string BaseAbility;

		[JsonProperty("initial_abils")]
		public List<string> AbilityIDs;

		[JsonProperty("hidden_abils")]
		public List<string> HiddenAbilities;

		[JsonProperty("elem_st")]
		public List<GameplayCommon.ElementTypes> ElementStrengths;

		[JsonProperty("elem_wk")]
		public List<GameplayCommon.ElementTypes> ElementWeaknesses;

		[JsonProperty("elem_nu")]
		public List<GameplayCommon.ElementTypes> ElementNull;

		[JsonProperty("elem_dr")]
		public List<GameplayCommon.ElementTypes> ElementDrain;

		[JsonProperty("ail_nu")]
		public List<string> AilmentNull;

		[JsonProperty("ail_wk")]
		public List<string> AilmentWeakness;
        #endregion

        public CharacterData()
        {
        }

        /// <summary>
        /// Starts at 1 and is what GetQuantity reports; nothing in this class changes it.
        /// </summary>
        public int _quantity = 1;

        /// <summary>
        /// Not cached: each read builds a new list by calling GetAbilityData.
        /// </summary>
        public List<AbilityData> Abilities
        {
            get
            {
                return GetAbilityData();
            }
        }

        #region method
        public string GetID()
        {
            return ID;
        }

        public Consumables.Types ConsumableType()
        {
            return Consumables.Types.Character;
        }

        public string GetIcon()
        {
            // The icon path is the ID appended to a fixed folder prefix, so an ID of "abc" gives
            // "UI/CommonIcons/icon_abc".
            return "UI/CommonIcons/icon_" + ID;
        }

        public string GetLocalizedName()
        {
            return LocalizationManager.Instance.Localize(FriendlyName);
        }
        public string GetLocalizedDescription()
        {
            return LocalizationManager.Instance.Localize(Description);
        }

        public int GetQuantity()
        {
            return _quantity;
        }

        public int GetSellValue()
        {
            return 0;
        }

        public List<AbilityData> GetAbilityData()
        {
	        var abilitiesData = new List<AbilityData> ();
			// Looks up each initial ability ID in order, so the result matches AbilityIDs position
			// by position; a null AbilityIDs list throws here.
			for (var i=0; i<AbilityIDs.Count; ++i) {
				var abilityData = GamedataManager.Instance.Gamedata.Abilities.FindByPK (AbilityIDs[i]);
				abilitiesData.Add (abilityData);
			}
			return abilitiesData;
		}

        /// <summary>
        /// Checks only the initial AbilityIDs; BaseAbility and HiddenAbilities are not consulted.
        /// </summary>
        public bool CanUseAbility(string id)
        {
            foreach (string abil in AbilityIDs)
            {
                if (id == abil)
                    return true;
            }
            return false;
        }

        public bool IsBaseCharacter()
        {
            return ClassType == ClassTypes.OPHELIA ||
                    ClassType == ClassTypes.SCARECROW ||
                    ClassType == ClassTypes.TINMAN ||
                    ClassType == ClassTypes.LION;
        }

        /// <summary>
        /// Unlike IsBaseCharacter, this is static, takes a class value and also counts JACK; every
        /// other class returns false.
        /// </summary>
        public static bool IsHeroCharacter(ClassTypes characterClass)
        {
            switch (characterClass)
            {
                case ClassTypes.OPHELIA:
                case ClassTypes.SCARECROW:
                case ClassTypes.TINMAN:
                case ClassTypes.LION:
                case ClassTypes.JACK:
                    return true;
                default:
                    return false;
            }
        }

        #endregion method
    }

    #endregion game data models

}
