/*
 * Tracks the property effects applied to one actor. Each ActiveProperty is stored with the target
 * turn on which it expires, and -1 means it never expires. Init registers the controller for the
 * actor's events, and OnActorEvent then drives the work: the status damage phase runs the
 * CheckRecur coroutine, the buff check phase clears expired entries, and every event may remove
 * interruptible ones. The first AddProperty overload checks stacking and hit outcome and activates
 * instant properties, then hands off to the second overload, which stores the expiry turn. All
 * removals go through RemoveProperty(ActiveProperty), which deactivates the entry and records its
 * ID until the next TURN_READY.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BridaRio;
using GameplayCommon;
using BELNEZA.Keystone;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Service;

/// <summary>
/// Manages dynamic character attribute modification effects
/// </summary>
public class ActorPropertiesControl : MonoBehaviour, IBattleActorListener {
    /// <summary>
    /// CheckRecur sets State to CHECK_RECUR while its coroutine runs and sets it back to IDLE
    /// before invoking its callback.
    /// </summary>
    public enum ControlStates {
        IDLE,
        CHECK_RECUR
    }
    /// <summary>
    /// One application of a property from Source to Target. The controller's dictionary maps it to
    /// its expiry turn.
    /// </summary>
    public class ActiveProperty {
        public BELNEZA.Client.Gamedata.PropertyData Data;
        public ActorController Source;
        public ActorController Target;
        public PropertyController Property;

        /// <summary>
        /// Battle turn in which the entry was created. CheckInterruptibleProperties skips entries
        /// added in the current battle turn, so an event in that same turn cannot interrupt them.
        /// </summary>
        public int GameTurnAdded = 0;

        /// <summary>
        /// Set by the string constructor, which leaves Property null, so most loops over the
        /// dictionary skip these entries.
        /// </summary>
        public bool AffinityIconActiveProperty;
        public string AffinityIconID = string.Empty;

        /// <summary>
        /// Rebuilds an entry from ActivePropertyData by searching the source's ability controllers
        /// in order and taking the first property with a matching ID. If the ID is empty or no
        /// controller has it, Property and Data stay null and Activate and Deactivate do nothing.
        /// Source is dereferenced whenever PropertyID is non-empty.
        /// </summary>
        public ActiveProperty(ActorController source, ActorController target, BELNEZA.Client.Service.ActivePropertyData pvpPropertyInfo)
        {
            this.Source = source;
            this.Target = target;
            if(!string.IsNullOrEmpty(pvpPropertyInfo.PropertyID))
            {
                for(int i = 0; i < source.AbilityControllers.Count; ++i)
                {
                    AbilityController controller = source.AbilityControllers[i];
                    if(controller == null) continue;
                    PropertyController prop = controller.GetAbilityProperty(pvpPropertyInfo.PropertyID);
                    if(prop == null) continue;
                    Property = prop;
                    Data = prop.GetPropertyData();
                    break;
                }
            }
            TotalApplied = pvpPropertyInfo.TotalApplied;
            GameTurnAdded = pvpPropertyInfo.GameTurnAdded;
            AffinityIconActiveProperty = pvpPropertyInfo.AffinityIconActiveProperty;
            AffinityIconID = pvpPropertyInfo.AffinityIconID;
        }

        /// <summary>
        /// Used when a property is applied live. GameTurnAdded takes the battle turn, or stays 0
        /// when there is no BattleManager.
        /// </summary>
        public ActiveProperty(ActorController s, ActorController t, PropertyController e) {
            Property = e;
            if(Property != null) {
                Data = Property.GetPropertyData();
            }
            Source = s;
            Target = t;
            if (BattleManager.Instance != null)
            {
                GameTurnAdded = BattleManager.Instance.TurnCount;
            }
        }

        /// <summary>
        /// Affinity-only entry. Source, Target and Property all stay null.
        /// </summary>
        public ActiveProperty(string affinityId)
        {
            AffinityIconActiveProperty = true;
            AffinityIconID = affinityId;
        }

        /// <summary>
        /// Sum of output.TotalApplied over successful hits, so Deactivate can undo it. For example,
        /// hits applying 5 and then 3 give 8, and with NegateOnComplete the attribute is later
        /// adjusted by -8.
        /// </summary>
        public int TotalApplied { get; private set;}
        public void Activate(OutputData output)
        {
            // Entries without a source, target or property, such as affinity entries, are never
            // activated.
            if(Target == null || Source == null || Property == null) return;

            List<ActorController> target = new List<ActorController>();
            target.Add(Target);

            Property.Activate(output, Source, Target);

            // Only successful hits add to TotalApplied, so a missed recurrence leaves nothing to
            // negate.
            if(output != null) {
                output.ActivatedExternally();
            }

            // Only afflict one time per hit
            if(output != null && output.SuccessfulHit) {
                this.TotalApplied += output.TotalApplied;
            }
        }

        /// <summary>
        /// Deactivate runs while the entry is still in the controller's dictionary, because
        /// RemoveProperty removes it only afterwards.
        /// </summary>
        public void Deactivate() {
            if(Property == null) {
                return;
            }
            // Animator speed goes back to 1 only when no other active freeze property with a
            // different ID remains. Entries sharing this ID are not counted, so another stack of
            // the same freeze property does not keep the animation frozen.
            if(Property.FreezeCharacterAnim) {
                int freezeProperties = 0;
                // check if we have another active property applied with a freeze / stun anim
                Dictionary<ActiveProperty, int> activeProperties = Target.PropertiesControl.GetActive();
                foreach(ActiveProperty key in activeProperties.Keys)
                {
                    if(key == null || key.Property == null) continue;
                    if(key.Property.FreezeCharacterAnim && key.Property.ID != Property.ID)
                    {
                        freezeProperties++;
                    }
                }
                if(freezeProperties == 0)
                {
                    Target.ActorAnimControl.SetAnimatorSpeed(1.0f);
                }
            }

            List<ActorController> target = new List<ActorController>();
            target.Add(Target);
            // Deactivation effects are played on the target alone.
            if(Property.PlayDeactivateECFXOnDeactivate) 
            {
                foreach(ECFXController controller in Property.DeactivationECFXActions) 
                {
                    controller.Activate(target);
                }
            }

            // Reverses the accumulated amount on the attribute named by the data's TID, using an
            // ADD of the negative total.
            if(Property.NegateOnComplete)
            {
                PropertyData data = Property.GetPropertyData();
                ActorAttributeMappings.AdjustAttributeByID(Target, data.TID, -TotalApplied, GameplayCommon.ModTypes.ADD);
                if(GameplayUtility.CheckFamilyForTurnShuffle(data) && BattleManager.Instance != null && BattleManager.Instance.BattleHud != null && BattleManager.Instance.BattleHud.RibbonBar != null)
                {
                }
            }
            // The property's own deactivation runs last, after the negation and the effects.
            Property.Deactivate(Target);
        }
    }

    /// <summary>
    /// Delay between successive recurring activations in CheckRecur, in seconds.
    /// </summary>
    private const float RECUR_INTERVAL_TIME = 0.5f;
    /// <summary>
    /// The value is the Target.TurnCount on which the entry expires, or -1 if it never expires. For
    /// example, a duration of 3 added on target turn 5 stores 8, and ClearExpired removes the entry
    /// once TurnCount reaches 8.
    /// </summary>
    private Dictionary<ActiveProperty, int> _activeProperties = new Dictionary<ActiveProperty, int>();
    /// <summary>
    /// IDs of properties removed since the last TURN_READY. The same ID can appear more than once.
    /// </summary>
    private List<string> _propertiesRemovedLastTurn = new List<string>();
    public ActorController Target {get; private set;}

    /// <summary>
    /// Returns the live dictionary rather than a copy, so changes made by callers change this
    /// controller's state.
    /// </summary>
    public Dictionary<ActiveProperty, int> CurrentProperties {
        get { return _activeProperties; }
    }
    public List<string> PropertiesRemovedLastTurn {
        get { return _propertiesRemovedLastTurn; }
    }
    public ControlStates State {get; private set;}

    /// <summary>
    /// A null target is ignored and leaves Target unset. Registering lets OnActorEvent receive the
    /// target's events until OnDestroy unregisters it.
    /// </summary>
    public void Init(ActorController target)
    {
        if(target == null) return;
        Target = target;
        if(Target != null)
        {
            Target.RegisterActorEventHandlers(this);
        }
    }

    /// <summary>
    /// Replaces the dictionary with the instance passed in, without copying it.
    /// </summary>
    public void SetActiveProperties(Dictionary<ActiveProperty, int> ap)
    {
        _activeProperties = ap;
    }

    /// <summary>
    /// Removes all attribute modifications
    /// </summary>
    public void RemoveAllProperties() {
        // Keys are copied first because RemoveProperty changes the dictionary, and changing it
        // while enumerating its keys throws.
        List<ActiveProperty> activeProperties = new List<ActiveProperty>();
        foreach(ActiveProperty key in CurrentProperties.Keys) 
        {
            activeProperties.Add(key);
        }
        foreach(ActiveProperty property in activeProperties) 
        {
            RemoveProperty(property);
        }
    }

    public void RemoveProperties(string id)
    {
        // GetProperties returns a new list, so removing entries while iterating over it is fine.
        RemoveProperties(GetProperties(id));
    }

    public void RemoveProperties(List<ActiveProperty> activeProperty)
    {
        foreach(ActiveProperty each in activeProperty) 
        {
            RemoveProperty(each);
            
        }
    }

    public void RemoveProperty(PropertyController property) 
    {
        // Removes only the first entry whose Property is this same reference. Other entries that
        // use the same controller remain.
        ActiveProperty activeProperty = null;
        foreach(ActiveProperty key in _activeProperties.Keys) 
        {
            if(key == null || key.Property != property) 
            {
                continue;
            }
            activeProperty = key;
            break;
        }
        if(activeProperty == null) {
            return;
        }
        RemoveProperty(activeProperty);
    }

    public void RemoveProperty(ActiveProperty a) 
    {
        // Entries not in the dictionary are ignored, so repeated removal calls do nothing after
        // the first.
        if(!_activeProperties.ContainsKey(a)) {
            return;
        }
        a.Deactivate();
        _activeProperties.Remove(a);

        // Affinity entries have no property, so they record no ID.
        if(a.Property != null) 
        {
            _propertiesRemovedLastTurn.Add(a.Property.ID);
        }
    }
    public void AddAffinityActiveProperty(string id)
    {
        // Uses expiry -1, so ClearExpired never removes this entry. Each call adds a new instance,
        // even when the ID repeats.
        _activeProperties.Add(new ActiveProperty(id), -1);
    }

    /// <summary>
    /// Adds and activates an ECFX as a attribute modifier for the parent actor
    /// Attribute modifiers can be timed or use by stacking properties
    /// </summary>
    public void AddProperty(OutputData outputInfo, PropertyController e, ActorController source, bool force = false) 
    {
        // Entry point for applying a property controller. It validates the property, refreshes or
        // rejects stacks, handles misses, activates instant effects, then stores the entry through
        // the second overload.
        if(e == null) 
        {
            return;
        }
        PropertyData data = e.GetPropertyData();
        if(data == null) 
        {
            return;
        }

        // A new "shld" property first expires the target's current shield.
        if(data.TID == "shld") {
            this.Target.ExpireShield();
        }

        // On a successful hit, a resetting property refreshes the expiry of every existing entry
        // with the same ID to its duration counted from the current target turn. The keys are
        // copied because assigning values while enumerating the keys would invalidate the
        // enumerator.
        if(e.ResetPrevious && outputInfo != null && outputInfo.SuccessfulHit)
        {
            List<ActiveProperty> pts = new List<ActiveProperty>(_activeProperties.Keys);
            foreach(ActiveProperty at in pts)
            {
                if(at == null || at.Property == null) continue;
                if(at.Property.ID != data.ID) continue;
                PropertyData spec = at.Property.GetPropertyData();
                _activeProperties[at] = spec.Duration.GetValue() == -1 ? -1 : spec.Duration.GetValue() + this.Target.TurnCount;
            }
        }

        ActiveProperty ap = new ActiveProperty(source, Target, e);
        // Counts existing entries before the new one is added, and is true only when the count
        // strictly exceeds Stack. With Stack 2, counts 0, 1 and 2 are accepted, so up to 3 entries
        // coexist, and a fourth is rejected unless the property resets previous ones.
        bool stackActivated = CountById(data.ID) > data.Stack;
        if(stackActivated && !e.ResetPrevious) {
            return;
        }
        // A dodge on a damage-type output shows a miss. An unsuccessful hit also reports the
        // output and stops here, while a dodged but successful hit continues.
        if(outputInfo != null) {
            if(outputInfo.Dodged || !outputInfo.SuccessfulHit) {
                if(outputInfo.Data.PropertyType == PropertyData.PROPERTY_TYPES.DAMAGE) {
                    Target.Miss(true);
                }
                if(!outputInfo.SuccessfulHit) {
                    Target.OutputInfo(outputInfo);
                    return;
                }
            }
        }
        // Instant properties activate at once unless the stack is exceeded, with "shld" as the
        // exception. Activation is skipped while previous game data is loading.
        if(e.Instant) {
            if(!stackActivated || data.TID == "shld") 
            {
                if(!BattleManager.LoadingPrevGameData)
                {
                    ap.Activate(outputInfo);
                }
            }
        }
        // The second overload may still decline to store the entry, but any instant activation
        // above has already happened.
        AddProperty(outputInfo, ap);
    }

    public void AddProperty(OutputData output, ActiveProperty newActiveProperty) 
    {
        // Stores an entry only when the output, its data, its controller and the entry are all
        // present. Outputs with zero duration are never stored.
        if(output == null) 
        {
            return;
        }
        if(output.Data == null) 
        {
            return;
        }
        if(output.Controller == null) 
        {
            return;
        }
        if(newActiveProperty == null) {
            return;
        }
        if(output.Data.Duration == (SafeInt)0) 
        {
            return;
        }
        PropertyData data = newActiveProperty.Data;
        // -1 stays -1. Otherwise the duration is added to Target.TurnCount and then passed through
        // HazardManager.ProcessHazards, which may change it.
        int duration = data.Duration.GetValue() == -1 ? -1 : data.Duration.GetValue() + Target.TurnCount;
        duration = HazardManager.ProcessHazards(duration, output.Target, newActiveProperty);
        // When the controller resets previous stacks and the count exceeds Stack, the new entry is
        // not added. Instead every existing entry with that ID takes the new expiry.
        if(output.Controller.ResetPrevious && CountById(output.Data.ID) > output.Data.Stack) 
        {
            List<ActiveProperty> matched = new List<ActiveProperty>();
            foreach(ActiveProperty key in _activeProperties.Keys) 
            {
                if(key == null || key.Property == null) 
                {
                    continue;
                }
                if (key.Property.ID != output.Data.ID) 
                {
                    continue;
                }
                matched.Add(key);
            }
            foreach(ActiveProperty m in matched) 
            {
                _activeProperties[m] = duration;
            }
        }
        else {
            // Each call from the first overload builds a new ActiveProperty, so this Add does not
            // collide with an existing key.
            _activeProperties.Add(newActiveProperty, duration);
        }
    }

    /// <summary>
    /// Unity destroy callback that undoes the registration made in Init.
    /// </summary>
    public void OnDestroy()
    {
        if(Target != null)
        {
            Target.UnregisterActorEventHandlers(this);
        }
    }

    /// <summary>
    /// The phase finishes asynchronously. OnPropertyRecurComplete is called only after the
    /// coroutine completes, and the coroutine is given BUFF and DEBUFF as the types it may not
    /// remove.
    /// </summary>
    public void HandleStatusDamagePhase(ActorController a)
    {
        if(a == null)
        {
            return;
        }
        StartCoroutine(CheckRecur(new List<PropertyTypes>(){PropertyTypes.BUFF, PropertyTypes.DEBUFF}, () => {
            if(a != null) {
                a.OnPropertyRecurComplete();
            }
        }));
    }

    /// <summary>
    /// Runs synchronously: expired entries are cleared before the actor is notified.
    /// </summary>
    public void HandleBuffCheckPhase(ActorController a) {
        if(a == null) 
        {
            return;
        }
        ClearExpired();
        if(a != null) {
            a.OnPropertyRecurComplete();
        }
    }

    /// <summary>
    /// Collects entries in one pass and removes them in a second pass, so the dictionary is never
    /// changed during enumeration. Entries with expiry -1 or no property are never collected. Types
    /// in ignoreTypes are kept, and the callers here pass no list.
    /// </summary>
    private void ClearExpired(List<PropertyTypes> ignoreTypes = null)
    {
        List<ActiveProperty> remove = new List<ActiveProperty>();
        foreach(ActiveProperty e in _activeProperties.Keys) 
        {
            if(e == null) 
            {
                continue;
            }
            int value = _activeProperties[e];
            if(value == -1 || e.Property == null) 
            {
                continue;
            }
            if(value <= Target.TurnCount) 
            {
                if(ignoreTypes == null || !ignoreTypes.Contains(e.Property.GetPropertyData().PropertyType)) 
                {
                    remove.Add(e);
                }
            }
        }
        foreach(ActiveProperty p in remove) 
        {
            if(p == null || !_activeProperties.ContainsKey(p) || p.Property == null) 
            {
                continue;
            }
            // A shield-type entry expires the actor's shield before the entry is removed.
            if(p.Property.GetPropertyData().PropertyType == GameplayCommon.PropertyTypes.SHIELD) 
            {
                Target.ExpireShield();
            }
            RemoveProperty(p);
        }
    }

    /// <summary>
    /// Recurring DAMAGE and AILMENT entries go to the attack buffer and all other recurring entries
    /// to the defense buffer. Non-recurring entries expiring this turn are either delayed-activated
    /// or removed when their type is outside filterTypes. With the BUFF and DEBUFF filter, buffs
    /// and debuffs expiring this turn are left for ClearExpired in the buff check phase.
    /// </summary>
    private IEnumerator CheckRecur(List<PropertyTypes> filterTypes = null, System.Action cb = null) {
        List<ActiveProperty> attackBuffer = new List<ActiveProperty>();
        List<ActiveProperty> defenseBuffer = new List<ActiveProperty>();
        List<ActiveProperty> removeBuffer = new List<ActiveProperty>();
        List<ActiveProperty> delayedBuffer = new List<ActiveProperty>();
        State = ControlStates.CHECK_RECUR;
        foreach(ActiveProperty e in _activeProperties.Keys)
        {
            if(e == null || e.Property == null)
            {
                continue;
            }
            if(e.Property.Recurring)
            {
                switch(e.Property.GetPropertyData().PropertyType)
                {
                    case(PropertyTypes.DAMAGE):
                    case(PropertyTypes.AILMENT):
                        attackBuffer.Add(e);
                    break;

                    default:
                        defenseBuffer.Add(e);
                    break;
                }
            }
            else if(_activeProperties[e] == Target.TurnCount)
            {
                
                if(e.Property.DelayedActivation)
                {
                    delayedBuffer.Add(e);
                }
                if(filterTypes != null && !filterTypes.Contains(e.Property.GetPropertyData().PropertyType))
                {
                    removeBuffer.Add(e);
                }
            }
        }
        // Without an OutputManager nothing activates, but the callback still runs so the actor is
        // not left waiting.
        if(OutputManager.Instance == null) 
        {
            if(cb != null) 
            {
                cb();
            }
            yield break;
        }
        foreach(ActiveProperty e in defenseBuffer) {
            if(e == null || e.Property == null) {
                continue;
            }
            // Prepares the action, then fetches the output from the group named by the property's
            // output action ID. Activate adds the output's TotalApplied on a successful hit.
            OutputManager.ReadyAction(e.Property, e.Property, e.Target, true);
            e.Activate(OutputManager.Instance.GetOutputFromGroup(OutputManagerUtility.FormatGroupIDFromActionID(e.Property.GetOutputActionID()), e.Property.ID));
            /***
             * If this is true we want to remove the property because it has just been activated
             * for the last time so it s gonna persist as a recurring but it has ended for real
             * 
             * *** Assuming that this property is already buffered as a thing to remove
             */
            if(_activeProperties.ContainsKey(e) && Target.TurnCount == _activeProperties[e])
            {
                removeBuffer.Add(e);
            }
            // Defensive recurrences all finish before offensive ones begin, with each activation
            // separated by the interval.
            yield return new WaitForSeconds(RECUR_INTERVAL_TIME);
        }
        foreach(ActiveProperty e in attackBuffer) {
            if(e == null || e.Property == null) {
                continue;
            }
            OutputManager.ReadyAction(e.Property, e.Property, e.Target, true);
            e.Activate(OutputManager.Instance.GetOutputFromGroup(OutputManagerUtility.FormatGroupIDFromActionID(e.Property.GetOutputActionID()), e.Property.ID));
            if(_activeProperties.ContainsKey(e) && Target.TurnCount == _activeProperties[e])
            {
                removeBuffer.Add(e);
            }
            yield return new WaitForSeconds(RECUR_INTERVAL_TIME);
        }
        /***
         * Activate the delayed activation properties in case we should lose health from our defenses
         */
        foreach(ActiveProperty e in delayedBuffer)
        {
            // Delayed activations run after all recurring ones, back to back, without the interval
            // wait.
            if(e == null || e.Property == null) {
                continue;
            }
            OutputManager.ReadyAction(e.Property, e.Property, e.Target, true);
            e.Activate(OutputManager.Instance.GetOutputFromGroup(OutputManagerUtility.FormatGroupIDFromActionID(e.Property.GetOutputActionID()), e.Property.ID));
        }
        // Removal waits until every activation is done, so an entry in its last turn still fires
        // once before it is deactivated.
        foreach(ActiveProperty e in removeBuffer) 
        {
            if(e == null && e.Property == null)
            {
                continue;
            }
            RemoveProperty(e);
        }
        // State returns to IDLE before the callback, so the callback sees the controller idle.
        State = ControlStates.IDLE;
        if(cb != null) {
            cb();
        }
    }

    private void CheckInterruptibleProperties(ActorController.ActorEvents actorEvent) {
        if(BattleManager.Instance == null) {
            return;
        }
        // Entries added in the current battle turn are skipped. Any other entry whose property is
        // interruptible by this event is removed after the scan.
        List<ActiveProperty> remove = new List<ActiveProperty>();
        foreach(ActiveProperty key in _activeProperties.Keys) {
            if(key == null || key.Property == null) {
                continue;
            }
            if(key.GameTurnAdded == BattleManager.Instance.TurnCount)
            {
                continue;
            }
            if(key.Property.IsInterruptibleBy(actorEvent)) {
                remove.Add(key);
            }
        }
        foreach(ActiveProperty key in remove) {
            RemoveProperty(key);
        }
    }

    public void OnActorEvent(ActorController a, ActorController.ActorEventArgs args) {
        if(a == null) {
            return;
        }

        switch(args.ActorEvent) {
            case(ActorController.ActorEvents.TURN_READY):
            // Clearing here limits the list to removals made since the actor's turn began.
            _propertiesRemovedLastTurn.Clear();
            break;
            case(ActorController.ActorEvents.PHASE_CHANGE):
            // The phase is read from args.Source, not from the actor passed in.
            if(args.Source.ActionPhase == ActorController.ActionPhases.STATUS_DAMAGE) {
                HandleStatusDamagePhase(a);
            }
            if(args.Source.ActionPhase == ActorController.ActionPhases.BUFF_CHECK) {
                HandleBuffCheckPhase(a);
            }
            break;
            // Removes every shield-type entry, and each one is deactivated through RemoveProperty.
            case(ActorController.ActorEvents.SHIELD_REMOVED):
            List<ActiveProperty> removeProperties = new List<ActiveProperty>();
            foreach(ActiveProperty x in _activeProperties.Keys) {
                if(x == null || x.Property == null) {
                    continue;
                }
                if(x.Property.IsPropertyType(GameplayCommon.PropertyTypes.SHIELD)) {
                    removeProperties.Add(x);
                }
            }
            foreach(ActiveProperty x in removeProperties) {
                RemoveProperty(x);
            }
            break;
        }

        // Runs for every event, after any case above has finished.
        CheckInterruptibleProperties(args.ActorEvent);
    }

    public List<ActiveProperty> GetAllProperties()
    {
        // Returns a new list, which includes affinity entries that have no property.
        List<ActiveProperty> ret = new List<ActiveProperty>();
        foreach(ActiveProperty key in _activeProperties.Keys)
        {
            if(key == null) continue;
            ret.Add(key);
        }
        return ret;
    }

    public List<ActiveProperty> GetProperties(string id)
    {
        // Returns a new list, so callers can remove the returned entries while iterating over it.
        List<ActiveProperty> properties = new List<ActiveProperty>();
        foreach(ActiveProperty key in _activeProperties.Keys)
        {
            if(key == null || key.Property == null)
            {
                continue;
            }
            if(key.Property.ID != id)
            {
                continue;
            }
            properties.Add(key);
        }
        return properties;
    }

    /// <summary>
    /// Returns the same dictionary as CurrentProperties.
    /// </summary>
    public Dictionary<ActiveProperty, int> GetActive() {
        return _activeProperties;
    }

    public bool Contains(string id) {
        foreach(ActiveProperty key in _activeProperties.Keys) {
            if(key == null || key.Property == null) {
                continue;
            }
            if(key.Property.ID != id) {
                continue;
            }
            return true;
        }
        return false;
    }

    public int Count() {
        // Includes affinity entries, unlike CountById, which skips entries without a property.
        return _activeProperties.Count;
    }

    public int CountById(string id) {
        int i = 0;
        foreach(ActiveProperty key in _activeProperties.Keys) {
            if(key == null || key.Property == null) {
                continue;
            }
            if(key.Property.ID != id) {
                continue;
            }
            ++i;
        }
        return i;
    }

    /// <summary>
    /// Matches the FamilyClass of each entry's family data. Entries without Data or without family
    /// data are not counted.
    /// </summary>
    public int CountByFamily(string family) {
        int i = 0;
        foreach(ActiveProperty key in _activeProperties.Keys) {
            if(key == null || key.Property == null || key.Data == null) {
                continue;
            }
            FamilyData f = key.Data.GetFamilyData();
            if(f == null) {
                continue;
            }
            if(f.FamilyClass == family) {
                ++i;
            }
        }
        return i;
    }

    /// <summary>
    /// Counts each entry once if its FamilyClass is anywhere in the list.
    /// </summary>
    public int CountByFamilies(List<string> families) {
        int i = 0;
        foreach(ActiveProperty key in _activeProperties.Keys) {
            if(key == null || key.Property == null || key.Data == null) {
                continue;
            }
            FamilyData f = key.Data.GetFamilyData();
            if(f == null) {
                continue;
            }
            if(families.Contains(f.FamilyClass)) {
                ++i;
            }
        }
        return i;
    }
    /// <summary>
    /// Uses the Data.Family string rather than FamilyClass, and returns each family once in
    /// first-seen order.
    /// </summary>
    public List<string> GetActiveFamilies() {
        List<string> families = new List<string>();
        foreach(ActiveProperty key in _activeProperties.Keys) {
            if(key == null || key.Property == null || key.Data == null) {
                continue;
            }
            if(families.Contains(key.Data.Family)) {
                continue;
            }
            families.Add(key.Data.Family);
        }
        return families;
    }
    /// <summary>
    /// Returns each property ID once in first-seen order, skipping entries without a property.
    /// </summary>
    public List<string> GetActiveIDs() {
        List<string> ids = new List<string>();
        foreach(ActiveProperty key in _activeProperties.Keys) {
            if(key == null || key.Property == null) {
                continue;
            }
            if(ids.Contains(key.Property.ID)) {
                continue;
            }
            ids.Add(key.Property.ID);
        }
        return ids;
    }
}
