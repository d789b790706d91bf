/*
 * Drives one combatant in a turn-based battle. It builds the model and stats from a Character
 * record, keeps a hand of equipped abilities, runs the actor's turn as a chain of callback steps,
 * applies damage, healing, shields and death, and answers rule queries through IConditional.
 * StartTurn passes through readying, status, stun, reflex-queue, player-action and end steps; most
 * steps wait in ReadyRoutine until the actor is back in the WAIT phase and the IDLE state.
 * Abilities hand control back through OnAbilityComplete, which restores WAIT and IDLE and so
 * releases that wait. Changes of state, phase, resources and ability activity are published
 * through PostEvent to a static all-actor event and a per-actor event. CurrentTurn is a static
 * value shared by all actors and marks the actor whose turn is running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.DynamicAI;
using BridaRio;
using static BridaRio.Variables;
using BELNEZA;
using BELNEZA.Client;

/// <summary>
/// Implements IConditional so rule triggers can read this actor's variables. OnAbilityEvent
/// receives movement events from the abilities that registered this actor at the end of Init.
/// </summary>
public class ActorController : MonoBehaviour, IConditional, IAbilityListener
{
	/// <summary>
	/// Phase within a turn. ReadyRoutine only lets the turn advance in WAIT, so any other phase
	/// holds the turn until something sets WAIT again, such as OnAbilityComplete or
	/// OnPropertyRecurComplete.
	/// </summary>
	public enum ActionPhases
	{
		WAIT,
		STATUS_DAMAGE,
		REFLEX_ACTIONS,
		PLAYER_ACTIONS,
		COUNTER_ACTIONS,
		RECEIVE_COUNTER,
		READYING,
		STUN_CHECK,
		BUFF_CHECK,
	}
	
	/// <summary>
	/// OnAnyActorEvent is static and fires for every actor; OnActorEvent is per actor and is filled
	/// through RegisterActorEventHandlers. PostEvent raises the static one first.
	/// </summary>
	public delegate void ActorEventHandler( ActorController a, ActorEventArgs args );
	public static event ActorEventHandler OnAnyActorEvent;
	private event ActorEventHandler OnActorEvent;
	
	/// <summary>
	/// Every event raised by PostEvent carries one of these; GetStringListVariable exposes their
	/// lower-cased names as the prev_events list.
	/// </summary>
	public enum ActorEvents
	{
		DAMAGED,
		HEALED,
		KILLED,
		REMOVED,
		BLOCKED,
		CRITTED,
		ATTACK_MISSED,
		ATTACK_READYING,
		ATTACK_COMPLETED,
		TURN_READY,
		TURN_READY_STUNNED,
		TURN_COMPLETED,
		TARGETED,
		STAGGERED,
		STUNNED,
		PROPERTY_ADDED,
		PROPERTY_APPLIED,
		PROPERTY_REMOVED,
		ABILITY_QUEUED,
		ABILITY_DEQUEUED,
		ABILITY_STARTED,
		ABILITY_COMPLETED,
		ITEM_DROPPED,
		MANA_USED,
		MANA_FILLED,
		SPECIAL_USED,
		SPECIAL_FILLED,
		MOVING,
		GENERIC,
		PHASE_CHANGE,
		STATE_CHANGE,
		NONE,
		ENEMY_INPUT,
		FRIENDLY_INPUT,
		TURN_READYING,
		OUTPUT_INFO,
		ABILITY_HIT,
		SHIELD_REMOVED,
		SPECIAL_MAX,
		PLAYER_TURN_READY,
		ENEMY_TURN_READY,
		RESURRECTED,
		BATTLE_READY,
		REVIVE,
		TURN_REFLEX_CHECK,
		INITIALIZED,
		CALLOUT_INFO,
		BUFF_CHECK,
		KNOCKED_BACK,
		TURN_TIMED_OUT, // For PVP cases where the player has gone afk
		INITIATIVE_CHANGED,
	}
	
	/// <summary>
	/// ValidateGameState requires IDLE. ActivateAbility sets USING_ABILITY and RunRoutine sets
	/// MOVING, and RunRoutine's loops stop as soon as the state leaves MOVING.
	/// </summary>
	public enum ActorStates
	{
		INTRO,
		IDLE,
		MOVING,
		USING_ABILITY,
		DYING,
		DEAD,
	}

	public enum DebugDataWindows
	{
		ACTOR_DATA,
		BASE_DATA,
		ABILITIES,
		PROPERTIES,
	}
	
	/// <summary>
	/// Pairs a counter ability and its config with the number of counters allowed; TimesUsed starts
	/// at zero.
	/// </summary>
	public class CounterAbilityInfo
	{
		public int TimesUsed = 0;
		public int NumberOfCounters;
		public AbilityController CounterAbility;
		public AbilityController.Config CounterAbilityConfig;
		
		public CounterAbilityInfo( int numberOfCounters, AbilityController ability, AbilityController.Config config )
		{
			NumberOfCounters = numberOfCounters;
			CounterAbility = ability;
			CounterAbilityConfig = config;
		}
	}
	
	/// <summary>
	/// Knockback counter clamped to 0..5. AddCounter marks knockback active and adds; StartCount
	/// enables counting and removes one; CanStart is true only once the count is back at zero.
	/// Example: AddCounter(4) twice gives 5, not 8.
	/// </summary>
	public class KnockbackInfo
	{
		public bool KnockbackActive;
		public bool CanCount;
		public int KnockbackCount;
		
		public KnockbackInfo()
		{
		}
		
		public void Clear()
		{
			KnockbackActive = false;
			CanCount = false;
			KnockbackCount = 0;
		}
		
		public void AddCounter( int count )
		{
			KnockbackActive = true;
			KnockbackCount = Mathf.Clamp(KnockbackCount + count, 0, 5);
		}
		
		public void SubtractCounter()
		{
			KnockbackCount = Mathf.Clamp(KnockbackCount - 1, 0, 5);
		}
		
		public void StartCount()
		{
			CanCount = true;
			SubtractCounter();
		}
		
		public bool CanStart()
		{
			return KnockbackCount == 0;
		}
		
		/// <summary>
		/// Returns a separate instance holding the same three values, so changing the copy leaves
		/// the source alone.
		/// </summary>
		public static KnockbackInfo CopyToNew( KnockbackInfo info )
		{
			return new KnockbackInfo()
			{
				KnockbackActive = info.KnockbackActive,
				CanCount = info.CanCount,
				KnockbackCount = info.KnockbackCount
			};
		}
	}
	
	/// <summary>
	/// Entry in _abilityQueue. TurnCreated holds BattleManager.TurnCount at enqueue time; with
	/// CanActivateSameTurn false, CheckAbilityQueue keeps the entry waiting until that count has
	/// moved on.
	/// </summary>
	public class AbilityQueueInfo
	{
		public AbilityController Ability;
		public AbilityController.Config Config;
		public bool ConsumeTurn;
		public int TurnCreated;
		public bool CanActivateSameTurn = true;
		
		public AbilityQueueInfo( AbilityController a, AbilityController.Config c )
		{
			Ability = a;
			Config = c;
		}
	}
	
	/// <summary>
	/// PostEvent overwrites Source and Phase, so callers only set the event type and payload.
	/// </summary>
	public class ActorEventArgs : EventArgs
	{
		public ActorController Source { get; set; }
		public AbilityController Ability { get; set; }
		public ActionPhases Phase { get; set; }
		public ActorEvents ActorEvent { get; set; }
		public string ID { get; set; }
		public int IntAmount { get; set; }
		public float FloatAmount { get; set; }
		public UI.CalloutController.CalloutInfo CalloutInfo { get; set; }
		public OutputData OutputInfo { get; set; }
		
		public ActorEventArgs( ActorEvents e )
		{
			ActorEvent = e;
		}
		
		public ActorEventArgs( ActorEvents e, float floatAmount )
		{
			ActorEvent = e;
			FloatAmount = floatAmount;
		}
		
		public ActorEventArgs( ActorEvents e, int intAmount )
		{
			ActorEvent = e;
			IntAmount = intAmount;
		}
		
		public ActorEventArgs( ActorEvents e, AbilityController a )
		{
			ActorEvent = e;
			Ability = a;
		}
	}
	
	/// <summary>
	/// Compared with "player" and "opponent" throughout; together with PositionIndex it decides
	/// IsPC, IsEnemyPC and IsCompanion.
	/// </summary>
	public string OwnerID;
	/// <summary>
	/// 0 is the side's lead character; any other value counts as a companion, and
	/// GetCompanionTargetOverride uses 1 and 2 explicitly.
	/// </summary>
	public int PositionIndex;
	public SafeInt WaveIndex;
	public SafeInt UniqueGameID;
	public float SpeedMod = 1f;
	public Vector3 StartLookPosition;
	public ActorAnimationControl ActorAnimControl;
	public ActorRootMotion ActorRootMotionControl;
	public GameObject ModelContainer;
	public GameObject AttackWarningPos;
	public AudioEmitter AudioEffort;
	public float SinkIntoGroundTime = 1f;
	/// <summary>
	/// Maps progress 0..1 to a movement fraction for MoveRoutine; the default is linear from 0 to
	/// 1. Both sinking on death and rising on revive use it.
	/// </summary>
	public AnimationCurve SinkCurve = new AnimationCurve( new Keyframe( 0, 0 ), new Keyframe( 1, 1 ) );
	/// <summary>
	/// Every loaded ability for this actor, filled by LoadAbilityObjects. It may hold null slots,
	/// which most loops skip.
	/// </summary>
	public List<AbilityController> AbilityControllers = new List<AbilityController>();
	/// <summary>
	/// Families found by PopulateAffinityIcons. Each one is also added to PropertiesControl as an
	/// active affinity property.
	/// </summary>
	public List<FamilyData> AffinityBonusList = new List<FamilyData>();
	public SafeInt CriticalMitigation = 0;
	public SafeInt ArmDamageReduction = 0;
	public SafeInt IntDamageReduction = 0;
	public SafeInt DexDamageReduction = 0;
	public SafeInt StrDamageReduction = 0;
	public SafeInt MeleeDamageReduction = 0;
	public SafeInt RangedDamageReduction = 0;
	public SafeInt AttackBoost = 0;
	public SafeInt CriticalDamage = 0;
	public SafeInt MissChance = 0;
	public SafeInt CriticalPseudoCounter = 1;
	public SafeInt DamageEvasionPseudoCounter = 1;
	public SafeInt AilmentEvasionPseudoCounter = 1;
	public bool IsMoving;
	public string LastEmoteSent;
	
	public Renderer ActorMeshRenderer { get { return _meshRenderer; } }
	public Renderer[] AllRenderers { get { return _allRenderers; } }
	public FXPropController PropController { get { return _propController; } }
	/// <summary>
	/// True from the start of the death animation until the fade or the removal in KillRoutine
	/// finishes.
	/// </summary>
	public bool PlayingDeathOutro { get; private set; }
	/// <summary>
	/// Computed from active properties each time: true while any property of the stun family is
	/// active, whatever StunCount holds.
	/// </summary>
	public bool Stunned
	{
		get
		{
			return PropertiesControl.CountByFamily( "stun" ) > 0;
		}
	}
	public string Name { get { return _data.GetCharacterData().FriendlyName; } }
	/// <summary>
	/// Set by ActivateAbility and cleared by OnAbilityComplete; while it is true, a second
	/// ActivateAbility call is ignored.
	/// </summary>
	public bool InAction { get; private set; }
	public bool Targeted { get; private set; }
	/// <summary>
	/// Set in FinishTurn when no ability was activated since RunTurnReadyingCheck reset
	/// _actionCount.
	/// </summary>
	public bool TurnSkipped { get; private set; }
	public bool Dying { get; private set; }
	public bool Dead { get; private set; }
	/// <summary>
	/// Plain accessors. The Fill, Use and Set methods below do not write these fields; they pass a
	/// delta to OutputManager.ActivateGenericAction.
	/// </summary>
	public int CurrentSpecial { get { return _currentSpecial; } set { _currentSpecial = value; } }
	public int CurrentMana { get { return _mana; } set { _mana = value; } }
	public ActorStates ActorState { get { return _actorState; } }
	public ActionPhases ActionPhase { get { return _actionPhase; } }
	public Character CharacterBase { get { return _data; } }
	public EmoteAIController EmoteAI { get; private set; }
	public CapsuleCollider ActorCollider { get; private set; }
	public ActorSpecifications ActorSpec { get; private set; }
	public GameObject CharacterObj { get; private set; }
	public Vector3 ActorTop { get; private set; }
	public AbilityController CurrentAbilityUsed { get { return _currentAbilityUsed; } }
	public ActorController LastTarget { get; private set; }
	public ActorController LastStunnedBy { get; private set; }
	/// <summary>
	/// World point for the marker above the actor. Without a collider it returns a fixed height of
	/// 0.75 at the actor's x and z. Otherwise each read moves ActorTop.y 8% of the way toward
	/// collider top + UI_OFFSET + largeHealthBarOffset, and stops once within COUNTER_GRACE_PERIOD
	/// (0.2). Example: collider top 2.0, ActorTop.y 0, no large offset: the offset is 2.75 and the
	/// read returns y 0.22. How often it is read sets how fast it settles.
	/// </summary>
	public Vector3 UIDisplayWorld
	{
		get
		{
			if( ActorCollider == null )
				return new Vector3( transform.position.x, 0.75f, transform.position.z );
			
			if( BattleManager.Instance != null )
			{
				BattleManager.FightType fight_type = BattleManager.Instance.GetFightType();
				
				if( fight_type != BattleManager.FightType.TYPE_WORLD_EVENT )
				{
					// Outside world events, a collider reaching 2.75 or higher lowers the target
					// by 2; the field keeps -2 for later reads and nothing in this class sets it
					// back.
					if( ActorCollider.bounds.max.y >= 2.75f )
					{
						largeHealthBarOffset = -2f;
					}
				}
			}
			
			float target_offset = ActorCollider.bounds.max.y + UI_OFFSET + largeHealthBarOffset - ActorTop.y;
			
			if( Mathf.Abs( target_offset ) < COUNTER_GRACE_PERIOD )
			{
				return new Vector3( transform.position.x, ActorTop.y, transform.position.z );
			}
			
			ActorTop = new Vector3( transform.position.x, ActorTop.y + 0.08f * target_offset, transform.position.z );
			
			return ActorTop;           
		}
	}
	/// <summary>
	/// Half a unit above the collider's full height. Without a collider it returns the world
	/// origin, not the actor position.
	/// </summary>
	public Vector3 ActorTopPosition
	{
		get
		{
			return ( ActorCollider == null ) ? new Vector3( 0f, 0f, 0f ) :
			( transform.position + new Vector3( 0f, ActorCollider.bounds.size.y + 0.5f, 0f ) );
		}
	}
	/// <summary>
	/// Collider mid-height plus 0.75. Without a collider it returns (0, 0.75, 0) in world space.
	/// </summary>
	public Vector3 ActorCenterPosition
	{
		get
		{
			return ( ActorCollider == null ) ? new Vector3( 0f, 0.75f, 0f ) :
			( transform.position + new Vector3( 0f, ActorCollider.bounds.size.y / 2 + 0.75f, 0f ) );
		}
	}
	/// <summary>
	/// Extents are half sizes, so this is the collider mid-height above the transform. Needs
	/// ActorCollider to be set.
	/// </summary>
	public Vector3 WorldCenter
	{
		get
		{
			return transform.position + new Vector3( 0, ActorCollider.bounds.extents.y );
		}
	}
	/// <summary>
	/// Mid-height point pushed forward along the actor's facing by half the collider's width.
	/// </summary>
	public Vector3 ColliderForward
	{
		get
		{
			return transform.position + new Vector3( 0, ActorCollider.bounds.extents.y ) +
			( transform.forward * ActorCollider.bounds.extents.x );
		}
	}
	public int TurnCount
	{
		get { return (int)_turnCount; }
	}
	public CharacterClassBase ActorClass { get { return _actorClass; } }
	/// <summary>
	/// Set in StartTurn, moved to PreviousTurn and cleared in FinishTurn. StartTurn and FinishTurn
	/// both compare against it to ignore repeated calls.
	/// </summary>
	public static ActorController CurrentTurn { get; private set; }
	public static ActorController PreviousTurn { get; private set; }
	public ActorPropertiesControl PropertiesControl { get; private set; }
	public bool ResettingPosition { get { return _resettingPosition; } }
	public string DebugHandle
	{
		get
		{
			if( CharacterBase == null )
			{
				return "ERROR(" + PositionIndex + ")->";
			}
			
			return CharacterBase.ID + "(" + PositionIndex + ")->";
		}
	}
	
	/// <summary>
	/// Always null, so GetContainer returns this actor itself.
	/// </summary>
	public IConditional Parent { get { return null; } }
	public GameplayCommon.CoreTypes CoreType { get { return GameplayCommon.CoreTypes.ACTOR; } }
	/// <summary>
	/// Set when a queued entry with ConsumeTurn runs; RunTurnPlayerActionCheck then skips the
	/// actor's own action. Cleared at the start of FinishTurn.
	/// </summary>
	public bool TurnConsumed { get; private set; }
	public SuperCamTarget CamTarget { get { return _superCamTarget; } }
	/// <summary>
	/// Counters kept by the ability movement events; StartTurn waits until both are zero.
	/// </summary>
	public int AbilityMovingToOriginCount { get; private set; }
	public int AbilityMovingToTargetCount { get; private set; }
	public bool AIActive { get { return _aiActive; } }
	public static int ActorDebugIndex = 0;
	public static bool DisplayAbilityQueue = false;
	/// <summary>
	/// Events posted since the last TURN_READY, including that TURN_READY itself.
	/// </summary>
	public List<ActorEventArgs> PreviousEventArgs { get { return _prevEventsLastTurn; } }
	public List<AbilityController> EquippedAbilities { get { return _equippedAbilities; } }
	/// <summary>
	/// Card that enters the hand after an equipped card is played; chosen by
	/// GetNextAbilityEquipCandidate.
	/// </summary>
	public AbilityController NextAbilityToEquip { get; private set; }
	
	/// <summary>
	/// Most recently played card; GetNextAbilityEquipCandidate skips it so a played card is not
	/// drawn straight back.
	/// </summary>
	public AbilityController LastAbilityUnequipped { get; private set; }
	
	public SafeInt TotalManaFilled { get { return _totalManaFilled; } set { _totalManaFilled = value; } }
	
	private bool _aiActive;
	
	private Character _data;
	private Renderer[] _allRenderers = new Renderer[0];
	
	private bool _resettingPosition;
	private int _buffCount;
	
	private int _currentSpecial;
	private Renderer _meshRenderer;
	private ActorController _followTarget;
	private SafeInt _turnCount;
	private int _actionCount;
	private CharacterClassBase _actorClass;
	private bool _invincible;
	private int _actorIndex;
	private ActorStates _actorState;
	private ActionPhases _actionPhase;
	
	/// <summary>
	/// First-in, first-out queue of abilities that run outside the actor's own choice;
	/// CheckAbilityQueue drains it in the reflex step and again at turn end.
	/// </summary>
	private Queue<AbilityQueueInfo> _abilityQueue = new Queue<AbilityQueueInfo>();
	private List<ActorEventArgs> _prevEventsLastTurn = new List<ActorEventArgs>();
	
	private SafeInt _mana;
	private SafeInt _totalManaFilled;
	/// <summary>
	/// Effect controllers currently applied to this actor; AddActiveECController refuses
	/// duplicates.
	/// </summary>
	private List<ECFXController> _activeECs = new List<ECFXController>();
	private List<AbilityController> _equippedAbilities = new List<AbilityController>();
	private string _debugHealthString = "0";
	private Vector2 _debugScroll;
	private GameObject _startPosition;
	/// <summary>
	/// Latched in RunTurnStatusCheck so that RunTurnStunCheck acts on the stun seen before status
	/// properties ran; cleared in FinishTurn.
	/// </summary>
	private bool _stunnedThisTurn;
	private SuperCamTarget _superCamTarget;
	
	/// <summary>
	/// When not empty, RunAIAbilitySelection activates the ability with this ID instead of asking
	/// the AI.
	/// </summary>
	public string DebugForceAbility = string.Empty;
	private AbilityController _currentAbilityUsed;
	private FXPropController _propController;
	
	/// <summary>
	/// Prefixes for PlayEC; the model's move ID or _default is appended.
	/// </summary>
	private const string EC_DEATH = "ec_death";
	private const string EC_REVIVE = "ec_revive";
	private const string EC_INTRO = "ec_intro";
	
	private int _lastInputFrame;
	
	/// <summary>
	/// Kept within 0..5 by Stun and RemoveStunCount; each stunned turn removes one.
	/// </summary>
	public SafeInt StunCount;
	public SafeInt PrecisionCount;
	public SafeInt CritPrecisionCount;
	public SafeInt ProtectCount;
	public SafeInt TurnGauge;
	public SafeInt GenericActionCount;
	public SafeInt Health;
	public SafeInt MaxHealth;
	public SafeInt Initiative;
	public SafeInt Strength;
	public SafeInt Defense;
	public SafeInt Evasion;
	public SafeInt Luck;
	public SafeInt InitialInitiative;
	public SafeInt InitialStrength;
	public SafeInt InitialDefense;
	public SafeInt InitialEvasion;
	public SafeInt InitialLuck;
	public SafeInt Thorns;
	public SafeInt Shield;
	public SafeInt MaxShield;
	public SafeInt PowerBoost;
	public SafeInt Sleep;
	/// <summary>
	/// Turn-order shift applied by ApplyTurnRibbonShift; 0 means no shift.
	/// </summary>
	public SafeInt RibbonMovement;
	
	
	private int _debugHealth;
	private Vector2 _dataScroll;
	private DebugDataWindows DebugDataWindowOpen = DebugDataWindows.ACTOR_DATA;
	public static bool DebugWindowOpen;
	public static bool DataWindowOpen;
	public static bool AbilityWindowOpen;
	public static bool PlayerControlledAction;
	private Vector2 _abilityScroll;
	// State variables to track window expansion.
	public static bool LoadTestStats = false;
	private static bool AbilityWindowDetailed = false;
	public static bool HideAbilityWindowUponSelection = true;
	private static bool ReopenAbilityWindow = false;
	public  bool DontAct = false;
	public  bool ForceCrit = false;
	public  bool ForceMiss = false;
	public  bool ForceHit = false;
	public  bool ForcePermaBuff = false;
	public static bool ToggleKnockbackStyle = true;
	public const int STARTING_MANA = 0;
	
	/// <summary>
	/// Upper clamp for a single amount in FillMana and UseMana, and the range used for the lead's
	/// mana statistics.
	/// </summary>
	public const int MAX_MANA = 10;
	/// <summary>
	/// Filled at every StartTurn through RunGameplaySettingsCheck, before the readying step.
	/// </summary>
	public const int MANA_PER_TURN = 2;
	private const float DEBUG_WINDOW_HEIGHT = 150f;
	private const float DEBUG_WINDOW_WIDTH = 100f;
	/// <summary>
	/// Distance below which RunRoutine does not move; also used as a 0.25 second delay in
	/// BattleReady and on the turn-consumed path.
	/// </summary>
	public const float MIN_MOVE_THRESHOLD = 0.25f;
	/// <summary>
	/// Also the settle distance in UIDisplayWorld, and both the ease time and the seconds per metre
	/// in RunRoutine.
	/// </summary>
	public const float COUNTER_GRACE_PERIOD = 0.2f;
	public const float DMG_COLOR_TRANSFORM_TIME = 0.45f;
	public const float UI_OFFSET = 0.75f;
	/// <summary>
	/// Update uses this as a distance: the actor drifts back only while more than 0.05 from its
	/// start point.
	/// </summary>
	public const float READY_TIME = 0.05f;
	/// <summary>
	/// Added to an ability's MinUseDistance in InAbilityRange.
	/// </summary>
	public const float MOVEMENT_BUFFER = 0.1f;
	public const string HIT_LIGHT_ID = "hit_light";
	public const string HIT_HEAVY_ID = "hit_heavy";
	public const string HIT_BLOCK_ID = "hit_block";
	public const string IDLE_TIMOUT_ID = "idle_timeout";
	public const string IDLE_ID = "idle";
	public const string DEATH_ID = "death";
	public const string REVIVE_ID = "revive";
	public const string VICTORY_INTRO_ID = "victory_intro";
	public const string VICTORY_IDLE_ID = "victory_idle";
	public const string TAUNT_ID = "taunt";
	/// <summary>
	/// Pause between the stun check and the TURN_READY_STUNNED event.
	/// </summary>
	private const float STUN_PHASE_DELAY = 0.5f;
	private float largeHealthBarOffset = 0;
	
	/// <summary>
	/// Builds the actor from its Character data. Order matters: PropertiesControl must exist before
	/// PopulateAffinityIcons adds properties, _data before LoadStats reads it, and CreateModel must
	/// run before ActorAnimControl, ActorSpec and the collider are read. A null Character leaves
	/// the component uninitialised.
	/// </summary>
	public void Init( Character data )
	{
		if( data == null )
		{
			return;
		}
		
		// The footstep component only needs to exist; the local variable is not read.
		var footsteps = gameObject.AddComponent<ActorFootstepController>();
		
		PropertiesControl = gameObject.AddComponent<ActorPropertiesControl>();
		PropertiesControl.Init( this );
		
		_data = data;
		LoadStats();
		
		PopulateAffinityIcons();
		
		_actorIndex = BattleManager.Instance.Factory.GetActorIndex( this );
		
		PrintDetailed( _data.ToString() );
		
		CreateModel();
		
		ActorRootMotionControl = ActorAnimControl.GetComponent<ActorRootMotion>();
		ActorSpec = ModelContainer.GetComponentInChildren<ActorSpecifications>();
		_superCamTarget = ModelContainer.GetComponentInChildren<SuperCamTarget>();
		
		
		_startPosition = BattleManager.Instance.GetObjectStartPosition( OwnerID, PositionIndex );
		
		SetMana( STARTING_MANA );
		
		// Without root motion on the model, setup stops here: no class, abilities, AI flags or
		// ability event registration.
		if( ActorRootMotionControl == null )
		{
			return;
		}
		
		ActorRootMotionControl.MotionTarget = gameObject;
		_actorClass = CharacterClassBase.ConstructCharacterClass( _data.GetCharacterData().ClassType, gameObject );
		
		if( _actorClass != null )
			_actorClass.Init( this );
		
		
		// Abilities are loaded, cooldowns cleared and the opening hand drawn before the animator
		// is initialised.
		LoadAbilityObjects( this );
		
		for( int i = 0; i < AbilityControllers.Count; i++ )
		{
			AbilityController a = AbilityControllers[ i ];
			
			if( a == null )
			{
				continue;
			}
			
			a.ClearCooldown();
		}
		
		InitFirstEquippedAbilities();
		
		ActorAnimControl.Init( this );
		// A random idle offset keeps several actors of the same model from idling in step.
		ActorAnimControl.ActorAnimator.SetFloat( "idle_offset", UnityEngine.Random.Range( 0f, 1f ) );
		
		BattleManager.FightType fightType = BattleManager.Instance.GetFightType();
		// Outside PVP, and for companions in PVP, AI runs for opponents, for companions, and for
		// the player's lead only when PlayerAIActive is on. In PVP, both sides' lead actors keep
		// _aiActive false.
		if( fightType != BattleManager.FightType.TYPE_PVP || PositionIndex != 0 )
		{
			_aiActive = ( BattleManager.PlayerAIActive && OwnerID == "player" ) || OwnerID == "opponent" || IsCompanion();
		}
		else if( BattleManager.Instance.GetFightType() == BattleManager.FightType.TYPE_PVP && IsCompanion() )
		{
			_aiActive = true;
		}
		
		// Enemy lead characters get an EmoteAIController, reused if present and enabled only when
		// the PVP service is asynchronous. PVP training fights skip this.
		if( IsEnemyPC() && BattleManager.Instance.GetFightType() != BattleManager.FightType.TYPE_PVP_TRAINING )
		{
			if( EmoteAI == null )
			{
				EmoteAI = gameObject.GetComponent<EmoteAIController>();
				if( EmoteAI == null )
				{
					EmoteAI = gameObject.AddComponent<EmoteAIController>();
				}
			}
			
			EmoteAI.Init();
			EmoteAI.enabled = ClientManager.Instance.PVPService.IsAsync;
		}
		
		// Actors whose spec has them run to their start point are not switched to IDLE here.
		if( !ActorSpec.RunToStartingPosition )
		{
			ChangeState( ActorStates.IDLE );
		}
		
		// Registration comes last so abilities can report movement through OnAbilityEvent;
		// OnDestroy undoes it.
		for( int i = 0; i < AbilityControllers.Count; i++ )
		{
			AbilityController c = AbilityControllers[ i ];
			
			if( c == null )
			{
				continue;
			}
			
			c.RegisterForEvents( this );
		}
	}
	
	/// <summary>
	/// Overwrites the actor's own turn counter, which RunTurnReadyingCheck otherwise raises by one
	/// each turn.
	/// </summary>
	public void SetTurn( int t )
	{
		_turnCount = t;
	}
	
	/// <summary>
	/// Turns each resistance, weakness, drain, null and strength entry of the character data into a
	/// family ID made of a prefix plus the lower-cased enum name, and keeps those the gamedata
	/// knows. Ailment weaknesses and element strengths share the strong_ prefix. Unknown IDs are
	/// skipped without error.
	/// </summary>
	private void PopulateAffinityIcons()
	{
		var charData = CharacterBase.GetCharacterData();
		
		if( charData == null ) return;
		
		foreach( var ailment in charData.AilmentNull )
		{
			var family = GamedataManager.Instance.Gamedata.Families.FindByPK( "resist_" + ailment.ToString().ToLower() );
			
			if( family == null )
				continue;
			
			AffinityBonusList.Add( family );
		}
		
		foreach( var ailment in charData.AilmentWeakness )
		{
			var family = GamedataManager.Instance.Gamedata.Families.FindByPK( "strong_" + ailment.ToString().ToLower() );
			if( family == null )
				continue;
			
			AffinityBonusList.Add( family );
		}
		
		foreach( var element in charData.ElementDrain )
		{
			var family = GamedataManager.Instance.Gamedata.Families.FindByPK( "absorb_" + element.ToString().ToLower() );
			if( family == null )
				continue;
			
			AffinityBonusList.Add( family );
		}
		
		foreach( var element in charData.ElementNull )
		{
			var family = GamedataManager.Instance.Gamedata.Families.FindByPK( "null_" + element.ToString().ToLower() );
			if( family == null )
				continue;
			
			AffinityBonusList.Add( family );
		}
		
		foreach( var element in charData.ElementStrengths )
		{
			var family = GamedataManager.Instance.Gamedata.Families.FindByPK( "strong_" + element.ToString().ToLower() );
			if( family == null )
				continue;
			
			AffinityBonusList.Add( family );
		}
		
		foreach( var element in charData.ElementWeaknesses )
		{
			var family = GamedataManager.Instance.Gamedata.Families.FindByPK( "weak_" + element.ToString().ToLower() );
			if( family == null )
				continue;
			
			AffinityBonusList.Add( family );
		}
		
		// Each found family becomes an affinity property, so rule checks that read active families
		// see it.
		foreach( var family in AffinityBonusList )
		{
			PropertiesControl.AddAffinityActiveProperty( family.ID );
		}
	}
	
	/// <summary>
	/// Raises INITIALIZED; Init itself posts no such event.
	/// </summary>
	public void InitComplete()
	{
		PostEvent( ActorEvents.INITIALIZED );
	}
	
	/// <summary>
	/// Starts the fight for this actor and returns how long the caller should wait. The wait is 0.5
	/// seconds when the first ability with a BATTLE_READY trigger moves or animates, 0.25 when it
	/// does not, and 0 when no ability has such a trigger. The scan stops at the first matching
	/// trigger.
	/// </summary>
	public float BattleReady()
	{
		if( !BattleManager.LoadingPrevGameData && ActorSpec.HasFightStartTaunt )
		{
			PlayAnimState( TAUNT_ID );
		}
		
		// Clearing the queue drops anything queued before the fight began.
		_abilityQueue.Clear();
		
		ChangeState( ActorStates.IDLE );
		PostEvent( ActorEvents.BATTLE_READY );
		
		for( int i = 0; i < AbilityControllers.Count; i++ )
		{
			AbilityController a = AbilityControllers[ i ];
			
			for( int j = 0; j < a.ActivationTriggers.Count; j++ )
			{
				BridaRio.Trigger t = a.ActivationTriggers[ j ];
				
				if( t.IsTriggeredByEventType( ActorEvents.BATTLE_READY ) )
				{
					if( a.ActivateMoveAndAnim )
					{
						return 0.5f;
					}
					
					return MIN_MOVE_THRESHOLD;
				}
			}
		}
		
		return 0f;
	}
	
	/// <summary>
	/// Coroutine form of BattleReady. Instead of returning a delay it waits once per matching
	/// trigger, so two triggered abilities add their waits, then invokes the callback. It does not
	/// check LoadingPrevGameData before the taunt, though PlayAnimState itself skips playback then.
	/// </summary>
	public IEnumerator BattleReadyRoutine( Action callback )
	{
		
		if( ActorSpec.HasFightStartTaunt )
		{
			PlayAnimState( TAUNT_ID );
		}
		
		_abilityQueue.Clear();
		
		ChangeState( ActorStates.IDLE );
		PostEvent( ActorEvents.BATTLE_READY );
		
		for( int i = 0; i < AbilityControllers.Count; i++ )
		{
			AbilityController a = AbilityControllers[ i ];
			
			for( int j = 0; j < a.ActivationTriggers.Count; j++ )
			{
				BridaRio.Trigger t = a.ActivationTriggers[ j ];
				
				if( t.IsTriggeredByEventType( ActorEvents.BATTLE_READY ) )
				{
					if( a.ActivateMoveAndAnim )
					{
						yield return new WaitForSeconds( 0.5f );
					}
					else
					{
						yield return new WaitForSeconds( MIN_MOVE_THRESHOLD );
					}
				}
			}
		}
		
		callback();
		yield return null;
	}
	
	public void ResetAbilityQueue()
	{
		_abilityQueue.Clear();
	}
	
	/// <summary>
	/// Plays the intro effect only when the actor spec asks for one.
	/// </summary>
	public void BattleIntro()
	{
		if( ActorSpec.HasIntroECFX )
		{
			PlayEC( EC_INTRO );
		}
	}
	
	// Update is called once per frame
	public void Update()
	{
		// While the battle runs and the actor is IDLE in WAIT or PLAYER_ACTIONS, it eases back
		// toward its start point. Each frame covers deltaTime * 0.3 of the remaining gap, about
		// 0.5% at 60 frames per second, so the approach slows as it closes, and it stops once
		// within READY_TIME.
		if( BattleManager.Instance != null && BattleManager.Instance.BattleState == BattleManager.BattleStates.RUNNING
		    && _actorState == ActorStates.IDLE && ( _actionPhase == ActionPhases.WAIT || _actionPhase == ActionPhases.PLAYER_ACTIONS ) )
		{
			if( _startPosition != null )
			{
				if( ( _startPosition.transform.position - transform.position ).magnitude > READY_TIME )
				{
					transform.position = Vector3.Lerp( transform.position, _startPosition.transform.position,
					                                  ( Time.deltaTime * 0.3f ) );
				}
			}
		}
	}
	
	/// <summary>
	/// Builds the opening hand of at most four abilities, in one of three ways depending on restore
	/// state and class type.
	/// </summary>
	private void InitFirstEquippedAbilities()
	{
		_equippedAbilities.Clear();
		
		// Restoring a saved game for a lead character: mandatory ability first, then PLAYER
		// abilities in list order. The first one that does not fit becomes NextAbilityToEquip
		// directly, so no random draw happens.
		if( PositionIndex == 0 && BattleManager.LoadingPrevGameData )
		{
			var mandatoryAbility = GetAbility( CharacterClassBase.GetMandatoryAbilityForClass( CharacterBase.GetCharacterData().ClassType ) );
			
			if( mandatoryAbility != null )
			{
				this._equippedAbilities.Add( mandatoryAbility );
			}
			
			for( int i = 0; i < AbilityControllers.Count; i++ )
			{
				var ab = AbilityControllers[ i ];
				
				if( ab == null )
				{
					continue;
				}
				
				if( ab.AbilityBase.GetAbilityData().ActivationType != GameplayCommon.ActivationTypes.PLAYER )
				{
					continue;
				}
				
				if( ab == mandatoryAbility )
				{
					continue;
				}
				
				if( _equippedAbilities.Count >= 4 )
				{
					this.NextAbilityToEquip = ab;
					break;
				}
				
				this._equippedAbilities.Add( ab );
			}
			
			return;
		}
		
		// Companions, enemies and FTE characters take the first four PLAYER or INNATE abilities in
		// list order and never cycle cards; the equip and unequip methods return early for these
		// class types.
		if( CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.COMPANION
		   || CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.ENEMY
		   || CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.FTE )
		{
			for( int i = 0; i < this.AbilityControllers.Count; i++ )
			{
				if( _equippedAbilities.Count >= 4 )
				{
					break;
				}
				
				AbilityController ab = this.AbilityControllers[ i ];
				
				if( ab == null )
				{
					continue;
				}
				
				if( ab.AbilityBase.GetAbilityData().ActivationType != GameplayCommon.ActivationTypes.PLAYER &&
				   ab.AbilityBase.GetAbilityData().ActivationType != GameplayCommon.ActivationTypes.INNATE )
				{
					continue;
				}
				
				// This assumes we have exactly 1 innate ability.
				this._equippedAbilities.Add( ab );
			}
			
			return;
		}
		
		// Other characters: the mandatory ability goes in first, so it always takes one of the
		// four slots.
		AbilityController manAbility = GetAbility( CharacterClassBase.GetMandatoryAbilityForClass( CharacterBase.GetCharacterData().ClassType ) );
		if( manAbility != null )
		{
			this._equippedAbilities.Add( manAbility );
		}
		
		
		List<AbilityController> NON_SELECTED_ABILITIES = new List<AbilityController>();
		
		NON_SELECTED_ABILITIES.AddRange( this.AbilityControllers );
		
		// Do this so we get some deterministic list rather than always
		// just adding them in the order they are added in the inspector.
		NON_SELECTED_ABILITIES = NON_SELECTED_ABILITIES.OrderBy( item => item.AbilityBase.Id ).ToList();
		
		// Fisher-Yates shuffle over the ID-sorted list with the deterministic random source, so
		// the same random state gives the same hand. With three abilities: step 0 swaps slot 0
		// with any of slots 0..2, step 1 with 1..2, and step 2 leaves slot 2 in place.
		var x = NON_SELECTED_ABILITIES.ToArray();
		var n = x.Length;
		
		for( int i = 0; i < n; i++ )
		{
			// Generate indices within the remaining array of unshuffled elements
			int r = RandomUtility.RandRange_Deterministic( i, n );                  // get random between i and n-1
			// Swap element at random index with element at i
			var temp = x[ r ];
			x[ r ] = x[ i ];
			x[ i ] = temp;
		}
		
		NON_SELECTED_ABILITIES.Clear();
		NON_SELECTED_ABILITIES.AddRange( x );
		
		// The shuffled list is walked in order, and only PLAYER abilities other than the mandatory
		// one fill the remaining slots until four are equipped.
		for( int i = 0; i < NON_SELECTED_ABILITIES.Count; i++ )
		{
			if( this._equippedAbilities.Count >= 4 )
			{
				break;
			}
			
			AbilityController c = NON_SELECTED_ABILITIES[ i ];
			
			if( c == null )
			{
				continue;
			}
			
			if( c.AbilityBase.GetAbilityData().ActivationType != GameplayCommon.ActivationTypes.PLAYER )
			{
				continue;
			}
			
			if( c == manAbility )
			{
				continue;
			}
			
			this._equippedAbilities.Add( c );
		}
		
		// The upcoming card is chosen from whatever remains once the hand is built.
		SetNextAbilityToEquip( GetNextAbilityEquipCandidate() );
	}
	
	/// <summary>
	/// Collects PLAYER abilities that are neither equipped nor the last one played, sorts them by
	/// ID, and picks one with a deterministic index in 0..count-1. Returns null for companion,
	/// enemy and FTE classes, or when nothing qualifies, for example when every PLAYER ability is
	/// already in the hand.
	/// </summary>
	private AbilityController GetNextAbilityEquipCandidate()
	{
		
		if( CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.COMPANION
		   || CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.ENEMY
		   || CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.FTE )
		{
			return null;
		}
		
		List<AbilityController> candidates = new List<AbilityController>();
		// Build a list first, then randomly pick a card instead of iterating in order.
		List<AbilityController> NON_SELECTED_ABILITIES = new List<AbilityController>();
		
		NON_SELECTED_ABILITIES.AddRange( this.AbilityControllers );
		
		// Do this so we get some deterministic list rather than always
		// just adding them in the order they are added in the inspector.
		NON_SELECTED_ABILITIES = NON_SELECTED_ABILITIES.OrderBy( item => item.AbilityBase.Id ).ToList();
		
		for( int i = 0; i < NON_SELECTED_ABILITIES.Count; i++ )
		{
			AbilityController c = NON_SELECTED_ABILITIES[ i ];
			
			if( c == null )
			{
				continue;
			}
			
			if( LastAbilityUnequipped == c )
			{
				// This ensures that if we unequip a card during a battle, we do not reequip the card again.
				continue;
			}
			
			if( c.AbilityBase.GetAbilityData().ActivationType != GameplayCommon.ActivationTypes.PLAYER )
			{
				continue;
			}
			
			// Ensures that we don't pick a "candidate" that is already equipped.
			if( _equippedAbilities.Contains( c ) )
			{
				continue;
			}
			
			candidates.Add( c );
		}
		
		if( candidates.Count == 0 )
		{
			return null;
		}
		
		return candidates[ RandomUtility.RandRange_Deterministic( 0, candidates.Count ) ];
	}
	
	/// <summary>
	/// Ignores card-cycling classes, null abilities and non-PLAYER abilities. A null candidate
	/// therefore leaves the previous NextAbilityToEquip in place.
	/// </summary>
	private void SetNextAbilityToEquip( AbilityController a )
	{
		if( CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.COMPANION
		   || CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.ENEMY
		   || CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.FTE )
		{
			return;
		}
		
		if( a == null || a.AbilityBase == null || a.AbilityBase.GetAbilityData() == null )
		{
			return;
		}
		
		if( a.AbilityBase.GetAbilityData().ActivationType != GameplayCommon.ActivationTypes.PLAYER )
		{
			return;
		}
		
		NextAbilityToEquip = a;
	}
	
	/// <summary>
	/// Moves NextAbilityToEquip into the hand and draws a fresh candidate. For the player's lead,
	/// the newly chosen upcoming card is also logged, in addition to the log EquipAbility wrote for
	/// the card just equipped.
	/// </summary>
	public void EquipNextAbility()
	{
		if( CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.COMPANION
		   || CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.ENEMY
		   || CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.FTE )
		{
			return;
		}
		
		EquipAbility( NextAbilityToEquip );
		SetNextAbilityToEquip( GetNextAbilityEquipCandidate() );
		
		if( OwnerID == "player" && PositionIndex == 0 && NextAbilityToEquip != null && BattleManager.Instance != null && BattleManager.Instance.battleWaveStats != null )
		{
			BattleManager.Instance.battleWaveStats.LogAbilityDrawn( NextAbilityToEquip.AbilityBase );
		}
	}
	
	/// <summary>
	/// Removes a played card from the hand and remembers it as LastAbilityUnequipped. Characters
	/// with fewer than six loaded abilities keep every card in hand, so their hand never cycles.
	/// </summary>
	public void UnEquipAbility( AbilityController a )
	{
		if( CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.COMPANION
		   || CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.ENEMY
		   || CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.FTE )
		{
			return;
		}
		
		if( a == null || a.AbilityBase == null || a.AbilityBase.GetAbilityData() == null )
		{
			return;
		}
		
		if( this.AbilityControllers.Count < 6 )
		{
			return;
		}
		
		if( !_equippedAbilities.Contains( a ) )
		{
			return;
		}
		
		_equippedAbilities.Remove( a );
		LastAbilityUnequipped = a;
	}
	
	public void ClearEquipped()
	{
		this._equippedAbilities.Clear();
	}
	
	/// <summary>
	/// Sets the upcoming card without the class and activation-type checks that
	/// SetNextAbilityToEquip applies.
	/// </summary>
	public void SetNextAbility( AbilityController a )
	{
		NextAbilityToEquip = a;
	}
	
	/// <summary>
	/// Adds a card unless it is already in the hand. Hand size is not checked here, so the
	/// four-card limit depends on the caller unequipping a card first.
	/// </summary>
	public void EquipAbility( AbilityController a )
	{
		if( CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.COMPANION
		   || CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.ENEMY
		   || CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.FTE )
		{
			return;
		}
		
		if( a == null || a.AbilityBase == null || a.AbilityBase.GetAbilityData() == null )
		{
			return;
		}
		
		if( _equippedAbilities.Contains( a ) )
		{
			return;
		}
		
		_equippedAbilities.Add( a );
		
		if( BattleManager.Instance != null )
		{
			BattleManager.Instance.battleWaveStats.LogAbilityDrawn( a.AbilityBase );
		}
	}
	
	/// <summary>
	/// These handlers chain the turn steps: readying, status, stun, reflex, player action, then
	/// end. Each Run step checks ValidateTurn again and finishes the turn if it fails.
	/// </summary>
	private void OnTurnReadyCheckPassed()
	{
		RunTurnStatusCheck();
	}
	
	private void OnTurnStatusCheckPassed()
	{
		RunTurnStunCheck();
	}
	
	private void OnTurnStunCheckPassed()
	{
		RunTurnReflexCheck();
	}
	private void OnTurnReflexCheckPassed()
	{
		RunTurnPlayerActionCheck();
	}
	
	
	private void OnTurnPlayerActionCheckPassed()
	{
		RunTurnEnd();
	}
	
	private void Delay( float t, Action callback )
	{
		StartCoroutine( DelayRoutine( t, callback ) );
	}
	
	private void WaitForReady( Action callback )
	{
		StartCoroutine( ReadyRoutine( callback ) );
	}
	
	/// <summary>
	/// Waits frame by frame until ValidateGameState holds, then calls back. If the actor dies or
	/// the opposing side is all dead, it calls back early; the next Run step then fails
	/// ValidateTurn and ends the turn.
	/// </summary>
	private IEnumerator ReadyRoutine( Action callback )
	{
		if( !ValidateTurn() )
		{
			PrintDetailed( "Validation failed." );
			
			if( callback != null )
			{
				callback();
			}
			
			yield break;
		}
		
		while( !ValidateGameState() )
		{
			yield return null;
			if( !ValidateTurn() )
			{
				if( callback != null )
				{
					callback();
				}
				
				yield break;
			}
		}
		
		if( callback != null )
		{
			callback();
		}
	}
	
	private void WaitForMovementComplete( Action callback )
	{
		StartCoroutine( WaitForMovementCompleteRoutine( callback ) );
	}
	
	/// <summary>
	/// Holds the start of a turn until both ability movement counters are back at zero.
	/// </summary>
	private IEnumerator WaitForMovementCompleteRoutine( Action callback )
	{
		while( AbilityMovingToOriginCount > 0 || AbilityMovingToTargetCount > 0 )
		{
			yield return null;
		}
		
		if( callback != null )
		{
			callback();
		}
	}
	/// <summary>
	/// The turn may advance only when this actor is IDLE in WAIT, the battle is running in its
	/// FIGHT phase, the super camera is playing idle, and turns are not paused.
	/// </summary>
	private bool ValidateGameState()
	{
		bool valid = ActionPhase == ActionPhases.WAIT && ActorState == ActorStates.IDLE
			&& BattleManager.Instance.BattleState == BattleManager.BattleStates.RUNNING
			&& BattleManager.Instance.BattlePhase == BattleManager.BattlePhases.FIGHT
			&& SuperCamManager.Instance != null && SuperCamManager.Instance.PlayingIdle
			&& !BattleManager.Instance.PauseTurns;
		return valid;
	}
	
	/// <summary>
	/// A turn continues only while this actor is alive and at least one opposing actor is still
	/// alive.
	/// </summary>
	private bool ValidateTurn()
	{
		bool valid = !Dead && BattleManager.Instance != null &&
			!BattleManager.Instance.AreAllDead( BattleManager.Instance.GetOpposingOwner( OwnerID ) );
		
		return valid;
	}
	
	/// <summary>
	/// Runs queued abilities one at a time: after each activation, WaitForReady holds until
	/// OnAbilityComplete before the next entry is examined. It calls back when the queue is empty,
	/// the turn is invalid, or the front entry may not run yet.
	/// </summary>
	private void CheckAbilityQueue( Action callback )
	{
		if( _abilityQueue == null || _abilityQueue.Count == 0 || !ValidateTurn() )
		{
			if( callback != null )
			{
				callback();
			}
			
			return;
		}
		
		AbilityQueueInfo info = _abilityQueue.Peek();
		
		// An entry made with canActivateSameTurn false and queued during the current battle turn
		// stays at the front, and everything behind it waits too. Example: queued when TurnCount
		// is 7, it runs only after StartTurn has raised TurnCount to 8 or more.
		if( info != null && BattleManager.Instance != null && !info.CanActivateSameTurn )
		{
			if( info.TurnCreated == BattleManager.Instance.TurnCount )
			{
				if( callback != null )
				{
					callback();
				}
				
				return;
			}
		}
		
		info = _abilityQueue.Dequeue();
		
		if( info == null )
		{
			if( callback != null )
			{
				callback();
			}
			
			return;
		}
		
		if( info.ConsumeTurn )
		{
			TurnConsumed = true;
		}
		
		// The override target is selected before activation so the ability sees it as the current
		// target.
		if( info.Config.TargetOverride != null )
		{
			BattleManager.Instance.SelectNewTarget( info.Config.TargetOverride, false );
		}
		
		ActivateAbility( info.Config, info.Ability );
		WaitForReady( () =>
		             {
			CheckAbilityQueue( callback );
		} );
	}
	
	/// <summary>
	/// Entry point for this actor's turn. Calls while it is already CurrentTurn, or after the wave
	/// is complete, are ignored. The battle-wide TurnCount is raised before anything waits.
	/// </summary>
	public void StartTurn()
	{
		if( CurrentTurn == this )
		{
			return;
		}
		
		if( BattleManager.Instance != null && BattleManager.Instance.IsWaveComplete() )
		{
			return;
		}
		
		CurrentTurn = this;
		BattleManager.Instance.TurnCount++;
		
		// Mana for the turn is filled only after movement left from earlier abilities has settled.
		WaitForMovementComplete( () =>
		                        {
			RunGameplaySettingsCheck();
			RunTurnReadyingCheck();
		} );
	}
	
	/// <summary>
	/// Every turn begins with MANA_PER_TURN, which FillMana may adjust through hazards.
	/// </summary>
	private void RunGameplaySettingsCheck()
	{
		FillMana( MANA_PER_TURN );
	}
	
	/// <summary>
	/// Counts down hazards, raises the actor's own turn counter and resets the action count that
	/// FinishTurn uses for TurnSkipped. READYING is entered and left within this call, so listeners
	/// see the phase change events but the phase never holds the turn.
	/// </summary>
	private void RunTurnReadyingCheck()
	{
		if( !ValidateTurn() )
		{
			PrintDetailed( "Validation Failed." );
			FinishTurn();
			return;
		}
		
		PostEvent( ActorEvents.TURN_READYING );
		ChangePhase( ActionPhases.READYING );
		
		HazardManager.CountHazardDurations( this );
		
		_turnCount++;
		_actionCount = 0;
		
		ChangeState( ActorStates.IDLE );
		ChangePhase( ActionPhases.WAIT );
		
		OnTurnReadyCheckPassed();
	}
	
	/// <summary>
	/// Stun is sampled before status properties run, so a stun that ends during them still costs
	/// this turn.
	/// </summary>
	private void RunTurnStatusCheck()
	{
		if( !ValidateTurn() )
		{
			PrintDetailed( "Validation Failed." );
			FinishTurn();
			return;
		}
		
		if( Stunned )
		{
			_stunnedThisTurn = true;
			
			foreach( var activeProperty in PropertiesControl.GetActive().Keys )
			{
				if( activeProperty == null || activeProperty.Property == null )
				{
					continue;
				}
				
				PropertyData propData = activeProperty.Property.GetPropertyData();
				
				if( propData == null || string.IsNullOrEmpty( propData.Family ) )
				{
					continue;
				}
				
				if( activeProperty.Property.GetPropertyData().Family == "stun" )
				{
					
					OutputInfo( new OutputData( activeProperty.Property, activeProperty.Source, activeProperty.Target, 100, false ) );
					break;
				}
			}
		}
		
		// With any properties present the phase becomes STATUS_DAMAGE, and the wait below holds
		// until OnPropertyRecurComplete sets WAIT.
		ApplyStatusProperties();
		
		WaitForReady( () =>
		             {
			OnTurnStatusCheckPassed();
		} );
	}
	
	/// <summary>
	/// A stunned actor uses up one StunCount, loses its whole ability queue, and ends the turn
	/// after STUN_PHASE_DELAY without acting. The STUN_CHECK phase remains until FinishTurn sets
	/// WAIT.
	/// </summary>
	private void RunTurnStunCheck()
	{
		if( !ValidateTurn() )
		{
			PrintDetailed( "Validation Failed." );
			FinishTurn();
			return;
		}
		
		ChangePhase( ActionPhases.STUN_CHECK );
		
		if( _stunnedThisTurn )
		{
			RemoveStunCount();
			_abilityQueue.Clear();
			PrintDetailed( "Stunned." );
			Delay( STUN_PHASE_DELAY, () =>
			      {
				PostEvent( ActorEvents.TURN_READY_STUNNED );
				FinishTurn();
			} );
			return;
		}
		
		ChangePhase( ActionPhases.WAIT );
		
		WaitForReady( () =>
		             {
			OnTurnStunCheckPassed();
		} );
	}
	
	/// <summary>
	/// Runs everything already in the ability queue before the actor chooses its own action.
	/// </summary>
	private void RunTurnReflexCheck()
	{
		if( !ValidateTurn() )
		{
			PrintDetailed( "Validation Failed." );
			FinishTurn();
			return;
		}
		
		PostEvent( ActorEvents.TURN_REFLEX_CHECK );
		ChangePhase( ActionPhases.REFLEX_ACTIONS );
		
		CheckAbilityQueue( () =>
		                  {
			OnTurnReflexCheckPassed();
		} );
	}
	
	/// <summary>
	/// Opens the actor's own action. If a queued entry consumed the turn, the action is skipped
	/// after a 0.25 second pause.
	/// </summary>
	private void RunTurnPlayerActionCheck()
	{
		if( !ValidateTurn() )
		{
			PrintDetailed( "Validation Failed." );
			FinishTurn();
			return;
		}
		
		if( TurnConsumed )
		{
			PrintDetailed( "Turn consumed." );
			GameplayUtility.Delay( this, MIN_MOVE_THRESHOLD, () =>
			                      {
				FinishTurn();
			} );
			return;
		}
		
		ChangePhase( ActionPhases.PLAYER_ACTIONS );
		PostEvent( ActorEvents.TURN_READY );
		
		if( OwnerID == "player" )
		{
			PostEvent( ActorEvents.PLAYER_TURN_READY );
		}
		else if( OwnerID == "opponent" )
		{
			PostEvent( ActorEvents.ENEMY_TURN_READY );
		}
		
		// AI actors choose right away. A lead actor outside world events first waits a value from
		// RandRange_Deterministic(1, 3) in seconds. If the AI finds no ability, the phase returns
		// to WAIT so the wait below passes and the turn ends.
		if( _aiActive )
		{
			System.Action<float> a = delegate( float activateDelay )
			{
				if( !RunAIAbilitySelection( activateDelay ) )
				{
					ChangePhase( ActionPhases.WAIT );
				}
			};
			
			if( BattleManager.Instance.GetFightType() != BattleManager.FightType.TYPE_WORLD_EVENT && PositionIndex == 0 )
			{
				a.Invoke( RandomUtility.RandRange_Deterministic( 1f, 3f ) );
			}
			else
			{
				a.Invoke( 0f );
			}
		}
		
		// Whether human or AI acts, this step completes when OnAbilityComplete restores WAIT and
		// IDLE.
		WaitForReady( () =>
		             {
			OnTurnPlayerActionCheckPassed();
		} );
	}
	
	/// <summary>
	/// Abilities queued during the player action run before the turn closes.
	/// </summary>
	private void RunTurnEnd()
	{
		CheckAbilityQueue( () =>
		                  {
			FinishTurn();
		} );
	}
	
	/// <summary>
	/// The flags are reset before the guard, so a second call still clears them but posts nothing
	/// and does not notify BattleManager again.
	/// </summary>
	public void FinishTurn()
	{
		TurnConsumed = false;
		_stunnedThisTurn = false;
		
		// This checks if we are Calling FinishTurn twice.
		if( CurrentTurn != this )
		{
			return;
		}
		
		PrintDetailed( "FinishTurn()" );
		// BUFF_CHECK is entered only when properties exist and is left a few lines below; its
		// PHASE_CHANGE event carries BUFF_CHECK as the phase.
		ApplyBuffProperties();
		
		TurnSkipped = _actionCount == 0;
		
		PreviousTurn = CurrentTurn;
		CurrentTurn = null;
		ChangeState( ActorStates.IDLE );
		ChangePhase( ActionPhases.WAIT );
		
		PostEvent( ActorEvents.TURN_COMPLETED );
		
		if( BattleManager.Instance != null )
		{
			BattleManager.Instance.FinishTurn();
		}
	}
	
	/// <summary>
	/// Only the phase changes here; the turn then waits for WAIT.
	/// </summary>
	private void ApplyStatusProperties()
	{
		if( PropertiesControl == null || PropertiesControl.Count() == 0 )
		{
			return;
		}
		
		ChangePhase( ActionPhases.STATUS_DAMAGE );
	}
	
	private void ApplyBuffProperties()
	{
		if( PropertiesControl == null || PropertiesControl.Count() == 0 )
		{
			return;
		}
		
		ChangePhase( ActionPhases.BUFF_CHECK );
	}
	
	/// <summary>
	/// Shows or hides the model's renderers together with its prop controller; null renderers are
	/// skipped.
	/// </summary>
	public void SetRenderers( bool active )
	{
		_propController.enabled = active;
		
		for( int i = 0; i < _allRenderers.Length; i++ )
		{
			if( _allRenderers[ i ] == null )
			{
				continue;
			}
			
			_allRenderers[ i ].enabled = active;
		}
	}
	
	/// <summary>
	/// Posts TURN_TIMED_OUT before closing the turn, so listeners see the timeout before
	/// TURN_COMPLETED.
	/// </summary>
	public void TurnTimedOut()
	{
		PostEvent( ActorEvents.TURN_TIMED_OUT );
		
		FinishTurn();
	}
	
	/// <summary>
	/// Iterating a copy means that changes to _activeECs during a Deactivate call do not disturb
	/// the loop; the list is emptied afterwards either way.
	/// </summary>
	public void CleanUpECActiveControllers()
	{
		List<ECFXController> copy = new List<ECFXController>( _activeECs );
		
		for( int i = 0; i < copy.Count; i++ )
		{
			ECFXController e = copy[ i ];
			
			if( e == null )
			{
				continue;
			}
			
			List<ActorController> targets = new List<ActorController>();
			targets.Add( this );
			e.Deactivate( targets );
		}
		
		_activeECs.Clear();
	}
	
	public void AddActiveECController( ECFXController ecController )
	{
		if( _activeECs.Contains( ecController ) )
		{
			return;
		}
		
		_activeECs.Add( ecController );
	}
	
	public void RemoveActiveECController( ECFXController ecController )
	{
		if( !_activeECs.Contains( ecController ) )
		{
			return;
		}
		
		_activeECs.Remove( ecController );
	}
	
	/// <summary>
	/// Turning AI on during this actor's player action, while no ability is running, makes it
	/// choose at once. The emote AI follows the PVP service's async flag, and the HUD auto-fight
	/// text is refreshed for the player's lead.
	/// </summary>
	public void SetAI( bool active )
	{
		_aiActive = active;
		
		if( _aiActive && ActionPhase == ActionPhases.PLAYER_ACTIONS && ActorState != ActorStates.USING_ABILITY )
		{
			RunAIAbilitySelection();
		}
		
		if( EmoteAI != null )
		{
			EmoteAI.enabled = ClientManager.Instance.PVPService.IsAsync;
		}
		
		if( IsPC() && BattleManager.Instance != null && BattleManager.Instance.BattleHud != null )
		{
			BattleManager.Instance.BattleHud.UpdateAutoFightText();
		}
	}
	
	/// <summary>
	/// The idle-timeout animation may only interrupt the plain idle animation.
	/// </summary>
	public bool CanPlayIdleTimeout()
	{
		return ActorAnimControl.IsPlaying( IDLE_ID );
	}
	
	public void PlayIdleTimout()
	{
		if( !CanPlayIdleTimeout() )
		{
			return;
		}
		
		PlayAnimState( IDLE_TIMOUT_ID );
	}
	
	public void RunToPoint( Vector3 worldPoint, Action cb = null )
	{
		StartCoroutine( RunRoutine( worldPoint, cb ) );
	}
	
	/// <summary>
	/// Moves the actor to a world point and calls cb when done. Under MIN_MOVE_THRESHOLD it only
	/// sets IDLE and calls back. Otherwise it runs at COUNTER_GRACE_PERIOD seconds per metre (5
	/// metres takes 1 second), then eases onto the point for 0.2 seconds while turning toward
	/// StartLookPosition. If the state leaves MOVING, as when an ability starts, both phases stop
	/// early and the final snap is skipped.
	/// </summary>
	public IEnumerator RunRoutine( Vector3 worldPoint, Action cb = null )
	{
		ChangeState( ActorStates.MOVING );
		Vector3 delta = worldPoint - transform.position;
		float dist = delta.magnitude;
		
		if( dist < MIN_MOVE_THRESHOLD )
		{
			ChangeState( ActorStates.IDLE );
			
			if( cb != null )
			{
				cb();
			}
			
			yield break;
		}
		
		Vector3 dir = delta / dist;
		float t = 0f;
		
		float easeDuration = COUNTER_GRACE_PERIOD;
		float runTimePerMeter = COUNTER_GRACE_PERIOD;
		float runDuration = runTimePerMeter * dist;
		
		ActorAnimControl.ActorAnimator.SetBool( "run_to_point", true );
		ActorAnimControl.ActorAnimator.ResetTrigger( "force_idle" );
		transform.LookAt( transform.position + dir );
		
		
		Vector3 startMove = transform.position;
		
		// With root-motion running the animation moves the actor; the loop ends when the remaining
		// distance is no more than the last root-motion step or the point falls behind the actor's
		// facing.
		if( ActorRootMotionControl.RunUsesRootMotion )
		{
			while( dist > ActorRootMotionControl.LastMotion && Vector3.Dot( delta, transform.forward ) > 0f )
			{
				yield return null;
				
				if( _actorState != ActorStates.MOVING )
				{
					break;
				}
				
				delta = worldPoint - transform.position;
				dist = delta.magnitude;
			}
		}
		else
		{
			while( t < runDuration )
			{
				if( _actorState != ActorStates.MOVING )
				{
					break;
				}
				
				float p = t / runDuration;
				transform.position = Vector3.Lerp( startMove, worldPoint, p );
				yield return null;
				t += Time.deltaTime;
			}
		}
		
		t = 0f;
		
		// force_idle is not fired while an ability is in use, so the ability's own animation is
		// not cut off.
		ActorAnimControl.ActorAnimator.SetBool( "run_to_point", false );
		if( _actorState != ActorStates.USING_ABILITY )
		{
			ActorAnimControl.ActorAnimator.SetTrigger( "force_idle" );
		}
		
		startMove = transform.position;
		Vector3 startLook = transform.position + transform.forward;
		
		while( t < easeDuration && _actorState == ActorStates.MOVING )
		{
			transform.position = Vector3.Lerp( startMove, worldPoint, t / easeDuration );
			transform.LookAt( Vector3.Lerp( startLook, StartLookPosition, t / easeDuration ) );
			yield return null;
			t += Time.deltaTime;
		}
		
		if( _actorState == ActorStates.MOVING )
		{
			transform.position = worldPoint;
		}
		
		ChangeState( ActorStates.IDLE );
		
		if( cb != null )
		{
			cb();
		}
	}
	
	/// <summary>
	/// Removing before adding keeps a listener from being subscribed twice.
	/// </summary>
	public void RegisterActorEventHandlers( IBattleActorListener l )
	{
		if( l == null )
		{
			return;
		}
		
		OnActorEvent -= l.OnActorEvent;
		OnActorEvent += l.OnActorEvent;
	}
	
	public void UnregisterActorEventHandlers( IBattleActorListener l )
	{
		if( l == null )
		{
			return;
		}
		
		OnActorEvent -= l.OnActorEvent;
	}
	
	/// <summary>
	/// These wrap their data in ActorEventArgs and post it; nothing else on the actor changes.
	/// </summary>
	public void ApplyProperty( OutputData outputInfo )
	{
		PostEvent( new ActorEventArgs( ActorEvents.PROPERTY_APPLIED ) { OutputInfo = outputInfo } );
	}
	
	public void OutputInfo( OutputData outputInfo )
	{
		PostEvent( new ActorEventArgs( ActorEvents.OUTPUT_INFO ) { OutputInfo = outputInfo } );
	}
	
	public void CalloutInfo( UI.CalloutController.CalloutInfo calloutInfo )
	{
		PostEvent( new ActorEventArgs( ActorEvents.CALLOUT_INFO ) { CalloutInfo = calloutInfo } );
	}
	
	public void CalloutInfo( string calloutText )
	{
		PostEvent( new ActorEventArgs( ActorEvents.CALLOUT_INFO ) { CalloutInfo = new UI.CalloutController.CalloutInfo() { CalloutText = calloutText } } );
	}
	
	/// <summary>
	/// Posts TARGETED only on an actual change, in either direction.
	/// </summary>
	public void Target( bool active )
	{
		if( active == Targeted )
		{
			return;
		}
		
		Targeted = active;
		PostEvent( ActorEvents.TARGETED );
	}
	
	/// <summary>
	/// The instigator's side decides the event: a different OwnerID gives ENEMY_INPUT, the same one
	/// gives FRIENDLY_INPUT, and v travels as IntAmount.
	/// </summary>
	public void ActorInteraction( ActorController instigator, int v )
	{
		if( instigator.OwnerID != OwnerID )
		{
			var args = new ActorEventArgs( ActorEvents.ENEMY_INPUT );
			args.IntAmount = v;
			PostEvent( args );
		}
		else
		{
			var args = new ActorEventArgs( ActorEvents.FRIENDLY_INPUT );
			args.IntAmount = v;
			PostEvent( args );
		}
		
	}
	
	/// <summary>
	/// Dead actors neither animate nor post ATTACK_MISSED.
	/// </summary>
	public void Miss( bool showCallout )
	{
		if( Dead )
		{
			return;
		}
		
		PlayAnimState( HIT_BLOCK_ID );
		ActorEventArgs args = new ActorEventArgs( ActorEvents.ATTACK_MISSED );
		PostEvent( args );
	}
	
	/// <summary>
	/// Writes health directly, bypassing shields, events and death.
	/// </summary>
	public void DebugSetHealth( int amount )
	{
		Health = amount;
		_debugHealthString = Health.ToString();
	}
	
	/// <summary>
	/// Applies a signed output. A positive OutputValue is healing and goes to Heal; zero or
	/// negative values are damage of that size, taken from Shield first and the rest from Health.
	/// </summary>
	public void Damage( OutputData outputInfo )
	{
		if( Dead || BattleManager.Instance == null || BattleManager.Instance.WaveComplete )
		{
			return;
		}
		
		int dmg = outputInfo.OutputValue;
		
		if( dmg > 0 )
		{
			Heal( outputInfo );
			return;
		}
		
		dmg = Mathf.Abs( dmg );
		
		// Example: Shield 30, Health 100, OutputValue -50 gives remShield 0, dmg 20, Health 80,
		// and DAMAGED carries 20. With Shield 60 instead, Shield drops to 10, dmg is 0 and the hit
		// is reported as BLOCKED.
		int remShield = Mathf.Clamp( Shield - dmg, 0, int.MaxValue );
		dmg = Mathf.Clamp( dmg - Shield, 0, int.MaxValue );
		int remDmg = Mathf.Clamp( ( Health - dmg ), 0, int.MaxValue );
		
		int prevHealth = Health;
		Shield = remShield;
		Health = remDmg;
		
		if( dmg > 0 )
		{
			// The event amount is the health actually lost, so damage beyond the remaining health
			// is not counted.
			ActorEventArgs args = new ActorEventArgs( ActorEvents.DAMAGED, Mathf.Clamp( prevHealth - remDmg, 0, MaxHealth ) )
			{
				OutputInfo = outputInfo
			};
			PostEvent( args );
		}
		else
		{
			// Fully absorbed hits post BLOCKED with the original, non-positive OutputValue.
			Block( outputInfo.OutputValue );
		}
		
		// A shield at zero is expired, which also zeroes MaxShield and posts SHIELD_REMOVED; this
		// also happens when no shield was present.
		if( Shield <= 0 )
		{
			ExpireShield();
		}
		
		if( Health <= 0 )
		{
			Kill();
		}
		
		// The hit reaction is skipped once the actor is Dead.
		if( !Dead )
		{
			PlayHitReaction( outputInfo.Controller.AttackForceType );
		}
	}
	
	/// <summary>
	/// Shifts the actor's place in the turn order by RibbonMovement and reports it as a knockback
	/// generic action with the sign reversed.
	/// </summary>
	public void ApplyTurnRibbonShift()
	{
		if( RibbonMovement == 0 )
		{
			return;
		}
		
		BattleManager.Instance.TurnManagerInstance.TemporaryShift( RibbonMovement, this );
		OutputManager.ActivateGenericAction( UniqueGameID, "knockback", GenericActionCount, -RibbonMovement, this, this );
	}
	
	public void Knockback()
	{
		PostEvent( new ActorEventArgs( ActorEvents.KNOCKED_BACK ) );
	}
	
	/// <summary>
	/// Removes the whole current TurnGauge value through UseGauge.
	/// </summary>
	public void ResetInitiative() {
		UseGauge( TurnGauge );
	}
	
	/// <summary>
	/// Adds stun counts up to a cap of 5 and remembers the source: Stun(3) at a StunCount of 4
	/// gives 5.
	/// </summary>
	public void Stun( int count, ActorController source )
	{
		LastStunnedBy = source;
		StunCount = Mathf.Clamp( StunCount + count, 0, 5 );
	}
	
	public void RemoveStunCount()
	{
		StunCount = Mathf.Clamp( StunCount - 1, 0, 5 );
	}
	
	public void InitiativeChanged()
	{
		PostEvent( new ActorEventArgs( ActorEvents.INITIATIVE_CHANGED ) );
	}
	
	/// <summary>
	/// No hit animation plays while the animator's any_ability_active flag is set, so a hit does
	/// not break the actor's own ability animation.
	/// </summary>
	public void PlayHitReaction( GameplayCommon.IntensityTypes intensity )
	{
		if( ActorAnimControl == null || ActorAnimControl.ActorAnimator.GetBool( "any_ability_active" ) )
		{
			return;
		}
		
		switch( intensity )
		{
		case GameplayCommon.IntensityTypes.HEAVY:
			PlayAnimState( HIT_HEAVY_ID );
			break;
		case GameplayCommon.IntensityTypes.LIGHT:
			PlayAnimState( HIT_LIGHT_ID );
			break;
		case GameplayCommon.IntensityTypes.NONE:
			break;
		}
	}
	
	public void Block( int amount )
	{
		if( Dead )
		{
			return;
		}
		
		if( ActorAnimControl != null && !ActorAnimControl.ActorAnimator.GetBool( "any_ability_active" ) )
		{
			PlayAnimState( HIT_BLOCK_ID );
		}
		
		ActorEventArgs args = new ActorEventArgs( ActorEvents.BLOCKED, amount );
		PostEvent( args );
	}
	
	public void ExpireShield()
	{
		Shield = 0;
		MaxShield = 0;
		PostEvent( ActorEvents.SHIELD_REMOVED );
	}
	
	/// <summary>
	/// Adds OutputValue and clamps the result to 0..MaxHealth; a negative value lowers health but
	/// never below zero and never kills. HEALED carries the requested amount, not the change:
	/// Health 90 of 100 healed by 30 becomes 100 but reports 30.
	/// </summary>
	public void Heal( OutputData outputInfo )
	{
		if( outputInfo.OutputValue == 0 || Dead )
		{
			return;
		}
		
		int amount = outputInfo.OutputValue;
		
		Health = Mathf.Clamp( Health + amount, 0, MaxHealth );
		
		_debugHealthString = Health.ToString();
		
		PostEvent( new ActorEventArgs( ActorEvents.HEALED, amount ) );
	}
	
	/// <summary>
	/// Replaces the shield value rather than adding to it; MaxShield is left as it is.
	/// </summary>
	public void AddShield( int amount )
	{
		Shield = amount;
	}
	
	public void AbilityHit()
	{
		PostEvent( new ActorEventArgs( ActorEvents.ABILITY_HIT ) );
	}
	
	/// <summary>
	/// Starts dying only once, since Dying blocks repeat calls. Properties are removed right away
	/// and again inside KillRoutine.
	/// </summary>
	public void Kill()
	{
		if( Dying || Dead )
		{
			return;
		}
		
		Dying = true;
		PropertiesControl.RemoveAllProperties();
		StartCoroutine( KillRoutine() );
	}
	
	/// <summary>
	/// Runs the death sequence in stages: wait for the active ability, mark Dead, close the turn,
	/// play the death animation, then fade and remove after DeathFadeOutTime. It returns at once
	/// when there is no BattleManager.
	/// </summary>
	public IEnumerator KillRoutine()
	{
		if( BattleManager.Instance == null )
		{
			yield break;
		}
		
		//But we do want to allow for abilities that are playing to decide if it is still apt to play the death animation
		while( CurrentTurn != null && CurrentTurn.ActorState == ActorStates.USING_ABILITY && CurrentTurn.CurrentAbilityUsed != null &&
		      CurrentTurn.CurrentAbilityUsed.InHitDict( this ) )
		{
			yield return null;
		}
		
		// If the PVP opponent has quit, the player's lead stops here and is never marked Dead.
		if( IsPC() && BattleManager.Instance.PVPOpponentHasQuit )
		{
			yield break;
		}
		
		//Then we sure up the state.
		ActorAnimControl.SetAnimatorSpeed( 1f );
		
		// Stops this actor's pending coroutines, such as turn-step waits and movement. This
		// routine has no later yield, and the DelayRoutine started below is new, so both still
		// run.
		StopAllCoroutines();
		
		Dead = true;
		
		// While restoring a saved game the actor is only marked Dead, with no turn end, events or
		// animation.
		if( BattleManager.LoadingPrevGameData )
		{
			yield break;
		}
		
		// FinishTurn acts only if this actor holds the current turn, so dying during another
		// actor's turn does not end it.
		FinishTurn();
		
		ChangeState( ActorStates.DYING );
		
		PostEvent( ActorEvents.KILLED );
		PlayAnimState( DEATH_ID );
		
		PropertiesControl.RemoveAllProperties();
		
		
		// Every actor except the player's lead may fade out; the player's lead stays in place with
		// AI switched off.
		if( OwnerID != "player" || PositionIndex != 0 )
		{
			if( ActorSpec.UseDeathFadeOut )
			{
				PlayEC( EC_DEATH );
			}
		}
		else
		{
			SetAI( false );
		}
		
		PlayingDeathOutro = true;
		
		// After DeathFadeOutTime the actor becomes DEAD and REMOVED is posted; fading actors then
		// sink by DeathFadeOutDist along SinkCurve and are removed from the factory.
		// PlayingDeathOutro ends on every path.
		StartCoroutine( DelayRoutine( ActorSpec.DeathFadeOutTime, () =>
		                             {
			ChangeState( ActorStates.DEAD );
			PostEvent( ActorEvents.REMOVED );
			
			if( OwnerID != "player" || PositionIndex != 0 )
			{
				if( ActorSpec.UseDeathFadeOut )
				{
					StartCoroutine( MoveRoutine( ActorSpec.DeathFadeOutMoveTime,
					                            transform.position, transform.position + Vector3.down * ActorSpec.DeathFadeOutDist, SinkCurve,
					                            () =>
					                            {
						PlayingDeathOutro = false;
						BattleManager.Instance.Factory.RemoveActor( this, false );
					} )
					                   );
				}
				else
				{
					PlayingDeathOutro = false;
				}
			}
			else
			{
				PlayingDeathOutro = false;
			}
		} ) );
	}
	
	/// <summary>
	/// Converts a target value into a delta against the current special and sends that as a generic
	/// action; setting the value it already has only posts SPECIAL_FILLED. Example: current 3,
	/// SetSpecial(7) sends +4.
	/// </summary>
	public void SetSpecial( int amount )
	{
		amount -= _currentSpecial;
		
		if( amount != 0 )
		{
			OutputManager.ActivateGenericAction( UniqueGameID, "special", GenericActionCount, amount, this, this );
		}
		
		PostEvent( ActorEvents.SPECIAL_FILLED );
	}
	
	/// <summary>
	/// Clamps the amount to 0..class maximum and sends it negated; SPECIAL_USED is posted even when
	/// the amount is 0.
	/// </summary>
	public void UseSpecial( int amount )
	{
		amount = Mathf.Clamp( amount, 0, _actorClass.GetMaxSpecial() );
		
		if( amount != 0 )
		{
			OutputManager.ActivateGenericAction( UniqueGameID, "special", GenericActionCount, -amount, this, this );
		}
		
		PostEvent( ActorEvents.SPECIAL_USED );
	}
	
	/// <summary>
	/// Hazards may change the amount first. Negative results are dropped by the clamp, and the
	/// amount sent is capped at the class maximum, not at the room that is left.
	/// </summary>
	public void FillSpecial( int amount )
	{
		amount = HazardManager.ProcessHazards( amount, this, GameplayCommon.HazardTypes.FILL_SPECIAL );
		
		if( BattleManager.Instance == null )
		{
			return;
		}
		
		int max = _actorClass.GetMaxSpecial();
		
		// Statistics count only what fits: with special 8, max 10 and a fill of 5,
		// total_special_gained grows by 2.
		if( OwnerID == "player" && PositionIndex == 0 )
		{
			if( amount > 0 )
			{
				int adjustedSpecial = Mathf.Clamp( _currentSpecial + amount, 0, max );
				int difference = adjustedSpecial - _currentSpecial;
				BattleManager.Instance.battleStats.total_special_gained += difference;
			}
		}
		
		amount = Mathf.Clamp( amount, 0, _actorClass.GetMaxSpecial() );
		
		if( amount != 0 )
		{
			OutputManager.ActivateGenericAction( UniqueGameID, "special", GenericActionCount, amount, this, this );
		}
		
		PostEvent( ActorEvents.SPECIAL_FILLED );
		
		// SPECIAL_MAX compares the field as it stands at this point, after the generic action was
		// sent.
		if( _currentSpecial >= _actorClass.GetMaxSpecial() )
		{
			PostEvent( ActorEvents.SPECIAL_MAX );
		}
	}
	
	/// <summary>
	/// Zero amounts send nothing; UseGauge sends its amount negated, FillGauge as given.
	/// </summary>
	public void UseGauge( int amount )
	{
		if( amount == 0 )
		{
			return;
		}
		
		OutputManager.ActivateGenericAction( UniqueGameID, "turn_gauge", GenericActionCount, -amount, this, this );
	}
	
	public void FillGauge( int amount )
	{
		if( amount == 0 )
		{
			return;
		}
		
		OutputManager.ActivateGenericAction( UniqueGameID, "turn_gauge", GenericActionCount, amount, this, this );
	}
	
	/// <summary>
	/// For the player's lead, statistics count only the mana actually available: mana 3 and a use
	/// of 5 give a difference of -3, adding 3 to total_mana_used. The amount sent is clamped to
	/// 0..MAX_MANA and negated.
	/// </summary>
	public void UseMana( int amount )
	{
		if( OwnerID == "player" && PositionIndex == 0 && amount > 0 )
		{
			int adjusted = Mathf.Clamp( _mana - amount, 0, MAX_MANA );
			int difference = adjusted - _mana;
			BattleManager.Instance.battleStats.total_mana_used -= difference;
		}
		
		amount = Mathf.Clamp( amount, 0, MAX_MANA );
		
		if( amount != 0 )
		{
			OutputManager.ActivateGenericAction( UniqueGameID, "mana", GenericActionCount, -amount, this, this );
		}
		
		PostEvent( ActorEvents.MANA_USED );
	}
	
	/// <summary>
	/// Hazards adjust the amount, which is then clamped to 0..MAX_MANA; MANA_FILLED carries the
	/// clamped amount even when it is 0.
	/// </summary>
	public void FillMana( int amount )
	{
		amount = HazardManager.ProcessHazards( amount, this, GameplayCommon.HazardTypes.FILL_MANA );
		
		amount = Mathf.Clamp( amount, 0, MAX_MANA );
		if( amount != 0 )
		{
			OutputManager.ActivateGenericAction( UniqueGameID, "mana", GenericActionCount, amount, this, this );
		}
		
		PostEvent( new ActorEventArgs( ActorEvents.MANA_FILLED, amount ) );
	}
	
	/// <summary>
	/// Like SetSpecial, sends the difference to the target value. MANA_FILLED carries that
	/// difference, which is negative when mana goes down.
	/// </summary>
	public void SetMana( int amount )
	{
		amount -= _mana;
		if( amount != 0 )
		{
			OutputManager.ActivateGenericAction( UniqueGameID, "mana", GenericActionCount, amount, this, this );
		}
		
		PostEvent( new ActorEventArgs( ActorEvents.MANA_FILLED, amount ) );
	}
	
	/// <summary>
	/// Invalid input still calls OnAbilityComplete, which restores WAIT and IDLE so the turn does
	/// not stall. A call while InAction returns without that callback.
	/// </summary>
	public void ActivateAbility( AbilityController.Config c, AbilityController a )
	{
		if( c == null || a == null || a.AbilityBase == null || a.AbilityBase.GetAbilityData() == null )
		{
			PrintDetailed( "Validation failed." );
			OnAbilityComplete();
			return;
		}
		
		StopPositionReset();
		
		if( InAction )
		{
			return;
		}
		
		// Playing an equipped PLAYER card during the player action cycles the hand: the card
		// leaves and the next one is drawn. Queued and reflex activations do not cycle cards.
		if( a.AbilityBase.GetAbilityData().ActivationType == GameplayCommon.ActivationTypes.PLAYER && _equippedAbilities.Contains( a ) && ActionPhase == ActionPhases.PLAYER_ACTIONS )
		{
			UnEquipAbility( a );
			EquipNextAbility();
		}
		
		InAction = true;
		ChangeState( ActorStates.USING_ABILITY );
		PostEvent( new ActorEventArgs( ActorEvents.ABILITY_STARTED, a ) );
		
		a.Activate( c );
		// LastTarget records whichever actor is selected at activation time.
		LastTarget = BattleManager.Instance.GetCurrentlyTargetedActor();
		
		// In PVP the action is sent with the ability ID and the opponent's active target, only
		// when that target ID is not negative.
		if( BattleManager.Instance.CanSendPVPActions( this ) )
		{
			var targetID = BattleManager.Instance.GetActiveTargetUniqueID( "opponent" );
			
			if( targetID >= 0 )
			{
				ClientManager.Instance.PVPService.SendAction( a.AbilityBase.Id, UniqueGameID, targetID );
			}
		}
		
		// _actionCount feeds TurnSkipped in FinishTurn.
		_actionCount++;
		_currentAbilityUsed = a;
	}
	
	public void StopPositionReset()
	{
		PrintDetailed( "StopPositionReset()" );
		_resettingPosition = false;
	}
	
	/// <summary>
	/// Matches by ability ID, so two controllers sharing an ID count as the same queued ability.
	/// </summary>
	public bool AbilityInQueue( string id )
	{
		foreach( AbilityQueueInfo info in _abilityQueue )
		{
			if( info == null || info.Ability == null || info.Ability.AbilityBase == null )
			{
				continue;
			}
			
			if( info.Ability.AbilityBase.Id == id )
			{
				return true;
			}
		}
		
		return false;
	}
	
	public AbilityController.Config GetAbilityConfig( string id )
	{
		return GetAbilityConfig( GetAbility( id ) );
	}
	
	/// <summary>
	/// Each config binds this actor and OnAbilityComplete as its completion callback, which is how
	/// every activation hands control back to the turn steps.
	/// </summary>
	public AbilityController.Config GetAbilityConfig( AbilityController a )
	{
		AbilityController.Config c = new AbilityController.Config( this, OnAbilityComplete );
		
		return c;
	}
	
	/// <summary>
	/// Unknown IDs resolve to null and are dropped by the overload below.
	/// </summary>
	public void AddAbilityToQueue( string id, bool addOnce = true, bool consumeTurn = false, bool consumeMana = false,
	                              bool consumeCooldown = false, ActorController targetOverride = null, bool canActivateSameTurn = true )
	{
		AddAbilityToQueue( GetAbility( id ), addOnce, consumeTurn, consumeMana, consumeCooldown, targetOverride, canActivateSameTurn );
	}
	
	
	/// <summary>
	/// With addOnce true, an ability whose ID is already queued is not added again. The consume
	/// flags are copied onto the config, and ConsumeTurn is also kept on the entry for
	/// CheckAbilityQueue.
	/// </summary>
	public void AddAbilityToQueue( AbilityController a, bool addOnce = true, bool consumeTurn = false, bool consumeMana = false,
	                              bool consumeCooldown = false, ActorController targetOverride = null, bool canActivateSameTurn = true )
	{
		if( a == null || BattleManager.Instance == null )
		{
			return;
		}
		
		if( addOnce && AbilityInQueue( a.AbilityBase.Id ) )
		{
			return;
		}
		
		AbilityController.Config c = GetAbilityConfig( a );
		
		c.TargetOverride = targetOverride;
		
		AbilityQueueInfo info = new AbilityQueueInfo( a, c );
		
		info.ConsumeTurn = consumeTurn;
		info.CanActivateSameTurn = canActivateSameTurn;
		info.TurnCreated = BattleManager.Instance.TurnCount;
		
		c.ConsumeTurn = consumeTurn;
		c.ConsumeMana = consumeMana;
		c.ConsumeCooldown = consumeCooldown;
		
		_abilityQueue.Enqueue( info );
		
		PostEvent( new ActorEventArgs( ActorEvents.ABILITY_QUEUED, a ) );
	}
	
	/// <summary>
	/// While a saved game is being restored nothing plays, and onComplete fires at once with a null
	/// actor and state.
	/// </summary>
	public void PlayAnimState( string state, string move = "", Action<ActorController, string> onComplete = null )
	{
		if( BattleManager.LoadingPrevGameData )
		{
			if( onComplete != null )
			{
				onComplete( null, null );
			}
			
			return;
		}
		
		StartCoroutine( PlayAnimStateRoutine( state, move, onComplete ) );
	}
	
	/// <summary>
	/// Never yields a frame, so it runs to its end as soon as it starts; the completion callback
	/// fires when ActorAnimControl reports the state done.
	/// </summary>
	public IEnumerator PlayAnimStateRoutine( string state, string move = "", Action<ActorController, string> onComplete = null )
	{
		if( ActorAnimControl == null )
		{
			yield break;
		}
		
		if( ActorAnimControl.ActorAnimator == null )
		{
			
			yield break;
		}
		
		ActorAnimControl.Play( state, move, ( s ) =>
		                      {
			
			if( onComplete != null )
			{
				onComplete( this, s );
			}
		} );
	}
	
	public void OnCritted()
	{
		PostEvent( ActorEvents.CRITTED );
	}
	
	/// <summary>
	/// Puts a restored actor into IDLE and WAIT; no events are posted while LoadingPrevGameData is
	/// set.
	/// </summary>
	public void ApplyPrevGameState()
	{
		ChangeState( ActorStates.IDLE );
		ChangePhase( ActionPhases.WAIT );
	}
	
	/// <summary>
	/// Only a dead actor revives, and health refill is optional. The actor rises from
	/// DeathFadeOutDist below its start point over DeathFadeInMoveTime, is placed exactly, flagged
	/// alive and set IDLE, and REVIVE is posted before onReady runs.
	/// </summary>
	public void Revive( Action onReady = null, bool refillHealth = true )
	{
		if( BattleManager.Instance == null || !Dead )
		{
			return;
		}
		
		if( refillHealth )
		{
			Health = MaxHealth;
		}
		
		GameObject pos = BattleManager.Instance.GetObjectStartPosition( OwnerID, PositionIndex );
		
		if( pos == null )
		{
			return;
		}
		
		
		ActorAnimControl.ActorAnimator.SetBool( DEATH_ID, false );
		PlayAnimState( REVIVE_ID );
		PlayEC( EC_REVIVE );
		
		StartCoroutine( MoveRoutine( ActorSpec.DeathFadeInMoveTime,
		                            pos.transform.position + ( Vector3.down * ActorSpec.DeathFadeOutDist ), pos.transform.position,
		                            SinkCurve,
		                            () =>
		                            {
			if( pos != null && gameObject != null )
			{
				gameObject.transform.position = pos.transform.position;
			}
			
			Dead = false;
			Dying = false;
			ChangeState( ActorStates.IDLE );
			PostEvent( ActorEvents.REVIVE );
			
			if( onReady != null )
			{
				onReady.Invoke();
			}
		}
		                           ) );
	}
	
	/// <summary>
	/// Runs 100 units (DEBUG_WINDOW_WIDTH) forward along the start position's facing.
	/// </summary>
	public void RunToNextFight()
	{
		if( BattleManager.Instance == null )
		{
			return;
		}
		
		ChangeState( ActorStates.IDLE );
		
		GameObject start = BattleManager.Instance.GetObjectStartPosition( OwnerID, PositionIndex );
		
		if( start == null )
		{
			return;
		}
		
		this.RunToPoint( transform.position + ( start.transform.forward * DEBUG_WINDOW_WIDTH ) );
	}
	
	/// <summary>
	/// Places the actor at its spawn point if it normally runs in, otherwise straight at its start
	/// point, and forces the idle animation.
	/// </summary>
	public void ResetToBattleStartState()
	{
		if( BattleManager.Instance == null )
		{
			return;
		}
		
		GameObject pos = BattleManager.Instance.GetObjectStartPosition( OwnerID, PositionIndex );
		GameObject spos = BattleManager.Instance.GetObjectSpawnPosition( OwnerID, PositionIndex );
		
		if( pos == null || spos == null )
		{
			return;
		}
		
		if( ActorSpec.RunToStartingPosition )
		{
			this.transform.position = spos.transform.position;
		}
		else
		{
			this.transform.position = pos.transform.position;
		}
		
		
		
		ActorAnimControl.ActorAnimator.SetBool( "run_to_point", false );
		if( _actorState != ActorStates.USING_ABILITY )
		{
			ActorAnimControl.ActorAnimator.SetTrigger( "force_idle" );
		}
		ChangeState( ActorStates.IDLE );
	}
	
	/// <summary>
	/// Looks for an effect named id plus underscore plus the model's UniqueMoveID and falls back to
	/// id_default; the effect plays once. Example: ec_death on a model with move ID m1 tries
	/// ec_death_m1 first.
	/// </summary>
	private void PlayEC( string id )
	{
		string ec = id + "_" + ActorAnimControl.UniqueMoveID;
		
		if( !FXManager.Instance.DoesFXExist( ec ) )
		{
			ec = id + "_default";
		}
		
		FX fx = FXManager.Instance.LoadFX( ec, gameObject, BELNEZA.AssetManager.AssetStorage.TEMPORARY );
		
		if( fx != null )
		{
			fx.loop = false;
			fx.Play();
		}
	}
	
	/// <summary>
	/// Asks the AI for an ability and a target. Returns false only when no ability is found; true
	/// means the action has been scheduled, not that it has run.
	/// </summary>
	private bool RunAIAbilitySelection( float activateDelay = 0f )
	{
		if( !string.IsNullOrEmpty( DebugForceAbility ) )
		{
			ActivateAbility( new AbilityController.Config( this, OnAbilityComplete ), GetAbility( DebugForceAbility ) );
			return true;
		}
		
		var inter = new AIActorInterest( this );
		
		var task = AIManager.Instance.StartTask<AIGetAbilityTask>( inter ) as AIAbilityTaskResult;
		
		var ai = task.GetClosestInterest<AIAbilityInterest>( 100 );
		
		AbilityController a = ai.Ability;
		
		if( a == null )
		{
			return false;
		}
		
		ActorController actionTarget = null;
		
		// Companion attacks use the fixed target from GetCompanionTargetOverride; other cases, or
		// a missing override, ask the AI target task.
		if( IsCompanion() && a.AbilityBase.GetAbilityData().AbilityType == GameplayCommon.AbilityTypes.ATTACK )
		{
			actionTarget = GetCompanionTargetOverride();
		}
		
		if( actionTarget == null )
		{
			var task2 = AIManager.Instance.StartTask<AIGetTargetTask>( new AIAbilityInterest( a ) ) as AITargetTaskResult;
			
			var ai2 = task2.GetClosestInterest<AIActorInterest>( 100 );
			
			if( ai2 != null )
			{
				actionTarget = ai2.Actor;
			}
		}
		
		
		
		// For the player's lead the choice goes through the HUD: once the card is ready, the
		// target and the card are selected there, so the normal card path handles the activation.
		if( IsPC() )
		{
			StartCoroutine( HUDAbilityReadyRoutine( a, () =>
			                                       {
				if( BattleManager.Instance.BattleHud != null && BattleManager.Instance != null )
				{
					BattleManager.Instance.SelectNewTarget( actionTarget, false );
					BattleManager.Instance.BattleHud.SelectCard( a, true );
				}
			} ) );
		}
		else
		{
			
			Action selectTarg = () =>
			{
				if( BattleManager.Instance == null )
				{
					return;
				}
				
				BattleManager.Instance.SelectNewTarget( actionTarget, false );
			};
			
			Action act = () =>
			{
				selectTarg();
				AbilityController.Config c = new AbilityController.Config( this, OnAbilityComplete );
				ActivateAbility( c, a );
			};
			
			// Against the player, the target is shown at half the delay and the ability fires at
			// the full delay: with 2 seconds, the target at 1 and the ability at 2.
			if( activateDelay > float.Epsilon )
			{
				if( actionTarget != null && actionTarget.OwnerID == "player" )
				{
					GameplayUtility.Delay( this, activateDelay * 0.5f, selectTarg );
				}
				
				GameplayUtility.Delay( this, activateDelay, act );
			}
			else
			{
				act();
			}
		}
		
		
		return true;
	}
	
	/// <summary>
	/// Waits until the HUD reports its abilities clickable. If BattleManager or the HUD is missing,
	/// or the actor is not the player's lead, it calls back without waiting.
	/// </summary>
	private IEnumerator HUDAbilitiesReadyRoutine( Action callback )
	{
		if( BattleManager.Instance == null || BattleManager.Instance.BattleHud == null || !IsPC() )
		{
			if( callback != null )
			{
				callback();
			}
			
			yield break;
		}
		
		while( !BattleManager.Instance.BattleHud.AreAbilitiesReadyToClick() )
		{
			yield return null;
			
			if( BattleManager.Instance == null || BattleManager.Instance.BattleHud == null )
			{
				if( callback != null )
				{
					callback();
				}
				
				yield break;
			}
		}
		
		if( callback != null )
		{
			callback();
		}
	}
	
	/// <summary>
	/// Same wait for a single ability's card; a null ability calls back at once.
	/// </summary>
	private IEnumerator HUDAbilityReadyRoutine( AbilityController ability, Action callback )
	{
		if( BattleManager.Instance == null || BattleManager.Instance.BattleHud == null || !IsPC() || ability == null )
		{
			if( callback != null )
			{
				callback();
			}
			
			yield break;
		}
		
		while( !BattleManager.Instance.BattleHud.IsAbilityReady( ability ) )
		{
			yield return null;
			
			if( BattleManager.Instance == null || BattleManager.Instance.BattleHud == null )
			{
				if( callback != null )
				{
					callback();
				}
				
				yield break;
			}
		}
		
		if( callback != null )
		{
			callback();
		}
	}
	
	/// <summary>
	/// Each stat is the class growth between its base and max at the character's level, plus the
	/// equipped gem bonus. Companion rarity feeds the growth only for companions found in gamedata;
	/// everyone else passes -1. The Initial values keep this starting point, and health starts
	/// full.
	/// </summary>
	private void LoadStats()
	{
		StatData sData = CharacterBase.GetStatData();
		int characterLevel = (int)CharacterBase.Level;
		int companionRarity = -1;
		
		if( CharacterBase.GetCharacterData() != null && CharacterBase.GetCharacterData().ClassType == GameplayCommon.ClassTypes.COMPANION )
		{
			if( BELNEZA.Client.GamedataManager.Instance != null && BELNEZA.Client.GamedataManager.Instance.Gamedata != null )
			{
				var cdata = BELNEZA.Client.GamedataManager.Instance.Gamedata.Companions.FindByPK( CharacterBase.ID );
				
				if( cdata != null )
				{
					companionRarity = cdata.Rarity;
				}
			}
		}
		
		List<GemData> equippedGems = CharacterBase.GetEquippedGems();
		
		Initiative      = GameplayUtility.CalculateActorStatGrowth( CharacterBase.GetCharacterData().ClassType, sData.InitiativeBase.GetValue(), sData.InitiativeMax.GetValue(), characterLevel, companionRarity )
			+ CharacterBase.GetGemValueByStatDataType( StatDataType.Initiative, equippedGems );
		MaxHealth       = GameplayUtility.CalculateActorStatGrowth( CharacterBase.GetCharacterData().ClassType, sData.HealthBase.GetValue(), sData.HealthMax.GetValue(), characterLevel, companionRarity )
			+ CharacterBase.GetGemValueByStatDataType( StatDataType.Health, equippedGems );
		Strength        = GameplayUtility.CalculateActorStatGrowth( CharacterBase.GetCharacterData().ClassType, sData.StrengthBase.GetValue(), sData.StrengthMax.GetValue(), characterLevel, companionRarity )
			+ CharacterBase.GetGemValueByStatDataType( StatDataType.Strength, equippedGems );
		Defense         = GameplayUtility.CalculateActorStatGrowth( CharacterBase.GetCharacterData().ClassType, sData.DefenseBase.GetValue(), sData.DefenseMax.GetValue(), characterLevel, companionRarity )
			+ CharacterBase.GetGemValueByStatDataType( StatDataType.Defense, equippedGems );
		Evasion         = GameplayUtility.CalculateActorStatGrowth( CharacterBase.GetCharacterData().ClassType, sData.EvasionBase.GetValue(), sData.EvasionMax.GetValue(), characterLevel, companionRarity )
			+ CharacterBase.GetGemValueByStatDataType( StatDataType.Evasion, equippedGems );
		Luck            = GameplayUtility.CalculateActorStatGrowth( CharacterBase.GetCharacterData().ClassType, sData.LuckBase.GetValue(), sData.LuckMax.GetValue(), characterLevel, companionRarity )
			+ CharacterBase.GetGemValueByStatDataType( StatDataType.Luck, equippedGems );
		
		InitialInitiative   = Initiative.GetValue();
		InitialStrength     = Strength.GetValue();
		InitialDefense      = Defense.GetValue();
		InitialEvasion      = Evasion.GetValue();
		InitialLuck         = Luck.GetValue();
		
		Health              = MaxHealth.GetValue();
		_debugHealthString  = Health.ToString();
	}
	
	/// <summary>
	/// Toggles every FootBlob under the actor.
	/// </summary>
	private void SetShadows( bool active )
	{
		FootBlob[] shadows = gameObject.GetComponentsInChildren<FootBlob>();
		
		for( int i = 0; i < shadows.Length; i++ )
		{
			shadows[ i ].enabled = active;
		}
	}
	
	private void PostEvent( ActorEvents e )
	{
		PostEvent( new ActorEventArgs( e ) );
	}
	
	/// <summary>
	/// Nothing is posted or recorded while a saved game is restored. Otherwise the args are stamped
	/// with this actor and the current phase, TURN_READY starts a fresh history, and the static
	/// listeners run before this actor's own.
	/// </summary>
	private void PostEvent( ActorEventArgs args )
	{
		if( BattleManager.LoadingPrevGameData )
		{
			return;
		}
		
		args.Source = this;
		args.Phase = _actionPhase;
		
		if( args.ActorEvent == ActorEvents.TURN_READY )
		{
			_prevEventsLastTurn.Clear();
		}
		
		_prevEventsLastTurn.Add( args );
		
		if( ActorController.OnAnyActorEvent != null )
		{
			ActorController.OnAnyActorEvent( this, args );
		}
		
		if( OnActorEvent != null )
		{
			OnActorEvent( this, args );
		}
	}
	
	/// <summary>
	/// A zero delay calls back in the same frame. Otherwise time builds up by deltaTime and the
	/// callback runs on the frame after it reaches the delay, so 0.5 seconds at 60 frames per
	/// second takes about 30 frames.
	/// </summary>
	private IEnumerator DelayRoutine( float delay, Action onComplete )
	{
		if( delay == 0f )
		{
			if( onComplete != null )
			{
				onComplete();
			}
			yield break;
		}
		
		float t = 0f;
		while( t < delay )
		{
			t += Time.deltaTime;
			yield return null;
		}
		
		if( onComplete != null )
		{
			onComplete();
		}
	}
	
	/// <summary>
	/// Instantiates the character prefab under ModelContainer with a zeroed local transform and
	/// caches its renderers, collider, animation control and prop controller. A missing prefab
	/// leaves all of these unset. The collider's object gets a kinematic, gravity-free Rigidbody.
	/// </summary>
	private void CreateModel()
	{
		var prefab = GameplayUtility.LoadCharacterModel( _data, BattleManager.ForcedEvo );
		
		if( prefab == null )
		{
			return;
		}
		
		CharacterObj = Instantiate( prefab, transform.position, Quaternion.identity );
		CharacterObj.transform.parent = ModelContainer.transform;
		CharacterObj.transform.localPosition = Vector3.zero;
		CharacterObj.transform.localRotation = Quaternion.Euler( Vector3.zero );
		CharacterObj.transform.localScale = Vector3.one;
		CharacterObj.name = prefab.name;
		
		_meshRenderer           = CharacterObj.GetComponentInChildren<Renderer>();
		ActorCollider           = CharacterObj.GetComponentInChildren<CapsuleCollider>();
		ActorAnimControl        = CharacterObj.GetComponent<ActorAnimationControl>();
		_allRenderers           = CharacterObj.GetComponentsInChildren<Renderer>();
		_propController         = CharacterObj.GetComponent<FXPropController>();
		
		CleanActor();
		
		var allRends = CharacterObj.GetComponentsInChildren<Renderer>();
		
		Rigidbody rb = ActorCollider.GetComponent<Rigidbody>();
		if( rb == null )
		{
			rb = ActorCollider.gameObject.AddComponent<Rigidbody>();
		}
		
		rb.isKinematic = true;
		rb.useGravity = false;
		
		int missingMOMs = 0;
		// Shadows and reflection probes are switched off on every renderer. An existing
		// MaterialOverrideMixer is destroyed, but Unity's Destroy takes effect at the end of the
		// frame, so the later GetComponent checks in this pass still find it; renderers without
		// one get a new mixer unless they hold a ParticleSystem or FootBlob.
		for( int i = 0; i < allRends.Length; i++ )
		{
			allRends[ i ].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			allRends[ i ].receiveShadows = false;
			allRends[ i ].reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
			
			if( allRends[ i ].GetComponent<MaterialOverrideMixer>() != null )
			{
				Destroy( allRends[ i ].GetComponent<MaterialOverrideMixer>() );
				missingMOMs++;
			}
			
			if( allRends[ i ].GetComponent<ParticleSystem>() != null || allRends[ i ].GetComponent<FootBlob>() != null )
			{
				if( allRends[ i ].GetComponent<MaterialOverrideMixer>() != null )
				{
					Destroy( allRends[ i ].GetComponent<MaterialOverrideMixer>() );
				}
			}
			else
			{
				if( allRends[ i ].GetComponent<MaterialOverrideMixer>() == null )
				{
					allRends[ i ].gameObject.AddComponent<MaterialOverrideMixer>();
				}
			}
		}
	}
	
	/// <summary>
	/// Remove all mesh colliders and foot blob colliders from the model
	/// </summary>
	public void CleanActor()
	{
		// Needs CreateModel to have set _meshRenderer and CharacterObj. Mesh colliders are
		// searched only in the model, but FootBlob colliders across the whole actor.
		_meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		_meshRenderer.receiveShadows = false;
		_meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
		
		MeshCollider[] allMeshColliders = CharacterObj.GetComponentsInChildren<MeshCollider>();
		for( int i = 0; i < allMeshColliders.Length; i++ )
		{
			Destroy( allMeshColliders[ i ] );
		}
		
		FootBlob[] blobs = gameObject.GetComponentsInChildren<FootBlob>();
		
		for( int i = 0; i < blobs.Length; i++ )
		{
			Collider c = blobs[ i ].gameObject.GetComponent<Collider>();
			
			if( c == null )
			{
				continue;
			}
			
			Destroy( c );
		}
	}
	
	/// <summary>
	/// Places the actor at start + (end - start) * moveCurve(timer / duration) each frame. The last
	/// frame evaluates the curve below 1, so the exact end point is reached only if moveComplete
	/// sets it, as Revive's callback does.
	/// </summary>
	private IEnumerator MoveRoutine( float duration, Vector3 start, Vector3 end, AnimationCurve moveCurve,
	                                Action moveComplete = null )
	{
		float timer = 0f;
		while( timer < duration )
		{
			float p = timer / duration;
			float v = moveCurve.Evaluate( p );
			Vector3 delta = end - start;
			Vector3 pos = start + ( delta * v );
			transform.position = pos;
			yield return null;
			timer += Time.deltaTime;
		}
		
		if( moveComplete != null )
		{
			moveComplete();
		}
	}
	
	/// <summary>
	/// Posts PHASE_CHANGE only on an actual change; the event's Phase is the new one, since
	/// PostEvent reads it after assignment.
	/// </summary>
	private void ChangePhase( ActionPhases phase )
	{
		if( _actionPhase == phase )
		{
			return;
		}
		
		_actionPhase = phase;
		
		PostEvent( ActorEvents.PHASE_CHANGE );
	}
	
	/// <summary>
	/// Posts STATE_CHANGE only on an actual change.
	/// </summary>
	private void ChangeState( ActorStates state )
	{
		if( _actorState == state )
		{
			return;
		}
		
		_actorState = state;
		
		PostEvent( ActorEvents.STATE_CHANGE );
	}
	
	/// <summary>
	/// Exposes every ability, nulls included, as conditional children.
	/// </summary>
	public List<IConditional> GetChildren()
	{
		List<IConditional> cond = new List<IConditional>();
		
		for( int i = 0; i < AbilityControllers.Count; i++ )
		{
			cond.Add( AbilityControllers[ i ] );
		}
		
		return cond;
	}
	
	/// <summary>
	/// This actor reports no targets of its own.
	/// </summary>
	public List<IConditional> GetTargets()
	{
		return new List<IConditional>();
	}
	
	public List<IConditional> GetLastImmediateTargets()
	{
		return new List<IConditional>();
	}
	
	/// <summary>
	/// Only PROPERTY keys are answered, by asking PropertiesControl whether it contains the value.
	/// </summary>
	public bool HasState( GameplayCommon.CoreStateKeys key, string value )
	{
		if( key == GameplayCommon.CoreStateKeys.PROPERTY )
		{
			return PropertiesControl.Contains( value );
		}
		else
		{
			return false;
		}
	}
	
	public IConditional GetContainer()
	{
		if( Parent != null )
		{
			return Parent.GetContainer();
		}
		
		return this;
	}
	
	/// <summary>
	/// Fills only the wrapper field that matches the comparison type. FLOAT and INT both read
	/// ActorAttributeMappings; ENUM parses variableID as an EnumTypes name, and Enum.Parse throws
	/// on a name it does not know.
	/// </summary>
	public ComparisonTypeWrapper GetVariable( ComparisonTypes comparisonType, string variableID )
	{
		ComparisonTypeWrapper wrapper = new ComparisonTypeWrapper();
		
		wrapper.ComparisonType = comparisonType;
		
		switch( comparisonType )
		{
		case ComparisonTypes.BOOL:
			wrapper.B = GetBoolVariable( variableID );
			break;
		case ComparisonTypes.FLOAT:
			wrapper.F = ActorAttributeMappings.GetAttributeByID( this, variableID, false );
			break;
		case ComparisonTypes.PERCENTAGE:
			wrapper.F = GetPercentVariable( variableID );
			break;
		case ComparisonTypes.LIST:
			wrapper.L = GetStringListVariable( variableID );
			break;
		case ComparisonTypes.STRING:
			wrapper.S = GetStringVariable( variableID );
			break;
		case ComparisonTypes.INT:
			wrapper.I = ActorAttributeMappings.GetAttributeByID( this, variableID, false );
			break;
		case ComparisonTypes.ENUM:
			EnumTypes type = (EnumTypes)Enum.Parse( typeof( EnumTypes ), variableID );
			wrapper.S = GetEnumVariable( type );
			break;
		default:
			break;
		}
		
		return wrapper;
	}
	
	/// <summary>
	/// A bool variable names a property family and is true while any property of that family is
	/// active.
	/// </summary>
	private bool GetBoolVariable( string variable )
	{
		return PropertiesControl.CountByFamily( variable ) > 0;
	}
	
	/// <summary>
	/// hp is health over max health, rounded to three places after adding float.Epsilon: 50 of 200
	/// gives 0.25. Any other name gives 0.
	/// </summary>
	private float GetPercentVariable( string variable )
	{
		switch( variable )
		{
		case "hp":
			float p = (float)ActorAttributeMappings.GetAttributeByID( this, "hp", false ) / (float)ActorAttributeMappings.GetAttributeByID( this, "mxhp", false );
			
			p = GameplayUtility.RoundToDecimalPlaces( p + float.Epsilon, 3 ); //Float rounding issues make it so that 100% can be 99.999999?
			
			return p;
		default:
			return 0f;
		}
	}
	
	/// <summary>
	/// prev_events lists lower-cased event names since the last TURN_READY; the other names come
	/// from PropertiesControl, and unknown names give an empty list.
	/// </summary>
	private List<string> GetStringListVariable( string variable )
	{
		switch( variable )
		{
		case "prev_events":
			List<string> lastEvents = new List<string>();
			
			for( int i = 0; i < _prevEventsLastTurn.Count; i++ )
			{
				lastEvents.Add( _prevEventsLastTurn[ i ].ActorEvent.ToString().ToLower() );
			}
			
			return lastEvents;
		case "active_property_families":
			return PropertiesControl.GetActiveFamilies();
		case "active_property_ids":
			return PropertiesControl.GetActiveIDs();
		case "removed_last_turn_property_ids":
			return PropertiesControl.PropertiesRemovedLastTurn;
		default:
			break;
		}
		
		return new List<string>();
	}
	
	/// <summary>
	/// Unknown names give string.Empty.
	/// </summary>
	private string GetStringVariable( string variable )
	{
		switch( variable )
		{
		case "id":
			return _data.ID;
		case "owner":
			return OwnerID;
		case "last_emote":
			return LastEmoteSent;
		default:
			break;
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Only AFFINITY_TYPE and CLASS_TYPE return a value; every other type gives string.Empty.
	/// </summary>
	private string GetEnumVariable( EnumTypes variable )
	{
		switch( variable )
		{
		case EnumTypes.ACTIVATION_TYPE:
			break;
		case EnumTypes.AFFINITY_TYPE:
			return CharacterBase.GetCharacterData().AffinityType.ToString();
			
		case EnumTypes.CLASS_TYPE:
			return CharacterBase.GetCharacterData().ClassType.ToString();
		case EnumTypes.ELEMENT_TYPE:
			break;
		case EnumTypes.FACTION_TYPE:
			break;
		case EnumTypes.OUTPUT_TYPE:
			break;
		case EnumTypes.PROPERTY_TYPE:
			break;
		case EnumTypes.RANGE_TYPE:
			break;
		case EnumTypes.TARGET_TYPE:
			break;
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Only the four movement events are handled; they keep the counters StartTurn waits on.
	/// </summary>
	public void OnAbilityEvent( AbilityController.AbilityEventArgs args )
	{
		if( args == null )
		{
			return;
		}
		
		switch( args.EventType )
		{
		case AbilityController.AbilityEvents.MOVE_TO_ORIGIN_START:
			OnAbilityMoveToOriginStart();
			break;
		case AbilityController.AbilityEvents.MOVE_TO_ORIGIN_END:
			OnAbilityMoveToOriginEnd();
			break;
		case AbilityController.AbilityEvents.MOVE_TO_TARGET_START:
			OnAbilityMoveToTargetStart();
			break;
		case AbilityController.AbilityEvents.MOVE_TO_TARGET_END:
			OnAbilityMoveToTargetEnd();
			break;
		}
	}
	
	/// <summary>
	/// Counters are clamped at zero, so an end without a matching start cannot push them negative.
	/// </summary>
	public void OnAbilityMoveToOriginStart()
	{
		AbilityMovingToOriginCount = Mathf.Clamp( AbilityMovingToOriginCount + 1, 0, int.MaxValue );
	}
	
	/// <summary>
	/// IsMoving turns false when the return to origin ends and true when a move toward a target
	/// starts.
	/// </summary>
	public void OnAbilityMoveToOriginEnd()
	{
		IsMoving = false;
		AbilityMovingToOriginCount = Mathf.Clamp( AbilityMovingToOriginCount - 1, 0, int.MaxValue );
	}
	
	public void OnAbilityMoveToTargetStart()
	{
		IsMoving = true;
		AbilityMovingToTargetCount = Mathf.Clamp( AbilityMovingToTargetCount + 1, 0, int.MaxValue );
	}
	
	public void OnAbilityMoveToTargetEnd()
	{
		AbilityMovingToTargetCount = Mathf.Clamp( AbilityMovingToTargetCount - 1, 0, int.MaxValue );
	}
	
	public void OnAbilityComplete()
	{
		OnAbilityComplete( null, false );
	}
	
	/// <summary>
	/// Completion point for every activation: clears InAction and restores IDLE and WAIT, which
	/// releases the current turn step's wait, then posts ATTACK_COMPLETED and ABILITY_COMPLETED.
	/// The parameterless overload passes a null ability.
	/// </summary>
	public void OnAbilityComplete( AbilityController a, bool success )
	{
		InAction = false;
		ChangeState( ActorStates.IDLE );
		ChangePhase( ActionPhases.WAIT );
		PostEvent( ActorEvents.ATTACK_COMPLETED );
		PostEvent( new ActorEventArgs( ActorEvents.ABILITY_COMPLETED, a ) );
	}
	
	private void OnPropertyAdded( PropertyData d )
	{
		PostEvent( ActorEvents.PROPERTY_ADDED );
	}
	
	private void OnPropertyRemoved( PropertyData d )
	{
		PostEvent( ActorEvents.PROPERTY_REMOVED );
	}
	
	/// <summary>
	/// Returns the phase to WAIT after status properties, letting the wait in RunTurnStatusCheck
	/// pass.
	/// </summary>
	public void OnPropertyRecurComplete()
	{
		ChangePhase( ActionPhases.WAIT );
	}
	
	/// <summary>
	/// Sums the costs of PLAYER and INNATE abilities that cost more than current mana. Mana 3 with
	/// costs 2, 4 and 5 gives 9.
	/// </summary>
	public int GetUnusableAbilityMana()
	{
		int cost = 0;
		for( int i = 0; i < AbilityControllers.Count; i++ )
		{
			AbilityController ab = AbilityControllers[ i ];
			AbilityData data = ab.AbilityBase.GetAbilityData();
			
			if( data.ActivationType != GameplayCommon.ActivationTypes.PLAYER && data.ActivationType != GameplayCommon.ActivationTypes.INNATE )
			{
				continue;
			}
			
			if( data.ManaCost <= CurrentMana )
			{
				continue;
			}
			
			cost += ab.AbilityBase.GetAbilityData().ManaCost;
		}
		
		return cost;
	}
	
	/// <summary>
	/// Sums the costs of every PLAYER and INNATE ability, whatever the current mana.
	/// </summary>
	public int GetAggregateAbilityMana()
	{
		int cost = 0;
		for( int i = 0; i < AbilityControllers.Count; i++ )
		{
			AbilityController ab = AbilityControllers[ i ];
			AbilityData data = ab.AbilityBase.GetAbilityData();
			
			if( data.ActivationType != GameplayCommon.ActivationTypes.PLAYER && data.ActivationType != GameplayCommon.ActivationTypes.INNATE )
			{
				continue;
			}
			
			cost += ab.AbilityBase.GetAbilityData().ManaCost;
		}
		
		return cost;
	}
	
	public override string ToString()
	{
		if( _data == null )
		{
			return "[ActorController]";
		}
		
		return string.Format( "[ID={0}, PI={1}, UID={2}, Owner={3}]", _data.ID, PositionIndex, UniqueGameID, OwnerID );
	}

	/// <summary>
	/// Companions cross-target: position 1 aims at the opposing position 2, position 2 at the
	/// opposing position 1, and either falls back to the opposing lead when that slot is empty.
	/// </summary>
	public ActorController GetCompanionTargetOverride()
	{
		ActorController targ = null;
		
		if( PositionIndex == 1 )
		{
			targ = BattleManager.Instance.Factory.GetActorByOwnerAndPosition( GameplayUtility.GetInverseOwner( OwnerID ), 2 );
		}
		
		if( PositionIndex == 2 )
		{
			targ = BattleManager.Instance.Factory.GetActorByOwnerAndPosition( GameplayUtility.GetInverseOwner( OwnerID ), 1 );
		}
		
		if( targ == null )
		{
			targ = BattleManager.Instance.Factory.GetActorByOwnerAndPosition( GameplayUtility.GetInverseOwner( OwnerID ), 0 );
		}
		
		return targ;
	}
	
	/// <summary>
	/// Any non-zero position counts, on either side.
	/// </summary>
	public bool IsCompanion()
	{
		return PositionIndex != 0;
	}
	
	public bool IsPC()
	{
		return OwnerID == "player" && PositionIndex == 0;
	}
	
	public bool IsEnemyPC()
	{
		return OwnerID == "opponent" && PositionIndex == 0;
	}
	
	
	/// <summary>
	/// Normalises the source-to-target vector and classifies it as left or right of forward.
	/// </summary>
	public int AngleDir( Vector3 source, Vector3 target, Vector3 forward, Vector3 up )
	{
		Vector3 tp = target - source;
		Vector3 dir = tp/tp.magnitude;
		return AngleDir( forward, dir, up );
	}
	
	/// <summary>
	/// The sign of cross(forward, target) along up picks the side; in Unity's left-handed axes a
	/// target to the right gives a positive value. A target straight ahead or behind gives 0 and
	/// counts as right.
	/// </summary>
	public int AngleDir( Vector3 fwd, Vector3 targetDir, Vector3 up )
	{
		Vector3 right = Vector3.Cross( fwd, targetDir );
		float dir = Vector3.Dot( right, up );
		
		if( dir < 0f )
		{
			return -1; //left
			
		}
		else
		{
			return 1; //right
		}
	}
	
	/// <summary>
	/// Collects the character's owned abilities whose IDs are in Selected, without duplicates, plus
	/// its hidden abilities built through Ability.ValueOf(ab, 1), and loads a controller for each.
	/// Hidden and selected controllers join AbilityControllers once.
	/// </summary>
	public void LoadAbilityObjects( ActorController parent )
	{
		List<Ability> collected = new List<Ability>();
		
		// This check is a safeguard against erroneous card config data.
		if( CharacterBase.Abilities == null )
		{
			return;
		}
		
		foreach( Ability ab in CharacterBase.Abilities )
		{
			if( ab == null )
			{
				continue;
			}
			
			for( int i = 0; i < CharacterBase.Selected.Count; i++ )
			{
				if( ab.Id == CharacterBase.Selected[ i ] )
				{
					if( !collected.Contains( ab ) )
					{
						collected.Add( ab );
					}
					
					break;
				}
			}
		}
		
		foreach( var ab in GamedataManager.Instance.Gamedata.Abilities.GetCharacterHiddenAbilities( CharacterBase.GetCharacterData() ) )
		{
			if( ab == null )
			{
				continue;
			}
			
			var model = Ability.ValueOf( ab, 1 );
			
			if( !collected.Contains( model ) )
			{
				collected.Add( model );
			}
		}
		
		List<AbilityController> loadedAbilities = AbilityController.LoadAbilities( collected, parent );
		List<string> toUnload = new List<string>();
		
		foreach( AbilityController a in loadedAbilities )
		{
			if( AbilityControllers.Contains( a ) )
			{
				continue;
			}
			
			bool used = false;
			AbilityData data = a.AbilityBase.GetAbilityData();
			
			if( data.ActivationType == GameplayCommon.ActivationTypes.HIDDEN )
			{
				AbilityControllers.Add( a );
				used = true;
			}
			else
			{
				for( int i = 0; i < CharacterBase.Selected.Count; i++ )
				{
					if( a.AbilityBase.Id == CharacterBase.Selected[ i ] )
					{
						AbilityControllers.Add( a );
						used = true;
						break;
					}
				}
			}
			
			// Children listed in ChildAbilityWeights are matched to loaded controllers by
			// GameObject name and take the parent's level.
			if( data.ChildAbilityWeights != null )
			{
				foreach( var weightKV in data.ChildAbilityWeights )
				{
					string abName = weightKV.Key;
					
					if( string.IsNullOrEmpty( abName ) )
					{
						continue;
					}
					
					AbilityController child = null;
					foreach( AbilityController childAbilityController in loadedAbilities )
					{
						if( abName == childAbilityController.name )
						{
							child = childAbilityController;
							break;
						}
					}
					
					if( child == null )
					{
						continue;
					}
					
					child.AbilityBase.Level = a.AbilityBase.Level;
				}
			}
			
			if( !used )
			{
				toUnload.Add( a.AbilityBase.Id ); ;
			}
		}
		
		// Controllers that were loaded but neither hidden nor selected have their prefab unloaded.
		// The bundle folder is the ID up to its first underscore: an ID fire_bolt maps to
		// abilities_bundle/fire/fire_bolt.prefab.
		foreach( string ability_id in toUnload )
		{
			string category = ability_id.Substring( 0, ability_id.IndexOf( '_' ) );
			BELNEZA.AssetManager.Instance.UnloadAsset( "abilities_bundle/" + category + "/" + ability_id + ".prefab" );
			
		}
	}

	/// <summary>
	/// Hidden abilities are listed only in debug quick start or when cards are randomised.
	/// </summary>
	public List<AbilityController> GetVisibleAbilities()
	{
		List<AbilityController> visible = new List<AbilityController>();

		foreach( AbilityController ability in AbilityControllers )
		{
			if( ability == null || ability.AbilityBase == null )
			{
				continue;
			}

			AbilityData data = ability.AbilityBase.GetAbilityData();

			if( data == null )
			{
				continue;
			}

			if( data.ActivationType == GameplayCommon.ActivationTypes.HIDDEN && !BattleManager.LoadedFromDebugQuickStart && !BattleManager.RandomizeCards )
			{
				continue;
			}

			visible.Add( ability );
		}

		return visible;
	}

	/// <summary>
	/// Returns the first INNATE ability, or null.
	/// </summary>
	public AbilityController GetInnateAbility()
	{
		foreach( AbilityController ability in AbilityControllers )
		{
			if( ability == null || ability.AbilityBase == null )
			{
				continue;
			}

			if( ability.AbilityBase.GetAbilityData().ActivationType == GameplayCommon.ActivationTypes.INNATE )
			{
				return ability;
			}
		}

		return null;
	}

	/// <summary>
	/// Matches on the ability data ID; the first match wins.
	/// </summary>
	public AbilityController GetAbility( string id )
	{
		foreach( AbilityController ability in AbilityControllers )
		{
			if( ability == null )
			{
				continue;
			}

			if( ability.AbilityBase.GetAbilityData().ID == id )
			{
				return ability;
			}
		}

		return null;
	}

	public ActorController GetTargetFromType( PropertyController p )
	{
		return GetTargetFromType( p.FactionType, p.TargetType, p.SelfCastOnly );
	}

	/// <summary>
	/// Returns the first living actor from GetTargetsFromType, or null.
	/// </summary>
	public ActorController GetTargetFromType( GameplayCommon.FactionTypes factionType, GameplayCommon.TargetTypes targetType, bool selfCastOnly = false )
	{
		List<ActorController> targets = GetTargetsFromType( factionType, targetType, selfCastOnly );

		if( targets == null || targets.Count == 0 )
		{
			return null;
		}

		foreach( ActorController target in targets )
		{
			if( target != null && !target.Dead )
			{
				return target;
			}
		}

		return null;
	}

	/// <summary>
	/// ENEMY and ENEMY_DEAD read the other side, FRIENDLY and FRIENDLY_DEAD this actor's side; ALL
	/// and ALL_DEAD use the factory's whole active or inactive pools. With includePlayer false,
	/// this actor is removed from the list returned.
	/// </summary>
	public List<ActorController> GetActorsOfFaction( GameplayCommon.FactionTypes faction, bool includePlayer = true )
	{
		List<ActorController> actors = new List<ActorController>();

		if( BattleManager.Instance == null )
		{
			return actors;
		}

		var factory = BattleManager.Instance.Factory;

		switch( faction )
		{
		case GameplayCommon.FactionTypes.ENEMY:
			actors = factory.GetActorsByOwner( OwnerID == "player" ? "opponent" : "player" );
			break;
		case GameplayCommon.FactionTypes.FRIENDLY:
			actors = factory.GetActorsByOwner( OwnerID == "opponent" ? "opponent" : "player" );
			break;
		case GameplayCommon.FactionTypes.ALL:
			actors = factory.ActorPool;
			break;
		case GameplayCommon.FactionTypes.ENEMY_DEAD:
			actors = factory.GetInactiveActorsByOwner( OwnerID == "player" ? "opponent" : "player" );
			break;
		case GameplayCommon.FactionTypes.FRIENDLY_DEAD:
			actors = factory.GetInactiveActorsByOwner( OwnerID == "opponent" ? "opponent" : "player" );
			break;
		case GameplayCommon.FactionTypes.ALL_DEAD:
			actors = factory.Inactive;
			break;
		}

		if( !includePlayer )
		{
			int selfIndex = actors.IndexOf( this );

			if( selfIndex >= 0 )
			{
				actors.RemoveAt( selfIndex );
			}
		}

		return actors;
	}

	public List<ActorController> GetTargetsFromType( PropertyController p )
	{
		return GetTargetsFromType( p.FactionType, p.TargetType, p.SelfCastOnly );
	}

	/// <summary>
	/// Picks a primary target, finds its nearest neighbour on each side, then assembles the list by
	/// target type. Targeting the enemy faction never self-casts.
	/// </summary>
	public List<ActorController> GetTargetsFromType( GameplayCommon.FactionTypes factionType, GameplayCommon.TargetTypes targetType, bool selfCastOnly = false )
	{
		if( factionType == GameplayCommon.FactionTypes.ENEMY )
		{
			selfCastOnly = false;
		}

		List<ActorController> candidates = GetActorsOfFaction( factionType, true );
		List<ActorController> targets = new List<ActorController>();
		ActorController primary = null;

		// The primary is the first living candidate that is targeted, otherwise the first
		// candidate.
		for( int i = 0; i < candidates.Count; i++ )
		{
			ActorController candidate = candidates[ i ];

			if( candidate == null || candidate.Dead )
			{
				continue;
			}

			if( candidate.Targeted )
			{
				primary = candidate;
				break;
			}
		}

		if( primary == null && candidates.Count > 0 )
		{
			primary = candidates[ 0 ];
		}

		if( primary == null )
		{
			return targets;
		}

		ActorController rightNeighbor = null;
		float rightDist = float.MaxValue;
		ActorController leftNeighbor = null;
		float leftDist = float.MaxValue;

		// Neighbours must be within 4.5 units, measured between the candidates' parent transforms;
		// the side comes from AngleDir relative to the primary's facing, and the nearest candidate
		// on each side wins.
		for( int i = 0; i < candidates.Count; i++ )
		{
			ActorController candidate = candidates[ i ];

			if( candidate == primary )
			{
				continue;
			}

			if( candidate.transform.parent == null || primary.transform.parent == null )
			{
				continue;
			}

			float dist = ( candidate.transform.parent.position - primary.transform.parent.position ).magnitude;

			if( dist > 4.5f )
			{
				continue;
			}

			int side = AngleDir( primary.transform.position, candidate.transform.position, primary.transform.forward, primary.transform.up );

			if( side == 1 )
			{
				if( rightNeighbor == null || dist < rightDist )
				{
					rightNeighbor = candidate;
					rightDist = dist;
				}
			}
			else
			{
				if( leftNeighbor == null || dist < leftDist )
				{
					leftNeighbor = candidate;
					leftDist = dist;
				}
			}
		}

		switch( targetType )
		{
		// DOUBLE adds one neighbour according to the primary's slot: slot 2 takes the left one,
		// slot 0 the right one or else the left, slot 1 only the right.
		case GameplayCommon.TargetTypes.DOUBLE:
			targets.Add( primary );

			if( candidates.Count != 1 )
			{
				if( primary.PositionIndex == 2 )
				{
					if( leftNeighbor != null )
					{
						targets.Add( leftNeighbor );
					}
				}
				else if( primary.PositionIndex == 0 )
				{
					if( rightNeighbor != null )
					{
						targets.Add( rightNeighbor );
					}
					else if( leftNeighbor != null )
					{
						targets.Add( leftNeighbor );
					}
				}
				else if( primary.PositionIndex == 1 && rightNeighbor != null )
				{
					targets.Add( rightNeighbor );
				}
			}
			break;
		case GameplayCommon.TargetTypes.RANDOM:
			if( candidates.Count > 0 )
			{
				ActorController randomTarget = GetRandomFromList( candidates );

				if( randomTarget != null )
				{
					targets.Add( randomTarget );
				}
			}
			break;
		case GameplayCommon.TargetTypes.SINGLE:
			if( selfCastOnly )
			{
				targets.Add( this );
			}
			else if( primary != null )
			{
				targets.Add( primary );
			}
			else if( targets.Count == 0 && candidates.Count > 0 )
			{
				targets.Add( candidates[ 0 ] );
			}
			break;
		// ADJACENT leaves the primary out; AOE adds it together with both neighbours.
		case GameplayCommon.TargetTypes.ADJACENT:
			if( rightNeighbor != null )
			{
				targets.Add( rightNeighbor );
			}

			if( leftNeighbor != null )
			{
				targets.Add( leftNeighbor );
			}
			break;
		// ADJACENT_ALL is every candidate except this actor, compared by UniqueGameID.
		case GameplayCommon.TargetTypes.ADJACENT_ALL:
			foreach( ActorController candidate in candidates )
			{
				if( candidate.UniqueGameID == UniqueGameID )
				{
					continue;
				}

				targets.Add( candidate );
			}
			break;
		case GameplayCommon.TargetTypes.AOE:
			targets.Add( primary );

			if( rightNeighbor != null )
			{
				targets.Add( rightNeighbor );
			}

			if( leftNeighbor != null )
			{
				targets.Add( leftNeighbor );
			}
			break;
		// Any other target type takes all candidates.
		default:
			targets.AddRange( candidates );
			break;
		}

		return targets;
	}

	/// <summary>
	/// Deterministic index in 0..Count-1.
	/// </summary>
	public ActorController GetRandomFromList( List<ActorController> l )
	{
		return l[ RandomUtility.RandRange_Deterministic( 0, l.Count ) ];
	}

	public void PrintDetailed( string msg, params object[] args )
	{
	}

	public static void Print( string msg )
	{
	}

	/// <summary>
	/// Distance is measured on the ground plane, ignoring height; an empty list gives null.
	/// </summary>
	public GameObject GetClosestTarget( List<GameObject> targets, ActorController source )
	{
		GameObject closest = null;
		float closestDist = 0f;

		foreach( GameObject target in targets )
		{
			Vector3 offset = target.transform.position - source.transform.position;
			float dist = new Vector3( offset.x, 0f, offset.z ).magnitude;

			if( closest == null || dist < closestDist )
			{
				closest = target;
				closestDist = dist;
			}
		}

		return closest;
	}

	/// <summary>
	/// Shortest ground-plane distance; an empty list gives 0.
	/// </summary>
	public float GetDistToTargets( List<GameObject> targets, ActorController source )
	{
		if( targets == null || source == null )
		{
			return 0f;
		}

		bool found = false;
		float closestDist = 0f;

		foreach( GameObject target in targets )
		{
			Vector3 offset = target.transform.position - source.transform.position;
			float dist = new Vector3( offset.x, 0f, offset.z ).magnitude;

			if( !found || dist < closestDist )
			{
				found = true;
				closestDist = dist;
			}
		}

		return closestDist;
	}

	/// <summary>
	/// In range when the nearest target is closer than MinUseDistance plus 0.1: with MinUseDistance
	/// 2, a target at 2.05 is in range. An empty list measures 0 and so counts as in range.
	/// </summary>
	public bool InAbilityRange( List<GameObject> targets, ActorController source, AbilityController ability )
	{
		if( targets == null || source == null || ability == null )
		{
			return false;
		}

		return GetDistToTargets( targets, source ) < ability.MinUseDistance + MOVEMENT_BUFFER;
	}

	/// <summary>
	/// Returns the turn number unchanged.
	/// </summary>
	public int GetManaAtTurn( int turn )
	{
		return turn;
	}

	/// <summary>
	/// Counts matching IDs over a snapshot of the queue.
	/// </summary>
	public int GetQueueCount( string id )
	{
		int count = 0;

		foreach( AbilityQueueInfo info in _abilityQueue.ToArray() )
		{
			if( info == null || info.Ability == null || info.Ability.AbilityBase.Id != id )
			{
				continue;
			}

			count++;
		}

		return count;
	}

	/// <summary>
	/// Stops pending coroutines and unregisters from every ability, undoing the registration at the
	/// end of Init.
	/// </summary>
	private void OnDestroy()
	{
		StopAllCoroutines();

		for( int i = 0; i < AbilityControllers.Count; i++ )
		{
			AbilityController ability = AbilityControllers[ i ];

			if( ability == null )
			{
				continue;
			}

			ability.UnregisterForEvents( this );
		}
	}
}
