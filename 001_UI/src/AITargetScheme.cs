/*
 * Scores how good one actor is as the target of a chosen ability. Evaluate takes the ability as
 * source and a candidate actor as interest. Each attribute set that passes its side filter
 * (through GetSetID) and its player-type filter (through IsPlayerType) yields one 0–100
 * percentage. The set's curve maps that percentage to an int, and the result is the integer mean
 * over the matching sets. CanEvaluate restricts the scheme to one ability type, with NONE
 * accepting all types.
 */
using UnityEngine;
using BELNEZA.Client.Gamedata;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone.DynamicAI;
using BELNEZA.Keystone;

[System.Serializable]
public class AITargetScheme : AISchemeBase
{
    public enum AttributeSetIDs
    {
        SOURCE,
        FRIENDLY,
        ENEMY,
        ALL,
    }

    public enum PlayerTypes
    {
        ANY,
        PC,
        NPC,
    }

    public enum AttributeIDs
    {
        ACTOR_HP,
        ACTOR_OVERKILL,
        ABIL_OUTPUT_PROFICIENCY_MXHP,
        ABIL_OUTPUT_PROFICIENCY_HP,
        ACTOR_TURN_IMMINENT,
        ABIL_STUN_CHANCE,
    }

    [System.Serializable]
    public class AttributeSet
    {
        /// <summary>
        /// Checked by IsPlayerType, where ANY lets every actor through.
        /// </summary>
        public PlayerTypes PlayerType;
        public AttributeSetIDs ID;
        public AttributeIDs Attribute;
        public AnimationCurve Curve; // represents a percentage over each Attribute
    }

    public GameplayCommon.AbilityTypes AbilityType;
    public AttributeSet[] AttributeSets = new AttributeSet[0];

    /// <summary>
    /// Only the source ability's type is checked; the candidate actor is not examined.
    /// </summary>
    public override bool CanEvaluate(AIInterestBase source, AIInterestBase interest)
    {
        AIAbilityInterest sourceAbility = source as AIAbilityInterest;

        return AbilityType == GameplayCommon.AbilityTypes.NONE || sourceAbility.Ability.AbilityBase.GetAbilityData().AbilityType == AbilityType;
    }

    /// <summary>
    /// If the target is the ability's own user with the same owner, the result is SOURCE. A
    /// different actor with the same owner gives FRIENDLY, and anything else gives ENEMY.
    /// </summary>
    AttributeSetIDs GetSetID(AIAbilityInterest sourceAbility, AIActorInterest interestActor)
    {
        if (sourceAbility.Ability.Actor.OwnerID == interestActor.Actor.OwnerID && sourceAbility.Ability.Actor == interestActor.Actor)
        {
            return AttributeSetIDs.SOURCE;
        }
        else if (sourceAbility.Ability.Actor.OwnerID == interestActor.Actor.OwnerID && sourceAbility.Ability.Actor != interestActor.Actor)
        {
            return AttributeSetIDs.FRIENDLY;
        }
        else
        {
            return AttributeSetIDs.ENEMY;
        }
    }

    /// <summary>
    /// When GetFightType is not TYPE_NORMAL, only position 0 counts as PC, whatever the owner. Otherwise
    /// PC also requires the "player" owner.
    /// </summary>
    public bool IsPlayerType(ActorController actor, PlayerTypes t)
    {
        if (t == PlayerTypes.ANY)
        {
            return true;
        }
        if(t == PlayerTypes.PC)
        {
            if(BattleManager.Instance.GetFightType() != BattleManager.FightType.TYPE_NORMAL)
            {
                if(actor.PositionIndex != 0)
                {
                    return false;
                }
            }
            else
            {
                if(actor.PositionIndex != 0 || actor.OwnerID != "player")
                {
                    return false;
                }
            }
        } 
        else if(t == PlayerTypes.NPC)
        {
            // In fights that are not normal, NPC means any position other than 0. In normal
            // fights, only a player-owned actor at position 0 is excluded, so a non-player actor
            // at position 0 still counts as NPC.
            if (BattleManager.Instance.GetFightType() != BattleManager.FightType.TYPE_NORMAL)
            {
                if (actor.PositionIndex == 0)
                {
                    return false;
                }
            }
            else
            {
                if (actor.OwnerID == "player" && actor.PositionIndex == 0)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Each set contributes at most one value, so the mean is taken over the sets that matched. For
    /// example, curve outputs of 80 and 35 average to 115 / 2 = 57.
    /// </summary>
    public override int Evaluate(AIInterestBase source, AIInterestBase interest)
    {
        AIAbilityInterest sourceAbility = source as AIAbilityInterest;
        AIActorInterest interestActor = interest as AIActorInterest;

        int numSets = 0; // number of sets evaluated
        int sum = 0;

        foreach (AttributeSet set in AttributeSets)
        {
            if(set == null) { continue; }
            // ALL skips the side test. Otherwise, the set's ID must equal the side computed for
            // this target.
            if (set.ID != AttributeSetIDs.ALL && set.ID != GetSetID(sourceAbility, interestActor)) { continue; }
            if (!IsPlayerType(interestActor.Actor, set.PlayerType)) { continue; }

            float percentage = 0;

            switch (set.Attribute)
            {
                case AttributeIDs.ACTOR_HP:
                    float hp = (int)interestActor.Actor.Health;
                    float max = (int)interestActor.Actor.MaxHealth;
                    // Health and max health are truncated to int first, so 30 of 120 gives 25.
                    percentage = (hp / max) * 100.0f;
                    break;
                case AttributeIDs.ACTOR_OVERKILL:
                    float abilityDmg = GameplayUtility.GetAbilityPowerValue(sourceAbility.Ability);
                    float hp2 = (int)interestActor.Actor.Health;
                    float max2 = (int)interestActor.Actor.MaxHealth;
                    // Only damage beyond current health counts, taken as a share of max health.
                    // For example, 80 power against 50 health and 200 max health leaves 30, which
                    // gives 15.
                    float spillover = Mathf.Clamp(abilityDmg - hp2, 0.0f, float.MaxValue);
                    percentage = (spillover / max2) * 100.0f;
                    break;
                case AttributeIDs.ABIL_OUTPUT_PROFICIENCY_MXHP:
                    float actorMaxHp = (int)interestActor.Actor.MaxHealth;
                    // Power is capped at max health, so 50 against 200 gives 25, and anything at
                    // or above 200 gives 100.
                    float abilityDamage = Mathf.Clamp(GameplayUtility.GetAbilityPowerValue(sourceAbility.Ability), 0.0f, actorMaxHp);

                    percentage = (abilityDamage / actorMaxHp) * 100.0f;
                    break;
                case AttributeIDs.ABIL_OUTPUT_PROFICIENCY_HP:

                    // Health is held at no less than 1, so an actor at 0 health is scored as if it
                    // had 1. For example, 60 power against 40 health is capped to 40 and gives
                    // 100.
                    float actorHp = Mathf.Clamp((int)interestActor.Actor.Health, 1, int.MaxValue);
                    float abilityDamage2 = Mathf.Clamp(GameplayUtility.GetAbilityPowerValue(sourceAbility.Ability), 0.0f, actorHp);
                    percentage = (abilityDamage2 / actorHp) * 100.0f;
                    break;
                case AttributeIDs.ACTOR_TURN_IMMINENT:
                    // The next-turn index n maps to (n+1)/6 of 100. So n = 0 gives 16.7, n = 2
                    // gives 50, and any n of 5 or more reaches 100 after clamping.
                    int indexOfNextTurn = BattleManager.Instance.TurnManagerInstance.GetNextActorTurnIndex(interestActor.Actor);
                    if (indexOfNextTurn == -1)
                    {
                        percentage = 0; // Nobody is going to go
                    }
                    else
                    {
                        // Check to see if our target will get another turn before or after, item 0 is always the smallest 0-> infinity >
                        percentage = ((indexOfNextTurn+1) / 6.0f) * 100.0f; // 6 is the size of the turn order list
                    }
                    break;
                case AttributeIDs.ABIL_STUN_CHANCE:

                    int effectBaseHits = 0;
                    int effectCount = 0;

                    // Only properties whose Family is "stun" count. Their chances are summed and
                    // then averaged by their count.
                    for(int i = 0; i < sourceAbility.Ability.PropertyControllers.Count; i++)
                    {
                        PropertyController propertyController = sourceAbility.Ability.PropertyControllers[i];
                        if(propertyController == null) { continue; }
                        PropertyData propData = propertyController.GetPropertyData();
                        if (propData == null) { continue; }
                        if (propData.Family != "stun") { continue; }

                        effectBaseHits = (int)((SafeInt)effectBaseHits + propData.Chance);
                        effectCount += 1;
                    }

                    // This is integer division: chances of 30 and 45 sum to 75 and average to 37.
                    // With no stun property, the value stays at 0.
                    if(effectCount > 0) { percentage = effectBaseHits / effectCount; }   
                    break;
            }
            percentage = Mathf.Clamp(percentage, 0, 100);
            float curveValue = set.Curve.Evaluate(percentage);
            // Curve output within float tolerance of a whole number is rounded to that number.
            // Other output is truncated toward zero, so 42.9 adds 42.
            int curveResult = Mathf.Approximately(curveValue, Mathf.Round(curveValue)) ? Mathf.RoundToInt(curveValue) : (int)curveValue;
            sum += curveResult;
            numSets += 1;
        }

        // If no set matched, 0 is returned instead of dividing by zero.
        if (numSets == 0)
        {
            return 0;
        }

        return sum / numSets;
    }
}
