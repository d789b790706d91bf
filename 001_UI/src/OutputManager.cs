using System.Collections.Generic;
using System;
using UnityEngine;
using BridaRio;
using Newtonsoft.Json;
using GameplayCommon;

/// <summary>
/// Manages all actions and their accompying outputs
/// </summary>
public class OutputManager : MonoBehaviour
{
    // the size at which we check to purge actions that have been activated
    private const int CLEAR_THRESHOLD = 100;
    // how often to clear actions that have been activated
    private const int CLEAR_BUFFER_SIZE = 10;

    /// <summary>
    /// A tag that marks an action as initiated by an ability
    /// </summary>
    public const string ABILITY_ACTIVATOR_TAG = "(AB)";
    /// <summary>
    /// A tag that marks an action as initiated by a property
    /// </summary>
    public const string PROPERTY_ACTIVATOR_TAG = "(PR)";
    /// <summary>
    /// A tag that marks an action as having no associated property
    /// </summary>
    public const string GENERIC_ACTIVATOR_TAG = "(GE)";

    /// <summary>
    /// Primary collection of cached outputs
    /// </summary>
    private Dictionary<string, OutputAction> _actions = new Dictionary<string, OutputAction>();

    /// <summary>
    /// The OutputManager singleton instance
    /// </summary>
    public static OutputManager Instance { get; private set; }

    /// <summary>
    /// One Unity Hook
    /// </summary>
    public void Awake()
    {
        // connect the singleton instance
        Instance = this;
    }

    #region Static Methods For Enqueing Output To Player
    /// <summary>
    /// Sets the dictionary with previously executed actions
    /// </summary>
    /// <param name="actions">The set of executed actions</param>
    public void ApplyPreviousHistory(Dictionary<string, OutputAction> actions)
    {
        // The passed dictionary is kept by reference rather than copied, so later readies and
        // activations add to the caller's dictionary and a null argument leaves every lookup below
        // failing.
        _actions = actions;
    }

    /// <summary>
    /// Builds a dictionary of actions from the output acquired from the rules, keyed by ActionID.
    /// </summary>
    /// <param name="outputData">The list of outputs obtained from the rules</param>
    /// <returns>A dictionary of actions containing the output they asscociate with</returns>
    public static Dictionary<string, OutputAction> BuildActionSetFromOutputList(List<OutputData> outputData)
    {
        // Outputs that share an ActionID collapse into one action; the first output seen sets its
        // hit value and target, and later ones only add to Outputs.
        Dictionary<string, OutputAction> actions = new Dictionary<string, OutputAction>();
        for (int i = 0; i < outputData.Count; i++)
        {
            OutputData data = outputData[i];

            if (data == null)
            {
                continue;
            }

            // Outputs with no ActionID cannot be keyed, so they are dropped instead of being
            // grouped under an empty key.
            if (string.IsNullOrEmpty(data.ActionID))
            {
                continue;
            }

            if (actions.ContainsKey(data.ActionID))
            {
                actions[data.ActionID].Outputs.Add(data);
            }
            else
            {
                OutputAction action = new OutputAction();
                action.Initialize(data.ActionID, data.HitValue, data.Target);
                action.Outputs.Add(data);
                actions.Add(data.ActionID, action);
            }
        }

        return actions;
    }

    /// <summary>
    /// Queries the Rule system to provide all outputs since a starting point
    /// </summary>
    /// <param name="sinceTurn">The turn to delineate the starting consideration</param>
    /// <returns>Returns a copy of all outputs that have been processed</returns>
    public static List<OutputData> GetAllOutputData(int sinceTurn = -1, int currentTurn = -1)
    {
        // With no manager in the scene, callers get an empty list rather than null.
        if (Instance == null)
        {
            return new List<OutputData>();
        }

        return Instance.InternalGetAllOutputData(sinceTurn, currentTurn);
    }

    /// <summary>
    /// Outputs an action target, amount, and attribute expediated for readiness and activation
    /// </summary>
    /// <param name="uniqueGameID">The unique id of the action originator</param>
    /// <param name="attribute">Attribute to modify</param>
    /// <param name="count">The number of generic actions the source has activated</param>
    /// <param name="amount">Amount of modification</param>
    /// <param name="source">The actor the action comes from</param>
    /// <param name="target">The target to deliver to</param>
    public static void ActivateGenericAction(int uniqueGameID, string attribute, int count, int amount, ActorController source, ActorController target)
    {
        // A zero amount would change nothing, so it never creates an action or bumps the source's
        // generic action count.
        if (Instance == null || amount == 0)
        {
            return;
        }

        Instance.InternalActivateGenericAction(uniqueGameID, attribute, count, amount, source, target);
    }

    /// <summary>
    /// Primary id 0 and secondary id -1 give generic ids such as "(0,-1)(GE)" followed by the
    /// attribute, the owner id, "_" and the count.
    /// </summary>
    public string GetGenericOutputActionID(int uniqueGameID, string id, int count, int primaryID, int secondaryID)
    {
        return OutputManagerUtility.FormatActionID(uniqueGameID, GENERIC_ACTIVATOR_TAG, id, count, primaryID, secondaryID);
    }

    /// <summary>
    /// Readies and immediately activates an action
    /// </summary>
    /// <param name="propertyID">The unique ID of the property spawning the action</param>
    /// <param name="activator">The action activator</param>
    /// <param name="initiator">The initiator of the action through a rule</param>
    /// <param name="target">The target that the action is to be applied to</param>
    /// <param name="primaryActionID">The primary action ID. Usually the turn index</param>
    /// <param name="secondaryActionID">The secondary action ID</param>
    /// <param name="forceHit">Whether to overwrite the combat manager hit consideration</param>
    public static void ReadyAndActivateAction(string propertyID, IOutputActivator activator, IConditional initiator, ActorController target, int primaryActionID = 0, int secondaryActionID = -1, bool forceHit = false)
    {
        if (Instance == null)
        {
            return;
        }

        // ready and activate the action
        Instance.InternalReadyAndActivateOutput(propertyID, activator, initiator, target, primaryActionID, secondaryActionID, forceHit);
    }

    /// <summary>
    /// Readies an output from an action activator
    /// </summary>
    /// <param name="activator">The action activator</param>
    /// <param name="initiator">The initiator of the action through a rule</param>
    /// <param name="target">The target that the action is to be applied to</param>
    /// <param name="forceHit">Whether to overwrite the combat manager hit consideration</param>
    public static void ReadyAction(IOutputActivator activator, IConditional initiator, ActorController target, bool forceHit = false)
    {
        if (Instance == null)
        {
            return;
        }

        // ready the action
        Instance.InternalReadyOutputAction(activator, initiator, target, forceHit);
    }

    public static void ReadyAction(IOutputActivator activator, IConditional initiator, List<ActorController> targets)
    {
        if (Instance == null)
        {
            return;
        }

        // ready the action
        Instance.InternalReadyOutputAction(activator, initiator, targets);
    }

    /// <summary>
    /// Activates an actions entire output
    /// </summary>
    /// <param name="actionID">The action to activate</param>
    public static void ActivateAction(string actionID)
    {
        if (Instance == null)
        {
            return;
        }

        // activate the action
        Instance.InternalActivateAction(actionID);
    }

    /// <summary>
    /// Activates an output from an action, applying it to an associated target property
    /// </summary>
    /// <param name="actionID">The ID of the action to activate outputs from</param>
    /// <param name="propertyID">The ID of the property that spawned the action, targeted by the output</param>
    /// <param name="forceHit">Whether to overwrite the combat manager hit consideration</param>
    public static void ActivateOutput(string actionID, string propertyID, bool forceHit = false)
    {
        if (Instance == null)
        {
            return;
        }

        Instance.InternalActivateActionOutput(actionID, propertyID, forceHit);
    }
    #endregion

    #region Internal Static Method Implementation
    /// <summary>
    /// -1 disables either bound. The range is exclusive of sinceTurn and inclusive of currentTurn:
    /// since 3 and current 5 keeps outputs built in turns 4 and 5.
    /// </summary>
    private List<OutputData> InternalGetAllOutputData(int sinceTurn = -1, int currentTurn = -1)
    {
        List<OutputData> outputData = new List<OutputData>();

        if (_actions == null || _actions.Count == 0)
        {
            return outputData;
        }

        // Results follow dictionary enumeration order, which is not guaranteed to be insertion or
        // turn order.
        foreach (string key in _actions.Keys)
        {
            OutputAction action = _actions[key];

            if (action == null)
            {
                continue;
            }

            for (int j = 0; j < action.Outputs.Count; j++)
            {
                OutputData output = action.Outputs[j];

                if (output == null)
                {
                    continue;
                }

                if (sinceTurn != -1 && output.TurnConstructed <= sinceTurn)
                {
                    continue;
                }

                if (currentTurn != -1 && output.TurnConstructed > currentTurn)
                {
                    continue;
                }

                outputData.Add(output);
            }
        }

        return outputData;
    }

    private void InternalActivateGenericAction(int uniqueGameID, string attribute, int count, int amount, ActorController source, ActorController target)
    {
        if (target == null || source == null)
        {
            return;
        }

        OutputManager.OutputAction genericAction = new OutputAction();
        // The id depends on the count, so the same source can fire the same attribute again only
        // after its GenericActionCount moves on.
        string actionID = GetGenericOutputActionID(uniqueGameID, attribute, count, 0, -1);

        // ready the action to be activated
        genericAction.GenericReady(attribute, actionID, CLEAR_THRESHOLD, amount, source, target);

        // make sure we have not already activated this action
        if (_actions.ContainsKey(genericAction.ActionID))
        {
            return;
        }

        if (string.IsNullOrEmpty(genericAction.ActionID))
        {
            return;
        }

        // The count is raised only after both checks pass, so a duplicate or empty id does not use
        // up a count value.
        source.GenericActionCount++;

        // just modify the attribute since no property is associated
        genericAction.Outputs[0].TotalApplied = ActorAttributeMappings.AdjustAttributeByID(target, attribute, amount, ModTypes.ADD);
        _actions.Add(genericAction.ActionID, genericAction);
    }

    private void InternalReadyAndActivateOutput(string propertyID, IOutputActivator activator, IConditional initiator, ActorController target, int primaryActionID = 0, int secondaryActionID = -1, bool forceHit = false)
    {
        string aid = activator.GetOutputActionID(primaryActionID, secondaryActionID);

        // Readying is skipped when the id is already known, so a second call activates the stored
        // action again instead of replacing it.
        if (!_actions.ContainsKey(aid))
        {
            InternalReadyOutputAction(activator, initiator, target, forceHit);
        }

        // If readying produced no action under this id, the activation below returns without doing
        // anything.
        InternalActivateActionOutput(aid, propertyID, forceHit);
    }

    private void InternalReadyOutputAction(IOutputActivator activator, IConditional initiator, ActorController target, bool forceHit = false)
    {
        // The single target is wrapped in a list so both overloads share one readying path.
        List<ActorController> actorTargets = new List<ActorController>();
        actorTargets.Add(target);
        InternalReadyOutputAction(activator, initiator, actorTargets, forceHit);
    }

    private void InternalReadyOutputAction(IOutputActivator activator, IConditional initiator, List<ActorController> targets, bool forceHit = false)
    {
        List<OutputAction> actionSet = activator.CreateOutputActionSet(targets, initiator, forceHit);

        if (actionSet.Count == 0)
        {
            return;
        }

        // track the actions in the dictionary
        for (int i = 0; i < actionSet.Count; i++)
        {
            OutputAction action = actionSet[i];
            // make sure we have not already activated this action
            if (_actions.ContainsKey(action.ActionID))
            {
                continue;
            }

            // Action ids may be empty, for example when GetUniqueActionID runs with no manager
            // instance, and such actions are never stored.
            if (string.IsNullOrEmpty(action.ActionID))
            {
                continue;
            }

            // store the action
            _actions.Add(action.ActionID, action);
        }
    }

    private void InternalActivateAction(string actionID)
    {
        // Unknown ids are ignored, so activating before readying does nothing.
        if (!_actions.ContainsKey(actionID))
        {
            return;
        }

        OutputAction action = _actions[actionID];

        if (action == null)
        {
            return;
        }

        // activate all outputs from the action
        action.ActivateAllOutput();
    }

    private void InternalActivateActionOutput(string actionID, string propertyID, bool forceHit = false)
    {
        if (!_actions.ContainsKey(actionID))
        {
            return;
        }

        OutputAction action = _actions[actionID];

        if (action == null)
        {
            return;
        }

        // activate the output  on the associated property
        action.ActivateOutput(propertyID, forceHit);
    }
    #endregion

    #region Public Action Query Methods
    /// <summary>
    /// Determines whether an action group has been processed
    /// </summary>
    /// <param name="gid">The ID of the group</param>
    /// <returns>Returns whether the group is acknowledged</returns>
    public bool HasGroupID(string gid)
    {
        // This is a linear scan over every stored action, and each GroupID is computed once and
        // cached on first access.
        foreach (string aid in _actions.Keys)
        {
            OutputAction action = _actions[aid];

            if (action == null)
            {
                continue;
            }

            if (action.GroupID == gid)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Determines whether an action id has been processed
    /// </summary>
    /// <param name="aid">The ID of the action to search for</param>
    /// <returns>Returns whether the action is known</returns>
    public bool HasActionID(string aid)
    {
        return _actions.ContainsKey(aid);
    }

    /// <summary>
    /// Retrieves all actions belonging to a group
    /// </summary>
    /// <param name="id">The group to retrieve</param>
    /// <returns>Returns a list of actions</returns>
    public List<OutputAction> GetActionsByGroupID(string id)
    {
        List<OutputAction> actions = new List<OutputAction>();

        foreach (string aid in _actions.Keys)
        {
            OutputAction action = _actions[aid];

            if (action == null)
            {
                continue;
            }

            if (action.GroupID != id)
            {
                continue;
            }

            actions.Add(action);
        }

        return actions;
    }

    /// <summary>
    /// Gets a specified output from an action group, given a property id
    /// </summary>
    /// <param name="groupID">The group to fetch actions from</param>
    /// <param name="propertyID">A unique id to identify output created</param>
    /// <returns>Returns the output data if found, else null</returns>
    public OutputData GetOutputFromGroup(string groupID, string propertyID)
    {
        List<OutputAction> actions = GetActionsByGroupID(groupID);

        for (int i = 0; i < actions.Count; i++)
        {
            OutputAction action = actions[i];

            if (action == null)
            {
                continue;
            }

            for (int j = 0; j < action.Outputs.Count; j++)
            {
                OutputData data = action.Outputs[j];

                if (data == null || data.Controller == null)
                {
                    continue;
                }

                // Only the first matching output in the group is returned, even if several actions
                // carry one for the same property.
                if (data.Controller.ID != propertyID)
                {
                    continue;
                }

                return data;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets actions that are considered sub actions to a primary action given a parent action
    /// </summary>
    /// <param name="action">The parent action to get actions from</param>
    /// <returns>Returns a list of output actions that share the same primary id</returns>
    public List<OutputAction> GetSecondaryActionsForPrimaryAction(OutputAction action)
    {
        List<OutputAction> actions = GetActionsByGroupID(action.GroupID);
        List<OutputAction> subActions = new List<OutputAction>();

        for (int i = 0; i < actions.Count; i++)
        {
            OutputAction subAction = actions[i];

            if (subAction == null)
            {
                continue;
            }

            if (subAction.PrimaryActionID != action.PrimaryActionID)
            {
                continue;
            }

            // Actions with secondary id -1 count as primary actions, so they are never listed as
            // sub actions.
            if (subAction.SecondaryActionID == -1)
            {
                continue;
            }

            if (action == subAction)
            {
                continue;
            }

            subActions.Add(subAction);
        }

        return subActions;
    }

    /// <summary>
    /// Gets an action by its unique action id
    /// </summary>
    /// <param name="actionID">The id to search for</param>
    /// <returns>Returns an output action</returns>
    public OutputAction GetAction(string actionID)
    {
        if (!_actions.ContainsKey(actionID))
        {
            return null;
        }

        return _actions[actionID];
    }
    #endregion

    #region Public Nested OutputActionObject
    /// <summary>
    /// Represents outputs generated by a single action
    /// </summary>
    public class OutputAction
    {
        /// <summary>
        /// Gets the group ID which is the part of the action ID after the first ')'. ie: '(1,-1)(PR)SomeProperty4_0' becomes '(PR)SomeProperty4_0'
        /// </summary>
        public string GroupID
        {
            // The group id is cached on first read, so changing ActionID afterwards leaves it
            // stale unless it was empty.
            get
            {
                if (string.IsNullOrEmpty(_gid))
                {
                    _gid = OutputManagerUtility.FormatGroupIDFromActionID(ActionID);
                }

                return _gid;
            }
        }
        private string _gid = string.Empty;

        /// <summary>
        /// The action ID which describes the unique aspects of itself.
        /// </summary>
        public string ActionID;

        /// <summary>
        /// Gets the primary action ID this action ties to (ie: Action Number '1' from '(1,1)(AB)SomeAbility_SMC4')
        /// </summary>
        public int PrimaryActionID
        {
            get
            {
                // The characters between the first '(' and the following ',' are parsed, so
                // "(12,-1)..." gives 12, and a non-number gives 0.
                int paid = 0;
                if (string.IsNullOrEmpty(ActionID))
                {
                    return paid;
                }

                int st = ActionID.IndexOf('(');
                if (st == -1)
                {
                    return paid;
                }

                if (st + 1 > ActionID.Length - 1)
                {
                    return paid;
                }

                int en = ActionID.IndexOf(',', st + 1);
                string strnum = en == -1 ? ActionID.Substring(st + 1, 1) : ActionID.Substring(st + 1, en - st - 1);
                if (string.IsNullOrEmpty(strnum))
                {
                    return paid;
                }

                int.TryParse(strnum, out paid);

                return paid;
            }
        }

        /// <summary>
        /// Gets the secondary action ID this action ties to (ie: Action Number '1' from '(1,1)(AB)SomeAbility_SMC4')
        /// </summary>
        public int SecondaryActionID
        {
            get
            {
                // One character after the comma is parsed, or two when it starts with '-': ",-1)"
                // gives -1 and ",12)" gives 1.
                int said = -1;

                if (string.IsNullOrEmpty(ActionID))
                {
                    return said;
                }

                int st = ActionID.IndexOf(',');
                if (st == -1)
                {
                    return said;
                }

                if (st + 1 > ActionID.Length - 1)
                {
                    return said;
                }

                string strnum = ActionID.Substring(st + 1, 1);
                if (strnum == "-")
                {
                    strnum = ActionID.Substring(st + 1, 2);
                }

                if (string.IsNullOrEmpty(strnum))
                {
                    return said;
                }

                int.TryParse(strnum, out said);

                return said;
            }
        }

        public GameObject MoveTarget;
        public ActorController ActionTarget;
        /// <summary>
        /// Uses CLEAR_THRESHOLD as the default mod value.
        /// </summary>
        public int OutputMod = CLEAR_THRESHOLD;

        public bool Activated;
        public List<OutputData> Outputs = new List<OutputData>();

        public void Initialize(string aid, int mod, ActorController target)
        {
            ActionID = aid;
            OutputMod = mod;
            ActionTarget = target;
        }

        /// <summary>
        /// Applies output values to a matching property
        /// </summary>
        /// <param name="propertyID">The property to find and apply to</param>
        /// <param name="forceHit">Whether to overwrite the combat manager hit consideration</param>
        public void ActivateOutput(string propertyID, bool forceHit = false)
        {
            if (OutputManager.Instance == null)
            {
                return;
            }

            // The action is flagged as activated even when no output matches the property.
            Activated = true;

            for (int i = 0; i < Outputs.Count; i++)
            {
                OutputData data = Outputs[i];

                // Outputs are skipped whenever the action has no target, even when the output has
                // its own target.
                if (data == null || ActionTarget == null || data.Controller == null)
                {
                    continue;
                }

                if (data.Controller.ID != propertyID)
                {
                    continue;
                }

                // activate the output
                data.Activate();
            }
        }

        /// <summary>
        /// Prepares outputs from an action
        /// </summary>
        /// <param name="outputMod">The output mod, leave CLEAR_THRESHOLD for none</param>
        /// <param name="primaryID">The primary action id, typically the turn it was invoked</param>
        /// <param name="secondaryID">The secondary action id, typically to distinguish actions from the same primary</param>
        /// <param name="actionTarget">The target to direct the action at</param>
        /// <param name="moveTarget">The target to move into view</param>
        /// <param name="propertyController">The controller to apply the output to</param>
        /// <param name="forceHit">Whether to overwrite the combat manager hit consideration</param>
        public void Ready(IOutputActivator activator, IConditional initiator, int outputMod, int primaryID, int secondaryID, ActorController actionTarget, GameObject moveTarget, PropertyController propertyController, bool forceHit = false)
        {
            List<PropertyController> propertyControllers = new List<PropertyController>();
            propertyControllers.Add(propertyController);
            Ready(activator, initiator, outputMod, primaryID, secondaryID, actionTarget, moveTarget, propertyControllers, forceHit);
        }

        /// <summary>
        /// Prepares outputs from an action
        /// </summary>
        /// <param name="outputMod">The output mod, leave CLEAR_THRESHOLD for none</param>
        /// <param name="primaryID">The primary action id, typically the turn it was invoked</param>
        /// <param name="secondaryID">The secondary action id, typically to distinguish actions from the same primary</param>
        /// <param name="actionTarget">The target to direct the action at</param>
        /// <param name="moveTarget">The target to move into view</param>
        /// <param name="propertyControllers">The controllers to apply the output to</param>
        /// <param name="forceHit">Whether to overwrite the combat manager hit consideration</param>
        public void Ready(IOutputActivator activator, IConditional initiator, int outputMod, int primaryID, int secondaryID, ActorController actionTarget, GameObject moveTarget, List<PropertyController> propertyControllers, bool forceHit = false)
        {
            ActorController globalAbilitySource = activator.GetSourceActor();

            MoveTarget = moveTarget;

            // The id is built from the activator here, so every output below carries the same
            // ActionID.
            Initialize(activator.GetOutputActionID(primaryID, secondaryID), outputMod, actionTarget);

            for (int j = 0; j < propertyControllers.Count; j++)
            {
                PropertyController propertyController = propertyControllers[j];

                if (propertyController == null)
                {
                    continue;
                }

                ActorController target = null;

                // if inidicated to aquire targets from the parent ability (the conditional that caused activation) then use that for the new target
                if (propertyController.UseAbilityTargets)
                {
                    target = ActionTarget;
                }
                else if (propertyController.UseInitiatorAsTarget)
                {
                    target = initiator as ActorController;
                    if (target == null)
                    {
                        // When the initiator is not an actor itself, the nearest actor above it is
                        // used, and the result can still be null.
                        target = Trigger.SearchUpwards(initiator, CoreTypes.ACTOR) as ActorController;
                    }
                }
                else
                {
                    // get the target of the property
                    target = globalAbilitySource.GetTargetFromType(propertyController);
                }

                // track the generated output
                Outputs.Add(new OutputData(ActionID, propertyController, globalAbilitySource, target, OutputMod, forceHit));
            }
        }

        /// <summary>
        /// Prepares a generic action by output type, amount, and ability id
        /// </summary>
        /// <param name="attribute">The attribute this action will alter</param>
        /// <param name="aid">The unique action id</param>
        public void GenericReady(string attribute, string aid, int outputMod, int amount, ActorController source, ActorController target, bool forceHit = false)
        {
            // the action move target will also be the action target
            MoveTarget = target.gameObject;

            Initialize(aid, outputMod, target);

            // track the generated output
            Outputs.Add(new OutputData(attribute, amount, aid, source, target));
        }

        /// <summary>
        /// Activates the output for this action
        /// </summary>
        public void ActivateAllOutput()
        {
            // Unlike ActivateOutput, this runs even with no manager instance and activates every
            // output regardless of property.
            Activated = true;

            for (int i = 0; i < Outputs.Count; i++)
            {
                OutputData data = Outputs[i];

                if (data == null || ActionTarget == null || data.Controller == null)
                {
                    continue;
                }

                // activate the output
                data.Activate();
            }
        }

        /// <summary>
        /// Gets the action summary
        /// </summary>
        /// <returns>Returns action summary</returns>
        public override string ToString()
        {
            return ActionID + " t: " + ActionTarget;
        }

        /// <summary>
        /// Gets the total sum of the damage outputed by this action, does not take in consideration critical values
        /// </summary>
        /// <returns>Returns the total damage outputted by this action, negated as damage is negative</returns>
        public float GetActionDamage()
        {
            float damage = 0;

            for (int i = 0; i < Outputs.Count; i++)
            {
                OutputData output = Outputs[i];

                if (output == null)
                {
                    continue;
                }

                if (output.Data == null)
                {
                    continue;
                }

                // Only outputs aimed at the action's own target are summed, so splash or self
                // effects on other actors are left out.
                if (output.Target != ActionTarget)
                {
                    continue;
                }

                if (output.Data.PropertyType != OutputPropertyType.Adjust)
                {
                    continue;
                }

                damage += output.OutputValue;
            }

            // Damage is stored as negative adjustments, so the absolute sum is returned: outputs
            // of -5 and -3 give 8. Positive adjustments to the same target offset it.
            return Mathf.Abs(damage);
        }
    }
    #endregion
}
