// The host's part: what a battle loads beyond blank art, as the game's prefabs would carry it: the actor template,
// the character models, the ability prefabs (their property and no move, so an ability ends on its activation), the
// AI's tasks and weightings, the turn ribbon and the UI colours. Registered at the start, before anything wakes.
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.DynamicAI;
using Newtonsoft.Json;
using UnityEngine;

static partial class Program
{
    /// <summary>The battle's assets, one per character model and ability of the shipped game data.</summary>
    internal static void RegisterBattle()
    {
        var data = JsonConvert.DeserializeObject<GamedataWrapper>(Resources.Load<TextAsset>("gamedata").text);

        var colors = Asset<UI.UIColors>("ui_bundle/UI/0.0_Global/UIColors");
        colors.RarityColors = new[] { Color.white };
        colors.HealthColors = new List<UI.UIColors.HealthColor> { new UI.UIColors.HealthColor { StartValue = 0f, Color = Color.green } };

        var template = Asset<ActorController>("Gameplay/ActorController");
        template.ModelContainer = new GameObject("ModelContainer");
        template.ModelContainer.transform.SetParent(template.transform, false);

        foreach (CharacterData c in data.Characters.Items)
        {
            // A model: animator, root motion, specs, camera target, collider and renderer.
            var model = Asset<Animator>("characters_bundle/" + c.ModelID);
            model.runtimeAnimatorController = new RuntimeAnimatorController();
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
        // An ability plays no move: its property (a hit, a heal or a shield) starts from the relayed ACTIVATE event.
        foreach (AbilityData a in data.Abilities.Items)
        {
            var ability = Asset<AbilityController>("abilities_bundle/" + a.ID.Substring(0, a.ID.IndexOf('_')) + "/" + a.ID);
            ability.ActivateMoveAndAnim = false;
            bool heal = a.AbilityType == GameplayCommon.AbilityTypes.HEAL, shield = a.AbilityType == GameplayCommon.AbilityTypes.SHIELD;
            ability.AbilityFactionType = heal || shield ? GameplayCommon.FactionTypes.FRIENDLY : GameplayCommon.FactionTypes.ENEMY;
            ability.AbilityTargetType = GameplayCommon.TargetTypes.SINGLE;
            ability.SelfCastOnly = shield;
            ability.PropertyControllers.Add(Property(heal ? "heal_basic" : shield ? "shield_basic" : "dmg_basic"));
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
    }

    /// <summary>A property that starts when its ability is activated.</summary>
    internal static PropertyController Property(string id)
    {
        var p = new PropertyController { ID = id };
        p.ActivationTriggers.Add(new BridaRio.Trigger
        {
            EventCategory = BattleManager.BattleManagerEventCategories.ABILITY,
            AbilityEvent = AbilityController.AbilityEvents.ACTIVATE,
        });
        return p;
    }

    /// <summary>A prefab built from plain objects, registered before its component is added (so it does not wake).</summary>
    static T Asset<T>(string path) where T : Component
    {
        var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
        Resources.Register(path, go);
        return go.AddComponent<T>();
    }
}
