// The host's part: the prefabs and scenes of the hub's screens, registered at the start with just what the
// game's code reads of them (the controller, the serialized references and children it looks up); all else is blank.
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;

static partial class Program
{
    /// <summary>What the hub's screens need beyond blank art: what the game's prefabs and scenes would carry.</summary>
    internal static void RegisterScreens()
    {
        // The hub's flights (campaign, PvP, Rainbow Road): like the game's effect prefabs, an FX whose message track
        // sends FadeToLoading at its time, which the hub's FXHubListener turns into FXFadeToLoading.
        foreach (string id in new[] { "ec_hub_campaign_default", "ec_hub_pvp_default", "ec_hub_rainbow_road_default" })
            Effect(id, "FadeToLoading", 15);
        // Every scene's render globals (the hub's, which the gacha's lighting plays on, the maps', arenas', book's, ...).
        SceneManager.sceneLoaded += (scene, mode) => RenderGlobals();
        RenderGlobals();
        // The book's scene holds the canvas its pages go on; the loadout book holds its two trays.
        SceneManager.RegisterSceneBuilder("Oz_Book_merged", () => new GameObject("Oz_Book_Canvas", typeof(Canvas)));
        foreach (string book in new[] { "UI/7.0_Abilities/7.1.1_AbilityLoadout", "UI/7.0_Abilities/7.1.1_AbilityLoadout43" })
        {
            var equip = Prefab<EquipLoadoutController>("ui_bundle/" + book);
            equip._abilityTray = Child<AbilityLoadoutController>(equip, "AbilityTray");
            equip._companionTray = Child<CompanionLoadoutController>(equip, "CompanionTray");
            // Each tray lays its slots out in a row, so a card is dropped on the slot under it.
            foreach (var tray in new[] { equip._abilityTray, equip._companionTray })
                tray.CardTrayContainer.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>().spacing = 10f;
        }
        // The top bar, its back button in a group of its own (which EnableBackButton hides; blank art would hide the bar).
        var bar = Prefab<GlobalTopBarController>("ui_bundle/UI/0.0_Global/GlobalTopBar_v2");
        var group = GameObject.CreatePlaceholder("BackButtonGroup");
        group.transform.SetParent(bar.transform, false);
        bar.BackButton.transform.SetParent(group.transform, false);
        // The quests' book page, and the windows over the hub, each with its controller.
        Prefab<QuestsHudController>("ui_bundle/UI/3.0_Quests/3.1_Quest");
        // The Book of Records' menu over the quests page, and the achievements page it switches the book to.
        Prefab<QuestsMenuController>("ui_bundle/UI/3.0_Quests/3_BookOfRecords");
        Prefab<AchievementsHudController>("ui_bundle/UI/4.0_Achievements/4_Achievements");
        // The store's prism count shows a number, which its count animation starts from.
        Prefab<StoreController>("ui_bundle/UI/9.0_Store/9.2_Store").PrismCurrency.text = "0";
        Prefab<GemCraftController>("ui_bundle/UI/15.0_Gem_Crafting/15.1_CraftGems");
        Prefab<MailboxController>("ui_bundle/UI/10.0_Mailbox/10_Mailbox");
        // The stats-up screen that the team level-up's Next opens (its widgets are blank art).
        Prefab<CharactersStatsUpController>("ui_bundle/UI/1.0_Results/0.6_PlayerStatsUp");
        // The message of the day: its pages' views, pips group and free boxes as blank art; its two arrows, which it hides
        // when the prism shop is its only page.
        var motd = Prefab<DailyMessageController>("ui_bundle/UI/9.0_Store/22.1_MessageOfTheDay");
        Set(motd, "_HideWhenSingleItem", new[] { "PreviousButton", "NextButton" }.Select(arrow => Child<UnityEngine.UI.Button>(motd, arrow).gameObject).ToArray());
        Prefab<OptionsController>("ui_bundle/UI/18.0_Options/18.1_Options");
        Prefab<InventoryController>("ui_bundle/UI/13.0_Inventory/13_InventoryScreen");
        Prefab<SelectCardPopupController>("ui_bundle/UI/20.0_Guilds/20.1.4_RequestCards");
        // The guild feed's chat cells that a member acts on.
        Prefab<ChatCellJoinRequestController>("ui_bundle/UI/20.0_Guilds/ChatCells/ChatGuildRequest");
        Prefab<ChatCellDonateController>("ui_bundle/UI/20.0_Guilds/ChatCells/ChatRequestCard");
        Prefab<ChatCellBattleController>("ui_bundle/UI/20.0_Guilds/ChatCells/ChatUserFriendlyBattle");
        // The leaderboards with their three tab buttons (users, friends, guilds).
        var leaders = Prefab<LeaderboardsController>("ui_bundle/UI/21.0_Leaderboards/21.0_Leaderboards");
        Set(leaders, "_LeaderboardTabButtons", new[] { "Users", "Friends", "Guilds" }.Select(tab => Child<ButtonBaseController>(leaders, tab)).ToArray());
        // The PVP chest's popup: the texts of its buy button and the button of its watch button.
        var chest = Prefab<PVPChestInfoPopupController>("ui_bundle/UI/17.0_DailyPvp/17.5_ChestUnlock");
        Set(chest, "_BuyButton", new PVPChestInfoPopupController.ButtonView { BotText = Child<TextMeshProUGUI>(chest, "BuyText") });
        Set(chest, "_WatchButton", new PVPChestInfoPopupController.ButtonView { ButtonBase = Child<ButtonBaseController>(chest, "WatchButton") });
        // The store item's popup: its store widget sits in a group of its own, which the popup hides.
        var info = Prefab<StoreItemInfoController>("ui_bundle/UI/9.0_Store/9.5.2.2_ItemInfo");
        var widgetGroup = GameObject.CreatePlaceholder("StoreWidgetGroup");
        widgetGroup.transform.SetParent(info.transform, false);
        ((Component)Get(info, "_StoreWidget")).transform.SetParent(widgetGroup.transform, false);
        // The daily login calendar: a window of its own (no store), with the parts it reads.
        var daily = Window<DailyLoginController>("ui_bundle/UI/24.0_DailyLogin/24_DailyLogin");
        daily.TitleText = Child<TextMeshProUGUI>(daily, "TitleText");
        daily.RewardsScrollView = Child<ScrollView>(daily, "RewardsScrollView");
        daily.TimerWidget = Child<TimerWidgetController>(daily, "TimerWidget");
        daily.ClaimButton = Child<ButtonBaseController>(daily, "ClaimButton");
        daily.CloseButton = Child<ButtonBaseController>(daily, "CloseButton");
        daily.LoginBonusItem = Child<LoginBonusCellController>(daily, "LoginBonusItem");
        daily.BonusSwapFXController = Child<FXUIController>(daily, "BonusSwapFX");
        daily.BonusClaimFXController = Child<FXUIController>(daily, "BonusClaimFX");
        daily.DailyCellClaimFXController = Child<FXUIController>(daily, "DailyCellClaimFX");
        daily.NoBonusRewardsText = GameObject.CreatePlaceholder("NoBonusRewardsText");
        daily.NoBonusRewardsText.transform.SetParent(daily.transform, false);
        // The gacha's reveal effects tell the reveal when a reward is shown; the chests' effects, when the chest is open
        // (to the chest, whose listener hands it OnChestOpened), then that the reveal shows its first reward.
        foreach (string id in new[] { NewGachaController.EC_ITEM_QUICK, NewGachaController.EC_COMMON_SLOW, NewGachaController.EC_COMMON_QUICK,
            NewGachaController.EC_UNCOMMON_SLOW, NewGachaController.EC_UNCOMMON_QUICK, NewGachaController.EC_RARE_SLOW, NewGachaController.EC_RARE_QUICK,
            NewGachaController.EC_EPIC_SLOW, NewGachaController.EC_LEGENDARY_SLOW })
            Effect(id, "TreasureAnimation", 10);
        foreach (string asset in new[] { "chest_bronze", "chest_silver", "chest_gold", "pvp_star_chest", "pvp_chest_bronze", "pvp_chest_silver", "pvp_chest_gold" })
            Send(Effect(RewardChestUtility.GetECForChestAsset(asset), "OpenChest", 15), "TreasureAnimation", 20);
        Prefab<AutoOpenRewardChest>("Gameplay_Bundle/chest_auto_controller").gameObject.AddComponent<FXRewardChestEventListener>();
        AudioBanks();
    }

    /// <summary>The audio banks the game loads, each with an event for every sound the code plays from it.</summary>
    static void AudioBanks()
    {
        var banks = new Dictionary<string, string[]>
        {
            { "UI", new[] { "chain_drop", "click", "panel_woosh" } },
            { "UI_FX", new[] { "cardreveal", "char_levelup_open", "inventory_done", "inventory_inc", "might_flash", "newability", "player_levelup_open",
                "progress_bar", "progress_bar_end", "star_1", "star_2", "star_3", "stat_tick" } },
            { "Hub", new[] { "bookofrecords", "campaign", "gacha", "gemcrafting", "mailbox", "prismshop", "pvp", "rainbow", "store", "tree_collect",
                "tree_grow", "tree_yawn", "whoosh" } },
            { "Gacha", new[] { "reveal_loop" } },
            { "map", new[] { "unlock_gate", "unlock_node" } },
            { "Spellbook", new[] { "card_error", "card_place", "magic_loop", "page_flip", "panel_magical" } },
            { "battle", new[] { "ability_button", "ability_tag", "chestdrop", "critical", "dodge", "fast_forward_1", "fast_forward_2", "gong", "pvp_woosh", "starpanel" } },
        };
        foreach (var bank in banks)
        {
            var audioBank = Prefab<AudioBank>("audio_bundle/audiobanks/audiobank_" + bank.Key);
            foreach (string id in bank.Value)
                audioBank.audiobankList.Add(new AudioBank.AudioBankInfo { id = id, audioEvent = Child<AudioEvent>(audioBank, id) });
        }
    }

    static void RenderGlobals()
    {
        new GameObject("RenderGlobals", typeof(Animator), typeof(global::RenderGlobals));
    }

    /// <summary>A prefab registered by path (an asset: nothing on it wakes before it is instantiated).</summary>
    static T Prefab<T>(string path) where T : Component
    {
        var prefab = GameObject.CreatePlaceholder(path.Substring(path.LastIndexOf('/') + 1));
        Resources.Register(path, prefab);
        return prefab.AddComponent<T>();
    }

    /// <summary>A window registered by path whose root is not blank art (it carries only the components the host adds).</summary>
    static T Window<T>(string path) where T : Component
    {
        var prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1), typeof(RectTransform));
        Resources.Register(path, prefab);
        return prefab.AddComponent<T>();
    }

    /// <summary>An effect prefab (fx_bundle/EC/id): an FX whose message track sends the message to its listener at the frame.</summary>
    static FXMessageTrack Effect(string id, string message, int frame)
    {
        var fx = Prefab<FX>("fx_bundle/EC/" + id);
        fx.length = 1f;
        fx.loop = false;
        var track = fx.gameObject.AddComponent<FXMessageTrack>();
        fx.fxTrackList.Add(track);
        return Send(track, message, frame);
    }

    /// <summary>Adds to an effect's message track a message sent at the frame.</summary>
    static FXMessageTrack Send(FXMessageTrack track, string message, int frame)
    {
        var send = ScriptableObject.CreateInstance<FXBroadcastMessageEvent>();
        send.messageEventId = message;
        send.Frame = frame;
        track.events.Add(send);
        return track;
    }

    static object Get(object target, string field)
    {
        return Field(target, field).GetValue(target);
    }

    static void Set(object target, string field, object value)
    {
        Field(target, field).SetValue(target, value);
    }

    static System.Reflection.FieldInfo Field(object target, string field)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var found = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (found != null) return found;
        }
        return null;
    }

    static T Child<T>(Component parent, string name) where T : Component
    {
        var go = GameObject.CreatePlaceholder(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }
}
