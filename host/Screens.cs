// The host's part: the prefabs and scenes of the hub's screens, registered at the start with just what the
// game's code reads of them (the controller, the serialized references and children it looks up); all else is blank.
using BELNEZA.Keystone.UI;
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
        {
            var fx = Prefab<FX>("fx_bundle/EC/" + id);
            fx.length = 1f;
            fx.loop = false;
            var track = fx.gameObject.AddComponent<FXMessageTrack>();
            var fade = ScriptableObject.CreateInstance<FXBroadcastMessageEvent>();
            fade.messageEventId = "FadeToLoading";
            fade.Frame = 15;
            track.events.Add(fade);
            fx.fxTrackList.Add(track);
        }
        // The hub scene's render globals, which the gacha's lighting plays on.
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "Hubx_merged") RenderGlobals(); };
        RenderGlobals();
        // The world map: its canvas and the map camera looking down on it.
        // (Built from plain objects: the map camera and its canvas point at each other, which blank art would not.)
        var map = new GameObject("WorldMap", typeof(RectTransform));
        Resources.Register("ui_bundle/Gameboard/Prefabs/WorldMap", map);
        var world = map.AddComponent<CampaignMap.MapCanvasWorldController>();
        var camera = new GameObject("MapCamera", typeof(Camera));
        camera.transform.SetParent(map.transform, false);
        world.MapCamera = camera.AddComponent<CampaignMap.MapCameraController>();
        world.MapCamera.MapCanvas = world;
        world.MapCamera.transform.position = new Vector3(0f, 50f, 0f);
        world.MapCamera.transform.eulerAngles = new Vector3(45f, 0f, 0f);
        // The book's scene holds the canvas its pages go on; the loadout book holds its two trays.
        SceneManager.RegisterSceneBuilder("Oz_Book_merged", () => new GameObject("Oz_Book_Canvas", typeof(Canvas)));
        foreach (string book in new[] { "UI/7.0_Abilities/7.1.1_AbilityLoadout", "UI/7.0_Abilities/7.1.1_AbilityLoadout43" })
        {
            var equip = Prefab<EquipLoadoutController>("ui_bundle/" + book);
            equip._abilityTray = Child<AbilityLoadoutController>(equip, "AbilityTray");
            equip._companionTray = Child<CompanionLoadoutController>(equip, "CompanionTray");
        }
        // The top bar, its back button in a group of its own (which EnableBackButton hides; blank art would hide the bar).
        var bar = Prefab<GlobalTopBarController>("ui_bundle/UI/0.0_Global/GlobalTopBar_v2");
        var group = GameObject.CreatePlaceholder("BackButtonGroup");
        group.transform.SetParent(bar.transform, false);
        bar.BackButton.transform.SetParent(group.transform, false);
        // The quests' book page, and the windows over the hub, each with its controller.
        Prefab<QuestsHudController>("ui_bundle/UI/3.0_Quests/3.1_Quest");
        Prefab<StoreController>("ui_bundle/UI/9.0_Store/9.2_Store");
        Prefab<GemCraftController>("ui_bundle/UI/15.0_Gem_Crafting/15.1_CraftGems");
        Prefab<MailboxController>("ui_bundle/UI/10.0_Mailbox/10_Mailbox");
        Prefab<OptionsController>("ui_bundle/UI/18.0_Options/18.1_Options");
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

    static T Child<T>(Component parent, string name) where T : Component
    {
        var go = GameObject.CreatePlaceholder(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }
}
