// The host's part: what a battle loads beyond blank art, as the game's prefabs would carry it: the actor template,
// the character models with their animator's ability state, the ability prefabs (their property) and their moves (a hit), the
// AI's tasks and weightings, the turn ribbon, the UI colours, the HUD's options and the results' stars; and the campaign's
// maps (RegisterCampaignMap). Registered at the start, before anything wakes.
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.DynamicAI;
using Newtonsoft.Json;
using UnityEngine;

static partial class Program
{
    /// <summary>The battle's assets, one per character model and ability of the shipped game data.</summary>
    internal static void RegisterBattle()
    {
        var data = ShippedData();

        var colors = Asset<UI.UIColors>("ui_bundle/UI/0.0_Global/UIColors");
        colors.RarityColors = new[] { Color.white };
        colors.HealthColors = new List<UI.UIColors.HealthColor> { new UI.UIColors.HealthColor { StartValue = 0f, Color = Color.green } };

        var template = Asset<ActorController>("Gameplay/ActorController");
        template.ModelContainer = new GameObject("ModelContainer");
        template.ModelContainer.transform.SetParent(template.transform, false);

        // The actors' animator controller: its ability state tells the ability (AnimationEventReceiver) when it starts and ends.
        var controller = new RuntimeAnimatorController();
        controller.states.Add(new AnimatorControllerState { name = "ability0", conditions = new[] { "ability0_active" }, behaviours = new StateMachineBehaviour[] { ScriptableObject.CreateInstance<AnimationEventReceiver>() } });
        foreach (CharacterData c in data.Characters.Items)
        {
            // A model: animator, root motion, specs, camera target, collider and renderer.
            var model = Asset<Animator>("characters_bundle/" + c.ModelID);
            model.runtimeAnimatorController = controller;
            model.gameObject.AddComponent<ActorRootMotion>().RunUsesRootMotion = false;
            model.gameObject.AddComponent<ActorAnimationControl>();
            var spec = model.gameObject.AddComponent<ActorSpecifications>();
            spec.RunToStartingPosition = false;
            spec.HasIntroECFX = false;
            spec.DeathFadeOutTime = 0.2f;
            spec.DeathFadeOutMoveTime = 0.2f;
            model.gameObject.AddComponent<SuperCamTarget>();
            model.gameObject.AddComponent<CapsuleCollider>();
            model.gameObject.AddComponent<MeshRenderer>();
        }
        // An ability is cast where its actor stands: its state plays its move, whose hit lands its property (a hit, a heal
        // or a shield) on the target.
        foreach (AbilityData a in data.Abilities.Items)
        {
            var ability = Asset<AbilityController>("abilities_bundle/" + a.ID.Substring(0, a.ID.IndexOf('_')) + "/" + a.ID);
            ability.MoveId = a.ID;
            ability.MinUseDistance = float.MaxValue;
            var move = Asset<Move>("fx_bundle/Moves/" + a.ID);
            move.targetAnim = new AnimationClip { length = 0.3f };
            var hits = move.gameObject.AddComponent<FXHitTrack>();
            var hit = ScriptableObject.CreateInstance<FXHitEvent>();
            hit.Frame = 5;
            hits.events.Add(hit);
            move.fxTrackList.Add(hits);
            bool heal = a.AbilityType == GameplayCommon.AbilityTypes.HEAL, shield = a.AbilityType == GameplayCommon.AbilityTypes.SHIELD;
            ability.AbilityFactionType = heal || shield ? GameplayCommon.FactionTypes.FRIENDLY : GameplayCommon.FactionTypes.ENEMY;
            ability.AbilityTargetType = GameplayCommon.TargetTypes.SINGLE;
            ability.SelfCastOnly = shield;
            ability.PropertyControllers.Add(new PropertyController { ID = heal ? "heal_basic" : shield ? "shield_basic" : "dmg_basic" });
        }

        Asset<AIGetAbilityTask>("DynamicAI/Tasks/AbilityTask");
        Asset<AIGetTargetTask>("DynamicAI/Tasks/TargetTask");
        // Abilities weigh by how much of the enemies' health they take; targets by missing health.
        var abilityWeighting = Asset<AIAbilityWeighting>("DynamicAI/Weightings/Ability");
        abilityWeighting.HighVariance = abilityWeighting.LowVariance = 0;
        abilityWeighting.Schemes = new[] { new AIAbilityScheme
        {
            AbilityTypeSet = new[] { new AIAbilityScheme.AttributeSetAbilityTypePair
            {
                AbilityType = GameplayCommon.AbilityTypes.NONE,
                InfoSets = new[] { new AIAbilityScheme.AttributeSet { TargetTypeFilter = AIAbilityScheme.AttributeSetIDs.ENEMY, Attributes = new[]
                {
                    new AIAbilityScheme.AttributeCurvePair { Attribute = AIAbilityScheme.AttributeIDs.ABIL_OUTPUT_STRENGTH, Curve = AnimationCurve.Linear(0f, 0f, 100f, 100f) },
                } } },
            } },
        } };
        var targetWeighting = Asset<AITargetWeighting>("DynamicAI/Weightings/Target");
        targetWeighting.HighVariance = targetWeighting.LowVariance = 0;
        targetWeighting.Schemes = new[] { new AITargetScheme
        {
            AbilityType = GameplayCommon.AbilityTypes.NONE,
            AttributeSets = new[] { new AITargetScheme.AttributeSet { PlayerType = AITargetScheme.PlayerTypes.ANY, ID = AITargetScheme.AttributeSetIDs.ENEMY, Attribute = AITargetScheme.AttributeIDs.ACTOR_HP, Curve = AnimationCurve.Linear(0f, 100f, 100f, 0f) } },
        } };

        // The HUD's turn ribbon shows each actor's icon, or this one where it has none.
        var icon = Asset<UnityEngine.UI.Image>("ui_bundle/UI/CommonIcons/Ribbon/icon_spider_toxic");
        icon.sprite = Sprite.Create(new Texture2D(64, 64) { name = icon.name }, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        // A ribbon slides along its curve to its next place in the turn order.
        Prefab<UI.RibbonController>("ui_bundle/UI/Hud/TurnRibbon").MoveCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        // The HUD's options (its quit button opens them).
        Prefab<UI.BattleOptionsController>("ui_bundle/UI/18.0_Options/18.2_HUDOptions");
        // The results show the battle's stars.
        Stars(Prefab<UI.BattleResultsPopupController>("ui_bundle/UI/1.0_Results/1_PostBattleResults").StarsController);
        // A PVP match's results: each side's card with its stars.
        var pvpResults = Prefab<UI.PVPPostBattleController>("ui_bundle/UI/17.0_DailyPvp/17.4.2_PostBattle");
        foreach (string side in new[] { "_PlayerWidget", "_OpponentWidget" })
            Stars(Serialized<UI.StarRatingWidgetController>(Serialized<UI.PVPPostBattlePlayerWidget>(pvpResults, side), "_StarRatingWidget"));
    }

    /// <summary>The campaign's maps, one per chapter of the shipped game data: the chapter's canvas with its camera,
    /// the chapter map with its path (a loft of two layers), the node prefabs with their three stars; and the world
    /// map's chapter objects (numbered from 1, as MapCanvasWorldController counts them).</summary>
    internal static void RegisterCampaignMap()
    {
        var data = ShippedData();
        var chapters = data.Campaign.Items.Where(c => c.Chapter < 1000).Select(c => c.Chapter).Distinct().ToList();
        foreach (int chapter in chapters)
        {
            string chap = chapter.ToString("00");
            var canvas = Asset<CampaignMap.MapCanvasChapterController>("ui_bundle/Gameboard/Prefabs/GameMap" + chap, typeof(RectTransform));
            var camera = new GameObject("MapCamera");
            camera.transform.SetParent(canvas.transform, false);
            camera.AddComponent<Camera>();
            canvas.MapCamera = camera.AddComponent<CampaignMap.MapCameraController>();
            canvas.MapCamera.MapCanvas = canvas;

            var paths = Asset<CampaignMap.MapPathsController>("ui_bundle/Gameboard/ChapterMaps/ChapterMap_" + chap);
            var loft = new GameObject("Loft");
            loft.transform.SetParent(paths.transform, false);
            loft.AddComponent<MegaShapeLoft>();
            var layer = loft.AddComponent<MegaLoftLayerSimple>();
            loft.AddComponent<MegaLoftLayerSimple>();
            var shape = loft.AddComponent<MegaShape>();
            shape.splines.Add(new MegaSpline());
            foreach (MegaLoftLayerSimple l in loft.GetComponents<MegaLoftLayerSimple>()) l.layerPath = shape;
            paths.Lofts = new List<MegaLoftLayerBase> { layer };
        }
        // A node's prefab is named by its icon: its node type, or its battle's type (CampaignData.GetIconId).
        var icons = new HashSet<string>();
        foreach (CampaignData c in data.Campaign.Items)
        {
            BattleData battle = c.NodeType == "Battle" ? data.Battle.FindByPK(c.NodeTypeID) : null;
            string icon = battle != null && !string.IsNullOrEmpty(battle.BattleType) ? battle.BattleType : c.NodeType;
            if (!icons.Add(icon)) continue;
            var node = GameObject.CreatePlaceholder("MapNode" + icon);
            Resources.Register("ui_bundle/Gameboard/Prefabs/MapNode" + icon, node);
            var controller = c.NodeType == "Gate" ? node.GetComponent<CampaignMap.MapNodeGateController>()
                : c.NodeType == "Dialogue" ? node.GetComponent<CampaignMap.MapNodeDialogueController>()
                : (CampaignMap.MapNodeBaseController)node.GetComponent<CampaignMap.MapNodeBattleController>();
            Stars(controller.StarsController);
        }
        // A node's popups show its stars.
        foreach (string popup in new[] { "2.2.5_BattleNode_1", "2.2.5_SelectHero" })
            Stars(Prefab<UI.CampaignNodePopupController>("ui_bundle/UI/2.0_Campaign/" + popup).StarsController);
        // The world map, its camera looking down on it, and a chapter object per chapter after the first.
        var world = Asset<CampaignMap.MapCanvasWorldController>("ui_bundle/Gameboard/Prefabs/WorldMap", typeof(RectTransform));
        var worldCamera = new GameObject("MapCamera", typeof(Camera));
        worldCamera.transform.SetParent(world.transform, false);
        world.MapCamera = worldCamera.AddComponent<CampaignMap.MapCameraController>();
        world.MapCamera.MapCanvas = world;
        world.MapCamera.transform.position = new Vector3(0f, 50f, 0f);
        world.MapCamera.transform.eulerAngles = new Vector3(45f, 0f, 0f);
        world.ChapterObjects = chapters.Where(c => c > 0).Select(c => Child<CampaignMap.MapObjectController>(world, "Chapter" + c)).ToList();
    }

    /// <summary>A star widget's three stars.</summary>
    static void Stars(UI.StarRatingWidgetController stars)
    {
        for (int i = 0; i < 3; i++)
        {
            var star = new GameObject("Star", typeof(Animator));
            star.transform.SetParent(stars.transform, false);
            stars.StarAnimators.Add(star.GetComponent<Animator>());
        }
    }

    /// <summary>A private serialized field, as the prefab holds it.</summary>
    static T Serialized<T>(object owner, string field)
    {
        return (T)owner.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
    }

    static GamedataWrapper ShippedData()
    {
        return JsonConvert.DeserializeObject<GamedataWrapper>(Resources.Load<TextAsset>("gamedata").text);
    }

    /// <summary>A prefab built from plain objects, registered before its component is added (so it does not wake).</summary>
    static T Asset<T>(string path, params System.Type[] with) where T : Component
    {
        var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1), with);
        Resources.Register(path, go);
        return go.AddComponent<T>();
    }
}
