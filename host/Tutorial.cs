// The host's part for the tutorial (--fte): what its start needs registered, and a player's taps through it, as the
// host taps consent. It reads each story and tutorial line and taps on, taps the HUD's cards in its battles, the
// results' Continue and a revive offer's Give up; led to the gacha, it opens it from the hub, taps the banner, its
// confirmation, the reveal and the summary's Continue, then goes back to the hub. It prints the intro movie, each step and the steps the server
// holds as completed.
using System.Collections.Generic;
using System.Linq;
using BELNEZA.FTE;
using UnityEngine;

static partial class Program
{
    /// <summary>What the tutorial's start needs beyond blank art.</summary>
    internal static void RegisterTutorial()
    {
        // The title screen's prefab carries its controller: on a start with consent already given (the same player
        // again), Setup's StartGame comes before the title screen is up, and the reloaded screen logs in by itself.
        Prefab<UI.TitleScreenController>("ui_bundle/UI/16.0_FTUE/16.1_TitleScreen");
    }
}

static class Tutorial
{
    /// <summary>Frames a player takes to read a line (2 s), then taps.</summary>
    const int READ_FRAMES = 60;

    static int _frame;
    static string _step = string.Empty;
    static string _completed = string.Empty;
    static string _line;
    static int _lineFrame;
    static GameObject _popup;
    static int _popupFrame;
    static bool _movie;
    static int _tapFrame;

    /// <summary>The tutorial is over: no step runs, its gacha pull is done and the gacha is closed.</summary>
    internal static bool Done
    {
        get
        {
            return !FtueManager.Instance.InTutorial && Object.FindObjectOfType<UI.NewGachaController>() == null
                && FtueManager.Instance.IsFTEComplete(BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetGachaPullFTEID());
        }
    }

    /// <summary>One frame of the player: what a tap is due on, and what changed.</summary>
    internal static void Play(IEnumerable<string> completedOnServer)
    {
        _frame++;
        string step = FtueManager.Instance.InTutorial ? FtueManager.Instance.CurrentFunnelId : string.Empty;
        if (step != _step)
        {
            _step = step;
            Say("step " + (step.Length > 0 ? step : "none"));
        }
        // The intro movie (Setup, for a player with no tutorial list) shows nothing here and ends by itself.
        bool movie = Object.FindObjectOfType<MediaPlayerCtrl>() != null;
        if (movie != _movie)
        {
            _movie = movie;
            Say(movie ? "intro movie plays" : "intro movie ended");
        }
        string completed = string.Join(",", completedOnServer);
        if (completed != _completed)
        {
            _completed = completed;
            Say("server's completed steps: [" + completed + "]");
        }

        // A line is read once it has stood still that long (a story line types itself out first), then tapped.
        var story = Object.FindObjectsOfType<Dialogs.DialogController>().FirstOrDefault(d => d.gameObject.activeInHierarchy);
        var tutorial = Object.FindObjectsOfType<BELNEZA.FTE.UI.FTEDialogController>().FirstOrDefault(d => d.ActiveTrigger && d.HitBox.activeInHierarchy);
        string line = story != null ? story.SpeakerName.text + ": " + story.DialogueText.text
            : tutorial != null ? tutorial.SpeakerName.text + ": " + tutorial.DialogueText.text : null;
        if (line != _line)
        {
            _line = line;
            _lineFrame = _frame;
        }
        else if (line != null && _frame - _lineFrame >= READ_FRAMES)
        {
            _lineFrame = _frame;
            Say((story != null ? "dialogue: " : "tutorial line: ") + line);
            if (story != null)
            {
                story.OnTap();
            }
            else
            {
                tutorial.OnTap();
            }
        }
        // In a battle, with no line to read, the player taps a card of the HUD that can be played.
        var card = Object.FindObjectsOfType<UI.AbilityButtonBattleController>().FirstOrDefault(b => b.gameObject.activeInHierarchy && b.CanClick());
        if (line == null && card != null && _frame % (READ_FRAMES / 2) == 0)
        {
            Say("battle: card " + card.GetAbilityController().AbilityBase.Id + " tapped");
            card.ActivateAbility();
        }
        // A popup is read, then tapped once: the results' Continue, and Give up on a revive offer (the player has no potion).
        var results = Object.FindObjectOfType<UI.BattleResultsPopupController>();
        var revive = Object.FindObjectOfType<UI.RevivePopupController>();
        GameObject popup = results != null ? results.gameObject : revive != null ? revive.gameObject : null;
        if (popup != _popup)
        {
            _popup = popup;
            _popupFrame = _frame;
        }
        else if (popup != null && _frame - _popupFrame >= 2 * READ_FRAMES)
        {
            _popupFrame = int.MaxValue;
            Say(results != null ? "results: Continue" : "revive offer: Give up");
            if (results != null)
            {
                results.OnClickContinue();
            }
            else
            {
                revive.OnClickGiveUp();
            }
        }
        Summon(line != null);
    }

    /// <summary>Led to the gacha, the player taps as asked, one tap at a time once the screen stands still.</summary>
    static void Summon(bool reading)
    {
        var hub = Object.FindObjectOfType<UI.HubContainerController>();
        var gacha = Object.FindObjectOfType<UI.NewGachaController>();
        if (hub == null && gacha == null || reading || BELNEZA.Keystone.UI.WindowsManager.Instance.Fading() || _frame - _tapFrame < READ_FRAMES)
        {
            return;
        }
        string pull = BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetGachaPullFTEID();
        bool pulled = FtueManager.Instance.IsFTEComplete(pull);
        var confirm = Object.FindObjectOfType<UI.GachaConfirmationPopupController>();
        var opening = Object.FindObjectOfType<UI.TreasureOpeningController>();
        var summary = Object.FindObjectOfType<UI.TreasureSummaryController>();
        var banner = Object.FindObjectOfType<UI.NewGachaWidgetController>();
        string tap = null;
        if (summary != null)
        {
            tap = "summary: Continue";
            summary.OnClickContinue();
        }
        else if (opening != null)
        {
            tap = "reveal: screen tapped";
            opening.OnTapScreen();
        }
        else if (confirm != null)
        {
            tap = "gacha: confirm";
            confirm.OnClickBuy();
        }
        else if (gacha != null && pulled)
        {
            tap = "gacha: back to the hub";
            Object.FindObjectOfType<UI.GlobalTopBarController>().BackButton.onClick.Invoke();
        }
        else if (banner != null && FtueManager.Instance.InTutorial && FtueManager.Instance.CurrentFunnelId == pull + "_2")
        {
            tap = "gacha: banner " + banner.ProductId;
            banner.OnClick();
        }
        else if (gacha == null && hub != null && !FtueManager.Instance.InTutorial && !pulled && FtueManager.Instance.IsFTEComplete("fte_hub_02"))
        {
            tap = "hub: gacha";
            hub.StartGacha();
        }
        if (tap != null)
        {
            _tapFrame = _frame;
            Say(tap);
        }
    }

    static void Say(string what)
    {
        System.Console.WriteLine("[host] tutorial: " + what);
    }
}
