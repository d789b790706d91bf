/*
 * Holds one computed effect on a target: its result value, hit flags, and the actors and turns
 * involved. The attribute constructor takes a fixed amount, while the property constructor rolls
 * the proc, checks stacking and, for damage and hp ailments, adds critical, affinity and elemental
 * bonuses to the base. Activate then hands the record to the target's PropertiesControl, and
 * IsActive reports whether its effect is still in play. Only fields marked JsonProperty are
 * serialized, under short keys; actor and controller references and intermediate outputs are
 * ignored.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;

public class OutputData
{

    [Newtonsoft.Json.JsonProperty(PropertyName = "aID")]
    public string ActionID;
    [Newtonsoft.Json.JsonIgnore]
    public int BaseOutput;
    [Newtonsoft.Json.JsonIgnore]
    public int AffinityOutput;
    [Newtonsoft.Json.JsonIgnore]
    public int CriticalOutput;
    [Newtonsoft.Json.JsonIgnore]
    public int ElementalOutput;

    [Newtonsoft.Json.JsonIgnore]
    public bool Dodged;

    [Newtonsoft.Json.JsonProperty(PropertyName = "success")]
    public bool SuccessfulHit;
    [Newtonsoft.Json.JsonIgnore]
    public bool CriticalHit;
    [Newtonsoft.Json.JsonIgnore]
    public bool Resisted;
    [Newtonsoft.Json.JsonIgnore]
    public bool Nullified;
    [Newtonsoft.Json.JsonIgnore]
    public bool Drained;


    [Newtonsoft.Json.JsonProperty(PropertyName = "battleTurn")]
    public int TurnConstructed;

    [Newtonsoft.Json.JsonProperty(PropertyName = "attr")]
    public string AttributeID;
    [Newtonsoft.Json.JsonProperty(PropertyName = "prop")]
    public string PropertyID;
    [Newtonsoft.Json.JsonProperty(PropertyName = "abil")]
    public string AbilityID;

    [Newtonsoft.Json.JsonProperty(PropertyName = "srcUid")]
    public int SourceUID;
    [Newtonsoft.Json.JsonProperty(PropertyName = "tarUid")]
    public int TargetUID;

    [Newtonsoft.Json.JsonIgnore]
    public bool Activated;
    [Newtonsoft.Json.JsonIgnore]
    public PropertyController Controller;
    [Newtonsoft.Json.JsonIgnore]
    public PropertyData Data;
    [Newtonsoft.Json.JsonIgnore]
    public PropertyController.ElementOutputTypes ElementOutputType;
    [Newtonsoft.Json.JsonIgnore]
    public ActorController Source;
    [Newtonsoft.Json.JsonIgnore]
    public ActorController Target;

    [Newtonsoft.Json.JsonProperty(PropertyName = "srcTurn")]
    public int SourceTurnConstructed;
    [Newtonsoft.Json.JsonProperty(PropertyName = "trgTurn")]
    public int TargetTurnConstructed;

    [Newtonsoft.Json.JsonIgnore]
    public int TotalApplied;
    [Newtonsoft.Json.JsonProperty(PropertyName = "outValue")]
    public int OutputValue;

    [Newtonsoft.Json.JsonIgnore]
    public int HitValue = 100;

    #region NON_SERIALIZED
    [Newtonsoft.Json.JsonIgnore]
    public Dictionary<string, float> PassiveModifiers = new Dictionary<string, float>();

    [Newtonsoft.Json.JsonIgnore]
    public ActorController.ActorStates StateWhenActivated = ActorController.ActorStates.IDLE;
    
    #endregion


    /// <summary>
    /// Leaves every field at its default.
    /// </summary>
    public OutputData()
    { }

    /// <summary>
    /// Builds a direct attribute change with OutputValue equal to amount and PropertyID and
    /// AbilityID set to "none". With a null source or target it returns at once and every field
    /// keeps its default, including SuccessfulHit false.
    /// </summary>
    public OutputData(string attribute, int amount, string aid, ActorController source, ActorController target)
    {
        if (source == null || target == null)
            return;

        AttributeID = attribute;
        BaseOutput = amount;
        OutputValue = amount;

        TurnConstructed = BattleManager.Instance.TurnCount;
        SourceTurnConstructed = source.TurnCount;
        TargetTurnConstructed = target.TurnCount;

        Source = source;
        Target = target;
        SuccessfulHit = true;

        PropertyID = "none";
        SourceUID = (int)source.UniqueGameID;
        TargetUID = (int)target.UniqueGameID;
        ActionID = aid;
        AbilityID = "none";
    }

    /// <summary>
    /// Passes an empty action ID, so GroupID for such a record is empty.
    /// </summary>
    public OutputData(PropertyController controller, ActorController source, ActorController target, int hitValue = 100,  bool forceSuccessfulHit = false)
        : this(string.Empty, controller, source, target, hitValue, forceSuccessfulHit)
    {
    }

    public OutputData(string aid, PropertyController controller, ActorController source, ActorController target, int hitValue = 100, bool forceSuccessfulHit = false)
    {

        // Returning here leaves every field at its default, so Activate and IsActive do nothing
        // for such a record.
        if (controller == null || controller.GetPropertyData() == null || source == null || target == null)
        {
            return;
        }

        TurnConstructed = BattleManager.Instance.TurnCount;
        SourceTurnConstructed = source.TurnCount;
        TargetTurnConstructed = target.TurnCount;

        Controller = controller;
        Data = controller.GetPropertyData();
        AttributeID = Data.Attribute;

        Source = source;
        Target = target;

        // A forced hit succeeds even when the proc check fails.
        SuccessfulHit = GameplayUtility.CheckPropertyProc(target, this) || forceSuccessfulHit;

        PropertyID = controller.ID;
        SourceUID = (int)source.UniqueGameID;
        TargetUID = (int)target.UniqueGameID;
        ActionID = aid;

        if (controller.Ability != null)
            AbilityID = controller.Ability.AbilityBase.Id;
        else
            AbilityID = "none";

        // not successful
        // or not instant and not forced
        if (!SuccessfulHit || (!controller.Instant && !forceSuccessfulHit))
        {
            // While LoadingPrevGameData is set the activation counter is left unchanged. A
            // non-instant property also returns here with BaseOutput and OutputValue still 0.
            if (!BattleManager.LoadingPrevGameData)
                Controller.ActivationCount++;

            return;
        }

        int stackCount = Target.PropertiesControl.CountById(Data.ID);
        // The limit counts as hit only when the target already holds more than Stack copies: with
        // Stack 2, two existing copies still pass and three are rejected.
        bool stackLimitHit = stackCount > Data.Stack;

        // stack limit maxed
        // not forced
        if (stackLimitHit && !forceSuccessfulHit)
        {
            if (!BattleManager.LoadingPrevGameData)
                Controller.ActivationCount++;

            return;
        }

        if (Data == null)
            return;

        // consumables take precedence over property type pcnts.
        if (!controller.UseAbilityHitValues)
        {
            // Unless the controller uses the ability's hit values, the property data's HitValue
            // replaces the hitValue argument.
            hitValue = (int)Data.HitValue;
        }

        switch (Data.PropertyType)
        {
            case GameplayCommon.PropertyTypes.CLEANSE:
                // A cleanse computes no output, so OutputValue stays 0.
                GameplayUtility.CleansePropertiesByTypes(target, this);
                break;
            // REVIVE shares the default path and gets its BaseOutput from CalculateInitialMod.
            case GameplayCommon.PropertyTypes.REVIVE:
            default:
                BaseOutput = GameplayUtility.CalculateInitialMod(source, target, this, hitValue);

                if (Data.PropertyType == GameplayCommon.PropertyTypes.DAMAGE ||
                    (Data.PropertyType == GameplayCommon.PropertyTypes.AILMENT && Data.TID == "hp"))
                {
                    // no output counts as dodged
                    if (BaseOutput == 0)
                    {
                        Dodged = true;
                    }
                    else
                    {
                        #region CRITICALS
                        // Calculate criticals and their bonuses
                        if(GameplayUtility.CheckCriticalHit(source, target, this, source.ForceCrit))
                        {
                            target.OnCritted();
                            CriticalHit = true;
                            CriticalOutput = GameplayUtility.CalculateCriticalHitBonus(target, this);
                        }
                        #endregion

                        #region AFFINITIES
                        // Calculate affinities and their bonuses
                        AffinityOutput = GameplayUtility.CalculateAffinityBonus(source, target, this);
                        #endregion

                        #region ELEMENTALS
                        // calculate element mods (Elements)
                        ElementalOutput = GameplayUtility.ProcessElementalBonus(source, target, this);
                        #endregion
                    }
                }
                break;
        }
        // For example a base of 100 with affinity 20, critical 50 and elemental 0 gives 170; a
        // dodge leaves the three bonuses at 0, so the total equals the base of 0.
        OutputValue = BaseOutput + AffinityOutput + CriticalOutput + ElementalOutput;
    }


    #region PROPERTIES
    /// <summary>
    /// Derived from ActionID on first read and cached in _gid; an empty result is recomputed on the
    /// next read, and a later change to ActionID is not reflected once a value is cached.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string GroupID
    {
        get
        {
            if (string.IsNullOrEmpty(ActionID))
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(_gid))
            {
                _gid = OutputManagerUtility.FormatGroupIDFromActionID(ActionID);
            }
            return _gid;

        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public string ID
    {
        get
        {
            if (Controller != null)
                return Controller.ID;

            return null;
        }
    }

    private string _gid;
    #endregion

    #region METHODS
    /// <summary>
    /// Needs a target with a PropertiesControl and a controller; it then records the source's
    /// state, sets Activated and passes the record to AddProperty.
    /// </summary>
    public void Activate()
    {
        if (Target == null || Target.PropertiesControl == null)
        {
            return;
        }

        if (Controller == null)
        {
            return;
        }

        if (Source != null)
        {
            StateWhenActivated = Source.ActorState;
        }

        Activated = true;
        // Controller.Ability may be null, as the constructor allows; the source actor is used then.
        Target.PropertiesControl.AddProperty(this, Controller, Controller.Ability != null ? Controller.Ability.Actor : Source);
    }

    /// <summary>
    /// Marks the record activated and records the source's state without calling AddProperty.
    /// </summary>
    public void ActivatedExternally()
    {
        Activated = true;
        if (Source != null)
        {
            StateWhenActivated = Source.ActorState;
        }
    }
    #endregion

    public override string ToString()
    {
        return $"[OutputData: Source={Source}, Target={Target}, GroupID={GroupID}, Attribute={AttributeID}, Property={PropertyID}, Ability={AbilityID}, OutputValue={OutputValue}, TotalApplied={TotalApplied}]";
    }

    /// <summary>
    /// An activated record is active while the target lists Data.ID among its active IDs; otherwise
    /// a duration of -1 or at least 1 makes it active exactly when the hit succeeded, and any other
    /// duration means inactive.
    /// </summary>
    public bool IsActive()
    {
        if (Source == null) {return false;}
        if (Data == null) {return false;}
        if (Target == null) {return false;}



        if (Activated)
        {
            return Target.PropertiesControl.GetActiveIDs().Contains(Data.ID);
        }
        if (Data.Duration == -1 || Data.Duration >= 1)
        {
            return SuccessfulHit;
        }
        return false;
    }

}
