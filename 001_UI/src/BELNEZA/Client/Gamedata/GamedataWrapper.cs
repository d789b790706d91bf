/*
 * Root object that one JSON document deserializes into, with one public field per data section,
 * each bound to its JSON key through JsonProperty. The wrappers for gems, hazards, items, item
 * types, localization, login bonus, player experience and properties derive from BaseGameData, so
 * each offers FindByPK over its own Items list. Several wrapper types serve more than one section.
 * ExperienceDataWrapper backs both character experience tables, the ability wrapper types are
 * reused for the companion tables, FTEWrapper backs fte and ftetesting, and LocalizationWrapper
 * backs localization, guild locations and SettingsLocalization.
 */
using UnityEngine;
using BELNEZA.Client;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    public class GamedataWrapper
    {
        [JsonProperty("characters")]
        public CharacterWrapper Characters;

        [JsonProperty("evolution")]
        public EvolutionWrapper Evolution;

        [JsonProperty("stats")]
        public StatWrapper Stats;

        [JsonProperty("abilities")]
        public AbilityWrapper Abilities;

        [JsonProperty("companions")]
        public CompanionWrapper Companions;

        [JsonProperty("properties")]
        public PropertyWrapper Properties;

        [JsonProperty("families")]
        public FamilyWrapper Families;

        [JsonProperty("constant")]
        public ConstantWrapper Constants;

        [JsonProperty("campaign")]
        public CampaignWrapper Campaign;

        [JsonProperty("battle")]
        public BattleWrapper Battle;

        /// <summary>
        /// Items is keyed by string id and ItemTypes by integer id; ItemData.GetIcon and
        /// ItemTypeData.GetItemData look records up in sections with these names.
        /// </summary>
        [JsonProperty("items")]
        public ItemsWrapper Items;

        [JsonProperty("itemtypes")]
        public ItemTypesWrapper ItemTypes;

        [JsonProperty("gems")]
        public GemWrapper Gems;

        [JsonProperty("treasure")]
        public TreasureWrapper Treasure;

        [JsonProperty("hazards")]
        public HazardWrapper Hazards;

        [JsonProperty("playerexperience")]
        public PlayerExperienceDataWrapper PlayerExperience;

        /// <summary>
        /// Character and talent experience share ExperienceDataWrapper, so both tables have the
        /// same record shape and lookup.
        /// </summary>
        [JsonProperty("characterexperience")]
        public ExperienceDataWrapper CharacterExperience;

        [JsonProperty("charactertalentexperience")]
        public ExperienceDataWrapper CharacterTalentExperience;

        [JsonProperty("abilitylevelrequirements")]
        public AbilityLevelRequirementsDataWrapper AbilityLevelRequirements;

        [JsonProperty("abilitycostrequirements")]
        public AbilityCostRequirementsDataWrapper AbilityCostRequirements;

        [JsonProperty("abilityupgradexp")]
        public AbilityUpgradeXpDataWrapper AbilityUpgradeXp;

        /// <summary>
        /// The companion level, cost and upgrade tables reuse the ability wrapper types and are
        /// read the same way.
        /// </summary>
        [JsonProperty("companionlevelrequirements")]
        public AbilityLevelRequirementsDataWrapper CompanionLevelRequirements;

        [JsonProperty("companioncostrequirements")]
        public AbilityCostRequirementsDataWrapper CompanionCostRequirements;

        [JsonProperty("companionupgradexp")]
        public AbilityUpgradeXpDataWrapper CompanionUpgradeXp;

        [JsonProperty("featureunlock")]
        public FeatureWrapper FeatureUnlock;

        [JsonProperty("achievements")]
        public AchievementsWrapper Achievements;

        [JsonProperty("localization")]
        public LocalizationWrapper Localization;

        [JsonProperty("dialogue")]
        public DialogueWrapper Dialogue;

        [JsonProperty("catalog")]
        public CatalogWrapper Catalog;

        [JsonProperty("fte")]
        public FTEWrapper FTE;

        /// <summary>
        /// A second FTE table with the same record shape as fte, read from its own key.
        /// </summary>
        [JsonProperty("ftetesting")]
        public FTEWrapper FTETesting;

        [JsonProperty("telemetry")]
        public TelemetryWrapper Telemetry;

        [JsonProperty("pvpleagues")]
        public PvpLeaguesDataWrapper PvpLeaguesData;

        [JsonProperty("pvpemotes")]
        public PvPEmotesWrapper PvPEmotesData;

        [JsonProperty("pvpemoteslogic")]
        public PVPEmotesAIWrapper PvPEmotesAIData;

        /// <summary>
        /// Guild locations reuse the localization record shape of an id plus desc text.
        /// </summary>
        [JsonProperty("guildlocations")]
        public LocalizationWrapper GuildLocations;

        [JsonProperty("donationrewards")]
        public DonationRewardsDataWrapper DonationRewards;
        
        [JsonProperty("dailyrewardcalender")]
        public DailyLoginRewardsDataWrapper DailyLoginRewards;

        [JsonProperty("loginbonus")]
        public LoginBonusRewardsDataWrapper LoginBonusRewards;

        [JsonProperty("eventinfo")]
        public EventInfoWrapper EventInfo;

        [JsonProperty("rainbowroadrewards")]
        public RainbowRoadRewardsDataWrapper RainbowRoadRewards;

        [JsonProperty("pvpseasonrewards")]
        public PVPSeasonRewardsDataWrapper PVPSeasonRewards;

        [JsonProperty("pvpseasontrophiesrewards")]
        public PVPSeasonTrophiesRewardsDataWrapper PVPSeasonTrophiesRewards;

        [JsonProperty("chatrooms")]
        public ChatRoomsDataWrapper ChatRooms;

        /// <summary>
        /// Has no JsonProperty, so Json.NET matches it by member name only, and if the JSON lacks
        /// such a key it stays null after deserialization.
        /// </summary>
        public LocalizationWrapper SettingsLocalization;
    }
}
