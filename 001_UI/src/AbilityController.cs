/*
 * Drives one ability of a battle actor from activation to completion: it picks and records
 * targets, moves the actor toward them and back, plays the move, applies hits and reports each
 * step to listeners. Activate chooses targets and spends mana and cooldown. After ActivationDelay
 * it waits for actors of the ability's faction type to return to their start positions and for any
 * movement to stop, then enters READYING. From there the animator state callbacks (OnStateStarted,
 * OnStateFinished) step ChangeState through MOVE_TO_TARGET, ACTION and MOVE_TO_ORIGIN, each state
 * starting a coroutine that moves or turns the actor. FX hit events look up output actions in
 * OutputManager by IDs built from actor, ability, activation count and hit indices, then fire
 * their outputs. Each posted AbilityEventArgs goes to registered listeners and into a
 * per-activation history that conditions can query by name.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using BELNEZA;
using UnityEngine;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using BridaRio;
using static BridaRio.Variables;

/// <summary>
/// Instances must be set up by Init, or by InitFromSim for simulation, before other use; Activate
/// then starts one use, and OnAbilityFinished or Deactivate closes it.
/// </summary>
[Serializable]
public class AbilityController : 
	MonoBehaviour, 
	IAnimationEventListener,
	IHasTargets, 
	ITriggerListener,
	IConditional,
	IBattleActorListener,
	IOutputActivator
{
	#region EDITOR
	private bool _editorActivationTriggersCollapsed = true;
	private bool _editorGameplaySettingsCollapsed = true;
	private bool _editorAnimationSettingsCollapsed = true;
	private bool _editorEmpoweredSettingsCollapsed = true;
	private bool _editorComboSettingsCollapsed = true;
	private bool _editorPropertiesCollapsed = true;
	private bool _editorECFXCollapsed = true;
	private AbilityEditorConfig _editorConfig = null;
	/// <summary>
	/// When set, CanUse refuses the ability unless the owner has at least one inactive actor, as
	/// returned by the battle factory.
	/// </summary>
	public bool RequiresDeadAllies = false;
	#endregion

	/// <summary>
	/// Triggers that start a normal activation through OnTriggered; they are initialised against
	/// this controller in Init and released in OnDestroy.
	/// </summary>
	public List<Trigger> ActivationTriggers = new List<Trigger>();
	/// <summary>
	/// Per-hit-index damage fractions read by GetHitValue and GetHitValueInfo; an empty list is
	/// replaced with even defaults on the first FX hit.
	/// </summary>
	public List<HitValueInfo> HitValues = new List<HitValueInfo>();
	/// <summary>
	/// Each Override flag selects this controller's own time or curve for the move to target or to
	/// origin, instead of the actor's root motion defaults.
	/// </summary>
	public bool OverrideMoveToTargetTime;
	public bool OverrideMoveToTargetCurve;
	public bool OverrideMoveToOriginTime;
	public bool OverrideMoveToOriginCurve;
	public float MoveToTargetTime = 0.1f;
	public float MoveToOriginTime = 0.1f;
	/// <summary>
	/// Distance at which the actor stops short of its targets; Readying only requests the approach
	/// when the average distance to the targets exceeds it.
	/// </summary>
	public float MinUseDistance = 1.5f;
	public float RollWeighting = 1.0f;
	public float AdditiveWeight = 1.0f;
	/// <summary>
	/// Number of passes Activate makes when gathering targets; each pass adds either the override
	/// target or a full target list, so duplicates are possible and are counted once in
	/// _uniqueTargetCount.
	/// </summary>
	public int PrimaryTargetCount = 1;
	public GameplayCommon.RangeTypes AbilityRangeType = GameplayCommon.RangeTypes.SHORT;
	public GameplayCommon.FactionTypes AbilityFactionType = GameplayCommon.FactionTypes.ENEMY;
	public GameplayCommon.TargetTypes AbilityTargetType = GameplayCommon.TargetTypes.CLOSEST;
	/// <summary>
	/// STAGE_CENTER values send hits to a shared stage locator; ACTOR values and anything else use
	/// the target's own object.
	/// </summary>
	public GameplayCommon.LocationTypes AbilityLocationType = GameplayCommon.LocationTypes.ACTOR_EXACT;
	public bool SelfCastOnly = false;
	
	[NonSerialized]
	public GameObject AbilityMove;
	/// <summary>
	/// Move played in the action state; GetMoveID appends "_pvp" when HasUniquePVPMove is set and
	/// the fight is not a normal one.
	/// </summary>
	public string MoveId = string.Empty;
	public bool HasUniquePVPMove = false;
	/// <summary>
	/// When false, the activation finishes as soon as targets are back at their origins, without
	/// readying, moving or animating.
	/// </summary>
	public bool ActivateMoveAndAnim = true;
	public string SequenceToPlay = string.Empty;
	/// <summary>
	/// Chooses between the root-motion approach, which lets the animation move the actor, and a
	/// curve-driven position tween in MoveToTargetRoutine; it also enables the drift check in
	/// ActionRoutine.
	/// </summary>
	public bool UseRootMotion = false;
	
	public AnimationCurve AttackEaseCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	
	/// <summary>
	/// Follow-up abilities queued or interrupted in by their own triggers; see OnTriggered and
	/// ActivateCombo.
	/// </summary>
	public List<AbilityComboInfo> Combos = new List<AbilityComboInfo>();
	public bool TriggerCombosWhenPositionReset = true;

	public List<ECFXController> ECFXActions = new List<ECFXController>();
	public List<SecondaryTargetsInfo> SecondaryTargets = new List<SecondaryTargetsInfo>();

	/// <summary>
	/// The empowerment trigger groups only respond in OnTriggered while CanBecomeEmpowered is set.
	/// </summary>
	public List<Trigger> EmpoweredActivationTriggers = new List<Trigger>();
	public List<Trigger> EmpoweredDeactivationTriggers = new List<Trigger>();
	public bool CanBecomeEmpowered = false;
	/// <summary>
	/// Number of EmpowermentCountDownEvent occurrences an empowerment lasts when ActivateEmpowered
	/// is called without a count.
	/// </summary>
	public int EmpoweredDuration = 1;
	/// <summary>
	/// Lets ActivateEmpowered restart an empowerment that is still running.
	/// </summary>
	public bool ResetPreviousEmpowerment = false;
	public List<ActorAnimationControl.AnimOverrideSpec> EmpoweredAnimOverrides = new List<ActorAnimationControl.AnimOverrideSpec>();

	/// <summary>
	/// Seconds Activate waits before its completion steps; below float.Epsilon DelayRoutine runs
	/// them at once.
	/// </summary>
	public float ActivationDelay = 0.0f;
	public AnimationCurve MoveToTargetCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	public AnimationCurve MoveToOriginCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	public bool ActivationOverridesDefaultActivation;
	public bool LookAtTargets = true;
	/// <summary>
	/// -1 means no limit; otherwise CanUse fails once _activationCount reaches this value.
	/// </summary>
	public int MaxActivationCount = -1;
	public bool JumpToTarget = false;
	/// <summary>
	/// When false, UpdateCameraTargets leaves the camera's target list untouched.
	/// </summary>
	public bool UpdateCameraTargetsWithOurs = true;
	/// <summary>
	/// When set, DOUBLE and TRIPLE abilities map each FX hit ID onto one output action per unique
	/// target; see GetHitValue and OnFXHitEvent.
	/// </summary>
	public bool CategorizeHitsByTargetType = true;
	public bool DebugOnActivate = false;
	public List<string> PowerOverrideAbilities = new List<string>();
	/// <summary>
	/// Actor event that counts empowerment down by one in OnActorEvent.
	/// </summary>
	public ActorController.ActorEvents EmpowermentCountDownEvent = ActorController.ActorEvents.TURN_READY;
	public bool ReshuffleTurns = false;
	public bool HideHUD = false;
	public bool UseAdaptiveTargetValues;

	
	[SerializeField]
	public List<PropertyController> PropertyControllers = new List<PropertyController>();

	/// <summary>
	/// True from Activate until OnAbilityFinished or Deactivate; OnAbilityFinished is ignored while
	/// false, so OnComplete runs at most once per activation.
	/// </summary>
	public bool AbilityActive 
	{ 
		get;
		private set;
	}

	/// <summary>
	/// Only a positive count means empowered; zero or a negative count reads as not empowered.
	/// </summary>
	public bool Empowered
	{
		get{ return EmpowermentCount > 0; }
	}
	public int EmpowermentCount
	{
		get;
		private set;
	}
	
	public Ability AbilityBase
	{
		get
		{
			return _abilityBase;
		}
		set
		{
			_abilityBase = value;
		}
	}

	//Event
	private event Action<AbilityEventArgs> _onAbilityEvent;
	
	private Ability _abilityBase;

	/// <summary>
	/// Completion callback copied from the Config at each Activate and invoked with the success
	/// flag by OnAbilityFinished.
	/// </summary>
	private Action<AbilityController, bool> _onComplete;
	public Action<AbilityController, bool> OnComplete
	{
		get
		{
			return _onComplete;
		}
	}

	/// <summary>
	/// Targets of the current activation, rebuilt in Activate and used for movement, facing, camera
	/// and event args.
	/// </summary>
	private List<ActorController> _targets = new List<ActorController>();
	/// <summary>
	/// Holds only the target of the most recent FX hit, replaced on every hit.
	/// </summary>
	private List<ActorController> _lastImmediateTargets = new List<ActorController>();

	/// <summary>
	/// Turn count at the last cooldown-consuming use; GetRemainingCooldown measures from it.
	/// </summary>
	private int _lastTurnUsed = 0;
	public int TotalActions { get; set; }
	public int AbilityIndex { get; set; }
	/// <summary>
	/// Events posted since the latest ACTIVATE, exposed to conditions as the "prev_events" list.
	/// </summary>
	private List<AbilityEventArgs> _prevEventsLastActivation = new List<AbilityEventArgs>();
	public ActorRootMotion ParentRootMotion { get; private set; }
	public ActorAnimationControl ParentAnimControl { get; private set; }
	public Config AbilityConfig { get; private set; }

	private bool _initialized = false;
	private string _error;
	private Vector2 _scrollVector = Vector2.zero;
	/// <summary>
	/// Percentage handed to IntPercentMod in GetHitValue; it starts at 100 and is returned directly
	/// when no hit value matches the index.
	/// </summary>
	private int _adaptiveTargetValueMod = 100;
	/// <summary>
	/// Set to the actor in Init and InitFromSim; trigger groups and GetContainer climb through it.
	/// </summary>
	public IConditional Parent
	{
		get 
		{
			return _parent;
		}
	}
	private ActorController _parent;
	public ActorController Actor { get; private set; }
	public GameplayCommon.CoreTypes CoreType 
	{
		get { return GameplayCommon.CoreTypes.ABILITY; }
	}

	public int InitialPowerValue
	{
		get
		{
			return _initialPowerValue;
		}
	}

	/// <summary>
	/// Counts MoveCurveRoutine instances currently moving the actor; a new one waits until it is
	/// zero.
	/// </summary>
	public int ActiveMoveRoutines { get; private set; }
	/// <summary>
	/// Set while the move-to-target or move-to-origin animation states run; WaitForMovingComplete
	/// blocks on it.
	/// </summary>
	public bool MovingActor { get; private set; }
	/// <summary>
	/// The setter lets outside code change the activation count, which also changes output action
	/// IDs and the MaxActivationCount check.
	/// </summary>
	public int CurrentActivationCount
	{
		get{ return _activationCount; }
		set{ _activationCount = value; }
	}
	private AbilityStates _state = AbilityStates.IDLE;
	public AbilityStates CurrentState { get { return _state; } }
	/// <summary>
	/// Distinct non-null targets of the last Activate, compared by UniqueGameID.
	/// </summary>
	private int _uniqueTargetCount = 0;
	private int _activationCount = 0;
	private int _initialPowerValue = 0;
	private GameplayCommon.TargetOrder _targetingOrder = GameplayCommon.TargetOrder.BOTTOM;

	[NonSerialized]
	private const string MOVE_DATAPATH = "assets/bundles/fx_bundle/moves/";

	/// <summary>
	/// Binds the controller to its actor once; later calls return at once because of _initialized.
	/// It registers for animation and actor events, initialises each trigger group, the ECFX group,
	/// each property controller and each combo against this controller, and records the starting
	/// power value last; OnDestroy undoes these registrations.
	/// </summary>
	public void Init(Ability ability, ActorController actor)
	{
		if(_initialized)
		{
			return;
		}

		AnimationEventReceiver.Register(this);
		Actor = actor;
		actor.RegisterActorEventHandlers(this);
		_parent = actor;
		ParentRootMotion = actor.ActorRootMotionControl;
		ParentAnimControl = actor.ActorAnimControl;
		_initialized = true;
		_abilityBase = ability;

		Trigger.InitGroup(ActivationTriggers, this, this, Parent);
		Trigger.InitGroup(EmpoweredActivationTriggers, this, this, Parent);
		Trigger.InitGroup(EmpoweredDeactivationTriggers, this, this, Parent);
		foreach(AbilityComboInfo combo in Combos)
		{
			if(combo == null)
			{
				continue;
			}
			Trigger.InitGroup(combo.ActivationTriggers, this, this, Parent);
		}
		ECFXController.InitializeGroup(this, ECFXActions);

		_targets.Clear();
		
		for(int i = 0; i < PropertyControllers.Count; ++i)
		{
			PropertyControllers[i].Init(this);
		}

		for(int i = 0; i < Combos.Count; ++i)
		{
			AbilityComboInfo combo = Combos[i];
			if(combo == null)
				continue;
			combo.Init(this);
		}
		// Computed last, after the property controllers and combos have been set up.
		_initialPowerValue = GameplayUtility.GetAbilityPowerValue(this, -1);
	}

	/// <summary>
	/// Begins one use of the ability. Cooldown and mana are spent and targets chosen before
	/// ReadyAction and the ACTIVATE event, so output actions and listeners see this activation's
	/// targets and the already incremented activation count.
	/// </summary>
	public void Activate(Config config)
	{
		AbilityActive = true;
		_onComplete = config.OnComplete;
		// The cooldown starts from the source's current turn, so GetRemainingCooldown reports the
		// full cooldown right after.
		if(config.ConsumeCooldown)
			_lastTurnUsed = config.Source.TurnCount;

		if (config.ConsumeMana)
			config.Source.UseMana((int)_abilityBase.GetAbilityData().ManaCost);

		AbilityConfig = config;
		_targets.Clear();
		_lastImmediateTargets.Clear();
		// Clearing the pending-hit counts here discards any left over from an earlier activation.
		_hitDict.Clear();
		// Example: PrimaryTargetCount 2 with a TargetOverride adds that actor twice; without one,
		// the list from GetTargetsFromType is appended twice.
		for (int i = 0; i < PrimaryTargetCount; ++i)
		{
			if(config.TargetOverride != null)
			{
				_targets.Add(config.TargetOverride);
			}
			else
			{
				_targets.AddRange(_parent.GetTargetsFromType(AbilityFactionType, AbilityTargetType, SelfCastOnly));
			}
		}
		_targets = GameplayUtility.ReorderTargets(_targets, _targetingOrder);
		 
		// Incremented before any output action ID is built, so this activation's IDs differ from
		// the previous one's.
		_activationCount++;
		// Counts distinct non-null targets; for example targets [A, A, B] give 2.
		List<int> uniqueTargets = new List<int>();
		for(int i = 0; i < _targets.Count; ++i)
		{
			ActorController t = _targets[i];
			if(t == null || uniqueTargets.Contains((int)t.UniqueGameID))
			{
				continue;
			}
			uniqueTargets.Add((int)t.UniqueGameID);
		}
		_uniqueTargetCount = uniqueTargets.Count;
		OutputManager.ReadyAction(this, this, _targets);
		// Camera roles are inverted when an opponent's ability runs in a fight that is not
		// TYPE_NORMAL.
		UpdateCameraTargets(_targets, Actor.OwnerID == "opponent" && (BattleManager.Instance.GetFightType() != BattleManager.FightType.TYPE_NORMAL));
		Post(AbilityEvents.ACTIVATE);
		// Runs after ActivationDelay: wait for faction actors to reach their start positions, then
		// either finish at once or wait for movement to stop and enter READYING.
		Action activationCompleting = () => 
		{
			WaitForTargetOriginReturn(() =>
			{
				if(ActivateMoveAndAnim == false)
				{
					OnAbilityFinished(true);
					return;
				}

				Verbose("Activated");
				StartCoroutine(WaitForMovingComplete(() => 
				{
					ChangeState(AbilityStates.READYING);      
				}));
			});
		};

		// The HUD and health bars hidden here are shown again in OnAbilityFinished unless the wave
		// is complete.
		if(HideHUD && BattleManager.Instance != null)
		{
			BattleManager.Instance.BattleHud.ToggleDisplay(false);
			BattleManager.Instance.ToggleAllHeathBars(false);
		}

		StartCoroutine(
			DelayRoutine(ActivationDelay, activationCompleting)
		);
	}

	/// <summary>
	/// Rebuilds the camera target list with the caster first, then each non-null target, each with
	/// its player type flipped when invert is set.
	/// </summary>
	public void UpdateCameraTargets(List<ActorController> targets, bool invert = false)
	{
		if(UpdateCameraTargetsWithOurs == false)
		{
			return;
		}

		SuperCamManager.ClearTargets();
		if(invert)
		{
			SuperCamManager.AddTarget
			(
				Actor.CamTarget, 
				SuperCamUtility.InversePlayerType(Actor.CamTarget.TargetType)
			);
		}
		else
		{
			SuperCamManager.AddTarget(Actor.CamTarget, Actor.CamTarget.TargetType);
		}
		for(int i = 0; i < targets.Count; ++i)
		{
			ActorController target = targets[i];
			if(target == null)
			{
				continue;
			}
			if(invert)
			{
				SuperCamManager.AddTarget
				(
					target.CamTarget, 
					SuperCamUtility.InversePlayerType(target.CamTarget.TargetType)
				);
			}
			else
			{
				SuperCamManager.AddTarget(target.CamTarget, target.CamTarget.TargetType);
			}
		}
	}

	/// <summary>
	/// Removing before adding keeps a single subscription per listener when registration is
	/// repeated.
	/// </summary>
	public void RegisterForEvents(IAbilityListener l)
	{
		_onAbilityEvent -= l.OnAbilityEvent;
		_onAbilityEvent += l.OnAbilityEvent;
	}

	public void UnregisterForEvents(IAbilityListener l)
	{
		_onAbilityEvent -= l.OnAbilityEvent;
	}

	/// <summary>
	/// Passing -1 uses EmpoweredDuration; any other count is used as given. An ongoing empowerment
	/// is kept unless ResetPreviousEmpowerment is set, in which case the count and animation
	/// overrides are applied again.
	/// </summary>
	public void ActivateEmpowered(int count = -1)
	{
		if(Empowered && ResetPreviousEmpowerment == false)
		{
			return;
		}

		Verbose("Ability is empowered.");
		if(count == -1)
		{
			EmpowermentCount = EmpoweredDuration;
		}
		else
		{
			EmpowermentCount = count;
		}
		Actor.ActorAnimControl.AddAnimOverrides(EmpoweredAnimOverrides, false, string.Empty);
		BattleManager.Instance.TrackEmpoweredAbility((int)Actor.UniqueGameID, AbilityBase.Id);
		Post(AbilityEvents.ACTIVATED_EMPOWER);
	}

	/// <summary>
	/// Does nothing when not empowered; otherwise clears the count, the animation overrides and the
	/// battle tracking, then posts DEACTIVATED_EMPOWER.
	/// </summary>
	public void DeactivateEmpowered()
	{
		if(Empowered == false)
		{
			return;
		}

		Verbose("Ability is not empowered.");
		EmpowermentCount = 0;
		Actor.ActorAnimControl.RemoveAnimOverrides(EmpoweredAnimOverrides);
		BattleManager.Instance.UntrackEmpoweredAbility((int)Actor.UniqueGameID, AbilityBase.Id);
		Post(AbilityEvents.DEACTIVATED_EMPOWER);
	}

	/// <summary>
	/// Builds the ID shared by the output actions of one hit from the actor's unique ID, the "(AB)"
	/// tag, the ability ID, CurrentActivationCount and the primary and secondary indices, or an
	/// error string when actor or ability base is missing.
	/// </summary>
	public string GetOutputActionID(int primaryID, int secondaryID)
	{
		if(Actor == null)
		{
			return "(AB)ERROR - No Actor";
		}
		if(AbilityBase == null)
		{
			return "(AB)ERROR - No Ability Base";
		}
		return OutputManagerUtility.FormatActionID
		(
			(int)Actor.UniqueGameID,
			"(AB)",
			AbilityBase.Id,
			CurrentActivationCount,
			primaryID,
			secondaryID
		);
	}

	/// <summary>
	/// Builds one output action per non-null primary target and one more for each secondary target
	/// found around it, registering every target in the pending-hit counts. The primary index i and
	/// secondary index k feed both the hit value and the action ID, which is how OnFXHitEvent finds
	/// these actions again.
	/// </summary>
	public List<OutputManager.OutputAction> CreateOutputActionSet(List<ActorController> primaryTargets, IConditional initiator, bool forceHit = false)
	{
		List<OutputManager.OutputAction> outputActionSet = new List<OutputManager.OutputAction>();
		// STAGE_CENTER_AIR selects the air locator; every other location type computes the ground
		// one, which only STAGE_CENTER_GROUND uses.
		string suffix = AbilityLocationType == GameplayCommon.LocationTypes.STAGE_CENTER_AIR ? "air" : "ground";
		string fixedLocation = GameplayUtility.GetLocatorIDForTarget(Actor.OwnerID, AbilityFactionType) + "_center_" + suffix;
		GameObject fixedLocatorObj = GameplayUtility.GetLocator(fixedLocation, BattleManager.Instance.LevelLayout);
		//Need to track hit threat of enemy team
		Dictionary<ActorController, float> hitThreat = new Dictionary<ActorController, float>();
		// Every actor of the ability's faction starts at zero predicted damage; actors leave
		// hitSource once predicted damage reaches their health.
		List<ActorController> hitSource = Actor.GetActorsOfFaction(AbilityFactionType);
		for(int i = 0; i < hitSource.Count; i++)
		{
			ActorController target = hitSource[i];
			if(target == null)
			{
				continue;
			}
			if(hitThreat.ContainsKey(target) == false)
			{
				hitThreat.Add(target, 0f);
			}
		}

		for (int i = 0; i < primaryTargets.Count; ++i)
		{
			ActorController ac = primaryTargets[i];
			if(ac == null)
			{
				continue;
			}
			// For RANDOM abilities, a target already expected to die from earlier actions in this
			// set is swapped for a random actor still in hitSource. Example: a target with 40
			// health and 50 predicted damage is redirected.
			if(hitSource.Count > 0 && hitThreat.ContainsKey(ac) 
				//Targets has HP and has already been threatened
				&& hitThreat[ac] >= (int)ac.Health
				&& AbilityTargetType == GameplayCommon.TargetTypes.RANDOM)
			{
				ac = hitSource[RandomUtility.RandRange_Deterministic(0, hitSource.Count)];
			}

			//Register new output action
			OutputManager.OutputAction action = new OutputManager.OutputAction();
			GameObject locatorObj = null;
			switch (AbilityLocationType)
			{
				case GameplayCommon.LocationTypes.STAGE_CENTER_AIR:
				case GameplayCommon.LocationTypes.STAGE_CENTER_GROUND:
					locatorObj = fixedLocatorObj;	
					break;

				case GameplayCommon.LocationTypes.ACTOR_EXACT:
				case GameplayCommon.LocationTypes.ACTOR_AVERAGE:
				default:
					locatorObj =  ac.gameObject;
					break;
			}

			action.Ready
			(
				this, 
				initiator,
				GetHitValue(i, -1),
				(int)i,  
				-1,
				ac,
				locatorObj,
				GetManualProperties(initiator, this, ac, PropertyControllers, outputActionSet),
				forceHit
			);
			outputActionSet.Add(action);
			AddToHitDict(ac);
			// Predicted damage accumulates per target; once it reaches the target's health the
			// target leaves hitSource, so later random picks avoid it.
			float potentialDmg = action.GetActionDamage();
			if(hitThreat.ContainsKey(ac))
			{
				hitThreat[ac] += potentialDmg;
				if(hitSource.Count > 0 
					//Targets has HP and has already been threatened
					&& hitThreat[ac] >= (int)ac.Health
					&& hitSource.Contains(ac))
				{
					hitSource.Remove(ac);
				}
			}

			//Check for additional (secondary) targets
			for(int j = 0; j < SecondaryTargets.Count; ++j)
			{
				SecondaryTargetsInfo info = SecondaryTargets[j];
				if(info == null)
				{
					continue;
				}
				// Secondary targets are found relative to the primary target, using the info's
				// faction and target type.
				List<ActorController> secondaryTargets = ac.GetTargetsFromType(info.Faction, info.Target);
				for(int k = 0; k < secondaryTargets.Count; ++k)
				{
					ActorController secTarget = secondaryTargets[k];
					if(secTarget == null)
					{
						continue;
					}
					OutputManager.OutputAction secAction = new OutputManager.OutputAction();
					secAction.Ready
					(
						this, 
						initiator,
						GetHitValue(i, k),
						i, 
						k,
						secTarget,
						locatorObj,
						GetManualProperties(initiator, this, ac, PropertyControllers, outputActionSet),
						forceHit
					);
					outputActionSet.Add(secAction);
					AddToHitDict(secTarget);
				}
			}
		}
		return outputActionSet;
	}
	
	/// <summary>
	/// Picks the property controllers that have no activation triggers and whose dependency groups
	/// all pass for this target, then drops any for which DependencyGroup.CanOverwrite is true over
	/// the collected groups. A controller with no dependency groups passes the count check (0
	/// equals 0) but adds no groups; when no groups are collected at all, the picked list is
	/// returned without the overwrite filter.
	/// </summary>
	public List<PropertyController> GetManualProperties(IConditional initiator, IConditional source, ActorController target, List<PropertyController> properties, List<OutputManager.OutputAction> previous, bool printLog = true)
	{
		List<PropertyController> manualProps = new List<PropertyController>();
		List<PropertyController.DependencyGroup> groups = new List<PropertyController.DependencyGroup>();

		//First, let's get all the manual triggers we can use
		for(int i = 0; i < PropertyControllers.Count; ++i)
		{
			PropertyController pc = PropertyControllers[i];
			if(pc == null || pc.ActivationTriggers.Count > 0)
			{
				continue;
			}
			List<PropertyController.DependencyGroup> validGroups = pc.GetValidDependencies(Actor, target, previous, printLog);
			// Every dependency group must be valid; a single failing group leaves the controller
			// out.
			if(validGroups.Count == pc.DependencyGroups.Count)
			{
				manualProps.Add(pc);
				groups.AddRange(validGroups);
			}
		}

		if(groups.Count == 0)
		{
			return manualProps;
		}

		//Now lets find all valid properties we can add
		//Remove the groups that cant overwrite this type of property
		List<PropertyController> validProperties = new List<PropertyController>();
		for(int i = 0; i < manualProps.Count; ++i)
		{
			PropertyController property = manualProps[i];
			if(property == null)
			{
				continue;
			}
			if(PropertyController.DependencyGroup.CanOverwrite(property, groups))
			{
				continue;
			}
			validProperties.Add(property);
		}
		return validProperties;
	}

	public ActorController GetSourceActor()
	{
		return Actor;
	}

	/// <summary>
	/// These animator helpers do nothing while the actor has no animation control or animator.
	/// </summary>
	private void SetAnimFloat(string id, float v)
	{
		if(ParentAnimControl == null || ParentAnimControl.ActorAnimator == null)
		{
			return;
		}
		ParentAnimControl.ActorAnimator.SetFloat(id, v);
	}

	private void SetAnimBool(string id, bool v)
	{
		if(ParentAnimControl == null || ParentAnimControl.ActorAnimator == null)
		{
			return;
		}
		ParentAnimControl.ActorAnimator.SetBool(id, v);
	}

	private void SetAnimTrigger(string id)
	{
		if(ParentAnimControl == null || ParentAnimControl.ActorAnimator == null)
		{
			return;
		}
		ParentAnimControl.ActorAnimator.SetTrigger(id);
	}

	private void ResetAnimTrigger(string id)
	{
		if(ParentAnimControl == null || ParentAnimControl.ActorAnimator == null)
		{
			return;
		}
		ParentAnimControl.ActorAnimator.ResetTrigger(id);
	}

	/// <summary>
	/// Maps an animator state to one of the four handled state names; any other state gives an
	/// empty string, which both event handlers ignore.
	/// </summary>
	private string GetCurrentState(AnimatorStateInfo info)
	{
		if(info.IsName(MOVE_TO_TARGET_ANIMSTATE_RUN))
			return MOVE_TO_TARGET_ANIMSTATE_RUN;
		
		if(info.IsName(MOVE_TO_TARGET_ANIMSTATE_JUMP))
			return MOVE_TO_TARGET_ANIMSTATE_JUMP;

		if(info.IsName(ABILITY_ANIMSTATE))
			return ABILITY_ANIMSTATE;
			
		if(info.IsName(MOVE_TO_ORIGIN_ANIMSTATE))
			return MOVE_TO_ORIGIN_ANIMSTATE;

		return string.Empty;
	}

	/// <summary>
	/// Ignores animator events while idle, before any activation, and from animators other than the
	/// source actor's, so only this ability's own run advances its state.
	/// </summary>
	public void OnStateStarted(AnimationEventReceiver.AnimationEventArgs args)
	{
		if
		(
			AbilityConfig == null ||
			AbilityConfig.Source == null ||
			_state == AbilityStates.IDLE
		)
		{
			return;
		}
		if
		(
			AnimationEventReceiver.IsEventReceiver(AbilityConfig.Source.ActorAnimControl.ActorAnimator, args) == false
		)
		{
			return;
		}
		if(args != null)
		{
			Verbose("On State Started " + GetCurrentState(args.StateInfo));
		}
		HandleAnimEventStart(GetCurrentState(args.StateInfo));
	}

	/// <summary>
	/// Returns the IDs of the controllers listed before the first one whose ID equals
	/// propToExclude's; if none matches, all IDs are returned.
	/// </summary>
	public List<string> GetPropertyControllerIDs(PropertyController propToExclude)
	{
		List<string> ids = new List<string>();
		foreach(PropertyController pc in PropertyControllers)
		{
			if(propToExclude.ID == pc.ID)
			{
				break;
			}
			ids.Add(pc.ID);
		}
		return ids;
	}

	/// <summary>
	/// Skips null controllers and controllers that produce no property data.
	/// </summary>
	public List<PropertyData> GetAllPropertyData()
	{
		List<PropertyData> output = new List<PropertyData>();
		if(PropertyControllers == null)
		{
			return output;
		}
		for (int i = 0; i < PropertyControllers.Count; ++i)
		{
			PropertyController pc = PropertyControllers[i];
			if(pc == null)
			{
				continue;
			}
			PropertyData pd = pc.GetPropertyData();
			if(pd == null)
			{
				continue;
			}
			output.Add(pd);
		}
		return output;
	}

	public void OnStateFinished(AnimationEventReceiver.AnimationEventArgs args)
	{
		if
		(
			AbilityConfig == null ||
			AbilityConfig.Source == null ||
			_state == AbilityStates.IDLE
		)
		{
			return;
		}
		if
		(
			AnimationEventReceiver.IsEventReceiver(AbilityConfig.Source.ActorAnimControl.ActorAnimator, args) == false  
		)
		{
			return;
		}
		if(args != null)
		{
			Verbose("On State Finished " + GetCurrentState(args.StateInfo));
		}
		HandleAnimEventEnd(GetCurrentState(args.StateInfo));
	}
	
	/// <summary>
	/// The run and jump states both count as moving to target.
	/// </summary>
	private void HandleAnimEventStart(string anim)
	{
		if(anim == MOVE_TO_TARGET_ANIMSTATE_RUN || anim == MOVE_TO_TARGET_ANIMSTATE_JUMP)
		{
			OnMoveToTargetAnimStart();
		}
		else if(anim == ABILITY_ANIMSTATE)
		{
			OnActionAnimStart();
		}
		else if(anim == MOVE_TO_ORIGIN_ANIMSTATE)
		{
			OnMoveToOriginAnimStart();
		}
	}

	private void HandleAnimEventEnd(string anim)
	{
		if(anim == MOVE_TO_TARGET_ANIMSTATE_RUN || anim == MOVE_TO_TARGET_ANIMSTATE_JUMP)
		{
			OnMoveToTargetAnimEnd();
		}
		else if(anim == ABILITY_ANIMSTATE)
		{
			Verbose("OnActionAnimEnd" + anim);
			OnActionAnimEnd();
		}
		else if(anim == MOVE_TO_ORIGIN_ANIMSTATE)
		{
			OnMoveToOriginAnimEnd();
		}
	}

	private void OnMoveToTargetAnimStart()
	{
		MovingActor = true;
		Post(AbilityEvents.MOVE_TO_TARGET_START);
		ChangeState(AbilityStates.MOVE_TO_TARGET);
	}

	private void OnMoveToTargetAnimEnd()
	{
		MovingActor = false;
		Post(AbilityEvents.MOVE_TO_TARGET_END);
	}

	/// <summary>
	/// Returns without posting or playing anything when the move ID is empty. The move is played
	/// with the output actions in the group of this activation's first primary action, then the
	/// state becomes ACTION.
	/// </summary>
	private void OnActionAnimStart()
	{
		if(string.IsNullOrEmpty(GetMoveID()))
		{
			return;
		}

		Post(AbilityEvents.ACTION_START);
		// Effort audio plays only for primary abilities whose move ID does not contain "awaken",
		// and only when the actor has an effort source.
		if(AbilityBase.GetAbilityData().AbilityType == GameplayCommon.AbilityTypes.PRIMARY 
			&& GetMoveID().Contains("awaken") == false
			&& Actor.AudioEffort != null)
		{
			Actor.AudioEffort.Play();
		}
		ParentAnimControl.PlayMove
		(
			GetMoveID(), 
			OutputManager.Instance.GetActionsByGroupID(OutputManagerUtility.FormatGroupIDFromActionID(GetOutputActionID(0, -1))),
			base.gameObject
		);
		ChangeState(AbilityStates.ACTION);
	}

	/// <summary>
	/// When the animator is not set to return to origin, the origin end handling and the ability's
	/// finish are run here directly.
	/// </summary>
	private void OnActionAnimEnd()
	{
		SetAnimBool(B_ANY_ABILITY_ACTIVE_ANIMVAR, false);
		SetAnimBool(B_ABILITY_ACTIVE_ANIMVAR, false);
		Post(AbilityEvents.ACTION_END);
		if(ParentAnimControl.ActorAnimator.GetBool(B_MOVE_TO_ORIGIN_ANIMVAR) == false)
		{
			OnMoveToOriginAnimEnd();
			OnAbilityFinished(true);
		}
	}

	/// <summary>
	/// The ability is reported finished as soon as the return move starts, so OnComplete runs while
	/// the actor is still moving back.
	/// </summary>
	private void OnMoveToOriginAnimStart()
	{
		MovingActor = true;
		Post(AbilityEvents.MOVE_TO_ORIGIN_START);
		ChangeState(AbilityStates.MOVE_TO_ORIGIN);
		OnAbilityFinished(true);
	}

	/// <summary>
	/// Going idle is skipped when already READYING, which leaves a new activation's readying state
	/// in place.
	/// </summary>
	private void OnMoveToOriginAnimEnd()
	{
		MovingActor = false;
		Post(AbilityEvents.MOVE_TO_ORIGIN_END);
		if(_state != AbilityStates.READYING)
		{
			ChangeState(AbilityStates.IDLE);
		}
	}

	/// <summary>
	/// A repeated state is ignored, so each state's entry routine starts only once per transition.
	/// </summary>
	private void ChangeState(AbilityStates state)
	{
		if(_state == state)
		{
			return;
		}
		_state = state;
		Verbose(_state.ToString() + "....." + AbilityBase.Id);
		switch (state)
		{
			case AbilityStates.IDLE:
				Idle();
				break;
			case AbilityStates.READYING:
				Readying();
				break;
			case AbilityStates.MOVE_TO_TARGET:
				MoveToTarget();
				break;
			case AbilityStates.ACTION:
				StartAction();
				break;
			case AbilityStates.MOVE_TO_ORIGIN:
				MoveToOrigin();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Turns the actor back to its default facing and clears the jump flag before posting
	/// IDLE_START.
	/// </summary>
	private void Idle()
	{
		Verbose("Idle started");
		if(Actor != null)
		{
			ResetRotation();
		}
		if(JumpToTarget)
		{
			SetAnimBool(B_JUMP_ANIMVAR, false);
		}
		Post(AbilityEvents.IDLE_START);
	}

	/// <summary>
	/// Sets the animator flags that drive the sequence. Example: with MinUseDistance 1.5 and an
	/// average target distance of 4, both the approach and return flags are set; at a distance of
	/// 1.0 neither is set.
	/// </summary>
	private void Readying()
	{
		if(Actor == null)
		{
			return;
		}
		Verbose("Readying started");
		float distance = GameplayUtility.GetPositionDistanceAverage(Actor, _targets);
		if(distance > MinUseDistance)
		{
			SetAnimBool(B_MOVE_TO_TARGET_ANIMVAR, true);
			SetAnimBool(B_MOVE_TO_ORIGIN_ANIMVAR, true);
		}
		ResetAnimTrigger(T_FORCE_IDLE);
		SetAnimBool(B_JUMP_ANIMVAR, JumpToTarget);
		SetAnimBool(B_ABILITY_ACTIVE_ANIMVAR, true);
		SetAnimBool(B_ANY_ABILITY_ACTIVE_ANIMVAR, true);
		LookAt(Actor, _targets, true);
	}

	private void MoveToTarget()
	{
		StartCoroutine(MoveToTargetRoutine());
	}

	/// <summary>
	/// Moves the actor toward its targets and clears the approach flag at the end.
	/// </summary>
	private IEnumerator MoveToTargetRoutine()
	{
		Verbose("Move to target started");
		Action onFinished = () =>
		{
			SetAnimBool(B_MOVE_TO_TARGET_ANIMVAR, false);
		};
		Vector3 start = Actor.transform.position;
		if(UseRootMotion)
		{
			// With root motion the animation moves the actor; this loop only keeps it facing the
			// targets until the remaining distance is within the last root motion step or the stop
			// point is behind it. The stop point lies MinUseDistance short of the targets' average
			// position.
			Vector3 targetPos = GameplayUtility.GetAveragePosition(_targets);
			Vector3 toTarget = targetPos - Actor.transform.position;
			Vector3 dir = toTarget / toTarget.magnitude;
			Vector3 movePos = targetPos - dir * MinUseDistance;
			Vector3 distanceToMovePos = movePos - Actor.transform.position;
			LookAt(Actor, _targets, false);
			while(_state == AbilityStates.MOVE_TO_TARGET)
			{
				if(_targets == null)
				{
					break;
				}
				if(_targets.Count == 0)
				{
					break;
				}
				if(Actor == null)
				{
					break;
				}
				Vector3 remaining = movePos - Actor.transform.position;
				float dot = Vector3.Dot(remaining, Actor.transform.forward);
				// A non-positive dot product means the stop point is behind the actor, so it has
				// gone past it.
				if(distanceToMovePos.magnitude > Actor.ActorRootMotionControl.LastMotion && dot > 0f)
				{
					LookAt(Actor, _targets, false);
				}
				else
				{
					Verbose("Close enough to target");
					break;
				}
				yield return null;
				if(Actor == null)
				{
					break;
				}
				distanceToMovePos = movePos - Actor.transform.position;
			}
			if(Actor != null)
			{
				// At game speeds above 1 the actor snaps to the stop point; otherwise any gap
				// larger than MOVEMENT_BUFFER is closed by a linear ease lasting MOVEMENT_BUFFER
				// seconds.
				if(BattleManager.Instance.GameTimeScale - float.Epsilon > 1f)
				{
					Actor.transform.position = movePos;
				}
				else
				{
					distanceToMovePos = movePos - Actor.transform.position;
					if(distanceToMovePos.magnitude > MOVEMENT_BUFFER)
					{
						EaseMove(Actor.transform.position, movePos, MOVEMENT_BUFFER);
					}
				}
			}
		}
		else
		{
			// Without root motion the position is tweened along a curve. Example: targets 5 units
			// away with MinUseDistance 1.5 give a travel of 3.5; at 1 unit away the travel clamps
			// to float.Epsilon, so the actor barely moves.
			LookAt(Actor, _targets, false);
			Vector3 end = GameplayUtility.GetAveragePosition(_targets);
			Vector3 delta = end - start;
			float length = delta.magnitude;
			Vector3 norm = delta / length;
			float travel = Mathf.Clamp(delta.magnitude - MinUseDistance, float.Epsilon, float.MaxValue);
			end = start + travel * norm;
			// Time and curve come from the actor's jump-forward settings unless this ability
			// overrides them.
			float moveTime = ParentRootMotion.JumpForwardTime;
			AnimationCurve moveCurve = ParentRootMotion.JumpForwardCurve;
			if(OverrideMoveToTargetTime)
			{
				moveTime = MoveToTargetTime;
			}
			if(OverrideMoveToTargetCurve)
			{
				moveCurve = MoveToTargetCurve;
			}
			yield return StartCoroutine(MoveCurveRoutine(start, end, moveTime, moveCurve, AbilityStates.MOVE_TO_TARGET, true, onFinished));
		}
		onFinished();
	}

	private void StartAction()
	{
		StartCoroutine(ActionRoutine());
	}

	/// <summary>
	/// While in ACTION with root motion, the first time the actor is more than
	/// RETURN_TO_ORIGIN_DIST from its start position the return flag is set, at most once per
	/// action.
	/// </summary>
	private IEnumerator ActionRoutine()
	{
		if(Actor == null)
		{
			yield break;
		}
		if(BattleManager.Instance == null)
		{
			yield break;
		}
		Verbose("Action started");
		GameObject startPosition = BattleManager.Instance.GetObjectStartPosition(Actor.OwnerID, Actor.PositionIndex);
		bool moved = false;
		while(_state == AbilityStates.ACTION)
		{
			if(Actor == null)
			{
				break;
			}
			if(UseRootMotion && startPosition != null && moved == false)
			{
				float distance = GameplayUtility.GetPositionDistance(startPosition.transform.position, Actor.transform.position);
				if(distance > RETURN_TO_ORIGIN_DIST)
				{
					moved = true;
					Verbose("NEED TO MOVE BACK TO ORIGIN");
					SetAnimBool(B_MOVE_TO_ORIGIN_ANIMVAR, true);
					if(LookAtTargets)
					{
						LookAt(Actor, _targets, false);
					}
				}
			}
			yield return null;
		}
	}

	private void MoveToOrigin()
	{
		StartCoroutine(MoveToOriginRoutine());
	}

	/// <summary>
	/// Each early exit still clears the return flag through onFinished, so the flag is not left
	/// set.
	/// </summary>
	private IEnumerator MoveToOriginRoutine()
	{
		Verbose("Move to origin started");
		Action onFinished = () =>
		{
			SetAnimBool(B_MOVE_TO_ORIGIN_ANIMVAR, false);
		};
		if(Actor == null || BattleManager.Instance == null)
		{
			onFinished();
			yield break;
		}
		GameObject positioning = BattleManager.Instance.GetObjectStartPosition(Actor.OwnerID, Actor.PositionIndex);
		if(positioning == null)
		{
			onFinished();
			yield break;
		}
		Vector3 start = Actor.transform.position;
		Vector3 end = positioning.transform.position;
		// Already at the start position, so there is nothing to tween.
		if(GameplayUtility.GetPositionDistance(start, end) <= float.Epsilon)
		{
			onFinished();
			yield break;
		}
		float moveTime = ParentRootMotion.JumpBackTime;
		AnimationCurve moveCurve = ParentRootMotion.JumpBackCurve;
		if(OverrideMoveToOriginTime)
		{
			moveTime = MoveToOriginTime;
		}
		if(OverrideMoveToOriginCurve)
		{
			moveCurve = MoveToOriginCurve;
		}
		ResetRotation();
		ResetAnimTrigger(T_FORCE_IDLE);
		yield return StartCoroutine(MoveCurveRoutine(start, end, moveTime, moveCurve, AbilityStates.MOVE_TO_ORIGIN, false, onFinished));
	}

	/// <summary>
	/// Tweens the actor from start to end over duration seconds. Move routines run one at a time: a
	/// new one waits while ActiveMoveRoutines is positive. After the loop the actor is placed
	/// exactly at end before the counter drops and cb runs.
	/// </summary>
	private IEnumerator MoveCurveRoutine(Vector3 start, Vector3 end, float duration, AnimationCurve curve, AbilityStates state, bool lookAtTarget = false, Action cb = null)
	{
		float time = 0f;
		while(ActiveMoveRoutines > 0)
		{
			yield return null;
		}
		ActiveMoveRoutines++;
		while(time < duration)
		{
			if(Actor == null)
			{
				break;
			}
			// A zero or tiny duration skips straight to the final placement.
			if(duration <= float.Epsilon)
			{
				break;
			}
			float progress = Mathf.Clamp01(time / duration);
			Actor.transform.position = GameplayUtility.GetMoveFromCurve(start, end, progress, curve);
			if(lookAtTarget)
			{
				LookAt(Actor, _targets, false);
			}
			yield return null;
			time += Time.deltaTime;
		}
		Actor.transform.position = end;
		ActiveMoveRoutines--;
		if(cb != null)
		{
			cb();
		}
	}

	/// <summary>
	/// Near the start position (under 0.25 units) the actor turns with the linear ease; farther
	/// away it turns along the actor's reset rotation curve and time.
	/// </summary>
	private void ResetRotation()
	{
		if(Actor == null || BattleManager.Instance == null)
		{
			return;
		}
		GameObject lookTarget = GetDefaultRotationTarget();
		GameObject startPosition = BattleManager.Instance.GetObjectStartPosition(Actor.OwnerID, Actor.PositionIndex);
		if(lookTarget == null)
		{
			return;
		}
		if((startPosition.transform.position - Actor.transform.position).magnitude < 0.25f)
		{
			LookAt(Actor.gameObject, lookTarget, true);
		}
		else
		{
			StartCoroutine(LookAtRoutine(Actor.transform, lookTarget.transform.position, Actor.ActorRootMotionControl.ResetRotationCurve, Actor.ActorRootMotionControl.ResetRotationTime));
		}
	}

	private GameObject GetDefaultRotationTarget()
	{
		if(BattleManager.Instance == null)
		{
			return null;
		}
		return BattleManager.Instance.GetOwnerLookPosition(Actor.OwnerID);
	}

	private void WaitForTargetOriginReturn(Action callback)
	{
		StartCoroutine(TargetOriginReturnRoutine(callback));
	}

	/// <summary>
	/// Waits up to 2 seconds of frame time for every actor of the ability's faction to be within
	/// 0.05 units of its start position, then runs callback either way. Null actors, missing start
	/// positions, the caster and dead actors count as already there; the count restarts each frame
	/// and stops at the first actor still away.
	/// </summary>
	private IEnumerator TargetOriginReturnRoutine(Action callback)
	{
		List<ActorController> possibleTargets = Actor.GetActorsOfFaction(AbilityFactionType);
		if(possibleTargets == null || possibleTargets.Count == 0)
		{
			if(callback != null)
			{
				callback();
			}
			yield break;
		}
		List<GameObject> targetStartingPositions = new List<GameObject>();
		for(int i = 0; i < possibleTargets.Count; ++i)
		{
			ActorController target = possibleTargets[i];
			if(target == null)
			{
				targetStartingPositions.Add(null);
			}
			else
			{
				targetStartingPositions.Add(BattleManager.Instance.GetObjectStartPosition(target.OwnerID, target.PositionIndex));
			}
		}
		int atOrigin = 0;
		float time = 0f;
		while(time < 2f)
		{
			for(int i = 0; i < possibleTargets.Count; ++i)
			{
				ActorController target = possibleTargets[i];
				GameObject startPosition = targetStartingPositions[i];
				if(startPosition == null || target == null)
				{
					atOrigin++;
				}
				else
				{
					if(target == Actor || target.Dead)
					{
						atOrigin++;
						continue;
					}
					if((startPosition.transform.position - target.transform.position).magnitude < 0.05f)
					{
						atOrigin++;
					}
					else
					{
						break;
					}
				}
			}
			if(atOrigin >= possibleTargets.Count)
			{
				break;
			}
			atOrigin = 0;
			yield return null;
			time += Time.deltaTime;
		}
		if(callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Polls MovingActor each frame and runs callback once it is false, which can be immediately.
	/// </summary>
	private IEnumerator WaitForMovingComplete(Action callback)
	{
		while(MovingActor)
		{
			yield return null;
		}
		if(callback != null)
		{
			callback();
		}
	}

	private void Post(AbilityEvents eventType)
	{
		Post(eventType, null);
	}

	private void Post(AbilityEvents eventType, object data)
	{
		AbilityEventArgs args = new AbilityEventArgs();
		args.Source = this;
		args.EventType = eventType;
		args.Data = data;
		args.Targets = _targets;
		Post(args);
	}

	/// <summary>
	/// ACTIVATE starts a fresh history, so prev_events never spans two activations; every event,
	/// HIT included, is appended before listeners are called.
	/// </summary>
	private void Post(AbilityEventArgs args)
	{
		if(args.EventType == AbilityEvents.ACTIVATE)
		{
			_prevEventsLastActivation.Clear();
		}
		_prevEventsLastActivation.Add(args);
		if(_onAbilityEvent != null)
		{
			_onAbilityEvent(args);
		}
	}

	/// <summary>
	/// Chooses the combo's target and either queues the combo ability for the next turn or
	/// interrupts the current turn with it. The target is the initiating actor when TargetInitiator
	/// is set and one is found, otherwise one picked from the combo ability's faction and target
	/// types; companions in non-normal fights with a primary combo ability use the companion
	/// override instead.
	/// </summary>
	private void ActivateCombo(AbilityComboInfo combo, IConditional source)
	{
		if(BattleManager.Instance == null)
		{
			return;
		}
		Verbose("Add combo to ability queue.");
		ActorController comboTarget = null;
		if(combo.TargetInitiator)
		{
			comboTarget = Trigger.SearchUpwards(source, GameplayCommon.CoreTypes.ACTOR) as ActorController;
		}
		if(comboTarget == null)
		{
			comboTarget = Actor.GetTargetFromType(combo.AbilityToTrigger.AbilityFactionType, combo.AbilityToTrigger.AbilityTargetType, combo.AbilityToTrigger.SelfCastOnly);
		}
		if(Actor.IsCompanion() 
			&& BattleManager.Instance.GetFightType() != BattleManager.FightType.TYPE_NORMAL 
			&& combo.AbilityToTrigger != null)
		{
			AbilityController comboAbility = Actor.GetAbility(combo.AbilityToTrigger.name);
			if(comboAbility != null 
				&& comboAbility.AbilityBase != null 
				&& comboAbility.AbilityBase.GetAbilityData() != null 
				&& comboAbility.AbilityBase.GetAbilityData().AbilityType == GameplayCommon.AbilityTypes.PRIMARY)
			{
				comboTarget = Actor.GetCompanionTargetOverride();
			}
		}
		// Stops when the battle already holds StackCount or more interrupts for this ability and
		// target. Example: StackCount 1 with one interrupt pending adds nothing.
		if(BattleManager.Instance == null || combo.StackCount <= BattleManager.Instance.GetInterruptCount(Actor, Actor.GetAbility(combo.AbilityToTrigger.name), comboTarget))
		{
			return;
		}
		if(combo.ActivateOnNextTurn)
		{
			Actor.AddAbilityToQueue(combo.AbilityToTrigger.name, false, combo.ConsumeTurn, combo.ConsumeMana, combo.ConsumeCooldown, comboTarget, combo.CanActivateSameTurn);
		}
		else
		{
			BattleManager.Instance.AddTurnInterruption(Actor, Actor.GetAbility(combo.AbilityToTrigger.name), comboTarget);
		}
	}

	/// <summary>
	/// Shows the HUD again, calls OnComplete and deactivates; calls while not active are ignored.
	/// </summary>
	public void OnAbilityFinished(bool success)
	{
		if(AbilityActive == false)
		{
			return;
		}

		Verbose("AbilityController -> OnAbilityFinished");
		if(HideHUD && BattleManager.Instance != null && BattleManager.Instance.IsWaveComplete() == false)
		{
			BattleManager.Instance.BattleHud.ToggleDisplay(true);
			BattleManager.Instance.ToggleAllHeathBars(true);
		}
		if(OnComplete != null)
		{
			OnComplete(this, success);
		}
		Deactivate();
	}

	/// <summary>
	/// Marks the ability inactive and posts DEACTIVATE without calling OnComplete.
	/// </summary>
	public void Deactivate()
	{
		AbilityActive = false;
		Post(AbilityEvents.DEACTIVATE);
	}

	/// <summary>
	/// Undoes the registrations made in Init.
	/// </summary>
	public void OnDestroy()
	{
		AnimationEventReceiver.Unregister(this);
		if(Actor != null)
		{
			Actor.UnregisterActorEventHandlers(this);
		}
		Trigger.UnInitGroup(ActivationTriggers, this);
		Trigger.UnInitGroup(EmpoweredActivationTriggers, this);
		Trigger.UnInitGroup(EmpoweredDeactivationTriggers, this);
		foreach(AbilityComboInfo combo in Combos)
		{
			if(combo == null)
			{
				continue;
			}
			Trigger.UnInitGroup(combo.ActivationTriggers, this);
		}
		for(int i = 0; i < PropertyControllers.Count; ++i)
		{
			PropertyControllers[i].UnInit();
		}
		ECFXController.UninitializeGroup(ECFXActions);
	}

	/// <summary>
	/// On KILLED, cleans up the self-cast ECFX aimed at SOURCE and returns without counting down
	/// empowerment.
	/// </summary>
	public void OnActorEvent(ActorController a, ActorController.ActorEventArgs args)
	{
		if(args == null)
		{
			return;
		}
		ActorController.ActorEvents action = args.ActorEvent;
		switch (action)
		{
			case ActorController.ActorEvents.KILLED:
				//Clean up any ECFX this original owner ability was responsible for
				for(int i = 0; i < ECFXActions.Count; ++i)
				{
					ECFXController ecfx = ECFXActions[i];
					if(ecfx == null || ecfx.Target != GameplayCommon.TargetTypes.SOURCE || ecfx.SelfCastOnly == false)
					{
						continue;
					}
					ecfx.CleanUp();
				}
			return;
		}
		
		// Example: EmpoweredDuration 3 and a fresh empowerment of 3; the first two countdown
		// events leave 2 then 1, and the third deactivates it.
		if(args.ActorEvent == EmpowermentCountDownEvent)
		{
			//If we arent negative one (special case) and we have 0 remaining counts, deactivate us
			if(EmpowermentCount - 1 <= 0 && EmpoweredDuration != -1)
			{
				DeactivateEmpowered();
			}
			else
			{
				EmpowermentCount = Mathf.Clamp(EmpowermentCount - 1, 0, EmpoweredDuration);
			}
		}
	}

	/// <summary>
	/// Routes a fired trigger by the group that owns it; the first matching group wins, and combos
	/// are checked only when the trigger is in none of the ability's own groups. A normal
	/// activation spends mana and cooldown and reports to the actor's OnAbilityComplete.
	/// </summary>
	public void OnTriggered(Trigger.TriggerPayload payload)
	{
		if(payload == null)
		{
			return;
		}
		if(ActivationTriggers.Contains(payload.TriggerSource))
		{
			Activate(new AbilityController.Config(Actor, Actor.OnAbilityComplete));
		}
		else if(CanBecomeEmpowered && EmpoweredActivationTriggers.Contains(payload.TriggerSource))
		{
			ActivateEmpowered();
		}
		else if(CanBecomeEmpowered && EmpoweredDeactivationTriggers.Contains(payload.TriggerSource))
		{
			DeactivateEmpowered();
		}
		else
		{
			for(int i = 0; i < Combos.Count; ++i)
			{
				AbilityComboInfo combo = Combos[i];
				if(combo.ActivationTriggers.Contains(payload.TriggerSource)
					&& Actor != null)
				{
					if(BattleManager.Instance == null)
					{
						continue;
					}
					if(combo.AbilityToTrigger == null)
					{
						continue;
					}
					// A combo meant for this turn is skipped once the actor already has StackCount
					// copies of its ability queued; next-turn combos skip this check.
					if(combo.StackCount <= Actor.GetQueueCount(combo.AbilityToTrigger.name) && combo.ActivateOnNextTurn == false)
					{
						continue;
					}
					ActivateCombo(combo, payload.EventData.Initiator);
				}
			}
		}
	}

	public void OnFXEvent(FXBase.FXEventPayload eventData)
	{
	}

	/// <summary>
	/// Resolves one FX hit: finds its output actions by ID, records the target as the latest one
	/// hit, lowers its pending-hit count, plays any override hit reaction, posts HIT and fires each
	/// output not fired yet. A missing action stops handling of this hit, including any later
	/// actions in the list.
	/// </summary>
	public void OnFXHitEvent(FXBase.FXEventPayload eventData)
	{
		if(eventData == null)
		{
			return;
		}
		FXHitData hitData = eventData.EventData as FXHitData;
		if(hitData == null || OutputManager.Instance == null)
		{
			return;
		}
		HitValueInfo hitInfo = GetHitValueInfo(hitData.HitID);
		List<OutputManager.OutputAction> outputActions = new List<OutputManager.OutputAction>();
		if(CategorizeHitsByTargetType)
		{
			// Example: a DOUBLE ability with two unique targets turns HitID 1 into primary IDs 2
			// and 3.
			int conversionValue = GetTargetTypeHitIDConversion();
			for(int i = 0; i < conversionValue; ++i)
			{
				outputActions.Add(OutputManager.Instance.GetAction(GetOutputActionID(hitData.HitID * conversionValue + i, hitData.SecondaryID)));
			}
		}
		else
		{
			outputActions.Add(OutputManager.Instance.GetAction(GetOutputActionID(hitData.HitID, hitData.SecondaryID)));
		}
		for(int outputIndex = 0; outputIndex < outputActions.Count; ++outputIndex)
		{
			OutputManager.OutputAction currentOutputAction = outputActions[outputIndex];
			if(currentOutputAction == null)
			{
				return;
			}
			//This aids in tracking which targets were the last to be hit in the ability cast.
			_lastImmediateTargets.Clear();
			_lastImmediateTargets.Add(currentOutputAction.ActionTarget);

			//Clean up dictionary.
			RemoveFromHitDict(currentOutputAction.ActionTarget);

			//if we have a hit value info struct override the hitreaction, play it.
			if(hitInfo.OverrideHitreaction == true && hitInfo.HitReactionOverrideIntensity != GameplayCommon.IntensityTypes.NONE)
			{
				currentOutputAction.ActionTarget.PlayHitReaction(hitInfo.HitReactionOverrideIntensity);
			}

			//Now post the event.
			AbilityEventArgs args = new AbilityEventArgs();
			args.EventType = AbilityEvents.HIT;
			args.HitValue = currentOutputAction.OutputMod;
			args.Targets.Add(currentOutputAction.ActionTarget);
			args.Source = this;
			args.PrimaryID = currentOutputAction.PrimaryActionID;
			args.SecondaryID = currentOutputAction.SecondaryActionID;
			Post(args);
			Actor.AbilityHit();

			//mark as hit.
			currentOutputAction.Activated = true;

			//now execute properties
			foreach(OutputData payload in currentOutputAction.Outputs)
			{
				// Outputs already activated are skipped, so each fires at most once.
				if(payload.Activated == true)
				{
					continue;
				}
				payload.Activate();
			}
		}
	}

	/// <summary>
	/// Turns a hit index into an integer percentage. For DOUBLE and TRIPLE abilities with 2 or 3
	/// unique targets the index is first divided by that count, matching the spread in
	/// OnFXHitEvent. Example: index 3 with two unique targets reads HitValues[1], whose
	/// PrimaryHitValue of 0.5 becomes 50 before IntPercentMod applies _adaptiveTargetValueMod. A
	/// secondary ID other than -1 uses SecondaryHitValue; an index beyond the list returns the
	/// modifier itself.
	/// </summary>
	public int GetHitValue(int primaryID, int secondaryID = -1)
	{
		//Calculate additional multiplier based off of number of targets
		if(CategorizeHitsByTargetType)
		{
			switch (AbilityTargetType)
			{
				case GameplayCommon.TargetTypes.DOUBLE:
				case GameplayCommon.TargetTypes.TRIPLE:
					if(_uniqueTargetCount == 2){primaryID/=2;}
					if(_uniqueTargetCount == 3){primaryID/=3;}
				break;
			}
		}
		
		if(HitValues.Count > primaryID)
		{
			//Calculate the hitvalue
			if(secondaryID == -1)
			{
				return GameplayUtility.IntPercentMod((int)(HitValues[primaryID].PrimaryHitValue * 100 + float.Epsilon), _adaptiveTargetValueMod);
			}
			return GameplayUtility.IntPercentMod((int)(HitValues[primaryID].SecondaryHitValue * 100 + float.Epsilon), _adaptiveTargetValueMod);
		}
		return _adaptiveTargetValueMod;
	}

	public int GetAdaptiveTargetValueMod()
	{
		return _adaptiveTargetValueMod;
	}

	public void AutoPopulate(OfflineDataManager offlineData = null)
	{
	}
	
	private void FindMove()
	{
	}
	
	private void FindMove(string id)
	{
	}
	
	/// <summary>
	/// Exposes the property controllers as the conditional children of this ability.
	/// </summary>
	public List<IConditional> GetChildren()
	{
		List<IConditional> children = new List<IConditional>();
		foreach(IConditional p in PropertyControllers)
		{
			children.Add(p);
		}
		return children;
	}
	
	public List<IConditional> GetTargets()
	{
		List<IConditional> targets = new List<IConditional>();
		foreach(ActorController c in _targets)
		{
			targets.Add(c);
		}
		return targets;
	}
	
	public List<IConditional> GetLastImmediateTargets()
	{
		List<IConditional> targets = new List<IConditional>();
		foreach(ActorController c in _lastImmediateTargets)
		{
			targets.Add(c);
		}
		return targets;
	}
	
	public bool HasState(GameplayCommon.CoreStateKeys key, string value)
	{
		return false;
	}
	
	/// <summary>
	/// Climbs through parents to the outermost container; without a parent this controller is its
	/// own container.
	/// </summary>
	public IConditional GetContainer()
	{
		if(Parent != null)
		{
			return Parent.GetContainer();
		}
		return this;
	}

	/// <summary>
	/// Resolves a named variable for condition checks into a wrapper of the requested comparison
	/// type; unknown names give that type's default such as false, 0, an empty string or an empty
	/// list. For ENUM the name must parse as an EnumTypes value, otherwise Enum.Parse throws.
	/// </summary>
	public ComparisonTypeWrapper GetVariable(ComparisonTypes comparisonType, string variableID)
	{
		ComparisonTypeWrapper wrapper = new ComparisonTypeWrapper();
		wrapper.ComparisonType = comparisonType;
		switch (comparisonType)
		{
			case ComparisonTypes.STRING:
				wrapper.S = GetStringVariable(variableID);
				break;
			case ComparisonTypes.BOOL:
				wrapper.B = GetBoolVariable(variableID);
				break;
			case ComparisonTypes.LIST:
				wrapper.L = GetStringListVariable(variableID);
				break;
			case ComparisonTypes.ENUM:
				EnumTypes enumType = (EnumTypes)Enum.Parse(typeof(EnumTypes), variableID);
				wrapper.S = GetEnumVariable(enumType);
				break;
			case ComparisonTypes.INT:
				wrapper.I = GetIntVariable(variableID);
				break;
			default:
				break;
		}

		return wrapper;
	}

	/// <summary>
	/// OUTPUT_TYPE and PROPERTY_TYPE, like any unlisted value, yield an empty string.
	/// </summary>
	private string GetEnumVariable(EnumTypes variable)
	{
		switch (variable)
		{
			case EnumTypes.ABILITY_TYPE:
				return AbilityBase.GetAbilityData().AbilityType.ToString();
			case EnumTypes.ACTIVATION_TYPE:
				return AbilityBase.GetAbilityData().ActivationType.ToString();
			case EnumTypes.AFFINITY_TYPE:
				return AbilityBase.GetAbilityData().AffinityType.ToString();
			case EnumTypes.CLASS_TYPE:
				return AbilityBase.GetAbilityData().Class.ToString();
			case EnumTypes.ELEMENT_TYPE:
				return AbilityBase.GetAbilityData().ElementType.ToString();
			case EnumTypes.FACTION_TYPE:
				return AbilityFactionType.ToString();
			case EnumTypes.OUTPUT_TYPE:
			break;
			case EnumTypes.PROPERTY_TYPE:
			break;
			case EnumTypes.RANGE_TYPE:
				return AbilityRangeType.ToString();
			case EnumTypes.TARGET_TYPE:
				return AbilityTargetType.ToString();
		}
		return string.Empty;
	}
	
	/// <summary>
	/// "prev_events" lists the lowercase names of the events since the last ACTIVATE, such as
	/// "activate" and "move_to_target_start".
	/// </summary>
	private List<string> GetStringListVariable(string variable)
	{
		switch (variable)
		{
			case "prev_events":
				List <string> events = new List<string>();
				for (int i = 0; i < _prevEventsLastActivation.Count; ++i)
				{
					events.Add(_prevEventsLastActivation[i].EventType.ToString().ToLower());
				}
				return events;
			default:
				return new List<string>();
		}
	}

	private bool GetBoolVariable(string variable)
	{
		switch (variable)
		{
			case "empowered":
				return Empowered;
			default:
				return false;
		}
	}

	private string GetStringVariable(string variable)
	{
		switch (variable)
		{
			case "id":
				return _abilityBase.Id;
			default:
				return string.Empty;
		}
	}

	public int GetIntVariable(string variable)
	{
		switch (variable)
		{
			case "rarity":
				return AbilityBase.GetAbilityData().Rarity;
			default:
				return 0;
		}
	}

	/// <summary>
	/// Returns the live list rather than a copy, so changes made by the caller affect this
	/// activation's targets.
	/// </summary>
	public List<ActorController> GetCurrentTargets()
	{
		return _targets;
	}

	private void EditorCollapseAll(bool collapse)
	{
		
	}
	
	public void Render()
	{
	}

	public string GetMoveID()
	{
		if(BattleManager.Instance == null || HasUniquePVPMove == false)
		{
			return MoveId;
		}
		return (BattleManager.Instance.GetFightType() == BattleManager.FightType.TYPE_NORMAL) ? MoveId : MoveId + "_pvp";
	}

	public override string ToString()
	{
		if(_abilityBase == null || 
		   Actor == null ||
		   Actor.CharacterBase == null)
		{
			return "[ActorController]";
		}
		else
		{
			return string.Format("[ID={0}, Owner={1}]", _abilityBase.Id, Actor.CharacterBase.ID);
		}
	}

	/// <summary>
	/// Pending-hit counts per target for the current activation: CreateOutputActionSet adds one per
	/// action, each FX hit removes one, and an actor leaves the dictionary when its count reaches
	/// zero. Example: an actor hit twice goes 2, then 1, then is removed.
	/// </summary>
	private Dictionary<ActorController, int> _hitDict = new Dictionary<ActorController, int>();

	public bool InHitDict(ActorController a)
	{
		return _hitDict.ContainsKey(a);
	}

	private void AddToHitDict(ActorController a)
	{
		if(_hitDict.ContainsKey(a))
		{
			_hitDict[a] = _hitDict[a] + 1;
		}
		else
		{
			_hitDict.Add(a, 1);
		}
	}

	private void RemoveFromHitDict(ActorController a)
	{
		if(_hitDict.ContainsKey(a))
		{
			if((_hitDict[a] - 1) <= 0)
			{
				_hitDict.Remove(a);
			}
			else
			{
				_hitDict[a] = _hitDict[a] - 1;
			}
		}
	}
	
	private Vector3 _moveVelocity;
	public const float MOVEMENT_BUFFER = 0.1f;
	private void EaseMove(Vector3 current, Vector3 target, float duration)
	{
		StartCoroutine(EaseMoveRoutine(current, target, duration));
	}

	/// <summary>
	/// Linear move over duration seconds, ending exactly on target.
	/// </summary>
	private IEnumerator EaseMoveRoutine(Vector3 current, Vector3 target, float duration)
	{
		float time = 0f;
		while(time < duration)
		{
			Actor.transform.position = Vector3.Lerp(current, target, time/duration);
			yield return null;
			time += Time.deltaTime;
		}
		Actor.transform.position = target;
	}

	private const float MIN_TARGET_DISTANCE = 3f;
	private const float RETURN_TO_ORIGIN_DIST = 0.5f;

	private const string MOVE_TO_TARGET_ANIMSTATE_RUN = "move_to_target_run";
	private const string MOVE_TO_TARGET_ANIMSTATE_JUMP = "move_to_target_jump";
	private const string MOVE_TO_ORIGIN_ANIMSTATE = "move_to_origin";
	private const string ABILITY_ANIMSTATE = "ability0";

	private const string B_JUMP_ANIMVAR = "jump";
	private const string B_MOVE_TO_TARGET_ANIMVAR = "moving_to_target";
	private const string B_MOVE_TO_ORIGIN_ANIMVAR = "moving_to_origin";
	private const string T_MOVE_TO_ORIGIN_ANIMVAR = "moving_to_origin";
	private const string T_FORCE_IDLE = "force_idle";
	private const string B_COUNTER_STANCE_ANIMVAR = "counter_stance";
	private const string B_ANY_ABILITY_ACTIVE_ANIMVAR = "any_ability_active";
	private const string B_ABILITY_ACTIVE_ANIMVAR = "ability0_active";

	/// <summary>
	/// Falls back to PRIMARY when the ability base or its data is missing.
	/// </summary>
	public GameplayCommon.AbilityTypes GetAbilityType()
	{
		if (null == AbilityBase
			|| null == AbilityBase.GetAbilityData())
		{
			return GameplayCommon.AbilityTypes.PRIMARY;
		}

		return AbilityBase.GetAbilityData().AbilityType;
	}

	/// <summary>
	/// Appends a trigger set to react to ability HIT events, focused on the parent, with the source
	/// as the conditional's target.
	/// </summary>
	public void CreateDefaultActivationTrigger(List<Trigger> list)
	{
		Trigger defaultTrigger = new Trigger();
		defaultTrigger.FocusType = GameplayCommon.FocusTypes.PARENT;
		defaultTrigger.EventCategory = BattleManager.BattleManagerEventCategories.ABILITY;
		defaultTrigger.AbilityEvent = AbilityEvents.HIT;
		defaultTrigger.CoreTypeForLocalEvents = GameplayCommon.CoreTypes.ABILITY;
		defaultTrigger.SourceIsTargetOfConditional = true;
		defaultTrigger.UseInitiatorForConditions = false;
		list.Add(defaultTrigger);
	}

	/// <summary>
	/// Runs cb immediately for delays below float.Epsilon; otherwise after WaitForSeconds, which
	/// follows scaled game time.
	/// </summary>
	public IEnumerator DelayRoutine(float delay, Action cb)
	{
		if(delay < float.Epsilon && cb != null)
		{
			cb();
			yield break;
		}
		yield return new WaitForSeconds(delay);
		if(cb != null)
		{
			cb();
		}
	}
	
	public void LookAt(GameObject s, GameObject target, bool ease = false)
	{
		List<GameObject> targets = new List<GameObject>();
		targets.Add(target);
		LookAt(s, targets, ease);
	}

	/// <summary>
	/// Converts the non-null actors to game objects and delegates.
	/// </summary>
	public void LookAt(ActorController s, List<ActorController> targets, bool ease = false)
	{
		if(s == null || targets == null)
		{
			return;
		}
		List<GameObject> tar = new List<GameObject>();
		for(int i = 0; i < targets.Count; ++i)
		{
			ActorController a = targets[i];
			if(a == null)
			{
				continue;
			}
			tar.Add(a.gameObject);
		}
		LookAt(s.gameObject, tar, ease);
	}

	/// <summary>
	/// Faces the average position of the non-null targets. Does nothing when LookAtTargets is off,
	/// when the only target is the source itself, or when the average lies within 0.001 units; ease
	/// uses LookAtRoutine instead of turning at once.
	/// </summary>
	public void LookAt(GameObject s, List<GameObject> targets, bool ease = false)
	{
		if(s == null || targets == null || targets.Count == 0 || LookAtTargets == false)
		{
			return;
		}
		//If we only have one target and its us, dont do anything
		if(targets.Count == 1 && targets[0] == s)
		{
			return;
		}
		Vector3 avgPos = Vector3.zero;
		int vecCount = 0;
		foreach(GameObject t in targets)
		{
			if(t==null)
			{
				continue;
			}
			vecCount++;
			avgPos += t.transform.position;
		}
		if(vecCount == 0)
		{
			return;
		}
		avgPos /= (float)vecCount;
		if((avgPos-s.transform.position).magnitude <= 0.001f)
		{
			return;
		}
		if(ease)
		{
			StartCoroutine(LookAtRoutine(s.transform, avgPos));
		}
		else
		{
			s.transform.LookAt(avgPos, Vector3.up);
		}
	}
	
	/// <summary>
	/// Turns source toward target over easeTime seconds with the curve as blend weight, keeping
	/// only the yaw. It stops early when the source or actor is gone or when the actor has an
	/// ability moving to target.
	/// </summary>
	public IEnumerator LookAtRoutine(Transform source, Vector3 target, AnimationCurve curve, float easeTime = 0.5f)
	{
		float time = 0f;
		while(time < easeTime)
		{
			if(source == null)
			{
				break;
			}
			if(Actor == null)
			{
				break;
			}
			if(Actor.AbilityMovingToTargetCount > 0)
			{
				break;
			}
			var delta = target - source.position;
			Quaternion newRot = Quaternion.LookRotation(delta);
			source.rotation = Quaternion.Lerp(source.rotation, newRot, curve.Evaluate(time / easeTime));
			source.rotation = Quaternion.Euler(0f, source.rotation.eulerAngles.y, 0f);
			yield return null;
			time += Time.deltaTime;
		}
	}

	/// <summary>
	/// The same yaw-only turn with a linear blend weight and no actor checks.
	/// </summary>
	public IEnumerator LookAtRoutine(Transform source, Vector3 target, float easeTime = 0.5f)
	{
		float time = 0f;
		while(time < easeTime)
		{
			if(source == null)
			{
				break;
			}
			var delta = target - source.position;
			Quaternion newRot = Quaternion.LookRotation(delta);
			source.rotation = Quaternion.Lerp(source.rotation, newRot, time / easeTime);
			source.rotation = Quaternion.Euler(0f, source.rotation.eulerAngles.y, 0f);
			yield return null;
			time += Time.deltaTime;
		}
	}
	
	/// <summary>
	/// Usable only when the actor has this ability equipped, it is off cooldown, the actor has at
	/// least ManaCost mana, MaxActivationCount is not reached and, with RequiresDeadAllies, at
	/// least one inactive ally exists.
	/// </summary>
	public bool CanUse(ActorController a)
	{
		if(a == null)
		{
			return false;
		}
		if(RequiresDeadAllies)
		{
			List<ActorController> deadAllies = BattleManager.Instance.Factory.GetInactiveActorsByOwner(Actor.OwnerID);
			if(deadAllies.Count == 0)
			{
				return false;
			}
		}
		if(a.EquippedAbilities.Contains(this) == false)
		{
			return false;
		}
		bool maxActivation = (MaxActivationCount != -1 && _activationCount >= MaxActivationCount);
		return (IsOnCooldown(a) == false && (SafeInt)a.CurrentMana >= _abilityBase.GetAbilityData().ManaCost && maxActivation == false); 
	}
	
	/// <summary>
	/// Only the player's actor in position 0 consults the battle HUD; every other actor is
	/// selectable.
	/// </summary>
	public bool IsAvailableToSelect(ActorController a)
	{
		if(a == null)
		{
			return false;
		}

		if(a.PositionIndex == 0)
		{
			if(a.OwnerID == "player")
			{
				if(BattleManager.Instance.BattleHud.IsAbilitySelectable(AbilityBase.Id) == false)
				{
					return false;
				}
			}
		}
		return true;
	}
	
	public PropertyController GetAbilityProperty(string id)
	{
		foreach(PropertyController p in PropertyControllers)
		{
			if(p == null)
			{
				continue;
			}
			if(p.ID == id)
			{
				return p;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Depends on AbilityConfig, which is set only by Activate.
	/// </summary>
	public List<ActorController> GetPropertyTargets(PropertyController p)
	{
		List<ActorController> targets = AbilityConfig.Source.GetTargetsFromType(p);
		return targets;
	}
	
	/// <summary>
	/// Treats the given turn as the last use, restarting the cooldown from it.
	/// </summary>
	public void ForceCooldown(int turn)
	{
		_lastTurnUsed = turn;
	}
	
	/// <summary>
	/// Moving the last use a full cooldown into the past makes GetRemainingCooldown return 0 for
	/// any non-negative turn count.
	/// </summary>
	public void ClearCooldown()
	{
		_lastTurnUsed = -AbilityBase.GetAbilityData().Cooldown;
	}

	/// <summary>
	/// Example: Cooldown 3, last used on turn 8 and the source on turn 9 gives 3 - 1 = 2; the
	/// result is clamped to 0..Cooldown.
	/// </summary>
	public int GetRemainingCooldown(ActorController source)
	{
		if(source == null)
		{
			return 0;
		}
		
		AbilityData data = AbilityBase.GetAbilityData();
		return Mathf.Clamp(data.Cooldown - (source.TurnCount - _lastTurnUsed), 0, data.Cooldown);
	}

	public bool IsOnCooldown(ActorController source)
	{
		if(source == null)
		{
			return false;
		}
		int remaining = GetRemainingCooldown(source);
		return remaining > 0;
	}

	public void Verbose(string msg, params object[] args)
	{
	}
	
	#region HELPER FUNCTIONS    
	/// <summary>
	/// Loads the whole abilities bundle into permanent storage and returns every loaded asset that
	/// is a GameObject carrying an AbilityController.
	/// </summary>
	public static GameObject[] LoadAllAbilitiesPrefabs()
	{
		AssetManager.Instance.LoadAllAssetsFromBundle("abilities_bundle", AssetManager.AssetStorage.PERMANENT);
		Dictionary<string, AssetManager.AssetInfo> assets = AssetManager.Instance.GetAssets();
		List<GameObject> abilities = new List<GameObject>();
        foreach(string key in assets.Keys)
        {
            if(string.IsNullOrEmpty(key))
            {
                continue; 
            }
            AssetManager.AssetInfo info = assets[key];
            if(info == null)
            {
                continue;
            }
            if(info.obj == null)
            {
                continue;
            }
            GameObject asset = info.obj as GameObject;
            if(asset == null || asset.GetComponent<AbilityController>() == null)
            {
                continue;
            }
            abilities.Add(asset);
        }
		return abilities.ToArray();
	}

	/// <summary>
	/// The class folder is the ID up to its first underscore, so "abc_def" looks in
	/// "abilities_bundle/abc/"; an ID without an underscore makes Substring throw.
	/// </summary>
	public static List<string> GetAvailableAbilities(string id)
	{
		string className = id.Substring(0, id.IndexOf('_'));
		string filePath = "abilities_bundle/" + className + "/";
		return AssetManager.Instance.GetAssetNamesFromBundle(filePath, ".prefab");
	}

	/// <summary>
	/// Builds the prefab path from the class folder and the full ID and loads it into temporary
	/// storage.
	/// </summary>
	public static GameObject LoadAbilityPrefab(string id)
	{
		string className = id.Substring(0, id.IndexOf('_'));
		string filePath = "abilities_bundle/" + className + "/" + id
			+ ".prefab";
		return (AssetManager.Instance.LoadAsset(filePath, AssetManager.AssetStorage.TEMPORARY) as GameObject);
	}

	public static AbilityController GetAbilityController(string id)
	{
		GameObject prefab = LoadAbilityPrefab(id);
		if(prefab == null)
		{
			return null;
		}
		AbilityController ability = prefab.GetComponent<AbilityController>();
		if(ability == null)
		{
			return null;
		}
		return ability;
	}

	/// <summary>
	/// Instantiates the ability prefab at the parent's position, parents it, names it after the
	/// data ID and calls Init; a missing piece returns null.
	/// </summary>
	public static AbilityController LoadAbility(ActorController parent, Ability ability)
	{
		AbilityData data = ability.GetAbilityData();
		if(data == null)
		{
			return null;
		}
		GameObject prefab = LoadAbilityPrefab(data.ID);
		if(prefab == null)
		{
			return null;
		}
		GameObject abilityGo = GameObject.Instantiate(prefab, parent.transform.position, Quaternion.identity) as GameObject;
		if(prefab == null)
		{
			return null;
		}
		abilityGo.transform.parent = parent.transform;
		abilityGo.name = data.ID;
		AbilityController ac = abilityGo.GetComponent<AbilityController>();
		if(ac == null)
		{
			return null;
		}
		ac.Init(ability, parent);
		return ac;
	}

	/// <summary>
	/// Skips null abilities and any that fail to load.
	/// </summary>
	public static List<AbilityController> LoadAbilities(List<Ability> abilities, ActorController parent)
	{
		List<AbilityController> output = new List<AbilityController>();
		if(abilities == null)
		{
			return output;
		}
		foreach(Ability a in abilities)
		{
			if(a == null)
			{
				continue;
			}
			AbilityController ac = LoadAbility(parent, a);
			if(ac == null)
			{
				continue;
			}
			output.Add(ac);
		}
		return output;
	}

	/// <summary>
	/// Number of output actions per FX hit ID: the unique target count for DOUBLE or TRIPLE
	/// abilities hitting 2 or 3 actors, otherwise 1.
	/// </summary>
	private int GetTargetTypeHitIDConversion()
	{
		int conversionValue = 1;
		switch (AbilityTargetType)
		{
			case GameplayCommon.TargetTypes.DOUBLE:
			case GameplayCommon.TargetTypes.TRIPLE:
				if(_uniqueTargetCount == 2){conversionValue=2;}
				if(_uniqueTargetCount == 3){conversionValue=3;}
				break;
			default: break;
		}
		return conversionValue;
	}

	/// <summary>
	/// Fills HitValues with even defaults sized by PrimaryTargetCount when empty, and falls back to
	/// the first entry for an out-of-range ID.
	/// </summary>
	private HitValueInfo GetHitValueInfo(int primaryHitID)
	{
		if(HitValues == null || HitValues.Count < 1)
		{
			//Create default info for us.
			HitValues = new List<HitValueInfo>(HitValueInfo.DefaultHitValues(PrimaryTargetCount));
		}
		if(primaryHitID < HitValues.Count)
		{
			return HitValues[primaryHitID];
		}
		return HitValues[0];
	}

	public int GetPowerTextValue()
	{
		return GameplayUtility.GetAbilityPowerValuePreview(this).OutputPower;
	}
	
	/// <summary>
	/// Green when basePower exceeds the base power against the currently targeted actor, red when
	/// below it, white when equal.
	/// </summary>
	public Color GetPowerTextColour(int basePower)
	{
		int BasePowerValue = GameplayUtility.GetAbilityBasePowerValue(this, BattleManager.Instance.GetCurrentlyTargetedActor());
		
		if(basePower > BasePowerValue)
		{
			return Color.green;
		}
		else if(basePower < BasePowerValue)
		{
			return Color.red;
		}
		return Color.white;
	}

	/// <summary>
	/// Collects the activation and deactivation ECFX of every property controller; the ability's
	/// own ECFXActions are not included.
	/// </summary>
	public List<ECFXController> GetAllECFX()
	{
		List<ECFXController> output = new List<ECFXController>();
		if(PropertyControllers == null)
		{
			return output;
		}
		for (int i = 0; i < PropertyControllers.Count; ++i)
		{
			PropertyController pc = PropertyControllers[i];
			if(pc == null)
			{
				continue;
			}
			if(pc.ActivationECFXActions != null && pc.ActivationECFXActions.Count > 0)
			{
				output.AddRange(pc.ActivationECFXActions);
			}
			if(pc.DeactivationECFXActions != null && pc.DeactivationECFXActions.Count > 0)
			{
				output.AddRange(pc.DeactivationECFXActions);
			}
		}
		return output;
	}
	#endregion

	#region Sim Functions. AbilityRunner Shouldn't call in here.
	//InitForSim is to be called only once instead of re-creating class members when we need them. 
	public void InitFromSim(Ability ability, ActorController actor)
	{
		// Unlike Init, this sets only the parent and sets up properties and combos; no events or
		// triggers are registered and Actor is not assigned.
		_targets.Clear();
		_parent = actor;
		
		for(int i = 0; i < PropertyControllers.Count; ++i)
		{
			PropertyControllers[i].InitFromSim(this);
		}

		for(int i = 0; i < Combos.Count; ++i)
		{
			AbilityComboInfo combo = Combos[i];
			if(combo == null)
				continue;
			combo.Init(this);
		}
	}
	#endregion
	
	#region Structures
	/// <summary>
	/// Payload for listeners; Targets is the activation's live target list for events posted by
	/// name, and a new one-entry list for HIT.
	/// </summary>
	public class AbilityEventArgs
	{
		public AbilityController Source;
		public AbilityEvents EventType;
		public object Data;
		public List<ActorController> Targets = new List<ActorController>();
		public int PrimaryID = 0, SecondaryID = -1;
		public float HitValue = 1f;
	}

	/// <summary>
	/// Per-hit damage fraction; the secondary value is derived as PrimaryHitValue times
	/// SecondaryMultiplier, for example 0.5 × 0.5 = 0.25.
	/// </summary>
	[Serializable]
	public class HitValueInfo : IRenderable
	{
		public bool OverrideHitreaction = false;
		public float PrimaryHitValue = 1.0f;

		[SerializeField]
		private float SecondaryMultiplier = 1.0f;
		public GameplayCommon.IntensityTypes HitReactionOverrideIntensity = GameplayCommon.IntensityTypes.NONE;

		public bool Collapsed
		{
			get;
			set;
		}
		public string DisplayName
		{
			get
			{
				return string.Format("Primary: {0} // Secondary: {1}", PrimaryHitValue, SecondaryHitValue);
			}
		}
		public float SecondaryHitValue
		{
			get
			{
				return PrimaryHitValue * SecondaryMultiplier;
			}
		}
		public bool Render()
		{
			return GUI.changed;
		}

		/// <summary>
		/// Splits 1.0 evenly, so a quantity of 4 gives four entries of 0.25.
		/// </summary>
		public static List<HitValueInfo> DefaultHitValues(float quantity)
		{
			float perHit = 1.0f / (float)quantity;
			List<HitValueInfo> output = new List<HitValueInfo>();
			for(int i = 0; i < quantity; ++i)
			{
				output.Add(new HitValueInfo(){PrimaryHitValue = perHit});
			}
			return output;
		}
	}
	
	/// <summary>
	/// Options for one activation; by default mana, cooldown and turn are all consumed, and a
	/// TargetOverride replaces normal target selection.
	/// </summary>
	public class Config
	{
		public ActorController Source;
		public ActorController TargetOverride;
		public bool ConsumeMana = true;
		public bool ConsumeCooldown = true;
		public bool ConsumeTurn = true;
		public Action<AbilityController, bool> OnComplete;
		
		public Config(ActorController source, Action<AbilityController, bool> onComplete)
		{
			Source = source;
			OnComplete = onComplete;
		}
	}
	
	public class PropertyActivationInfo
	{
		public PropertyController Target;
		public OutputData Payload;
		public int PrimaryID = 0, SecondaryID = -1;
		public PropertyActivationInfo(PropertyController target, OutputData payload, int primaryID, int secondaryID)
		{
			Target = target;
			Payload = payload;
			PrimaryID = primaryID;
			SecondaryID = secondaryID;
		}
	}
	
	public class AbilityActionInfo
	{
		public GameObject MoveTarget;
		public int PrimaryID = 0;
		public List<ActorController> PrimaryTargets = new List<ActorController>();
		public List<ActorController> SecondaryTargets = new List<ActorController>();
	}
	
	/// <summary>
	/// Describes extra targets found around each primary target in CreateOutputActionSet through
	/// Faction and Target.
	/// </summary>
	[Serializable]
	public class SecondaryTargetsInfo : IRenderable
	{
		public ActorController PrimaryLink = null;
		public GameplayCommon.FactionTypes Faction = GameplayCommon.FactionTypes.ENEMY;
		public GameplayCommon.TargetTypes Target = GameplayCommon.TargetTypes.ADJACENT;
		
		public bool Collapsed
		{
			get;
			set;
		}
		public string DisplayName
		{
			get
			{
				return string.Empty;
			}
		}
		public bool Render()
		{
			return GUI.changed;
		}
	}
	
	/// <summary>
	/// One follow-up ability with its stacking limit, consumption options and the triggers that
	/// fire it.
	/// </summary>
	[Serializable]
	public class AbilityComboInfo : IRenderable
	{
		public bool ConsumeTurn = true;
		public int StackCount = 1;
		public bool ActivateOnNextTurn = true;
		public bool CanActivateSameTurn = true;
		public bool TargetInitiator = false;
		public bool ConsumeMana = false;
		public bool ConsumeCooldown = false;
		public int TimesUsed = 0;
		public bool ReactivateMyself = false;
		public List<Trigger> ActivationTriggers = new List<Trigger>();
		
		public AbilityController AbilityToTrigger;
		[SerializeField]
		private GameObject _abilityControllerGO;

		public bool Collapsed
		{
			get;
			set;
		}
		public string DisplayName
		{
			get
			{
				string result = _abilityControllerGO == null ? string.Empty : _abilityControllerGO.name;
				return result;
			}
		}

		/// <summary>
		/// ReactivateMyself points the combo at this controller; otherwise AbilityToTrigger is the
		/// component of the ability prefab named like the stored GameObject.
		/// </summary>
		public void Init(AbilityController ability)
		{
			if(ReactivateMyself == true)
			{
				AbilityToTrigger = ability;
			}
			else
			{
				ConvertGameObjectToController();
			}
		}

		private bool ConvertGameObjectToController()
		{
			if(_abilityControllerGO != null)
			{
				AbilityToTrigger = GetAbilityController(_abilityControllerGO.name);
			}
			return AbilityToTrigger != null;
		}

		public bool Render()
		{
			return false;
		}
	}
	#endregion

	/// <summary>
	/// Events posted to listeners over one activation and by empowerment changes.
	/// </summary>
	public enum AbilityEvents
	{
		NONE,
		ACTIVATE,
		MOVE_TO_TARGET_START,
		MOVE_TO_TARGET_END,
		ACTION_START,
		ACTION_END,
		HIT,
		MOVE_TO_ORIGIN_START,
		MOVE_TO_ORIGIN_END,
		DEACTIVATE,
		ACTIVATED_EMPOWER,
		DEACTIVATED_EMPOWER,
		IDLE_START
	}

	/// <summary>
	/// Normal flow is IDLE, READYING, MOVE_TO_TARGET, ACTION, MOVE_TO_ORIGIN and back to IDLE;
	/// MOVE_TO_TARGET and MOVE_TO_ORIGIN are skipped when the animator does not enter those states.
	/// </summary>
	public enum AbilityStates
	{
		IDLE,
		READYING,
		MOVE_TO_TARGET,
		ACTION,
		MOVE_TO_ORIGIN
	}
	public enum AbilityTypes
	{
		ATTACK,
		DEFENSE,
		BUFF,
		HEAL,
		MISC,
		SETUP
	}
}
