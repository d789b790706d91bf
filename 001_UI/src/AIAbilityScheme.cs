/*
 * Scores how worthwhile one ability is for an acting actor. Evaluate takes the actor as source and
 * the ability as interest, gathers the actors of the ability's faction, and runs every matching
 * attribute curve over every eligible target. Each attribute becomes a 0–100 percentage, which is
 * fed through its AnimationCurve, converted to an int and summed. The result is the integer mean
 * over all of these evaluations. GetSetID places each target relative to the caster so that sets
 * can filter by side, and CanEvaluate allows scoring only when the ability is equipped and usable.
 */
using UnityEngine;
using BELNEZA.Client.Gamedata;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone.DynamicAI;
using System.Collections.Generic;
using BELNEZA.Keystone;

/// <summary>
/// AI uses Ability values along with user attributes curves to rate intentions. 
/// </summary>
[System.Serializable]
public class AIAbilityScheme : AISchemeBase
{
    /// <summary>
    /// Evaluate treats ALL and NONE the same way: both turn the side filter off. SOURCE, FRIENDLY
    /// and ENEMY are compared with what GetSetID returns for each target.
    /// </summary>
    public enum AttributeSetIDs
    {
        SOURCE,
        FRIENDLY,
        ENEMY,
        ALL,
        NONE,
    }

    public enum AttributeIDs
    {
        ACTOR_HP,
        ABIL_MANA_PROFICIENCY, // checks how close the mana cost is to the current mana
        ABIL_TARGET_TYPE,
        ABIL_OUTPUT_STRENGTH, // checks how much of the target's max health the ability's damage covers
        ABIL_UTILITY // Counts the number of effects that would be used
    }

    /// <summary>
    /// Binds a list of attribute sets to one ability type. An AbilityType of NONE makes the pair
    /// apply to every ability.
    /// </summary>
    [System.Serializable]
    public class AttributeSetAbilityTypePair
    {
        public GameplayCommon.AbilityTypes AbilityType;
        public AttributeSet[] InfoSets;
    }

    [System.Serializable]
    public class AttributeCurvePair
    {
        public AttributeIDs Attribute = AttributeIDs.ACTOR_HP;
        public AnimationCurve Curve; // represents a percentage over each Attribute
    }

    [System.Serializable]
    public class AttributeSet
    {
        public AttributeSetIDs TargetTypeFilter = AttributeSetIDs.NONE;
        public AttributeCurvePair[] Attributes = new AttributeCurvePair[0];
    }

    /// <summary>
    /// Every pair is scanned in order, and more than one pair can match a single ability; all their
    /// evaluations are pooled into one average.
    /// </summary>
    public AttributeSetAbilityTypePair[] AbilityTypeSet = new AttributeSetAbilityTypePair[0] ;

    /// <summary>
    /// Classifies a target by comparing owner and identity with the ability's actor. The caster
    /// itself gives SOURCE, another actor with the same OwnerID gives FRIENDLY, and anything else
    /// gives ENEMY.
    /// </summary>
    AttributeSetIDs GetSetID(AIAbilityInterest sourceAbility, AIActorInterest interestActor)
    {
        if (sourceAbility.Ability.Actor.OwnerID == interestActor.Actor.OwnerID && sourceAbility.Ability.Actor == interestActor.Actor)
        {
            return AttributeSetIDs.SOURCE;
        } else if (sourceAbility.Ability.Actor.OwnerID == interestActor.Actor.OwnerID && sourceAbility.Ability.Actor != interestActor.Actor)
        {
            return AttributeSetIDs.FRIENDLY;
        } else
        {
            return AttributeSetIDs.ENEMY;
        }
    }

    /// <summary>
    /// The average counts attribute evaluations, not sets. For example, two sets of one attribute
    /// each over three targets give six evaluations. If two evaluations produce curve outputs of 70
    /// and 45, the sum of 115 divided by 2 returns 57, because integer division truncates.
    /// </summary>
    public override int Evaluate(AIInterestBase source, AIInterestBase interest)
    {
        AIActorInterest sourceActor = source as AIActorInterest;
        AIAbilityInterest interestAbility = interest as AIAbilityInterest;

        AbilityData abilityData = interestAbility.Ability.AbilityBase.GetAbilityData();

        // The list is fetched once and shared by every set. ABIL_TARGET_TYPE reads only its Count.
        List<ActorController> targets = sourceActor.Actor.GetActorsOfFaction(interestAbility.Ability.AbilityFactionType, true); // Does not account for overkill

        int numSets = 0; // number of sets evaluated
        int sum = 0;
        
        foreach (AttributeSetAbilityTypePair pair in AbilityTypeSet)
        {
            GameplayCommon.AbilityTypes abilType = pair.AbilityType;
            // NONE works as a wildcard here. Any other type must equal the ability data's type, or
            // the whole pair is skipped.
            if (abilType != GameplayCommon.AbilityTypes.NONE && abilType != abilityData.AbilityType)
            {
                continue;
            }

            foreach (AttributeSet set in pair.InfoSets)
            {
                foreach (ActorController target in targets)
                {
                    if (target == null) { continue; }
                    if (interestAbility.Ability.SelfCastOnly && target != sourceActor.Actor) { continue; } // Self cast abilities only evaluate the caster
                    // A target contributes only if the set's filter is ALL or NONE, or equals the
                    // side GetSetID computes for it. For a self-cast ability, the earlier check
                    // has already left only the caster.
                    if (set.TargetTypeFilter != AttributeSetIDs.ALL && set.TargetTypeFilter != AttributeSetIDs.NONE && set.TargetTypeFilter != GetSetID(interestAbility, new AIActorInterest(target))) { continue; } // Key off of the type

                    foreach (AttributeCurvePair p in set.Attributes)
                    {
                        if (p == null) { continue; }
                        float percentage = 0; // entry value 0-100


                        switch (p.Attribute)
                        {
                            case AttributeIDs.ACTOR_HP:
                                int hp = (int)target.Health;
                                int max = (int)target.MaxHealth;
                                // Both values are truncated to int before dividing, so 45 of 120
                                // health gives 37.5.
                                percentage = ((float)hp/(float)max)*100.0f;
                                break;
                            case AttributeIDs.ABIL_MANA_PROFICIENCY:
                                AbilityData data = interestAbility.Ability.AbilityBase.GetAbilityData();

                                // Max mana is held at no less than 1 so the divisions below stay
                                // finite. The score is 100 minus the gap between current mana and
                                // cost, both taken as percentages of max. For example, 60 of 100
                                // mana with a cost of 20 gives 100 - 40 = 60, and a cost equal to
                                // current mana gives 100.
                                float characterMaxMana = Mathf.Clamp(sourceActor.Actor.GetAggregateAbilityMana(), 1, int.MaxValue);
                                float currentMana = sourceActor.Actor.CurrentMana;

                                float manaPercentage = ((float)currentMana / (float)characterMaxMana)*100.0f;
                                float manaCostPercentage = ((float)data.ManaCost / (float)characterMaxMana) * 100.0f;

                                // A gap larger than 100 makes this negative; for example, a cost
                                // of 250 against 100 max mana with no mana left gives -150, which
                                // the clamp below turns into 0.
                                percentage = 100.0f - Mathf.Abs(manaPercentage - manaCostPercentage);
                                break;
                            case AttributeIDs.ABIL_TARGET_TYPE:
                                // The value depends only on how many faction actors were found, so
                                // every target gets the same value. A target type not listed here
                                // leaves the value at 0.
                                switch (interestAbility.Ability.AbilityTargetType)
                                {
                                    case GameplayCommon.TargetTypes.SINGLE:
                                        // With no secondary targets, one actor is enough. With
                                        // secondary targets, as for the other types, more than one
                                        // is needed.
                                        if (interestAbility.Ability.SecondaryTargets.Count == 0) { percentage = targets.Count >= 1 ? 100 : 0; } else { percentage = targets.Count > 1 ? 100 : 0; }
                                        break;
                                    case GameplayCommon.TargetTypes.DOUBLE:
                                        percentage = targets.Count > 1 ? 100 : 0;
                                        break;
                                    case GameplayCommon.TargetTypes.TRIPLE:
                                        percentage = targets.Count > 2 ? 100 : 0;
                                        break;
                                    case GameplayCommon.TargetTypes.ADJACENT:
                                        percentage = targets.Count > 1 ? 100 : 0; // Adjacent person could be dead
                                        break;
                                    case GameplayCommon.TargetTypes.RANDOM:
                                        percentage = targets.Count > 1 ? 100 : 0;
                                        break;
                                    case GameplayCommon.TargetTypes.AOE:
                                        percentage = targets.Count > 1 ? 100 : 0;
                                        break;
                                    case GameplayCommon.TargetTypes.ADJACENT_ALL:
                                        percentage = targets.Count > 1 ? 100 : 0;
                                        break;
                                }
                                break;
                            case AttributeIDs.ABIL_OUTPUT_STRENGTH:
                                
                                float maximum = (int)target.MaxHealth;
                                // Power is clamped into the range 0 to max health, so any hit that
                                // covers the whole bar scores 100. For example, 50 power against
                                // 200 max health gives 25.
                                float abilityDamage = Mathf.Clamp(GameplayUtility.GetAbilityPowerValue(interestAbility.Ability, -1, target), 0.0f, maximum);

                                percentage = (abilityDamage / maximum) * 100.0f;
                                break;
                            case AttributeIDs.ABIL_UTILITY:
                                // Counts the property controllers whose type is not NONE, HEAL or
                                // SHIELD. Two such effects give 66.7, and four would give 133.3
                                // before being clamped to 100.
                                int numberUtilityEffects = 0;
                                for(int i = 0; i < interestAbility.Ability.PropertyControllers.Count; i++)
                                {
                                    PropertyController controller = interestAbility.Ability.PropertyControllers[i];
                                    if (controller == null) { continue; }
                                    PropertyData propData = controller.GetPropertyData();
                                    if (propData == null) { continue; }
                                    if (propData.PropertyType == GameplayCommon.PropertyTypes.NONE) { continue; }
                                    if (propData.PropertyType == GameplayCommon.PropertyTypes.HEAL) { continue; }
                                    if (propData.PropertyType == GameplayCommon.PropertyTypes.SHIELD) { continue; }
                                    numberUtilityEffects += 1;
                                }
                                percentage = ((float)numberUtilityEffects / 3.0f) * 100.0f; // 3 is max number of effects that could possibly be on one target
                                break;
                        }
                        // Every attribute evaluated is counted here, including those that scored
                        // 0.
                        numSets += 1;
                        // Keeps the curve input within 0 to 100. This absorbs negative mana gaps
                        // and effect counts that run past the top of the scale.
                        percentage = Mathf.Clamp(percentage, 0, 100);

                        // The cast truncates toward zero, so fractional curve output is dropped
                        // before summing; output within float tolerance of a whole number is taken
                        // as that whole number.
                        float curveValue = p.Curve.Evaluate(percentage);
                        int curveResult = Mathf.Approximately(curveValue, Mathf.Round(curveValue)) ? Mathf.RoundToInt(curveValue) : (int)curveValue;
                        sum += curveResult;
                    }

                }
            }
        }

        // If no pair, set, target or attribute matched, there is nothing to average, so 0 is
        // returned instead of dividing by zero.
        if (numSets == 0) { return 0; }

        return sum / numSets;
    }

    /// <summary>
    /// Returns true only when all of these hold: the source is an actor interest holding an actor;
    /// the interest is an ability with a base and ability data; the actor has the ability equipped;
    /// and CanUse passes for the ability's own actor.
    /// </summary>
    public override bool CanEvaluate(AIInterestBase source, AIInterestBase interest)
    {
        AIAbilityInterest abilityInterest = interest as AIAbilityInterest;
        AIActorInterest actorInterest = source as AIActorInterest;

        if (actorInterest == null || actorInterest.Actor == null) { return false; }

        if (abilityInterest == null || abilityInterest.Ability == null || abilityInterest.Ability.AbilityBase == null) { return false; }

        AbilityData data = abilityInterest.Ability.AbilityBase.GetAbilityData();


        if (data == null) { return false; }

        if (!actorInterest.Actor.EquippedAbilities.Contains(abilityInterest.Ability)) { return false; }

        if (!abilityInterest.Ability.CanUse(abilityInterest.Ability.Actor)) { return false; }
        
        return true;
    }
}
