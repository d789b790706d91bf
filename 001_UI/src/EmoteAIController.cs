/*
 * Reads the PvP emote AI rows from game data and groups them by event name. It then answers battle
 * UI and actor events in async, non-trainer online PvP: it picks the first eligible action for the
 * event and sends one of that action's weighted random response emotes to BattleManager, sometimes
 * after a delay. Init registers the listener and fills the lookup, and OnDestroy unregisters it. A
 * shared time lock, a running activation count and the last action ID limit how often emotes fire
 * and stop an action from repeating.
 */
using UnityEngine;
using BELNEZA.Client;
using System.Collections.Generic;
using System;
using BELNEZA.Client.Gamedata;

/// <summary>
/// Wraps the AI action controller and uses it to respond to events.
/// </summary>
public class EmoteAIController : MonoBehaviour, IBattleManagerListener
{
    /// <summary>
    /// One configured response rule. It keeps its own cooldown in _lastActivation, separate from
    /// the controller-wide time lock.
    /// </summary>
    private class EmoteAIAction
    {   
        private PVPEmotesAIData _data;
        private DateTime _lastActivation;
        /// <summary>
        /// Created only when value, operator and variable are all non-empty. Null means the rule
        /// has no extra condition and CanActivate passes once the target and cooldown checks pass.
        /// </summary>
        private BridaRio.Condition _condition;

        public float LastDelay { get; private set; }
        
        public string ActionID 
        {
            get
            {
                // "ERROR" is returned only when Init never received data.
                return _data != null ? _data.ActionID : "ERROR";
            }
        }

        public void Init(PVPEmotesAIData data)
        {
            if (data == null)
                return;

            _data = data;

            if (!string.IsNullOrEmpty(_data.ConditionValue) &&
                !string.IsNullOrEmpty(_data.ConditionOperator) &&
                !string.IsNullOrEmpty(_data.ConditionVariable))
            {
                _condition = new BridaRio.Condition();
                _condition.FocusCoreType = GameplayCommon.CoreTypes.ACTOR;
                // Only the value and type are parsed here; the variable and operator are passed in
                // later at each Check call.
                _condition.ConvertStringToValues(_data.ConditionValue, _data.ConditionType);
            }
        }

        public void Activate(string emoteId)
        {
            if (_data == null || _data.ResponseEmotes.Count == 0)
                return;

            if (string.IsNullOrEmpty(emoteId))
                return;

            // The int overload of Random.Range excludes its upper bound, so any index from 0 to
            // Count-1 can be picked.
            float delay = _data.Delay.Count > 1 ? _data.Delay[UnityEngine.Random.Range(0, _data.Delay.Count)] : _data.Delay[0];
            this.LastDelay = delay;
            
            // Set to the moment the emote actually fires, so a delayed emote starts its cooldown
            // when it appears rather than when it was chosen.
            _lastActivation = DateTime.Now.AddSeconds(delay);

            // A delay that is zero or negative sends the emote at once instead of scheduling it.
            if ((delay - System.Single.Epsilon) > 0)
                GameplayUtility.Delay(BattleManager.Instance, delay, () => BattleManager.Instance.OnEmoteReceived(emoteId));
            else
                BattleManager.Instance.OnEmoteReceived(emoteId);
        }

        public string GetRandomEmote()
        {
            string emoteKey = string.Empty;
            // Each ResponseEmotes value acts as a percent band. With weights 30 and 50, rolls 1–30
            // pick the first, 31–80 pick the second, and 81–100 pick nothing, so the method
            // returns an empty string.
            int randChance = UnityEngine.Random.Range(1, 101); //get a random chance between 1 and 100 inclusive (rand is exclusive of the end value)
            if (_data.ResponseEmotes.Count == 1 && randChance <= _data.ResponseEmotes[0].GetValue())
            {
                emoteKey = _data.ResponseEmotes[0].Key;
            }
            else
            {
                int total = 0;
                int curr = 0;
                int iChance = 0;
                for (int i = 0; i < _data.ResponseEmotes.Count; i++)
                {
                    iChance = _data.ResponseEmotes[i].GetValue();
                    total = iChance + curr;
                    if (randChance > curr && randChance <= (total))
                    {
                        emoteKey = _data.ResponseEmotes[i].Key;
                        break;
                    }
                    curr = total;
                }
            }
            return emoteKey;
        }
        
        public bool CanActivate(BattleManager.BattleManagerEventArgs args)
        {
            if (_data == null)
                return false;

            if (args.Initiator == null)
                return false;

            // Blocks while an earlier delayed emote from this action is still pending (now is
            // before _lastActivation), and for Interval seconds after it fires.
            if (DateTime.Compare(DateTime.Now, _lastActivation) < 0 || DateTime.Now.Subtract(_lastActivation).TotalSeconds < _data.Interval)
                return false;

            ActorController actor = args.Initiator as ActorController;
            if (actor == null)
                return false;

            if (!IsTargetType(actor))
                return false;

            if (_condition == null)
                return true;

            return _condition.Check(actor, _data.ConditionVariable, _data.ConditionOperator, _data.ConditionType);
        }

        /// <summary>
        /// The first matching entry wins, and any unknown target string is skipped. An empty
        /// ConditionTargets list matches no actor.
        /// </summary>
        public bool IsTargetType(ActorController actor)
        {
            for(int i = 0; i < _data.ConditionTargets.Count; i++)
            {
                switch(_data.ConditionTargets[i])
                {
                    case "any":
                        return true;
                    case "player":
                        if (actor.OwnerID == "player")
                            return true;
                        break;
                    case "player_pc":
                        if (actor.OwnerID == "player" && actor.PositionIndex == 0)
                            return true;
                        break;
                    case "player_comp":
                        if (actor.OwnerID == "player" && actor.PositionIndex != 0)
                            return true;
                        break;
                    case "opponent":
                        if (actor.OwnerID == "opponent")
                            return true;
                        break;
                    case "opponent_pc":
                        if (actor.OwnerID == "opponent" && actor.PositionIndex == 0)
                            return true;
                        break;
                    case "opponent_comp":
                        if (actor.OwnerID == "opponent" && actor.PositionIndex != 0)
                            return true;
                        break;
                }
            }

            return false;
        }
    }

    private string _lastActionID;
    private Dictionary<string, List<EmoteAIAction>> _actions = new Dictionary<string, List<EmoteAIAction>>();
    /// <summary>
    /// Starts at DateTime.MinValue, so the first event is never held back by the time lock.
    /// </summary>
    private DateTime _lastEmoteAction;
    /// <summary>
    /// Nothing shown resets this, so the cap applies for the life of the component.
    /// </summary>
    private int _activationCount = 0;
    private const string EMOTE_TIME_LOCK = "emote_ai_time_lock";
    private const string EMOTE_MAX_RESPONSE_COUNT = "emote_ai_max_response_count";
    private int _maxActivations = 10;
    private double _timeLock = 2.5;

    public void Init()
    {
        if (BattleManager.Instance == null)
            return;

        if (GamedataManager.Instance == null)
            return;

        if (GamedataManager.Instance.Gamedata == null)
            return;

        if (GamedataManager.Instance.Gamedata.PvPEmotesAIData == null)
            return;

        BattleManager.Instance.RegisterBattleEventHandler(this);

        foreach (PVPEmotesAIData data in GamedataManager.Instance.Gamedata.PvPEmotesAIData.Items)
        {
            if (data == null || string.IsNullOrEmpty(data.Event))
                continue;

            EmoteAIAction newAction = new EmoteAIAction();
            newAction.Init(data);

            //existing. add to the existing list
            if (_actions.ContainsKey(data.Event))            
                _actions[data.Event].Add(newAction);            
            else //else create new list
            {
                List<EmoteAIAction> list = new List<EmoteAIAction>();
                list.Add(newAction);

                _actions.Add(data.Event, list);
            }
        }

        //set the constants
        this._timeLock = GamedataManager.Instance.Gamedata.Constants.GetDoubleConstant(EMOTE_TIME_LOCK, 2.5);
        // If the constants are absent, the fallbacks are 2.5 seconds and 10 activations.
        this._maxActivations = GamedataManager.Instance.Gamedata.Constants.GetIntConstant(EMOTE_MAX_RESPONSE_COUNT, 10);
    }

    private void ProcessEventAsAction(string eventID, BattleManager.BattleManagerEventArgs eventData)
    {
        // Because the test is greater-than, a cap of 10 still allows activations at counts 0
        // through 10, which is 11 in total.
        if (_activationCount > this._maxActivations)
            return;

        if (_actions.ContainsKey(eventID) == false)
            return;

        // _lastEmoteAction can lie in the future because it includes the last delay. The
        // subtraction is then negative, so events are ignored until the delay plus the time lock
        // has passed.
        if (DateTime.Now.Subtract(_lastEmoteAction).TotalSeconds < this._timeLock)
            return;

        int actionCount = _actions[eventID].Count;
        foreach (var action in _actions[eventID])
        {
            if (action == null || !action.CanActivate(eventData))
                continue;

            //event has more than one action, check 
            if (actionCount > 1)
            {
                //make sure that we are not repeating the last action
                if (_lastActionID == action.ActionID)
                    continue;
            }

            string emoteID = action.GetRandomEmote();
            // An empty emote means the roll fell outside every weight band, so the next action
            // gets a chance.
            if (string.IsNullOrEmpty(emoteID))
                continue;

            _lastActionID = action.ActionID;

            action.Activate(emoteID);
            ++_activationCount;
            // Shifted by the action's delay so that the time lock counts from when the emote is
            // shown.
            _lastEmoteAction = DateTime.Now.AddSeconds(action.LastDelay);

            // At most one action responds to each event.
            break;
        }
    }
    
    /**
    * IBattleManagerListener 
    */
    public void OnBattleManagerEvent(BattleManager.BattleManagerEventArgs args)
    {
        //check if a valid online pvp
        if (ClientManager.Instance == null || ClientManager.Instance.PVPService == null || 
            ClientManager.Instance.PVPService.IsAsync == false || ClientManager.Instance.PVPService.IsTrainerMatch == true)
            return;

        if (args == null)
            return;
        
        switch (args.BattleManagerEventCategory)
        {
            case BattleManager.BattleManagerEventCategories.UI:
                // The enum name is lowercased to form the lookup key, so each data.Event must hold
                // the lowercase enum name to match.
                this.ProcessEventAsAction(args.UIEvent.ToString().ToLower(), args);
                break;
            case BattleManager.BattleManagerEventCategories.ACTOR:
                this.ProcessEventAsAction(args.ActorEvent.ToString().ToLower(), args);
                break;
        }
    }

    public void OnDestroy()
    {
        if (BattleManager.Instance == null)
            return;

        // Unregisters so BattleManager stops sending events to this destroyed component.
        BattleManager.Instance.UnregisterBattleEventHandler(this);
    }
}
