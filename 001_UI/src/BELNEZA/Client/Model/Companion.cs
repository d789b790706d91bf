/*
 * Client-side model of a companion card, filled from JSON fields "id", "level" and "acc", that
 * looks up its static records in GamedataManager and exposes them through ICard. Update takes
 * level and accumulated count from another instance, stores or removes the upgradable
 * notification, then calls Refresh to recompute the cached health and might values that the ICard
 * getters return. Derived text such as the target type description is built on first use and kept.
 * Static helpers build a Companion from gamedata, or build a battle Character from a Companion
 * with its base ability first and then the character's other abilities.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using BELNEZA.Client.Gamedata;
using BELNEZA.Events;
using UI;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Model
{
    public class Companion : ICard
    {
        [JsonProperty("id")]
        public string ID;

        /// <summary>
        /// Starts at 1, so instances made with the parameterless constructor, or deserialized
        /// without "level", count as level 1.
        /// </summary>
        [JsonProperty("level")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Level = 1;

        /// <summary>
        /// Compared in IsUpgradable against the duplicates the next level needs.
        /// </summary>
        [JsonProperty("acc")]
        public int Accumulated;

        /// <summary>
        /// Might for the previous, current and next level, filled only by Refresh and returned by
        /// the ICard power getters; they stay 0 until a Refresh gets past its bundle check.
        /// </summary>
        private int _lastPower;
        private int _power;
        private int _nextLevelPower;
        /// <summary>
        /// -1 means health has not been computed or could not be found; GetHealth treats it as a
        /// cue to compute again.
        /// </summary>
        private int _health = -1;
        /// <summary>
        /// Empty means the target type text has not been built yet; ICard.TargetType fills it once.
        /// </summary>
        private string _targetType = string.Empty;

        public Companion()
        {
        }

        public Companion(Companion c)
        {
            // Only ID, Level and Accumulated are taken over, so the cached values keep their
            // defaults until Refresh runs.
            CopyCompanion(c);
        }

        private void CopyCompanion(Companion c)
        {
            ID = c.ID;
            Level = c.Level;
            Accumulated = c.Accumulated;
        }

        public void Update(Companion c)
        {
            Level = c.Level;
            Accumulated = c.Accumulated;

            // Decided with the new Level and Accumulated, so the notification matches the values
            // just set.
            if (IsUpgradable())
            {
                NotificationsManager.Instance.StoreNewNotification(NotificationType.COMPANIONS_UPGRADABLE, this.ID);
            }
            else
            {
                NotificationsManager.Instance.RemoveNotification(NotificationType.COMPANIONS_UPGRADABLE, this.ID);
            }

            // Runs last, so the cached might and health reflect the new level.
            Refresh();
        }

        public static Companion ValueOf(CompanionData companionData, int level)
        {
            // Only ID and Level are set; Accumulated stays 0 and nothing is cached until Refresh.
            Companion clientCompanion = new Companion();
            CharacterData characterData = companionData.GetCharacterData();
            clientCompanion.ID = characterData.ID;
            clientCompanion.Level = level;
            return clientCompanion;
        }

        public static Companion ValueOf(CharacterData characterData, int level)
        {
            Companion clientCompanion = new Companion();
            clientCompanion.ID = characterData.ID;
            clientCompanion.Level = level;
            return clientCompanion;
        }

        public CompanionData GetCompanionData()
        {
            return GamedataManager.Instance.Gamedata.Companions.FindByPK(this.ID);
        }

        public CharacterData GetCharacterData()
        {
            CompanionData companionData = GetCompanionData();
            return companionData != null ? companionData.GetCharacterData() : null;
        }

        public void Refresh()
        {
            // When bundles are used but "abilities_bundle" is not loaded, the method returns early
            // and all cached values keep their old contents.
            if (AssetManager.useBundles)
            {
                AssetBundle bundle = null;
                AssetManager.Instance.GetBundle("abilities_bundle", out bundle);
                if (bundle == null)
                    return;
            }

            _health = GetCompanionHealth();
            _power = GameplayUtility.CalculateCompanionMight(this);
            // Might at one level below and one level above is computed with the same routine, so a
            // level 3 companion caches values for levels 2, 3 and 4.
            _lastPower = GameplayUtility.CalculateCompanionMight(this, Level - 1);
            _nextLevelPower = GameplayUtility.CalculateCompanionMight(this, Level + 1);
        }

        public bool IsUpgradable()
        {
            // All three must hold: enough duplicates for Level + 1, below the rarity's max level,
            // and below the player's own level; a level 5 companion of a level 5 player is never
            // upgradable.
            if (Accumulated >= GetRequiredDuplicatesForRarity(Level + 1) && Level < MaxLevel() &&
                Level < ClientManager.Instance.UserStat.Level)
            {
                return true;
            }
            return false;
        }

        public static Companion CreateCompanionFromCharacter(Character c, int level)
        {
            CharacterData characterData = c.GetCharacterData();
            return ValueOf(characterData, level);
        }

        public static Character CreateCompanionCharacter(Companion companion)
        {
            return CreateCompanion(companion);
        }

        private static Character CreateCompanion(Companion companion)
        {
            CompanionData companionData = companion.GetCompanionData();
            CharacterData characterData = companionData.GetCharacterData();

            Character character = new Character();
            // Companion characters are created under the player id "opponent", and their abilities
            // are built at level 1 while the character takes the companion's level.
            character.PlayerId = "opponent";
            character.ID = characterData.ID;
            character.Abilities = new List<Ability>();
            character.Selected = new List<string>();
            character.Level = companion.Level;

            // Add character's base ability
            AbilityData baseAbility = GamedataManager.Instance.Gamedata.Abilities.FindByPK(characterData.BaseAbility);
            // The base ability goes first in both Abilities and Selected, and each further ability
            // is appended to both in the order of AbilityIDs, so the two lists line up index by
            // index.
            character.Abilities.Add(Ability.ValueOf(baseAbility, 1));
            character.Selected.Add(baseAbility.ID);

            for (int i = 0; i < characterData.AbilityIDs.Count; i++)
            {
                Ability ability = Ability.ValueOf(GamedataManager.Instance.Gamedata.Abilities.FindByPK(characterData.AbilityIDs[i]), 1);
                character.Abilities.Add(ability);
                character.Selected.Add(ability.Id);
            }

            character.Evolution = characterData.EvoLookup;
            return character;
        }

        public List<Ability> GetCompanionAbilities()
        {
            // Unlike CreateCompanion, these abilities use the companion's current Level and are
            // refreshed before being returned, base ability first.
            List<Ability> abilities = new List<Ability>();
            abilities.Add(GetCompanionBaseAbility());

            foreach (AbilityData ability in GetCharacterData().Abilities)
            {
                Ability clientAbility = Ability.ValueOf(ability, Level);
                clientAbility.Refresh();
                abilities.Add(clientAbility);
            }

            return abilities;
        }

        public Ability GetCompanionBaseAbility()
        {
            AbilityData baseAbility = GamedataManager.Instance.Gamedata.Abilities.FindByPK(GetCharacterData().BaseAbility);
            Ability clientAbility = Ability.ValueOf(baseAbility, Level);
            clientAbility.Refresh();
            return clientAbility;
        }

        public int GetHealth()
        {
            // Computed lazily on first call; when the lookup yields -1 the sentinel stays, so the
            // lookup runs again on every later call.
            if (_health == -1)
            {
                _health = GetCompanionHealth();
            }
            return _health;
        }

        private int GetCompanionHealth()
        {
            EvolutionData evoData = GamedataManager.Instance.Gamedata.Evolution.FindByPK(GetCharacterData().EvoLookup);
            if (evoData != null)
            {
                StatData statRoot = GamedataManager.Instance.Gamedata.Stats.FindByPK(evoData.Stat);
                if (statRoot != null)
                {
                    // Growth is rounded up, so a growth value of 120.2 at this level gives 121
                    // health.
                    int hp = Mathf.CeilToInt((float)statRoot.Growth(StatDataType.Health, Level));
                    return hp;
                }
            }
            // -1 is returned when either the evolution or the stat record is missing.
            return -1;
        }

        #region ICard

        public ICard GetICard()
        {
            return this;
        }

        public string Id() { return ID; }

        string ICard.LocalizedName()
        {
            return GetCharacterData().GetLocalizedName();
        }

        string ICard.LocalizedDescription()
        {
            return GetCharacterData().GetLocalizedDescription();
        }

        string ICard.Class()
        {
            return GetCharacterData().ClassType.ToString();
        }

        int ICard.Level()
        {
            return Level;
        }

        public int Rarity()
        {
            // Falls back to rarity 1 when the ID has no companion record.
            return GetCompanionData() == null ? 1 : GetCompanionData().Rarity;
        }

        int ICard.ManaCost()
        {
            return -1;
        }

        int ICard.Power()
        {
            return _power;
        }

        string ICard.TargetType()
        {
            // The text is built only once; afterwards the cached string is returned without
            // consulting the controller again.
            if (string.IsNullOrEmpty(_targetType))
            {
                // The controller is given this companion's base ability first, then its range type
                // and either the adaptive key or its own target type key are localized into the
                // format string.
                var controller = AbilityController.GetAbilityController(GetCharacterData().BaseAbility);
                if (controller != null)
                {
                    controller.AbilityBase = GetCompanionBaseAbility();
                    if (controller.UseAdaptiveTargetValues)
                        _targetType = string.Format(LocalizationManager.Instance.Localize("ID_7_3_1_TARGET_TYPE"), LocalizationManager.Instance.Localize("ID_RANGE_TYPE_" + controller.AbilityRangeType) + " " + LocalizationManager.Instance.Localize("ID_TARGET_TYPE_ADAPTIVE"));
                    else
                        _targetType = string.Format(LocalizationManager.Instance.Localize("ID_7_3_1_TARGET_TYPE"), LocalizationManager.Instance.Localize("ID_RANGE_TYPE_" + controller.AbilityRangeType) + " " + LocalizationManager.Instance.Localize("ID_TARGET_TYPE_" + controller.AbilityTargetType));
                }
                // Covers a missing controller, using the single-target text as the default.
                if (string.IsNullOrEmpty(_targetType))
                {
                    _targetType = _targetType = string.Format(LocalizationManager.Instance.Localize("ID_7_3_1_TARGET_TYPE"), LocalizationManager.Instance.Localize("ID_TARGET_TYPE_" + GameplayCommon.TargetTypes.SINGLE));
                }
            }
            return _targetType;
        }

        GameplayCommon.AffinityTypes ICard.AffinityType()
        {
            return GetCharacterData().AffinityType;
        }

        int ICard.GetPowerForNextLevel()
        {
            return _nextLevelPower;
        }

        int ICard.GetPowerForPreviousLevel()
        {
            return _lastPower;
        }

        public int GetRequiredDuplicatesForRarity(int targetLevel)
        {
            var requiredDuplicates = 1;
            // Past the rarity's max level the table is not read and 1 is returned; a 0 from the
            // table is also raised to 1, so the result is at least 1.
            if (targetLevel <= MaxLevel())
            {
                requiredDuplicates = GamedataManager.Instance.Gamedata.CompanionLevelRequirements.RequiredDuplicatesForLevel(targetLevel, GetCompanionData().Rarity);
            }

            if (requiredDuplicates == 0)
                requiredDuplicates = 1;

            return requiredDuplicates;
        }

        public int MaxLevel()
        {
            return GamedataManager.Instance.Gamedata.CompanionLevelRequirements.MaxLevelForRarity(GetCompanionData().Rarity);
        }

        int ICard.Accumulated()
        {
            return Accumulated;
        }

        bool ICard.IsUnlocked()
        {
            // A companion counts as unlocked when the player's companion collection holds this ID.
            return CharacterManager.Instance.GetPlayerCompanionById(ID) != null;
        }

        bool ICard.IsNew()
        {
            // New means at least one COMPANIONS notification is stored for this ID.
            return NotificationsManager.Instance.GetNotificationsCountForID(NotificationType.COMPANIONS, this.ID) > 0;
        }

        bool ICard.IsHidden()
        {
            return false;
        }

        ICardType ICard.GetCardType()
        {
            return ICardType.COMPANION;
        }

        string ICard.IconPath()
        {
            // Drops the first five characters of ID to form the icon name, so ID needs at least
            // five characters or Substring throws.
            return "UI_Bundle/UI/CommonIcons/Characters/icon_" + ID.Substring(5);
        }

        string ICard.CardFramePath()
        {
            return string.Empty;
        }

        string ICard.CardRingPath()
        {
            return string.Empty;
        }

        string ICard.ButtonFramePath()
        {
            return "UI/CommonIcons/Card/card_button_frame_companion";
        }

        string ICard.PowerIconPath()
        {
            return "UI/CommonIcons/Stats/icon_stat_might";
        }

        int ICard.PowerInlineIconPath()
        {
            return 3;
        }

        void ICard.RemoveNewNotification()
        {
            NotificationsManager.Instance.RemoveNotification(NotificationType.COMPANIONS, this.ID);
        }

        int ICard.UpgradeEssenceCost(int targetLevel)
        {
            // Essence cost and the XP reward below are table lookups keyed by the target level and
            // this companion's rarity.
            return GamedataManager.Instance.Gamedata.CompanionCostRequirements.RequiredEssenceForLevel(targetLevel, GetCompanionData().Rarity);
        }

        int ICard.UpgradeXpReceived(int targetLevel)
        {
            return GamedataManager.Instance.Gamedata.CompanionUpgradeXp.GetXpReward(targetLevel, GetCompanionData().Rarity);
        }

        List<PropertyData> ICard.GetRelativePropertyData()
        {
            List<PropertyData> clientAbilityDataList = new List<PropertyData>();
            List<AbilityData> abilityList = new List<AbilityData>();
            // The base ability is listed first, followed by the character's other abilities;
            // entries without a controller add no properties.
            abilityList.Add(GamedataManager.Instance.Gamedata.Abilities.FindByPK(GetCharacterData().BaseAbility));
            abilityList.AddRange(GetCharacterData().Abilities);
            foreach (var data in abilityList)
            {
                var controller = AbilityController.GetAbilityController(data.ID);
                if (controller != null)
                {
                    // Each controller is handed a level 1 instance of the ability before its
                    // property data is read.
                    controller.AbilityBase = Ability.ValueOf(data, 1);
                    clientAbilityDataList.AddRange(controller.GetAllPropertyData());
                }
            }
            return clientAbilityDataList;
        }

        void ICard.LevelUp(Action<ResponseError> callback)
        {
            // Level-up requests are handed to CharacterManager together with the caller's
            // callback.
            CharacterManager.Instance.LevelUpCompanion(this, callback);
        }

        void ICard.LevelUpAll(Action<ResponseError> callback)
        {
            CharacterManager.Instance.MaxLevelUpCompanion(this, callback);
        }

        AbilityData ICard.GetRelativeAbilitydata()
        {
            return null;
        }

        void ICard.UpdateInfo()
        {
            Refresh();
        }
        #endregion
    }
}
