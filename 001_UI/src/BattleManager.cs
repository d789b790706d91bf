using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.DynamicAI;
using static BELNEZA.AssetManager;
using BELNEZA.FTE;
using ConstantsManager;

/// <summary>
/// Owns one battle. Init places both sides from the configuration through ActorFactory (the
/// opponents one wave at a time), StartBattleIntro brings them in, and turns then run in the order
/// TurnManager computes from initiative: each actor runs its own turn (ActorController.StartTurn)
/// and hands back through FinishTurn, after which pending combo interruptions run and the next
/// turn starts. A wave is complete when its opponents are all dead; the battle ends when the last
/// wave is beaten (a win) or the player's side is dead (a loss), and the result is reported
/// (campaign completion, PVP match completion) before the results screen opens.
/// Every actor, ability and property event is relayed to the registered IBattleManagerListeners
/// (BridaRio triggers, the FTUE, the emote AI) as a BattleManagerEventArgs.
/// </summary>
public class BattleManager : MonoBehaviour, IBattleActorListener, IAbilityListener, IPropertyListener, IBattleHUDInputListener
{
	// ================================================================================================================
	// TYPES ==========================================================================================================

	/// <summary>
	/// Kind of battle. The spellings used across the code are members of the same value: the
	/// quest/campaign fight (NORMAL, PVE, SKIRMISH), live PVP (PVP, PVP_SYNC, PV), asynchronous
	/// PVP against a recorded team (PVP_ASYNC, ASYNC_PVP, ASYNCPV), PVP training, and world
	/// events (RAID). Level data stores the number.
	/// </summary>
	public enum FightType
	{
		TYPE_NORMAL = 0,
		NORMAL = TYPE_NORMAL,
		PVE = TYPE_NORMAL,
		SKIRMISH = TYPE_NORMAL,

		TYPE_PVP = 1,
		PVP = TYPE_PVP,
		PVP_SYNC = TYPE_PVP,
		PV = TYPE_PVP,

		TYPE_PVP_ASYNC = 2,
		PVP_ASYNC = TYPE_PVP_ASYNC,
		ASYNC_PVP = TYPE_PVP_ASYNC,
		ASYNCPV = TYPE_PVP_ASYNC,

		TYPE_PVP_TRAINING = 3,
		TRAINING = TYPE_PVP_TRAINING,

		TYPE_WORLD_EVENT = 4,
		RAID = TYPE_WORLD_EVENT,
	}

	public enum BattleManagerEventCategories
	{
		ACTOR,
		ABILITY,
		PROPERTY,
		BATTLE,
		UI,
	}

	/// <summary>
	/// Battle-wide events: FIGHT when the intro is over and turns begin, SHOW_REVIVE when the
	/// revive offer opens.
	/// </summary>
	public enum BattleManagerEvents
	{
		NONE,
		FIGHT,
		SHOW_REVIVE,
	}

	/// <summary>
	/// UI events relayed to listeners; EMOTE_RECEIVED when the opponent's emote is shown.
	/// </summary>
	public enum BattleUIEvents
	{
		NONE,
		EMOTE_RECEIVED,
	}

	public enum BattleStates
	{
		RUNNING,
		RESULTS,
		QUITTING,
	}

	/// <summary>
	/// Turns only run in FIGHT; INTRO and WAVE_TRANSITION hold them.
	/// </summary>
	public enum BattlePhases
	{
		INTRO,
		FIGHT,
		WAVE_TRANSITION,
	}

	public class BattleManagerEventArgs
	{
		public BattleManagerEventCategories BattleManagerEventCategory;
		public BattleManagerEvents BattleManagerEvent = BattleManagerEvents.NONE;
		public ActorController.ActorEvents ActorEvent = ActorController.ActorEvents.NONE;
		public AbilityController.AbilityEvents AbilityEvent = AbilityController.AbilityEvents.NONE;
		public PropertyController.PropertyEvents PropertyEvent = PropertyController.PropertyEvents.NONE;
		public BattleUIEvents UIEvent = BattleUIEvents.NONE;
		/// <summary>
		/// The actor, ability or property the event comes from.
		/// </summary>
		public BridaRio.IConditional Initiator;
		/// <summary>
		/// The original event arguments (ActorEventArgs, AbilityEventArgs, PropertyEventArgs).
		/// </summary>
		public object Args;
	}

	/// <summary>
	/// Everything BattleMode knows about the battle to start.
	/// </summary>
	public class BattleConfiguration
	{
		public List<CharacterPlacement> PlayerLayout = new List<CharacterPlacement>();
		public List<CharacterPlacement> OpponentLayout = new List<CharacterPlacement>();
		public CampaignData Campaign;
		public string LevelID;
		public int WaveCount;
		public FightType fightType;
		public int slot;
		public BattleMode.ModeData ModeData;
		public List<OutputData> PrevGameData = new List<OutputData>();
		public int CurrentTurnCount;
		public int CurrentTurnIndex = -1;
	}

	/// <summary>
	/// Totals of the player's lead over the battle, for the results analytics.
	/// </summary>
	public class BattleStats
	{
		public int total_mana_used;
		public int total_special_gained;
	}

	/// <summary>
	/// How often each ability of the player's lead was drawn and used in the current wave.
	/// </summary>
	public class BattleWaveStats
	{
		public int WaveNumber;
		public Dictionary<string, int> TimesDrawn = new Dictionary<string, int>();
		public Dictionary<string, int> TimesUsed = new Dictionary<string, int>();
		public Dictionary<string, int> AbilityLevels = new Dictionary<string, int>();

		public BattleWaveStats(int waveNumber)
		{
			WaveNumber = waveNumber;
		}

		public void LogAbilityDrawn(Ability ability)
		{
			Count(TimesDrawn, ability);
		}

		public void LogAbilityUsed(Ability ability)
		{
			Count(TimesUsed, ability);
		}

		private void Count(Dictionary<string, int> counts, Ability ability)
		{
			if (ability == null || string.IsNullOrEmpty(ability.Id))
			{
				return;
			}
			int n;
			counts.TryGetValue(ability.Id, out n);
			counts[ability.Id] = n + 1;
			AbilityLevels[ability.Id] = (int)ability.Level;
		}
	}

	private class TurnInterruption
	{
		public ActorController Source;
		public AbilityController Ability;
		public ActorController Target;
	}

	// ================================================================================================================
	// STATICS ========================================================================================================

	public static BattleManager Instance { get; private set; }

	/// <summary>
	/// True while a resumed match replays its saved state: actors post no events, play no
	/// animations and count nothing.
	/// </summary>
	public static bool LoadingPrevGameData;
	/// <summary>
	/// Debug: the player's own characters are played by the AI too.
	/// </summary>
	public static bool PlayerAIActive;
	/// <summary>
	/// Debug: the card tray holds the drawn hand instead of every visible ability.
	/// </summary>
	public static bool RandomizeCards;
	public static bool LoadedFromDebugQuickStart;
	/// <summary>
	/// Debug: evolution level of the character models, -1 for each character's own.
	/// </summary>
	public static int ForcedEvo = -1;
	/// <summary>
	/// How targets are shown: 1 ground reticle, 4 selection arrow following the reticle.
	/// </summary>
	public static int TargetingMode = 1;

	private const string PLAYER = "player";
	private const string OPPONENT = "opponent";
	private const float RESULTS_DELAY = 2f;
	private const float RUN_OUTRO_TIME = 1f;
	private const float RUN_IN_LIMIT = 10f;

	// ================================================================================================================
	// MEMBERS ========================================================================================================

	public ActorFactory Factory { get; private set; }
	public TurnManager TurnManagerInstance { get; private set; }
	public UI.BattleHudController BattleHud { get; private set; }
	public SuperCamController SuperCamController { get; private set; }
	public GameObject LevelLayout { get; private set; }
	public List<GameObject> RemoveOnWaveTransition = new List<GameObject>();

	public BattleStates BattleState { get; private set; }
	public BattlePhases BattlePhase { get; private set; }
	public bool PauseTurns { get; set; }
	public bool WaveComplete { get; private set; }
	public int TurnCount { get; set; }
	public SafeInt CurrentWaveIndex { get; private set; }
	public int WaveCount { get; private set; }
	/// <summary>
	/// Set once the battle is over: whether the player's side won.
	/// </summary>
	public bool PlayerWon { get; private set; }

	public float GameTimeScale { get; private set; }
	public float[] BattleTimeScales = { 1f, 2f, 3f };

	/// <summary>
	/// Empowered abilities by actor UniqueGameID (sent with PVP actions).
	/// </summary>
	public Dictionary<int, List<string>> EmpoweredAbilities = new Dictionary<int, List<string>>();

	public int PVPSlot { get; private set; }
	public bool PVPOpponentHasQuit { get; private set; }
	public bool AbilityInputBlocked { get; private set; }

	public BattleStats battleStats = new BattleStats();
	public BattleWaveStats battleWaveStats = new BattleWaveStats(1);

	private BattleConfiguration _config;
	private FightType _fightType = FightType.TYPE_NORMAL;
	private readonly List<IBattleManagerListener> _listeners = new List<IBattleManagerListener>();
	private readonly Dictionary<ActorController, UI.EnemyUIController> _actorDisplays = new Dictionary<ActorController, UI.EnemyUIController>();
	private readonly Queue<TurnInterruption> _interruptions = new Queue<TurnInterruption>();
	private readonly Dictionary<string, int> _interruptCounts = new Dictionary<string, int>();
	private ActorController _currentTarget;
	private ActorController _lastTargetOfPC;
	private Coroutine _nextTurnRoutine;
	private bool _timeScaleLocked;
	private bool _reviveOffered;
	private float _battleStartTime;
	private int _oldUserLevel;
	private int _oldUserXP;
	private Character _oldCharacter;

	// ================================================================================================================
	// MONOBEHAVIOUR ==================================================================================================

	void Awake()
	{
		Instance = this;
		GameTimeScale = 1f;
		TurnManagerInstance = new TurnManager();
		Factory = gameObject.AddComponent<ActorFactory>();
		gameObject.AddComponent<OutputManager>();
		gameObject.AddComponent<HazardManager>();
		// The AI tasks and weightings load when the manager wakes; a scene may already hold one.
		if (AIManager.Instance == null)
		{
			gameObject.AddComponent<AIManager>();
		}
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	// ================================================================================================================
	// LIFECYCLE ======================================================================================================

	/// <summary>
	/// Sets up the stage, the camera, the player's side and the first wave, the hazards, the turn
	/// order and the HUD. Turns start after StartBattleIntro (or ApplyPrevGameState).
	/// </summary>
	public void Init(BattleConfiguration config)
	{
		_config = config;
		_fightType = config.fightType;
		PVPSlot = config.slot;
		TurnCount = config.CurrentTurnCount;
		CurrentWaveIndex = 0;
		WaveCount = Mathf.Max(1, config.WaveCount);
		BattleState = BattleStates.RUNNING;
		BattlePhase = BattlePhases.INTRO;
		WaveComplete = false;
		PVPOpponentHasQuit = false;
		_reviveOffered = false;
		_battleStartTime = Time.realtimeSinceStartup;
		battleStats = new BattleStats();
		battleWaveStats = new BattleWaveStats(1);
		LoadingPrevGameData = config.ModeData != null && config.ModeData.ShouldApplyPrevGameState;
		StorePreBattleState();

		UnityEngine.Debug.Log("[Battle] Init " + config.LevelID + " (" + _fightType + "), " + WaveCount + " wave(s)");

		LoadLevelLayout();
		SuperCamController = SuperCamManager.InitializeCamera();

		List<string> hazards = config.ModeData != null ? config.ModeData.HazardIDs : new List<string>();
		List<string> consumables = config.ModeData != null ? config.ModeData.BattleConsumablesIDs : null;
		HazardManager.Instance.Init(hazards, consumables);

		// Both clients of a PVP match must hand out the same UniqueGameIDs, so slot 0's side is
		// built first on both.
		if (IsPVP() && PVPSlot != 0)
		{
			ConstructWave(0);
			ConstructSide(config.PlayerLayout, PLAYER);
		}
		else
		{
			ConstructSide(config.PlayerLayout, PLAYER);
			ConstructWave(0);
		}
		ApplyEventHealth();

		// The first turn goes to the first in the order; a reconnected match sets its own turn (ApplyPrevGameState).
		InitTurnOrder(-1);
		SetupHud();
		SelectDefaultTargets();
		PlayLevelMusic();
		ReportBattleStart();
	}

	/// <summary>
	/// Plays the level's intro camera, brings the actors to their marks and then starts the fight.
	/// </summary>
	public void StartBattleIntro()
	{
		StartCoroutine(IntroRoutine());
	}

	/// <summary>
	/// Restores a reconnected match from the server's record: every recorded output is applied
	/// again, then the hands, empowerments and active properties, the turn counters and the dead.
	/// </summary>
	public void ApplyPrevGameState(List<OutputData> prevGameData, int systemId)
	{
		LoadingPrevGameData = true;
		List<OutputData> outputs = prevGameData != null ? new List<OutputData>(prevGameData) : new List<OutputData>();
		outputs.Sort((a, b) => a.TurnConstructed.CompareTo(b.TurnConstructed));
		OutputManager.Instance.ApplyPreviousHistory(OutputManager.BuildActionSetFromOutputList(outputs));
		for (int i = 0; i < outputs.Count; i++)
		{
			ReplayOutput(outputs[i]);
		}

		BattleMode.ModeData data = _config != null ? _config.ModeData : null;
		if (data != null)
		{
			RestoreEquippedAbilities(data.PrevEquippedAbilities);
			RestoreEmpoweredAbilities(data.PrevEmpoweredAbilities);
			RestoreActiveProperties(data.PrevActiveProperties);
		}

		if (_config != null)
		{
			TurnCount = _config.CurrentTurnCount;
			TurnManagerInstance.SetIndex(_config.CurrentTurnIndex);
		}

		List<ActorController> actors = new List<ActorController>(Factory.ActorPool);
		for (int i = 0; i < actors.Count; i++)
		{
			ActorController a = actors[i];
			if (a == null)
			{
				continue;
			}
			a.ApplyPrevGameState();
			if ((int)a.Health <= 0)
			{
				a.Kill();
			}
		}
		LoadingPrevGameData = false;

		SetIdleCamera();
		BeginFight();
	}

	/// <summary>
	/// Tears the battle down when BattleMode unloads: HUD, health bars, actors, stage and camera.
	/// </summary>
	public void CleanBattleManager()
	{
		StopAllCoroutines();
		_nextTurnRoutine = null;
		BattleState = BattleStates.QUITTING;
		if (BattleHud != null)
		{
			BattleHud.UnregisterHandlers(this);
			BattleHud.CleanUp();
			BattleHud = null;
		}
		foreach (UI.EnemyUIController display in _actorDisplays.Values)
		{
			if (display != null)
			{
				Destroy(display.gameObject);
			}
		}
		_actorDisplays.Clear();
		Factory.ClearPool();
		Factory.ClearInactive();
		ClearWaveTransitionObjects();
		if (LevelLayout != null)
		{
			Destroy(LevelLayout);
		}
		SuperCamUtility.DestroySuperCam();
		_listeners.Clear();
		_interruptions.Clear();
		EmpoweredAbilities.Clear();
		LoadingPrevGameData = false;
		_timeScaleLocked = false;
		Time.timeScale = 1f;
		Destroy(gameObject);
		Instance = null;
	}

	/// <summary>
	/// Leaves the battle from the options: a PVP match is forfeited (a loss), any other battle
	/// returns to where it was started from without a result.
	/// </summary>
	public void QuitBattle()
	{
		if (BattleState != BattleStates.RUNNING)
		{
			return;
		}
		BattleState = BattleStates.QUITTING;
		UnityEngine.Debug.Log("[Battle] Quit");
		SetTimeScaleLock(false);
		SetBattleTimeScale(1f);

		if (IsPVP() && _fightType != FightType.TYPE_PVP_TRAINING && ClientManager.Instance != null && ClientManager.Instance.PVPService != null)
		{
			ClientManager.Instance.PVPService.SendMatchForfeit(CountDead(OPPONENT), (err, res) =>
			{
				ShowPVPResults(false, res);
			});
			return;
		}
		ReturnFromBattle(null);
	}

	// ================================================================================================================
	// STATE ==========================================================================================================

	public FightType GetFightType()
	{
		return _fightType;
	}

	public bool IsWaveComplete()
	{
		return WaveComplete;
	}

	/// <summary>
	/// Dying actors count as dead.
	/// </summary>
	public bool AreAllDead(string owner)
	{
		List<ActorController> actors = Factory.ActorPool;
		for (int i = 0; i < actors.Count; i++)
		{
			ActorController a = actors[i];
			if (a != null && a.OwnerID == owner && a.CharacterBase != null && !a.Dead && !a.Dying)
			{
				return false;
			}
		}
		return true;
	}

	public string GetOpposingOwner(string owner)
	{
		return owner == PLAYER ? OPPONENT : PLAYER;
	}

	/// <summary>
	/// The player's lead (position 0), dead or alive when includeDead is set.
	/// </summary>
	public ActorController GetPlayerActor(bool includeDead)
	{
		ActorController a = FindActor(Factory.ActorPool, PLAYER, 0, includeDead);
		if (a == null && includeDead)
		{
			a = FindActor(Factory.Inactive, PLAYER, 0, true);
		}
		return a;
	}

	/// <summary>
	/// The most recently selected target.
	/// </summary>
	public ActorController GetCurrentlyTargetedActor()
	{
		if (_currentTarget == null || _currentTarget.Dead)
		{
			return null;
		}
		return _currentTarget;
	}

	/// <summary>
	/// The opponent the player's side last targeted, while alive.
	/// </summary>
	public ActorController GetLastTargetOfPC()
	{
		if (_lastTargetOfPC == null || _lastTargetOfPC.Dead)
		{
			return null;
		}
		return _lastTargetOfPC;
	}

	public int GetActiveTargetUniqueID(string owner)
	{
		List<ActorController> actors = Factory.ActorPool;
		for (int i = 0; i < actors.Count; i++)
		{
			ActorController a = actors[i];
			if (a != null && a.OwnerID == owner && a.Targeted && !a.Dead)
			{
				return (int)a.UniqueGameID;
			}
		}
		return -1;
	}

	public void SetAI(string owner, int pos, bool active)
	{
		ActorController a = Factory.GetActorByOwnerAndPosition(owner, pos);
		if (a != null)
		{
			a.SetAI(active);
		}
	}

	/// <summary>
	/// Only the actor whose turn it is, while it chooses its action in a running fight, with the
	/// ability usable now and ability input not blocked.
	/// </summary>
	public bool CanActorActivateAbility(ActorController actor, AbilityController ability)
	{
		if (actor == null || ability == null || AbilityInputBlocked || PauseTurns)
		{
			return false;
		}
		if (BattleState != BattleStates.RUNNING || BattlePhase != BattlePhases.FIGHT || WaveComplete)
		{
			return false;
		}
		if (ActorController.CurrentTurn != actor || actor.ActionPhase != ActorController.ActionPhases.PLAYER_ACTIONS || actor.InAction)
		{
			return false;
		}
		return ability.CanUse(actor);
	}

	public void ReviveActor(ActorController actor, Action onReady, bool refillHealth)
	{
		if (actor == null)
		{
			return;
		}
		Factory.Reactivate(actor);
		actor.Revive(onReady, refillHealth);
	}

	// ================================================================================================================
	// TURNS ==========================================================================================================

	/// <summary>
	/// Starts the next turn unless one is running, turns are held, or the wave or battle is over.
	/// Pending combo interruptions run first.
	/// </summary>
	public void StartTurn()
	{
		if (_nextTurnRoutine != null || ActorController.CurrentTurn != null)
		{
			return;
		}
		_nextTurnRoutine = StartCoroutine(NextTurnRoutine());
	}

	/// <summary>
	/// Called by the actor whose turn ended; the next turn starts a frame later.
	/// </summary>
	public void FinishTurn()
	{
		StartTurn();
	}

	/// <summary>
	/// A combo that acts out of turn: source uses ability on target once the current turn is over.
	/// </summary>
	public void AddTurnInterruption(ActorController source, AbilityController ability, ActorController target)
	{
		if (source == null || ability == null)
		{
			return;
		}
		_interruptions.Enqueue(new TurnInterruption { Source = source, Ability = ability, Target = target });
		string key = InterruptKey(source, ability, target);
		int n;
		_interruptCounts.TryGetValue(key, out n);
		_interruptCounts[key] = n + 1;
	}

	/// <summary>
	/// Interruptions recorded for this source, ability and target since the last regular turn.
	/// </summary>
	public int GetInterruptCount(ActorController source, AbilityController ability, ActorController target)
	{
		int n;
		_interruptCounts.TryGetValue(InterruptKey(source, ability, target), out n);
		return n;
	}

	private IEnumerator NextTurnRoutine()
	{
		yield return null;
		while (PauseTurns && BattleState == BattleStates.RUNNING)
		{
			yield return null;
		}

		while (_interruptions.Count > 0 && BattleState == BattleStates.RUNNING && !WaveComplete)
		{
			TurnInterruption interruption = _interruptions.Dequeue();
			yield return StartCoroutine(RunInterruption(interruption));
		}

		_nextTurnRoutine = null;
		if (BattleState != BattleStates.RUNNING || BattlePhase != BattlePhases.FIGHT)
		{
			yield break;
		}
		if (CheckBattleProgress())
		{
			yield break;
		}
		if (ActorController.CurrentTurn != null)
		{
			yield break;
		}

		_interruptCounts.Clear();
		TurnManagerInstance.ActivateNextTurn();

		// No actor could take a turn (all asleep, for example): try again next frame.
		if (ActorController.CurrentTurn == null && BattleState == BattleStates.RUNNING)
		{
			StartTurn();
		}
	}

	private IEnumerator RunInterruption(TurnInterruption interruption)
	{
		ActorController source = interruption.Source;
		if (source == null || source.Dead || source.Dying || interruption.Ability == null)
		{
			yield break;
		}
		if (interruption.Target != null && interruption.Target.Dead)
		{
			yield break;
		}
		while (source != null && source.InAction)
		{
			yield return null;
		}
		if (source == null)
		{
			yield break;
		}

		bool done = false;
		AbilityController.Config config = source.GetAbilityConfig(interruption.Ability);
		config.TargetOverride = interruption.Target;
		config.ConsumeMana = false;
		config.ConsumeCooldown = false;
		config.ConsumeTurn = false;
		config.OnComplete = (ability, success) =>
		{
			source.OnAbilityComplete(ability, success);
			done = true;
		};
		if (interruption.Target != null)
		{
			SelectNewTarget(interruption.Target, false);
		}
		UnityEngine.Debug.Log("[Battle] " + source + " interrupts with " + interruption.Ability.AbilityBase.Id);
		source.ActivateAbility(config, interruption.Ability);
		while (!done && source != null && !source.Dead && BattleState == BattleStates.RUNNING)
		{
			yield return null;
		}
	}

	private static string InterruptKey(ActorController source, AbilityController ability, ActorController target)
	{
		return (source != null ? (int)source.UniqueGameID : -1) + "|" + (ability != null ? ability.GetInstanceID() : 0) + "|" + (target != null ? (int)target.UniqueGameID : -1);
	}

	private void InitTurnOrder(int startIndex)
	{
		List<ActorController> actors = new List<ActorController>();
		List<ActorController> pool = Factory.ActorPool;
		for (int i = 0; i < pool.Count; i++)
		{
			ActorController a = pool[i];
			// Without initiative an actor can never reach the turn threshold.
			if (a != null && !a.Dead && a.CharacterBase != null && (int)a.Initiative > 0)
			{
				actors.Add(a);
			}
		}
		if (actors.Count == 0)
		{
			UnityEngine.Debug.LogError("[Battle] No actor has initiative; no turns can run.");
			return;
		}
		TurnManagerInstance.Init(actors, startIndex);
	}

	/// <summary>
	/// Ends the wave or the battle when a side is dead. Returns true when turns must stop.
	/// </summary>
	private bool CheckBattleProgress()
	{
		if (BattleState != BattleStates.RUNNING)
		{
			return true;
		}
		if (AreAllDead(PLAYER) || IsPVPHeroDown(PLAYER))
		{
			WaveComplete = true;
			OnPlayerSideDefeated();
			return true;
		}
		if (AreAllDead(OPPONENT) || IsPVPHeroDown(OPPONENT))
		{
			WaveComplete = true;
			UnityEngine.Debug.Log("[Battle] Wave " + ((int)CurrentWaveIndex + 1) + "/" + WaveCount + " complete");
			ReportWaveStats();
			if ((int)CurrentWaveIndex + 1 < WaveCount)
			{
				StartCoroutine(WaveTransitionRoutine());
			}
			else
			{
				EndBattle(true);
			}
			return true;
		}
		return false;
	}

	// ================================================================================================================
	// INTRO AND WAVES ================================================================================================

	private IEnumerator IntroRoutine()
	{
		BattlePhase = BattlePhases.INTRO;
		UI.PVPVSController vsScreen = OpenVSScreen();
		bool introDone = false;
		SuperCamManager.PlaySequence(GetLevelSequence(LevelSequence.INTRO), sequence => { introDone = true; });

		List<ActorController> actors = new List<ActorController>(Factory.ActorPool);
		for (int i = 0; i < actors.Count; i++)
		{
			BringOnStage(actors[i]);
		}
		while (!introDone)
		{
			yield return null;
		}
		yield return StartCoroutine(WaitForActorsIdle(actors));
		yield return StartCoroutine(BattleReady(actors));

		SetIdleCamera();
		// A PVP fight begins when the VS screen has played its turn callout and outro.
		if (vsScreen != null)
		{
			vsScreen.OnBattleReadyToStart(() =>
			{
				if (this != null && BattleState == BattleStates.RUNNING)
				{
					BeginFight();
				}
			});
			yield break;
		}
		BeginFight();
	}

	/// <summary>
	/// A PVP battle opens on the VS screen (BattleMode preloads it): both teams and who moves
	/// first, over the intro. Null for other battles or when it cannot be shown.
	/// </summary>
	private UI.PVPVSController OpenVSScreen()
	{
		if (!IsPVP() || WindowsManager.Instance == null || _config == null || _config.ModeData == null)
		{
			return null;
		}
		GameObject window = WindowsManager.Instance.OpenWindow(CM.PVP_VS_SCREEN_PREFAB, UILayer.CRITICAL);
		UI.PVPVSController vsScreen = window != null ? window.GetComponent<UI.PVPVSController>() : null;
		if (vsScreen == null)
		{
			return null;
		}
		try
		{
			vsScreen.Init(_config.ModeData);
			vsScreen.Intro();
		}
		catch (Exception e)
		{
			// Offline there is no user to show: the battle starts without the VS screen.
			UnityEngine.Debug.LogError("[Battle] The VS screen could not be set up: " + e);
			vsScreen.Close();
			return null;
		}
		return vsScreen;
	}

	private void BeginFight()
	{
		BattlePhase = BattlePhases.FIGHT;
		if (BattleHud != null && !BattleHud.HudVisible)
		{
			BattleHud.ToggleDisplay(true);
		}
		PostBattleEvent(BattleManagerEvents.FIGHT);
		UnityEngine.Debug.Log("[Battle] Fight!");

		// A live match first waits for both players to be ready; the handshake starts the turn.
		if (IsLivePVP() && ClientManager.Instance != null && ClientManager.Instance.PVPService != null)
		{
			ClientManager.Instance.PVPService.WaitingForReady(StartTurn);
			return;
		}
		StartTurn();
	}

	private IEnumerator WaveTransitionRoutine()
	{
		BattlePhase = BattlePhases.WAVE_TRANSITION;
		yield return StartCoroutine(WaitForDeathOutros());

		LevelInfoList.LevelInfo info = GetLevelInfo();
		bool runOutro = info == null || info.PlayerHasRunOutro;
		List<ActorController> players = Factory.GetActorsByOwner(PLAYER);
		bool outDone = false;
		SuperCamManager.PlaySequence(GetLevelSequence(LevelSequence.WAVE_OUT), sequence => { outDone = true; });
		if (runOutro)
		{
			for (int i = 0; i < players.Count; i++)
			{
				players[i].RunToNextFight();
			}
			yield return new WaitForSeconds(RUN_OUTRO_TIME);
		}
		while (!outDone)
		{
			yield return null;
		}

		ClearWaveTransitionObjects();
		CurrentWaveIndex = (int)CurrentWaveIndex + 1;
		battleWaveStats = new BattleWaveStats((int)CurrentWaveIndex + 1);
		UnityEngine.Debug.Log("[Battle] Wave " + ((int)CurrentWaveIndex + 1) + "/" + WaveCount);

		for (int i = 0; i < players.Count; i++)
		{
			players[i].ResetToBattleStartState();
			players[i].ResetAbilityQueue();
		}
		List<ActorController> newActors = ConstructWave((int)CurrentWaveIndex);
		InitTurnOrder(-1);
		if (BattleHud != null)
		{
			BattleHud.SetUpRibbonBar();
			if (BattleHud.WaveCount != null)
			{
				BattleHud.WaveCount.text = ((int)CurrentWaveIndex + 1) + "/" + WaveCount;
			}
		}

		bool inDone = false;
		SuperCamManager.PlaySequence(GetLevelSequence(LevelSequence.WAVE_IN), sequence => { inDone = true; });
		for (int i = 0; i < newActors.Count; i++)
		{
			BringOnStage(newActors[i]);
		}
		while (!inDone)
		{
			yield return null;
		}
		List<ActorController> all = new List<ActorController>(Factory.ActorPool);
		yield return StartCoroutine(WaitForActorsIdle(all));
		yield return StartCoroutine(BattleReady(newActors));

		SelectDefaultTargets();
		SetIdleCamera();
		WaveComplete = false;
		BeginFight();
	}

	/// <summary>
	/// Builds the actors of one opponent wave; they join the HUD, the hazards and the relay.
	/// </summary>
	private List<ActorController> ConstructWave(int waveIndex)
	{
		List<CharacterPlacement> wave = new List<CharacterPlacement>();
		if (_config != null && _config.OpponentLayout != null)
		{
			for (int i = 0; i < _config.OpponentLayout.Count; i++)
			{
				CharacterPlacement p = _config.OpponentLayout[i];
				if (p != null && p.IsValid && p.WaveIndex == waveIndex)
				{
					wave.Add(p);
				}
			}
		}
		return ConstructSide(wave, OPPONENT);
	}

	private List<ActorController> ConstructSide(List<CharacterPlacement> placements, string owner)
	{
		List<ActorController> built = new List<ActorController>();
		if (placements == null)
		{
			return built;
		}
		for (int i = 0; i < placements.Count; i++)
		{
			CharacterPlacement p = placements[i];
			if (p == null || !p.IsValid)
			{
				continue;
			}
			p.SetPositioning(GetObjectStartPosition(owner, p.PositionIndex), GetObjectSpawnPosition(owner, p.PositionIndex));
		}
		Factory.ConstructActors(placements, owner, actors => built = actors);
		HazardManager.Instance.AddPassiveAbilities(built);
		for (int i = 0; i < built.Count; i++)
		{
			// Abilities added by the hazards take part in the relay too.
			RegisterAbilities(built[i]);
			built[i].InitComplete();
			UnityEngine.Debug.Log("[Battle] " + owner + " " + built[i] + " hp " + built[i].Health + " init " + built[i].Initiative);
		}
		return built;
	}

	private void RegisterAbilities(ActorController actor)
	{
		for (int i = 0; i < actor.AbilityControllers.Count; i++)
		{
			AbilityController ability = actor.AbilityControllers[i];
			if (ability == null)
			{
				continue;
			}
			ability.RegisterForEvents(this);
			for (int j = 0; j < ability.PropertyControllers.Count; j++)
			{
				if (ability.PropertyControllers[j] != null)
				{
					ability.PropertyControllers[j].RegisterForEvents(this);
				}
			}
		}
	}

	private void BringOnStage(ActorController actor)
	{
		if (actor == null || actor.ActorSpec == null)
		{
			return;
		}
		actor.BattleIntro();
		if (actor.ActorSpec.RunToStartingPosition)
		{
			GameObject start = GetObjectStartPosition(actor.OwnerID, actor.PositionIndex);
			actor.RunToPoint(start.transform.position);
		}
	}

	/// <summary>
	/// Waits for the actors running to their marks. One still running after RUN_IN_LIMIT seconds (its
	/// root motion never carried it there) is put back in its start state and drifts to its mark idle.
	/// </summary>
	private IEnumerator WaitForActorsIdle(List<ActorController> actors)
	{
		bool moving = true;
		float waited = 0f;
		while (moving)
		{
			if (waited > RUN_IN_LIMIT)
			{
				for (int i = 0; i < actors.Count; i++)
				{
					if (actors[i] != null && actors[i].ActorState == ActorController.ActorStates.MOVING)
					{
						UnityEngine.Debug.LogWarning("[Battle] " + actors[i] + " did not reach its mark");
						actors[i].ResetToBattleStartState();
					}
				}
				yield break;
			}
			waited += Time.deltaTime;
			moving = false;
			for (int i = 0; i < actors.Count; i++)
			{
				if (actors[i] != null && !actors[i].Dead && actors[i].ActorState == ActorController.ActorStates.MOVING)
				{
					moving = true;
				}
			}
			if (moving)
			{
				yield return null;
			}
		}
	}

	private IEnumerator BattleReady(List<ActorController> actors)
	{
		float wait = 0f;
		for (int i = 0; i < actors.Count; i++)
		{
			if (actors[i] != null && actors[i].ActorSpec != null && !actors[i].Dead)
			{
				wait = Mathf.Max(wait, actors[i].BattleReady());
			}
		}
		if (wait > 0f)
		{
			yield return new WaitForSeconds(wait);
		}
	}

	private IEnumerator WaitForDeathOutros()
	{
		bool playing = true;
		while (playing)
		{
			playing = false;
			List<ActorController> actors = new List<ActorController>(Factory.ActorPool);
			actors.AddRange(Factory.Inactive);
			for (int i = 0; i < actors.Count; i++)
			{
				if (actors[i] != null && (actors[i].PlayingDeathOutro || (actors[i].Dying && !actors[i].Dead)))
				{
					playing = true;
				}
			}
			if (playing)
			{
				yield return null;
			}
		}
	}

	private void ClearWaveTransitionObjects()
	{
		for (int i = 0; i < RemoveOnWaveTransition.Count; i++)
		{
			if (RemoveOnWaveTransition[i] != null)
			{
				Destroy(RemoveOnWaveTransition[i]);
			}
		}
		RemoveOnWaveTransition.Clear();
	}

	// ================================================================================================================
	// RESULTS ========================================================================================================

	/// <summary>
	/// A campaign battle against the server gets one revive offer; otherwise the battle is lost.
	/// </summary>
	private void OnPlayerSideDefeated()
	{
		if (!_reviveOffered && _fightType == FightType.TYPE_NORMAL && _config != null && _config.Campaign != null && Setup.ShouldCallServer())
		{
			_reviveOffered = true;
			PostBattleEvent(BattleManagerEvents.SHOW_REVIVE);
			GameObject window = WindowsManager.Instance.OpenWindow(CM.BATTLE_REVIVE_PREFAB, UILayer.POPUP);
			UI.RevivePopupController popup = window != null ? window.GetComponent<UI.RevivePopupController>() : null;
			if (popup != null)
			{
				popup.Init(() => EndBattle(false), RevivePlayerSide);
				return;
			}
		}
		EndBattle(false);
	}

	private void RevivePlayerSide()
	{
		List<ActorController> dead = new List<ActorController>(Factory.Inactive);
		dead.AddRange(Factory.ActorPool);
		int reviving = 0;
		for (int i = 0; i < dead.Count; i++)
		{
			ActorController a = dead[i];
			if (a == null || a.OwnerID != PLAYER || !a.Dead)
			{
				continue;
			}
			reviving++;
			ReviveActor(a, () =>
			{
				reviving--;
				if (reviving == 0)
				{
					InitTurnOrder(-1);
					WaveComplete = false;
					StartTurn();
				}
			}, true);
		}
	}

	/// <summary>
	/// The battle is over: victory poses, then the result goes to the server and the results
	/// screen opens.
	/// </summary>
	private void EndBattle(bool win)
	{
		if (BattleState != BattleStates.RUNNING)
		{
			return;
		}
		BattleState = BattleStates.RESULTS;
		PlayerWon = win;
		WaveComplete = true;
		UnityEngine.Debug.Log("[Battle] " + (win ? "Victory" : "Defeat") + " after " + TurnCount + " turns (winner: " + (win ? PLAYER : OPPONENT) + ")");

		SetTimeScaleLock(false);
		SetBattleTimeScale(1f);
		if (ClientManager.Instance != null && ClientManager.Instance.PVPService != null && IsPVP())
		{
			ClientManager.Instance.PVPService.StopTurnTimer();
		}
		List<ActorController> winners = Factory.GetActorsByOwner(win ? PLAYER : OPPONENT);
		for (int i = 0; i < winners.Count; i++)
		{
			winners[i].PlayAnimState(ActorController.VICTORY_INTRO_ID);
		}
		if (BattleHud != null)
		{
			BattleHud.ToggleDisplay(false);
		}
		ToggleAllHeathBars(false);
		StoreEventHealth();
		ReportBattleResult(win);
		StartCoroutine(ResultsRoutine(win));
	}

	private IEnumerator ResultsRoutine(bool win)
	{
		yield return new WaitForSeconds(RESULTS_DELAY);

		if (IsPVP())
		{
			if (_fightType == FightType.TYPE_PVP_TRAINING || ClientManager.Instance == null || ClientManager.Instance.PVPService == null || !Setup.ShouldCallServer())
			{
				ShowPVPResults(win, null);
				yield break;
			}
			ClientManager.Instance.PVPService.SendMatchComplete(win ? 1 : 0, CountDead(OPPONENT), (err, res) =>
			{
				ShowPVPResults(win, res);
			});
			yield break;
		}

		if (_config != null && _config.Campaign != null && Setup.ShouldCallServer() && CampaignManager.Instance != null)
		{
			CampaignManager.CompleteCampaignConfig completeConfig = new CampaignManager.CompleteCampaignConfig();
			completeConfig.Data = _config.Campaign;
			completeConfig.IsEventBattle = _config.ModeData != null && _config.ModeData.IsEventBattle;
			completeConfig.HealthUsed = GetHealthUsed();
			CampaignManager.Instance.CompleteCampaign(completeConfig, GetStarRating(win), (err, res) =>
			{
				if (err != null)
				{
					UnityEngine.Debug.LogError("[Battle] Campaign completion failed: " + err);
				}
				ShowCampaignResults(win, res);
			});
			yield break;
		}
		ShowCampaignResults(win, null);
	}

	private void ShowCampaignResults(bool win, CampaignCompletedResponse result)
	{
		UnityEngine.Debug.Log("[Battle] Results: " + (win ? "win" : "loss") + (result != null ? ", campaign completed" : string.Empty));
		// The win screen shows the server's rewards; without them (offline) the battle just returns.
		if (_config == null || _config.Campaign == null || WindowsManager.Instance == null || (win && result == null))
		{
			ReturnFromBattle(result);
			return;
		}

		UI.ResultsConfig config = new UI.ResultsConfig();
		config.Win = win;
		config.Result = result;
		config.OldUserLevel = _oldUserLevel;
		config.OldUserXP = _oldUserXP;
		config.OldCharacter = _oldCharacter;
		config.CampaignData = _config.Campaign;
		config.StarRating = GetStarRating(win);

		// A Rainbow Road wave has its own results; their continue goes back to the Rainbow Road screen.
		if (_config.ModeData != null && _config.ModeData.IsEventBattle)
		{
			GameObject eventWindow = WindowsManager.Instance.OpenWindow(win ? CM.RAINBOW_ROAD_RESULTS_WIN_PREFAB : CM.RAINBOW_ROAD_RESULTS_LOSE_PREFAB, UILayer.POPUP);
			UI.RainbowRoadBattleResultsController eventPopup = eventWindow != null ? eventWindow.GetComponent<UI.RainbowRoadBattleResultsController>() : null;
			if (eventPopup != null)
			{
				eventPopup.Init(config, () => ReturnFromBattle(result));
				return;
			}
		}
		GameObject window = WindowsManager.Instance.OpenWindow(win ? CM.BATTLE_RESULTS_PREFAB : CM.BATTLE_RESULTS_LOSE_PREFAB, UILayer.POPUP);
		UI.BattleResultsPopupController popup = window != null ? window.GetComponent<UI.BattleResultsPopupController>() : null;
		if (popup == null)
		{
			ReturnFromBattle(result);
			return;
		}
		popup.Init(config, () => ReturnFromBattle(result), ReplayBattle);
	}

	private void ShowPVPResults(bool win, PVPMatchCompleteResponse response)
	{
		UnityEngine.Debug.Log("[Battle] PVP results: " + (win ? "win" : "loss"));
		UI.PVPPostBattleController.PVPResultsConfig config = new UI.PVPPostBattleController.PVPResultsConfig();
		config.win = win;
		config.playerStars = CountDead(OPPONENT);
		config.opponentStars = CountDead(PLAYER);
		// What the server settled: the trophies won or lost and the stars added to the star chest.
		config.TrophyDelta = response != null ? response.TrophyDelta : 0;
		config.StarsReceived = response != null ? response.StarsReceived : 0;
		config.matchResponse = response;
		config.sceneID = _config != null ? _config.LevelID : string.Empty;
		config.oldPvpInfo = _config != null && _config.ModeData != null ? _config.ModeData.PvpInfo : null;
		ActorController player = GetPlayerActor(true);
		ActorController opponent = FindActor(Factory.ActorPool, OPPONENT, 0, true) ?? FindActor(Factory.Inactive, OPPONENT, 0, true);
		config.playedCharId = player != null && player.CharacterBase != null ? player.CharacterBase.ID : string.Empty;
		config.opponentCharId = opponent != null && opponent.CharacterBase != null ? opponent.CharacterBase.ID : string.Empty;

		GameObject window = WindowsManager.Instance != null ? WindowsManager.Instance.OpenWindow(CM.PVP_POST_BATTLE_SCREEN_PREFAB, UILayer.POPUP) : null;
		UI.PVPPostBattleController popup = window != null ? window.GetComponent<UI.PVPPostBattleController>() : null;
		if (popup != null)
		{
			popup.Init(config);
			return;
		}
		ReturnFromBattle(null);
	}

	/// <summary>
	/// Back to the campaign (with the completed node) or to the PVP screen; in the tutorial, on to its next battle or the hub.
	/// </summary>
	private void ReturnFromBattle(CampaignCompletedResponse result)
	{
		if (GameModeManager.Instance == null)
		{
			return;
		}
		if (IsPVP())
		{
			GameModeManager.Instance.SetMode(GameModeManager.GameModeType.PVPMode, new PVPMode.Config(), null);
			return;
		}
		CampaignData campaign = _config != null ? _config.Campaign : null;
		if (campaign == null)
		{
			GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, null, null);
			return;
		}
		if (_config.ModeData != null && _config.ModeData.IsEventBattle)
		{
			EventCampaignMode.Config eventConfig = new EventCampaignMode.Config();
			eventConfig.CompletedCampaign = PlayerWon ? campaign : null;
			GameModeManager.Instance.SetMode(GameModeManager.GameModeType.EventCampaignMode, eventConfig, null);
			return;
		}
		// The tutorial's battles (chapter 0) follow one another, then the hub: FtueManager picks which.
		if (Setup.FTEEnabled && campaign.Chapter == 0)
		{
			FtueManager.Instance.LoadNextFTEBattle();
			return;
		}
		CampaignMode.Config config = new CampaignMode.Config();
		config.ChapterToLoad = campaign.Chapter;
		config.DifficultyToLoad = campaign.Difficulty;
		config.CampaignToOpen = campaign.ID;
		if (PlayerWon)
		{
			config.CompletedCampaign = campaign;
			config.NewChapterUnlocked = result != null && result.NewChapterUnlocked;
			config.LastAvailableChapterComplete = result != null && result.LastAvailableChapterComplete;
		}
		GameModeManager.Instance.SetMode(GameModeManager.GameModeType.CampaignMode, config, null);
	}

	private void ReplayBattle()
	{
		if (_config == null || _config.Campaign == null || CampaignManager.Instance == null)
		{
			return;
		}
		BattleMode.ModeData data = _config.ModeData;
		CampaignManager.Instance.StartCampaign(_config.Campaign, (err, drops) =>
		{
			if (err == null)
			{
				GameModeManager.Instance.SetMode(GameModeManager.GameModeType.BattleMode, data, null, true);
			}
		});
	}

	/// <summary>
	/// The node's goals, as StarInfoPopupController shows them: a star for the win, one for a win
	/// within its turn goal (every actor's turn counts), one for the hero's health left at or above
	/// its health goal (a fraction of the hero's health); 0 on a loss. A battle without a node (PVP)
	/// has the win's star alone.
	/// </summary>
	private int GetStarRating(bool win)
	{
		CampaignData node = _config != null ? _config.Campaign : null;
		if (!win || node == null)
		{
			return win ? 1 : 0;
		}
		ActorController lead = GetPlayerActor(true);
		int stars = 1;
		if (TurnCount <= node.TurnReqForStar)
		{
			stars++;
		}
		if (lead != null && !lead.Dead && (int)lead.Health >= node.HealthReqForStar * (int)lead.MaxHealth)
		{
			stars++;
		}
		return stars;
	}

	private int GetHealthUsed()
	{
		ActorController lead = GetPlayerActor(true);
		if (lead == null)
		{
			return 0;
		}
		return GetHealthUsed(lead);
	}

	/// <summary>
	/// Health the actor is missing; all of it once fallen.
	/// </summary>
	private static int GetHealthUsed(ActorController actor)
	{
		if (actor.Dead || actor.Dying)
		{
			return (int)actor.MaxHealth;
		}
		return Mathf.Max(0, (int)actor.MaxHealth - (int)actor.Health);
	}

	/// <summary>
	/// A Rainbow Road battle: each hero comes in with the health it has left on the road
	/// (the hero select lets only standing heroes in).
	/// </summary>
	private void ApplyEventHealth()
	{
		if (_config.ModeData == null || !_config.ModeData.IsEventBattle)
		{
			return;
		}
		List<ActorController> players = Factory.GetActorsByOwner(PLAYER);
		for (int i = 0; i < players.Count; i++)
		{
			int used = EventBattleUtility.GetCharacterHealthUsed(players[i].CharacterBase.ID);
			players[i].Health = Mathf.Clamp((int)players[i].MaxHealth - used, 1, (int)players[i].MaxHealth);
		}
	}

	/// <summary>
	/// A Rainbow Road battle leaves on each hero the health it used, for the road's next waves.
	/// </summary>
	private void StoreEventHealth()
	{
		if (_config == null || _config.ModeData == null || !_config.ModeData.IsEventBattle)
		{
			return;
		}
		List<ActorController> actors = new List<ActorController>(Factory.ActorPool);
		actors.AddRange(Factory.Inactive);
		for (int i = 0; i < actors.Count; i++)
		{
			if (actors[i] != null && actors[i].OwnerID == PLAYER && actors[i].CharacterBase != null)
			{
				EventBattleUtility.SetCharacterHealthUsed(actors[i].CharacterBase.ID, GetHealthUsed(actors[i]));
			}
		}
	}

	private int CountDead(string owner)
	{
		int dead = 0;
		List<ActorController> actors = new List<ActorController>(Factory.ActorPool);
		actors.AddRange(Factory.Inactive);
		for (int i = 0; i < actors.Count; i++)
		{
			if (actors[i] != null && actors[i].OwnerID == owner && (actors[i].Dead || actors[i].Dying))
			{
				dead++;
			}
		}
		return dead;
	}

	// ================================================================================================================
	// TARGETING ======================================================================================================

	/// <summary>
	/// Marks target as its side's target (only one per side). A target the player picks in a live
	/// match is sent to the opponent.
	/// </summary>
	public void SelectNewTarget(ActorController target, bool userSelected)
	{
		if (target == null)
		{
			return;
		}
		List<ActorController> actors = Factory.ActorPool;
		for (int i = 0; i < actors.Count; i++)
		{
			if (actors[i] != null && actors[i] != target && actors[i].OwnerID == target.OwnerID)
			{
				actors[i].Target(false);
			}
		}
		target.Target(true);
		_currentTarget = target;
		// Only the player's choice or the player's side acting sets what the player's cards aim at.
		if (target.OwnerID == OPPONENT && (userSelected || (ActorController.CurrentTurn != null && ActorController.CurrentTurn.OwnerID == PLAYER)))
		{
			_lastTargetOfPC = target;
		}
		if (BattleHud != null)
		{
			BattleHud.UpatePowerToTarget(target);
			BattleHud.MarkDirty();
		}
		if (userSelected && target.OwnerID == OPPONENT && IsLivePVP() && ClientManager.Instance != null && ClientManager.Instance.PVPService != null)
		{
			ClientManager.Instance.PVPService.SendTargetChange((int)target.UniqueGameID);
		}
	}

	public void SelectNewTarget(int uniqueId)
	{
		SelectNewTarget(Factory.GetActorByUniqueID(uniqueId), false);
	}

	/// <summary>
	/// The player's cards aim at the opponent the player last picked, or else at the first one
	/// standing, as the ability previews do.
	/// </summary>
	private void SelectPlayerTarget()
	{
		if (BattleState != BattleStates.RUNNING)
		{
			return;
		}
		ActorController target = GetLastTargetOfPC();
		if (target == null || target.Dying)
		{
			target = null;
			List<ActorController> opponents = Factory.GetActorsByOwner(OPPONENT);
			for (int i = 0; i < opponents.Count && target == null; i++)
			{
				if (!opponents[i].Dying)
				{
					target = opponents[i];
				}
			}
		}
		SelectNewTarget(target, false);
	}

	/// <summary>
	/// Each side keeps a living target: when its target is gone, the first living actor is chosen.
	/// </summary>
	private void SelectDefaultTargets()
	{
		string[] owners = { OPPONENT, PLAYER };
		for (int o = 0; o < owners.Length; o++)
		{
			if (GetActiveTargetUniqueID(owners[o]) >= 0)
			{
				continue;
			}
			List<ActorController> living = Factory.GetActorsByOwner(owners[o]);
			for (int i = 0; i < living.Count; i++)
			{
				if (!living[i].Dying)
				{
					SelectNewTarget(living[i], false);
					break;
				}
			}
		}
	}

	// ================================================================================================================
	// STAGE ==========================================================================================================

	/// <summary>
	/// The mark an actor of owner fights from, "friendly_start_N" / "enemy_start_N" in the layout.
	/// </summary>
	public GameObject GetObjectStartPosition(string owner, int index)
	{
		return GetLocator(GameplayUtility.GetLocatorIDForOwner(owner) + "_start_" + index, LevelLayout);
	}

	public GameObject GetObjectStartPosition(string owner)
	{
		return GetObjectStartPosition(owner, 0);
	}

	/// <summary>
	/// Where an actor that runs in appears, "friendly_spawn_N" / "enemy_spawn_N".
	/// </summary>
	public GameObject GetObjectSpawnPosition(string owner, int index)
	{
		return GetLocator(GameplayUtility.GetLocatorIDForOwner(owner) + "_spawn_" + index, LevelLayout);
	}

	/// <summary>
	/// What the actors of owner face when idle, "friendly_look" / "enemy_look".
	/// </summary>
	public GameObject GetOwnerLookPosition(string owner)
	{
		return GetLocator(GameplayUtility.GetLocatorIDForOwner(owner) + "_look", LevelLayout);
	}

	/// <summary>
	/// Finds the locator in container. A locator the level layout lacks is added at the standard
	/// formation position: the friendly side left of the stage centre, the enemy side right of it,
	/// slots two units apart.
	/// </summary>
	public GameObject GetLocator(string locatorID, GameObject container)
	{
		if (container == null || string.IsNullOrEmpty(locatorID))
		{
			return null;
		}
		GameObject locator = Utils.FindGameObject(locatorID, container, false);
		if (locator != null || container != LevelLayout)
		{
			return locator;
		}
		locator = new GameObject(locatorID);
		locator.transform.SetParent(container.transform, false);
		locator.transform.localPosition = GetDefaultLocatorPosition(locatorID);
		if (locatorID.Contains("_start_") || locatorID.Contains("_spawn_"))
		{
			bool friendly = locatorID.StartsWith("friendly");
			locator.transform.LookAt(container.transform.position + new Vector3(friendly ? 1f : -1f, 0f, 0f) * 100f);
		}
		return locator;
	}

	private static Vector3 GetDefaultLocatorPosition(string locatorID)
	{
		float side = locatorID.StartsWith("friendly") ? -1f : 1f;
		int slot = 0;
		int underscore = locatorID.LastIndexOf('_');
		if (underscore >= 0)
		{
			int.TryParse(locatorID.Substring(underscore + 1), out slot);
		}
		// Slot 0 in the middle, slot 1 behind on one flank, slot 2 on the other.
		float depth = slot == 0 ? 0f : (slot == 1 ? -2f : 2f);
		if (locatorID.Contains("_start_"))
		{
			return new Vector3(side * (slot == 0 ? 3f : 4f), 0f, depth);
		}
		if (locatorID.Contains("_spawn_"))
		{
			return new Vector3(side * 12f, 0f, depth);
		}
		if (locatorID.EndsWith("_look"))
		{
			return new Vector3(-side * 3f, 0f, 0f);
		}
		if (locatorID.Contains("_center_air"))
		{
			return new Vector3(side * 3f, 1.5f, 0f);
		}
		return new Vector3(side * 3f, 0f, 0f);
	}

	private void LoadLevelLayout()
	{
		string path = LevelInfoList.Instance != null ? LevelInfoList.Instance.GetLevelLayout(_config.LevelID, _fightType) : "LevelLayouts/Default_Level_Layout";
		GameObject prefab = Resources.Load(path) as GameObject;
		LevelLayout = prefab != null ? Instantiate(prefab) : new GameObject();
		LevelLayout.name = "LevelLayout";
	}

	// ================================================================================================================
	// HUD AND CAMERA =================================================================================================

	public void CreateActorUIDisplay(ActorController actor)
	{
		// The player's lead is shown by the HUD itself.
		if (actor == null || actor.IsPC() || _actorDisplays.ContainsKey(actor))
		{
			return;
		}
		GameObject bar = UI.UIManager.LoadPrefab(CM.ENEMY_BAR_PREFAB, true, true, AssetStorage.TEMPORARY);
		if (bar == null)
		{
			return;
		}
		if (WindowsManager.Instance != null)
		{
			WindowsManager.Instance.AddToCanvas(bar, UILayer.SCREEN);
		}
		UI.EnemyUIController display = bar.GetComponent<UI.EnemyUIController>();
		if (display == null)
		{
			Destroy(bar);
			return;
		}
		display.Init(actor);
		_actorDisplays[actor] = display;
	}

	public void ToggleAllHeathBars(bool on)
	{
		foreach (UI.EnemyUIController display in _actorDisplays.Values)
		{
			if (display != null)
			{
				display.ToggleDisplay(on);
			}
		}
	}

	/// <summary>
	/// While blocked (waiting for the PVP opponent), ability cards cannot be played.
	/// </summary>
	public void ToggleAbilityInputBlocker(bool on)
	{
		AbilityInputBlocked = on;
		if (BattleHud != null)
		{
			BattleHud.MarkDirty();
		}
	}

	/// <summary>
	/// A card the player selected on the HUD is played by the player's lead.
	/// </summary>
	public void OnAbilitySelected(string id)
	{
		ActorController player = GetPlayerActor(false);
		if (player == null)
		{
			return;
		}
		AbilityController ability = player.GetAbility(id);
		if (!CanActorActivateAbility(player, ability))
		{
			return;
		}
		player.ActivateAbility(player.GetAbilityConfig(ability), ability);
	}

	private void SetupHud()
	{
		ActorController player = GetPlayerActor(false);
		if (player == null)
		{
			return;
		}
		GameObject hud = UI.UIManager.LoadPrefab(_fightType == FightType.TYPE_NORMAL ? CM.BATTLE_HUD_PREFAB : CM.PVP_BATTLE_HUD_PREFAB, true, true, AssetStorage.TEMPORARY);
		if (hud == null)
		{
			return;
		}
		if (WindowsManager.Instance != null)
		{
			WindowsManager.Instance.AddToCanvas(hud, UILayer.SCREEN);
		}
		BattleHud = hud.GetComponent<UI.BattleHudController>();
		if (BattleHud == null)
		{
			return;
		}
		ActorController enemy = Factory.GetActorByOwnerAndPosition(OPPONENT, 0);
		try
		{
			BattleHud.Init(player, enemy, _config.ModeData != null ? _config.ModeData.PvpInfo : null);
		}
		catch (Exception e)
		{
			// The battle is played without a HUD that cannot be set up (offline there is no user):
			// the player's lead then acts like the other AI actors.
			UnityEngine.Debug.LogError("[Battle] The HUD could not be set up, the battle goes on without it: " + e);
			Destroy(hud);
			BattleHud = null;
			return;
		}
		BattleHud.RegisterHandlers(this);
		BattleHud.SetUpRibbonBar();
		BattleHud.UpdateHazardDisplay();
		if (BattleHud.WaveCount != null)
		{
			BattleHud.WaveCount.text = "1/" + WaveCount;
		}
		BattleHud.ToggleDisplay(false);
	}

	private enum LevelSequence
	{
		INTRO,
		IDLE,
		WAVE_OUT,
		WAVE_IN,
	}

	private string GetLevelSequence(LevelSequence sequence)
	{
		string level = _config != null ? _config.LevelID : string.Empty;
		LevelInfoList levels = LevelInfoList.Instance;
		switch (sequence)
		{
			case LevelSequence.INTRO:
				return levels != null ? levels.GetLevelIntroSequence(level, _fightType) : "s_battle_intro";
			case LevelSequence.WAVE_OUT:
				return levels != null ? levels.GetWaveTransitionOutSequence(level, _fightType) : "s_battle_wave_transition_out_default";
			case LevelSequence.WAVE_IN:
				return levels != null ? levels.GetWaveTransitionInSequence(level, _fightType) : "s_battle_wave_transition_in_default";
			default:
				return levels != null ? levels.GetLevelIdleSequence(level, _fightType) : "s_battle_idle_default";
		}
	}

	private LevelInfoList.LevelInfo GetLevelInfo()
	{
		if (LevelInfoList.Instance == null || _config == null)
		{
			return null;
		}
		return LevelInfoList.Instance.GetLevel(_config.LevelID);
	}

	private void SetIdleCamera()
	{
		SuperCamManager.SetIdleSequence(GetLevelSequence(LevelSequence.IDLE), true);
	}

	private void PlayLevelMusic()
	{
		LevelInfoList.LevelInfo info = GetLevelInfo();
		if (info == null || AudioManager.Instance == null)
		{
			return;
		}
		AudioManager.Instance.PlayMusic(info.defaultMusic, info.musicVolume);
		AudioManager.Instance.PlayAmbience(info.defaultAmbience, info.ambienceVolume);
	}

	// ================================================================================================================
	// TIME ===========================================================================================================

	/// <summary>
	/// Ignored while locked (fast forward chosen on the HUD keeps effects from changing it).
	/// </summary>
	public void SetBattleTimeScale(float scale)
	{
		if (_timeScaleLocked)
		{
			return;
		}
		GameTimeScale = scale;
		Time.timeScale = scale;
	}

	public void SetTimeScaleLock(bool locked)
	{
		_timeScaleLocked = locked;
	}

	/// <summary>
	/// The speed-up cue of the fast forward step.
	/// </summary>
	public void RefreshFastForwardAudio(int index)
	{
		if (AudioManager.Instance != null)
		{
			AudioManager.Instance.PlayFromAudioBank("battle_fast_forward_" + index);
		}
	}

	// ================================================================================================================
	// EMPOWERMENT ====================================================================================================

	public void TrackEmpoweredAbility(int actorId, string abilityId)
	{
		List<string> abilities;
		if (!EmpoweredAbilities.TryGetValue(actorId, out abilities))
		{
			abilities = new List<string>();
			EmpoweredAbilities.Add(actorId, abilities);
		}
		if (!abilities.Contains(abilityId))
		{
			abilities.Add(abilityId);
		}
	}

	public void UntrackEmpoweredAbility(int actorId, string abilityId)
	{
		List<string> abilities;
		if (!EmpoweredAbilities.TryGetValue(actorId, out abilities))
		{
			return;
		}
		abilities.Remove(abilityId);
		if (abilities.Count == 0)
		{
			EmpoweredAbilities.Remove(actorId);
		}
	}

	// ================================================================================================================
	// PVP ============================================================================================================

	/// <summary>
	/// The local player's lead reports its actions to the match (live and asynchronous).
	/// </summary>
	public bool CanSendPVPActions(ActorController actor)
	{
		if (actor == null || !actor.IsPC() || PVPOpponentHasQuit)
		{
			return false;
		}
		if (_fightType != FightType.TYPE_PVP && _fightType != FightType.TYPE_PVP_ASYNC)
		{
			return false;
		}
		return ClientManager.Instance != null && ClientManager.Instance.PVPService != null && Setup.ShouldCallServer();
	}

	/// <summary>
	/// The opponent's action from the match: its actor uses the ability on the chosen target.
	/// </summary>
	public void DoPVPAbility(PVPAction action)
	{
		if (action == null || BattleState != BattleStates.RUNNING)
		{
			return;
		}
		ActorController source = Factory.GetActorByUniqueID(action.pos_index);
		if (source == null || source.Dead)
		{
			return;
		}
		AbilityController ability = source.GetAbility(action.action_id);
		if (ability == null)
		{
			UnityEngine.Debug.LogError("[Battle] PVP action with unknown ability " + action.action_id);
			return;
		}
		ActorController target = Factory.GetActorByUniqueID(action.target);
		if (target != null)
		{
			SelectNewTarget(target, false);
		}
		AbilityController.Config config = source.GetAbilityConfig(ability);
		config.OnComplete = (used, success) =>
		{
			source.OnAbilityComplete(used, success);
			// The opponent's move is over: the player's cards aim at the player's choice again.
			SelectPlayerTarget();
		};
		source.ActivateAbility(config, ability);
	}

	/// <summary>
	/// The opponent left the match: the player wins.
	/// </summary>
	public void PVPOpponentQuit()
	{
		if (PVPOpponentHasQuit)
		{
			return;
		}
		PVPOpponentHasQuit = true;
		UnityEngine.Debug.Log("[Battle] Opponent left the match");
		EndBattle(true);
	}

	/// <summary>
	/// Shows the opponent's emote and tells listeners (the emote AI answers emotes).
	/// </summary>
	public void OnEmoteReceived(string emoteId)
	{
		if (BattleHud != null)
		{
			BattleHud.OnEmoteReceived(emoteId);
		}
		ActorController opponent = Factory.GetActorByOwnerAndPosition(OPPONENT, 0);
		if (opponent != null)
		{
			opponent.LastEmoteSent = emoteId;
		}
		BattleManagerEventArgs args = new BattleManagerEventArgs();
		args.BattleManagerEventCategory = BattleManagerEventCategories.UI;
		args.UIEvent = BattleUIEvents.EMOTE_RECEIVED;
		args.Initiator = opponent;
		args.Args = emoteId;
		Relay(args);
	}

	/// <summary>
	/// A PVP match is won on the heroes: a side whose hero (position 0) has fallen is beaten, its
	/// companions standing or not. Each action sent to the match carries both heroes' cards.
	/// </summary>
	private bool IsPVPHeroDown(string owner)
	{
		if (!IsPVP())
		{
			return false;
		}
		ActorController hero = Factory.GetActorByOwnerAndPosition(owner, 0);
		return hero == null || hero.Dying;
	}

	private bool IsPVP()
	{
		return _fightType == FightType.TYPE_PVP || _fightType == FightType.TYPE_PVP_ASYNC || _fightType == FightType.TYPE_PVP_TRAINING;
	}

	/// <summary>
	/// A match against another player who is playing now (not async, not training).
	/// </summary>
	private bool IsLivePVP()
	{
		if (_fightType != FightType.TYPE_PVP || !Setup.ShouldCallServer())
		{
			return false;
		}
		return ClientManager.Instance == null || ClientManager.Instance.PVPService == null || !ClientManager.Instance.PVPService.IsAsync;
	}

	private void ReplayOutput(OutputData output)
	{
		if (output == null)
		{
			return;
		}
		output.Source = Factory.GetActorByUniqueID(output.SourceUID);
		output.Target = Factory.GetActorByUniqueID(output.TargetUID);
		if (output.Target == null)
		{
			return;
		}
		// Generic actions (mana, special, turn gauge) change the attribute directly.
		if (string.IsNullOrEmpty(output.PropertyID) || output.PropertyID == "none")
		{
			if (!string.IsNullOrEmpty(output.AttributeID))
			{
				output.TotalApplied = ActorAttributeMappings.AdjustAttributeByID(output.Target, output.AttributeID, output.OutputValue, GameplayCommon.ModTypes.ADD);
			}
			return;
		}
		if (output.Source == null)
		{
			return;
		}
		AbilityController ability = output.Source.GetAbility(output.AbilityID);
		PropertyController property = ability != null ? ability.GetAbilityProperty(output.PropertyID) : null;
		if (property == null)
		{
			return;
		}
		output.Controller = property;
		output.Data = property.GetPropertyData();
		if (output.Data == null)
		{
			return;
		}
		property.ReApply(output, output.Source, output.Target);
		output.ActivatedExternally();
	}

	private void RestoreEquippedAbilities(List<EquippedAbilityData> equipped)
	{
		if (equipped == null)
		{
			return;
		}
		for (int i = 0; i < equipped.Count && i < 2; i++)
		{
			string owner = PVPSlot == i ? PLAYER : OPPONENT;
			ActorController actor = Factory.GetActorByOwnerAndPosition(owner, 0);
			if (actor == null || equipped[i] == null)
			{
				continue;
			}
			actor.ClearEquipped();
			List<string> ids = equipped[i].AbilityIDs;
			for (int j = 0; j < ids.Count; j++)
			{
				AbilityController ability = actor.GetAbility(ids[j]);
				if (ability == null)
				{
					continue;
				}
				// The first four are the hand, a fifth is the next card.
				if (j < 4)
				{
					actor.EquipAbility(ability);
				}
				else
				{
					actor.SetNextAbility(ability);
				}
			}
		}
	}

	private void RestoreEmpoweredAbilities(List<EmpoweredAbilityData> empowered)
	{
		if (empowered == null)
		{
			return;
		}
		for (int i = 0; i < empowered.Count; i++)
		{
			ActorController actor = Factory.GetActorByUniqueID(empowered[i].ActorUID);
			AbilityController ability = actor != null ? actor.GetAbility(empowered[i].AbilityID) : null;
			if (ability != null)
			{
				ability.ActivateEmpowered(empowered[i].Count);
			}
		}
	}

	private void RestoreActiveProperties(List<ActivePropertyData> properties)
	{
		if (properties == null)
		{
			return;
		}
		Dictionary<ActorController, Dictionary<ActorPropertiesControl.ActiveProperty, int>> byTarget = new Dictionary<ActorController, Dictionary<ActorPropertiesControl.ActiveProperty, int>>();
		for (int i = 0; i < properties.Count; i++)
		{
			ActivePropertyData data = properties[i];
			ActorController target = Factory.GetActorByUniqueID(data.TargetUID);
			ActorController source = Factory.GetActorByUniqueID(data.SourceUID);
			if (target == null || (source == null && !string.IsNullOrEmpty(data.PropertyID)))
			{
				continue;
			}
			Dictionary<ActorPropertiesControl.ActiveProperty, int> active;
			if (!byTarget.TryGetValue(target, out active))
			{
				active = new Dictionary<ActorPropertiesControl.ActiveProperty, int>();
				byTarget.Add(target, active);
			}
			active[new ActorPropertiesControl.ActiveProperty(source, target, data)] = data.Expiry;
		}
		foreach (KeyValuePair<ActorController, Dictionary<ActorPropertiesControl.ActiveProperty, int>> entry in byTarget)
		{
			entry.Key.PropertiesControl.SetActiveProperties(entry.Value);
		}
	}

	// ================================================================================================================
	// EVENTS =========================================================================================================

	public void RegisterBattleEventHandler(IBattleManagerListener listener)
	{
		if (listener != null && !_listeners.Contains(listener))
		{
			_listeners.Add(listener);
		}
	}

	public void UnregisterBattleEventHandler(IBattleManagerListener listener)
	{
		_listeners.Remove(listener);
	}

	public void OnActorEvent(ActorController a, ActorController.ActorEventArgs args)
	{
		if (a == null || args == null)
		{
			return;
		}
		HandleActorEvent(a, args);

		BattleManagerEventArgs relayed = new BattleManagerEventArgs();
		relayed.BattleManagerEventCategory = BattleManagerEventCategories.ACTOR;
		relayed.ActorEvent = args.ActorEvent;
		relayed.Initiator = a;
		relayed.Args = args;
		Relay(relayed);
	}

	public void OnAbilityEvent(AbilityController.AbilityEventArgs args)
	{
		if (args == null)
		{
			return;
		}
		if (args.EventType == AbilityController.AbilityEvents.HIT && args.Source != null)
		{
			UnityEngine.Debug.Log("[Battle] " + args.Source.AbilityBase.Id + " hits " + (args.Targets.Count > 0 ? args.Targets[0] + "" : "nobody"));
		}

		BattleManagerEventArgs relayed = new BattleManagerEventArgs();
		relayed.BattleManagerEventCategory = BattleManagerEventCategories.ABILITY;
		relayed.AbilityEvent = args.EventType;
		relayed.Initiator = args.Source;
		relayed.Args = args;
		Relay(relayed);
	}

	public void OnPropertyEvent(PropertyController.PropertyEventArgs args)
	{
		if (args == null)
		{
			return;
		}
		if (args.EventType == PropertyController.PropertyEvents.ACTIVATED && args.Source != null)
		{
			UnityEngine.Debug.Log("[Battle] " + args.Source.ID + " applied to " + args.Target);
		}

		BattleManagerEventArgs relayed = new BattleManagerEventArgs();
		relayed.BattleManagerEventCategory = BattleManagerEventCategories.PROPERTY;
		relayed.PropertyEvent = args.EventType;
		relayed.Initiator = args.Source;
		relayed.Args = args;
		Relay(relayed);
	}

	private void PostBattleEvent(BattleManagerEvents battleEvent)
	{
		BattleManagerEventArgs args = new BattleManagerEventArgs();
		args.BattleManagerEventCategory = BattleManagerEventCategories.BATTLE;
		args.BattleManagerEvent = battleEvent;
		Relay(args);
	}

	/// <summary>
	/// Listeners registering or leaving during the relay take effect at once: one that left is
	/// skipped, one that joined hears the next event. Destroyed components are skipped.
	/// </summary>
	private void Relay(BattleManagerEventArgs args)
	{
		List<IBattleManagerListener> listeners = new List<IBattleManagerListener>(_listeners);
		for (int i = 0; i < listeners.Count; i++)
		{
			IBattleManagerListener listener = listeners[i];
			UnityEngine.Object unityObject = listener as UnityEngine.Object;
			if (listener == null || (unityObject is UnityEngine.Object && unityObject == null) || !_listeners.Contains(listener))
			{
				continue;
			}
			listener.OnBattleManagerEvent(args);
		}
	}

	/// <summary>
	/// Keeps the HUD, the health bars, the targets and the stats in step with the actors.
	/// </summary>
	private void HandleActorEvent(ActorController a, ActorController.ActorEventArgs args)
	{
		bool lead = a.IsPC();
		switch (args.ActorEvent)
		{
			case ActorController.ActorEvents.TURN_READY:
				UnityEngine.Debug.Log("[Battle] Turn " + TurnCount + ": " + a + " (hp " + a.Health + "/" + a.MaxHealth + ", mana " + a.CurrentMana + ")");
				SelectDefaultTargets();
				if (lead)
				{
					SelectPlayerTarget();
				}
				if (BattleHud != null)
				{
					BattleHud.OnActorTurnReady(a);
				}
				if ((a.IsPC() || a.IsEnemyPC()) && IsLivePVP() && ClientManager.Instance != null && ClientManager.Instance.PVPService != null && ClientManager.Instance.PVPService.IsReady)
				{
					ClientManager.Instance.PVPService.StartTurnTimer();
				}
				break;
			case ActorController.ActorEvents.TURN_READY_STUNNED:
				UnityEngine.Debug.Log("[Battle] " + a + " is stunned and loses the turn");
				// The opponent's client learns that the lead's turn is lost.
				if (CanSendPVPActions(a))
				{
					ClientManager.Instance.PVPService.SendAction(PVPService.ACTION_STUNNED, (int)a.UniqueGameID, (int)a.UniqueGameID);
				}
				break;
			case ActorController.ActorEvents.TURN_TIMED_OUT:
				UnityEngine.Debug.Log("[Battle] " + a + " ran out of time");
				if (CanSendPVPActions(a))
				{
					ClientManager.Instance.PVPService.SendAction(PVPService.ACTION_TIMEDOUT, (int)a.UniqueGameID, (int)a.UniqueGameID);
				}
				break;
			case ActorController.ActorEvents.TURN_COMPLETED:
				if (lead && BattleHud != null)
				{
					BattleHud.OnPlayerTurnComplete();
				}
				break;
			case ActorController.ActorEvents.ABILITY_QUEUED:
				if (lead && BattleHud != null)
				{
					BattleHud.OnPlayerAbilityQueued(args.Ability);
				}
				break;
			case ActorController.ActorEvents.ABILITY_DEQUEUED:
				if (lead && BattleHud != null)
				{
					BattleHud.OnPlayerAbilityDequeued(args.Ability);
				}
				break;
			case ActorController.ActorEvents.ABILITY_STARTED:
				LogAbilityStarted(a, args.Ability);
				if (BattleHud != null)
				{
					if (lead)
					{
						BattleHud.OnPlayerAbilityStarted(args.Ability);
					}
					else if (a.OwnerID == OPPONENT)
					{
						BattleHud.OnEnemyAbilityStarted(args.Ability);
					}
				}
				break;
			case ActorController.ActorEvents.ABILITY_COMPLETED:
				if (lead && BattleHud != null)
				{
					BattleHud.OnPlayerAbilityCompleted(args.Ability);
				}
				break;
			case ActorController.ActorEvents.OUTPUT_INFO:
				if (BattleHud != null && args.OutputInfo != null)
				{
					BattleHud.OnActorOutputInfo(a, args.OutputInfo);
				}
				break;
			case ActorController.ActorEvents.CALLOUT_INFO:
				if (BattleHud != null && args.CalloutInfo != null)
				{
					BattleHud.OnActorCalloutInfo(a, args.CalloutInfo);
				}
				break;
			case ActorController.ActorEvents.DAMAGED:
				UnityEngine.Debug.Log("[Battle] " + a + " takes " + (args.OutputInfo != null ? -args.OutputInfo.OutputValue : (int)args.FloatAmount) + " damage (hp " + a.Health + "/" + a.MaxHealth + ")");
				if (BattleHud != null)
				{
					if (lead)
					{
						BattleHud.OnPlayerDamaged();
					}
					else if (a.IsEnemyPC())
					{
						BattleHud.OnEnemyPlayerDamaged();
					}
				}
				break;
			case ActorController.ActorEvents.HEALED:
				UnityEngine.Debug.Log("[Battle] " + a + " heals " + args.IntAmount + " (hp " + a.Health + "/" + a.MaxHealth + ")");
				break;
			case ActorController.ActorEvents.MANA_FILLED:
			case ActorController.ActorEvents.MANA_USED:
				if (lead && BattleHud != null)
				{
					BattleHud.UpdateManaPips();
				}
				break;
			case ActorController.ActorEvents.SPECIAL_FILLED:
			case ActorController.ActorEvents.SPECIAL_USED:
				if (lead && BattleHud != null)
				{
					BattleHud.UpdateSpecialPips();
				}
				break;
			case ActorController.ActorEvents.KILLED:
				UnityEngine.Debug.Log("[Battle] " + a + " is killed");
				if (lead && BattleHud != null)
				{
					BattleHud.OnPlayerKilled();
				}
				if (a.Targeted)
				{
					a.Target(false);
				}
				SelectDefaultTargets();
				break;
			case ActorController.ActorEvents.REMOVED:
				UI.EnemyUIController display;
				if (_actorDisplays.TryGetValue(a, out display) && display != null)
				{
					display.ToggleDisplay(false);
				}
				break;
		}

		UI.EnemyUIController bar;
		if (_actorDisplays.TryGetValue(a, out bar) && bar != null)
		{
			bar.MarkDirty();
		}
		if (BattleHud != null)
		{
			BattleHud.MarkDirty();
		}
	}

	private void LogAbilityStarted(ActorController a, AbilityController ability)
	{
		if (ability == null || ability.AbilityBase == null)
		{
			return;
		}
		ActorController target = GetCurrentlyTargetedActor();
		UnityEngine.Debug.Log("[Battle] " + a + " uses " + ability.AbilityBase.Id + (target != null ? " (target " + target + ")" : string.Empty));
		if (a.IsPC() && a.OwnerID == PLAYER)
		{
			battleWaveStats.LogAbilityUsed(ability.AbilityBase);
		}
	}

	// ================================================================================================================
	// ANALYTICS ======================================================================================================

	public void ReportBattleInteractionAnalytics(string action, int value)
	{
		if (AnalyticsManager.Instance == null)
		{
			return;
		}
		AnalyticsManager.BattleInteractionInfo info = new AnalyticsManager.BattleInteractionInfo();
		info.action = action;
		info.battle_type = GetAnalyticsBattleType();
		info.battle_target = _config != null ? _config.LevelID : string.Empty;
		info.c_character = GetLeadCharacterID();
		info.interaction_time = (int)(Time.realtimeSinceStartup - _battleStartTime);
		info.interaction_value = value;
		AnalyticsManager.Instance.ReportBattleInteractionEvent(info);
	}

	private void StorePreBattleState()
	{
		if (ClientManager.Instance != null && ClientManager.Instance.UserStat != null)
		{
			_oldUserLevel = (int)ClientManager.Instance.UserStat.Level;
			_oldUserXP = (int)ClientManager.Instance.UserStat.XP;
		}
		if (Setup.ShouldCallServer() && CharacterManager.Instance != null && CharacterManager.Instance.SelectedCharacter != null)
		{
			_oldCharacter = new Character(CharacterManager.Instance.SelectedCharacter);
		}
	}

	private void ReportBattleStart()
	{
		if (AnalyticsManager.Instance == null || !Setup.ShouldCallServer())
		{
			return;
		}
		AnalyticsManager.Instance.SetupUserId();
		AnalyticsManager.Instance.SetupUserBattleId();
		AnalyticsManager.BattleStartInfo info = new AnalyticsManager.BattleStartInfo();
		info.battle_type = GetAnalyticsBattleType();
		info.battle_target = _config.LevelID;
		info.c_character = GetLeadCharacterID();
		info.c_loadout = GetLeadLoadout();
		ActorController lead = GetPlayerActor(true);
		if (lead != null && lead.CharacterBase != null)
		{
			info.c_character_level = (int)lead.CharacterBase.Level;
		}
		if (_config.Campaign != null)
		{
			info.c_campaign_energy = _config.Campaign.EnergyRequired;
		}
		AnalyticsManager.Instance.ReportBattleStartEvent(info);
	}

	private void ReportWaveStats()
	{
		if (AnalyticsManager.Instance == null || !Setup.ShouldCallServer())
		{
			return;
		}
		foreach (KeyValuePair<string, int> drawn in battleWaveStats.TimesDrawn)
		{
			AnalyticsManager.BattleStatsInfo info = new AnalyticsManager.BattleStatsInfo();
			info.battle_stat_type = "ability";
			info.c_wave_number = battleWaveStats.WaveNumber;
			info.c_character = GetLeadCharacterID();
			info.c_ability_id = drawn.Key;
			info.c_ability_times_drawn = drawn.Value;
			int used;
			battleWaveStats.TimesUsed.TryGetValue(drawn.Key, out used);
			info.c_ability_times_used = used;
			int level;
			battleWaveStats.AbilityLevels.TryGetValue(drawn.Key, out level);
			info.c_ability_level = level;
			AnalyticsManager.Instance.ReportBattleStatsEvent(info);
		}
	}

	private void ReportBattleResult(bool win)
	{
		if (AnalyticsManager.Instance == null || !Setup.ShouldCallServer())
		{
			return;
		}
		AnalyticsManager.BattleResultInfo info = new AnalyticsManager.BattleResultInfo();
		info.battle_type = GetAnalyticsBattleType();
		info.battle_target = _config != null ? _config.LevelID : string.Empty;
		info.result_is_win = win;
		info.result_value = GetStarRating(win);
		info.result_duration = (int)(Time.realtimeSinceStartup - _battleStartTime);
		info.c_character = GetLeadCharacterID();
		info.c_loadout = GetLeadLoadout();
		info.c_mana_used = battleStats.total_mana_used;
		info.c_energy_gained = battleStats.total_special_gained;
		info.c_waves_cleared = (int)CurrentWaveIndex + (win ? 1 : 0);
		info.c_campaign_energy = _config != null && _config.Campaign != null ? _config.Campaign.EnergyRequired : 0;
		AnalyticsManager.Instance.ReportBattleResultsEvent(info);
	}

	private string GetAnalyticsBattleType()
	{
		if (FtueManager.Instance != null && FtueManager.Instance.InTutorial)
		{
			return "fte";
		}
		switch (_fightType)
		{
			case FightType.TYPE_PVP:
				return "pvp";
			case FightType.TYPE_PVP_ASYNC:
				return "pvp_async";
			case FightType.TYPE_PVP_TRAINING:
				return "pvp_training";
			case FightType.TYPE_WORLD_EVENT:
				return "world_event";
			default:
				return "campaign";
		}
	}

	private string GetLeadCharacterID()
	{
		ActorController lead = GetPlayerActor(true);
		return lead != null && lead.CharacterBase != null ? lead.CharacterBase.ID : string.Empty;
	}

	private List<string> GetLeadLoadout()
	{
		List<string> loadout = new List<string>();
		ActorController lead = GetPlayerActor(true);
		if (lead == null)
		{
			return loadout;
		}
		for (int i = 0; i < lead.EquippedAbilities.Count; i++)
		{
			if (lead.EquippedAbilities[i] != null && lead.EquippedAbilities[i].AbilityBase != null)
			{
				loadout.Add(lead.EquippedAbilities[i].AbilityBase.Id);
			}
		}
		return loadout;
	}

	private static ActorController FindActor(List<ActorController> actors, string owner, int position, bool includeDead)
	{
		for (int i = 0; i < actors.Count; i++)
		{
			ActorController a = actors[i];
			if (a != null && a.OwnerID == owner && a.PositionIndex == position && (includeDead || !a.Dead))
			{
				return a;
			}
		}
		return null;
	}
}
