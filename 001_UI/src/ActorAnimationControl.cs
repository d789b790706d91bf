using System.Collections;
using System.Collections.Generic;
using BELNEZA.Keystone;
using UnityEngine;

/// <summary>
/// This class is used to handle transitional requests for animations, similar to the Animator class,
/// However, this class will listen for state finish events and conditional transition requests during 
/// the state. This was needed becuase of unquie case where only certain events would finish the 
/// state, even when the animation itself did not technically complete.
/// </summary>
public class ActorAnimationControl : MonoBehaviour, IAnimationEventListener
{
    public bool IsPlaying(string id)
    {
        AnimatorStateInfo currentState = ActorAnimator.GetCurrentAnimatorStateInfo(0);
        AnimatorStateInfo nextState = ActorAnimator.GetNextAnimatorStateInfo(0);

        // Checking the next state as well means a crossfade that is heading into id already counts
        // as playing, before the transition has finished.
        return currentState.IsName(id) || nextState.IsName(id);
    }

    /// <summary>
    /// Contains a list of all of the current state names, CANNOT DIRECTLY USE 
    /// THESE, this is to be used for de association in the editor.
    /// </summary>
    public static string[] ANIM_STATES =
    {
        "evo",
        "idle",
        "idle_timeout",
        "victory_idle",
        "victory_intro",
        "move_to_origin",
        "move_to_target_jump",
        "move_to_target_intro",
        "move_to_target_run",
        "ability0",
        "revive",
        "double_hit_block",
        "hit_block",
        "death",
        "counter_idle",
        "counter_intro",
        "double_hit_heavy",
        "hit_heavy",
        "hit_light",
        "double_hit_light",
        "intro",
        "taunt"
    };

    /// <summary>
    /// This dictionary is a bit field for getting the names of states that are associated with a default
    /// animation, this is mostly used for de serialization so that a moveId can be obtained from state.
    /// </summary>
    public static Dictionary<string, string> DEFAULT_ANIM_STATE_PAIR = new Dictionary<string, string>
    {
        { "DefaultEvo", "evo" },
        { "DefaultIdle", "idle" },
        { "DefaultTimeoutIdle", "idle_timeout" },
        { "DefaultWinIdle", "victory_idle" },
        { "DefaultWin", "victory_intro" },
        { "DefaultWalkInBackward", "move_to_origin" },
        { "DefaultJump", "move_to_target_jump" },
        { "DefaultMoveIntro", "move_to_target_intro" },
        { "DefaultWalk", "move_to_target_run" },
        { "Ability0", "ability0" },
        { "DefaultRevive", "revive" },
        { "DefaultDoubleHitBlock", "double_hit_block" },
        { "DefaultHitBlock", "hit_block" },
        { "DefaultDie", "death" },
        { "DefaultCounterIdle", "counter_idle" },
        { "DefaultCounterIntro", "counter_intro" },
        { "DefaultDoubleHitHeavy", "double_hit_heavy" },
        { "DefaultHitHeavy", "hit_heavy" },
        { "DefaultHitLight", "hit_light" },
        { "DefaultDoubleHitLight", "double_hit_light" },
        { "DefaultIntro", "intro" },
        { "DefaultTaunt", "taunt" }
    };

    /// <summary>
    /// Class used for containing one to one relationship between an associated state and the appropriate
    /// override clip, and in the case of AnimOverrideSpecs, a Clip override and a specific
    /// move override that can be handle two different overrides in one class.
    /// </summary>
    public class StateOverrideInfo
    {
        public string DefaultClipToOverride;
        public string AssociatedState = string.Empty;
        public AnimationClip OverriddenClip;
        public AnimationClip NewClip;
        public bool ResetOnFinish = false;
    }

    /// <summary>
    /// Class for that handles data that allows for the current anim override clip to be replaced with a different base clip
    /// based on when a MoveOverrideData type is chosen, the move override is initialized in an active state and remains
    /// active until the AnimOverrideSpec is switched out, removed completely, or need to be supressed.
    /// </summary>
    [System.Serializable]
    public class AnimOverrideSpec : IRenderable
    {
        const string ANIMATION_OVERRIDE_DIR = "CharacterAnimationOverrides";

        public string DefaultClip = string.Empty;
        public AnimationClip Clip;

        public bool CreateMoveOverride;
        public string OldMoveState;
        public string NewMoveState;
        [SerializeField]
        int _stateIndex;
        /// <summary>
        /// -1 marks that no move override has been created for this spec.
        /// </summary>
        int _currentMoveOverride = -1;
        public int CurrentMoveOverride { get { return _currentMoveOverride; } set { _currentMoveOverride = value; } }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(DefaultClip) && Clip != null;
        }

        public string[] GetOverrideControllers()
        {
            Object[] allAnimOverrides = Resources.LoadAll(ANIMATION_OVERRIDE_DIR);
            if (allAnimOverrides == null)
            {
                return null;
            }

            string[] allAnimOverrideStrings = new string[allAnimOverrides.Length];
            for (int z = 0; z < allAnimOverrides.Length; z++)
            {
                GameObject obj = allAnimOverrides[z] as GameObject;
                allAnimOverrideStrings[z] = obj == null ? "NONE" : obj.name;
            }

            return allAnimOverrideStrings;
        }

        public string[] ClipsToStrings(AnimationClipPair[] clips)
        {
            string[] allClips = new string[clips.Length];
            return allClips;
        }

        #region Collapsible Properties

        public bool Render()
        {
            return false;
        }

        public bool Collapsed { get; set; }
        public string DisplayName { get { return DefaultClip; } }
        #endregion
    };

    public AnimationClip testAnim;

    /// <summary>
    /// The main animator controller the animation will fallback use unless there is an animatorwith an associated override.
    /// </summary>
    public RuntimeAnimatorController MainAnimController;

    /// <summary>
    /// MoveOverrides -
    /// Class for that handles data that allows for the current anim override clip to be replaced with a different base clip
    /// based on when a MoveOverrideData type is chosen, the move override is initialized in an active state and remains
    /// active until the AnimOverrideSpec is switched out, removed completely, or need to be supressed.
    /// </summary>
    [System.Serializable]
    public class MoveOverrideData : IRenderable
    {
        public string OldMoveState;
        public string NewMoveState;
        public bool OverrideAnims;
        public int OldMoveStateIndex;
        /// <summary>
        /// Percent chance from 1 to 100. Values of 100 or more skip the roll entirely.
        /// </summary>
        public int ChanceToOverride = 100;

        public List<AnimOverrideSpec> OptionalAnimOverride = new List<AnimOverrideSpec>();

        #region Collapsible Properties

        public bool Collapsed
        {
            get; set;
        }
        public string DisplayName { get { return OldMoveState; } }
        public bool Render()
        {
            return false;
        }
        #endregion
    };


    public List<MoveOverrideData> MoveOverrides = new List<MoveOverrideData>();

    /// <summary>
    /// _stateOverrides - This is a list of the current state overrides that may need to be reset on an OnFinish,
    /// this list is removed from on Finish depending on if reset on finish is set to true or not.
    /// </summary>
    private List<StateOverrideInfo> _stateOverrides = new List<StateOverrideInfo>();

    /// <summary>
    /// _animReplaceHistory - This is a history of the current names of the overridden animations, 
    /// stores a {DefaultClip, CurrentClip}
    /// </summary>
    private Dictionary<string, string> _animReplaceHistory = new Dictionary<string, string>();

    /// <summary>
    /// _moveWaitList - This is a list of states to trigger AFTER prereq states are finished, used to
    /// delay triggers for moves that are registed to states when they start.
    /// </summary>
    private Dictionary<string, string> _moveWaitList = new Dictionary<string, string>();

    /// <summary>
    /// _animPairList - This is a 1-1 between the names of the clips in the animator controller and
    /// the corresponding name of the associated animation state.
    /// </summary>
    private Dictionary<string, string> _animPairList = new Dictionary<string, string>();

    /// <summary>
    /// This UniqueMoveID is used to be concat with the associated state that should have a corresponding
    /// move registered to it, for example the Moves dictionary within the AnimationEventReceiver.
    /// We currently attempt to find all moves and add them to an internal list and set the :
    /// UniqueMoveID = hero.ActiveAbility.MoveId[0].Split('_')[1];
    /// for all related moves to a specific character and we get the unique move id for that character
    /// This is done with intention to be able to for a regimiented way to register moves for a give char.
    /// </summary>
    public string UniqueMoveID;
    private Move _currentMove;
    private string _moveToPlay;

    public Animator ActorAnimator
    {
        get; private set;
    }

    public ActorController Parent
    {
        get; private set;
    }

    public ActorAudioController AudioController
    {
        get; private set;
    }

    private const string MOVE_ID_FORMAT = "m_{0}_{1}";
    private AnimatorOverrideController overrideController;
    private string _lastTransitionCrossFade;
    public bool OptimizeHierarchy;

    public void Awake()
    {
        ActorAnimator = GetComponent<Animator>();
        // overrideController is null when the assigned controller is not an override controller.
        overrideController = ActorAnimator.runtimeAnimatorController as AnimatorOverrideController;
        InitializeAnimPairList();

        AudioController = GetComponent<ActorAudioController>();

        Optimize();
        AnimationEventReceiver.Register(this);
    }

    private void Optimize(bool force = false)
    {
        // Optimization runs only when Setup.fromMenu is set or when forced.
        if (Setup.fromMenu || force)
        {
            if (OptimizeHierarchy)
            {
                // These transforms stay exposed after the hierarchy is flattened, so effects and
                // targeting can still attach to them.
                AnimatorUtility.OptimizeTransformHierarchy(gameObject, new string[]
                {
                    "Reference",
                    "fx_Root",
                    "fx_Attach",
                    "target",
                    "chest_position",
                    "LeftToeBase",
                    "RightToeBase"
                });
                // Rebind makes the animator resolve its bindings against the flattened hierarchy.
                gameObject.GetComponent<Animator>().Rebind();
            }
            else if (Application.isPlaying)
            {
            }
        }
    }

    public void Init(ActorController parent)
    {
        if (parent == null)
        {
            return;
        }

        Parent = parent;
        // The controller is read again because it may have been swapped since Awake.
        overrideController = ActorAnimator.runtimeAnimatorController as AnimatorOverrideController;
    }

    /// <summary>
    /// IntializeAnimPairList - Used to initlialize a {DefaultClip, Clip name pair}, used for lab remapping
    /// </summary>
    public void InitializeAnimPairList()
    {
        if (MainAnimController == null)
        {
            return;
        }

        for (int z = 0; z < MainAnimController.animationClips.Length; z++)
        {
            string defaultClipName = MainAnimController.animationClips[z].name;
            // This assumes clip index z in the runtime controller matches index z in
            // MainAnimController, so both clip arrays must list clips in the same order and with
            // the same count.
            AnimationClip overrideClip = ActorAnimator.runtimeAnimatorController.animationClips[z];

            // When a default clip name appears twice, the first pairing is kept and later ones are
            // ignored.
            if (!_animPairList.ContainsKey(defaultClipName))
            {
                _animPairList.Add(defaultClipName, overrideClip.name);
            }
            else
            {                
            }
        }
    }

    public void Update()
    {
        if (_currentMove != null)
        {
            _currentMove.UpdateState(Time.deltaTime);
        }
    }

    public void OnStateStarted(AnimationEventReceiver.AnimationEventArgs args)
    {
        // Animation events reach every registered listener, so events from other actors' animators
        // are ignored here.
        if (!AnimationEventReceiver.IsEventReceiver(ActorAnimator, args))
        {
            return;
        }

        string stateString = string.Empty;

        //Try To Load Moves For State
        foreach (string waitingState in _moveWaitList.Keys)
        {
            if (args.StateInfo.IsName(waitingState))
            {
                GameObject eventTarget = Parent == null ? gameObject : Parent.gameObject;
                PlayMove(_moveWaitList[waitingState], null, eventTarget); stateString = waitingState;
                break;
            }
        }

        //Remove State From Queue
        if (!string.IsNullOrEmpty(stateString))
        {
            _moveWaitList.Remove(stateString);
        }
    }

    public void OnStateFinished(AnimationEventReceiver.AnimationEventArgs args)
    {
        // Same filter as OnStateStarted: only this actor's animator may end its overrides.
        if (!AnimationEventReceiver.IsEventReceiver(ActorAnimator, args))
        {
            return;
        }

        //Handling a special state case where an override context was changed mid state playback
        //we check if any active overrides are active
        StateOverrideInfo matched = null;
        foreach (StateOverrideInfo stateOverride in _stateOverrides)
        {
            if (args.StateInfo.IsName(stateOverride.AssociatedState))
            {
                matched = stateOverride;
                break;
            }
        }

        //Remove StateOverride after state that it was registered to has finished, this information is because we dont
        //want to actually destroy the object and want the reference to the current active state animator overrides
        if (matched != null && matched.ResetOnFinish)
        {
            RemoveAnimOverride(matched.DefaultClipToOverride);
            _stateOverrides.Remove(matched);
        }
    }

    /// <summary>
    /// IsOverrideActive - Check if an override already exists for  select percentice clip;
    /// </summary>
    /// <param name="state"> name of the clip in question.</param>
    /// <returns></returns>
    public bool IsOverrideActive(string state)
    {
        //did we already store this
        for (int z = 0; z < _stateOverrides.Count; z++)
        {
            StateOverrideInfo info = _stateOverrides[z];
            if (info == null || info.DefaultClipToOverride != state)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// AddAnimOverrides - Adds an AnimOverrideSpec type that can handle not just clip replacing,
    /// but the ability to create a move override in conjunction with the previous, allowing animations to
    /// compound on each other, ex Default Idle -> Buffed Idle, Move ID Action 1 -> Move ID Action 1 Follow Up.
    /// </summary>
    /// <param name="overrides"> Reference List Of Anim OVerrides to set overrides from.</param>
    /// <param name="resetOnFinish"> Whether or not to check for when to reset on state finish.</param>
    /// <param name="state"> Specific state to unregister and reset the overrides on</param>
    public void AddAnimOverrides(List<AnimOverrideSpec> overrides, bool resetOnFinish = false, string state = "")
    {
        for (int z = 0; z < overrides.Count; z++)
        {
            AnimOverrideSpec current = overrides[z];

            //Make Sure Current Override Exists
            if (current == null || !current.IsValid())
            {
                continue;
            }

            //Create Move Override Automatically
            if (current.CreateMoveOverride)
            {
                MoveOverrideData newOverride = new MoveOverrideData();
                newOverride.OldMoveState = current.OldMoveState;
                newOverride.NewMoveState = current.NewMoveState;

                // The hash code links this spec to the move override it created.
                // RemoveAnimOverrides later finds that MoveOverrideData by comparing hash codes,
                // so the same instance must stay in MoveOverrides.
                current.CurrentMoveOverride = newOverride.GetHashCode();
                AddMoveOverride(newOverride);
            }

            //Re-Create New AnimOverride On State
            AddAnimOverride(current.DefaultClip, current.Clip, resetOnFinish, state);
        }
    }

    /// <summary>
    /// RemoveAnimOverrides - Wrapper so that we can  remove the anim overrides on a list and the MoveOverrides that are associated
    /// </summary>
    /// <param name="overrides"> Reference List Of Anim OVerrides to set overrides from.</param>
    public void RemoveAnimOverrides(List<AnimOverrideSpec> overrides)
    {
        for (int z = 0; z < overrides.Count; z++)
        {
            AnimOverrideSpec current = overrides[z];
            if (current == null || !current.IsValid())
            {
                continue;
            }

            //Optional Remove Any Associated MoveOverrides
            if (current.CurrentMoveOverride != -1 && current.CreateMoveOverride)
            {
                for (int i = 0; i < MoveOverrides.Count; i++)
                {
                    MoveOverrideData moveData = MoveOverrides[i];
                    // Null entries are skipped, and the loop stops at the first hash match.
                    if (moveData == null || moveData.GetHashCode() != current.CurrentMoveOverride)
                    {
                        continue;
                    }

                    //Remove Associated MoveOverride
                    RemoveMoveOverride(moveData);
                    break;
                }
            }

            RemoveAnimOverride(current.DefaultClip);
        }
    }

    /// <summary>
    /// AddAnimOverride - called from the character map to replace an animation clip in the 
    /// animaitor for a reverse override map. Gives ability to play a custom anim for a given character state.
    /// Lab only functionality
    /// </summary>
    public void AddAnimOverride(string defaultClip, AnimationClip newClip, bool resetOnFinish = false, string state = "")
    {
        //Check If THis Override Has Already Been Added
        if (IsOverrideActive(defaultClip))
        {
            // The existing override is restored before the new one is looked up. Without this,
            // the override clip's name would no longer be found in the controller, and OverriddenClip
            // would capture the previous replacement instead of the original clip.
            RemoveAnimOverride(defaultClip);
        }

        //Get Default Clip
        AnimationClip overrideClip = GetClip(GetAnimOverrideClipName(defaultClip));
        if (overrideClip == null)
        {
            return;
        }

        //Keep Track Of Clip
        StateOverrideInfo stateInfo = new StateOverrideInfo();
        stateInfo.DefaultClipToOverride = defaultClip;
        stateInfo.OverriddenClip = overrideClip;
        stateInfo.NewClip = newClip;
        stateInfo.ResetOnFinish = resetOnFinish;
        stateInfo.AssociatedState = state;

        //Perform Animator Update
        ReplaceClip(newClip, overrideClip.name, state);
        _stateOverrides.Add(stateInfo);
    }

    /// <summary>
    /// RemoveAnimOverride - Handles resetting an override to the default using a one to one relationship between default clip name, and the _stateOverrides state
    /// </summary>
    /// <param name="defaultClip"> name of the default clip</param>
    public void RemoveAnimOverride(string defaultClip)
    {
        int matchIndex = -1;
        for (int z = 0; z < _stateOverrides.Count; z++)
        {
            StateOverrideInfo current = _stateOverrides[z];
            if (current == null || current.DefaultClipToOverride != defaultClip)
            {
                continue;
            }

            matchIndex = z;
            break;
        }

        //Remove And Clean Override
        if (matchIndex >= 0)
        {
            StateOverrideInfo info = _stateOverrides[matchIndex];
            // Restoring passes the original clip back under its override clip name. The empty
            // state means no state is tied to this replacement.
            ReplaceClip(info.OverriddenClip, GetAnimOverrideClipName(info.DefaultClipToOverride), string.Empty);
            _stateOverrides.RemoveAt(matchIndex);
        }
    }

    /// <summary>
    /// GetEffectiveController - This class handles the case where multiple overrides are applied sequentially, 
    /// will trace multiple overrides and find the undermost base layer. 
    /// </summary>
    /// <param name="animator"> the same animator object that was passed in</param>
    public RuntimeAnimatorController GetEffectiveController(Animator animator)
    {
        RuntimeAnimatorController current = animator.runtimeAnimatorController;
        AnimatorOverrideController overrides = current as AnimatorOverrideController;

        // Override controllers can wrap other override controllers. This loop unwraps them until
        // it reaches the non-override base, so every new override is built directly on the base
        // controller.
        while (overrides != null)
        {
            current = overrides.runtimeAnimatorController;
            overrides = current as AnimatorOverrideController;
        }

        return current;
    }

    /// <summary>
    /// ReplaceClip - Base methof for replacing anim overrides.
    /// </summary>
    /// <param name="newClip"> The clip to be used for replacing after the method is called</param>
    /// <param name="overrideClip"> The Default clip should just be Default, ie DefaultIdle -> overideClip</param>
    /// <param name="state"> The state to play the startnewanim script for</param>
    public void ReplaceClip(AnimationClip newClip, string overrideClip, string state = "")
    {
        if (newClip == null)
        {
            return;
        }

        // The clip name is turned back into its default name through _animPairList. An unknown
        // name gives an empty string, which is then used as the slot key.
        string defaultAnimClip = GetAnimDefaultClipName(overrideClip);
        if (_animReplaceHistory.ContainsKey(defaultAnimClip))
        {
        }

        //Note this is buggerd af and there is no good bc of ordering of the number of new overrides
        RuntimeAnimatorController currentController = GetEffectiveController(ActorAnimator);
        // A fresh override controller is built on the base controller every time. It copies the
        // clip pairs from the latest overrideController, so earlier replacements carry over and
        // only one slot changes.
        AnimatorOverrideController animOverride = new AnimatorOverrideController();
        animOverride.runtimeAnimatorController = currentController;
        animOverride.clips = overrideController.clips;

        //Perform Actual Override, Setting this after the clip array is set to copy should work hopefully
        animOverride[defaultAnimClip] = newClip;

        ActorAnimator.runtimeAnimatorController = animOverride;
        // overrideController must follow the controller just assigned. The next ReplaceClip copies
        // its clips from here, and stale clips would silently drop earlier replacements.
        overrideController = animOverride;

        bool playNewAnim = false;
        // For known default clips, the caller's state is replaced by the mapped state name. For
        // example, "DefaultIdle" becomes "idle".
        if (DEFAULT_ANIM_STATE_PAIR.ContainsKey(defaultAnimClip))
        {
            //Local Default State Corresponding To New State
            state = DEFAULT_ANIM_STATE_PAIR[defaultAnimClip];
        }
        else
        {
        }

        if (playNewAnim)
        {
        }

        //Perform Override
        ActorAnimator.Update(0f);

        //Store History
        if (_animReplaceHistory.ContainsKey(defaultAnimClip))
        {
            _animReplaceHistory[defaultAnimClip] = newClip.name;
        }
        else
        {
            _animReplaceHistory.Add(defaultAnimClip, newClip.name);
        }
    }

    private string GetCrossFadeID()
    {
        string currentState = string.Empty;
        string nextState = string.Empty;

        AnimatorStateInfo currentStateInfo = ActorAnimator.GetCurrentAnimatorStateInfo(0);
        AnimatorStateInfo nextStateInfo = ActorAnimator.GetNextAnimatorStateInfo(0);
        foreach (string clipName in DEFAULT_ANIM_STATE_PAIR.Keys)
        {
            string state = DEFAULT_ANIM_STATE_PAIR[clipName];
            // When several mapped names match, the last match in dictionary order wins.
            if (currentStateInfo.IsName(state))
            {
                currentState = state;
            }
            if (nextStateInfo.IsName(state))
            {
                nextState = state;
            }
        }

        //Account For Turn Number
        if (BattleManager.Instance)
        {
            // The turn count is appended so the same state pair gives a different id on each turn.
            // For example, "idle", "hit_light" and turn 3 give "idlehit_light3".
            return currentState + nextState + BattleManager.Instance.TurnCount;
        }
        return currentState + nextState;
    }

    private bool AnimatorIsPlaying()
    {
        return ActorAnimator.GetCurrentAnimatorStateInfo(0).length > ActorAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime;
    }

    private bool AnimatorIsPlaying(string stateName)
    {
        AnimatorStateInfo currentStateInfo = ActorAnimator.GetCurrentAnimatorStateInfo(0);
        AnimatorStateInfo nextStateInfo = ActorAnimator.GetNextAnimatorStateInfo(0);
        return currentStateInfo.IsName(stateName) || nextStateInfo.IsName(stateName);
    }

    public void AddMoveOverride(MoveOverrideData moveOverride)
    {
        // Duplicate additions of the same instance are ignored. Contains uses the default equality
        // of this class.
        if (MoveOverrides.Contains(moveOverride))
        {
            return;
        }
        MoveOverrides.Add(moveOverride);
    }

    public void AddMoveOverrides(List<MoveOverrideData> moveOverrides)
    {
        for (int z = 0; z < moveOverrides.Count; z++)
        {
            AddMoveOverride(moveOverrides[z]);
        }
    }

    public void RemoveMoveOverrides(List<MoveOverrideData> moveOverrides)
    {
        for (int z = 0; z < moveOverrides.Count; z++)
        {
            RemoveMoveOverride(moveOverrides[z]);
        }
    }

    public void RemoveMoveOverride(MoveOverrideData moveOverride)
    {
        if (!MoveOverrides.Contains(moveOverride))
        {
            return;
        }

        MoveOverrides.Remove(moveOverride);
    }

    public void SetAnimatorSpeed(float speed)
    {
        ActorAnimator.speed = speed;
    }

    public void Play(string state, string move = "", System.Action<string> onComplete = null)
    {
        // With no animator, the callback still runs immediately, so callers waiting on it never
        // stall.
        if (ActorAnimator == null)
        {
            if (onComplete != null)
            {
                onComplete(state);
            }
            return;
        }

        //Generate Move ID From State
        if (string.IsNullOrEmpty(move))
        {
            // The move id is built from UniqueMoveID and the state. For example, UniqueMoveID "A"
            // with state "idle" gives "m_A_idle".
            move = "m_" + UniqueMoveID + "_" + state;
        }

        //Check If Move IsOverriden
        if (HasMoveOverride(state))
        {
            // The substitution happens before queueing, so the move that starts with the state is
            // the substituted one.
            move = GetOverrideMove(move, state);
        }

        // Only one move is kept per state. Calling Play again before the state starts replaces the
        // earlier move, so the latest call wins.
        if (_moveWaitList.ContainsKey(state))
        {
            //Update the key as we write over it, incase calling animation clip before animation has finished playing
            _moveWaitList[state] = move;
        }
        else
        {
            //Wait Until All Animation States Are Complete
            _moveWaitList.Add(state, move);
        }

        // Override data is looked up by NewMoveState. Its clip swaps therefore apply only when the
        // queued move is a substituted one.
        MoveOverrideData currentOverride = GetMoveOverrideData(GetStateFromMove(move));
        if (currentOverride != null && currentOverride.OverrideAnims)
        {
            //Replace Selected Anims From Move Data
            for (int z = 0; z < currentOverride.OptionalAnimOverride.Count; z++)
            {
                AnimOverrideSpec spec = currentOverride.OptionalAnimOverride[z];

                //Handle Null Anim Override
                if (spec == null || !spec.IsValid())
                {
                    continue;
                }

                //Replace Clip
                AddAnimOverride(spec.DefaultClip, spec.Clip,
                                true, currentOverride.OldMoveState);
            }
        }

        //Trigger Event
        StartCoroutine(ActorAnimator.TriggerWithCallback(state, () =>
        {
            if (onComplete != null)
            {
                onComplete(state);
            }
        }));
    }

    public Move PlayMove(string moveId, List<OutputManager.OutputAction> actions, GameObject eventReceiver = null, bool isAbility = false, string state = "")
    {
        // Only one move exists at a time; the previous one is destroyed before a new one is
        // loaded.
        if (_currentMove != null)
        {
            Destroy(_currentMove.gameObject);
        }

        _currentMove = FXManager.Instance.LoadMove(moveId, gameObject, BELNEZA.AssetManager.AssetStorage.TEMPORARY);

        //If New Move Doesnt exist for override, revert back to last added clip
        if (_currentMove == null)
        {
            // When the move fails to load, _currentMove is null, so Update stops ticking anything.
            return null;
        }

        if (isAbility)
        {
            // The move's target clip replaces the "Ability0" slot. That name is resolved through
            // _animPairList as an override clip name.
            ReplaceClip(_currentMove.targetAnim, "Ability0", state);
        }

        if (eventReceiver != null)
        {
            _currentMove.RegisterListener(eventReceiver);
        }

        List<FXHitData> hitDatas = new List<FXHitData>();
        if (actions != null)
        {
            for (int x = 0; x < actions.Count; x++)
            {
                OutputManager.OutputAction current = actions[x];
                // Only primary actions (SecondaryActionID of -1) become hit data. Secondary
                // actions are attached to their primary through the lookup below.
                if (current == null || current.SecondaryActionID != -1)
                {
                    continue;
                }

                FXHitData hitData = new FXHitData();
                hitData.target = current.MoveTarget;
                hitData.HitID = current.PrimaryActionID;
                hitData.secondaryTargetList = new List<GameObject>();

                //Create Secondary Actions For Action
                List<OutputManager.OutputAction> secondaryActionData =
                    OutputManager.Instance.GetSecondaryActionsForPrimaryAction(current);

                for (int y = 0; y < secondaryActionData.Count; y++)
                {
                    OutputManager.OutputAction currentSecondaryAction = secondaryActionData[y];
                    // Secondary actions without a target are skipped, so secondaryTargetList holds
                    // only real GameObjects.
                    if (currentSecondaryAction == null ||
                        currentSecondaryAction.ActionTarget == null)
                    {
                        continue;
                    }

                    hitData.secondaryTargetList.Add(currentSecondaryAction.ActionTarget.gameObject);
                }

                hitDatas.Add(hitData);
            }
        }

        // SetTargets is always called, with an empty list when there are no actions.
        _currentMove.SetTargets(hitDatas);
        _currentMove.Play();
        return _currentMove;
    }

    public void Render()
    {

    }

    public void AnimEvent(string id)
    {
        if (BattleManager.Instance == null || Parent == null || Parent.Dead)
        {
            return;
        }
        if (id == "idle")
        {
            if (AudioController != null)
            {
                AudioController.PlayAudioEvent();
            }
        }
    }

    public bool HasMoveOverride(string animState)
    {
        for (int z = 0; z < MoveOverrides.Count; z++)
        {
            MoveOverrideData current = MoveOverrides[z];
            if (current == null || current.OldMoveState != animState)
            {
                continue;
            }

            return true;
        }
        return false;
    }

    public StateOverrideInfo GetActiveStateOverride(string defaultClip)
    {
        if (_stateOverrides == null || _stateOverrides.Count == 0)
        {
            return null;
        }
        for (int z = 0; z < _stateOverrides.Count; z++)
        {
            StateOverrideInfo current = _stateOverrides[z];

            if (current == null)
            {
                continue;
            }

            if (current.DefaultClipToOverride != defaultClip)
            {
                continue;
            }

            return current;
        }
        return null;
    }
    public string GetStateFromMove(string moveID)
    {
        string move = "m_" + UniqueMoveID + "_";

        // Ids without this actor's prefix are returned unchanged. For example, with UniqueMoveID
        // "A", "m_A_hit_light" gives "hit_light".
        if (!moveID.Contains(move))
        {
            return moveID;
        }

        return moveID.Replace(move, string.Empty);
    }

    public MoveOverrideData GetMoveOverrideData(string state)
    {
        if (MoveOverrides == null || MoveOverrides.Count == 0)
        {
            return null;
        }
        for (int z = 0; z < MoveOverrides.Count; z++)
        {
            MoveOverrideData current = MoveOverrides[z];

            if (current == null)
            {
                continue;
            }

            if (current.NewMoveState != state)
            {
                continue;
            }

            return current;
        }
        return null;
    }

    public string GetOverrideMove(string originalMove, string currentState)
    {
        if (MoveOverrides == null || MoveOverrides.Count == 0)
        {
            return originalMove;
        }
        for (int z = 0; z < MoveOverrides.Count; z++)
        {
            MoveOverrideData current = MoveOverrides[z];

            if (current == null)
            {
                continue;
            }

            if (current.OldMoveState != currentState)
            {
                continue;
            }

            //Apply Randomness
            if (current.ChanceToOverride < 100)
            {
                // Random.Range with ints excludes the upper bound, so the roll is 1 to 100. A
                // chance of 30 overrides when the roll is 30 or less, which is 30 of 100 outcomes.
                // A chance of 0 or below never overrides.
                int randValue = Random.Range(1, 101);
                if (randValue > current.ChanceToOverride)
                {
                    // A failed roll moves on to the next entry for the same state rather than
                    // giving up, so several entries can share one state.
                    continue;
                }
            }

            // The result uses the same "m_{id}_{state}" form as Play.
            return "m_" + UniqueMoveID + "_" + current.NewMoveState;
        }
        return originalMove;
    }

    public static void WaitForAnimComplete(ActorController a, string state, System.Action cb)
    {
        // A missing actor or controller calls back at once, so callers are not left waiting.
        if (a == null || a.ActorAnimControl == null)
        {
            if (cb != null)
            {
                cb();
            }
            return;
        }

        a.ActorAnimControl.StartCoroutine(a.ActorAnimControl.WaitForAnimCompleteRoutine(state, cb));
    }

    public IEnumerator WaitForAnimCompleteRoutine(string state, System.Action cb)
    {
        float t = 0f;

        // Each wait phase gives up after 45 seconds of scaled time, and the callback runs even on
        // timeout. With timeScale at 0, t never grows.
        float failsafeThreshold = 45f;

        // wait until playing
        while (!IsPlaying(state) && t < failsafeThreshold)
        {
            yield return null;
            t += Time.deltaTime;
        }

        // The extra frame lets the animator settle after the state first reports as playing,
        // before its end is checked.
        yield return null; // this is to avoid frame complenecies

        t = 0f;
        // wait until not playing
        while (IsPlaying(state) && t < failsafeThreshold)
        {
            yield return null;
            t += Time.deltaTime;
        }

        if (cb != null)
        {
            cb();
        }
    }

    public IEnumerator DelayRoutine(System.Action cb, float t)
    {
        yield return new WaitForSeconds(t);
        if (cb != null)
        {
            cb();
        }
    }

    /// <summary>
    /// GetAnimOverrideClipName - Anothe rlab only function that returns a whole animation clip 
    /// name based off of an existing default anim name via a dictionary, if one default name is passed in
    /// </summary>
    /// <param name="defaultClip"> Clip to override</param>
    public string GetAnimOverrideClipName(string defaultClip)
    {
        foreach (string clipName in _animPairList.Keys)
        {
            string overrideClip = _animPairList[clipName];
            // Either a default name or an override name is accepted, and the override clip name is
            // returned for both.
            if (clipName == defaultClip || overrideClip == defaultClip)
            {
                return overrideClip;
            }
        }
        // An empty string means the name is unknown. GetClip then finds no clip, and
        // AddAnimOverride returns early.
        return string.Empty;
    }

    /// <summary>
    /// GetAnimOverrideClipName - Another lab only function that returns a default anim name from one rclip passed in
    /// </summary>
    /// <param name="defaultClip"> Clip to extract a default name from.</param>
    public string GetAnimDefaultClipName(string overrideClip)
    {
        foreach (string clipName in _animPairList.Keys)
        {
            string anim = _animPairList[clipName];
            if (anim == overrideClip)
            {
                return clipName;
            }
        }
        return string.Empty;
    }

    public AnimationClip GetClip(string clip)
    {
        RuntimeAnimatorController runtimeAnimController = ActorAnimator.runtimeAnimatorController;
        AnimatorOverrideController aoc = runtimeAnimController as AnimatorOverrideController;

        // This assumes the runtime controller is an AnimatorOverrideController; otherwise aoc is
        // null here.
        for (int j = 0; j < aoc.clips.Length;j++)
        {
            if (aoc.clips[j] == null || aoc.clips[j].overrideClip == null ||
                aoc.clips[j].overrideClip.name != clip)
            {
                continue;
            }

            return aoc.clips[j].overrideClip;
        }

        return null;
    }

    public float GetStateClipLength(string id)
    {
        AnimationClip anim = null;
        for (int z = 0; z < ActorAnimator.runtimeAnimatorController.animationClips.Length; z++)
        {
            if (ActorAnimator.runtimeAnimatorController.animationClips[z].name != id)
            {
                continue;
            }
            anim = ActorAnimator.runtimeAnimatorController.animationClips[z];
            break;
        }

        if (anim == null)
        {
            // A clip name that is not found reports a length of 0 seconds.
            return 0.0f;
        }
        return anim.length;
    }

    public static string[] GetAnimStates()
    {
        string[] allStates =
        {
            "DefaultIdle",
            "DefaultHitLight",
            "DefaultDie",
            "DefaultTimeoutIdle",
            "DefaultDoubleHitLight",
            "DefaultWin",
            "DefaultWinIdle",
            "Ability0",
            "DefaultWalkInBackward",
            "DefaultDoubleHitHeavy",
            "DefaultHitHeavy",
            "DefaultHitBlock",
            "DefaultDoubleHitBlock",
            "DefaultWalk",
            "DefaultJump",
            "DefaultIntro",
            "DefaultRevive",
            "DefaultBlink"
        };

        return allStates;
    }

    public void OnDestroy()
    {
        if (_currentMove != null)
        {
            // The live move is destroyed along with this actor so it does not outlive it.
            Destroy(_currentMove.gameObject);
        }

        // Unregistering stops the receiver from calling into a destroyed component.
        AnimationEventReceiver.Unregister(this);
    }
}
