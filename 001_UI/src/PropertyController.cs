/*
 * Holds the authored configuration and runtime state of one property owned by an ability. Init
 * binds the activation and deactivation triggers and the ECFX groups. When a trigger fires,
 * OnTriggered resolves target actors through GetPayloadTargets. It then either has OutputManager
 * ready and activate an output action for each target, or removes the property from each target.
 * Activate and Deactivate apply or undo the effect on a target and post ACTIVATED or DEACTIVATED
 * events to registered listeners. They also update _lastTargets and the event history that the
 * IConditional queries read. DependencyGroup decides whether earlier outputs satisfy a group's
 * requirements.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone;
using TMPro;
using BridaRio;
using static BridaRio.Variables;
using System.Text;

using GfxType = GameplayCommon.GfxType;
using FactionTypes = GameplayCommon.FactionTypes;
using DeactivationTypes = GameplayCommon.DeactivationTypes;
using IntensityTypes = GameplayCommon.IntensityTypes;
using LocationTypes = GameplayCommon.LocationTypes;
using TargetTypes = GameplayCommon.TargetTypes;
using TransferTypes = GameplayCommon.TransferTypes;

using System;
using BELNEZA.Client;
using BELNEZA.Client.Model;

/// <summary>
/// Serializable so Unity stores the editor-set public fields; the private fields are runtime state
/// filled by Init, Activate, Deactivate and Post.
/// </summary>
[System.Serializable]
public class PropertyController : ITriggerListener, IRenderable, IConditional, IOutputActivator
{
    public bool EditorDependenciesSettingsCollapsed;
    public bool EditorTriggersSettingsCollapsed;
    public bool EditorGameplaySettingsCollapsed;
    public bool EditorAnimationSettingsCollapsed;
    public bool EditorECFXSettingsCollapsed;
    private AbilityEditorConfig _editorConfig;
    public string ID;
    public GameplayCommon.TargetTypes TargetType;
    public GameplayCommon.LocationTypes LocationType;
    /// <summary>
    /// OnTriggered activates only when the firing trigger is in this list; a trigger from any other
    /// list, including DeactivationTriggers, removes the property from its targets instead.
    /// </summary>
    public System.Collections.Generic.List<Trigger> ActivationTriggers = new System.Collections.Generic.List<Trigger>();
    public System.Collections.Generic.List<Trigger> DeactivationTriggers = new System.Collections.Generic.List<Trigger>();
    public GameplayCommon.FactionTypes FactionType = GameplayCommon.FactionTypes.ENEMY;
    public GameplayCommon.IntensityTypes AttackForceType = GameplayCommon.IntensityTypes.HEAVY;
    /// <summary>
    /// Read by CanShowOutput together with the property data's Duration.
    /// </summary>
    public bool Instant = true;
    public bool FreezeCharacterAnim;
    public bool Recurring = false;
    public bool NegateOnComplete;
    public bool DelayedActivation;
    public bool ResetPrevious;
    public bool SelfCastOnly;
    public bool Interruptible;
    /// <summary>
    /// Read by GetPayloadTargets only when UseAbilityTargets is false.
    /// </summary>
    public bool UseInitiatorAsTarget;
    /// <summary>
    /// When set, GetPayloadTargets ignores the event entirely and takes targets from the nearest
    /// actor above Parent.
    /// </summary>
    public bool UseSourceAsTargetBase;
    public bool GetModFromAnotherProperty;
    public bool Callout;
    public bool ForceDisplayPower;
    public GameObject ActivateMove;
    public bool ActivateFXInheritPropertyTargets = true;
    public bool PersistentFXInheritPropertyTargets = true;
    public bool DeactivateFXInheritPropertyTargets = true;
    /// <summary>
    /// Checked first in GetPayloadTargets; for ACTOR-category events this setting yields an empty
    /// target list.
    /// </summary>
    public bool UseAbilityTargets = true;
    public bool UseAbilityHitValues = true;
    public GameplayCommon.TargetTypes DeactivateFXTarget;
    public bool PlayDeactivateECFXOnDeactivate = true;
    /// <summary>
    /// Event types listed here make IsInterruptibleBy return true.
    /// </summary>
    public System.Collections.Generic.List<PropertyInterrupt> Interrupts = new System.Collections.Generic.List<PropertyInterrupt>();
    public System.Collections.Generic.List<ECFXController> ActivationECFXActions = new System.Collections.Generic.List<ECFXController>();
    public System.Collections.Generic.List<ECFXController> DeactivationECFXActions = new System.Collections.Generic.List<ECFXController>();
    public GameplayCommon.FactionTypes DeactivateFXFaction = GameplayCommon.FactionTypes.ENEMY;
    /// <summary>
    /// Added to the parent's animation control on every Activate and removed on Deactivate.
    /// </summary>
    public System.Collections.Generic.List<ActorAnimationControl.AnimOverrideSpec> AnimOverrides = new System.Collections.Generic.List<ActorAnimationControl.AnimOverrideSpec>();
    /// <summary>
    /// Incremented on every Activate call, including ones with null output, and embedded in
    /// GetOutputActionID so each activation produces a different action ID.
    /// </summary>
    public int ActivationCount;
    /// <summary>
    /// Filtered by GetValidDependencies; the groups that pass can be handed to
    /// DependencyGroup.CanOverwrite.
    /// </summary>
    public System.Collections.Generic.List<DependencyGroup> DependencyGroups = new System.Collections.Generic.List<DependencyGroup>();

    /// <summary>
    /// Receives listeners through RegisterForEvents and is invoked by Post(PropertyEventArgs).
    /// </summary>
    private event System.Action<PropertyEventArgs> _onPropertyEvent;

    /// <summary>
    /// Guards Init and UnInit so each runs once per cycle; InitFromSim does not set it.
    /// </summary>
    bool _initialized;
    private AbilityController _parent;
    /// <summary>
    /// Set by both Activate and ReApply to the most recent output they received.
    /// </summary>
    private OutputData _lastOutputInfo;
    private bool _activatedSincePrewarm;
    private bool DebugMe;
    public float LastModMultiplier;
    public int LastModSign;

    public OutputData LastOutputInfo {get{return _lastOutputInfo;}}
    public bool Collapsed {get; set;}
    public string DisplayName {get{return ID;}}

    public AbilityController Ability { get; private set; }
    /// <summary>
    /// The owning AbilityController seen as IConditional; null until Init or InitFromSim runs.
    /// </summary>
    public IConditional Parent
    {
        get
        {
            return _parent;
        }
    }
    public GameplayCommon.CoreTypes CoreType
    {
        get
        {
            return GameplayCommon.CoreTypes.PROPERTY;
        }
    }



    /// <summary>
    /// Callout sprite name to sprite id, filled lazily by GetCalloutText the first time it runs
    /// with an empty cache.
    /// </summary>
    Dictionary<string, int> _iconsIndex = new Dictionary<string, int>();
    /// <summary>
    /// Callout values with special meaning: "hide" suppresses the callout, and "textonly" returns
    /// the name without a sprite tag.
    /// </summary>
    private const string HIDE_CALLOUT = "hide";
    private const string TEXT_ONLY_CALLOUT = "textonly";
    /// <summary>
    /// Holds at most one actor, because Activate and Deactivate clear it before adding their single
    /// target; GetTargets exposes it.
    /// </summary>
    List<ActorController> _lastTargets = new List<ActorController>();
    /// <summary>
    /// Events posted since the most recent ACTIVATED event, including that one; read through the
    /// "prev_states" list variable.
    /// </summary>
    List<PropertyEventArgs> _prevEventsLastActivation = new List<PropertyEventArgs>();

    /// <summary>
    /// Requests the family's icon prefab ahead of use; it does nothing when there is no property
    /// data or the family is empty.
    /// </summary>
    public void Preload()
    {
        BELNEZA.Client.Gamedata.PropertyData pd = GetPropertyData();
        if (pd != null)
        {
            if (!string.IsNullOrEmpty(pd.Family))
            {
                // Load the family's effect icon.
                GameObject fxObj = BELNEZA.AssetManager.Instance.LoadAsset("UI_Bundle/PropertyIcons/" + pd.Family + ".prefab", BELNEZA.AssetManager.AssetStorage.TEMPORARY) as GameObject;
            }
        }
    }

    /// <summary>
    /// Returns the sprite of the Image on the family's icon prefab; for example, family "burn"
    /// loads "UI_Bundle/PropertyIcons/burn.prefab". An empty family uses the placeholder prefab.
    /// </summary>
    public Sprite PropertyIcon2()
    {
        BELNEZA.Client.Gamedata.PropertyData pd = GetPropertyData();
        if (pd != null)
        {
            if (!string.IsNullOrEmpty(pd.Family))
            {
                // Look up the family's effect icon.
                GameObject fxObj = BELNEZA.AssetManager.Instance.LoadAsset("UI_Bundle/PropertyIcons/" + pd.Family + ".prefab", BELNEZA.AssetManager.AssetStorage.TEMPORARY) as GameObject;
                if (fxObj != null)
                {
                    Image img = fxObj.GetComponent<Image>();
                    if (img != null)
                    {
                        return img.sprite;
                    }
                }
            }
            else
            {
                // The Icon is invalid. Use placeholder icon.
                GameObject phFXObj = BELNEZA.AssetManager.Instance.LoadAsset("UI_Bundle/PropertyIcons/" + "placeholder" + ".prefab", BELNEZA.AssetManager.AssetStorage.TEMPORARY) as GameObject;
                return phFXObj.GetComponent<Image>().sprite;
            }
        }
        // Reached when there is no property data, or when the family prefab or its Image component
        // was not found.
        GameObject iconObj = BELNEZA.AssetManager.Instance.LoadAsset("UI_Bundle/PropertyIcons/" + "placeholder" + ".prefab", BELNEZA.AssetManager.AssetStorage.TEMPORARY) as GameObject;
        return iconObj.GetComponent<Image>().sprite;
    }

    public enum ElementOutputTypes
    {
        NORMAL,
        STRENGTH,
        WEAKNESS,
        NULL,
        DRAIN,
    }

    /// <summary>
    /// The values Post sends; ACTIVATED also resets the event history kept for "prev_states".
    /// </summary>
    public enum PropertyEvents
    {
        ACTIVATED,
        DEACTIVATED,
        NONE
    }

    public bool ActivatedSincePrewarm {get { return _activatedSincePrewarm;}}

    // BATTLE VISUALS SUPPORT //
    public void RegisterForEvents(IPropertyListener l)
    {
        if (l == null)
        {
            return;
        }

        // Removing before adding keeps registration idempotent, so registering the same listener
        // twice still gives one callback per event.
        _onPropertyEvent -= l.OnPropertyEvent;
        _onPropertyEvent += l.OnPropertyEvent;
    }

    public void UnregisterForEvents(IPropertyListener l)
    {
        if (l == null)
        {
            return;
        }

        _onPropertyEvent -= l.OnPropertyEvent;
    }

    /// <summary>
    /// Runs once until UnInit. It binds the triggers with this property as listener and owner and
    /// the ability as parent, then initializes both ECFX groups. It computes chains over the two
    /// lists combined, so chaining can link activation and deactivation effects.
    /// </summary>
    public void Init(AbilityController ability)
    {
        if (_initialized)
        {
            return;
        }
        _initialized = true;

        Ability = ability;
        _parent = ability;

        Trigger.InitGroup(ActivationTriggers, this, this, Parent);
        Trigger.InitGroup(DeactivationTriggers, this, this, Parent);

        ECFXController.InitializeGroup(this, ActivationECFXActions);
        ECFXController.InitializeGroup(this, DeactivationECFXActions);
        var allsettings = new List<ECFXController>();
        allsettings.AddRange(ActivationECFXActions);
        allsettings.AddRange(DeactivationECFXActions);
        ECFXController.UpdateChains(allsettings);
    }

    /// <summary>
    /// Binds the ability and the triggers only: no ECFX setup and no change to _initialized, so a
    /// later Init still performs its full setup.
    /// </summary>
    public void InitFromSim(AbilityController ability)
    {
        Ability = ability;
        _parent = ability;
        Trigger.InitGroup(ActivationTriggers, this, this, Parent);
        Trigger.InitGroup(DeactivationTriggers, this, this, Parent);
    }

    public FamilyData GetFamilyData()
    {
        var pd = GetPropertyData();
        if (pd == null)
        {
            return null;
        }
        return pd.GetFamilyData();
    }

    /// <summary>
    /// Looks the data up by ID on every call; nothing is cached, so each call sees the current
    /// gamedata.
    /// </summary>
    public PropertyData GetPropertyData()
    {
        return GamedataManager.Instance.Gamedata.Properties.FindByPK(ID);
    }

    /// <summary>
    /// Changes the target's attribute only on a successful hit and records the output. Unlike
    /// Activate, it leaves ActivationCount, the last targets, events and anim overrides untouched,
    /// and it does not read source, primaryID or secondaryID.
    /// </summary>
    public void ReApply(OutputData output, ActorController source, ActorController target, int primaryID= 0, int secondaryID = -1)
    {
        if (output == null)
        {
            return;
        }

        if (output.SuccessfulHit)
        {
            ActorAttributeMappings.AdjustAttributeByOutputInfo(target, output);
        }

        _lastOutputInfo = output;
    }

    /// <summary>
    /// Count and target are recorded before the null check, so a null output still counts as an
    /// activation and changes GetTargets and the next output action ID.
    /// </summary>
    public void Activate(OutputData output, ActorController source, ActorController target)
    {
        ActivationCount++;
        _lastTargets.Clear();
        _lastTargets.Add(target);

        if(output == null)
        {
            return;
        }

        // The target receives the output info whether or not the hit succeeded.
        target.OutputInfo(output);

        if (output.SuccessfulHit)
        {
            GameplayUtility.ApplyPropertyToAttribute(target, output);

            if(FreezeCharacterAnim && !target.Dead)
            {
                target.ActorAnimControl.SetAnimatorSpeed(0f);
            }

            // Reset first so the flag reflects only the latest successful activation: true only
            // when this output's family calls for a turn reshuffle.
            Ability.ReshuffleTurns = false;

            if (GameplayUtility.CheckFamilyForTurnShuffle(output.Data))
            {
                Ability.ReshuffleTurns = true;
            }

            // Posted only on a successful hit; the ACTIVATED event also clears the previous-event
            // history.
            Post(target, output.OutputValue, null, PropertyEvents.ACTIVATED);
        }

        // Interaction, recorded output and anim overrides all apply even on a missed hit; this
        // dereferences _parent, so Init or InitFromSim must have run.
        target.ActorInteraction(source, output.OutputValue);
        _lastOutputInfo = output;
        _parent.ParentAnimControl.AddAnimOverrides(AnimOverrides);
    }

    /// <summary>
    /// Returns without effect before Init or InitFromSim, since _parent is still null.
    /// </summary>
    public void Deactivate(ActorController target)
    {
        if (_parent == null || _lastTargets == null || _parent.ParentAnimControl == null)
        {
            return;
        }

        // Property data whose TID is "shld" also zeroes the target's shield and its maximum.
        if (GetPropertyData() != null && GetPropertyData().TID == "shld")
        {
            target.Shield = 0;
            target.MaxShield = 0;
        }

        _lastTargets.Clear();
        _lastTargets.Add(target);
        // The DEACTIVATED event carries no target, no data and a zero amount.
        Post(PropertyEvents.DEACTIVATED);
        _parent.ParentAnimControl.RemoveAnimOverrides(AnimOverrides);
    }

    /// <summary>
    /// Returns empty when there is no data, family or callout, when the callout is "hide", or when
    /// the callout is neither "textonly" nor a known sprite name. Otherwise it returns the
    /// localized friendly name, prefixed by a sprite tag; for example, sprite id 4 gives
    /// "&lt;sprite="icons_callout" index=4&gt; " + name.
    /// </summary>
    public string GetCalloutText()
    {
        PropertyData pd = GetPropertyData();
        if (pd == null || string.IsNullOrEmpty(pd.Family))
        {
            return string.Empty;
        }

        FamilyData fd = pd.GetFamilyData();
        if (fd == null || string.IsNullOrEmpty(fd.Callout))
        {
            return string.Empty;
        }

        if (fd.Callout == HIDE_CALLOUT)
        {
            return string.Empty;
        }

        // Only entries from the first sprite asset go into the cache; if no names are added, the
        // cache stays empty and the assets are loaded again on the next call.
        if (_iconsIndex.Count == 0)
        {
            TMP_SpriteAsset sa = Resources.Load<TMP_SpriteAsset>("Sprites/icons_callout");
            TMP_SpriteAsset sa2 = Resources.Load<TMP_SpriteAsset>("Sprites/icons_callout_bonus");

            if (sa != null || sa2 != null)
            {
                for (int i = 0; i < sa.spriteInfoList.Count; i++)
                {
                    _iconsIndex.Add(sa.spriteInfoList[i].name, sa.spriteInfoList[i].id);
                }
            }
        }

        if (!_iconsIndex.ContainsKey(fd.Callout) && fd.Callout != TEXT_ONLY_CALLOUT)
        {
            return string.Empty;
        }

        string t = LocalizationManager.Instance.Localize(fd.FriendlyName);
        if (fd.Callout == TEXT_ONLY_CALLOUT)
        {
            return t;
        }

        return string.Format("<sprite=\"icons_callout\" index={0}>", _iconsIndex[fd.Callout]) + " " + t;
    }

    /// <summary>
    /// Always returns null for a property.
    /// </summary>
    public PropertyController GetSourceProperty()
    {
        return null;
    }

    /// <summary>
    /// Adds a trigger that fires on the parent ability's HIT event. A trigger added after Init is
    /// not bound, because Init returns early once initialized.
    /// </summary>
    public void CreateDefaultActivationTrigger()
    {
        var t = new Trigger();
        t.FocusType = GameplayCommon.FocusTypes.PARENT;
        t.EventCategory = BattleManager.BattleManagerEventCategories.ABILITY;
        t.AbilityEvent = AbilityController.AbilityEvents.HIT;
        ActivationTriggers.Add(t);
    }

    /// <summary>
    /// Exact string comparison with the family; false when there is no property data.
    /// </summary>
    public bool IsFamily(string family)
    {
        PropertyData pd = GetPropertyData();
        if (pd == null)
        {
            return false;
        }
        return pd.Family == family;
    }

    /// <summary>
    /// Compares against the family's FamilyClass; false when either the property or the family data
    /// is missing.
    /// </summary>
    public bool IsFamilyClass(string family)
    {
        PropertyData pd = GetPropertyData();
        if (pd == null)
        {
            return false;
        }

        FamilyData fd = pd.GetFamilyData();
        if (fd == null)
        {
            return false;
        }

        return fd.FamilyClass == family;
    }

    public bool IsPropertyType(GameplayCommon.PropertyTypes t)
    {
        PropertyData pd = GetPropertyData();
        if (pd == null)
        {
            return false;
        }

        return pd.PropertyType == t;
    }

    /// <summary>
    /// Keeps non-null groups whose Validate passes, in list order; returns an empty list when there
    /// are no groups or none pass.
    /// </summary>
    public List<DependencyGroup> GetValidDependencies(ActorController source, ActorController target, List<OutputManager.OutputAction> previous, bool printLog = true)
    {
        List<DependencyGroup> validGroups = new List<DependencyGroup>();
        if (DependencyGroups.Count == 0)
        {
            return validGroups;
        }

        for (int i = 0; i < DependencyGroups.Count; ++i)
        {
            DependencyGroup group = DependencyGroups[i];
            if (group == null)
            {
                continue;
            }

            if (!group.Validate(source, target, previous, printLog))
            {
                continue;
            }

            validGroups.Add(group);
        }

        return validGroups;
    }

    /// <summary>
    /// One requirement matched against earlier outputs. By default a match needs the same target, a
    /// record in the output history and an active output; Conditions, when present, are checked
    /// first in DependencyGroup.Validate.
    /// </summary>
    [System.Serializable]
    public class DependencyRequirementInfo : IRenderable
    {
        public string ID;
        public string Family;
        public bool SameSource;
        public bool NotSameSource;
        public bool NotSameTarget;
        public bool SameTarget = true;
        public bool CheckPreviousOutput = true;
        public bool CheckActiveOnly = true;
        public List<Condition> Conditions = new List<Condition>();

#region UNITY EDITOR OPERATIONS
        public bool Collapsed { get; set; }
        public string DisplayName { get { return "Property: " + ID; } }
        /// <summary>
        /// Label used by the editor; for example, ID "a" with an empty Family gives
        /// "DependencyInfo:a:".
        /// </summary>
        public string DependencyInfoName
        {
           get
           {
                StringBuilder sb = new StringBuilder(100);
                sb.Append("DependencyInfo:");
                if (!string.IsNullOrEmpty(ID))
                {
                    sb.Append( ID);
                }
                sb.Append(":");
                if (!string.IsNullOrEmpty(Family))
				{
                    sb.Append(Family);
                }
                return sb.ToString();
            }
        }

        public bool Render()
        {
            bool pDirty = false;
            return pDirty;
        }
#endregion

    }

    /// <summary>
    /// Names a property ID that a passing dependency group allows to be overwritten; read by
    /// DependencyGroup.CanOverwrite.
    /// </summary>
    [System.Serializable]
    public class DependencyOverwriteInfo : IRenderable
	{
        public string ID;
		#region UNITY EDITOR OPERATIONS
		public bool Collapsed { get; set; }
		public string DisplayName { get { return "Property: " + ID; } }
		public bool Render()
		{
			bool pDirty = false;
			return pDirty;
		}
		#endregion
    }

    /// <summary>
    /// A set of requirements combined by LogicType: OR needs one counted match, and any other type
    /// needs as many matches as there are Dependencies.
    /// </summary>
    [System.Serializable]
    public class DependencyGroup : IRenderable
    {
        public bool IgnorePropertyDependency;
        public Condition.LogicTypes LogicType;
        public const int TURN_HISTORY = 20;
        /// <summary>
        /// Selects whether the target or the source is the subject when a requirement's Conditions
        /// are checked.
        /// </summary>
        public bool TargetAsconditional = true;
        public List<DependencyRequirementInfo> Dependencies = new List<DependencyRequirementInfo>();
        public List<DependencyOverwriteInfo> Overwrites = new List<DependencyOverwriteInfo>();

        #region UNITY EDITOR OPERATIONS
        public bool Collapsed { get; set; }
        public string DisplayName { get { return "Dependent On: " + Dependencies.Count; } }
        public bool Render()
        {
            bool pDirty = false;
            return pDirty;
        }
        #endregion

        /// <summary>
        /// True as soon as any overwrite entry in any of the given groups has p's ID; null groups
        /// and entries are skipped.
        /// </summary>
        public static bool CanOverwrite(PropertyController p, List<DependencyGroup> validDependencies)
        {
            for (int i = 0; i < validDependencies.Count; ++i)
            {
                DependencyGroup dep = validDependencies[i];
                if (dep == null)
                {
                    continue;
                }

                for (int j = 0; j < dep.Overwrites.Count; ++j)
                {
                    DependencyOverwriteInfo overwrite = dep.Overwrites[j];
                    if (overwrite == null)
                    {
                        continue;
                    }

                    if (overwrite.ID != p.ID)
                    {
                        continue;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false if the source, target or either manager is missing, and true if the group
        /// has no dependencies. Otherwise it merges the output history with the previous actions'
        /// outputs and keeps the requirements whose conditions pass, returning false if none
        /// remain. It then counts matched outputs against the threshold.
        /// </summary>
        public bool Validate(ActorController source, ActorController target, List<OutputManager.OutputAction> previous, bool printLog = true)
        {
            if (source == null)
            {
                return false;
            }

            if (target == null)
            {
                return false;
            }

            if (OutputManager.Instance == null)
            {
                return false;
            }

            if (BattleManager.Instance == null)
            {
                return false;
            }

            if (Dependencies.Count == 0)
            {
                return true;
            }

            List<OutputData> outputHistory = OutputManager.GetAllOutputData();
            List<DependencyRequirementInfo> validRequirements = new List<DependencyRequirementInfo>();
            int encounteredDependencies = 0;
            // The non-OR threshold is the full Dependencies count, including requirements later
            // dropped by their conditions. For example, with three AND requirements, three counted
            // outputs are needed even if only two requirements survive.
            int threshold = LogicType == Condition.LogicTypes.OR? 1 : Dependencies.Count;
            for (int i = 0; i < previous.Count; ++i)
            {
                OutputManager.OutputAction prev = previous[i];
                if (prev == null || prev.Outputs.Count == 0)
                {
                    // Invalid entry.
                    continue;
                }

                // Previous outputs go at the end of the history, and the scan below starts from
                // the end, so they are examined first.
                outputHistory.AddRange(prev.Outputs);
            }

            for (int j = 0; j < Dependencies.Count; ++j)
            {
                DependencyRequirementInfo requirement = Dependencies[j];
                if (requirement.Conditions.Count > 0)
                {
                    // Each requirement's conditions are combined with the group's own LogicType.
                    if (!Condition.CheckAll(TargetAsconditional ? target : source, requirement.Conditions, LogicType, source))
                    {
                        continue;
                    }
                }

                validRequirements.Add(requirement);
            }

            if (validRequirements.Count == 0)
            {
                return false;
            }

            // With no history, only requirements that do not check previous output count. The
            // threshold test comes before each increment, so the last increment is caught by the
            // final check.
            if (outputHistory.Count == 0)
            {
                for (int p = 0; p < validRequirements.Count; ++p)
                {
                    DependencyRequirementInfo requirement = validRequirements[p];
                    if (PassThresholdCheck(encounteredDependencies, threshold))
                    {
                        return true;
                    }

                    if(!requirement.CheckPreviousOutput)
                    {
                        // This requirement doesn't look at previous output, so this requirement is valid.
                        ++encounteredDependencies;
                    }
                }
            }
            else
            {
                // Output IDs already counted, so repeated entries with the same ID count once.
                // Each output counts at most once, but several different outputs may count through
                // the same requirement.
                List<string> discovered = new List<string>();
                // Walks from newest to oldest and returns as soon as the count reaches the
                // threshold.
                for (int s = outputHistory.Count - 1; s >= 0; --s)
                {
                    if (PassThresholdCheck(encounteredDependencies, threshold))
                    {
                        return true;
                    }

                    OutputData output = outputHistory[s];
                    if (output == null || output.Data == null)
                    {
                        continue;
                    }

                    if (discovered.Contains(output.ID))
                    {
                        continue;
                    }

                    for (int q = 0; q < validRequirements.Count; ++q)
                    {
                        DependencyRequirementInfo requirement = validRequirements[q];
                        // A requirement that skips the output check matches any output with data.
                        // Later requirements are not tried for that output. For example, placing
                        // such a requirement first makes every distinct output ID count.
                        if (!requirement.CheckPreviousOutput)
                        {
                            discovered.Add(output.ID);
                            encounteredDependencies++;
                            break;
                        }

                        if (requirement.SameSource && source != output.Source)
                        {
                            continue;
                        }

                        if (requirement.NotSameSource && source == output.Source)
                        {
                            continue;
                        }

                        if (requirement.SameTarget && target != output.Target)
                        {
                            continue;
                        }

                        if (requirement.NotSameTarget && target == output.Target)
                        {
                            continue;
                        }

                        if (!string.IsNullOrEmpty(requirement.ID))
                        {
                            if (requirement.ID != output.ID)
                            {
                                continue;
                            }
                        }

                        if (!string.IsNullOrEmpty(requirement.Family))
                        {
                            if (requirement.Family != output.Data.Family)
                            {
                                continue;
                            }
                        }

                        // With CheckActiveOnly set, outputs whose IsActive returns false are
                        // ignored.
                        if (requirement.CheckActiveOnly)
                        {
                            if (!output.IsActive())
                            {
                                continue;
                            }
                        }

                        discovered.Add(output.ID);
                        encounteredDependencies++;
                        break;
                    }
                }
            }

            // Final check so that a match counted on the last pass is still seen.
            return PassThresholdCheck(encounteredDependencies, threshold);
        }

        static bool PassThresholdCheck(int count, int threshold)
        {
            return count >= threshold;
        }
    }

    /// <summary>
    /// Shorthand for an event without target, amount or data, as Deactivate posts.
    /// </summary>
    void Post(PropertyEvents propertyEvent)
    {
        Post(null, 0f, null, propertyEvent);
    }

    void Post(ActorController target, float totalApplied, object data, PropertyEvents propertyEvent)
    {
        PropertyEventArgs p = new PropertyEventArgs();
        p.Data = data;
        p.EventType = propertyEvent;
        p.Source = this;
        p.Target = target;
        p.TotalApplied = totalApplied;
        Post(p);
    }


    /// <summary>
    /// Payload delivered to IPropertyListener callbacks and kept in the event history.
    /// </summary>
    public class PropertyEventArgs
    {
        public PropertyController Source;
        public object Data;
        public PropertyEvents EventType;
        public float TotalApplied;
        public ActorController Target;
    }

    /// <summary>
    /// Suppressed entirely while previous game data is loading, so neither the history nor
    /// listeners see the event. ACTIVATED clears the history first: after ACTIVATED, DEACTIVATED,
    /// ACTIVATED only the last event remains.
    /// </summary>
    void Post(PropertyEventArgs args)
    {
        if(BattleManager.LoadingPrevGameData)
        {
            return;
        }

        if (args.EventType == PropertyEvents.ACTIVATED)
        {
            _prevEventsLastActivation.Clear();
        }

        _prevEventsLastActivation.Add(args);
        if (_onPropertyEvent != null)
        {
            _onPropertyEvent(args);
        }
    }

    #region OUTPUT MANAGEMENT
    /// <summary>
    /// Builds a "(PR)"-tagged ID from the actor's unique game ID, this property's ID,
    /// ActivationCount and the given IDs; it returns a readable error string when the ability or
    /// its actor is missing.
    /// </summary>
    public string GetOutputActionID(int primaryID = 0, int secondaryID = -1)
    {
        if (Ability == null)
        {
            return "(PR)" + ID + "ERROR - No Ability";
        }

        if (Ability.Actor == null)
        {
            return "(PR)" + ID + "ERROR - No Ability Actor";
        }

        return OutputManagerUtility.FormatActionID((int)Ability.Actor.UniqueGameID, "(PR)", ID, ActivationCount, primaryID, secondaryID);
    }

    /// <summary>
    /// Creates one ready action per non-null target. The hit value uses the target's index in the
    /// original list, so a target at index 2 uses Ability.GetHitValue(2) even if index 1 was null.
    /// </summary>
    public List<OutputManager.OutputAction> CreateOutputActionSet(List<ActorController> primaryTargets, IConditional initiator, bool forceHit = false)
    {
        List<OutputManager.OutputAction> outputSets = new List<OutputManager.OutputAction>();
        for (int i = 0; i < primaryTargets.Count; ++i)
        {
            ActorController primaryTarget = primaryTargets[i];
            if(primaryTarget == null)
            {
                continue;
            }
            OutputManager.OutputAction c = new OutputManager.OutputAction();
            c.Ready(this, initiator, Ability.GetHitValue(i), i, -1, primaryTarget, primaryTarget.gameObject, this, forceHit);
            outputSets.Add(c);
        }

        return outputSets;
    }

#endregion

    public ActorController GetSourceActor()
    {
        if (Ability == null)
        {
            return null;
        }
        return Ability.Actor;
    }

    public List<IConditional> GetChildren()
    {
        List<IConditional> c = new List<IConditional>();
        return c;
    }

    /// <summary>
    /// Returns a new list, so callers can change it without affecting _lastTargets.
    /// </summary>
    public List<IConditional> GetTargets()
    {
        List<IConditional> c = new List<IConditional>();
        foreach(ActorController actor in _lastTargets)
        {
            c.Add(actor);
        }

        return c;
    }

    public List<IConditional> GetLastImmediateTargets()
    {
        List<IConditional> c = new List<IConditional>();
        return c;
    }

    /// <summary>
    /// A property reports no states; every query returns false.
    /// </summary>
    public bool HasState(GameplayCommon.CoreStateKeys key, string value)
    {
        return false;
    }

    /// <summary>
    /// Delegates to the parent's container; only before Init, when there is no parent, is the
    /// property its own container.
    /// </summary>
    public IConditional GetContainer()
    {
        if (Parent != null)
        {
            return Parent.GetContainer();
        }
        return this;
    }

    #region CONDITIONAL
    /// <summary>
    /// Only STRING and LIST are filled; any other comparison type returns a wrapper with just its
    /// ComparisonType set.
    /// </summary>
    public BridaRio.Variables.ComparisonTypeWrapper GetVariable(BridaRio.Variables.ComparisonTypes comparisonType, string variableID)
    {
        BridaRio.Variables.ComparisonTypeWrapper temp = new BridaRio.Variables.ComparisonTypeWrapper();
        temp.ComparisonType = comparisonType;
        switch (comparisonType)
        {
            case BridaRio.Variables.ComparisonTypes.STRING:
                temp.S = GetStringVariable(variableID);
                break;
            case BridaRio.Variables.ComparisonTypes.LIST:
                temp.L = GetStringListVariable(variableID);
                break;
        }
        return temp;
    }

    /// <summary>
    /// Only "id" is recognized; any other name gives an empty string.
    /// </summary>
    private string GetStringVariable(string variable)
    {
        switch (variable)
        {
            case "id":
                return ID;
        }
        return string.Empty;
    }

    /// <summary>
    /// "prev_states" yields lowercase event names since the last activation, such as "activated"
    /// then "deactivated"; other names give an empty list.
    /// </summary>
    List<string> GetStringListVariable(string variable)
    {
        List<string> stateStrings;
        switch (variable)
        {
            case "prev_states":
                stateStrings = new List<string>();

                for (int i = 0; i < _prevEventsLastActivation.Count; ++i)
                {
                    stateStrings.Add(_prevEventsLastActivation[i].EventType.ToString().ToLower());
                }

                return stateStrings;
        }
        return new List<string>();
    }
#endregion

    #region TRIGGER OPERATIONS
    /// <summary>
    /// For each non-null target: an activation trigger has OutputManager ready and activate this
    /// property's action using the event's initiator. Any other trigger removes this property from
    /// the target's properties.
    /// </summary>
    public void OnTriggered(Trigger.TriggerPayload payload)
    {
        if (payload == null)
        {
            return;
        }

        List<ActorController> targets = GetPayloadTargets(this, payload);

        foreach (ActorController target in targets)
        {
            if (target == null)
            {
                continue;
            }

            if (ActivationTriggers.Contains(payload.TriggerSource))
            {
                OutputManager.ReadyAndActivateAction(ID, this, payload.EventData.Initiator, target);
            }
            else
            {
                target.PropertiesControl.RemoveProperty(this);
            }
        }
    }
    #endregion

   #region UNITY EDITOR OPERATIONS
    public void EditorCollapseAll(bool collapse)
    {
    }

    public bool Render()
    {
        bool pDirty = false;
        return pDirty;
    }

    #endregion


    #region STATIC UI UTILITY
    /// <summary>
    /// Looks up the data when none is given. It returns true for an Instant controller whose data
    /// has zero Duration, or for INSTANT property types. For example, Instant with Duration 3 and
    /// another type gives false.
    /// </summary>
    public static bool CanShowOutput(PropertyController controller, PropertyData data = null)
    {
        if (data == null && controller != null)
        {
            data = controller.GetPropertyData();
        }

        if (data == null || controller == null)
        {
            return false;
        }

        if (controller.Instant && data.Duration == 0)
        {
            return true;
        }

        if (data.PropertyType == GameplayCommon.PropertyTypes.INSTANT)
        {
            return true;
        }

        return false;
    }
#endregion

    [System.Serializable]
    public class PropertyInterrupt
    {
        public ActorController.ActorEvents InterruptType;
    }

    /// <summary>
    /// True if any configured interrupt matches the event; the Interruptible flag is not consulted
    /// here.
    /// </summary>
    public bool IsInterruptibleBy(ActorController.ActorEvents actorEvent)
    {
        if (Interrupts.Count == 0)
        {
            return false;
        }

        foreach (PropertyInterrupt interrupt in Interrupts)
        {
            if (interrupt.InterruptType == actorEvent)
            {
                return true;
            }
        }

        return false;
    }

    #region UTILITIES
    /// <summary>
    /// Splits the ability object's name on '_'; only names with exactly two parts yield IDs.
    /// "hero_slash" gives character "hero" and ability "hero_slash". Returns null when no character
    /// is found.
    /// </summary>
    public BELNEZA.Client.Model.Ability GetParentAsAbility()
    {
        // create character id
        string abilityId = string.Empty;
        string characterId = string.Empty;
        string[] ids = Ability.name.Split('_');
        if(ids.Length == 2) // if there are more, the characters have name with "_" char inside.
        {
            characterId = ids[0];
            abilityId = ids[0] + "_" + ids[1];
        }

        BELNEZA.Client.Model.Character character = CharacterManager.Instance.FindCharacterById(characterId);

        if (character == null)
        {
            return null;
        }

        BELNEZA.Client.Model.Ability parent = character.GetAbilityFromId(abilityId);
        return parent;
    }

    /// <summary>
    /// UseSourceAsTargetBase takes targets from the actor above the parent. Otherwise the event
    /// category decides, trying ability targets, then the initiator's actor, then the event
    /// source's targets. Any other category gives an empty list.
    /// </summary>
    public static List<ActorController> GetPayloadTargets(PropertyController source, Trigger.TriggerPayload payload)
    {
        List<ActorController> primaryTargets = new List<ActorController>();

        if (source.UseSourceAsTargetBase)
        {
            ActorController parentActor = Trigger.SearchUpwards(source.Parent, GameplayCommon.CoreTypes.ACTOR) as ActorController;
            if (parentActor != null)
            {
                primaryTargets = parentActor.GetTargetsFromType(source);
            }
            return primaryTargets;
        }

        switch (payload.TriggerSource.EventCategory)
        {
            case BattleManager.BattleManagerEventCategories.ACTOR:
                ActorController.ActorEventArgs actorArgs = payload.EventData.Args as ActorController.ActorEventArgs;
                // For actor events this branch adds nothing, so UseAbilityTargets (the default)
                // yields no targets here.
                if (source.UseAbilityTargets)
                {
                }
                else if (source.UseInitiatorAsTarget)
                {
                    // The upward search may give null, which is still added; OnTriggered skips
                    // null targets.
                    primaryTargets.Add(Trigger.SearchUpwards(payload.EventData.Initiator, GameplayCommon.CoreTypes.ACTOR) as ActorController);
                }
                else
                {
                    primaryTargets = actorArgs.Source.GetTargetsFromType(source);
                }
                return primaryTargets;
            case BattleManager.BattleManagerEventCategories.ABILITY:
                AbilityController.AbilityEventArgs abArgs = payload.EventData.Args as AbilityController.AbilityEventArgs;
                if (abArgs == null)
                {
                    return primaryTargets;
                }
                if (source.UseAbilityTargets)
                {
                    // The event's list is assigned directly, so the caller receives that same list
                    // object.
                    primaryTargets = abArgs.Targets;
                }
                else if (source.UseInitiatorAsTarget)
                {
                    primaryTargets.Add(Trigger.SearchUpwards(payload.EventData.Initiator, GameplayCommon.CoreTypes.ACTOR) as ActorController);
                }
                else
                {
                    primaryTargets = abArgs.Source.Actor.GetTargetsFromType(source);
                }
                return primaryTargets;
        }
        return primaryTargets;

    }
#endregion

    /// <summary>
    /// Undoes Init's trigger and ECFX setup; it does nothing unless Init ran, and afterwards Init
    /// can run again.
    /// </summary>
    public void UnInit()
    {
        if (!_initialized)
        {
            return;
        }
        _initialized = false;
        Trigger.UnInitGroup(ActivationTriggers, this);
        Trigger.UnInitGroup(DeactivationTriggers, this);
        ECFXController.UninitializeGroup(ActivationECFXActions);
        ECFXController.UninitializeGroup(DeactivationECFXActions);
    }
}
