/*
 * Keeps a persistent, globally reachable table of per-level settings, keyed by level id without
 * regard to case, and answers questions about it for the battle flow. Awake stores the object as
 * Instance and fills the table from the JSON text asset at DB/LevelInfo when Setup.fromMenu is
 * set. The getters resolve a level through GetLevel and then pick a fight-type-specific name with
 * GetModeSpecTarget, falling back to fixed default names. After each scene load, the table decides
 * whether the scene's music and ambience start or the audio is stopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class LevelInfoList : MonoBehaviour {
	#region Public Fields

	public string levelInfoJSON = string.Empty;
	public Dictionary<string, LevelInfo> levelInfoList = new Dictionary<string, LevelInfo>(System.StringComparer.OrdinalIgnoreCase);

	#endregion

	#region Private Fields

	private string lastLevel = string.Empty;

	#endregion

	public static LevelInfoList Instance {
		get;
		private set;
	}

	#region MonoBehaviour methods

	/// <summary>
	/// The object survives scene loads, and each Awake overwrites Instance, so the most recently
	/// awoken copy is the one that reacts in OnLevelWasLoaded.
	/// </summary>
	public void Awake(){
		DontDestroyOnLoad(gameObject);
		Instance = this;

		if (Setup.fromMenu) {
			// The table is cleared before loading, so if the asset is missing it stays empty and
			// every getter returns its built-in default.
			levelInfoList.Clear();

			// Load from the database
			var textAsset = Resources.Load("DB/LevelInfo") as TextAsset;
			if (textAsset != null) {
                // Each JSON entry becomes a new LevelInfo, so keys absent from an entry keep the
                // field initializers declared in LevelInfo.
                Newtonsoft.Json.JsonConvert.PopulateObject(
                    textAsset.text, 
                    levelInfoList
                );
			}
			
		}
	}

	#endregion Monobehaviour methods
	/// <summary>
	/// One JSON entry that pairs a fight type with the name to use for it.
	/// </summary>
	[System.Serializable]
	public class ModeSpec {
		[JsonProperty("target")]
		public string Target;
		
		[JsonProperty("fighttype")]
		public BattleManager.FightType FightType;
	}

	/// <summary>
	/// Returns the Target of the first spec whose FightType matches and whose Target is non-empty;
	/// null arrays, null entries and empty targets fall through to defaultTarget. Example: specs
	/// [{A, ""}, {A, "X"}] with type A skips the first and returns "X".
	/// </summary>
	public string GetModeSpecTarget(BattleManager.FightType fightType, ModeSpec[] specs, string defaultTarget) {
		if (specs == null) {
			return defaultTarget;
		}
		for (int i = 0; i < specs.Length; i++) {
			var s = specs[i];
			if (s == null) {
				continue;
			}
			if (s.FightType != fightType) {
				continue;
			}
			if(string.IsNullOrEmpty(s.Target)) {
				continue;
			}
			
			return s.Target;
		}
		return defaultTarget;
	}

	[System.Serializable]
	public class LevelInfo {
		[JsonProperty("musicvol")]
		public float musicVolume = 0f;
		
		[JsonProperty("ambientvol")]
		public float ambienceVolume = 0f;
		
		[JsonProperty("has_additive_scene")]
		public bool HasAdditiveScene = false;

		[JsonProperty("music")]
		public string defaultMusic = "TODO";
		
		[JsonProperty("ambience")]
		public string defaultAmbience = "TODO";
		
		[JsonProperty("ambienceFX")]
		public string defaultAmbienceFX = "TODO";
		
		[JsonProperty("ambiencefxfrequency")]
		public float ambiencefxfrequency = 5f;

		[JsonProperty("layout")]
		public ModeSpec[] layouts = new ModeSpec[0];

		[JsonProperty("intro_sequences")]
		public ModeSpec[] introSequences = new ModeSpec[0];
		
		[JsonProperty("idle_sequences")]
		public ModeSpec[] idleSequences = new ModeSpec[0];
		
		[JsonProperty("wave_transition_out_sequences")]
		public ModeSpec[] WaveTransitionOutSequences = new ModeSpec[0];
		
		[JsonProperty("wave_transition_in_sequences")]
		public ModeSpec[] WaveTransitionInSequences = new ModeSpec[0];
		
		[JsonProperty("player_run_intro")]
		public bool PlayerHasRunIntro = true;
		
		[JsonProperty("opponent_run_intro")]
		public bool OpponentHasRunIntro = true;
		
		[JsonProperty("player_run_outro")]
		public bool PlayerHasRunOutro = true;
		
		[JsonProperty("opponent_run_outro")]
		public bool OpponentHasRunOutro = true;
		
		[JsonProperty("assetpath")]
		public string assetPath = string.Empty;
	}

	/// <summary>
	/// Unlike GetLevel, this does no fallback: an unknown id gives an empty string.
	/// </summary>
	public string GetLevelAsset(string id) {
		if (levelInfoList.ContainsKey(id)) {
			return levelInfoList[id].assetPath;
		} else {
			return string.Empty;
		}
	}

	public string GetLevelLayout(string lvl, BattleManager.FightType fightType) {

		LevelInfo levelInfo = GetLevel (lvl);

		// A null result happens only when the table is empty or holds only nulls, because GetLevel
		// substitutes another level for unknown ids.
		if (levelInfo == null) {
			return "LevelLayouts/Default_Level_Layout";
		}
		
		return GetModeSpecTarget(fightType, levelInfo.layouts, "LevelLayouts/Default_Level_Layout");
	}
		
	public string GetLevelIntroSequence(string lvl, BattleManager.FightType fightType) {
		LevelInfo levelInfo = GetLevel (lvl);

		if (levelInfo == null) {
			return "s_battle_intro";
		}

		return GetModeSpecTarget(fightType, levelInfo.introSequences, "s_battle_intro");
	}

	public string GetLevelIdleSequence(string lvl, BattleManager.FightType fightType) {
		LevelInfo levelInfo = GetLevel (lvl);

		if (levelInfo == null) {
			return "s_battle_idle_default";
		}

		return GetModeSpecTarget(fightType, levelInfo.idleSequences, "s_battle_idle_default");
	}

	public string GetWaveTransitionOutSequence(string lvl, BattleManager.FightType fightType) {
		LevelInfo levelInfo = GetLevel (lvl);

		if (levelInfo == null) {
			return "s_battle_wave_transition_out_default";
		}

		return GetModeSpecTarget(fightType, levelInfo.WaveTransitionOutSequences, "s_battle_wave_transition_out_default");
	}
	public string GetWaveTransitionInSequence(string lvl, BattleManager.FightType fightType) {
		LevelInfo levelInfo = GetLevel (lvl);

		if (levelInfo == null) {
			return "s_battle_wave_transition_in_default";
		}

		return GetModeSpecTarget(fightType, levelInfo.WaveTransitionInSequences, "s_battle_wave_transition_in_default");
	}

	public bool HasAdditiveScene(string lvl) {
		LevelInfo levelInfo = GetLevel (lvl);

		if (levelInfo == null) {
			return false;
		}

		return levelInfo.HasAdditiveScene;
	}

	/// <summary>
	/// Looks up the id case-insensitively; if it is absent, it returns the first non-null entry in
	/// dictionary enumeration order, which the Dictionary type does not define. A null id makes
	/// ContainsKey throw.
	/// </summary>
	public LevelInfo GetLevel(string id) {
		LevelInfo retVal = null;
		if (levelInfoList.ContainsKey (id)) {
			retVal = levelInfoList [id];
		} else if (levelInfoList.Count > 0) {
			foreach (string key in levelInfoList.Keys) {
				if (levelInfoList [key] != null) {
					retVal = levelInfoList [key];
					break;
				}
			}
		}
		return retVal;
	}

	/// <summary>
	/// Only the exact, case-sensitive string "player" selects the player flag; any other owner id,
	/// including null, selects the opponent flag. Without level data, a fresh LevelInfo supplies
	/// the default of true.
	/// </summary>
	public bool HasRunIntro(string ownerID, string lvl) {
		LevelInfo info = Instance.GetLevel(lvl) ?? new LevelInfo();
		if (ownerID == "player") {
			return info.PlayerHasRunIntro;
		} else {
			return info.OpponentHasRunIntro;
		}
	}

	public bool HasRunOutro(string ownerID, string lvl) {
		LevelInfo info = Instance.GetLevel(lvl) ?? new LevelInfo();
		if (ownerID == "player") {
			return info.PlayerHasRunOutro;
		} else {
			return info.OpponentHasRunOutro;
		}
	}

        
	#region InternalMethods

	/// <summary>
	/// Waits one second after the scene load, then reads the entry by indexing, so it relies on the
	/// id still being present in the table at that point.
	/// </summary>
	IEnumerator KickOffMusic(string id) {
		yield return new WaitForSeconds (1.0f);
		AudioManager.Instance.PlayMusic (Instance.levelInfoList [id].defaultMusic, Instance.levelInfoList [id].musicVolume);
		AudioManager.Instance.PlayAmbience (Instance.levelInfoList [id].defaultAmbience, Instance.levelInfoList [id].ambienceVolume);
		AudioManager.Instance.SetupRandomAmbience (Instance.levelInfoList [id].defaultAmbienceFX, Instance.levelInfoList [id].ambiencefxfrequency);
	}
        
	/// <summary>
	/// The active scene's name is used as the level id, not the numeric level argument.
	/// </summary>
	void OnLevelWasLoaded(int level){
		string levelName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		if (this != Instance)
			return;

		if (Instance.levelInfoList.ContainsKey (levelName) && Instance.levelInfoList [levelName] != null) {
			StartCoroutine (KickOffMusic (levelName));
		} else if (AudioManager.Instance) {
			AudioManager.Instance.StopMusic ();
			AudioManager.Instance.StopAmbience ();
		}
	}
	#endregion InternalMethods

}
