// The host's --tour: once the hub is reached it visits the hub's jobs as a player's taps would, through the hub's own
// methods (UI.HubContainerController, and the top bar's options), prints the mode and the screens each reached, and goes
// back to the hub through that screen's own back path before the next. Each visit is bounded in frames; a visit that
// fails prints why and the tour goes on. The tour reports; it never fails the run.
using System;
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;
using UnityEngine.StandIn;
using Mode = GameModeManager.GameModeType;

static class Tour
{
    const int MaxFrames = 30 * 90;

    /// <summary>A job of the hub: the tap that opens it, what shows it open, and the screen's own way back.</summary>
    class Visit
    {
        public string Name;
        public Func<string> Screen = () => "";
        public Action<HubContainerController> Open;
        public Func<bool> Opened;
        public Action Back;
    }

    static readonly System.Reflection.FieldInfo s_Busy = typeof(GameModeManager).GetField("isBusy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
    static HashSet<WindowController> s_Before = new HashSet<WindowController>();
    static string s_Url;

    static T Find<T>() where T : Component
    {
        return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy);
    }

    /// <summary>The windows shown since the visit began.</summary>
    static List<WindowController> NewWindows()
    {
        return UnityEngine.Object.FindObjectsOfType<WindowController>().Where(w => w.gameObject.activeInHierarchy && !s_Before.Contains(w)).ToList();
    }

    static string Describe(WindowController window)
    {
        var alert = window as AlertController;
        return alert != null && alert.Title != null && !string.IsNullOrEmpty(alert.Title.text) ? "alert \"" + alert.Title.text + "\"" : window.GetType().Name;
    }

    /// <summary>A player can tap: no mode switch, no fade, and no input blocker (the gacha keeps one up until its banners are shown).</summary>
    static bool Settled()
    {
        return !(bool)s_Busy.GetValue(GameModeManager.Instance) && !WindowsManager.Instance.Fading() && !WindowsManager.Instance.BlockingInput;
    }

    static bool In(Mode mode) { return GameModeManager.Instance.CurrentModeType == mode && Settled(); }

    static bool AtHub() { return In(Mode.MainMode) && Find<HubContainerController>() != null && Find<NewGachaController>() == null; }

    /// <summary>A job that switches mode: open once the mode is in place and its screen is shown (and the window named, if any, is reported).</summary>
    static Visit ModeVisit<T>(string name, Action<HubContainerController> open, Mode mode, Action<T> back, string window = null) where T : Component
    {
        return new Visit
        {
            Name = name, Open = open, Back = () => back(Find<T>()),
            Opened = () => In(mode) && Find<T>() != null,
            Screen = () => Find<T>().GetType().Name + " shown, "
                + (window == null ? "" : "window " + window + (WindowsManager.Instance.IsWindowOpen(window) ? "" : " NOT") + " open, "),
        };
    }

    /// <summary>A job that opens windows over the hub: open once one is shown; back is each window's own Close.</summary>
    static Visit WindowVisit(string name, Action<HubContainerController> open)
    {
        return new Visit { Name = name, Open = open, Opened = () => NewWindows().Count > 0, Back = () => NewWindows().ForEach(w => w.Close()) };
    }

    public static void Run()
    {
        var visits = new List<Visit>
        {
            new Visit
            {
                Name = "campaign", Open = h => h.StartCampaign(), Back = () => Find<CampaignMap.MapCanvasController>().BackToHub(),
                Opened = () => In(Mode.CampaignMode) && Find<CampaignMap.MapCanvasWorldController>() != null,
                Screen = () => "world map with " + Find<CampaignMap.MapCanvasWorldController>().ChapterObjects.Count + " chapter object(s), " + FightFirstNode() + ", ",
            },
            ModeVisit<PVPMainController>("pvp", h => h.OpenPVP(), Mode.PVPMode, pvp => pvp.QuitPVP()),
            ModeVisit<RainbowRoadMainController>("rainbow road", h => h.OpenRainbowRoad(), Mode.EventCampaignMode, road => road.OnBackButton()),
            WindowVisit("store", h => h.OpenStore()),
            WindowVisit("prism shop", h => h.OpenPrismShop()),
            ModeVisit<NewGachaController>("gacha (StartGacha)", h => h.StartGacha(), Mode.MainMode, gacha => Find<GlobalTopBarController>().BackButton.onClick.Invoke()),
            ModeVisit<CharacterManagementController>("heroes", h => h.OpenHeroes(), Mode.CharacterManagementMode, heroes => heroes.OnClickBack()),
            ModeVisit<EquipLoadoutController>("abilities", h => h.OpenAbilities(), Mode.BookMode, book => book.OnAccept()),
            // Both open the book of records' menu over the quests: the menu's own Close, then the page's back.
            ModeVisit<QuestsHudController>("quests", h => h.OpenQuests(), Mode.BookMode, quests => { Find<QuestsMenuController>().Close(); quests.OnBack(); }),
            ModeVisit<QuestsHudController>("book of records", h => h.OpenBookOfRecords(), Mode.BookMode, quests => { Find<QuestsMenuController>().Close(); quests.OnBack(); },
                "UI/3.0_Quests/3_BookOfRecords"),
            WindowVisit("mailbox", h => h.OpenMailbox()),
            ModeVisit<GuildMainController>("guilds", h => h.OpenGuilds(), Mode.GuildMode, guilds => guilds.QuitGuilds()),
            ModeVisit<FizzMainController>("fizz chat", h => h.OpenFizzChat(), Mode.FizzChatMode, chat => chat.OnClickBack()),
            WindowVisit("gem crafting", h => h.OpenGemCrafting()),
            new Visit { Name = "more games", Open = h => { s_Url = null; h.OpenMoreGames(); }, Opened = () => s_Url != null, Back = () => { } },
            WindowVisit("options (top bar)", h => Find<GlobalTopBarController>().OnSelectCharacter()),
            WindowVisit("gems (top bar)", h => Find<GlobalTopBarController>().OnClickPlusGems()),
            WindowVisit("energy (top bar)", h => Find<GlobalTopBarController>().OnClickPlusEnergy()),
        };

        string problem = null;
        Application.LogCallback listen = (message, stack, type) =>
        {
            if (message.StartsWith("Application.OpenURL: ")) s_Url = message.Substring(21);
            if (type == LogType.Exception || (type == LogType.Error && problem == null)) problem = message;
        };
        Application.logMessageReceived += listen;
        foreach (var visit in visits)
        {
            var hub = Find<HubContainerController>();
            if (!AtHub())
            {
                Console.WriteLine("[tour] not at the hub any more (mode " + GameModeManager.Instance.CurrentModeType + "); the tour stops");
                break;
            }
            s_Before = new HashSet<WindowController>(UnityEngine.Object.FindObjectsOfType<WindowController>());
            problem = null;
            bool opened = Step(() => visit.Open(hub), visit.Opened, ref problem);
            string mode = GameModeManager.Instance.CurrentModeType.ToString();
            if (!opened)
                Console.WriteLine("[tour] " + visit.Name + ": did not open (mode " + mode + "): " + (problem ?? "nothing happened"));
            else if (s_Url != null)
                Console.WriteLine("[tour] " + visit.Name + ": " + mode + ", opened the link " + s_Url);
            else
                Console.WriteLine("[tour] " + visit.Name + ": " + mode + ", " + visit.Screen()
                    + "new windows: " + string.Join(", ", NewWindows().Select(Describe).Distinct().DefaultIfEmpty("none")));
            s_Url = null;
            problem = null;
            if (opened && Step(visit.Back, AtHub, ref problem)) continue;
            if (opened) Console.WriteLine("[tour] " + visit.Name + ": its back path did not reach the hub: " + (problem ?? "nothing happened"));
            // The tour's rescue: a forced switch to the hub, which also ends a switch that hangs.
            problem = null;
            if (!AtHub() && !Step(() => GameModeManager.Instance.SetMode(Mode.MainMode, new MainMode.Config(), null, true), AtHub, ref problem))
                Console.WriteLine("[tour] " + visit.Name + ": could not return to the hub: " + (problem ?? "nothing happened"));
        }
        Application.logMessageReceived -= listen;
        Console.WriteLine("[tour] done; at the hub: " + AtHub());
    }

    /// <summary>From the world map: taps the newest open chapter (the one the map glows), fights its first node with the
    /// developer switch "Player AI" on (tapping through the intro dialogue), and goes back to the chapter map from the results.
    /// The map shows chapters from 1; chapter 0 is the tutorial's, and winning it opens chapter 1.</summary>
    static string FightFirstNode()
    {
        var chapters = Find<CampaignMap.MapCanvasWorldController>().ChapterObjects;
        int chapter = chapters.FindLastIndex(c => c.Available) + 1;
        if (chapter == 0) return "no chapter open on it (the tutorial's chapter 0 opens chapter 1; open chapters: "
            + string.Join(", ", CampaignManager.Instance.OverallProgress.Select(c => c.Chapter)) + ")";
        string id = "c" + chapter + "_n1";
        Func<CampaignMap.MapNodeBaseController> node = () => UnityEngine.Object.FindObjectsOfType<CampaignMap.MapNodeBaseController>().FirstOrDefault(n => n.name.StartsWith(id + " "));
        chapters[chapter - 1].SelectChapter();
        if (!Player.RunUntil(() => In(Mode.CampaignMode) && node() != null, MaxFrames, 1)) return "chapter " + chapter + " did not open";
        node().OnSelectNode();
        Player.RunFrames(5);
        var popup = Find<CampaignNodePopupController>();
        if (popup == null) return id + " opened no popup";
        int soft = ClientManager.Instance.UserStat.SoftCurrency;
        BattleManager.PlayerAIActive = true;
        // Hits and critical hits are rolled from a fixed seed, as a PVP match's are: every run fights alike.
        BELNEZA.RandomUtility.SetSeed(1);
        popup.OnClickFight();
        // A hero below the node's recommended level is warned first; the player fights anyway.
        Player.RunFrames(5);
        var lowMight = Find<MightTooLowPopupController>();
        if (lowMight != null) lowMight.OnClickFight();
        bool over = Player.RunUntil(() =>
        {
            var dialog = Find<Dialogs.DialogController>();
            if (dialog != null) dialog.OnTap();
            // A lost battle offers a revive; the player gives up, and the loss's results follow.
            var revive = Find<RevivePopupController>();
            if (revive != null) revive.OnClickGiveUp();
            return BattleManager.Instance != null && BattleManager.Instance.BattleState == BattleManager.BattleStates.RESULTS && Find<BattleResultsPopupController>() != null;
        }, 30 * 600, 1);
        BattleManager.PlayerAIActive = false;
        if (!over) return id + ": the battle did not reach its results";
        string result = id + " " + (BattleManager.Instance.PlayerWon ? "won" : "lost") + " in " + BattleManager.Instance.TurnCount + " turns";
        Player.RunFrames(30 * 3);
        Find<BattleResultsPopupController>().OnClickContinue();
        if (!Player.RunUntil(() => In(Mode.CampaignMode) && node() != null, MaxFrames, 1)) return result + ", the chapter map did not come back";
        Player.RunFrames(30);
        return result + " (" + CampaignManager.Instance.GetNodeStars(chapter, 1, 1) + " stars, soft currency " + soft + " -> " + (int)ClientManager.Instance.UserStat.SoftCurrency
            + "); on the chapter map " + id + " completed: " + node().CompleteImage.gameObject.activeSelf + ", c" + chapter + "_n2 open: " + CampaignManager.Instance.IsNodeUnlocked(chapter, 1, 2);
    }

    /// <summary>Runs the action, then frames until done holds (at most MaxFrames); an exception is the problem.</summary>
    static bool Step(Action action, Func<bool> done, ref string problem)
    {
        try { action(); }
        catch (Exception e) { problem = e.GetType().Name + ": " + e.Message; return false; }
        return Player.RunUntil(done, MaxFrames, 1);
    }
}
