/*
 * Filters battle events down to the ones that should fire a listener callback. Init registers the
 * trigger with BattleManager.Instance, subscribes a listener and stores the Source and Parent that
 * later checks start from; Unitialize undoes the registration and subscription.
 * OnBattleManagerEvent first resets the activation count at turn or empower boundaries. It then
 * rejects the event on the activation limit, category, specific event, local or global scope,
 * targeting, initiator type and Condition.CheckAll, in that order. Events that pass count toward
 * TriggerThreshold, and Activate then raises OnTriggered with a TriggerPayload.
 */
using System;
using System.Collections.Generic;

namespace BridaRio
{
    [Serializable]
    public class Trigger : IBattleManagerListener , IRenderable
    {
        public enum ActivationLimitingTypes
        {
            LIFETIME,
            TURN,
            EMPOWERED,
            ANY_TURN
        }
		
        /// <summary>
        /// Number of fully qualifying events needed per activation. With 3 and
        /// ResetThresholdCountOnActivation on, the trigger activates on the 3rd, 6th and 9th event;
        /// with it off, on the 3rd and every event after it.
        /// </summary>
        public int TriggerThreshold = 1;
        private int _triggerThresholdCount;
        public bool ResetThresholdCountOnActivation = true;
        public bool CounterAction = false;
        /// <summary>
        /// ReceiveLocalEventsOnly defaults to on and ReceiveGlobalEventsOnly to off. With both on,
        /// an event must pass both tests in OnBattleManagerEvent.
        /// </summary>
        public bool ReceiveGlobalEventsOnly = false;
        public bool ReceiveLocalEventsOnly = true;
        /// <summary>
        /// When set, no activation happens once _activationCount reaches MaxActivationCount, until
        /// the limiting type resets the count.
        /// </summary>
        public bool LimitActivations = false;
        public int MaxActivationCount = 1;
        private int _activationCount = 0;
        /// <summary>
        /// LIFETIME never resets the count. TURN resets it when the actor above Source enters
        /// PLAYER_ACTIONS, ANY_TURN when any actor does, and EMPOWERED on DEACTIVATED_EMPOWER from
        /// the ability above Source.
        /// </summary>
        public ActivationLimitingTypes ActivationLimitingType = ActivationLimitingTypes.LIFETIME;
        [NonSerialized]
        public bool DebugMe = false;
        /// <summary>
        /// Chooses whether conditions are evaluated against the event's initiator or against
        /// Source. Source is passed as the SOURCE focus either way.
        /// </summary>
        public bool UseInitiatorForConditions = true;
        /// <summary>
        /// When set, the event passes only if Source's ConditionalTargetType ancestor is among the
        /// initiator's targets. The following flag narrows that to the initiator's last immediate
        /// targets.
        /// </summary>
        public bool SourceIsTargetOfConditional = false;
        public bool SourceIsImmediateTargetOfConditional = false;
        public GameplayCommon.CoreTypes ConditionalTargetType = GameplayCommon.CoreTypes.ABILITY;
        /// <summary>
        /// Only the event field that matches EventCategory is compared; the other three are
        /// ignored.
        /// </summary>
        public AbilityController.AbilityEvents AbilityEvent = AbilityController.AbilityEvents.NONE;
        public BattleManager.BattleManagerEvents BattleManagerEvent = BattleManager.BattleManagerEvents.NONE;
        public ActorController.ActorEvents ActorEvent = ActorController.ActorEvents.NONE;
        public PropertyController.PropertyEvents PropertyEvent = PropertyController.PropertyEvents.NONE;
        public BattleManager.BattleManagerEventCategories EventCategory = BattleManager.BattleManagerEventCategories.ACTOR;
        public Condition.LogicTypes ConditionLogicType = Condition.LogicTypes.OR;
        public List<Condition> TriggerConditions = new List<Condition>();
        public event Action<TriggerPayload> OnTriggered;
        public GameplayCommon.CoreTypes CoreTypeForLocalEvents = GameplayCommon.CoreTypes.ABILITY;
        /// <summary>
        /// Ancestor type used by the global-scope test, just as CoreTypeForLocalEvents is used by
        /// the local test.
        /// </summary>
        public GameplayCommon.CoreTypes CoreTypeForGlobalEvents = GameplayCommon.CoreTypes.ABILITY;
        public GameplayCommon.FocusTypes FocusType = GameplayCommon.FocusTypes.SOURCE;
        public int ActivationCount
        {
            get
            {
                return _activationCount;
            }
        }

        /// <summary>
        /// The object that scope, targeting and turn checks start from. Only the three-argument
        /// Init sets it.
        /// </summary>
        public IConditional Source { get; private set; }

        public IConditional Parent { get; private set; }

        private BridaRioConfig _editorConfig;

        public bool Collapsed { get; set; }

        public string DisplayName
        {
            get
            {
                return this.GetTriggerRequirementsString();
            }
        }

        /// <summary>
        /// Null entries are skipped, and every other trigger gets the same listener, source and
        /// parent.
        /// </summary>
        public static void InitGroup(List<Trigger> triggers, ITriggerListener l, IConditional source, IConditional parent)
        {
	     
            foreach (Trigger t in triggers)
            {
                if (t == null)
                    continue;
                t.Init(l, source, parent);
            }
        }

        public static void UnInitGroup(List<Trigger> triggers, ITriggerListener l)
        {
            foreach (Trigger t in triggers)
            {
                if (t == null)
                    continue;
                t.Unitialize(l);
            }
        }

	  	
        /// <summary>
        /// Without a BattleManager instance, nothing is registered or subscribed. Removing the
        /// listener before adding it keeps a single subscription per listener across repeated Init
        /// calls. This overload leaves Source and Parent as they were.
        /// </summary>
        public void Init(ITriggerListener l)
        {
            if (BattleManager.Instance != null)
            {
                BattleManager.Instance.RegisterBattleEventHandler(this);
            }
            else
            {
                return;
            }

            this.OnTriggered -= (l.OnTriggered);
            this.OnTriggered += (l.OnTriggered);
        }

        public void Init(ITriggerListener l, IConditional source, IConditional parent)
        {
            if (BattleManager.Instance != null)
            {
                BattleManager.Instance.RegisterBattleEventHandler(this);
            }
            else
            {
                return;
            }

            this.OnTriggered -= (l.OnTriggered);
            this.OnTriggered += (l.OnTriggered);
            this.Source = source;
            this.Parent = parent;
        }

        /// <summary>
        /// The count rises even when no listener is subscribed, so activation limits still apply.
        /// </summary>
        private void Activate(TriggerPayload payload)
        {
            _activationCount++;
            if (this.OnTriggered != null)
            {
                this.OnTriggered(payload);    
            }
        }

        /// <summary>
        /// A category with no case leaves match false, so no event matches.
        /// </summary>
        private bool CheckEventMatch(BattleManager.BattleManagerEventArgs args)
        {
            bool match = false;
            switch (this.EventCategory)
            {
                case BattleManager.BattleManagerEventCategories.ACTOR:
                    match = args.ActorEvent == this.ActorEvent;
                    break;
                case BattleManager.BattleManagerEventCategories.ABILITY:
                    match = args.AbilityEvent == this.AbilityEvent;
                    break;
                case BattleManager.BattleManagerEventCategories.PROPERTY:
                    match = args.PropertyEvent == this.PropertyEvent;
                    break;
                case BattleManager.BattleManagerEventCategories.BATTLE:
                    match = args.BattleManagerEvent == this.BattleManagerEvent;
                    break;
                default:
                    break;
            }
            return match;
        }

        /// <summary>
        /// Requires the initiator's runtime type to fit the category, while BATTLE and unknown
        /// categories accept any initiator. For ACTOR, CounterAction is updated before the type
        /// test, so it changes even when the check then fails.
        /// </summary>
        private bool CheckInitiatorMatch(IConditional initiator)
        {
			switch (this.EventCategory)
			{
				case BattleManager.BattleManagerEventCategories.ACTOR:
					ActorController actor = initiator as ActorController;
					if (initiator != SearchUpwards(this.Source, GameplayCommon.CoreTypes.ACTOR))
					{
					    // Set whenever an actor event comes from an actor other than the one above
					    // Source. Cleared when the event comes from that actor.
					    CounterAction = true;
					}
					else
					{
					    CounterAction = false;
					}

					if (actor == null)
					{
						return false;
					}
					break;  
					    
				case BattleManager.BattleManagerEventCategories.PROPERTY:
					PropertyController prop = initiator as PropertyController;
					if (prop == null)
					{
						return false;
					}
					break;

				case BattleManager.BattleManagerEventCategories.ABILITY:
					AbilityController ab = initiator as AbilityController;
					if (ab == null)
					{
						return false;
					}
					break;

				case BattleManager.BattleManagerEventCategories.BATTLE:
                    // don't need to do anything here
					break;

				default:
					break;
			}

			return true;
	   } 

        
        public void OnBattleManagerEvent(BattleManager.BattleManagerEventArgs args)
        {
            if (args == null)
            {
                return;
            }
            // Resets run before the limit check below, so the very event that starts a new turn or
            // ends an empower can itself activate the trigger.
            if(args.BattleManagerEventCategory == BattleManager.BattleManagerEventCategories.ACTOR
               && args.ActorEvent == ActorController.ActorEvents.PHASE_CHANGE && LimitActivations)
            {
                if (this.ActivationLimitingType == ActivationLimitingTypes.TURN ||
                    this.ActivationLimitingType == ActivationLimitingTypes.ANY_TURN)
                {
                    IConditional source = SearchUpwards(this.Source, GameplayCommon.CoreTypes.ACTOR);
                    if (source == args.Initiator 
                        || this.ActivationLimitingType == ActivationLimitingTypes.ANY_TURN)
                    {
                        ActorController.ActorEventArgs actorArgs = args.Args as ActorController.ActorEventArgs;
                        if (actorArgs.Phase == ActorController.ActionPhases.PLAYER_ACTIONS)
                        {
                            _activationCount = 0;
                        }
					 
                    }
                }
            }
            else if (args.BattleManagerEventCategory == BattleManager.BattleManagerEventCategories.ABILITY
                     && args.AbilityEvent == AbilityController.AbilityEvents.DEACTIVATED_EMPOWER && LimitActivations 
                     && ActivationLimitingType ==  ActivationLimitingTypes.EMPOWERED)
            {
                IConditional source = SearchUpwards(this.Source, GameplayCommon.CoreTypes.ABILITY);
                if(source == args.Initiator)
                {
                    _activationCount = 0;
                }
            }

            if(LimitActivations && _activationCount >= MaxActivationCount)
            {
                return;
            }

            // The category must match before the specific event is compared in CheckEventMatch.
            if(EventCategory != args.BattleManagerEventCategory)
                return;
		  
            if (!CheckEventMatch(args))
            {
                return;
            }

            // A local event passes when the initiator is a direct child of Source. Failing that,
            // both must resolve to the same non-null CoreTypeForLocalEvents ancestor.
            if (ReceiveLocalEventsOnly)
            {
                IConditional sourceType = SearchUpwards(this.Source, CoreTypeForLocalEvents);
                IConditional initiatorType = SearchUpwards(args.Initiator, CoreTypeForLocalEvents);
                if (!IsChild(this.Source, args.Initiator))
                {
                    if (sourceType == null || initiatorType == null)
                    {
                        return;
                    }
                    if (sourceType != initiatorType)
                    {
                        return;
                    }
                }
            }

            // Rejects events whose initiator shares Source's CoreTypeForGlobalEvents ancestor.
            // When neither has one, both are null and equal, so the event is rejected as well.
            if (ReceiveGlobalEventsOnly)
            {
                IConditional InitiatorIsAbility = SearchUpwards(args.Initiator, CoreTypeForGlobalEvents);
                IConditional sourceType = SearchUpwards(this.Source, CoreTypeForGlobalEvents);
                if (sourceType == InitiatorIsAbility)
                {
                    return;
                }
			
            }
            if (SourceIsTargetOfConditional)
		    {
		        List<IConditional> initiatorTargets = new List<IConditional>();
			
		        if (SourceIsImmediateTargetOfConditional)
		        {
		            initiatorTargets = args.Initiator.GetLastImmediateTargets();
		        }
		        else
		        {
		            initiatorTargets = args.Initiator.GetTargets();
		        }

		        bool passed = false;
		        IConditional sourceAbility = Trigger.SearchUpwards(this.Source, ConditionalTargetType);
		        // Targets are compared at the ConditionalTargetType level, and targets without
		        // such an ancestor are skipped.
		        for (int i = 0; i < initiatorTargets.Count; i++)
		        {
		            IConditional target = Trigger.SearchUpwards(initiatorTargets[i], ConditionalTargetType);
		            if (target == null)
		            {
		                continue;
		            }
		            if (target == sourceAbility)
		            {
		                passed = true;
		                break;
		            }
		        }
		        if (!passed)
		        {
		            return;
				}
		    }

            // The initiator type is checked only after the scope and targeting filters, so
            // CounterAction is updated only for events that reach this point.
            if (!this.CheckInitiatorMatch(args.Initiator))
            {
                return;
            }
            IConditional conditionalToCheck = UseInitiatorForConditions ? args.Initiator : Source;
            if (!Condition.CheckAll(conditionalToCheck, TriggerConditions, ConditionLogicType, this.Source))
            {
                return;
            }
            // Only events that passed every filter and condition count toward the threshold.
            _triggerThresholdCount++;
            if(_triggerThresholdCount < TriggerThreshold)
            {
                return;
            }

            // Without this reset, the count stays at or above the threshold, so every later
            // qualifying event activates.
            if (ResetThresholdCountOnActivation)
            {
                _triggerThresholdCount = 0;
            }
            TriggerPayload payload = new TriggerPayload();
            payload.EventData = args;
            payload.TriggerSource = this;
            Activate(payload);
        }
        
        public bool Render()
        {
            bool changed = false;

            return changed;
        }

        /// <summary>
        /// These overloads return true only when the category matches and the event is equal.
        /// BATTLE events have no overload.
        /// </summary>
        public bool IsTriggeredByEventType(ActorController.ActorEvents actorEvent)
        {
            if (this.EventCategory != BattleManager.BattleManagerEventCategories.ACTOR)
            {
                return false;
            }
            if (this.ActorEvent == actorEvent)
            {
                return true;
            }
            return false;
        }

        public bool IsTriggeredByEventType(AbilityController.AbilityEvents abilityEvent)
        {
            if (this.EventCategory != BattleManager.BattleManagerEventCategories.ABILITY)
            {
                return false;
            }
            if (this.AbilityEvent == abilityEvent)
            {
                return true;
            }
            return false;
        }

        public bool IsTriggeredByEventType(PropertyController.PropertyEvents propertyEvent)
        {
            if (this.EventCategory != BattleManager.BattleManagerEventCategories.PROPERTY)
            {
                return false;
            }
            if (this.PropertyEvent == propertyEvent)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns source itself when it already has coreType, otherwise the nearest ancestor along
        /// Parent that does, or null. For example, searching from an ability under an actor for
        /// ACTOR yields that actor.
        /// </summary>
        public static IConditional SearchUpwards(IConditional source, GameplayCommon.CoreTypes coreType)
        {
            IConditional searchConditional = source;
            if (searchConditional == null)
            {
                return null;
            }
            else if (searchConditional.CoreType == coreType)
            {
                return searchConditional;
            }
            else
            {
                for (IConditional parent = searchConditional.Parent; parent != null; parent = parent.Parent)
                {
                    if (parent.CoreType == coreType)
                    {
                        return parent;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks only at the direct children returned by GetChildren, using reference equality on
        /// the interface. A null source gives false.
        /// </summary>
        public static bool IsChild(IConditional source, IConditional conditional)
        {
            if (source == null)
            {
                return false;
            }
            foreach (IConditional child in source.GetChildren())
            {
                if (child == conditional)
                {
                    return true;
                }
            }
            return false;
        }

    

        /// <summary>
        /// Produces text such as "On ACTOR " followed by the event name, or "Not Implemented" for a
        /// category with no case.
        /// </summary>
        public string GetTriggerRequirementsString()
        {
            string condition = string.Empty;
            switch (this.EventCategory)
            {
                case BattleManager.BattleManagerEventCategories.ACTOR:
                    condition = "On " + EventCategory + " " + this.ActorEvent;
                    break;
                case BattleManager.BattleManagerEventCategories.ABILITY:
                    condition = "On " + EventCategory + " " + this.AbilityEvent;
                    break;
                case BattleManager.BattleManagerEventCategories.PROPERTY:
                    condition = "On " + EventCategory + " " + this.PropertyEvent;
                    break;
                case BattleManager.BattleManagerEventCategories.BATTLE:
                    condition = "On " + EventCategory + " " + this.BattleManagerEvent;
                    break;
                default:
                    condition = "Not Implemented";
                    break;
            }
            return condition;
        }

        /// <summary>
        /// Unlike the method above, BATTLE has no case here and yields "Not Implemented.".
        /// </summary>
        public string SubEventToString()
        {
            switch (this.EventCategory)
            {
                case BattleManager.BattleManagerEventCategories.ACTOR:
                    return this.ActorEvent.ToString();
                case BattleManager.BattleManagerEventCategories.ABILITY:
                    return this.AbilityEvent.ToString();
                case BattleManager.BattleManagerEventCategories.PROPERTY:
                    return this.PropertyEvent.ToString();
                default:
                    return "Not Implemented.";
            }
        }

        /// <summary>
        /// With no BattleManager instance this returns early, leaving the listener subscribed.
        /// </summary>
        public void Unitialize(ITriggerListener l)
        {
            if (BattleManager.Instance == null)
            {
                return;
            }
            this.OnTriggered -= (l.OnTriggered);
            BattleManager.Instance.UnregisterBattleEventHandler(this);
		
        }
 
 

        /// <summary>
        /// Handed to every OnTriggered subscriber, carrying the trigger that fired and the event
        /// arguments that caused it.
        /// </summary>
        public class TriggerPayload
        {
            public Trigger TriggerSource;
            public BattleManager.BattleManagerEventArgs EventData;
        }
    }
}
