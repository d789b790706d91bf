using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using GameplayCommon;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata
{
    /// <summary>
    /// Data for a single ability
    /// </summary>
    public class AbilityData : IConsumable
    {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("fid")]
        public string FriendlyName;
        
        [JsonProperty("cls")]
		public ClassTypes Class;
        
        [JsonProperty("activation")]
        public ActivationTypes ActivationType;
        
        [JsonProperty("req_evo_items")]
        public List<string> EvoReqList;
        
        [JsonProperty("omit")]
        public bool OmitMight;

        [JsonProperty("rarity")]
        public int Rarity;

        [JsonProperty("ability")]
        public AbilityTypes AbilityType;

        [JsonProperty("target")]
        public TargetTypes TargetType;

        [JsonProperty("affinity")]
        public AffinityTypes AffinityType;

        [JsonProperty("element")]
        public ElementTypes ElementType;

		public int Cooldown;

        [JsonProperty ("spc_add")]
        public int SpecialAdd;
        
        [JsonProperty ("spc_cost")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt SpecialCost;
        
        [JsonProperty("mana")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt ManaCost;

        [JsonProperty("chabl")]
        public List<GamedataKeyValueStringInteger> ChildAbilityWeights;

        [JsonProperty("desc")]
        public string Description;

        /// <summary>
        /// Quantity of this item that the player has.
        /// </summary>
        public int _quantity = 1;

        /// <summary>
        /// Reads the list stored in the public field named "spc_mod_" plus the mod number through
        /// reflection, e.g. mod 2 reads field spc_mod_2. The cast requires that field to hold a
        /// List&lt;string&gt;.
        /// </summary>
        public List<PropertyData> GetPropertiesForMod(int mod)
        {
            string modField = "spc_mod_" + mod;
            var propertyIds = (List<string>)this.GetType().GetField(modField).GetValue(this);
            if (propertyIds == null || propertyIds.Count == 0)
            {
                // A missing or empty mod list gives an empty list, not null, so callers can loop
                // over the result without a null check.
                return new List<PropertyData>();
            }

            List<PropertyData> displayProperties = new List<PropertyData>();
            for(int i = 0; i < propertyIds.Count; i++)
            {
                // Each id is looked up in the properties table in list order. The result is added
                // even when the lookup finds nothing.
                PropertyData p = GamedataManager.Instance.Gamedata.Properties.FindByPK(propertyIds[i]);
                displayProperties.Add(p);
            }

            return displayProperties;
        }

        /// <summary>
        /// Returns the id of the consumable.
        /// </summary>
        public string GetID()
        {
            return this.ID;
        }

        /// <summary>
        /// Returns which indexed subgroup of Consumable this item belongs to.
        /// </summary>
        public Consumables.Types ConsumableType()
        {
            return Consumables.Types.Ability;
        }

        /// <summary>
        /// Returns the path where the item thumbnail can be found.
        /// </summary>
        public string GetIcon()
        {
            return "AbilityIcons_Bundle/" + this.ID;
        }

        /// <summary>
        /// Returns the quantity of this item that the player has.
        /// </summary>
        public int GetQuantity()
        {
            return _quantity;
        }

		/// <summary>
		/// Returns bit value this item sells for.
		/// </summary>
		/// <returns>The sell value.</returns>
		public int GetSellValue()
		{
			// Abilities always sell for zero bits.
			return 0; // no value, one of a kind
		}
		/// <summary>
		/// Returns the ability name with the current language localization.
		/// </summary>
		public string GetLocalizedName() {
			return LocalizationManager.Instance.Localize(this.FriendlyName);
		}

		/// <summary>
		/// Gets the localized description.
		/// </summary>
		/// <value>The localized description.</value>
		public string GetLocalizedDescription() {
			return LocalizationManager.Instance.Localize(this.Description);
		}
        /// <summary>
        /// Checks if an ability belongs to a character
        /// </summary>
        public bool Validate(CharacterData c)
		{
            // A null character owns no abilities.
            if(c == null) return false;
            foreach(var a in c.AbilityIDs)
            {
                if(a == this.ID)
                {
                    return true;
                }
            }
			return false;
		}

		/// <summary>
		/// Find all the abilities of a character
		/// </summary>
		/// <returns>The list of abilities for character.</returns>
		/// <param name="library">Library.</param>
		/// <param name="c">C.</param>
		public static List<AbilityData> GetListOfAbilitiesForCharacter(List<AbilityData> library, CharacterData c)
        {
            // Null comes back when either argument is null, but an empty list comes back when
            // nothing matches, so callers must handle both.
            if (c == null || library == null)
            {
                return null;
            }

            List<AbilityData> list = new List<AbilityData>();

			foreach (var a in library)
            {
                if(a.Validate(c))
                {
                    list.Add(a);
                }
            }

            return list;
        }

        /// <summary>
        /// Get the amount of the ability you need to evolve to evo.
        /// </summary>
        /// <param name="evo">Evo.</param>
        public int GetUpgradeRequirement(int evo)
        {
            // The evolution requirement is kept as a string per evo index and parsed here. Index 0
            // reads the first entry, and the value must be a valid integer string.
            return int.Parse(EvoReqList[evo]);
        }
    }
}
