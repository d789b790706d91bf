/*
 * Models one ability card owned by a character and serves it to card UI through the ICard
 * interface. Its Id, level, evolution and accumulated duplicates come from JSON. Static details
 * such as rarity, mana cost and activation type are looked up from gamedata by Id on every call.
 * Power values and the target-range text are cached fields that only Refresh fills, and Refresh
 * also links the ability's controller back to this instance. Update and ICard.UpdateInfo both end
 * in Refresh, so one of them must run before the cached values mean anything. Upgrade cost,
 * duplicate counts and level limits come from gamedata requirement tables keyed by target level
 * and rarity.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Client.Gamedata;
using GameplayCommon;
using BELNEZA.Keystone;
using UI;

namespace BELNEZA.Client.Model
{
	public class Ability : ICard
	{
		/// <summary>
		/// Gamedata primary key for this ability; every gamedata, controller, notification and icon
		/// lookup below is keyed by it.
		/// </summary>
		[JsonProperty("id")]
		public string Id;
		/// <summary>
		/// Stored as SafeInt and read and written through the custom converter; elsewhere in this
		/// class it is compared and added with plain ints.
		/// </summary>
		[JsonProperty("level"), JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt Level;
		[JsonProperty("evo")]
		public string EvolutionName;
		/// <summary>
		/// Count of duplicates collected toward the next level; IsUpgradable compares it with the
		/// requirement for Level + 1.
		/// </summary>
		[JsonProperty("acc")]
		public int Accumulated;

        /// <summary>
        /// Power at Level - 1, Level and Level + 1, filled by Refresh; all three stay zero until
        /// Refresh finds a controller.
        /// </summary>
        private int _lastPower;
        private int _power;
        private int _nextLevelPower;
        /// <summary>
        /// Empty until Refresh or SetTargetRangeString sets it; TargetType returns it as is.
        /// </summary>
        private string _targetRangeString = string.Empty;
        /// <summary>
        /// Filled lazily by ICard.GetRelativePropertyData; an empty list means it has not been
        /// loaded yet.
        /// </summary>
        private List<PropertyData> _propertyDataSet = new List<PropertyData>();

        public Ability() { }

        /// <summary>
        /// Recomputes the cached target text and powers from the ability's controller. When asset
        /// bundles are in use and the abilities bundle is not available, it returns early and
        /// leaves earlier values in place. It assigns this instance as the controller's
        /// AbilityBase, which ICard.GetRelativeAbilitydata later follows.
        /// </summary>
        public void Refresh()
		{
            if (AssetManager.useBundles)
            {
                UnityEngine.AssetBundle bundle = null;
                AssetManager.Instance.GetBundle("abilities_bundle", out bundle);

                if (bundle == null)
                {
                    return;
                }
            }

			AbilityController controller = AbilityController.GetAbilityController(Id);
			if (controller != null)
			{
				controller.AbilityBase = this;
				_targetRangeString = GetAbilityTargetRange(controller);
				// The three powers are read with the arguments Level - 1, -1 and Level + 1; for
				// Level 5 these are 4, -1 and 6.
				_lastPower = GameplayUtility.GetAbilityDefaultPowerValue(controller, this.Level - 1);
				_power = GameplayUtility.GetAbilityDefaultPowerValue(controller, -1);
				_nextLevelPower = GameplayUtility.GetAbilityDefaultPowerValue(controller, this.Level + 1);
			}
		}

        /// <summary>
        /// Builds a localized target-type string, checking the cases in a fixed order.
        /// Self-cast-only wins over adaptive targeting, which wins over having any secondary
        /// targets (shown as adjacent). Otherwise the range and target types pick the keys. Those
        /// keys are built by appending the enum's ToString name to a prefix, so each enum value
        /// needs a matching localization key.
        /// </summary>
        public static string GetAbilityTargetRange(AbilityController abilityController)
        {
            string targetRangeString = string.Empty;

            if (abilityController.SelfCastOnly)
            {
                targetRangeString = string.Format(LocalizationManager.Instance.Localize("ID_7_3_1_TARGET_TYPE"),
                                                  LocalizationManager.Instance.Localize("ID_TARGET_TYPE_SELFCAST"));
            }
            else if (abilityController.UseAdaptiveTargetValues)
            {
                targetRangeString = string.Format(LocalizationManager.Instance.Localize("ID_7_3_1_TARGET_TYPE"),
                                                  LocalizationManager.Instance.Localize("ID_RANGE_TYPE_" + abilityController.AbilityRangeType.ToString())
                                                  + " " + LocalizationManager.Instance.Localize("ID_TARGET_TYPE_ADAPTIVE"));
            }
            else if (abilityController.SecondaryTargets.Count > 0)
            {
                targetRangeString = string.Format(LocalizationManager.Instance.Localize("ID_7_3_1_TARGET_TYPE"),
                                                  LocalizationManager.Instance.Localize("ID_RANGE_TYPE_" + abilityController.AbilityRangeType.ToString())
                                                  + " " + LocalizationManager.Instance.Localize("ID_TARGET_TYPE_ADJACENT"));
            }

            else
            {
                targetRangeString = string.Format(LocalizationManager.Instance.Localize("ID_7_3_1_TARGET_TYPE"),
                                                  LocalizationManager.Instance.Localize("ID_RANGE_TYPE_" + abilityController.AbilityRangeType.ToString())
                                                  + " " + LocalizationManager.Instance.Localize("ID_TARGET_TYPE_" + abilityController.AbilityTargetType.ToString()));
            }

            return targetRangeString;
        }

        /// <summary>
        /// Overrides the cached text until the next Refresh recomputes it from the controller.
        /// </summary>
        public void SetTargetRangeString(string targetRangeString)
        {
            _targetRangeString = targetRangeString;
        }

		/// <summary>
		/// Copies server progress from another instance with the same Id; the Id itself is not
		/// copied. Level is clamped to MaxLevel, which depends on this ability's rarity, so 25
		/// against a max of 20 is stored as 20. It ends with Refresh so the cached powers match the
		/// new level.
		/// </summary>
		public void Update(Ability a)
		{
			Level = a.Level;
			int maxLevel = MaxLevel();
			if (Level > maxLevel)
			{
				Level = maxLevel;
			}

			EvolutionName = a.EvolutionName;
			Accumulated = a.Accumulated;
			Refresh();
		}

		/// <summary>
		/// Appends the suffix to Id to form the fragment key; Id "x" gives "x_fragment".
		/// </summary>
		public string GetFragmentId()
		{
			return Id + "_fragment";
		}

		public AbilityData GetAbilityData()
		{
			AbilityData data = GamedataManager.Instance.Gamedata.Abilities.FindByPK(Id);
			return data;
		}

		/// <summary>
		/// Builds an ability with only Id and Level set; the cached powers and text stay empty
		/// until Refresh.
		/// </summary>
		static public Ability ValueOf(AbilityData abilityData, int level)
		{
			return new Ability
			{
				Id = abilityData.ID,
				Level = level
			};
		}

		/// <summary>
		/// True only when all three conditions hold: enough duplicates for the next level, Level
		/// below this ability's MaxLevel, and Level below the account level from UserStat. For
		/// example, at Level 3 it needs at least GetRequiredDuplicatesForRarity(4) accumulated, a
		/// max level above 3 and an account level above 3.
		/// </summary>
		public bool IsUpgradable()
		{
			if (Accumulated >= GetRequiredDuplicatesForRarity(this.Level + 1) && this.Level < MaxLevel() &&
				this.Level < ClientManager.Instance.UserStat.Level)
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Caches the controller's property list on first use; when the controller is missing or
        /// returns an empty list, the lookup repeats on every call.
        /// </summary>
        List<PropertyData> ICard.GetRelativePropertyData()
        {
            if (_propertyDataSet.Count == 0)
            {
                AbilityController abilityController = AbilityController.GetAbilityController(this.Id);
                if (abilityController != null)
                {
                    _propertyDataSet = abilityController.GetAllPropertyData();
                }
            }
            return _propertyDataSet;
        }

        /// <summary>
        /// Follows the controller's AbilityBase link, so the result comes from whichever Ability
        /// instance last ran Refresh for this Id; it is null until one has.
        /// </summary>
        AbilityData ICard.GetRelativeAbilitydata()
        {
            AbilityController abilityController = AbilityController.GetAbilityController(this.Id);
            if ((abilityController == null) || (abilityController.AbilityBase == null))
            {
                return null;
            }
            return abilityController.AbilityBase.GetAbilityData();
        }

        string ICard.Id()
        {
            return Id;
        }

        public string LocalizedName()
        {
            return GetAbilityData().GetLocalizedName();
        }

        public string LocalizedDescription()
        {
            return GetAbilityData().GetLocalizedDescription();
        }

        string ICard.Class()
        {
            return GetAbilityData().Class.ToString();
        }

        int ICard.Level()
        {
            return Level;
        }

        int ICard.Rarity()
        {
            return GetAbilityData().Rarity;
        }

        int ICard.ManaCost()
        {
            return (int)GetAbilityData().ManaCost;
        }

        int ICard.Power()
        {
            return _power;
        }

        /// <summary>
        /// Returns the cached target-range text rather than an enum value; it is empty before
        /// Refresh.
        /// </summary>
        public string TargetType()
        {
            return _targetRangeString;
        }

        AffinityTypes ICard.AffinityType()
        {
            return GetAbilityData().AffinityType;
        }

        int ICard.GetPowerForNextLevel()
        {
            return _nextLevelPower;
        }

        int ICard.GetPowerForPreviousLevel()
        {
            return _lastPower;
        }

        /// <summary>
        /// Looks up the duplicate count for targetLevel and this ability's rarity. It returns 0
        /// when the ability has no gamedata entry or when the current Level is already above
        /// MaxLevel; that check uses the current Level, not targetLevel.
        /// </summary>
        public int GetRequiredDuplicatesForRarity(int targetLevel)
        {
            if (GetAbilityData() == null)
            {            
                return 0;
            }

            if (this.Level <= this.MaxLevel())
            {
                return GamedataManager.Instance.Gamedata.AbilityLevelRequirements.RequiredDuplicatesForLevel(targetLevel, GetAbilityData().Rarity);
            }

            return 0;
        }

        /// <summary>
        /// Max level is set per rarity; 20 is the fallback when the Id has no gamedata entry.
        /// </summary>
        public int MaxLevel()
        {
            if (GetAbilityData() == null)
            {
                return 20;
            }
            return GamedataManager.Instance.Gamedata.AbilityLevelRequirements.MaxLevelForRarity(GetAbilityData().Rarity);
        }

        int ICard.Accumulated()
        {
            return Accumulated;
        }

        /// <summary>
        /// Counts as unlocked when CharacterManager finds an ability with this Id on a character,
        /// whatever this instance's own state is.
        /// </summary>
        bool ICard.IsUnlocked()
        {
            return ((CharacterManager.Instance.GetAbilityFromCharacterById(Id) != null));
        }

        /// <summary>
        /// New while the notifications manager holds at least one ABILITIES notification for this
        /// Id; RemoveNewNotification clears it.
        /// </summary>
        bool ICard.IsNew()
        {
            return (Events.NotificationsManager.Instance.GetNotificationsCountForID(Events.NotificationType.ABILITIES, this.Id) > 0);
        }

        bool ICard.IsHidden()
        {
            return (GetAbilityData().ActivationType == ActivationTypes.HIDDEN);
        }

        ICardType ICard.GetCardType()
        {
            return ICardType.ABILITY;
        }

        string ICard.IconPath()
        {
            return "AbilityIcons_Bundle/" + Id;
        }

        string ICard.CardFramePath()
        {
            // The prefix is the text before the first underscore of Id, so "a_b_c" yields
            // "card_bg_a"; Id must contain an underscore.
            string namePrefix = this.Id.Substring(0, this.Id.IndexOf('_'));
            return "UI/CommonIcons/Card/card_bg_" + namePrefix;
        }

        string ICard.CardRingPath()
        {
            // Innate and hidden abilities share the basic ring; ButtonFramePath below makes the
            // same split.
            if ((GetAbilityData().ActivationType == ActivationTypes.INNATE) ||
                (GetAbilityData().ActivationType == ActivationTypes.HIDDEN))
            {
                return "UI/CommonIcons/Card/card_ring_basic";
            }
            return "UI/CommonIcons/Card/card_ring";
        }

        string ICard.ButtonFramePath()
        {
            if ((GetAbilityData().ActivationType == ActivationTypes.INNATE) ||
                (GetAbilityData().ActivationType == ActivationTypes.HIDDEN))
            {
                return "UI/CommonIcons/Card/card_button_frame_basic";
            }
            return "UI/CommonIcons/Card/card_button_frame";
        }
        /// <summary>
        /// The sprite name depends on both the ability type and the affinity.
        /// </summary>
        public string PowerIconPath()
        {
            return "UI/CommonIcons/Card/" + AbilityUIHelper.GetSpriteNameByAbilityType(GetAbilityData().AbilityType, GetAbilityData().AffinityType);
        }

        int ICard.PowerInlineIconPath()
        {
            return AbilityUIHelper.GetInlineIconByAbilityType(GetAbilityData().AbilityType, GetAbilityData().AffinityType);
        }

        void ICard.RemoveNewNotification()
        {
            Events.NotificationsManager.Instance.RemoveNotification(Events.NotificationType.ABILITIES, this.Id);
        }

        /// <summary>
        /// Essence cost and XP reward are both per target level and rarity, read from separate
        /// gamedata tables.
        /// </summary>
        int ICard.UpgradeEssenceCost(int targetLevel)
        {
            return GamedataManager.Instance.Gamedata.AbilityCostRequirements.RequiredEssenceForLevel(targetLevel, GetAbilityData().Rarity);
        }

        int ICard.UpgradeXpReceived(int targetLevel)
        {
            return GamedataManager.Instance.Gamedata.AbilityUpgradeXp.GetXpReward(targetLevel, GetAbilityData().Rarity);
        }

        /// <summary>
        /// Hands the server request to CharacterManager, whose callback receives the ResponseError;
        /// LevelUpAll calls the max-level variant instead.
        /// </summary>
        void ICard.LevelUp(Action<ResponseError> callback)
        {
            CharacterManager.Instance.LevelUpAbility(this, callback);
        }

        void ICard.LevelUpAll(Action<ResponseError> callback)
        {
            CharacterManager.Instance.MaxLevelUpAbility(this, callback);
        }

        /// <summary>
        /// Rebuilds the cached powers and target text for the current Level.
        /// </summary>
        void ICard.UpdateInfo()
        {
            Refresh();
        }
	}
}
