/*
 * Holds the shared constants the UI code reads by name. These are resource paths for prefabs, icon
 * folders and bundles, file-name prefixes and suffixes, rich-text format strings, animator
 * parameter and clip names, and a few limits and delays. The class has no state and no methods, so
 * callers read the values directly, often joining a folder, a prefix and a name or index to build
 * one path. Many paths spell out their parent folder as literal text instead of building it from
 * the folder constants, so moving a folder means editing every string that contains it. Every
 * member is const, so C# copies each value into referencing code at compile time, and a changed
 * value only takes effect where that code is rebuilt.
 */
namespace ConstantsManager
{
    /// <summary>
    /// Reached as CM.NAME with no instance. The section comments below only group lines for reading
    /// and do not scope anything, which is why headings such as Abilities and Options appear twice.
    /// </summary>
    public class CM
    {
        // Battle Arena
        public const int FTE_BATTLE_CHAPTER = 0;

        // Map bundle scene
        public const string WORLD_MAP_SCENE = "World_Map_merged_Bundle/World_Map_merged";

        // Map Assets
        public const string GAME_MAP_PREFAB = "Gameboard/Prefabs/GameMap";
        /// <summary>
        /// These map prefab paths share the literal "Gameboard/Prefabs/" folder with
        /// GAME_MAP_PREFAB and sit outside the "UI/" tree used by almost everything else here.
        /// HUB_PREFAB is distinct from NEW_HUB_PREFAB further down, which lives under the UI global
        /// folder.
        /// </summary>
        public const string WORLD_MAP_PREFAB = "Gameboard/Prefabs/WorldMap";
        public const string MAP_OBJECT_PREFAB = "Gameboard/Prefabs/MapObject";
        public const string HUB_PREFAB = "Gameboard/Prefabs/HubMap";

        // Art Folder
        public const string UI_DIR = "UI/";
        /// <summary>
        /// Each _DIR value ends in a slash, so a name can be appended directly: CALLOUT_DIR +
        /// WIN_CALLOUT_PREFAB would give "UI/Hud/Callouts/BattleEndWin". These subfolders write
        /// "UI/" themselves rather than using UI_DIR, so changing UI_DIR does not move them.
        /// </summary>
        public const string CALLOUT_DIR = "UI/Hud/Callouts/";
        public const string EMOTES_DIR = "UI/Hud/Emotes/";
        public const string HUD_DIR = "UI/Hud/"; // Old HUD; all prefabs that start with 1.*.*
        public const string WIDGETS_DIR = "UI/Widgets/";
        public const string COMMON_ICONS_DIR = "UI/CommonIcons/";

        /// <summary>
        /// The number and underscore before each feature name are part of the folder name and must
        /// be reproduced exactly. For example, UI_PVP_DIR is "UI/17.0_DailyPvp/", not
        /// "UI/DailyPvp/". The numbering has gaps; no 5.0, 6.0, 11.0 or 12.0 folder appears here.
        /// </summary>
        public const string UI_GLOBAL_DIR = "UI/0.0_Global/";
        public const string UI_RESULTS_DIR = "UI/1.0_Results/";
        public const string UI_CAMPAIGN_DIR = "UI/2.0_Campaign/";
        public const string UI_QUESTS_DIR = "UI/3.0_Quests/";
        public const string UI_ACHIEVEMENTS_DIR = "UI/4.0_Achievements/";
        public const string UI_ABILITIES_DIR = "UI/7.0_Abilities/";
        public const string UI_CHARACTER_DIR = "UI/8.0_Character/";
        public const string UI_STORE_DIR = "UI/9.0_Store/";
        public const string UI_MAILBOX_DIR = "UI/10.0_Mailbox/";
        public const string UI_INVENTORY_DIR = "UI/13.0_Inventory/";
        public const string UI_GEM_CRAFTING_DIR = "UI/15.0_Gem_Crafting/";
        public const string UI_FTUE_DIR = "UI/16.0_FTUE/";
        public const string UI_PVP_DIR = "UI/17.0_DailyPvp/";
        public const string UI_OPTIONS_DIR = "UI/18.0_Options/";
        public const string UI_GUILDS_DIR = "UI/20.0_Guilds/";
        public const string UI_LEADERBOARDS_DIR = "UI/21.0_Leaderboards/";
        public const string UI_RAINBOW_ROAD_DIR = "UI/23.0_RainbowRoad/";
        public const string UI_DAILY_REWARDS_DIR = "UI/24.0_DailyLogin/";
        public const string UI_FIZZ_DIR = "UI/25.0_FizzChat/";
        public const string UI_FONT_DIR = "UI/Fonts/";
        public const string UI_ITEMCARDS_DIR = "UI/ItemCards/";
        public const string UI_FX_DIR = "UI/FX/";
        public const string UI_TOOLTIPS_DIR = "UI/Tooltips/";
        /// <summary>
        /// UI_GUILDS_DIR + "ChatCells/" equals UI_CHAT_CELLS_DIR, and UI_FIZZ_DIR +
        /// "FizzChatCells/" equals the next constant. Both nested paths are written out in full, so
        /// a renamed parent folder has to be changed in three places by hand.
        /// </summary>
        public const string UI_CHAT_CELLS_DIR = "UI/20.0_Guilds/ChatCells/";
        public const string UI_FIZZ_CHAT_CELLS_DIR = "UI/25.0_FizzChat/FizzChatCells/";

        /// <summary>
        /// This is a full path rather than a folder: it has no trailing slash and equals
        /// UI_GLOBAL_DIR + "HUBContainer".
        /// </summary>
        public const string NEW_HUB_PREFAB = "UI/0.0_Global/HUBContainer";

        /// <summary>
        /// Every icon folder from here through PVP_ICONS_DIR begins with the same text as
        /// COMMON_ICONS_DIR. For example, COMMON_ICONS_DIR + "Ribbon/" reproduces this value
        /// exactly.
        /// </summary>
        public const string RIBBON_ICONS_DIR = "UI/CommonIcons/Ribbon/";
        public const string CARD_DIR = "UI/CommonIcons/Card/";
        public const string CURRENCY_DIR = "UI/CommonIcons/Currency/";
        public const string GEM_ICONS_DIR = "UI/CommonIcons/Gems/";
        public const string MAP_ICONS_DIR = "UI/CommonIcons/MapIcons/";
        public const string PORTRAITS_DIR = "UI/CommonIcons/Portraits/";
        public const string POTIONS_ICONS_DIR = "UI/CommonIcons/Potions/";
        public const string RECIPES_ICONS_DIR = "UI/CommonIcons/Recipes/";
        public const string STAT_ICONS_DIR = "UI/CommonIcons/Stats/";
        public const string SKINS_ICONS_DIR = "UI/CommonIcons/Skins/";
        public const string CHARACTER_ICONS_DIR = "UI/CommonIcons/Characters/";
        public const string EVENTS_ICONS_DIR = "UI/CommonIcons/Events/";
        public const string GACHA_ICONS_DIR = "UI/CommonIcons/Gacha/";
        public const string QUEST_ICONS_DIR = "UI/CommonIcons/Quests/";
        public const string WIN_LOSE_ICONS_DIR = "UI/CommonIcons/WinLose/";
        /// <summary>
        /// ICON_LEADERBOARD_PLACE_PREFIX, declared further down, is this folder followed by
        /// "icon_leaderboard_place_". Appending 1 to it gives
        /// "UI/CommonIcons/LeaderboardIcons/icon_leaderboard_place_1".
        /// </summary>
        public const string LEADERBOARD_ICONS_DIR = "UI/CommonIcons/LeaderboardIcons/";
        public const string PVP_ICONS_DIR = "UI/CommonIcons/PVP/";

        /// <summary>
        /// RARITY_PREFIX already contains the leading zero, so RARITY_PREFIX + 1 gives "rarity_01",
        /// the same text as RARITY_DEFAULT. Only single digits produce two-digit names; appending
        /// 10 gives "rarity_010".
        /// </summary>
        public const string RARITY_DEFAULT = "rarity_01";
        /// <summary>
        /// ICON_PREFIX, BANNER_PREFIX and CARD_BG end in an underscore for a name or number to
        /// follow. CARD_BUTTON_FRAME is a complete name on its own.
        /// </summary>
        public const string ICON_PREFIX = "icon_";
        public const string BANNER_PREFIX = "banner_";
        public const string RARITY_PREFIX = "rarity_0";
        public const string CARD_BG = "card_bg_";
        public const string CARD_BUTTON_FRAME = "card_button_frame";


        /// <summary>
        /// The bundle constants use a "Name_Bundle/" form like WORLD_MAP_SCENE and
        /// DIALOG_PORTRAITS_DIR. PROFILE_ICON_PREFIX and LEVELUP_ICON_PREFIX are file-name
        /// prefixes, not folders, and carry no slash.
        /// </summary>
        public const string ABILITY_ICONS_BUNDLE = "AbilityIcons_Bundle/";
        public const string PROFILE_ICON_PREFIX = "icon_profile_";
        public const string LEVELUP_ICON_PREFIX = "levelup_";

        /// <summary>
        /// This value equals UI_BUNDLE_PREFIX + "PropertyIcons/" but is written out in full, so the
        /// two must be kept in step by hand.
        /// </summary>
        public const string PROPERTY_ICONS_BUNDLE = "UI_Bundle/PropertyIcons/";
        public const string UI_BUNDLE_PREFIX = "UI_Bundle/";

        // Dialogs Bundle
        public const string DIALOG_PORTRAITS_DIR = "Dialog_Bundle/Portraits/";

        // Inline rarity bar icons
        public const string CARD_BAR_SPRITE_PREFIX = "card_bar_";
        /// <summary>
        /// This prefix already starts with the text of ICON_PREFIX, so putting ICON_PREFIX in front
        /// of it again would give "icon_icon_arrow_upgrade_".
        /// </summary>
        public const string CARD_BAR_ARROW_SPRITE_PREFIX = "icon_arrow_upgrade_";

        // Inline icons - leaderboards
        public const string ICON_LEADERBOARD_PLACE_PREFIX = "UI/CommonIcons/LeaderboardIcons/icon_leaderboard_place_";

        // Inline currency icons
        public const string ICON_CURRENCY_HARD_SUFFIX = "hc";
        /// <summary>
        /// The currency values are suffixes, meant to follow a prefix. For example, ICON_PREFIX +
        /// ICON_CURRENCY_SOFT_SUFFIX gives "icon_sc". The PVE suffix is a whole word, unlike the
        /// two-letter ones.
        /// </summary>
        public const string ICON_CURRENCY_SOFT_SUFFIX = "sc";
        public const string ICON_CURRENCY_PRISM_SUFFIX = "pc";
        public const string ICON_CURRENCY_PVE_SUFFIX = "energy";

        // Inline sprites
        public const string INLINE_STATUS_PREFAB = "icons_callout";
        /// <summary>
        /// The names in these two lines reappear as literal text inside the sprite tags below.
        /// Renaming either one here without changing the tag text makes the tag name a different
        /// asset.
        /// </summary>
        public const string INLINE_STATUS_BONUS_PREFAB = "icons_callout_bonus";
        /// <summary>
        /// The escaped quotes produce plain quotes in the output, and {0} is the only placeholder.
        /// string.Format(INLINE_STATUS_TEXT, 3) gives &lt;sprite="icons_callout" index=3&gt;.
        /// </summary>
        public const string INLINE_STATUS_TEXT = "<sprite=\"icons_callout\" index={0}>";
        /// <summary>
        /// This follows the same pattern with the bonus asset name, so it must match
        /// INLINE_STATUS_BONUS_PREFAB. string.Format(INLINE_STATUS_BONUS_TEXT, 0) gives
        /// &lt;sprite="icons_callout_bonus" index=0&gt;.
        /// </summary>
        public const string INLINE_STATUS_BONUS_TEXT = "<sprite=\"icons_callout_bonus\" index={0}>";
        /// <summary>
        /// The asset name "currency" has no matching constant here. If an INLINE_CURRENCY_* integer
        /// from further down is passed as {0}, INLINE_CURRENCY_HARD gives &lt;sprite="currency"
        /// index=2&gt;.
        /// </summary>
        public const string INLINE_CURRENCY_TEXT = "<sprite=\"currency\" index={0}>";

        // Inline fonts
        public const string INLINE_FONT_TEXT_OPEN = "<font=\"{0}\" material=\"{1}\">{2}";
        /// <summary>
        /// INLINE_FONT_TEXT_OPEN takes the font, the material and then the text, and leaves the tag
        /// open, so INLINE_FONT_TEXT_CLOSE has to follow it. Formatting OPEN with
        /// INLINE_RARITY_FONT_NAME, INLINE_RARITY_MAT_PREFIX + "rarity_02" and " +5", then
        /// appending CLOSE, gives the same string as string.Format(INLINE_POSITIVE_DELTA_FORMAT,
        /// 5).
        /// </summary>
        public const string INLINE_FONT_TEXT_CLOSE = "</font>";
        /// <summary>
        /// This font name is also written literally inside INLINE_POSITIVE_DELTA_FORMAT and
        /// INLINE_GEM_DELTA_FORMAT, so a change here does not reach those two strings.
        /// </summary>
        public const string INLINE_RARITY_FONT_NAME = "CHAPARRALPRO-BOLD SDF";
        /// <summary>
        /// Joined with a rarity name, this builds a material name. INLINE_RARITY_MAT_PREFIX +
        /// RARITY_PREFIX + 5 gives "CHAPARRALPRO-rarity_05", the material used in
        /// INLINE_GEM_DELTA_FORMAT.
        /// </summary>
        public const string INLINE_RARITY_MAT_PREFIX = "CHAPARRALPRO-";



        // Popup Callouts
        public const string WIN_CALLOUT_PREFAB = "BattleEndWin";
        /// <summary>
        /// These callout names, like the reticle, card view, tooltip and floating-text names
        /// further down, carry no folder. This sets them apart from the "UI/..." paths, which
        /// include one.
        /// </summary>
        public const string LOSE_CALLOUT_PREFAB = "BattleEndLose";

        // Battle Arena UI
        public const string PLAYER_RETICLE_PREFAB = "PlayerTargetUI3D";

        // Status Effect Card Icons
        public const string STATUS_EFFECT_CARD_ICON_PREFAB = "StatusEffectCardIcon";

        // Abilities
        public const string CARD_VIEW_PREFAB = "AbilityCardView";
        /// <summary>
        /// These bare card-view names are separate from the full paths that follow. Those paths sit
        /// under the abilities folder and do not use these names.
        /// </summary>
        public const string CARD_VIEW_BUTTON_PREFAB = "AbilityCardButton";
        public const string CARD_VIEW_BOOK_PREFAB = "AbilityCardBookView";
        public const string ABILITY_BUTTON_TRAY_PREFAB = "AbilityTrayButton";

        /// <summary>
        /// This value equals UI_ABILITIES_DIR + "Card_Ability" but is written out in full.
        /// CARD_HERO below sits under UI_GLOBAL_DIR instead.
        /// </summary>
        public const string CARD_VIEW_ABILITY = "UI/7.0_Abilities/Card_Ability";
        public const string CARD_VIEW_COMPANION = "UI/7.0_Abilities/Card_Companion";
        public const string BUTTON_VIEW_ABILITY = "UI/7.0_Abilities/Button_Ability";
        public const string BUTTON_VIEW_COMPANION = "UI/7.0_Abilities/Button_Companion";
        public const string CARD_HERO = "UI/0.0_Global/Card_Hero";

        // Tooltips
        public const string TOOLTIP_CONTROLLER_PREFAB = "TooltipController";
        /// <summary>
        /// These bare tooltip names differ from the TOOLTIP_*VIEW and TOOLTIP_*CARD constants
        /// further down, which are full paths under UI_GLOBAL_DIR and UI_ITEMCARDS_DIR.
        /// </summary>
        public const string TOOLTIP_PREFAB = "Tooltip";
        public const string TOOLTIP_ITEM_PREFAB = "TooltipItem";

        // UI Save Files Prefab Paths
        public const string MAIN_UI_PREFAB = "UI/MainUI";
        /// <summary>
        /// No folder constant exists for "UI/Windows/" or "UI/LoadingView/", so each path below
        /// spells its folder in full. Moving the loading views means editing every line in this
        /// group.
        /// </summary>
        public const string GENERIC_ALERT_PREFAB = "UI/Windows/GenericPopupDialogue";
        public const string DEFAULT_LOADING_PREFAB = "UI/LoadingView/LoadingView";
        public const string FADER_PREFAB = "UI/LoadingView/FaderView";
        /// <summary>
        /// The throbber and blocker paths differ only in their final name. Each one is a separate
        /// prefab path, and one is not derived from another.
        /// </summary>
        public const string CENTER_THROBBER_PREFAB = "UI/LoadingView/CenterThrobber";
        public const string CORNER_THROBBER_PREFAB = "UI/LoadingView/CornerThrobber";
        public const string INVISIBLE_THROBBER_PREFAB = "UI/LoadingView/InvisibleThrobber";
        public const string PVP_WAITING_THROBBER_PREFAB = "UI/LoadingView/PVPWaitingThrobber";
        public const string PVP_RECONNECT_THROBBER_PREFAB = "UI/LoadingView/PVPReconnectingThrobber";
        public const string PVP_OPP_LEFT_THROBBER_PREFAB = "UI/LoadingView/PVPOpponentLeftThrobber";
        public const string PVP_OPP_ENTERED_THROBBER_PREFAB = "UI/LoadingView/PVPOpponentEnteredThrobber";
        public const string CONNECTION_CORNER_THROBBER_PREFAB = "UI/LoadingView/ConnectionCornerThrobber";
        public const string VERBOSE_SLOW_CONNECTION_PREFAB = "UI/LoadingView/VerboseSlowConnection";
        public const string INPUT_BLOCKER_PREFAB = "UI/LoadingView/InputBlocker";
        public const string THROBBER_INPUT_BLOCKER_PREFAB = "UI/LoadingView/ThrobberInputBlocker";

        // Damage Claculation prefabs
        public const string DAMAGE_PREFAB = "DamageText";
        /// <summary>
        /// These floating-text names carry no folder, as does DODGETEXT_PREFAB below. Each is
        /// compared as exact text, including case, such as "CriticalHitText".
        /// </summary>
        public const string HEAL_PREFAB = "HealText";
        public const string ARMOR_PREFAB = "ArmorText";
        public const string CRIT_PREFAB = "CriticalHitText";
        public const string BUFF_PREFAB = "BuffText";
        public const string STATUS_PREFAB = "StatusText";
        public const string BONUS_PREFAB = "BonusText";
        public const string MANATEXT_PREFAB = "ManaText";
        public const string COMMONTEXT_PREFAB = "CommonText";

        // Dodge 
        public const string DODGETEXT_PREFAB = "DodgeText";

        // Turns
        public const string WAVE_START_PREFAB = "WaveStart";
        /// <summary>
        /// RAINBOW_START_PREFAB is a bare name like WAVE_START_PREFAB. RIBBON_PREFAB and
        /// PROPERTY_PREFAB are full paths whose folder part equals HUD_DIR.
        /// </summary>
        public const string RAINBOW_START_PREFAB = "RainbowStart";
        public const string RIBBON_PREFAB = "UI/Hud/TurnRibbon";
        public const string PROPERTY_PREFAB = "UI/Hud/StatusProperty";

        // Dialogs
        public const string DIALOG_PREFAB = "UI/DialogContainer";

        // Global Bars
        public const string GLOBAL_TOP_BAR_PREFAB = "UI/0.0_Global/GlobalTopBar_v2";
        /// <summary>
        /// These bars and FX_ORIGIN_CENTER all sit in the UI_GLOBAL_DIR folder.
        /// GLOBAL_TOP_BAR_PREFAB includes "_v2" as part of its file name.
        /// </summary>
        public const string WORLD_SIDE_BAR_PREFAB = "UI/0.0_Global/WorldHUDSidebar";
        public const string WORLD_BOTTOM_BAR_PREFAB = "UI/0.0_Global/WorldHUDFooter";
        public const string FX_ORIGIN_CENTER = "UI/0.0_Global/FXOriginCenter";

        // HUD
        public const string BATTLE_HUD_PREFAB = "UI/Hud/1.2.1_Battle_HUD_v9";
        /// <summary>
        /// The "_v9", "_v10" and "_v8" endings here are part of the file names and must match
        /// exactly. TURN_ANIM_PREFAB carries a "17.4_" number while living in the Hud folder, not
        /// in UI_PVP_DIR.
        /// </summary>
        public const string PVP_BATTLE_HUD_PREFAB = "UI/Hud/1.2.1_PVPBattle_HUD_v10";
        public const string ABILITY_BATTLE_BUTTON_PREFAB = "UI/Hud/AbilityBattleButton";
        public const string SPECIAL_BAR_PIP_PREFAB = "UI/Hud/SpecialBarPip";
        public const string MANA_BAR_PIP_PREFAB = "UI/Hud/ManaPip";
        public const string HUD_EMPTY_SLOT_PREFAB = "UI/Hud/EmptySlot";
        public const string ENEMY_BAR_PREFAB = "UI/Hud/EnemyBarInfo_v8";
        public const string TURN_ANIM_PREFAB = "UI/Hud/17.4_TurnAnim";

        // Emotes
        public const string EMOTES_EXPRESSION_BUTTON_PREFAB = "UI/Hud/Emotes/ExpressionButton";
        /// <summary>
        /// Both emote paths equal EMOTES_DIR followed by the button name.
        /// </summary>
        public const string EMOTES_TEXT_BUTTON_PREFAB = "UI/Hud/Emotes/TextButton";

        // Inventory 
        public const string INVENTORY_PREFAB = "UI/13.0_Inventory/13_InventoryScreen";
        /// <summary>
        /// Both inventory paths share the UI_INVENTORY_DIR folder, and the sell popup's "13.4_"
        /// number is part of its file name.
        /// </summary>
        public const string INVENTORY_SELL_POPUP_PREFAB = "UI/13.0_Inventory/13.4_InventorySellPopup";

        // Gacha
        public const string GACHA_CONFIRMATION_POPUP_SCREEN = "UI/9.0_Store/9.5.2.6_GachaConfirmation";
        /// <summary>
        /// GACHA_CONFIRMATION_POPUP_SCREEN ends in SCREEN rather than PREFAB but holds the same
        /// kind of full path as the cells here.
        /// </summary>
        public const string GACHA_BUNDLE_CELL_PREFAB = "UI/9.0_Store/GachaBundleCell";
        public const string GACHA_FREE_CELL_PREFAB = "UI/9.0_Store/GachaFreeCell";

        // Store
        public const string STORE_SUBSCRIPTION_INFO_PREFAB = "UI/9.0_Store/9.5.2.5_SubscriptionInfo";
        /// <summary>
        /// The store info screens carry "9.5.2.x_" numbers, while the cells carry none. All of them
        /// sit in UI_STORE_DIR, and DAILY_MESSAGE_SCREEN uses a "22.1_" number inside that same
        /// folder.
        /// </summary>
        public const string STORE_BUNDLE_INFO_PREFAB = "UI/9.0_Store/9.5.2.1_BundleInfo";
        public const string STORE_BUNDLE_CELL_PREFAB = "UI/9.0_Store/BundleCell";
        public const string STORE_ITEM_INFO_PREFAB = "UI/9.0_Store/9.5.2.2_ItemInfo";
        public const string DAILY_MESSAGE_SCREEN = "UI/9.0_Store/22.1_MessageOfTheDay";
        public const string TOGGLE_PIP_PREFAB = "UI/9.0_Store/PipGroup";

        // Campaign
        public const string BATTLE_REVIVE_PREFAB = "UI/1.0_Results/1.6_Revive";
        /// <summary>
        /// The lose path differs from BATTLE_RESULTS_PREFAB only by the lowercase "lose" at its
        /// end. Lookups that compare case would not find "Lose".
        /// </summary>
        public const string BATTLE_RESULTS_PREFAB = "UI/1.0_Results/1_PostBattleResults";
        public const string BATTLE_RESULTS_LOSE_PREFAB = "UI/1.0_Results/1_PostBattleResultslose";
        public const string PLAYER_LEVEL_UP_PREFAB = "UI/1.0_Results/0.3_TeamLevelUp";
        public const string CHARACTERS_STATS_UP_PREFAB = "UI/1.0_Results/0.6_PlayerStatsUp";
        public const string CHARACTER_LEVEL_UP_PREFAB = "UI/1.0_Results/1_CharacterLevelUpNew";
        public const string ENEMY_INFO_POPUP_PREFAB = "UI/1.0_Results/1.3.1_EnemyInfo";
        public const string INFO_STATUS_CELL_PREFAB = "UI/1.0_Results/StatusEffectCell";
        public const string CHARACTER_STATS_UP_WIDGET_PREFAB = "UI/1.0_Results/PlayerStatsUpWidget";

        /// <summary>
        /// Three campaign popups share the "2.2.5_" number and differ only after it, so the full
        /// text is needed to tell them apart.
        /// </summary>
        public const string GATE_UNLOCK_PREFAB = "UI/2.0_Campaign/2.2.3_GateLock";
        public const string TREASURE_SUMMARY_PREFAB = "UI/2.0_Campaign/2.2.4.2_TreasureSummary";
        public const string NODE_POPUP_PREFAB = "UI/2.0_Campaign/2.2.5_BattleNode_1";
        public const string MIGHT_TOO_LOW_PREFAB = "UI/2.0_Campaign/2.2.5_MightTooLow";
        public const string NODE_HERO_POPUP_PREFAB = "UI/2.0_Campaign/2.2.5_SelectHero";
        public const string STAR_INFO_POPUP_PREFAB = "UI/2.0_Campaign/2.2.5_StarInfoPopup";
        public const string NODE_CHARACTER_BUTTON_PREFAB = "UI/2.0_Campaign/CampaignSelectCharacterButton";
        public const string TREASURE_SUMMARY_WIDGET_PREFAB = "UI/2.0_Campaign/TreasureSummaryWidget";

        // Campaign Not Available
        public const string CHAPTER_UNAVAILABLE_PREFAB = "UI/2.0_Campaign/2.2.8_AreaLocked";

        // Quests
        public const string BOOK_OF_RECORDS_PREFAB = "UI/3.0_Quests/3_BookOfRecords";
        /// <summary>
        /// The quest paths all sit under UI_QUESTS_DIR, and only the numbered ones carry a "3.x_"
        /// part.
        /// </summary>
        public const string QUEST_HUD_PREFAB = "UI/3.0_Quests/3.1_Quest";
        public const string QUEST_BOOK_LAYOUT_PREFAB = "UI/3.0_Quests/QuestLayout";
        public const string QUEST_CELL_PREFAB = "UI/3.0_Quests/QuestCell";

        // Achievements
        public const string ACHIEVEMENTS_UNLOCKED_PREFAB = "UI/4.0_Achievements/4.3_AchievementsUnlockedPopup";
        /// <summary>
        /// The achievement paths all sit under UI_ACHIEVEMENTS_DIR. Each numbered screen's "4.x_"
        /// part belongs to its file name.
        /// </summary>
        public const string ACHIEVEMENTS_HUD_PREFAB = "UI/4.0_Achievements/4_Achievements";
        public const string ACHIEVEMENTS_BOOK_LAYOUT_PREFAB = "UI/4.0_Achievements/AchievementsLayout";
        public const string ACHIEVEMENT_CELL_PREFAB = "UI/4.0_Achievements/AchievementCell";

        // Abilities
        public const string ABILITY_LOADOUT_PREFAB = "UI/7.0_Abilities/7.1.1_AbilityLoadout";
        /// <summary>
        /// This path differs from ABILITY_LOADOUT_PREFAB only by the "43" at the end of the file
        /// name.
        /// </summary>
        public const string ABILITY_LOADOUT_PREFAB_4_3 = "UI/7.0_Abilities/7.1.1_AbilityLoadout43";
        public const string ABILITIES_BOOK_LAYOUT_PREFAB = "UI/7.0_Abilities/AbilitiesLayout";
        public const string ABILITY_CARD_POPUP_PREFAB = "UI/7.0_Abilities/7.3.1_CardView";
        /// <summary>
        /// This file carries a "17.3.3_" number even though it lives in the abilities folder, not
        /// the PVP one.
        /// </summary>
        public const string COMPANION_CARD_POPUP_PREFAB = "UI/7.0_Abilities/17.3.3_CompanionCardView";

        public const string ABILITY_LOADOUT_CHARACTER_BUTTON_PREFAB = "UI/7.0_Abilities/ButtonCharacterImage";
        public const string ABILITY_LOADOUT_EMPTY_SLOT_PREFAB = "UI/7.0_Abilities/EmptySlot";
        public const string ABILITY_LOADOUT_LOCKED_SLOT_PREFAB = "UI/7.0_Abilities/LockedSlot";
        public const string LOCKED_SLOT_NO_LEVEL_PREFAB = "UI/7.0_Abilities/LockedSlotNoLevel";
        /// <summary>
        /// Both widget paths sit in UI_ABILITIES_DIR. The name here is followed by trailing spaces,
        /// which are outside the string and do not change the value.
        /// </summary>
        public const string ABILITY_CELL_WIDGET_PREFAB = "UI/7.0_Abilities/AbilityCellWidget";        
        public const string ABILITY_LOCATION_WIDGET_PREFAB = "UI/7.0_Abilities/AbilityLocationWidget";

        public const string COMPANION_ABILITY_CELL_PREFAB = "UI/7.0_Abilities/CompanionAbilityCell";

        // Character Management
        public const string CHARACTER_MANAGEMENT_PREFAB = "UI/8.0_Character/8.2_CharacterManagementMain";
        /// <summary>
        /// Every character management path sits under UI_CHARACTER_DIR. The numbered screens use
        /// "8.x" parts, and the cells and buttons have none.
        /// </summary>
        public const string CHARACTER_MANAGEMENT_INFO_PREFAB = "UI/8.0_Character/8.3.1_CharacterInfo";
        public const string CHARACTER_MANAGEMENT_SKILLS_PREFAB = "UI/8.0_Character/8.3.2_SkillPoints";
        public const string CHARACTER_MANAGEMENT_EVOLVE_PREFAB = "UI/8.0_Character/8.3.3_EvolveCharacters";
        public const string CHARACTER_MANAGEMENT_GEM_EQUIPPING_PREFAB = "UI/8.0_Character/8.3.4.1_GemEquipping";
        public const string CHARACTER_MANAGEMENT_SELECT_GEM_PREFAB = "UI/8.0_Character/8.3.4.2_SelectGem";
        public const string CHARACTER_MANAGEMENT_REMOVE_GEM_PREFAB = "UI/8.0_Character/8.3.4.3_RemoveGem";
        public const string CHARACTER_MANAGEMENT_SKINS_PREFAB = "UI/8.0_Character/8.3.4_Skins";
        public const string CHARACTER_MANAGEMENT_SELECT_BUTTON_PREFAB = "UI/8.0_Character/CharacterManagementCharacterButton";
        public const string CHARACTER_EVO_ICON_PREFAB = "UI/8.0_Character/IconEvo";
        /// <summary>
        /// The gem slot, gem cell, skin cell and skill cell names carry no number, unlike the
        /// screens around them.
        /// </summary>
        public const string CHARACTER_GEM_SLOT_PREFAB = "UI/8.0_Character/BtnGemSlot";
        public const string CHARACTER_SELECT_GEM_CELL_PREFAB = "UI/8.0_Character/SelectGemCell";
        public const string CHARACTER_SKIN_CELL_PREFAB = "UI/8.0_Character/SkinCell";
        public const string CHARACTER_SKILL_CELL_PREFAB = "UI/8.0_Character/SkillCell";
        public const string SELECT_POTION_SCREEN_PREFAB = "UI/8.0_Character/8.4_SelectPotion";
        public const string SELECT_POTION_CELL_PREFAB = "UI/8.0_Character/PotionSelectCell";
        public const string CHARACTER_VIEW_CONTROLLER_PREFAB = "UI/8.0_Character/CharacterViewController";
        public const string STATS_INFO_POPUP_PREFAB = "UI/8.0_Character/AttributesPopup";
        public const string STATS_INFO_POPUP_CELL_PREFAB = "UI/8.0_Character/AttributesCell";
        public const string CHARACTER_EVO_UP_PREFAB = "UI/8.0_Character/0.3_EvoSummary";
        /// <summary>
        /// These two lines sit in the character group but point into UI_STORE_DIR. Only the value
        /// decides where the file is, not the section heading.
        /// </summary>
        public const string STORE_SCREEN_PREFAB = "UI/9.0_Store/9.2_Store";
        public const string GACHA_SCREEN_PREFAB = "UI/9.0_Store/9.1_Gacha";
        // Old
        public const string GACHA_SUMMON_PREFAB = "UI/9.0_Store/9.1.1_GachaSummon";
        // New
        public const string NEW_GACHA_SUMMON_PREFAB = "UI/9.0_Store/9.1.1_GachaSummon02";
        /// <summary>
        /// The store and gacha screens below all live under UI_STORE_DIR, and their "9.x" numbers
        /// are part of each file name.
        /// </summary>
        public const string GACHA_INFO_PREFAB = "UI/9.0_Store/9.1.2_GachaInfo";
        public const string STORE_GENERIC_CHECKOUT = "UI/9.0_Store/9.5.2.4_GenericCheckout";
        public const string TREASURE_OPENING_PREFAB = "UI/9.0_Store/9.3_TreasureOpening";
        public const string UPSELL_POPUP_PREFAB = "UI/9.0_Store/9.5.3_Upsell";
        public const string UPSELL_ENERGY_POPUP_PREFAB = "UI/9.0_Store/9.5.3.5_EnergyUpsell";
        /// <summary>
        /// POPUP_CONFIRMATION has no _PREFAB ending but is the same kind of full path as its
        /// neighbours.
        /// </summary>
        public const string POPUP_CONFIRMATION = "UI/9.0_Store/9.5.3.3_PurchaseConfirmed";
        public const string GACHA_WIDGET_PREFAB = "UI/9.0_Store/GachaWidget";
        public const string DAILY_WIDGET_PREFAB = "UI/9.0_Store/StoreDailyWidget";

        // Options
        public const string OPTIONS_PREFAB = "UI/18.0_Options/18.1_Options";
        /// <summary>
        /// The options and battle options screens share UI_OPTIONS_DIR. AGE info uses an unnumbered
        /// "AgeInfoPopup" name in the same folder.
        /// </summary>
        public const string BATTLE_OPTIONS_PREFAB = "UI/18.0_Options/18.2_HUDOptions";
        public const string KOREA_AGE_INFO_PREFAB = "UI/18.0_Options/AgeInfoPopup";
        // Mailbox
        public const string MAILBOX_PREFAB = "UI/10.0_Mailbox/10_Mailbox";
        /// <summary>
        /// The mail screens use UI_MAILBOX_DIR. The two ICON_MAILBOX_* paths below sit under
        /// QUEST_ICONS_DIR instead.
        /// </summary>
        public const string MAILBOX_MESSAGE_PREFAB = "UI/10.0_Mailbox/10.2_Letter";
        public const string MAILBOX_MESSAGE_GIFT_PREFAB = "UI/10.0_Mailbox/10.3_LetterWithRewards";
        public const string MAILBOX_WIDGET_PREFAB = "UI/10.0_Mailbox/MailboxWidget";
        public const string ICON_MAILBOX_GIFT = "UI/CommonIcons/Quests/icon_quests_gift";
        public const string ICON_MAILBOX_LETTER = "UI/CommonIcons/Quests/icon_quests_mail";

        // Guild Search
        public const string SELECT_CHARACTER_BUTTON_PREFAB = "UI/20.0_Guilds/SelectCharacterButton";
        /// <summary>
        /// This popup path carries a "20.4.2_" number and sits in UI_GUILDS_DIR, like the button
        /// above it.
        /// </summary>
        public const string SELECT_CHARACTER_POPUP_PREFAB = "UI/20.0_Guilds/20.4.2_FriendlyBattleCharacterSelect";

        // Gem Crafting
        public const string GEM_CRAFTING_PREFAB = "UI/15.0_Gem_Crafting/15.1_CraftGems";
        /// <summary>
        /// All three gem crafting paths share UI_GEM_CRAFTING_DIR.
        /// </summary>
        public const string GEM_MENU_BUTTON_PREFAB = "UI/15.0_Gem_Crafting/BtnGemMenu";
        public const string GEM_CRAFT_CELL_PREFAB = "UI/15.0_Gem_Crafting/GemCraftCell";

        // PVP
        public const string PVP_LOCKED_POPUP_PREFAB = "UI/17.0_DailyPvp/17.0.2_PVPLocked";
        /// <summary>
        /// The PVP screens sit under UI_PVP_DIR, and their numbers, such as "17.4.1_", must be
        /// copied exactly.
        /// </summary>
        public const string PVP_MAIN_SCREEN_PREFAB = "UI/17.0_DailyPvp/17.1_PVPMain";
        public const string PVP_SEARCH_OPPONENT_SCREEN_PREFAB = "UI/17.0_DailyPvp/17.4_SearchOpponent";
        public const string PVP_POST_BATTLE_SCREEN_PREFAB = "UI/17.0_DailyPvp/17.4.2_PostBattle";
        public const string PVP_VS_SCREEN_PREFAB = "UI/17.0_DailyPvp/17.4.1_PreBattle";

        public const string PVP_SELECT_CHARACTER = "UI/17.0_DailyPvp/17.3.1_PVPSelectCharacter";
        public const string PVP_LEAGUE_INFO_SCREEN_PREFAB = "UI/17.0_DailyPvp/17.6_Leagues";
        public const string PVP_LEAGUE_INFO_POPUP_PREFAB = "UI/17.0_DailyPvp/17.6.1_LeagueInfoPopup";
        public const string PVP_LEAGUE_BANNER_INFO_PREFAB = "UI/17.0_DailyPvp/LeagueBannerInfo";
        /// <summary>
        /// Here the number is followed by a dot, "17.4.1.PVPForfeit", not an underscore like the
        /// other files, and it must be written that way.
        /// </summary>
        public const string PVP_FORFEIT_PREFAB = "UI/17.0_DailyPvp/17.4.1.PVPForfeit";

        public const string PVP_LEAGUE_ICONS_DIR = "UI/CommonIcons/LeagueIcons/";
        public const string PVP_LEAGUE_ICON_PREFIX = "icon_league_";
        /// <summary>
        /// This placeholder equals PVP_LEAGUE_ICONS_DIR + PVP_LEAGUE_ICON_PREFIX + "0", so building
        /// an icon path with index 0 gives the same text.
        /// </summary>
        public const string PVP_LEAGUE_ICON_PLACEHOLDER = "UI/CommonIcons/LeagueIcons/icon_league_0";

        public const string PVP_USERNAME_SELECT_SCREEN = "UI/17.0_DailyPvp/17_EnterName";

        public const string PVP_LEAGUE_LEVEL_UP_POPUP_PREFAB = "UI/17.0_DailyPvp/17.4.3.1_NewLeaguePopup";
        /// <summary>
        /// PVP_SCREEN_PREFAB and PVP_MAIN_SCREEN_PREFAB share the "17.1_" number but name different
        /// files.
        /// </summary>
        public const string PVP_SCREEN_PREFAB = "UI/17.0_DailyPvp/17.1_DailyPvP";
        public const string PVP_FINDING_PRFAB = "UI/17.0_DailyPvp/17.1.3_Find";
        public const string PVP_CHEST_UNLOCK_POPUP_PREFAB = "UI/17.0_DailyPvp/17.5_ChestUnlock";
        public const string PVP_CHEST_CONTENT_CELL_PREFAB = "UI/17.0_DailyPvp/ChestAmountContents";
        public const string PVP_CHEST_SLOT_PREFAB = "UI/17.0_DailyPvp/PVPRewardChest";
        public const string PVP_TURN_TIMEOUT_PREFAB = "UI/17.0_DailyPvp/PvPTimeCallout";
        public const string PVP_CHEST_CAM_PREFAB = "UI/17.0_DailyPvp/PVPChestCam";
        /// <summary>
        /// This is a key prefix, not a path. It ends in an underscore so a suffix can follow;
        /// appending 2 gives "PVP_CHEST_SLOT_PREF_INFO_2".
        /// </summary>
        public const string PVP_CHEST_SLOT_PREF_PREFIX = "PVP_CHEST_SLOT_PREF_INFO_";

        /// <summary>
        /// Both banner paths sit under PVP_ICONS_DIR and, like the other paths here, carry no file
        /// extension.
        /// </summary>
        public const string PVP_BANNER_YOUR_TURN_PREFAB = "UI/CommonIcons/PVP/pvp_header_banner_player";
        public const string PVP_BANNER_OPPONENT_TURN_PREFAB = "UI/CommonIcons/PVP/pvp_header_banner_opponent";

        public const string PVP_SEASON_REWARDS_PREFAB = "UI/17.0_DailyPvp/17.9_Rewards";
        public const string PVP_SEASON_REWARDS_CELL_PREFAB = "UI/17.0_DailyPvp/PVPRewardWidget";
        /// <summary>
        /// This PVP constant points into UI_MAILBOX_DIR, not UI_PVP_DIR.
        /// </summary>
        public const string PVP_SEASON_RESULTS_PREFAB = "UI/10.0_Mailbox/10.4_SeasonRewardsMail";

        // Guilds
        public const string GUILDS_ICONS_DIR = "UI/CommonIcons/GuildIcons/";
        /// <summary>
        /// GUILDS_ICON_DEFAULT and GUILDS_ICON_NONE start with "guild_icon_", not with this
        /// "icon_guild_" prefix, so they cannot be built from it.
        /// </summary>
        public const string GUILDS_ICON_PREFIX = "icon_guild_";
        public const string GUILDS_ICON_DEFAULT = "guild_icon_default";
        public const string GUILDS_ICON_NONE = "guild_icon_none";

        /// <summary>
        /// The guild cells and buttons below all sit in UI_GUILDS_DIR and carry no number.
        /// </summary>
        public const string GUILDS_GROUP_CELL_PREFAB = "UI/20.0_Guilds/GuildGroupCell";
        public const string GUILDS_MEMBER_CELL_PREFAB = "UI/20.0_Guilds/GuildMemberCell";
        public const string SEARCH_USER_CELL_PREFAB = "UI/20.0_Guilds/PlayerCell";
        public const string GUILD_LOCATION_BUTTON_CELL = "UI/20.0_Guilds/BtnLocation";
        public const string GUILDS_BADGE_CELL_PREFAB = "UI/20.0_Guilds/GuildBadgeCell";
        public const string GUILDS_SELECT_CARD_HERO_BUTTON_PREFAB = "UI/20.0_Guilds/SelectCardHeroButton";

        // Rate My App
        public const string RATE_MY_APP_PREFAB = "UI/0.0_Global/19_Rate_App";

        // Fizz Chat
        public const string FIZZ_CHAT_PREFAB = "UI/25.0_FizzChat/25.0.1_FizzChat";
        /// <summary>
        /// The chat screen and its rules share the "25.0.1_" number and differ only after it.
        /// </summary>
        public const string FIZZ_CHAT_RULES_PREFAB = "UI/25.0_FizzChat/25.0.1_ChatRules";
        /// <summary>
        /// The three message paths here sit under UI_FIZZ_CHAT_CELLS_DIR.
        /// </summary>
        public const string FIZZ_CHAT_MESSAGE_CELL_PREFAB = "UI/25.0_FizzChat/FizzChatCells/FizzChatMessageCell";
        public const string FIZZ_CHAT_USER_MESSAGE_PREFAB = "UI/25.0_FizzChat/FizzChatCells/FizzChatUserChatBubble";
        public const string FIZZ_CHAT_MEMBER_MESSAGE_PREFAB = "UI/25.0_FizzChat/FizzChatCells/FizzChatMemberChatBubble";

        // Transparent Fizz Chat
        public const string FIZZ_CHAT_TRANS_MESSAGE_CELL_PREFAB = "UI/25.0_FizzChat/FizzChatCells/FizzChatMessageCellTrans";
        /// <summary>
        /// Each transparent path equals its counterpart above plus "Trans". For example,
        /// FIZZ_CHAT_MESSAGE_CELL_PREFAB + "Trans" equals FIZZ_CHAT_TRANS_MESSAGE_CELL_PREFAB.
        /// </summary>
        public const string FIZZ_CHAT_USER_TRANS_MESSAGE_PREFAB = "UI/25.0_FizzChat/FizzChatCells/FizzChatUserChatBubbleTrans";
        public const string FIZZ_CHAT_MEMBER_TRANS_MESSAGE_PREFAB = "UI/25.0_FizzChat/FizzChatCells/FizzChatMemberChatBubbleTrans";

        // Guild Feed
        public const string GUILDS_FEED_PREFAB = "UI/20.0_Guilds/20.1.1_GuildFeed";
        /// <summary>
        /// The guild screens below carry numbers such as "20.1.2.1.2_" that must be copied exactly.
        /// </summary>
        public const string GUILDS_RECOMMENDED_PREFAB = "UI/20.0_Guilds/20.2.1_RecommendedGuilds";
        public const string GUILDS_CREATE_PREFAB = "UI/20.0_Guilds/20.3.1_CreateGuild";
        public const string GUILDS_GUILD_INFO_POPUP_PREFAB = "UI/20.0_Guilds/20.1.2.1.2_GuildInfoPopup";
        public const string GUILDS_LOCATION_SELECT_SCREEN_PREFAB = "UI/20.0_Guilds/20.2.2.2_GuildLocation";
        public const string GUILDS_BADGE_SELECT_SCREEN_PREFAB = "UI/20.0_Guilds/20.3.2_GuildBadgeSelection";
        public const string GUILDS_REQUEST_CARD_PREFAB = "UI/20.0_Guilds/20.1.4_RequestCards";
        public const string GUILDS_USER_PROFILE_PREFAB = "UI/20.0_Guilds/20.1.3_PlayerProfile";

        // Guilds Chat
        public const string CHAT_MESSAGE_CELL_PREFAB = "UI/20.0_Guilds/ChatCells/ChatMessageCell";
        /// <summary>
        /// These guild chat cells sit under UI_CHAT_CELLS_DIR. Their names match the Fizz chat
        /// cells without the "Fizz" at the start.
        /// </summary>
        public const string CHAT_USER_MESSAGE_PREFAB = "UI/20.0_Guilds/ChatCells/ChatUserChatBubble";
        public const string CHAT_MEMBER_MESSAGE_PREFAB = "UI/20.0_Guilds/ChatCells/ChatMemberChatBubble";

        /// <summary>
        /// CHAT_DONATE_PREFAB resolves to "ChatRequestCard", so the file name, not the constant
        /// name, is what must exist.
        /// </summary>
        public const string CHAT_JOIN_REQUEST_PREFAB = "UI/20.0_Guilds/ChatCells/ChatGuildRequest";
        public const string CHAT_NOTIFICATION_PREFAB = "UI/20.0_Guilds/ChatCells/ChatNotification";
        public const string CHAT_DONATE_PREFAB = "UI/20.0_Guilds/ChatCells/ChatRequestCard";
        public const string CHAT_FRIENDLY_BATTLE_PREFAB = "UI/20.0_Guilds/ChatCells/ChatUserFriendlyBattle";

        // Leaderboards
        public const string LEADERBOARDS_SCREEN_PREFAB = "UI/21.0_Leaderboards/21.0_Leaderboards";

        /// <summary>
        /// The guild cell equals the user cell plus "Guild", and the rainbow road leaderboard cells
        /// further down follow the same pattern.
        /// </summary>
        public const string LEADERBOARDS_CELL_USER = "UI/21.0_Leaderboards/LeaderboardWidget";
        public const string LEADERBOARDS_CELL_GUILD = "UI/21.0_Leaderboards/LeaderboardWidgetGuild";

        // Card Tooltips
        public const string TOOLTIP_ENEMYVIEW_PREFAB = "UI/0.0_Global/0.4.1_EnemyView";
        /// <summary>
        /// These three views share the "0.4.x_" numbering in UI_GLOBAL_DIR. The card paths below
        /// carry no number and use UI_ITEMCARDS_DIR.
        /// </summary>
        public const string TOOLTIP_ITEMVIEW_PREFAB = "UI/0.0_Global/0.4.2_ItemView";
        public const string TOOLTIP_AFFINITYVIEW_PREFAB = "UI/0.0_Global/0.4.3_AffinityView";

        public const string TOOLTIP_GEMCARD_PREFAB = "UI/ItemCards/GemCard";
        public const string TOOLTIP_ENEMYCARD_PREFAB = "UI/ItemCards/EnemyCard";
        public const string TOOLTIP_KEYCARD_PREFAB = "UI/ItemCards/KeyCard";
        public const string TOOLTIP_CURRENCYCARD_PREFAB = "UI/ItemCards/CurrencyCard";
        public const string TOOLTIP_EVOPEARLCARD_PREFAB = "UI/ItemCards/EvoPearlCard";
        public const string TOOLTIP_POTIONCARD_PREFAB = "UI/ItemCards/PotionCard";
        public const string TOOLTIP_GACHACARD_PREFAB = "UI/ItemCards/GachaCard";

        // FTUE
        public const string TITLE_SCREEN_PREFAB = "UI/16.0_FTUE/16.1_TitleScreen";
        /// <summary>
        /// The FTUE dialog, dimmer and finger variants use UI_FTUE_DIR. FTE_ARROW_PREFAB and
        /// FTE_FINGER_PREFAB, further down, sit in WIDGETS_DIR instead.
        /// </summary>
        public const string FTE_DIALOG_PREFAB = "UI/16.0_FTUE/FTUE_dialog";
        public const string FTE_DIMMER_PREFAB = "UI/16.0_FTUE/FTEDimmer";
        public const string FTE_FINGER_DRAG_PREFAB = "UI/16.0_FTUE/TutorialFinger";
        public const string FTE_FINGER_DRAG_COMPANION_PREFAB = "UI/16.0_FTUE/TutorialFinger_Companion";
        public const string FTE_FINGER_PULSE_PREFAB = "UI/16.0_FTUE/TutorialFingerPulse";
        public const string FTE_FINGER_RIGHT_PREFAB = "UI/16.0_FTUE/FTE_finger_right";

        public const string FTE_ARROW_PREFAB = "UI/Widgets/FtueArrow";
        public const string FTE_FINGER_PREFAB = "UI/Widgets/FtueFinger";

        // Widgets
        public const string INVENTORY_WIDGET_PREFAB = "UI/Widgets/InventoryWidget";
        /// <summary>
        /// Most widget paths use WIDGETS_DIR. CARD_CELL_WIDGET_PREFAB, further down, points into
        /// UI_ABILITIES_DIR instead.
        /// </summary>
        public const string ICON_WIDGET_PREFAB = "UI/Widgets/IconWidget";
        public const string STORE_WIDGET_PREFAB = "UI/Widgets/StoreWidget";
        public const string EVENT_STORE_WIDGET_PREFAB = "UI/Widgets/EventStoreWidget";
        public const string RECIPE_CELL_PREFAB = "UI/Widgets/RecipeCell";
        public const string STAT_WIDGET_PREFAB = "UI/Widgets/StatWidget";
        public const string STAT_WIDGET_DELTA_PREFAB = "UI/Widgets/StatWidgetDelta";
        public const string ITEM_CELL_WIDGET_PREFAB = "UI/Widgets/ItemCellWidget";
        public const string TEXT_CALLOUT_WIDGET_PREFAB = "UI/Widgets/TextCalloutWidget";
        public const string ITEM_CELL_WIDGET_HORIZONTAL_PREFAB = "UI/Widgets/ItemCellWidgetHorizontal";
        public const string ENEMY_CELL_WIDGET_PREFAB = "UI/Widgets/EnemyCellWidget";
        public const string FRAGMENT_CARD_PREFAB = "UI/Widgets/FragmentCard";
        public const string CHARACTER_CELL_WIDGET_PREFAB = "UI/Widgets/CharacterCellWidget";
        public const string CARD_CELL_WIDGET_PREFAB = "UI/7.0_Abilities/CardCellWidget";
        public const string SKIP_MOVIE_BUTTON_PREFAB = "UI/Widgets/ButtonMovieSkip";

        // Options
        public const string REPLAY_KIT_OPTIONS_MENU_PREFAB = "UI/18.0_Options/2.5.1.1_ReplayKit";
        /// <summary>
        /// The replay countdown path carries no number, unlike the options menu above it.
        /// </summary>
        public const string REPLAY_KIT_COUNTDOWN_PREFAB = "UI/18.0_Options/RecordTimeCallout";

        // Daily Rewards
        public const string DAILY_REWARDS_SCREEN_PREFAB = "UI/24.0_DailyLogin/24_DailyLogin";
        /// <summary>
        /// All daily reward paths share UI_DAILY_REWARDS_DIR, and the bonus screen uses "24_3_"
        /// with underscores, not dots.
        /// </summary>
        public const string DAILY_REWARDS_DAY_CELL_PREFAB = "UI/24.0_DailyLogin/DailyLoginWidget";
        public const string DAILY_BONUS_REWARDS_SCREEN_PREFAB = "UI/24.0_DailyLogin/24_3_DailyLogin_RewardList";
        public const string DAILY_BONUS_REWARDS_WIDGET_PREFAB = "UI/24.0_DailyLogin/RewardListWidget";

        // Rainbow Road
        public const string RAINBOW_ROAD_LOCKED_POPUP_PREFAB = "UI/23.0_RainbowRoad/23.0.2_RainbowLocked";
        /// <summary>
        /// The rainbow road screens use UI_RAINBOW_ROAD_DIR, and their "23.x" numbers belong to the
        /// file names.
        /// </summary>
        public const string RAINBOW_ROAD_MAIN_SCREEN_PREFAB = "UI/23.0_RainbowRoad/23.0_RainbowMain";
        public const string RAINBOW_ROAD_WAVE_CELL_PREFAB = "UI/23.0_RainbowRoad/WaveCell";

        public const string RAINBOW_ROAD_HERO_SELECT_PREFAB = "UI/23.0_RainbowRoad/23.1.1_RainbowCharacterSelect";
        public const string RAINBOW_ROAD_POTION_SELECT_PREFAB = "UI/23.0_RainbowRoad/23.7_RainbowInventory";

        public const string RAINBOW_ROAD_RESULTS_WIN_PREFAB = "UI/23.0_RainbowRoad/23.1.4_PostBattleResultsWin";
        /// <summary>
        /// As with BATTLE_RESULTS_LOSE_PREFAB, this name ends in lowercase "lose".
        /// </summary>
        public const string RAINBOW_ROAD_RESULTS_LOSE_PREFAB = "UI/23.0_RainbowRoad/23.1.6_PostBattleResultslose";
        public const string RAINBOW_ROAD_RESULTS_WIN_CELL_PREFAB = "UI/23.0_RainbowRoad/PlayerWinWidget";

        public const string RAINBOW_ROAD_LEADERBOARDS_SCREEN_PREFAB = "UI/23.0_RainbowRoad/23.0_RainbowLeaderboards";
        public const string RAINBOW_ROAD_PLAYER_CELL_PREFAB = "UI/23.0_RainbowRoad/RainbowLeaderboardWidget";
        public const string RAINBOW_ROAD_GUILD_CELL_PREFAB = "UI/23.0_RainbowRoad/RainbowLeaderboardWidgetGuild";

        public const string RAINBOW_ROAD_INFO_PREFAB = "UI/23.0_RainbowRoad/23.1.3_RainbowRoadInfo";
        public const string EVENT_INFO_CELL_PREFAB = "UI/23.0_RainbowRoad/EventInfoGroup";
        /// <summary>
        /// This default image sits under EVENTS_ICONS_DIR, not in the rainbow road UI folder.
        /// </summary>
        public const string EVENT_INFO_CELL_DEFAULT_IMAGE = "UI/CommonIcons/Events/rainbowroad_info_01";

        public const string RAINBOW_ROAD_ITEM_CELL_PREFAB = "UI/23.0_RainbowRoad/SelectRainbowItemCell";
        public const string RAINBOW_ROAD_REWARDS_SCREEN_PREFAB = "UI/23.0_RainbowRoad/23.6_RainbowRewards";
        public const string RAINBOW_ROAD_REWARD_CELL_PREFAB = "UI/23.0_RainbowRoad/RainbowRewardWidget";

        // Rainbow Road - Results
        public const string RAINBOW_ROAD_CHECKPOINT_PREFAB = "UI/23.0_RainbowRoad/23.1.5_PostBattleResultsCheckpoint";
        /// <summary>
        /// All three result paths share UI_RAINBOW_ROAD_DIR and differ by their "23.x" numbers and
        /// names.
        /// </summary>
        public const string RAINBOW_ROAD_ALL_WAVES_PREFAB = "UI/23.0_RainbowRoad/23.5.4_PostBattleResultsAllWaves";
        public const string RAINBOW_ROAD_LEADERBOARD_RESULTS_PREFAB = "UI/23.0_RainbowRoad/23.5.2_LeaderboardResults";


        // Used to send Damage, Heal, and Affinity strengths to the DamageText.cs
        public const int INLINE_AFFINITY_ICON_ARM = 7;
        /// <summary>
        /// The six values from INLINE_AFFINITY_ICON_ARM to INLINE_ABILITY_ICON_HEAL run from 7 to
        /// 12 with no gaps. Passed as {0} to INLINE_STATUS_TEXT, INLINE_AFFINITY_ICON_INT would
        /// give index=9.
        /// </summary>
        public const int INLINE_AFFINITY_ICON_DEX = 8;
        public const int INLINE_AFFINITY_ICON_INT = 9;
        public const int INLINE_AFFINITY_ICON_STR = 10;
        public const int INLINE_ABILITY_ICON_SHIELD = 11;
        public const int INLINE_ABILITY_ICON_HEAL = 12;

        /// <summary>
        /// These four values restart at 0 and run to 3, so they overlap nothing in the 7 to 12
        /// group above.
        /// </summary>
        public const int INLINE_CURRENCY_SOFT = 0;
        public const int INLINE_CURRENCY_ENERGY = 1;
        public const int INLINE_CURRENCY_HARD = 2;
        public const int INLINE_CURRENCY_MIGHT = 3;

        // Used by ItemCell for card rarity
        public const int CARD_EPIC_RARITY = 4;
        /// <summary>
        /// With RARITY_PREFIX, these values give "rarity_04" and "rarity_05". The second matches
        /// the material suffix in INLINE_GEM_DELTA_FORMAT.
        /// </summary>
        public const int CARD_LEGENDARY_RARITY = 5;

        // Inline font colors
        public const string INLINE_POSITIVE_DELTA_FORMAT = "<font=\"CHAPARRALPRO-BOLD SDF\" material=\"CHAPARRALPRO-rarity_02\"> +{0}</font>";
        /// <summary>
        /// {0} is the only placeholder, so the parentheses are plain text.
        /// string.Format(INLINE_GEM_DELTA_FORMAT, 5) gives " (+5)" with a leading space inside the
        /// font tag.
        /// </summary>
        public const string INLINE_GEM_DELTA_FORMAT = "<font=\"CHAPARRALPRO-BOLD SDF\" material=\"CHAPARRALPRO-rarity_05\"> (+{0})</font>";

        //FX
        public const string FX_GATE_UNLOCK_PREFAB = "UI/FX/GameMapGateUnlockFX";
        /// <summary>
        /// Both FX paths sit under UI_FX_DIR.
        /// </summary>
        public const string FX_NODE_UNLOCK_PREFAB = "UI/FX/GameMapNodeActivateFX";

        //================================= Animator Keys =================================
        // ----- Bool -----
        public const string BOOL_EXPANDED = "Expanded";
        /// <summary>
        /// Animator parameter names are compared as exact text. A value that differs in spelling or
        /// case from the controller's parameter will not match it.
        /// </summary>
        public const string BOOL_HUD_IN = "HUDIn";
        public const string BOOL_ICON_ON = "IconOn";
        public const string BOOL_ICON_FULL = "IconFull";
        public const string BOOL_ACTIVE = "Active";
        public const string BOOL_PRESS = "Press";
        public const string BOOL_FOCUS = "Focus";
        public const string BOOL_GLOW = "Glow";
        public const string BOOL_SELECTED = "Selected";
        public const string BOOL_TARGET = "Target";

        // ----- Trigger -----
        public const string TRIGGER_REFRESH = "Refresh";
        /// <summary>
        /// The trigger values below are matched as exact text, just like the bool names above.
        /// </summary>
        public const string TRIGGER_FADE_OUT = "FadeOut";
        public const string TRIGGER_FADE_IN = "FadeIn";
        public const string TRIGGER_POPUP_OUT = "PopupOut";

        public const string TRIGGER_INTRO = "Intro";
        public const string TRIGGER_OUTRO = "Outro";

        public const string TRIGGER_NOTIFY = "Notify";
        public const string TRIGGER_PLAY = "Play";
        public const string TRIGGER_CASTING = "Casting";
        public const string TRIGGER_HIT = "Hit";

        // HUD transition
        public const string TRIGGER_ICON_IN = "IconIn";
        /// <summary>
        /// The four HUD icon triggers differ only after the shared "Icon" start.
        /// </summary>
        public const string TRIGGER_ICON_OUT = "IconOut";
        public const string TRIGGER_ICON_LEFT = "IconLeft";
        public const string TRIGGER_ICON_RIGHT = "IconRight";

        // Turn ribbons
        public const string TRIGGER_TURN_ACTIVE = "TurnActive";
        /// <summary>
        /// This constant's value is "TurnComplete", although its name lacks TURN. Callers get the
        /// value, not a name built from the constant.
        /// </summary>
        public const string TRIGGER_COMPLETE = "TurnComplete";
        public const string TRIGGER_FLIP = "Flip";
        public const string TRIGGER_IDLE = "Idle";
        public const string TRIGGER_PULSE = "Pulse";
        public const string TRIGGER_NEW = "New";
        public const string TRIGGER_UPGRADE = "Upgrade";
        public const string TRIGGER_HIDE_EXTRAS = "HideExtras";

        // Results star rating
        public const string TRIGGER_STAR_RATING_ON = "StarRatingGroupOn";
        /// <summary>
        /// The on and off triggers differ only in their final word.
        /// </summary>
        public const string TRIGGER_STAR_RATING_OFF = "StarRatingGroupOff";

        // ----- Animator Clips -----
        public const string ANIMATOR_LOOP_SUFIX = "Loop";

        // Bars
        public const string CLIP_MANA_DEACTIVATED = "ManaBarDeactivated";
        /// <summary>
        /// ANIMATOR_LOOP_SUFIX is appended to a name. For example, CLIP_MANA_IDLE +
        /// ANIMATOR_LOOP_SUFIX gives "ManaBarIdleLoop".
        /// </summary>
        public const string CLIP_MANA_IDLE = "ManaBarIdle";
        public const string CLIP_SPECIAL_DEACTIVATED = "SpecialBarDeactivated";
        public const string CLIP_SPECIAL_IDLE = "SpecialBarIdle";

        // HUD Transition
        public const string CLIP_HUD_OUT_IDLE = "HUDTransitionIdle";
        /// <summary>
        /// CLIP_HUD_OUT_IDLE resolves to "HUDTransitionIdle", which does not contain "Out".
        /// </summary>
        public const string CLIP_HUD_IN = "HUDTransitionIn";
        public const string CLIP_HUD_OUT = "HUDTransitionOut";

        // Profile button
        public const string CLIP_PROFILE_IDLE = "ProfileIdle";
        /// <summary>
        /// The profile clips share the "Profile" start, and each value is a full clip name.
        /// </summary>
        public const string CLIP_PROFILE_HIT = "ProfileHit";
        public const string CLIP_PROFILE_FOCUS = "ProfileFocus";
        public const string CLIP_PROFILE_CASTING = "ProfileCasting";

        // Card Status
        public const string CLIP_ABILITY_CARD_UNLOCKED = "AbilityCard01Active";
        /// <summary>
        /// The card clips share the "AbilityCard01" start, and the suffix picks the state.
        /// </summary>
        public const string CLIP_ABILITY_CARD_LOCKED = "AbilityCard01NotObtained";
        public const string CLIP_ABILITY_CARD_NEW = "AbilityCard01New";
        public const string CLIP_ABILITY_CARD_UPGRADE = "AbilityCard01Upgrade";

        // Ability Button VFX
        public const string CLIP_ABILITY_BUTTON_ACTIVE = "AbilityButtonActive2";
        /// <summary>
        /// The trailing "2" is part of each button clip name. The status-group clips below carry no
        /// such suffix.
        /// </summary>
        public const string CLIP_ABILITY_BUTTON_DOWN = "AbilityButtonDown2";
        public const string CLIP_ABILITY_BUTTON_RELEASE = "AbilityButtonRelease2";
        public const string CLIP_ABILITY_BUTTON_IN = "AbilityButtonIn2";
        public const string CLIP_ABILITY_BUTTON_OUT = "AbilityButtonOut2";
        public const string CLIP_ABILITY_BTN_STATUS_ENABLED = "AbilityStatusGroupActive";
        public const string CLIP_ABILITY_BTN_STATUS_DISABLED = "AbilityStatusGroupDisabled";
        public const string CLIP_ABILITY_BTN_STATUS_COOLDOWN = "AbilityStatusGroupCoolDown";

        // BaseView elements - propereties are initialized via string reflection
        // changing these ids without changing the matching Hierarchy nodes and varable names would be a mistake
        public const string UI_CANVAS = "MainUICanvas";
        public const string UI_CAMERA = "UICamera";
        public const string UI_DIMMER = "Dimmer";
        public const string TITLE = "Title";
        public const string MESSAGE = "Message";

        // ResourceCell & ItemCellView elements and Asset paths
        public const string RING_ICON = "card_ring";
        /// <summary>
        /// RING_ICON + "_basic" gives RING_BASIC, and the empty and bg names follow the same
        /// pattern. ANIMATION_CONTAINER is an element name, not an asset.
        /// </summary>
        public const string RING_BASIC = "card_ring_basic";
        public const string RING_EMPTY = "card_ring_empty";
        public const string RING_BG = "card_ring_bg";
        public const string ANIMATION_CONTAINER = "AnimationContainer";

        // Character management
        public const int MAX_ABILITY_EVO = 5;

        // # of Gem slots a %13th character can unlock if fully evo'd
        public const int MAX_CHARACTER_GEM_SLOTS = 6;

        // Max star ratings on the results screen
        public const int MAX_STAR_RATING = 3;

        // Calloutcontainer
        public const float CALLOUT_DELAY = 0.38f;
        /// <summary>
        /// CALLOUT_DELAY_QUICK is about 0.6 of CALLOUT_DELAY, since 0.23 divided by 0.38 is about
        /// 0.605. The f suffix makes both values float literals.
        /// </summary>
        public const float CALLOUT_DELAY_QUICK = 0.23f;

        // Menu
        public const string INTRO_MOVIE_NAME = "oz.mp4";

        // User id to tag migration
        public const string HS_MIGRATION_USER_ID_POSTFIX = "_rouge";

        // In-App Purchase
        public const string FB_IAP_PURCHASE_VALUE_KEY = "IAPPurchaseValue";
        /// <summary>
        /// Like FB_IAP_PURCHASE_VALUE_KEY above, this is a bare key with no folder or prefix.
        /// Renaming the constant keeps the key text, while editing the string changes the key
        /// itself.
        /// </summary>
        public const string GPG_USER_SIGN_OUT_VALUE_KEY = "GPGUserSignOutValue";
    }
}
