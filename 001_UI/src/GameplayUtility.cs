/*
 * Static gameplay math and helpers for the battle system. It covers hit and critical rolls, the
 * damage pipeline (base power, defense, affinity, element and hazard steps), ability power growth
 * by level and rarity, stat growth curves, might ratings, power tags in descriptions, model and
 * icon loading, timed coroutines, and positional helpers for actors. Almost all arithmetic is
 * integer percent math through IntPercentMod, and tuning values come from gamedata constants
 * through ParseConstant, with a fallback when a constant is absent. The only shared state is the
 * proxy GameObject and its component, created by Initialize. Initialize must run before Delay or
 * WaitUntilNear is called without a MonoBehaviour.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UI;

using BELNEZA;
using BELNEZA.Keystone;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;


/// <summary>
/// A static class to house all shared gameplay methods that do not required a context or reference.
/// The only time they require a reference is for C.O
/// </summary>
public static class GameplayUtility
{
    /// <summary>
    /// Persistent host object built by Initialize. Delay and WaitUntilNear fetch their
    /// GameplayUtilityMonobehaviour from it when the caller passes no MonoBehaviour, so it must
    /// exist before those calls.
    /// </summary>
    public static GameObject GameplayUtilProxy;

    /// <summary>
    /// Set once in Initialize, alongside the proxy. The coroutine helpers below fetch the component
    /// with GetComponent and do not read this field.
    /// </summary>
    public static GameplayUtilityMonobehaviour GameplayUtilProxyMonobehaviiour;

    /// <summary>
    /// Opening marker of a power tag in ability descriptions. ReplacePowerStringInDescription
    /// expects the form &lt;pval="name"&gt;: the property name sits between the quotes and the tag
    /// ends at the next '&gt;'.
    /// </summary>
    private const string POWER_VALUE_TAG = "<pval=";

    #region Functions

    /// <summary>
    /// Call this to initialize a proxy GameObject to use COs from because it's a monobehavior
    /// </summary>
    public static void Initialize(){
        // The null check makes Initialize idempotent: later calls keep the existing proxy and
        // component rather than creating a second host.
        if(GameplayUtilProxy == null){
            GameplayUtilProxy = new GameObject();
            GameplayUtilProxyMonobehaviiour = GameplayUtilProxy.AddComponent<GameplayUtilityMonobehaviour>();
            GameplayUtilProxy.name = "GameplayUtilProxy";
            // The proxy must survive scene loads, because coroutines started on it would stop if a
            // scene change destroyed it.
            GameObject.DontDestroyOnLoad(GameplayUtilProxy);
        }
    }

    public static void DrawGUI(){

    }

    /// <summary>
    /// Returns 0 without touching TotalApplied when target, outputInfo or its Controller or Data is
    /// null. Otherwise the amount computed by ActorAttributeMappings is stored on outputInfo and
    /// also returned, so callers can read it from either place.
    /// </summary>
    public static int ApplyPropertyToAttribute(ActorController target, OutputData outputInfo){
        if(outputInfo == null || target == null || outputInfo.Controller == null || outputInfo.Data == null){
            return 0;
        }

        outputInfo.TotalApplied = ActorAttributeMappings.AdjustAttributeByOutputInfo(target, outputInfo);

        return outputInfo.TotalApplied;
    }

    public static float RoundToDecimalPlaces(float value, int decimalPlaces){
        // Scales by 10^n, rounds to a whole number, then scales back. Example: 0.49152 with 3
        // places becomes 491.52, rounds to 492, and returns 0.492. The growth curves below use it
        // to keep fractions at three decimals.
        return Mathf.Round(value * Mathf.Pow(10, decimalPlaces)) / Mathf.Pow(10, decimalPlaces);
    }

    //Calculates the evasion of a target
    public static bool CheckPropertyProc(ActorController target, OutputData outputInfo){
        // Decides whether a property lands. False means it does not apply at all. True means it
        // applies, but a damage roll that misses still returns true with Dodged set, so later
        // steps can scale it. The checks run in a fixed order: protect, same owner, precision,
        // ailment immunity, PreciseHit, then the random roll. An earlier check always wins over a
        // later one.
        if(target == null || outputInfo == null || outputInfo.Controller.Ability == null || outputInfo.Controller.Ability.AbilityBase == null){
            return false;
        }

        //Protect against all negative effects
        if(target.PropertiesControl.CountByFamily("protect") > 0){
            // Protect is checked before the same-owner rule, so it blocks even friendly
            // properties. The element output is marked NULL so that consumers of outputInfo can
            // show a nullified result.
            outputInfo.ElementOutputType = PropertyController.ElementOutputTypes.NULL;
            return false;
        }

        int usedMana = outputInfo.Controller.Ability.AbilityBase.GetAbilityData() != null ? (int) outputInfo.Controller.Ability.AbilityBase.GetAbilityData().ManaCost : 1;

        //Support effects always land
        if(outputInfo.Source.OwnerID == target.OwnerID){
            // A property from an actor with the same owner as the target always lands, skipping
            // immunities and any chance roll.
            return true;
        }

        //Precision always lands
        if(target.PropertiesControl.CountByFamily("precision") > 0){
            // This looks at the target's own active properties, not the source's. A target
            // carrying a precision-family property is always hit.
            return true;
        }

        //Process ailment immunities
        foreach(string immunity in outputInfo.Target.CharacterBase.GetCharacterData().AilmentNull){
            if(!string.IsNullOrEmpty(outputInfo.Data.Family)){
                FamilyData fam = outputInfo.Data.GetFamilyData();

                if(fam == null || string.IsNullOrEmpty(fam.FamilyClass)){
                    continue;
                }

                //Any effect in this family is forced to fail (and marked as resisted, to prevent Blinded from acting like intended)
                if(fam.FamilyClass.ToLower() == immunity.ToLower()){
                    // Resisted is set, and Dodged is not, so callers can tell an immunity apart
                    // from an evasion miss.
                    outputInfo.Resisted = true;
                    return false;
                }
            }
        }

        // PreciseHit skips the roll but is checked after immunities, so an immune target still
        // blocks a precise property.
        if(outputInfo.Data.PreciseHit){
            return true;
        }

        // One roll feeds whichever branch follows. The condition below reads as DAMAGE, or AILMENT
        // with TID "hp", because && binds tighter than ||. Only those two kinds go through
        // evasion; every other property type uses plain Chance.
        int rand2 = RandomUtility.RandRange_Deterministic(0, 100);

        //Damage checks evasion, everything else is based on chance
        if(outputInfo.Data.PropertyType == GameplayCommon.PropertyTypes.DAMAGE || outputInfo.Data.PropertyType == GameplayCommon.PropertyTypes.AILMENT && outputInfo.Data.TID == "hp"){
            //Stunned or defeated targets cannot evade
            if(target.Stunned || target.Health.GetValue() <= 0){
                // Stunned targets and targets at zero or less health are hit outright, and Dodged
                // stays false.
                return true;
            }else if(rand2 < outputInfo.Data.Chance - outputInfo.Source.MissChance - GetActorEvasionFactor(target)){
                return true;
            }
        }else{
            // Non-damage properties land only when the roll is below Chance, and a failed roll
            // here returns false without setting Dodged.
            if(rand2 < outputInfo.Data.Chance){
                return true;
            }else{
                return false;
            }
        }

        // A damage roll that failed the evasion check still counts as applied. Dodged tells
        // CalculateInitialMod to cut the output by bat_eva_mit and tells CheckCriticalHit to
        // refuse a crit.
        outputInfo.Dodged = true;
        return true;
    }

    //Calculates the critical hit of the target based on info from the source
    public static bool CheckCriticalHit(ActorController source, ActorController target, OutputData outputInfo, bool debugForce = false){
        // The order matters: the dodge check comes before debugForce, so even a forced crit never
        // lands on a dodged hit.
        if(outputInfo == null){
            return false;
        }

        //No crit on miss
        if(outputInfo.Dodged){
            return false;
        }

        if(debugForce){
            return true;
        }

        BELNEZA.Client.Model.Ability abilityBase = outputInfo.Controller.Ability.AbilityBase;
        // The property's own crit rate is added to the luck-based factor in the final comparison
        // below.
        int basePropertyCrit = outputInfo.Data.CritRate;

        int rand = RandomUtility.RandRange_Deterministic(0, 100);

        //Critical Mitigation protects against critical hits only, so there is no need to check for a damaging property
        if(target.PropertiesControl.CountByFamily("critmit") > 0){
            return false;
        }

        // Only in battle mode can hazards replace the roll. Outside battle, the raw deterministic
        // roll is used.
        if(GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.BattleMode){
            //Run through the HazardManager to see if we can overwrite chance
            rand = HazardManager.ProcessHazards(rand, source, GameplayCommon.HazardTypes.CRITICAL_CHANCE);
        }

        // Crit threshold is luck factor + property CritRate − target CriticalMitigation. Example:
        // Luck 100 with bat_crit_mult 10 gives 10; CritRate 5 makes 15; mitigation 5 leaves 10, so
        // rolls 0–9 crit.
        if(rand < (GetActorCriticalFactor(source) + basePropertyCrit) - target.CriticalMitigation){
            return true;
        }

        return false;
    }

    //Calculates the initial damage from the passed in attack info, including type dodge and critical if pertinent
    public static int CalculateInitialMod(ActorController source, ActorController target, OutputData outputInfo, int hitValue = 100){
        // Returns the hit's share of the full property power. The property power comes from
        // GetPropertyPowerValue with the DAMAGE value type, so defense, reductions, hazards and
        // the adaptive multiplier are already included.
        if(outputInfo == null){
            return 0;
        }

        //No modifications if no change to make
        int sign = (int) (Mathf.Sign(outputInfo.Data.BasePower));
        // An overrideLevel of −1 makes GetPropertyPowerValue use the ability's current level.
        int modifier = GetPropertyPowerValue(source, target, outputInfo, -1);

        //If we applied damage and dodged, half the output
        switch(outputInfo.Data.PropertyType){
            // Ailments are cut on a dodge only when they change hp. Other ailments keep their full
            // power.
            case GameplayCommon.PropertyTypes.AILMENT:
                if(outputInfo.Data.TID == "hp"){
                    if(outputInfo.Dodged){  
                        modifier = IntPercentMod(modifier, ParseConstant("bat_eva_mit", 100));
                    }
                }
                break;
            case GameplayCommon.PropertyTypes.MODIFY:
                // For MODIFY, only a negative hp change is cut on a dodge, so positive hp changes
                // keep full power.
                if(outputInfo.Dodged && outputInfo.Data.TID == "hp" && modifier < 0){
                    modifier = IntPercentMod(modifier, ParseConstant("bat_eva_mit", 100));
                }
                break;
            case GameplayCommon.PropertyTypes.DAMAGE:
                // Direct damage is always cut on a dodge. Example: power 200 with bat_eva_mit 50
                // becomes 100.
                if(outputInfo.Dodged){
                    modifier = IntPercentMod(modifier, ParseConstant("bat_eva_mit", 100));
                }
                break;
        }

        // hitValue is the percentage of the power this hit carries. Example: power 100 with
        // hitValue 50 returns 50. With the default hitValue of 100, the power is returned
        // unchanged.
        return IntPercentMod(hitValue, modifier);
    }

    //Calculates the affinity bonus of the ability's damage
    public static int CalculateAffinityBonus(ActorController source, ActorController target, OutputData outputInfo){
        if(outputInfo == null){
            return 0;
        }

        // Affinity bonuses apply only to DAMAGE properties that target hp. Everything else gets 0.
        if(outputInfo.Data.PropertyType != GameplayCommon.PropertyTypes.DAMAGE){
            return 0;
        }

        if(outputInfo.Data.TID != "hp"){
            return 0;
        }

        CharacterData targetData = target.CharacterBase.GetCharacterData();
        Ability abilityBase = outputInfo.Controller.Ability.AbilityBase;

        if(targetData == null || abilityBase == null){
            return 0;
        }

        AbilityData sourceData = abilityBase.GetAbilityData();

        if(sourceData == null){
            return 0;
        }

        // Each affinity beats one other: STR beats INT, DEX beats STR, INT beats ARM and ARM beats
        // DEX. The return value is an amount to add, bat_bonus_aff percent of BaseOutput. Example:
        // BaseOutput 200 with a constant of 25 adds 50. The fallback here is 100, so if the
        // constant is absent the bonus equals BaseOutput.
        switch(sourceData.AffinityType){
            case GameplayCommon.AffinityTypes.STR:
                if(targetData.AffinityType == GameplayCommon.AffinityTypes.INT){
                    return IntPercentMod(outputInfo.BaseOutput, ParseConstant("bat_bonus_aff", 100));
                }
                break;
            case GameplayCommon.AffinityTypes.DEX:
                if(targetData.AffinityType == GameplayCommon.AffinityTypes.STR){
                    return IntPercentMod(outputInfo.BaseOutput, ParseConstant("bat_bonus_aff", 100));
                }
                break;
            case GameplayCommon.AffinityTypes.INT:
                if(targetData.AffinityType == GameplayCommon.AffinityTypes.ARM){
                    return IntPercentMod(outputInfo.BaseOutput, ParseConstant("bat_bonus_aff", 100));
                }
                break;
            case GameplayCommon.AffinityTypes.ARM:
                if(targetData.AffinityType == GameplayCommon.AffinityTypes.DEX){
                    return IntPercentMod(outputInfo.BaseOutput, ParseConstant("bat_bonus_aff", 100));
                }
                break;
        }

        return 0;
    }

    //Calculates bonus damage for crits
    public static int CalculateCriticalHitBonus(ActorController target, OutputData outputInfo){
        if(target == null || outputInfo == null){
            return 0;
        }

        // The bonus applies only to properties that target hp and whose controller is Instant.
        // Recurring ticks never get crit damage here.
        if(outputInfo.Data.TID != "hp" || !outputInfo.Controller.Instant){
            return 0;
        }

        // The bonus is BaseOutput × (bat_crit_base + CritDamage)%. Example: BaseOutput 200,
        // bat_crit_base 50 and CritDamage 25 give 150 extra.
        int crit = IntPercentMod(outputInfo.BaseOutput, ParseConstant("bat_crit_base", 100) + outputInfo.Data.CritDamage);

        // In battle mode the bonus value passes through HazardManager with the CRITICAL_CHANCE
        // hazard type before it is returned.
        if(GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.BattleMode){
            //Run through the HazardManager to see if we can overwrite chance
            return HazardManager.ProcessHazards(crit, outputInfo.Source, GameplayCommon.HazardTypes.CRITICAL_CHANCE);
        }else{
            return crit;
        }
    }

    public static void CleansePropertiesByTypes(ActorController target, OutputData outputInfo){
        if(outputInfo == null){
            return;
        }

        Ability abilityBase = outputInfo.Controller.Ability.AbilityBase;

        // The cleanse property's TID selects a category: "ailment", "dot", "buff" or "debuff". Any
        // other TID removes active properties that have that exact TID.
        string type = outputInfo.Data.TID;
        // Matches are gathered first and removed after the loop, so the active collection is not
        // changed while its keys are being enumerated.
        List<ActorPropertiesControl.ActiveProperty> toRemove = new List<ActorPropertiesControl.ActiveProperty>();

        foreach(ActorPropertiesControl.ActiveProperty activeProp in target.PropertiesControl.GetActive().Keys){
            if(activeProp == null || activeProp.Property == null || activeProp.Data == null){
                continue;
            }

            FamilyData fam = activeProp.Data.GetFamilyData();

            switch(type){
                case "ailment":
                    if(fam != null){
                        // An active property matches when either its family class or its family ID
                        // is one of the listed ailment IDs. Properties without family data are
                        // never removed by this category.
                        if(ActorAttributeMappings.AllAilmentIDs.ToList().Contains(fam.FamilyClass)){
                            toRemove.Add(activeProp);
                        }else if(ActorAttributeMappings.AllAilmentIDs.ToList().Contains(fam.ID)){
                            toRemove.Add(activeProp);
                        }
                    }

                    break;
                case "dot":
                    if(fam != null){
                        if(ActorAttributeMappings.AllDOTIDs.ToList().Contains(fam.FamilyClass)){
                            toRemove.Add(activeProp);
                        }else if(ActorAttributeMappings.AllDOTIDs.ToList().Contains(fam.ID)){
                            toRemove.Add(activeProp);
                        }
                    }

                    break;
                case "buff":
                    // Buffs and debuffs share the AllBuffIDs list and are told apart by the sign
                    // of BasePower. Zero counts as a buff.
                    if(ActorAttributeMappings.AllBuffIDs.ToList().Contains(activeProp.Property.GetPropertyData().TID)){
                        if(IntSign(activeProp.Property.GetPropertyData().BasePower) >= 0){
                            toRemove.Add(activeProp);
                        }
                    }

                    break;
                case "debuff":
                    if(ActorAttributeMappings.AllBuffIDs.ToList().Contains(activeProp.Property.GetPropertyData().TID)){
                        if(IntSign(activeProp.Property.GetPropertyData().BasePower) < 0){
                            toRemove.Add(activeProp);
                        }
                    }

                    break;
                default:
                    // A specific cleanse removes only effects with the same sign as its own
                    // BasePower. Example: a cleanse with TID "str" and a negative BasePower
                    // removes negative strength effects and keeps positive ones.
                    if(activeProp.Property.GetPropertyData().TID == outputInfo.Data.TID){
                        //If the input stats were negative, cleanse only cleanses negative stats 
                        if(IntSign(activeProp.Property.GetPropertyData().BasePower) == IntSign(outputInfo.Data.BasePower)){
                            toRemove.Add(activeProp);
                        }
                    }
                                        
                    break;
            }
        }

        target.PropertiesControl.RemoveProperties(toRemove);
    }
    
    //Processes elemental affinity and resistances
    public static int ProcessElementalBonus(ActorController source, ActorController target, OutputData outputInfo){
        if(outputInfo == null){
            return 0;
        }

        // Elemental handling applies only to properties that target hp. Other TIDs return 0 and
        // leave ElementOutputType untouched.
        if(outputInfo.Data.TID != "hp"){
            return 0;
        }

        if(outputInfo.Data.PropertyType != GameplayCommon.PropertyTypes.DAMAGE && 
            outputInfo.Data.PropertyType != GameplayCommon.PropertyTypes.AILMENT &&
            outputInfo.Data.TID != "hp"){
            return 0;
        }

        CharacterData targetData = target.CharacterBase.GetCharacterData();
        Ability abilityBase = outputInfo.Controller.Ability.AbilityBase;

        if(targetData == null || abilityBase == null){
            return 0;
        }

        AbilityData sourceData = abilityBase.GetAbilityData();

        if(sourceData == null){
            return 0;
        }

        // The first match wins, in this order: drain, null, strength, weakness. Example with
        // BaseOutput 200 and bat_bonus_elem 25: drain returns 400, null returns 200 and marks
        // SuccessfulHit false, strength returns −50, and weakness returns +50. ElementOutputType
        // records which case applied.
        if(targetData.ElementDrain.Contains(sourceData.ElementType)){
            outputInfo.ElementOutputType = PropertyController.ElementOutputTypes.DRAIN;
            return Mathf.Abs(2 * outputInfo.BaseOutput);
        }else if(targetData.ElementNull.Contains(sourceData.ElementType)){
            outputInfo.ElementOutputType = PropertyController.ElementOutputTypes.NULL;
            outputInfo.SuccessfulHit = false;
            return Mathf.Abs(outputInfo.BaseOutput);
        }else if(targetData.ElementStrengths.Contains(sourceData.ElementType)){
            outputInfo.ElementOutputType = PropertyController.ElementOutputTypes.STRENGTH;
            int resist = -IntPercentMod(outputInfo.BaseOutput, ParseConstant("bat_bonus_elem", 100));

            return resist;
        }else if(targetData.ElementWeaknesses.Contains(sourceData.ElementType)){
            outputInfo.ElementOutputType = PropertyController.ElementOutputTypes.WEAKNESS;
            int bonus = IntPercentMod(outputInfo.BaseOutput, ParseConstant("bat_bonus_elem", 100));

            return bonus;
        }

        return 0;
    }

    //Spreads the power boost over the targets the ability can hit
    private static int GetPowerBoostFactorForTarget(int boost, AbilityController ability, GameplayCommon.TargetTypes target){
        // Spreads a flat power boost over the number of targets. For adaptive abilities, the
        // adaptive mod selects a divisor: 100 divides by 3 and 125 halves it. Otherwise the
        // multi-target constant is the divisor. Example: boost 30 with mt_abl_triple 300 gives 10.
        // avoidZero makes a zero constant fall back to 100, so this never divides by zero. SINGLE,
        // RANDOM and AOE keep the full boost.
        if(ability.UseAdaptiveTargetValues){
            boost = boost * 100 / AbilityAdaptiveModToBoostFactor(ability.GetAdaptiveTargetValueMod());
        }else{
            switch(target){
                case GameplayCommon.TargetTypes.ADJACENT:
                    boost = boost * 100 / ParseConstant("mt_abl_adjacent", 100, true);
                    break;
                case GameplayCommon.TargetTypes.TRIPLE:
                    boost = boost * 100 / ParseConstant("mt_abl_triple", 100, true);
                    break;
                case GameplayCommon.TargetTypes.DOUBLE:
                    boost = boost * 100 / ParseConstant("mt_abl_double", 100, true);
                    break;
            }
        }

        return boost;
    }

    /// <summary>
    /// Maps an adaptive target mod to a percent divisor for GetPowerBoostFactorForTarget. Any mod
    /// other than 100 or 125 gives 100, which leaves the boost unchanged.
    /// </summary>
    private static int AbilityAdaptiveModToBoostFactor(int mod){
        switch(mod){
            case 100:
                return 300;
            case 125:
                return 200;
            default:
                return 100;
        }
    }
    /// <summary>
    /// Returns the attack power of this target or attack type, properties of this ability affect this output
    /// </summary>
    public static int GetAbilityPowerValue(AbilityController ability, int overrideLevel = -1, ActorController target = null){
        // Live power for an ability in battle, used for previews. It falls back to
        // GetAbilityDefaultBattlePowerValue when there is no ability data, no BattleManager, or no
        // target can be found, and also when the result is 0.
        int v = 0;

        if(ability.AbilityBase == null || ability.AbilityBase.GetAbilityData() == null || BattleManager.Instance == null){
            return GetAbilityDefaultBattlePowerValue(ability);
        }

        //Figure out which actor to target (used mostly for the ability's preview info)
        if(target == null){
            if(ability.Actor == BattleManager.Instance.GetPlayerActor(true)){
                target = BattleManager.Instance.GetLastTargetOfPC();

                if(target == null){
                    target = BattleManager.Instance.Factory.GetActorByOwnerAndPosition("opponent", 0);
                }
            }else{
                target = BattleManager.Instance.GetCurrentlyTargetedActor();
            }
        }

        if(target == null){
            return GetAbilityDefaultBattlePowerValue(ability);
        }

        AbilityData data = ability.AbilityBase.GetAbilityData();

        //Check if power can be overridden
        if(ability.PowerOverrideAbilities.Count > 0 && data.ChildAbilityWeights.Count > 0){
            foreach(GamedataKeyValueStringInteger child in data.ChildAbilityWeights){
                if(!ability.PowerOverrideAbilities.Contains(child.Key)){
                    continue;
                }

                AbilityController childAbility = ability.Actor.GetAbility(child.Key);

                if(childAbility != null){
                    v += GetAbilityPowerValue(childAbility);
                }
            }
        }else{
            //Look for damage/heal/shield properties
            foreach(PropertyController property in ability.GetManualProperties(ability.Actor, ability, target, ability.PropertyControllers, new List<OutputManager.OutputAction>(), false)){
                if(property.GetPropertyData() == null){
                    continue;
                }

                PropertyData propData = property.GetPropertyData();

                if(property.ForceDisplayPower || CanDisplayPower(propData)){
                    v = GetPropertyPowerValue(PropertyValueType.PREVIEW, ability.Actor, target, ability, property, propData, overrideLevel);
                    break;
                }
            }

            if(ability.UseAdaptiveTargetValues && BattleManager.Instance != null && BattleManager.Instance.Factory != null && ability.Actor != null){
                List<ActorController> enemies = BattleManager.Instance.Factory.GetActorsByOwner(GetInverseOwner(ability.Actor.OwnerID));
                v = IntPercentMod(v, GetAdaptiveMultiplier(enemies.Count));
            }
        }

        // A zero result falls back to the default battle value, so a preview shows a number even
        // when the target-specific math gives 0.
        if(v == 0){
            v = GetAbilityDefaultBattlePowerValue(ability);
        }

        return v;
    }

    public static int GetAbilityBasePowerValue(AbilityController ability, ActorController target, int overrideLevel = -1){
        // Power from the actor's initial attributes. The BASE value type makes GetAttributeByID
        // read initial values and skips power boost, attack boost and ailment weakness. Defense
        // and reductions still apply when a target is given.
        int v = 0;

        if(ability.AbilityBase == null || ability.AbilityBase.GetAbilityData() == null){
            return GetAbilityDefaultBattlePowerValue(ability);
        }

        AbilityData data = ability.AbilityBase.GetAbilityData();

        //Check if power can be overridden
        if(ability.PowerOverrideAbilities.Count > 0 && data.ChildAbilityWeights.Count > 0){
            foreach(GamedataKeyValueStringInteger child in data.ChildAbilityWeights){
                if(!ability.PowerOverrideAbilities.Contains(child.Key)){
                    continue;
                }

                // Children come from the static controller lookup, not the actor, and use the
                // parent's level. If several children match, the last one wins, because v is
                // assigned rather than added.
                AbilityController childAbility = AbilityController.GetAbilityController(child.Key);

                if(childAbility != null){

                    v = GetAbilityBasePowerValue(childAbility, target, ability.AbilityBase.Level);
                }
            }
        }else{
            //Look for damage/heal/shield properties
            foreach(PropertyController property in ability.PropertyControllers){
                PropertyData propData = property.GetPropertyData();

                if(propData == null){
                    continue;
                }

                if( property.ForceDisplayPower || CanDisplayPower( propData ) ){
                    v = GetPropertyPowerValue(PropertyValueType.BASE, ability.Actor, target, ability, property, propData, overrideLevel);
                    break;
                }
            }            
        }

        if(v == 0){
            v = GetAbilityDefaultBattlePowerValue(ability);
        }

        return v;
    }

    /// <summary>
    /// Returns the attack power of this target or attack type without any affinity or elemental bonuses
    /// Used when displaying what an ability can do in the ability usage book before a battle
    /// </summary>
    public static int GetAbilityDefaultPowerValue(AbilityController ability, int overrideLevel = -1){
        int v = 0;
        int factor = 100;
        Character character = null;

        // Returns 0 when there is no CharacterManager, ability or ability data, with no fallback.
        // Book displays therefore show 0 rather than a battle value.
        if(CharacterManager.Instance == null){
            return v;
        }

        if(ability == null || ability.AbilityBase == null){
            return v;
        }

        AbilityData data = ability.AbilityBase.GetAbilityData();

        if(data == null){
            return v;
        }

        // The Character is found by the ability's class type and becomes the BOOK-mode source, so
        // attributes come from that character's data rather than from a battle actor.
        character = CharacterManager.Instance.GetCharacterByClassType(data.Class);

        //Check if power can be overridden
        if(ability.PowerOverrideAbilities.Count > 0 && data.ChildAbilityWeights.Count > 0){
            foreach(GamedataKeyValueStringInteger child in data.ChildAbilityWeights){
                if(!ability.PowerOverrideAbilities.Contains(child.Key)){
                    continue;
                }

                AbilityController childAbility = AbilityController.GetAbilityController(child.Key);

                if(childAbility != null){
                    // This overwrites the child controller's AbilityBase with a new Ability at the
                    // parent's level, so the recursive call reads the child's data at that level.
                    childAbility.AbilityBase = new Ability(){
                        Id = childAbility.name,
                        Level = ability.AbilityBase.Level
                    };

                    v = GetAbilityDefaultPowerValue(childAbility, overrideLevel);
                }
            }
        }else{
            //Look for damage/heal/shield properties
            foreach(PropertyController property in ability.PropertyControllers){
                PropertyData propData = property.GetPropertyData();

                if(propData == null){
                    continue;
                }

                if(property.ForceDisplayPower || CanDisplayPower(propData)){
                    v = GetPropertyPowerValue(character, ability, property, propData, overrideLevel);
                    break;
                }
            }
        }

        return v;
    }

    /// <summary>
    /// Power at a given level for any ability, found by the prefab name in gamedata. It needs no
    /// character or actor and gives no fallback when nothing matches.
    /// </summary>
    public static int GetAbilityDebugPowerValue(AbilityController ability, int level = 1){
        int v = 0;
        int factor = 100;

        Ability abilityBase = new Ability(){
            Id = ability.name,
            Level = level
        };

        AbilityData data = BELNEZA.Client.GamedataManager.Instance.Gamedata.Abilities.FindByPK(ability.name);

        if (data == null){
            return v;
        }

        //Check if power can be overridden
        if(ability.PowerOverrideAbilities.Count > 0 && data.ChildAbilityWeights.Count > 0){
            foreach(GamedataKeyValueStringInteger child in data.ChildAbilityWeights){
                if(!ability.PowerOverrideAbilities.Contains(child.Key)){
                    continue;
                }

                AbilityController childAbility = AbilityController.GetAbilityController(child.Key);

                if(childAbility != null){
                    childAbility.AbilityBase = new Ability(){
                        Id = childAbility.name,
                        Level = level
                    };

                    // Unlike the book and base variants, child powers are added up here rather
                    // than replaced.
                    v += GetAbilityDebugPowerValue(childAbility, level);
                }
            }
        }else{
            //Look for damage/heal/shield properties
            foreach(PropertyController property in ability.PropertyControllers){
                PropertyData propData = property.GetPropertyData();

                if(propData == null){
                    continue;
                }

                // ForceDisplayPower is ignored here: only HEAL, SHIELD, DAMAGE or pow_boost
                // properties are measured. The result is the absolute growth value with a 100%
                // modifier and no boost.
                if(CanDisplayPower(propData)){
                    property.Init(ability);
                    v = Mathf.Abs(CalculateAbilityPowerGrowth(property, ability, null, factor, 0, level));
                    break;
                }
            }
        }

        return v;
    }

    /// <summary>
    /// Power from the actor's attack factor and power boost only, stopping before defense,
    /// affinity, element and hazards. It is the fallback used by the live and base power methods.
    /// </summary>
    public static int GetAbilityDefaultBattlePowerValue(AbilityController ability){
        if(ability == null || ability.AbilityBase == null){
            return 0;
        }

        int v = 0;

        AbilityData data = ability.AbilityBase.GetAbilityData();

        if(data == null){
            return 0;
        }

        //Check if power can be overridden
        if(ability.PowerOverrideAbilities.Count > 0 && data.ChildAbilityWeights.Count > 0){
            foreach(GamedataKeyValueStringInteger child in data.ChildAbilityWeights){
                if(!ability.PowerOverrideAbilities.Contains(child.Key)){
                    continue;
                }

                AbilityController childAbility = AbilityController.GetAbilityController(child.Key);

                if(childAbility != null){
                    // A child is measured with GetAbilityBasePowerValue, using no target and the
                    // parent's level. The last matching child wins.
                    v = GetAbilityBasePowerValue(childAbility, null, ability.AbilityBase.Level);
                }
            }
        }else{
            //Look for damage/heal/shield properties
            foreach(PropertyController property in ability.PropertyControllers){
                if(property.GetPropertyData() == null){
                    continue;
                }

                PropertyData propData = property.GetPropertyData();

                if(property.ForceDisplayPower || CanDisplayPower(propData)){
                    //Calculates this value using the actors attack power, but stops at that before calculating affinity or resists
                    int attackMod = 100;
                    int attackBoost = 0;

                    if(CanUsePowBoost(propData) && ability.Actor != null){
                        attackBoost = (int) ability.Actor.PowerBoost;

                        // When the attribute source is "target" there is no actor to read, so the
                        // attribute is 0. It is then raised to 100 below, which gives a neutral
                        // 100% attack factor.
                        int attribute = GetActorAttribute(propData.AttributeSource == "target" ? null : ability.Actor, propData);

                        if(attribute >= 0){
                            // The attribute is scaled by AttributeMod and raised to at least 100.
                            // Example: attribute 300 at mod 100 gives a factor of 100 + (200 ×
                            // 20%) = 140, so the power is multiplied by 140%.
                            attribute = Mathf.Clamp(IntPercentMod(attribute, propData.AttributeMod), 100, int.MaxValue);

                            attackMod = IntPercentMod( GetActorAttackFactor( attribute ), attackMod );
                        }
                    }

                    // Init must run before the growth calculation so the property is bound to this
                    // ability. −1 makes the growth use the ability's clamped level.
                    property.Init(ability);
                    v = Mathf.Abs(CalculateAbilityPowerGrowth(property, ability, null, attackMod, attackBoost, -1));

                    break;
                }
            }

            // Adaptive abilities are scaled by GetAdaptiveMultiplier for the number of actors on
            // the opposing owner's side: 1 gives 200% and 2 gives 125%.
            if(ability.UseAdaptiveTargetValues && BattleManager.Instance != null && BattleManager.Instance.Factory != null && ability.Actor != null){
                List<ActorController> enemies = BattleManager.Instance.Factory.GetActorsByOwner(GetInverseOwner(ability.Actor.OwnerID));
                v = IntPercentMod(v, GetAdaptiveMultiplier(enemies.Count));
            }
        }

        return v;
    }

    /// <summary>
    /// Returns the power value of an output (damage/heal) based on the current ability, target, and property values
    /// </summary>
    public static int GetPropertyPowerValue(ActorController source, ActorController target, OutputData info, int overrideLevel = -1){
        // Called while an output is being resolved, so the DAMAGE value type applies. The result
        // keeps its sign and every live modifier.
        if(info == null || info.Controller == null){
            return 0;
        }

        // if the controller is calling this function, it is determining output.
        PropertyValueType valueType = PropertyValueType.DAMAGE;

        return GetPropertyPowerValue(valueType, source, target, info.Controller.Ability, info.Controller, info.Data, overrideLevel);
    }

    public static int GetPropertyPowerValue(PropertyValueType valueType, 
                                            ActorController source, 
                                            ActorController target, 
                                            AbilityController ability, 
                                            PropertyController property, 
                                            PropertyData data, 
                                            int overrideLevel = -1){
        // Actor-based overload. No Character data is passed, so attributes are read from the
        // source or target actor.
        return GetPropertyPowerValue(valueType, source, null, target, ability, property, data, overrideLevel);
    }

    public static int GetPropertyPowerValue(Character sourceData, 
                                            AbilityController ability, 
                                            PropertyController property, 
                                            PropertyData data,  
                                            int overrideLevel = -1){
        // Book overload. No actors are involved, so the power comes from Character data only,
        // without boosts, defense or reductions.
        return GetPropertyPowerValue(PropertyValueType.BOOK, null, sourceData, null, ability, property, data, overrideLevel);
    }

    public static int GetPropertyPowerValue(PropertyValueType valueType, 
                                            ActorController source, 
                                            Character sourceData, 
                                            ActorController target, 
                                            AbilityController ability, 
                                            PropertyController property, 
                                            PropertyData data, 
                                            int overrideLevel = -1){
        // Central power pipeline, run in this order: attribute, attack factor, level growth with
        // power boost, MODIFY scaling, sign handling, attack boost, ailment weakness, defense and
        // reductions, hazards, adaptive multiplier. Each valueType selects which of these steps
        // run.
        if(property == null || ability == null){
            return 0;
        }

        int attackMod = 100;
        int attackBoost = 0;
        int v = 0;

        // Level selection: −1 uses the ability's level, or 1 when there is no AbilityBase. 0 and
        // above use overrideLevel directly. Other negative values fall back to 1.
        // CalculateAbilityPowerGrowth treats an overrideLevel of 0 or less as "use the ability's
        // clamped level".
        int level = 1;

        if(overrideLevel == -1 && ability.AbilityBase != null){
            level = ability.AbilityBase.Level;
        }else if(overrideLevel >= 0){
            level = overrideLevel;
        }

        int attribute = 0;

        // In book mode the attribute comes from Character data only when AttributeSource is empty
        // or "source". Otherwise it stays 0, but AttributeBase is still added. Example:
        // AttributeBase 10, attribute 200 and AttributeMod 50 give 110.
        if(sourceData != null){
            if(!string.IsNullOrEmpty(data.Attribute)){
                if(string.IsNullOrEmpty(data.AttributeSource) || data.AttributeSource == "source"){
                    attribute = ActorAttributeMappings.GetAttributeByID(sourceData, data.Attribute);
                }
                attribute = data.AttributeBase + IntPercentMod(attribute, data.AttributeMod);
            }
        }else{
            if(!string.IsNullOrEmpty(data.Attribute)){
                if(data.AttributeSource == "target"){
                    // BASE and BOOK read initial attribute values. DAMAGE and PREVIEW read current
                    // values.
                    attribute = ActorAttributeMappings.GetAttributeByID(target, data.Attribute, valueType == PropertyValueType.BASE || valueType == PropertyValueType.BOOK);
                }else{
                    attribute = ActorAttributeMappings.GetAttributeByID(source, data.Attribute, valueType == PropertyValueType.BASE || valueType == PropertyValueType.BOOK);
                }

                attribute = data.AttributeBase + IntPercentMod(attribute, data.AttributeMod);

                // When AttributeMod is below 100, the scaled attribute is raised to at least 100,
                // so the attack factor never drops below neutral. At 100 and above no floor is
                // applied.
                if(data.AttributeMod < 100){
                    attribute = Mathf.Clamp(attribute, 100, int.MaxValue);
                }
            }
        }

        // Without the power mod, attackMod stays 100 and the property's growth value is used
        // without change.
        if(CanUsePowMod(data)){
            attackMod = GetActorAttackFactor(attribute);
        }

        // Flat power boost applies only to live output and previews. BASE and BOOK values ignore
        // it.
        if(valueType == PropertyValueType.DAMAGE || valueType == PropertyValueType.PREVIEW){
            if(CanUsePowBoost(data) && source != null){
                attackBoost = source.PowerBoost;
            }
        }
    
        //Calls the replaced method to calculate ability power
        property.Init(ability);
        v = CalculateAbilityPowerGrowth(property, ability, null, attackMod, attackBoost, level);

        // MODIFY properties treat the growth value as a percentage of the attribute. Example:
        // attribute 200 with a value of 25 gives 50.
        if(data.PropertyType == GameplayCommon.PropertyTypes.MODIFY){
            v = IntPercentMod(attribute, v);
        }

        // Only DAMAGE keeps its sign, so heals and negative modifiers reach the output step with
        // their direction. Previews and book values are shown as magnitudes.
        if(valueType != PropertyValueType.DAMAGE){
            v = Mathf.Abs(v);
        }

        if(valueType == PropertyValueType.DAMAGE || valueType == PropertyValueType.PREVIEW){
            if(CanUseAttackBoost(data)){
                // AttackBoost is an additive percentage. Example: 20 multiplies the value by 120%.
                v = IntPercentMod(v, 100 + ability.Actor.AttackBoost);
            }

            // The value is halved once for each AilmentWeakness entry that equals the property's
            // family class, ignoring case. Duplicate entries halve it more than once. This step
            // runs only for DAMAGE and PREVIEW.
            foreach(string factor in target.CharacterBase.GetCharacterData().AilmentWeakness){
                if(!string.IsNullOrEmpty(data.Family)){
                    FamilyData fam = data.GetFamilyData();

                    if(fam == null || string.IsNullOrEmpty(fam.FamilyClass)){
                        continue;
                    }

                    if(fam.FamilyClass.ToLower() == factor.ToLower()){
                        v = IntPercentMod(v, 50);
                    }
                }
            }
        }

        //Apply the target's defense and damage reductions
        if(valueType != PropertyValueType.BOOK && target != null){
            // Damage is divided by the defense factor. Example: value 140 against Defense 200
            // gives a factor of 120 and 140 × 100 / 120 = 116. Then the reduction for the
            // ability's affinity, and the one for its melee or ranged range, each take their
            // percentage off.
            if(data.PropertyType == GameplayCommon.PropertyTypes.DAMAGE || data.PropertyType == GameplayCommon.PropertyTypes.AILMENT && data.TID == "hp"){
                v = IntPercentDivision(v, GetActorDefenseFactor(target));

                switch(ability.AbilityBase.GetAbilityData().AffinityType){
                    case GameplayCommon.AffinityTypes.STR:
                        v = IntPercentMod(v, 100 - target.StrDamageReduction);
                        break;
                    case GameplayCommon.AffinityTypes.DEX:
                        v = IntPercentMod(v, 100 - target.DexDamageReduction);
                        break;
                    case GameplayCommon.AffinityTypes.INT:
                        v = IntPercentMod(v, 100 - target.IntDamageReduction);
                        break;
                    case GameplayCommon.AffinityTypes.ARM:
                        v = IntPercentMod(v, 100 - target.ArmDamageReduction);
                        break;
                }

                switch(ability.AbilityRangeType){
                    case GameplayCommon.RangeTypes.MELEE:
                        v = IntPercentMod(v, 100 - target.MeleeDamageReduction);
                        break;
                    case GameplayCommon.RangeTypes.RANGED:
                        v = IntPercentMod(v, 100 - target.RangedDamageReduction);
                        break;
                }
            }
        }

        // In battle mode, damage passes first through the source's hazards for this ability and
        // property, then through the target's INCOMING_DAMAGE hazards. This happens for every
        // value type, BOOK included.
        if(GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.BattleMode){
            if(data.PropertyType == GameplayCommon.PropertyTypes.DAMAGE || data.PropertyType == GameplayCommon.PropertyTypes.AILMENT && data.TID == "hp"){
                v = HazardManager.ProcessHazards(v, source, ability, property);
                v = HazardManager.ProcessHazards(v, target, GameplayCommon.HazardTypes.INCOMING_DAMAGE);
            }
        }

        // Adaptive abilities scale with the opposing side's actor count, except in book mode where
        // no battle exists.
        if(valueType != PropertyValueType.BOOK && ability.UseAdaptiveTargetValues && BattleManager.Instance != null && BattleManager.Instance.Factory != null && ability.Actor != null){
            List<ActorController> enemies = BattleManager.Instance.Factory.GetActorsByOwner(GetInverseOwner(ability.Actor.OwnerID));
            v = IntPercentMod(v, GetAdaptiveMultiplier(enemies.Count));
        }

        return v;
    }

    //The fewer enemies remain, the stronger adaptive abilities become
    public static int GetAdaptiveMultiplier(int enemyCount){
        // 1 enemy gives 200%, 2 give 125%, and any other count, 0 included, gives 100%.
        switch(enemyCount){
            case 1:
                return 200;
            case 2:
                return 125;
            default:
                return 100;
        }
    }

    /// <summary>
    /// Returns 0 for a null actor, null data or an empty Attribute ID. Otherwise it reads the
    /// attribute by ID, optionally its initial value.
    /// </summary>
    public static int GetActorAttribute(ActorController actor, PropertyData propertyData, bool getInitial = false){
        if(actor == null || propertyData == null){
            return 0;
        }

        if(string.IsNullOrEmpty(propertyData.Attribute)){
            return 0;
        }

        return ActorAttributeMappings.GetAttributeByID(actor, propertyData.Attribute, getInitial);
    }

    /// <summary>
    /// Maps a target type to its multi-target constant. ADJACENT_ALL shares the adjacent value and
    /// AOE shares the triple value. Types not listed give 0.
    /// </summary>
    private static int GetAbilityTargetFactor(GameplayCommon.TargetTypes ttype){
        switch(ttype){
            case GameplayCommon.TargetTypes.SINGLE:
                return ParseConstant("mt_abl_single", 100);
            case GameplayCommon.TargetTypes.DOUBLE:
                return ParseConstant("mt_abl_double", 100);
            case GameplayCommon.TargetTypes.ADJACENT:
            case GameplayCommon.TargetTypes.ADJACENT_ALL:
                return ParseConstant("mt_abl_adjacent", 100);
            case GameplayCommon.TargetTypes.RANDOM:
                return ParseConstant("mt_abl_random", 100);
            case GameplayCommon.TargetTypes.TRIPLE:
            case GameplayCommon.TargetTypes.AOE:
                return ParseConstant("mt_abl_triple", 100);
        }

        return 0;
    }

    /// <summary>
    /// Attack factor as a percent: bat_atk_const + (attribute − bat_atk_const) × bat_stat_pow%,
    /// floored at 0. Example with defaults 100 and 20: attribute 300 gives 140 and attribute 50
    /// gives 90.
    /// </summary>
    private static int GetActorAttackFactor(int sourceAttribute){
        int strPow = ParseConstant("bat_stat_pow", 20);
        int atkConstant = ParseConstant("bat_atk_const", 100);

        return Mathf.Clamp(atkConstant + IntPercentMod(sourceAttribute - atkConstant, strPow), 0, int.MaxValue);
    }

    /// <summary>
    /// Same curve as the attack factor, applied to the target's Defense. The result is the divisor
    /// used by IntPercentDivision in the damage pipeline; Defense 200 gives 120.
    /// </summary>
    private static int GetActorDefenseFactor(ActorController target){
        int strPow = ParseConstant("bat_stat_pow", 20);
        int atkConstant = ParseConstant("bat_atk_const", 100);

        return Mathf.Clamp(atkConstant + IntPercentMod((int) (target.Defense - atkConstant), strPow), 0, int.MaxValue);
    }

    /// <summary>
    /// Evasion factor is Evasion × bat_eva_mult%, floored at 0. Example: Evasion 50 with the
    /// default 10 gives 5 points off the hit chance.
    /// </summary>
    private static int GetActorEvasionFactor(ActorController target){
        int eva = ParseConstant("bat_eva_mult", 10);
        int atkConstant = ParseConstant("bat_atk_const", 100);

        return Mathf.Clamp(IntPercentMod(target.Evasion, eva), 0, int.MaxValue);
    }

    /// <summary>
    /// Crit factor is Luck × bat_crit_mult%, floored at 0. Example: Luck 100 with the default 10
    /// adds 10 to the crit threshold.
    /// </summary>
    private static int GetActorCriticalFactor(ActorController source){
        int crit = ParseConstant("bat_crit_mult", 10);
        int atkConstant = ParseConstant("bat_atk_const", 100);

        return Mathf.Clamp(IntPercentMod(source.Luck, crit), 0, int.MaxValue);
    }

    /// <summary>
    /// Returns −1, 0 or 1 for the first displayable, source-based property whose Attribute is one
    /// of the listed stats. It compares the actor's current value with its initial value, except
    /// "hp", which compares Health with MaxHealth. Properties with other attributes are skipped. If
    /// none match, the result is 0.
    /// </summary>
    public static int GetStatsComparisonToInitial(ActorController actor, AbilityController ability){
        if(actor == null || ability == null){
            return 0;
        }

        foreach(PropertyController property in ability.PropertyControllers){
            if(property == null || property.GetPropertyData() == null){
                continue;
            }

            PropertyData propData = property.GetPropertyData();

            if(!CanDisplayPower( propData )){
                continue;
            }

            if(propData.AttributeSource == "target"){
                continue;
            }

            switch(propData.Attribute){
                case "hp":
                    if(actor.Health == actor.MaxHealth){
                        return 0;
                    }else if(actor.Health <= actor.MaxHealth){
                        return -1;
                    }
                    
                    return 1;
                case "str":
                    if(actor.Strength == actor.InitialStrength){
                        return 0;
                    }else if(actor.Strength <= actor.InitialStrength){
                        return -1;
                    }
                    
                    return 1;
                case "def":
                    if(actor.Defense == actor.InitialDefense){
                        return 0;
                    }else if(actor.Defense <= actor.InitialDefense){
                        return -1;
                    }
                    
                    return 1;
                case "init":
                    if(actor.Initiative == actor.InitialInitiative){
                        return 0;
                    }else if(actor.Initiative <= actor.InitialInitiative){
                        return -1;
                    }
                    
                    return 1;
                case "eva":
                    if(actor.Evasion == actor.InitialEvasion){
                        return 0;
                    }else if(actor.Evasion <= actor.InitialEvasion){
                        return -1;
                    }
                    
                    return 1;
                case "luck":
                    if(actor.Luck == actor.InitialLuck){
                        return 0;
                    }else if(actor.Luck <= actor.InitialLuck){
                        return -1;
                    }
                    
                    return 1;
            }
        }


        return 0;
    }

    /// <summary>
    /// Whether the actor's flat PowerBoost may be added. Boost properties themselves and support or
    /// stat-changing types are excluded, AILMENT qualifies only for hp, and DAMAGE and any unlisted
    /// type qualify.
    /// </summary>
    private static bool CanUsePowBoost(PropertyData data){
        if(data == null){
            return false;
        }

        if(data.TID == "att_boost" || data.TID == "pow_boost"){
            return false;
        }

        switch(data.PropertyType){
            case GameplayCommon.PropertyTypes.HEAL:
            case GameplayCommon.PropertyTypes.SHIELD:
            case GameplayCommon.PropertyTypes.CLEANSE:
            case GameplayCommon.PropertyTypes.REVIVE:
            case GameplayCommon.PropertyTypes.BUFF:
            case GameplayCommon.PropertyTypes.DEBUFF:
            case GameplayCommon.PropertyTypes.MODIFY:
                return false;
            case GameplayCommon.PropertyTypes.AILMENT:
                return data.TID == "hp";
        }

        return true;
    }

    /// <summary>
    /// Like CanUsePowBoost, except that HEAL and SHIELD are not excluded. Heals and shields
    /// therefore scale with the attack factor but never receive the flat power boost.
    /// </summary>
    private static bool CanUsePowMod(PropertyData data){
        if(data == null){
            return false;
        }

        if(data.TID == "att_boost" || data.TID == "pow_boost"){
            return false;
        }

        switch(data.PropertyType){
            case GameplayCommon.PropertyTypes.CLEANSE:
            case GameplayCommon.PropertyTypes.REVIVE:
            case GameplayCommon.PropertyTypes.BUFF:
            case GameplayCommon.PropertyTypes.DEBUFF:
            case GameplayCommon.PropertyTypes.MODIFY:
                return false;
            case GameplayCommon.PropertyTypes.AILMENT:
                return data.TID == "hp";
        }

        return true;
    }

    /// <summary>
    /// Only pow_boost, HEAL, SHIELD and DAMAGE properties are treated as having a power to show.
    /// The power and preview methods use this to choose the first property worth measuring.
    /// </summary>
    public static bool CanDisplayPower(PropertyData data){
        if(data == null){
            return false;
        }

        if(data.TID == "pow_boost" || data.PropertyType == GameplayCommon.PropertyTypes.HEAL || data.PropertyType == GameplayCommon.PropertyTypes.SHIELD || data.PropertyType == GameplayCommon.PropertyTypes.DAMAGE){
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same exclusions as CanUsePowBoost, but for remaining types the property's CanModAttribute
    /// flag decides, so DAMAGE can opt out of attack boost.
    /// </summary>
    private static bool CanUseAttackBoost(PropertyData data){
        if(data == null){
            return false;
        }

        if(data.TID == "att_boost" || data.TID == "pow_boost"){
            return false;
        }

        switch(data.PropertyType){
            case GameplayCommon.PropertyTypes.HEAL:
            case GameplayCommon.PropertyTypes.SHIELD:
            case GameplayCommon.PropertyTypes.CLEANSE:
            case GameplayCommon.PropertyTypes.REVIVE:
            case GameplayCommon.PropertyTypes.BUFF:
            case GameplayCommon.PropertyTypes.DEBUFF:
            case GameplayCommon.PropertyTypes.MODIFY:
                return false;
            case GameplayCommon.PropertyTypes.AILMENT:
                return data.TID == "hp";
        }

        return data.CanModAttribute;
    }

    /// <summary>
    /// Shortcut with a neutral 100% modifier and no boost. Note that the argument order differs
    /// from the full overload.
    /// </summary>
    public static int CalculateAbilityPowerGrowth(AbilityController ability, Ability abilityBase, PropertyController property, int overrideLevel){
        return CalculateAbilityPowerGrowth(property, ability, abilityBase, 100, 0, overrideLevel);
    }

    /// <summary>
    /// Calculates the numeric value of the ability based on its level, its rarity, and the base and max power outputs
    /// </summary>
    public static int CalculateAbilityPowerGrowth(PropertyController property, AbilityController ability, Ability abilityBase = null, int modifier = 100, int boost = 0, int overrideLevel = -1){
        // Signed power of a property at a level. It interpolates between BasePower and MaxPower
        // through a linear part and a rarity-shaped curve, then applies modifier, boost and class
        // damage factor. The sign of BasePower is kept on the result.
        if(ability == null || property == null){
            return 0;
        }

        BELNEZA.Client.Gamedata.PropertyData data = property.GetPropertyData();

        if(data == null){
            return 0;
        }

        // Without an explicit Ability, the controller's own is used. If there is none at all, the
        // raw signed BasePower is returned with no growth or modifiers.
        if(abilityBase == null){
            abilityBase = ability.AbilityBase;

            if(abilityBase == null){
                return (int) data.BasePower;
            }
        }

        AbilityData abilityDataInst = abilityBase.GetAbilityData();

        //Maximum level is dependent on rarity
        int maxLevel = BELNEZA.Client.GamedataManager.Instance.Gamedata.AbilityLevelRequirements.MaxLevelForRarity(abilityDataInst.Rarity);
        int statRarity = 100;
        int statTarget = 0;

        GameplayCommon.TargetTypes targetType = GameplayCommon.TargetTypes.SINGLE;

        if(property.UseAbilityTargets){
            targetType = ability.AbilityTargetType;
        }else{
            targetType = property.TargetType;
        }

        // ADDMULT properties skip the rarity and target constants. Their exponent stays 1.0 and
        // there is no linear term, so they grow as a straight line from base to max.
        if(data.ModType != GameplayCommon.ModTypes.ADDMULT){
            // statRarity is the curve exponent ×100. By the fallbacks, common curves at 8.0 and
            // legendary at 2.0, so lower rarities gain little until near max level.
            switch(abilityDataInst.Rarity){
                case 2:
                    statRarity = ParseConstant("abl_grow_unc", 600);
                    break;
                case 3:
                    statRarity = ParseConstant("abl_grow_rar", 400);
                    break;
                case 4:
                    statRarity = ParseConstant("abl_grow_epi", 300);
                    break;
                case 5:
                    statRarity = ParseConstant("abl_grow_leg", 200);
                    break;
                default:
                    statRarity = ParseConstant("abl_grow_com", 800);
                    break;
            }

            // statTarget is the fixed power gain per level for each target type. RANDOM reads the
            // single-target constant with a different fallback, and target types not listed gain 0
            // per level.
            switch(targetType){
                case GameplayCommon.TargetTypes.ADJACENT:
                    statTarget = ParseConstant("abl_const_adj", 6);
                    break;
                case GameplayCommon.TargetTypes.SINGLE:
                    statTarget = ParseConstant("abl_const_sng", 4);
                    break;
                case GameplayCommon.TargetTypes.DOUBLE:
                    statTarget = ParseConstant("abl_const_dbl", 2);
                    break;
                case GameplayCommon.TargetTypes.TRIPLE:
                case GameplayCommon.TargetTypes.AOE:
                    statTarget = ParseConstant("abl_const_trp", 2);
                    break;
                case GameplayCommon.TargetTypes.RANDOM:
                    statTarget = ParseConstant("abl_const_sng", 3);
                    break;
            }
        }

        // A positive overrideLevel is used without clamping. Otherwise the ability's level is
        // clamped to 1..maxLevel.
        int level = overrideLevel > 0 ? overrideLevel : Mathf.Clamp((int) abilityBase.Level, 1, maxLevel);
        // y keeps the sign of BasePower. The growth works on magnitudes and the sign is restored
        // on return.
        int y = IntSign(data.BasePower);
        int maxPower = Mathf.Abs((int) data.MaxPower);
        int basePower = Mathf.Abs((int) data.BasePower);

        //Linear growth per level from the target constant, plus a curve scaled by rarity
        int linearGrowth = statTarget * (level - 1);
        // The linear part plus the curve part reach exactly MaxPower at maxLevel. Example: base
        // 100, max 300, maxLevel 10, statTarget 4, exponent 2, level 5. Linear is 16; the fraction
        // is 0.444 and squared 0.197; the curve is (300 − 100 − 36) × 0.197 = 32; the total is
        // 148. At level 10 the result is 100 + 36 + 164 = 300.
        float lvlFraction = RoundToDecimalPlaces((float) (level - 1) / (float) (maxLevel - 1), 3);
        float stepCount = RoundToDecimalPlaces(Mathf.Pow(lvlFraction, IntPercentToFloat(statRarity)), 3);
        int curveGrowth = (int) RoundToDecimalPlaces((maxPower - basePower - (maxLevel - 1) * statTarget) * stepCount, 3);

        // The clamp keeps the result between BasePower and MaxPower even for override levels
        // beyond the rarity's cap.
        int v = Mathf.Clamp(basePower + linearGrowth + curveGrowth, basePower, maxPower);

        int typeFactor = 100;

        //Apply damage factor if the output of the ability is damage on the target
        if(data.PropertyType == GameplayCommon.PropertyTypes.DAMAGE && ability.Actor != null && ability.Actor.CharacterBase != null && ability.Actor.CharacterBase.GetCharacterData() != null){
            switch(ability.Actor.CharacterBase.GetCharacterData().ClassType){
                case GameplayCommon.ClassTypes.FTE:
                    typeFactor = ParseConstant("bat_dmg_factor", 100);
                    break;
                case GameplayCommon.ClassTypes.ENEMY:
                    typeFactor = IntPercentMod(ParseConstant("bat_en_dmg_factor", 100), ParseConstant("bat_dmg_factor", 100));
                    break;
                case GameplayCommon.ClassTypes.COMPANION:
                    typeFactor = IntPercentMod(ParseConstant("bat_cm_dmg_factor", 100), ParseConstant("bat_dmg_factor", 100));
                    break;
                default:
                    typeFactor = IntPercentMod(ParseConstant("bat_pl_dmg_factor", 100), ParseConstant("bat_dmg_factor", 100));
                    break;
            }
        }

        // The boost is spread over the targets before it is added, so multi-target abilities get a
        // smaller share each.
        boost = GetPowerBoostFactorForTarget(boost, ability, targetType);
        // Result is ((v × modifier%) + boost) × typeFactor%. Example: 148 at modifier 140 with
        // boost 10 and factor 100 gives 207 + 10 = 217.
        int total = IntPercentMod(IntPercentMod(v, modifier) + boost, typeFactor);

        return y * total;
    }

    /// <summary>
    /// Enemies and FTE actors use the two-part enemy curve, companions use their rarity cap, and
    /// every other class uses the character curve.
    /// </summary>
    public static int CalculateActorStatGrowth(GameplayCommon.ClassTypes ctype, int baseStat, int maxStat, int level, int rarity){
        switch(ctype){
            case GameplayCommon.ClassTypes.ENEMY:
            case GameplayCommon.ClassTypes.FTE:
                return CalculateEnemyStatGrowth(baseStat, maxStat, level);
            case GameplayCommon.ClassTypes.COMPANION:
                return CalculateCompanionStatGrowth(baseStat, maxStat, rarity, level);
            default:
                return CalculateCharacterStatGrowth(baseStat, maxStat, level);
        }
    }

    /// <summary>
    /// Calculates the numeric value of the stat based on the character's level
    /// Based on the Stat Calc Sheet
    /// </summary>
    public static int CalculateCharacterStatGrowth(int baseStat, int maxStat, int level){
        // Character stats follow one power curve from baseStat at level 1 to maxStat at the level
        // cap. The level 1 and level cap cases return early, before the level is clamped.
        int lvlCap = ParseConstant("grow_lvl_cap", 60);

        //Not possible to divide
        if(level == 1){
            return baseStat;
        }

        //Max value
        if(lvlCap == level){
            return maxStat;
        }

        float gprow = IntPercentToFloat(ParseConstant("grow_chr_pow", 120));
        // Levels above the cap clamp to it and give maxStat. Levels below 1 clamp to 1 and give
        // baseStat.
        level = Mathf.Clamp(level, 1, lvlCap);

        //By using a fractional level, we can calculate linear slopes without adjusting the calcultaions when level is updated
        float lvlFraction = RoundToDecimalPlaces((((float) level - 1)/((float) lvlCap - 1)), 3); //Level as a fraction between 0 and 1
        float stepCount = RoundToDecimalPlaces(Mathf.Pow(lvlFraction, gprow), 3); //Level fraction with curvature factor applied (int)

        // Example with cap 60 and exponent 1.2: base 100, max 1000 and level 30 give a fraction of
        // 0.492, a curved step of 0.427, and a stat of 100 + 900 × 0.427 = 484.
        int v = (int) RoundToDecimalPlaces(baseStat + (maxStat - baseStat) * stepCount, 3);

        return Mathf.Clamp(v, baseStat, maxStat);
    }

    public static int CalculateCompanionStatGrowth(int baseStat, int maxStat, int rarity, int level){
        // Same curve as the character stat growth, but the top level comes from the companion
        // level table for the rarity instead of the global level cap.
        int maxCompanionLevel = BELNEZA.Client.GamedataManager.Instance.Gamedata.CompanionLevelRequirements.MaxLevelForRarity(rarity);

        //Not possible to divide
        if(level == 1){
            return baseStat;
        }

        //Max value
        if(maxCompanionLevel == level){
            return maxStat;
        }

        float gprow = IntPercentToFloat(ParseConstant("grow_chr_pow", 120));
        level = Mathf.Clamp(level, 1, maxCompanionLevel);

        //By using a fractional level, we can calculate linear slopes without adjusting the calcultaions when level is updated
        float lvlFraction = RoundToDecimalPlaces((((float) level - 1)/((float) maxCompanionLevel - 1)), 3); //Level as a fraction between 0 and 1
        float stepCount = RoundToDecimalPlaces(Mathf.Pow(lvlFraction, gprow), 3); //Level fraction with curvature factor applied (int)

        int v = (int) RoundToDecimalPlaces(baseStat + (maxStat - baseStat) * stepCount, 3);

        return Mathf.Clamp(v, baseStat, maxStat);
    }

    /// <summary>
    /// Calculates the numeric value of the stat based on the character's level
    /// Based on the Stat Calc Sheet
    /// </summary>
    public static int CalculateEnemyStatGrowth(int baseStat, int maxStat, int level){
        //Values for slopes and curvature factors at each level
        int lvlCap = ParseConstant("grow_lvl_cap", 60);

        //Not possible to divide
        if(level == 1){
            return baseStat;
        }

        //Max value
        if(lvlCap == level){
            return maxStat;
        }

        // Enemy stats grow in two segments. Up to levelSwitch, they gain a levelSplit share of
        // (max − base) along the character exponent. Past it, they gain constSplit along the
        // steeper enemy exponent. The sum is clamped to baseStat..maxStat, and level 1 and the cap
        // return early.
        float gprow = IntPercentToFloat(ParseConstant("grow_chr_pow", 120));
        float geprow = IntPercentToFloat(ParseConstant("grow_ene_pow", 140));

        int levelSwitch = ParseConstant("grow_ene_cur", 40);
        int levelSplit = ParseConstant("grow_ene_mod", 25);

        // curLevel stops at levelSwitch so the first segment is complete past that level. endLevel
        // counts only the levels beyond levelSwitch, capped at lvlCap − levelSwitch.
        int curLevel = Mathf.Clamp(level, 1, levelSwitch);
        int endLevel = Mathf.Clamp(level - levelSwitch, 0, lvlCap  - levelSwitch);

        // Example: base 100, max 1100 and split 25 give initSplitBase 250 and constSplit 850.
        int initSplitBase = IntPercentMod(maxStat - baseStat, levelSplit); //Determine the stat value overriden by the split

        int constSplit = (maxStat - initSplitBase); // Determine the new max stat value
        //We split the stat curve into two parts based on the leveled stloat grain. All enemies are expected to reach max stat, but lose characteristic power scaling at this point
        int statInit = (int) (RoundToDecimalPlaces(Mathf.Pow(RoundToDecimalPlaces(((float) curLevel - 1)/((float) levelSwitch - 1), 3), gprow), 3) * (initSplitBase));
        // Continuing the example with switch 40 and cap 60: at level 50 the first segment is full
        // at 250, and the second is (10/20)^1.4 = 0.379 × 850 = 322, for a total of 672. At level
        // 60 the formula would exceed max, but the early return gives 1100.
        int statEnd = (int) (RoundToDecimalPlaces(Mathf.Pow(RoundToDecimalPlaces(((float) endLevel)/((float) lvlCap - levelSwitch), 3), geprow), 3) * (constSplit));

        return Mathf.Clamp(baseStat + statInit + statEnd, baseStat, maxStat);
    }

    /// <summary>
    /// Turns an integer percent into a factor rounded to three places. Example: 120 gives 1.2.
    /// </summary>
    public static float IntPercentToFloat(int pow){
        return RoundToDecimalPlaces((float) pow / (float) 100, 3);
    }

    /// <summary>
    /// Integer sign: −1, 0 or 1. Zero gives 0, which CleansePropertiesByTypes treats as a buff.
    /// </summary>
    public static int IntSign(int a){
        if(a > 0){
            return 1;
        }else if (a < 0){
            return -1;
        }

        return 0;
    }

    /// <summary>
    /// Multiplies first, then divides, so the result truncates toward zero. Example: −7 at 50%
    /// gives −350 / 100 = −3. The product a × percent must fit in an int.
    /// </summary>
    public static int IntPercentMod(int a, int percent){
        return (a * percent) / 100;
    }

    /// <summary>
    /// Inverse of IntPercentMod: a × 100 / denom. Example: 140 with denom 120 gives 116. A denom of
    /// 0 throws DivideByZeroException.
    /// </summary>
    public static int IntPercentDivision(int a, int denom){
        return (a * 100) / denom;
    }

    //Returns the CLIENT and GAMEDATA ability level from the character equivalent
    public static int CharacterLevelToAbilityLevel(int level, int rarity){
        // Maps a character level onto the ability level range for a rarity by integer percent.
        // Example: max ability level 10 with a cap of 60 gives a conversion of 16. Level 30 maps
        // to 4 and level 60 to 9, and the result is clamped to 1..max.
        int maxAbilityLevel = BELNEZA.Client.GamedataManager.Instance.Gamedata.AbilityLevelRequirements.MaxLevelForRarity(rarity);
        int conversion = (100 * maxAbilityLevel / ParseConstant("grow_lvl_cap", 60));
        int output = Mathf.Clamp(IntPercentMod(level, conversion), 1, maxAbilityLevel);

        return output;
    }
    
    public static string ReplacePowerStringInDescription(string abilityID, string description){
        //Return, because we aren't using the replace text
        if(!description.Contains(POWER_VALUE_TAG)){
            return description;
        }

        List<string> find = new List<string>();
        List<string> replace = new List<string>();
        string desc = description;

        // At most five tags are handled in one description, and any further tags are left as they
        // are.
        for(int i = 0; i < 5; i ++){
            if(!desc.Contains(POWER_VALUE_TAG)){
                break;
            }

            // replaceStr is the whole tag, up to its closing '>'. The name starts one character
            // after the marker, skipping the opening quote, and ends before the closing quote and
            // '>'.
            int index = desc.IndexOf(POWER_VALUE_TAG);
            int endIndex = desc.IndexOf(">", index);

            if(index == -1 || endIndex == -1){
                break;
            }

            string replaceStr = desc.Substring(index, endIndex - index + 1);
            string name = desc.Substring(index + POWER_VALUE_TAG.Length + 1);
            name = name.Substring(0, name.IndexOf("\">"));

            // Only the working copy is trimmed, so the next search starts after this tag. The
            // replacements themselves are made on the untouched description at the end.
            desc = desc.Substring(endIndex);

            find.Add(replaceStr);

            int val = 0;

            // In battle, the value comes from the player's own ability instance. Override children
            // are searched first for a property with the tag's name, then the parent. The preview
            // uses the parent controller, applying bonuses but not reductions.
            if(GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.BattleMode && BattleManager.Instance != null){
                ActorController player = BattleManager.Instance.GetPlayerActor(true);

                if(player != null){
                    AbilityController ac = player.GetAbility(abilityID);

                    PropertyController pc = null;

                    if(ac != null){ 
                        if(ac.PowerOverrideAbilities.Count > 0){
                            foreach(string childAbilityID in ac.PowerOverrideAbilities){
                                AbilityController child = player.GetAbility(childAbilityID);

                                if(child != null){
                                    pc = child.GetAbilityProperty(name);

                                    if(pc != null){
                                        break;
                                    }
                                }
                            }
                        }

                        if(pc == null){
                            pc = ac.GetAbilityProperty(name);
                        }


                        if(pc != null){
                            val = GetPropertyPreviewValue(ac, pc, true, false).OutputPower;
                        }
                    }
                }
            }

            // Outside battle, or when the battle value is 0, the value is rebuilt from the
            // prefabs. Child prefabs are searched for the named property before the parent.
            if(val == 0){
                GameObject prefab = AbilityController.LoadAbilityPrefab(abilityID);

                if(prefab != null){
                    AbilityController ac = prefab.GetComponent<AbilityController>();
                    PropertyController pc = null;

                    if(ac != null){ 
                        if(ac.PowerOverrideAbilities.Count > 0){
                            foreach(string childAbilityID in ac.PowerOverrideAbilities){
                                GameObject childPrefab = AbilityController.LoadAbilityPrefab(childAbilityID);
                                AbilityController child = childPrefab.GetComponent<AbilityController>();

                                if(child != null){
                                    pc = child.GetAbilityProperty(name);

                                    if(pc != null){
                                        break;
                                    }
                                }
                            }
                        }

                        if(pc == null){
                            pc = ac.GetAbilityProperty(name);
                        }

                        if(pc != null){
                            int factor = 100;
                            int level = 1;

                            BELNEZA.Client.Gamedata.PropertyData pdata = pc.GetPropertyData();

                            //Get the ability level and check for attack boost
                            if(pdata != null && CharacterManager.Instance != null){
                                // The part of the ability ID before the first underscore is used
                                // as the character ID. The owned ability's level, when found,
                                // replaces the default level of 1.
                                string[] split = abilityID.Split('_');

                                if(split.Length > 0){
                                    Character characterClient = CharacterManager.Instance.GetCharacterByID(split[0]);

                                    if(characterClient != null){
                                        Ability abilityClient = characterClient.GetAbilityFromId(abilityID);

                                        if(abilityClient != null){
                                            level = abilityClient.Level;                                            
                                        }
                                    }

                                    // Properties that take power boost are scaled by the
                                    // character's attack factor, matching the multiplier used for
                                    // live damage.
                                    if(CanUsePowBoost(pdata)){

                                        int attribute = ActorAttributeMappings.GetAttributeByID(characterClient, pdata.Attribute);

                                        factor = IntPercentMod(GetActorAttackFactor(attribute), factor);
                                    }
                                }

                            }

                            // The tag shows a magnitude: the growth at the found level with the
                            // attack factor as modifier and no boost.
                            val = Mathf.Abs(CalculateAbilityPowerGrowth(pc, ac, new Ability(){ Id = abilityID, Level = level }, factor));
                        }
                    }
                }
            }

            // Each tag is replaced by the value wrapped in green rich text. The lists stay paired
            // by index with find.
            replace.Add("<color=green>" + val.ToString() + "</color>");
        }

        //Replace markers
        string final = description;

        // Replace swaps every occurrence, so identical tags appearing more than once in the
        // description all get the first one's value.
        for(int i = 0; i < find.Count; i ++){
            final = final.Replace(find[i], replace[i]);
        }

        return final;
    }

    /// <summary>
    /// Folding this into GameplayUtility. Will refactor if possible
    /// </summary>
    /// 
    public class AbilityPowerPreviewInfo{
        /// <summary>
        /// Power from the base, initial-attribute calculation, before live modifiers are applied.
        /// </summary>
        public int InitialPower = 0;
        /// <summary>
        /// Power after live modifiers and, in the preview methods, after affinity and element
        /// changes. It can be negative for drain.
        /// </summary>
        public int OutputPower = 0;
        public bool Focused = false;
    }

    public static AbilityPowerPreviewInfo GetAbilityPowerValuePreview(AbilityController ability){
        // The preview of a whole ability against the current target. Any missing link, whether
        // ability data, BattleManager, target or character data, returns an empty info with both
        // powers at 0.
        AbilityPowerPreviewInfo info = new AbilityPowerPreviewInfo();

        if(ability == null || ability.AbilityBase == null){
            return info;
        }
        
        AbilityData adata = ability.AbilityBase.GetAbilityData();

        if(adata == null){
            return info;
        }

        if(BattleManager.Instance == null){
            return info;
        }

        ActorController target = null;

        if(ability.Actor == BattleManager.Instance.GetPlayerActor(true)){
            target = BattleManager.Instance.GetLastTargetOfPC();

            if(target == null){
                target = BattleManager.Instance.Factory.GetActorByOwnerAndPosition("opponent", 0);
            }
        }else{
            target = BattleManager.Instance.GetCurrentlyTargetedActor();
        }

        if(target == null || target.CharacterBase == null){
            return info;
        }

        CharacterData cdata = target.CharacterBase.GetCharacterData();

        if(cdata == null){
            return info;
        }

        // InitialPower is set before any override is checked. A child override returns the child's
        // own preview, so this value is dropped in that case.
        info.InitialPower = GetAbilityBasePowerValue(ability, target);

        if(ability.PowerOverrideAbilities.Count > 0 && adata.ChildAbilityWeights.Count > 0){
            foreach(GamedataKeyValueStringInteger child in adata.ChildAbilityWeights){
                if(!ability.PowerOverrideAbilities.Contains(child.Key)){
                    continue;
                }

                AbilityController childAbility = ability.Actor.GetAbility(child.Key);

                if(childAbility != null){
                    return GetAbilityPowerValuePreview(childAbility);
                }
            }
        }else{
            //Look for damage/heal/shield properties - do not allow override for this target
            foreach(PropertyController property in ability.GetManualProperties(ability.Actor, ability, target, ability.PropertyControllers, new List<OutputManager.OutputAction>(), false)){
                PropertyData propData = property.GetPropertyData();

                if(propData == null){
                    continue;
                }

                if(property.ForceDisplayPower || CanDisplayPower( propData )){
                    info.OutputPower = GetPropertyPowerValue(PropertyValueType.PREVIEW, ability.Actor, target, ability, property, propData);
                    break;
                }
            }
        }

        // Bonuses are computed from this snapshot, so affinity and element changes do not stack on
        // each other. Example: 200 with affinity +25% and weakness +25% gives 300.
        int sourcePower = info.OutputPower;

        //Add affinity and element bonuses
        if(adata.AbilityType == GameplayCommon.AbilityTypes.COMBAT){
            if(cdata.AffinityType == GameplayCommon.AffinityTypes.ARM && adata.AffinityType == GameplayCommon.AffinityTypes.INT){
                info.OutputPower += IntPercentMod(sourcePower, ParseConstant("bat_bonus_aff", 25));
            }else if(cdata.AffinityType == GameplayCommon.AffinityTypes.STR && adata.AffinityType == GameplayCommon.AffinityTypes.DEX){
                info.OutputPower += IntPercentMod(sourcePower, ParseConstant("bat_bonus_aff", 25));
            }else if(cdata.AffinityType == GameplayCommon.AffinityTypes.DEX && adata.AffinityType == GameplayCommon.AffinityTypes.ARM){
                info.OutputPower += IntPercentMod(sourcePower, ParseConstant("bat_bonus_aff", 25));
            }else if(cdata.AffinityType == GameplayCommon.AffinityTypes.INT && adata.AffinityType == GameplayCommon.AffinityTypes.STR){
                info.OutputPower += IntPercentMod(sourcePower, ParseConstant("bat_bonus_aff", 25));
            }
            
            // Drain negates the running total, and null sets it to 0.
            if(cdata.ElementStrengths.Contains(adata.ElementType)){
                info.OutputPower -= IntPercentMod(sourcePower, ParseConstant("bat_bonus_elem", 25));
            }else if(cdata.ElementWeaknesses.Contains(adata.ElementType)){
                info.OutputPower += IntPercentMod(sourcePower, ParseConstant("bat_bonus_elem", 25));
            }else if(cdata.ElementDrain.Contains(adata.ElementType)){
                info.OutputPower = -info.OutputPower;
            }else if(cdata.ElementNull.Contains(adata.ElementType)){
                info.OutputPower = 0;
            }
        }

        return info;
    }

    /// <summary>
    /// Returns the absolute value of a property in battle after adding affinity and defense modifiers
    /// Used by the ability controller when the user presses and holds an ability
    /// </summary>
    public static AbilityPowerPreviewInfo GetPropertyPreviewValue(AbilityController ability, PropertyController property, bool applyBonuses = true, bool applyReductions = true){
        // Per-property preview for the hold-to-inspect display. All bonuses and reductions are
        // folded into one percent modifier, which is applied once at the end.
        AbilityPowerPreviewInfo info = new AbilityPowerPreviewInfo();

        if(ability == null || ability.AbilityBase == null){
            return info;
        }

        AbilityData adata = ability.AbilityBase.GetAbilityData();

        if(adata == null || BattleManager.Instance == null){
            return info;
        }

        ActorController target = null;

        if(ability.Actor == BattleManager.Instance.GetPlayerActor(true)){
            target = BattleManager.Instance.GetLastTargetOfPC();

            if(target == null){
                target = BattleManager.Instance.Factory.GetActorByOwnerAndPosition("opponent", 0);
            }
        }else{
            target = BattleManager.Instance.GetCurrentlyTargetedActor();
        }

        if(target == null || target.CharacterBase == null){
            return info;
        }

        CharacterData cdata = target.CharacterBase.GetCharacterData();

        if(cdata == null){
            return info;
        }

        PropertyData pdata = property.GetPropertyData();
        if(pdata != null){
            info.OutputPower = GetPropertyPowerValue(PropertyValueType.PREVIEW, ability.Actor, target, ability, property, pdata);
        }

        //Recurring properties show the total over their duration
        if(!property.UseAbilityHitValues && property.Recurring && pdata.Duration > 0){
            int hitCount = pdata.Duration + (property.Instant ? 1 : 0);
            info.OutputPower = hitCount * IntPercentMod(info.OutputPower, pdata.HitValue);
        }

        if(ability.UseAdaptiveTargetValues && BattleManager.Instance != null && BattleManager.Instance.Factory != null && ability.Actor != null){
            List<ActorController> enemies = BattleManager.Instance.Factory.GetActorsByOwner(GetInverseOwner(ability.Actor.OwnerID));
            info.OutputPower = IntPercentMod(info.OutputPower, GetAdaptiveMultiplier(enemies.Count));
        }

        // The modifier starts at 100% and gains or loses whole percentage points. Example: +25
        // affinity and +25 weakness with a 10 STR reduction give 140, and 200 power becomes 280.
        int modifier = 100;

        //Add affinity and element bonuses
        if(pdata.PropertyType == GameplayCommon.PropertyTypes.DAMAGE || pdata.PropertyType == GameplayCommon.PropertyTypes.AILMENT && pdata.TID == "hp"){
            if(applyBonuses){
                // The affinity cycle matches CalculateAffinityBonus: INT beats ARM, DEX beats STR,
                // ARM beats DEX and STR beats INT.
                if(cdata.AffinityType == GameplayCommon.AffinityTypes.ARM && adata.AffinityType == GameplayCommon.AffinityTypes.INT){
                    modifier += ParseConstant("bat_bonus_aff", 25);
                }else if(cdata.AffinityType == GameplayCommon.AffinityTypes.STR && adata.AffinityType == GameplayCommon.AffinityTypes.DEX){
                    modifier += ParseConstant("bat_bonus_aff", 25);
                }else if(cdata.AffinityType == GameplayCommon.AffinityTypes.DEX && adata.AffinityType == GameplayCommon.AffinityTypes.ARM){
                    modifier += ParseConstant("bat_bonus_aff", 25);
                }else if(cdata.AffinityType == GameplayCommon.AffinityTypes.INT && adata.AffinityType == GameplayCommon.AffinityTypes.STR){
                    modifier += ParseConstant("bat_bonus_aff", 25);
                }
            }

            //Add affinity and multi-target reductions
            if(applyReductions){
                if(adata.AffinityType == GameplayCommon.AffinityTypes.ARM){
                    // Each reduction is clamped to 0..100 before it is subtracted, so one
                    // reduction can take away at most the full 100 points.
                    modifier -= Mathf.Clamp(target.ArmDamageReduction.GetValue(), 0, 100);
                }else if(adata.AffinityType == GameplayCommon.AffinityTypes.DEX){
                    modifier -= Mathf.Clamp(target.DexDamageReduction.GetValue(), 0, 100);
                }else if(adata.AffinityType == GameplayCommon.AffinityTypes.INT){
                    modifier -= Mathf.Clamp(target.IntDamageReduction.GetValue(), 0, 100);
                }else if(adata.AffinityType == GameplayCommon.AffinityTypes.STR){
                    modifier -= Mathf.Clamp(target.StrDamageReduction.GetValue(), 0, 100);
                }
            }
            
            if(pdata.PropertyType == GameplayCommon.PropertyTypes.DAMAGE && applyReductions){
                if(ability.AbilityRangeType == GameplayCommon.RangeTypes.MELEE){
                    modifier -= Mathf.Clamp(target.MeleeDamageReduction.GetValue(), 0, 100);
                }else if(ability.AbilityRangeType == GameplayCommon.RangeTypes.MELEE){
                    modifier -= Mathf.Clamp(-target.RangedDamageReduction.GetValue(), 0, 100);
                }
            }

            //Add elemental affinity and reductions
            if(applyBonuses){
                // Drain flips the sign of the whole modifier, and null zeroes it, so the final
                // output is negative or 0.
                if(cdata.ElementStrengths.Contains(adata.ElementType)){
                    modifier -= ParseConstant("bat_bonus_elem", 25);
                }else if(cdata.ElementWeaknesses.Contains(adata.ElementType)){
                    modifier += ParseConstant("bat_bonus_elem", 25);
                }else if(cdata.ElementDrain.Contains(adata.ElementType)){
                    modifier = -modifier;
                }else if(cdata.ElementNull.Contains(adata.ElementType)){
                    modifier = 0;
                }
            }
        }

        info.OutputPower = IntPercentMod(info.OutputPower, modifier);

        return info;
    }

    /// <summary>
    /// Might equals the weighted stat total times the average might of the selected abilities,
    /// scaled down by 1000 and then by mt_norm. The evolutionID parameter is not read here.
    /// </summary>
    public static int CalculateActorMight(Character character, string evolutionID = null){
        if(character == null){
            return 0;
        }

        if(character.GetCharacterData() == null){
            return 0;
        }

        // Enemies and companions rate their abilities by rarity alone, while other characters get
        // a full per-property might calculation.
        bool isAbilityEnemy = character.GetCharacterData().ClassType == GameplayCommon.ClassTypes.ENEMY || character.GetCharacterData().ClassType == GameplayCommon.ClassTypes.COMPANION;

        StatData sdata = character.GetStatData();
        StatInfo sini = sdata.GetInfo(StatDataType.Initiative);
        StatInfo shp = sdata.GetInfo(StatDataType.Health);
        StatInfo satk = sdata.GetInfo(StatDataType.Strength);
        StatInfo sdef = sdata.GetInfo(StatDataType.Defense);
        StatInfo sev = sdata.GetInfo(StatDataType.Evasion);
        StatInfo sluk = sdata.GetInfo(StatDataType.Luck);

        //Calculate stat totals for might
        int statSum = 0;
        
        // Each stat is its value on the character growth curve at the current level plus gem
        // bonuses, times a weight. By the fallbacks those weights are hp 1, atk 4, def 4, luck 2,
        // eva 4 and initiative 16.
        statSum += (CalculateCharacterStatGrowth(shp.Base, shp.Max, (int) character.Level) + character.GetGemValueByStatDataType(StatDataType.Health)) * ParseConstant("mt_hp", 1);
        statSum += (CalculateCharacterStatGrowth(satk.Base, satk.Max, (int) character.Level) + character.GetGemValueByStatDataType(StatDataType.Strength)) * ParseConstant("mt_atk", 4);
        statSum += (CalculateCharacterStatGrowth(sdef.Base, sdef.Max, (int) character.Level) + character.GetGemValueByStatDataType(StatDataType.Defense)) * ParseConstant("mt_def", 4);
        statSum += (CalculateCharacterStatGrowth(sluk.Base, sluk.Max, (int) character.Level) + character.GetGemValueByStatDataType(StatDataType.Luck)) * ParseConstant("mt_luk", 2);
        statSum += (CalculateCharacterStatGrowth(sev.Base, sev.Max, (int) character.Level)  + character.GetGemValueByStatDataType(StatDataType.Evasion)) * ParseConstant("mt_eva", 4);
        statSum += (CalculateCharacterStatGrowth(sini.Base, sini.Max, (int) character.Level) + character.GetGemValueByStatDataType(StatDataType.Initiative)) * ParseConstant("mt_init", 16);

        statSum += (int) sdata.Offset;

        //Use selected abilities if present, otherwise just ignore this number
        int abilitySum = 0;
        int abilityCount = 0;

        foreach(string abilityName in character.Selected){
            Ability abilityBase = character.GetAbilityFromId(abilityName);
            if(abilityBase == null){
                continue;
            }

            AbilityData adata = abilityBase.GetAbilityData();

            if(adata == null){
                continue;
            }

            if(adata.OmitMight){
                continue;
            }

            int sum = 0;

            if(isAbilityEnemy){
                // This writes the converted level back onto the character's own Ability object
                // before rating it, so the change persists after this call.
                abilityBase.Level = CharacterLevelToAbilityLevel((int) character.Level, adata.Rarity);
                sum = CalculateEnemyAbilityMight((int) abilityBase.Level, adata.Rarity);
            }else{
                sum = CalculateAbilityMight(abilityBase);
            }

            abilitySum += sum;
            abilityCount ++;
        }

        // Integer average over the abilities that were rated. With no rated abilities abilitySum
        // stays 0, and the might returned below is 0.
        if(abilityCount > 0){
            abilitySum /= abilityCount;
        }

        //1000 is a multiplier here to account for our fractional steps.  /1000 afterwards corrects back to the original value.
        int v = IntPercentMod(statSum * abilitySum / 1000, ParseConstant("mt_norm", 100));

        // Example: statSum 5000 and average ability might 200 give 5000 × 200 / 1000 = 1000, and
        // 1000 at mt_norm 100 gives 1000.
        return v;
    }

    /// <summary>
    /// Returns 0 when the evolution or stat data is missing or the level is 0 or less. Otherwise
    /// the result is just the Strength stat on the character curve at that level.
    /// </summary>
    public static int CalculateCompanionMight(Companion companion, int overrideLevel = -1){
        EvolutionData evoData = BELNEZA.Client.GamedataManager.Instance.Gamedata.Evolution.FindByPK(companion.GetCharacterData().EvoLookup);

        if(evoData == null){
            return 0;
        }

        StatData sdata = BELNEZA.Client.GamedataManager.Instance.Gamedata.Stats.FindByPK(evoData.Stat);

        if(sdata == null){
            return 0;
        }

        if(overrideLevel == -1){
            overrideLevel = companion.Level;
        }

        if(overrideLevel <= 0){
            return 0;
        }

        StatInfo sini = sdata.GetInfo(StatDataType.Initiative);
        StatInfo shp = sdata.GetInfo(StatDataType.Health);
        StatInfo satk = sdata.GetInfo(StatDataType.Strength);
        StatInfo sdef = sdata.GetInfo(StatDataType.Defense);
        StatInfo sev = sdata.GetInfo(StatDataType.Evasion);
        StatInfo sluk = sdata.GetInfo(StatDataType.Luck);

        return CalculateCharacterStatGrowth(satk.Base, satk.Max, overrideLevel);
    }

    /// <summary>
    /// Calculates the might of an ability from the weighted might of its properties, its special value and its mana cost.
    /// Abilities with child weights average the might of their children by weight.
    /// </summary>
    public static int CalculateAbilityMight(Ability ability, AbilityController abilityController = null, bool noChildren = true){
        // Without a controller, the ability's prefab is loaded to read its properties. A missing
        // prefab gives 0.
        if(ability == null || ability.GetAbilityData() == null){
            return 0;
        }

        if(abilityController == null){
            GameObject prefab = AbilityController.LoadAbilityPrefab(ability.Id);

            if(prefab == null){
                return 0;
            }

            abilityController = prefab.GetComponent<AbilityController>();
        }
        
        AbilityData data = ability.GetAbilityData();

        int v = 0;
        int totalWeight = 0;

        // Each property with a MightID from 1 to N adds to bucket MightID − 1. MightID 0 goes into
        // a special pool that is added to every bucket. A MightID above the number of properties
        // is out of range for these arrays.
        int[] generalMight = new int[abilityController.PropertyControllers.Count];
        int[] generalWeight = new int[abilityController.PropertyControllers.Count];
        int specialMight = 0;

        for(int i = 0; i < abilityController.PropertyControllers.Count; i ++){
            PropertyController property = abilityController.PropertyControllers[i];

            if(property.GetPropertyData() == null){
                continue;
            }

            PropertyData propData = property.GetPropertyData();
            int output = CalculatePropertyMight(property, ability, abilityController);

            if(propData.MightID == 0){
                specialMight += IntPercentMod(output, propData.MightMod);
            }else{
                generalMight[propData.MightID - 1] += IntPercentMod(output, propData.MightMod);

                generalWeight[propData.MightID - 1] += propData.MightWeight;
                totalWeight += propData.MightWeight;
            }
        }

        int combinedMight = 0;
        // This is a weighted average. Example: buckets 100 at weight 60 and 200 at weight 40 with
        // no special give 60 + 80 = 140, and 140 × 100 / 100 = 140. A zero total weight makes v 0.
        for(int i = 0; i < generalMight.Length; i ++){
            int moddedMight = generalMight[i] + specialMight;
            int weight = generalWeight[i];

            combinedMight += IntPercentMod(moddedMight, weight);
        }

        v = totalWeight > 0 ? IntPercentDivision(combinedMight, totalWeight) : 0;

        // The special weight is added first, then the whole value is scaled by the mana-cost
        // weight. The mana constants fall back to 0, so a missing constant, or a cost outside
        // 0–10, makes v 0.
        v += GetSpecialWeight(data);
        v = IntPercentMod(v, GetManaWeight(data));

        // Children are rated only at the top level. Each child is called with noChildren false so
        // recursion stops after one step, and the key "this" stands for this ability's own value.
        // Example: "this" at 100 with weight 1 and a child at 200 with weight 3 give (100 + 600) /
        // 4 = 175.
        if(data.ChildAbilityWeights != null && data.ChildAbilityWeights.Count > 0 && noChildren){
            int childWeight = 0;
            int childMight = 0;

            foreach(GamedataKeyValueStringInteger gsi in data.ChildAbilityWeights){
                int raw = 0;
                string abilityID = gsi.Key;
                int weight = gsi.GetValue();

                if(gsi.Key == "this"){
                    raw = v;
                }else{
                    GameObject prefab = AbilityController.LoadAbilityPrefab(abilityID);
                    AbilityController controller = prefab.GetComponent<AbilityController>();

                    Ability childAbility = new Ability(){
                        Id = gsi.Key,
                        Level = ability.Level
                    };

                    raw = CalculateAbilityMight(childAbility, controller, false);
                }

                childWeight += weight;
                childMight += raw * weight;
            }

            v = childMight / childWeight;
        }

        return v;
    }

    public static int CalculatePropertyMight(PropertyController property, Ability ability, AbilityController abilityController, int overrideLevel = -1){
        // propertyBase is the magnitude of the property's growth at the given level, with a
        // neutral modifier and no boost.
        int propertyBase = Mathf.Abs(CalculateAbilityPowerGrowth(abilityController, ability, property, overrideLevel));
        int propertyPower = 0;

        PropertyData propertyData = property.GetPropertyData();

        if(propertyData == null){
            return 0;
        }

        // A property with zero chance adds no might. Otherwise the chance, as a fraction, is
        // raised to mt_abl_c_exp/100 and scaled back to a percent. Example: Chance 50 with
        // exponent 2.0 gives 25.
        if(propertyData.Chance == 0){
            return 0;
        }

        //Make this number an exponent so that Hit % has diminishing returns when making up a might value.
        int expDmgResist = (int) RoundToDecimalPlaces(Mathf.Pow( IntPercentToFloat(propertyData.Chance), IntPercentToFloat(ParseConstant("mt_abl_c_exp",100)) ) * 100, 3);

        //Default for infinite duration buffs because they can't be worse than an infinite buff  Will not work if/when we add infinite debuffs
        int duration = propertyData.Duration;

        // Infinite duration (−1) counts as 1 turn for power and attack boosts and 5 turns for
        // anything else.
        if(duration == -1){
            if(propertyData.TID == "pow_boost" || propertyData.TID == "att_boost"){
                duration = 1;
            }else{
                duration = 5;
            }
        }

        // Adaptive abilities use one fixed weight. Otherwise the property's target type decides,
        // and properties that use the ability's targets count as ADJACENT when the ability has
        // secondary targets. GetTargetWeight falls back to 0 and has no AOE entry.
        int targetFactor = 100;
        if(abilityController.UseAdaptiveTargetValues){
            targetFactor = ParseConstant("mt_abl_adaptive", 100);
        }else{
            GameplayCommon.TargetTypes targetType = property.UseAbilityTargets ? abilityController.AbilityTargetType : property.TargetType;

            if(abilityController.SecondaryTargets.Count > 0 && property.UseAbilityTargets){
                targetType = GameplayCommon.TargetTypes.ADJACENT;
            }


            targetFactor = GetTargetWeight(targetType);
        }

        switch(propertyData.PropertyType){
            case GameplayCommon.PropertyTypes.AILMENT:
                int ailmentValue = GetAilmentWeight(propertyData);

                // An instant ailment with no duration counts as one turn so its weight is not
                // multiplied by zero.
                if(property.Instant && duration == 0){
                    duration = 1;
                }

                propertyPower += IntPercentMod( IntPercentMod(ailmentValue * duration, expDmgResist), ParseConstant("mt_abl_ail_norm",100));
                
                // Ailments that change hp also add their base power, scaled by chance and the
                // damage-over-time normalizer.
                if(propertyData.TID == "hp"){
                    //Calculate a weight of damage per duration
                    propertyPower += IntPercentMod( IntPercentMod(propertyBase, expDmgResist), ParseConstant("mt_abl_dot_norm",100));
                }
                break;
            case GameplayCommon.PropertyTypes.BUFF:
            case GameplayCommon.PropertyTypes.DEBUFF:
                int buffValue = GetBuffWeight(propertyData);

                // Buff might is base power × duration × buff weight × chance, then scaled by
                // mt_abl_buff_dur and the buff normalizer. mt_abl_buff_dur falls back to 0, which
                // zeroes the result when it is absent.
                propertyPower = IntPercentMod( IntPercentMod( IntPercentMod( IntPercentMod( propertyBase * duration, buffValue ), expDmgResist ),ParseConstant("mt_abl_buff_dur",0)),ParseConstant("mt_abl_buf_norm",100));
                break;

            case GameplayCommon.PropertyTypes.CLEANSE:
                // The category cleanses "ailment", "buff" and "debuff" score one unit of
                // mt_abl_cleanse, "all" scores three, and any specific TID scores a quarter.
                switch(propertyData.TID){
                    case "ailment":
                    case "buff":
                    case "debuff":
                        propertyPower = ParseConstant("mt_abl_cleanse", 100);
                        break;
                    case "all":
                        propertyPower = 3 * ParseConstant("mt_abl_cleanse", 100);
                        break;
                    default:
                        propertyPower = IntPercentMod(25, ParseConstant("mt_abl_cleanse", 100));
                        break;
                }

                propertyPower = IntPercentMod(propertyPower, ParseConstant("mt_abl_sup_norm",100));
                
                break;

            case GameplayCommon.PropertyTypes.DAMAGE:	 
                int critValue = 0;

                propertyPower = IntPercentMod(propertyBase, expDmgResist);

                // CritDamage and CritRate act as percentages of the chance-scaled power, each
                // weighted by a constant that falls back to 0.
                critValue += IntPercentMod( IntPercentMod(propertyPower, propertyData.CritDamage), ParseConstant("mt_abl_crit_dmg", 0));
                critValue += IntPercentMod( IntPercentMod(propertyPower, propertyData.CritRate), ParseConstant("mt_abl_crit_rate", 0));

                propertyPower += critValue;
                propertyPower = IntPercentMod(propertyPower, ParseConstant("mt_abl_dmg_norm",100));
                break;

            case GameplayCommon.PropertyTypes.HEAL:
                int addMult = 1;

                // ADDMULT heals are multiplied by 10.
                if(propertyData.ModType == GameplayCommon.ModTypes.ADDMULT){
                    addMult = 10;
                }

                // A heal with a duration is first cut to the ability's first hit value percentage.
                if(propertyData.Duration > 0 && abilityController.HitValues != null && abilityController.HitValues.Count > 0){
                    propertyBase = IntPercentMod(propertyBase, abilityController.GetHitValue(0));
                }

                // Instant heals add their immediate amount. Every heal then adds an over-duration
                // amount scaled by mt_abl_dur, which falls back to 0.
                if(property.Instant){
                    propertyPower += IntPercentMod( IntPercentMod(propertyBase * addMult, ParseConstant("mt_abl_heal", 100)), ParseConstant("mt_abl_sup_norm",100) );
                }
                
                propertyPower += IntPercentMod(IntPercentMod( IntPercentMod( propertyBase * addMult * duration, ParseConstant("mt_abl_dur",0)), ParseConstant("mt_abl_heal", 100)), ParseConstant("mt_abl_sup_norm",100) );
                break;
            case GameplayCommon.PropertyTypes.SHIELD:
                propertyPower = IntPercentMod(IntPercentMod( propertyBase, ParseConstant("mt_abl_shield", 100)), ParseConstant("mt_abl_sup_norm",100) );
                break;
        }
        
        // The property's might is finally scaled by the target-count weight chosen above.
        return IntPercentMod(propertyPower, targetFactor);
    }
    
    /// <summary>
    /// Enemy ability might depends only on rarity. The level argument is not read, and unknown
    /// rarities use the common value.
    /// </summary>
    public static int CalculateEnemyAbilityMight(int level, int rarity){
        int val = 0;

        switch(rarity){
            case 2:
                val = ParseConstant("enemy_abl_unc_min", 125);
                break;
            case 3:
                val = ParseConstant("enemy_abl_rar_min", 150);
                break;
            case 4:
                val = ParseConstant("enemy_abl_epi_min", 200);
                break;
            case 5:
                val = ParseConstant("enemy_abl_leg_min", 300);
                break;
            default:
                val = ParseConstant("enemy_abl_com_min", 100);
                break;
        }

        return val;
    }

    /// <summary>
    /// Returns the battle's RecommendedLevel unchanged, or 0 for null data. The override list is
    /// not read.
    /// </summary>
    public static int CalculateRecommendedBattleMight(BattleData data, List<Character> overrideList = null){
        if(data != null){
            return data.RecommendedLevel;
        }

        return 0;
    }

    private static int GetSpecialWeight(AbilityData data){
        if(data == null){
            return 0;
        }

        // The SCARECROW and LION class types count SpecialAdd minus one, with a fallback of 100%.
        // Other classes count SpecialAdd in full but fall back to 0%.
        switch(data.Class){
            case GameplayCommon.ClassTypes.SCARECROW:
            case GameplayCommon.ClassTypes.LION:
                return IntPercentMod(data.SpecialAdd - 1, ParseConstant("mt_abl_spec", 100));
            default:
                return IntPercentMod(data.SpecialAdd, ParseConstant("mt_abl_spec", 0));
        }
    }

    private static int GetManaWeight(AbilityData adata){
        if(adata == null){
            return 0;
        }

        int manaCost = 0;

        // The mana cost is truncated to an int. Costs 0–10 each map to their own constant, and any
        // other cost gives 0.
        switch((int) adata.ManaCost){
            case 0:
                manaCost = ParseConstant("mt_mana_zero", 0);
                break;
            case 1:
                manaCost = ParseConstant("mt_mana_one", 0);
                break;
            case 2:
                manaCost = ParseConstant("mt_mana_two", 0);
                break;
            case 3:
                manaCost = ParseConstant("mt_mana_three", 0);
                break;
            case 4:
                manaCost = ParseConstant("mt_mana_four", 0);
                break;
            case 5:
                manaCost = ParseConstant("mt_mana_five", 0);
                break;
            case 6:
                manaCost = ParseConstant("mt_mana_six", 0);
                break;
            case 7:
                manaCost = ParseConstant("mt_mana_seven", 0);
                break;
            case 8:
                manaCost = ParseConstant("mt_mana_eight", 0);
                break;
            case 9:
                manaCost = ParseConstant("mt_mana_nine", 0);
                break;
            case 10:
                manaCost = ParseConstant("mt_mana_ten", 0);
                break;
        }

        return manaCost;
    }

    /// <summary>
    /// Every weight here falls back to 0, and types without a case, such as AOE, also give 0, which
    /// zeroes the property's might.
    /// </summary>
    private static int GetTargetWeight(GameplayCommon.TargetTypes ttype){
        switch(ttype){
            case GameplayCommon.TargetTypes.SINGLE:
                return ParseConstant("mt_abl_single", 0);
            case GameplayCommon.TargetTypes.DOUBLE:
                return ParseConstant("mt_abl_double", 0);
            case GameplayCommon.TargetTypes.TRIPLE:
                return ParseConstant("mt_abl_triple", 0);
            case GameplayCommon.TargetTypes.RANDOM:
                return ParseConstant("mt_abl_random", 0);
            case GameplayCommon.TargetTypes.ADJACENT:
                return ParseConstant("mt_abl_adjacent", 0);
        }

        return 0;
    }

    private static int GetAilmentWeight(PropertyData data){
        if(string.IsNullOrEmpty(data.Family)){
            return 0;
        }

        // Only the knockback, stun, sleep, blinded and overwhelmed family classes carry might
        // weight. Other families give 0.
        switch(data.GetFamilyData().FamilyClass){
            case "knockback":
                return ParseConstant("mt_abl_kb", 0);
            case "stun":
                return ParseConstant("mt_abl_stun", 0);
            case "sleep":
                return ParseConstant("mt_abl_sleep", 0);
            case "blinded":
                return ParseConstant("mt_abl_blind", 0);
            case "overwhelmed":
                return ParseConstant("mt_abl_overwhelmed", 0);
        }

        return 0;
    }

    private static int GetBuffWeight(PropertyData data){
        // Each stat buff has its own weight, defaulting to 100%, and TIDs not listed give 0.
        switch(data.TID){
            case "str":
                return ParseConstant("mt_abl_atk", 100);
            case "def":
                return ParseConstant("mt_abl_def", 100);
            case "eva":
                return ParseConstant("mt_abl_eva", 100);
            case "luck":
                return ParseConstant("mt_abl_luk", 100);
            case "init":
                return ParseConstant("mt_abl_init", 100);
            case "pow_boost":
                return ParseConstant("mt_abl_pow_boost", 100);
            case "att_boost":
                return ParseConstant("mt_abl_pow_mod", 100);
            case "special":
                return ParseConstant("mt_abl_spec", 100);
                
        }

        return 0;
    }

    public static string GetLocatorIDForOwner(string ownerID){
        // "player" maps to the friendly locator and any other owner, including null, to enemy.
        return "player" == ownerID ? "friendly" : "enemy";
    }

    public static string GetLocatorIDForTarget(string ownerID, GameplayCommon.FactionTypes faction){
        // The locator is chosen relative to the acting owner: friendly factions map to the owner's
        // own side and enemy factions to the other side. Unlisted factions default to "enemy".
        switch(faction){
            case GameplayCommon.FactionTypes.FRIENDLY:
            case GameplayCommon.FactionTypes.ALL:
            case GameplayCommon.FactionTypes.FRIENDLY_DEAD:
            case GameplayCommon.FactionTypes.ALL_DEAD:
                return ownerID == "player" ? "friendly" : "enemy";
            case GameplayCommon.FactionTypes.ENEMY:
            case GameplayCommon.FactionTypes.ENEMY_DEAD:
                return ownerID == "player" ? "enemy" : "friendly";
        }

        return "enemy";
    }

    /// <summary>
    /// Returns null outside battle. Otherwise the lookup is passed on to BattleManager.
    /// </summary>
    public static GameObject GetLocator(string locatorID, GameObject container){
        if(BattleManager.Instance == null){
            return null;
        }

        return BattleManager.Instance.GetLocator(locatorID, container);
    }

    #region Icons

    /// <summary>
    /// Loads the ability prefab and returns the first non-empty icon ID found, walking properties
    /// and then their icon lists in order. It returns an empty string when the prefab, controller
    /// or any icon is missing.
    /// </summary>
    public static string GetFirstFamilyID(Ability a){
        GameObject prefab = AbilityController.LoadAbilityPrefab(a.Id);

        if(prefab != null){
            AbilityController ac = prefab.GetComponent<AbilityController>();

            if(ac != null){
                if(ac.PropertyControllers != null && ac.PropertyControllers.Count > 0){
                    for(int i = 0; i < ac.PropertyControllers.Count; i ++){
                        if(ac.PropertyControllers[i] != null){
                            FamilyData data = ac.PropertyControllers[i].GetFamilyData();

                            if(data != null && data.Icon != null && data.Icon.Count > 0){
                                for(int j = 0; j < data.Icon.Count; j ++){
                                    if(!string.IsNullOrEmpty(data.Icon[j])){
                                        return  data.Icon[j];
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return string.Empty;
    }

    //Loads the icon of a property family under the parent, falling back to a placeholder icon
    public static GameObject CreatePropertyIcon(string family, Transform parent){
        // The icon is parented without keeping world position and placed first among its siblings.
        // If the family icon fails to load, a placeholder is tried, and null is returned when both
        // fail.
        GameObject icon = UIManager.LoadPrefab("PropertyIcons/" + family, true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);

        if(icon != null){
            icon.transform.SetParent(parent, false);
            icon.transform.SetAsFirstSibling();
        }else{
            icon = UIManager.LoadPrefab("PropertyIcons/" + "placeholder", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);

            if(icon != null){
                icon.transform.SetParent(parent, false);
                icon.transform.SetAsFirstSibling();
            }
        }

        return icon;
    }
    #endregion

    #region Coroutines

    //Waits until the distance between the target and source are greater than the threshold
    public static void WaitUntilNear(MonoBehaviour b, GameObject source, GameObject target, float threshold, Action callback){
        // Calls back once the two objects are within threshold distance of each other. With no
        // MonoBehaviour given, the proxy hosts the coroutine, which requires Initialize to have
        // run.
        if(b == null){
            b = GameplayUtilProxy.GetComponent<GameplayUtilityMonobehaviour>();
        }

        b.StartCoroutine(WaitUntilNearRoutine(source, target, threshold, callback));
    }

    //The actual method
    public static IEnumerator WaitUntilNearRoutine(GameObject source, GameObject target, float threshold, Action callback){
        // If either object is missing at the start, the callback runs at once rather than never.
        if(source == null || target == null){
            if(callback != null){
                callback();
            }

            yield break;
        }

        float dist = (target.transform.position - source.transform.position).magnitude;
        
        // The distance is checked once per frame. If either object is destroyed while waiting, the
        // loop ends and the callback still runs.
        while(dist > threshold){
            yield return null;

            if(source == null || target == null){
                break;
            }

            dist = (target.transform.position - source.transform.position).magnitude;
        }

        if(callback != null){
            callback();
        }
    }

    //Delays the output of an action by a specified time
    public static Coroutine Delay(MonoBehaviour b, float delay, Action callback){
        // Runs the callback after the delay in seconds. The returned Coroutine lets the caller
        // stop it on the same host; a null host falls back to the proxy.
        if(b == null){
            b = GameplayUtilProxy.GetComponent<GameplayUtilityMonobehaviour>();
        }

        return b.StartCoroutine(DelayRoutine(delay, callback));
    }

    public static IEnumerator DelayRoutine(float delay, Action callback){
        yield return new WaitForSeconds(delay);

        if(callback != null){
            callback();
        }
    }

    /// <summary>
    /// Overload that takes a prepared WaitForSeconds, so callers can reuse one instance rather than
    /// allocating a new one each time.
    /// </summary>
    public static Coroutine Delay(MonoBehaviour b, WaitForSeconds wait, Action callback){
        if(b == null){
            b = GameplayUtilProxy.GetComponent<GameplayUtilityMonobehaviour>();
        }

        return b.StartCoroutine(DelayRoutine(wait, callback));
    }

    public static IEnumerator DelayRoutine(WaitForSeconds wait, Action callback){
        yield return wait;

        if(callback != null){
            callback();
        }
    }
    #endregion

    #region Targeting

    /// <summary>
    /// True for properties that change initiative or belong to the haste or slow family. Data must
    /// not be null.
    /// </summary>
    public static bool CheckFamilyForTurnShuffle(PropertyData data){
        if(data.TID == "init" || data.Family == "haste" || data.Family == "slow"){
            return true;
        }

        return false;
    }

    #endregion

    #region Targeting
    /// <summary>
    /// −1 is read as index 0. A null or empty list returns the given default, and an index past the
    /// end returns the last element. Example: list [a, b, c] with index 5 gives c. Indexes below −1
    /// are not handled.
    /// </summary>
    public static T ValueFromListByIndex<T>(int evo, List<T> dataList, T value = default (T)) { 
        // Initialize to default value and check null            
        // Handle for -1 for trialShift
        if(evo == -1)
            evo = 0;

        // Handle Array being bigger than retrieved number
        if(dataList == null || dataList.Count < 1)
            return value;

        // Set the value and make sure it's not bigger than max array size
        if(evo + 1 > dataList.Count)
            value = dataList[dataList.Count - 1];
        else
            value =  dataList[evo];

        return value;
    }
    #endregion

    #region String

    /// <summary>
    /// Joins items with ", ". While the text built so far is empty, the next item is added with no
    /// separator. The list must not be null.
    /// </summary>
    public static string Stringify<T>(List<T> list){
        string o = string.Empty;

        foreach(T t in list){
            if(string.IsNullOrEmpty(o)){
                o += t.ToString();

                continue;
            }

            o += ", " + t.ToString();
        }

        return o;
    }
    #endregion

    #region Constants

    /// <summary>
    /// Returns the parsed integer, or defaultValue when the text does not parse.
    /// </summary>
    public static int Parse(string input, int defaultValue = 100){
        int output;
        if(int.TryParse(input, out output)){
            return output;
        }

        return defaultValue;
    }
    /// <summary>
    /// A missing constant returns defaultValue. A constant that exists but does not parse leaves
    /// output at 0, since TryParse sets it so, and that 0 is returned. With avoidZero, any 0 result
    /// is replaced by defaultValue instead.
    /// </summary>
    public static int ParseConstant(string constantLookupID, int defaultValue = 100, bool avoidZero = false){
        if(BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.FindByPK(constantLookupID) == null){
            return defaultValue;
        }

        string val = BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.FindByPK(constantLookupID).Value;
        int output = 100;

        if(int.TryParse(val, out output)){

        }

        if(avoidZero && output == 0){
            return defaultValue;
        }

        return output;
    }

    #endregion

    #region Characters

    /// <summary>
    /// DAMAGE is live and signed, and PREVIEW is live but shown as a magnitude. BASE uses initial
    /// attributes without boosts or weaknesses. BOOK uses Character data, without boosts or target
    /// reductions.
    /// </summary>
    public enum PropertyValueType{
        DAMAGE,
        PREVIEW,
        BASE,
        BOOK
    }

    /// <summary>
    /// Evolution level 0 uses the base model ID. Level n above 0 appends "_evo" with n + 1, so
    /// level 1 gives "_evo2". A forcedLevel of 0 or more overrides the character's evolution level.
    /// </summary>
    public static string GetEvoModel(Character character, int forcedLevel = -1){
        EvolutionData evodata = character.GetEvolutionData();
        CharacterData data = character.GetCharacterData();
	    int evoLvl = forcedLevel >= 0 ? forcedLevel : (int) evodata.Level;
        string evoStr = string.Empty;

        if(evoLvl > 0){
            evoStr = "_evo" + (evoLvl + 1).ToString();
        }

        return data.ModelID + evoStr;
    }

    public static void LoadCharacterModelAsync(Character character, int forcedLevel = -1, Action<GameObject> callback = null){
        EvolutionData evodata = character.GetEvolutionData();
        CharacterData charData = character.GetCharacterData();
        int evoLvl = forcedLevel >= 0 ? forcedLevel : (int) evodata.Level;
        string evoStr = string.Empty;

        if(evoLvl > 0){
            evoStr = "_evo" + (evoLvl + 1).ToString();
        }

        // The evolved prefab is requested first. If it comes back null, the base model is loaded
        // into permanent storage instead. The callback receives whichever loaded, or null.
        BELNEZA.AssetManager.Instance.LoadAsset("characters_bundle/" + charData.ModelID + evoStr + ".prefab", (obj) =>{
            if(obj == null){
                BELNEZA.AssetManager.Instance.LoadAsset("characters_bundle/" + charData.ModelID + ".prefab", (fallbackObj) => {
                    GameObject go = fallbackObj as GameObject;

                    if(callback != null){
                        callback(go);
                    }

                }, BELNEZA.AssetManager.AssetStorage.PERMANENT);
            }else{
                GameObject go = obj as GameObject;

                if(callback != null){
                    callback(go);
                }
            }

        }, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
    }

    /// <summary>
    /// Synchronous version of the async loader. It tries the evolved prefab and falls back to the
    /// base model, using temporary storage for both.
    /// </summary>
    public static GameObject LoadCharacterModel(Character character, int forcedLevel = -1){
        EvolutionData evodata = character.GetEvolutionData();
        GameObject model = null;
	    int evoLvl = forcedLevel >= 0 ? forcedLevel : (int) evodata.Level;

        bool evoExists = false;

        if(evoLvl > 0){
            string evoStr = "_evo" + (evoLvl + 1).ToString();
            model = BELNEZA.AssetManager.Instance.LoadAsset("characters_bundle/" + character.GetCharacterData().ModelID + evoStr + ".prefab", BELNEZA.AssetManager.AssetStorage.TEMPORARY) as GameObject;
            evoExists = model != null; 
        }

        if(!evoExists){
            model = BELNEZA.AssetManager.Instance.LoadAsset("characters_bundle/" + character.GetCharacterData().ModelID + ".prefab", BELNEZA.AssetManager.AssetStorage.TEMPORARY) as GameObject;
        }

        return model;
    }

    #endregion

    #region Revive
    /// <summary>
    /// True when at least one actor of this owner can be revived, using the same rules as
    /// GetReviveableActors.
    /// </summary>
    public static bool CanRevive(string ownerID){
        return GetReviveableActors(ownerID).Count > 0;
    }

    public static List<ActorController> GetReviveableActors(string ownerID){
        List<ActorController> deadList = new List<ActorController>();

        if(BattleManager.Instance == null || BattleManager.Instance.Factory == null){
            return deadList;
        }

        // Both the active pool and the inactive list are scanned. Non-player actors count only
        // from the current wave, while player actors count from any wave. Each actor listed must
        // match the owner and be dead.
        foreach(ActorController actor in BattleManager.Instance.Factory.ActorPool){
            //Only list if most recently defeated inn active battle

            if(actor.WaveIndex != BattleManager.Instance.CurrentWaveIndex && actor.OwnerID != "player"){
                continue;
            }
        
            if(actor.OwnerID != ownerID){
                continue;
            }

            if(!actor.Dead){
                continue;
            }

            deadList.Add(actor);
        }

        foreach(ActorController actor in BattleManager.Instance.Factory.Inactive){
            //Only list if most recently defeated inn active battle
            if(actor.WaveIndex != BattleManager.Instance.CurrentWaveIndex && actor.OwnerID != "player"){
                continue;
            }

            if(actor.OwnerID != ownerID){
                continue;
            }

            if(!actor.Dead){
                continue;
            }

            deadList.Add(actor);
        }

        return deadList;
    }
    
    /// <summary>
    /// Null entries are skipped, so the result can be shorter than the input.
    /// </summary>
    public static List<GameObject> ActorListToGameObjectList(List<ActorController> actors){
        List<GameObject> objs = new List<GameObject>();

        for(int i = 0; i < actors.Count; i ++){
            ActorController actor = actors[i];
            if(actor == null){
                continue;
            }

            objs.Add(actor.gameObject);
        }

        return objs;
    }
    #endregion

    #region Cinematic Stuff

    /// <summary>
    /// Any owner other than "player", null included, maps to "player".
    /// </summary>
    public static string GetInverseOwner(string ownerID){
        if(ownerID == "player"){
            return "opponent";
        }else{
            return "player";
        }
    }

    /// <summary>
    /// Any owner other than "player" is treated as the opponent.
    /// </summary>
    public static SuperCamCommon.PlayerTypes OwnerToSuperCamPlayerType(string ownerID){
        if(ownerID == "player"){
            return SuperCamCommon.PlayerTypes.PLAYER;
        }else{
            return SuperCamCommon.PlayerTypes.OPPONENT;
        }
    }
    /// <summary>
    /// Fixed default ability IDs for five character keys. Any other key gives an empty string.
    /// </summary>
    public static string GetDefaultAbility(string character){
        switch(character){
            case "lion":
                return "lion_courageousclaw";
            case "ophelia":
                return "ophelia_backalleyblades";
            case "tinman":
                return "tinman_chop";
            case "scarecrow":
                return "scarecrow_spellblast";
            case "jack":
                return "jack_vinewhip";
        }

        return string.Empty;
    }


    /// <summary>
    /// The ability itself must not be null. A missing AbilityBase or missing data gives NONE.
    /// </summary>
    public static GameplayCommon.ElementTypes GetAbilityElementType(AbilityController ability){
        if(ability.AbilityBase != null){
            AbilityData data = ability.AbilityBase.GetAbilityData();

            if(data != null){
                return data.ElementType;
            }
        }

        return GameplayCommon.ElementTypes.NONE;
    }

    public static GameplayCommon.ClassTypes GetAbilityClassType(AbilityController ability){
        if(ability.AbilityBase != null){
            AbilityData data = ability.AbilityBase.GetAbilityData();

            if(data != null){
                return data.Class;
            }
        }

        return GameplayCommon.ClassTypes.NONE;
    }

    public static GameplayCommon.AffinityTypes GetAbilityAffinityType(AbilityController ability){
        if(ability.AbilityBase != null){
            AbilityData data = ability.AbilityBase.GetAbilityData();

            if(data != null){
                return data.AffinityType;
            }
        }

        return GameplayCommon.AffinityTypes.NONE;
    }

    /// <summary>
    /// Averages the positions of the non-null actors. An empty list, or one with only nulls, gives
    /// the zero vector.
    /// </summary>
    public static Vector3 GetAveragePosition(List<ActorController> targets){
        Vector3 average = Vector3.zero;

        if(targets == null || targets.Count == 0){
            return average;
        }

        int tacount = 0;

        for(int i = 0; i < targets.Count; i ++){
            ActorController ac = targets[i];

            if(ac == null){
                continue;
            }

            tacount ++;

            average += ac.gameObject.transform.position;
        }

        if(tacount == 0){
            return average;
        }

        average /= (float) tacount;

        return average;
    }

    public static Vector3 GetPositionDelta(ActorController a, ActorController b){
        if(a == null || b == null){
            return Vector3.zero;
        }

        return GetPositionDelta(a.transform.position, b.transform.position);
    }

    /// <summary>
    /// Vector from a to b.
    /// </summary>
    public static Vector3 GetPositionDelta(Vector3 a, Vector3 b){
        return b - a;
    }
    
    /// <summary>
    /// Moves from start toward end by the curve's value at time. A value of 0 gives start and 1
    /// gives end, and curve values outside 0..1 overshoot. Example: 0.5 between (0,0,0) and (4,0,0)
    /// gives (2,0,0).
    /// </summary>
    public static Vector3 GetMoveFromCurve(Vector3 start, Vector3 end, float time, AnimationCurve curve){
        float curveVal = curve.Evaluate(time);
        Vector3 tDelta = GetPositionDelta(start, end) * curveVal;

        Vector3 output = start;
        output.x = tDelta.x + start.x;
        output.y = tDelta.y + start.y;
        output.z = tDelta.z + start.z;
        
        return output;
    }

    public static Vector3 GetMoveFromFrame(ActorController current, ActorController target, float time, ref Vector3 velocity){
        if(current == null || target == null){
            return Vector3.zero;
        }

        return GetMoveFromFrame(current.transform.position, target.transform.position, time, ref velocity);
    }

    /// <summary>
    /// Wraps SmoothDamp. velocity must be kept by the caller between frames, and time is the
    /// smoothing time, not elapsed time.
    /// </summary>
    public static Vector3 GetMoveFromFrame(Vector3 current, Vector3 target, float time, ref Vector3 velocity){
        Vector3 output = Vector3.SmoothDamp(current, target, ref velocity, time);

        return output;
    }

    /// <summary>
    /// An empty target list averages to the zero vector, so the result is the distance to the world
    /// origin.
    /// </summary>
    public static float GetPositionDistanceAverage(ActorController a, List<ActorController> b){
        if(a == null){
            return 0.0f;
        }

        Vector3 average = GetAveragePosition(b);

        return GetPositionDistance(a.transform.position, average);
    }

    public static float GetPositionDistance(ActorController a, ActorController b){
        if(a == null || b == null){
            return 0.0f;
        }

        return GetPositionDistance(a.transform.position, b.transform.position);
    }

    public static float GetPositionDistance(Vector3 a, Vector3 b){
        return GetPositionDelta(a, b).magnitude;
    }
    
    //Gets a vector representing normalized direction, used to determine attacker attack curve t eveluation against previous position
    public static Vector3 GetTargetDirection(ActorController a, ActorController b){
        if(a == null || b == null){
            return Vector3.zero;
        }

        return GetTargetDirection(a.transform.position, b.transform.position);
    }

    //Gets a vector representing normalized direction, used to determine attacker attack curve t eveluation against previous position
    public static Vector3 GetTargetDirection(Vector3 a, Vector3 b){
        // Normalizes the vector from a to b. If the two points coincide, the zero vector is
        // returned instead of dividing by zero.
        Vector3 v3 = Vector3.zero;
        Vector3 delta = GetPositionDelta(a, b);

        //Return normalized direction if non-zero, otherwise zero
        if(delta.magnitude < float.Epsilon){
            return v3;
        }

        v3 = delta / delta.magnitude;

        return v3;
    }


    /// <summary>
    /// Sorts by screen side. LEFT_TO_RIGHT orders player positions 1, 0, 2 and opponent positions
    /// 2, 0, 1, and RIGHT_TO_LEFT reverses both. Positions outside 0–2 get key −1 and come first.
    /// The sort is stable and returns a new list; the default case returns the same list instance.
    /// </summary>
    public static List<ActorController> ReorderTargets(List<ActorController> targets, GameplayCommon.TargetOrder order){
        switch(order){
            case GameplayCommon.TargetOrder.LEFT_TO_RIGHT:
                targets = (from t in targets
                          orderby t.OwnerID == "player" ? 
                              t.PositionIndex == 0 
                              ? 1 : 
                                t.PositionIndex == 1 
                                ? 0 : 
                                  t.PositionIndex == 2 
                                  ? 2 : -1 
                          :   
                              t.PositionIndex == 0 
                              ? 1 : 
                                t.PositionIndex == 1 
                                ? 2 : 
                                  t.PositionIndex == 2 
                                  ? 0 : -1
                          select t).ToList();
                break;
            case GameplayCommon.TargetOrder.RIGHT_TO_LEFT:
                targets = (from t in targets
                          orderby t.OwnerID == "player" ? 
                              t.PositionIndex == 0 
                              ? 1 : 
                                t.PositionIndex == 1 
                                ? 2 : 
                                  t.PositionIndex == 2 
                                  ? 0 : -1
                          :   
                              t.PositionIndex == 0 
                              ? 1 : 
                                t.PositionIndex == 1 
                                ? 0 : 
                                  t.PositionIndex == 2 
                                  ? 2 : -1 
                          select t).ToList();
                break;
            default:
                break;
        }

        return targets;
    }

    #endregion
    #endregion
}
