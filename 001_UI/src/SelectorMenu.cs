/*
 * A Unity debug launcher screen restores developer settings from PlayerPrefs into static Setup,
 * BattleManager, RenderProfileManager and ClientManager state. It lets the user change those
 * settings through immediate-mode GUI buttons, then loads the Boot scene in a chosen start mode.
 * Start runs once to read the prefs and push the selected server URI to ClientManager. OnGUI
 * redraws on every GUI event and shows one of four panels, chosen by three bool flags. Server
 * choice flows through GetServerURI, which defers to GetProductionServerURI for PROD, and the
 * launch buttons re-apply that URI before setting a Setup flag and loading the scene.
 */
using System;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Keystone;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SelectorMenu : MonoBehaviour {
	private const float BUTTON_WIDTH_MOD = 0.3f;
	/// <summary>
	/// Fraction of Screen.height used as the button height; on a 1080-pixel-tall screen each button
	/// is 162 pixels and the PROD environment buttons are half that, 81.
	/// </summary>
	private const float BUTTON_HEIGHT_MOD = 0.15f;

	/// <summary>
	/// Keys under which settings are stored in PlayerPrefs; renaming one leaves the value already
	/// saved under the old key unreachable.
	/// </summary>
	private const string COOLDOWN_PREF = "cooldown_pref";
	private const string ABILITIES_USE_COOLDOWN_PREF = "abilities_use_cooldown_pref";
	private const string LOSE_SPECIAL_PREF = "lose_special_pref";
	private const string LOSE_MANA_PREF = "lose_mana_pref";
	private const string RANDOM_CARDS_PREF = "random_cards_pref";
	private const string PLAYER_AI_PREF = "player_ai_pref";
	private const string GFX_SETTING = "gfx_setting";
	private const string DEBUG_USER_PREFS = "debug_user";
	private const string SELECTED_SERVER_PREF = "server_pref";
	private const string ALL_INVINCIBLE_PREF = "all_invincible_pref";
	private const string EVO_OVERRIDE_PREF = "evo_override_pref";
	private const string FTE_ENABLED_PREF = "fte_enabled_pref";
	private const string LOCAL_HOST_PREF = "local_host_pref";
	private const string DEBUG_TOKEN_EXPIRE_PREF = "debug_token_expire";
	private const string RECONNECT_PREF = "reconnect_pref";
	private const string INACTIVE_ENV_PREF = "inactive_env_pref";
	private const string ENV_PREF = "env_pref";

	/// <summary>
	/// Persisted as its int value under SELECTED_SERVER_PREF, so reordering or inserting members
	/// changes which server a saved preference restores; the main panel also draws one button per
	/// member in this declaration order.
	/// </summary>
	private enum SelectedServer {
		DEV_3,
		DEV_4,
		DEV_5,
		STAGING,
		LOCAL,
		LOADTEST,
		PROD
	}

	private const bool DEFAULT_COOLDOWN_SELECTION = false;

	/// <summary>
	/// Panel flags. OnGUI checks _locSettings first, then _devServerSettings, then
	/// _gameplaySettings, and falls through to the main panel when all three are false; each BACK
	/// button clears only its own flag.
	/// </summary>
	private bool _gameplaySettings;
	private bool _locSettings;
	private bool _devServerSettings;

	/// <summary>
	/// Kept across frames because GUILayout.BeginScrollView returns the updated offset, which would
	/// otherwise reset every event.
	/// </summary>
	private Vector2 _locScrollView = new Vector2();
	private Vector2 _devServerScrollView = new Vector2();

	/// <summary>
	/// Used when no server pref has been saved.
	/// </summary>
	private SelectedServer currentServer = SelectedServer.DEV_5;

	/// <summary>
	/// Loaded from DEBUG_USER_PREFS in Start and written back only by SaveCurrentSelections, so
	/// typing alone does not persist it.
	/// </summary>
	private string _username = string.Empty;

	/// <summary>
	/// Each pref is applied only if its key exists, so the static classes keep their own initial
	/// values for anything never saved. Bools are stored as 1 or 0, and any other stored number
	/// reads as false.
	/// </summary>
	public void Start() {
		BELNEZA.Debug.Initialize();

		Camera.main.backgroundColor = Color.black;
		if (PlayerPrefs.HasKey(DEBUG_USER_PREFS))
			_username = PlayerPrefs.GetString(DEBUG_USER_PREFS);

		if (PlayerPrefs.HasKey(RANDOM_CARDS_PREF))
			BattleManager.RandomizeCards = (PlayerPrefs.GetInt(RANDOM_CARDS_PREF) == 1);

		if (PlayerPrefs.HasKey(PLAYER_AI_PREF))
			BattleManager.PlayerAIActive = (PlayerPrefs.GetInt(PLAYER_AI_PREF) == 1);

		if (PlayerPrefs.HasKey(EVO_OVERRIDE_PREF))
			BattleManager.ForcedEvo = PlayerPrefs.GetInt(EVO_OVERRIDE_PREF);

		if (PlayerPrefs.HasKey(FTE_ENABLED_PREF))
			Setup.FTEEnabled = (PlayerPrefs.GetInt(FTE_ENABLED_PREF) == 1);

		if (PlayerPrefs.HasKey(LOCAL_HOST_PREF))
			ClientManager.Servers.LOCAL = PlayerPrefs.GetString(LOCAL_HOST_PREF);

		if (PlayerPrefs.HasKey(GFX_SETTING)) {
			RenderProfileManager.gfxQualitySetting = (RenderProfileManager.GFXQualitySetting)PlayerPrefs.GetInt(GFX_SETTING);

			// Stored values outside 0 to 2, such as a stale pref, fall back to SERVER.
			if ((int)RenderProfileManager.gfxQualitySetting < 0 || (int)RenderProfileManager.gfxQualitySetting > 2)
				RenderProfileManager.gfxQualitySetting = RenderProfileManager.GFXQualitySetting.SERVER;
		}
		if (PlayerPrefs.HasKey(SELECTED_SERVER_PREF))
			currentServer = (SelectedServer)PlayerPrefs.GetInt(SELECTED_SERVER_PREF);
		// Only the key's presence matters here, matching ToggleInactive, which deletes the key to
		// switch the flag off rather than storing 0.
		if (PlayerPrefs.HasKey(INACTIVE_ENV_PREF))
			Setup.inactiveEnvironment = true;
		if (PlayerPrefs.HasKey(ENV_PREF))
			Setup.isPointingToGreenEnv = PlayerPrefs.GetInt(ENV_PREF) == 1 ? true : false;
		// Runs after every pref is read, so the URI reflects the restored server, environment and
		// inactive flags together.
		ClientManager.SetURI(GetServerURI(currentServer));
	}

	/// <summary>
	/// Maps an enum value to a ClientManager.Servers entry; a value matching no case, for example
	/// an out-of-range int cast from prefs, yields string.Empty.
	/// </summary>
	private string GetServerURI(SelectedServer s) {
		string toReturn = string.Empty;
		switch (s) {
			case SelectedServer.DEV_3:
				toReturn = ClientManager.Servers.DEV_3;
				break;
			case SelectedServer.DEV_4:
				toReturn = ClientManager.Servers.DEV_4;
				break;
			case SelectedServer.DEV_5:
				toReturn = ClientManager.Servers.DEV_5;
				break;
			case SelectedServer.STAGING:
				toReturn = ClientManager.Servers.STAGING;
				break;
			case SelectedServer.LOADTEST:
				toReturn = ClientManager.Servers.LOADTEST;
				break;
			case SelectedServer.LOCAL:
				toReturn = ClientManager.Servers.LOCAL;
				break;
			case SelectedServer.PROD:
				toReturn = GetProductionServerURI();
				break;
		}
		return toReturn;
	}
	/// <summary>
	/// Flips the inactive flag and mirrors it as the presence or absence of INACTIVE_ENV_PREF; it
	/// neither saves prefs nor updates the client URI itself.
	/// </summary>
	private void ToggleInactive()
	{
		if (PlayerPrefs.HasKey(INACTIVE_ENV_PREF))
		{
			Setup.inactiveEnvironment = false;
			PlayerPrefs.DeleteKey(INACTIVE_ENV_PREF);
		}
		else
		{
			Setup.inactiveEnvironment = true;
			PlayerPrefs.SetInt(INACTIVE_ENV_PREF, 1);
		}
	}

	/// <summary>
	/// Chooses one of four production addresses from two flags, green versus blue and then active
	/// versus inactive; for example, isPointingToGreenEnv false with inactiveEnvironment true
	/// returns PRODUCTION_BLUE_INACTIVE.
	/// </summary>
	private string GetProductionServerURI() {
		if (Setup.isPointingToGreenEnv) {
			if (!Setup.inactiveEnvironment)
			{
				return ClientManager.Servers.PRODUCTION_GREEN;
			}
			else
			{
				return ClientManager.Servers.PRODUCTION_GREEN_INACTIVE;
			}
		}

		if (!Setup.inactiveEnvironment)
		{
			return ClientManager.Servers.PRODUCTION_BLUE;
		}

		return ClientManager.Servers.PRODUCTION_BLUE_INACTIVE;
	}

	/// <summary>
	/// Unity can call this several times per frame, once per GUI event, so all button checks and
	/// state changes happen inside the layout pass. Each early return closes the area with EndArea
	/// first, because unbalanced Begin and End calls break GUILayout.
	/// </summary>
	private void OnGUI() {
		BELNEZA.Keystone.Utils.DebugFontUpdate();

		float heightMod = Screen.height * BUTTON_HEIGHT_MOD;
		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));

		GUILayout.FlexibleSpace();
		GUI.color = Color.white;

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("Your Nick Name:");
		_username = GUILayout.TextField(_username, GUILayout.Width(200));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.Label("\n");

		// Language picker with one button per abbreviation and the current DebugLocale tinted
		// green; a click sets the locale without leaving the panel.
		if (_locSettings) {
			_locScrollView = GUILayout.BeginScrollView(_locScrollView);
			for (var i = 0; i < LocalizationManager.language_abbr.Length; i++) {
				if (LocalizationManager.language_abbr[i] == Setup.DebugLocale)
					GUI.color = Color.green;
				else
					GUI.color = Color.white;

				GUILayout.BeginHorizontal();
				if (GUILayout.Button(LocalizationManager.language_abbr[i], GUILayout.Height(heightMod))) {
					Setup.DebugLocale = LocalizationManager.language_abbr[i];
				}
				GUILayout.EndHorizontal();
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndScrollView();
			GUI.color = Color.white;
			if (GUILayout.Button("BACK", GUILayout.Height(heightMod))) {
				_locSettings = false;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndArea();
			return;
		}
		// This panel holds only an empty scroll view and BACK.
		if (_devServerSettings) {
            _devServerScrollView = GUILayout.BeginScrollView(_devServerScrollView);
            GUILayout.FlexibleSpace();
			GUILayout.EndScrollView();
			GUI.color = Color.white;
			if (GUILayout.Button("BACK", GUILayout.Height(heightMod))) {
				_devServerSettings = false;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndArea();
			return;
		}

		GUI.color = Color.white;
		// The first row holds BACK and the next two rows are empty; each toggle below writes its
		// pref and saves immediately.
		if (_gameplaySettings) {

			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();

			GUI.color = Color.red;
			if (GUILayout.Button("BACK", GUILayout.Height(heightMod))) {
				_gameplaySettings = false;
			}

			GUI.color = Color.white;
			GUILayout.FlexibleSpace();

			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			
			GUI.color = BattleManager.RandomizeCards ? Color.green : Color.white;
			if (GUILayout.Button("Randomize Cards: " + BattleManager.RandomizeCards, GUILayout.Height(heightMod))) {
				BattleManager.RandomizeCards = !BattleManager.RandomizeCards;
				PlayerPrefs.SetInt(RANDOM_CARDS_PREF, BattleManager.RandomizeCards ? 1 : 0);
				PlayerPrefs.Save();
			}
			GUI.color = BattleManager.PlayerAIActive ? Color.green : Color.white;
			if (GUILayout.Button("Player AI: " + BattleManager.PlayerAIActive, GUILayout.Height(heightMod))) {
				BattleManager.PlayerAIActive = !BattleManager.PlayerAIActive;
				PlayerPrefs.SetInt(PLAYER_AI_PREF, BattleManager.PlayerAIActive ? 1 : 0);
				PlayerPrefs.Save();
			}

			GUI.color = Color.white;
			// A ForcedEvo of -1 means no override. Each click steps it up and wraps at 5, so the
			// value cycles -1, 0, 1, 2, 3, 4, then -1 again.
			string overrideString = BattleManager.ForcedEvo == -1 ? "NO" : BattleManager.ForcedEvo.ToString();
			if (GUILayout.Button("EVO OVERRIDE: " + overrideString, GUILayout.Height(heightMod))) {
				BattleManager.ForcedEvo++;
				if (BattleManager.ForcedEvo >= 5)
					BattleManager.ForcedEvo = -1;
				PlayerPrefs.SetInt(EVO_OVERRIDE_PREF, BattleManager.ForcedEvo);
				PlayerPrefs.Save();
			}

			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();

			GUILayout.FlexibleSpace();
			GUILayout.EndArea();
			return;
		}

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("DEL\nData", GUILayout.Height(heightMod))) {
			DeleteData();
		}
		// Enum.GetValues yields members in declaration order; selecting a server applies its URI
		// at once and saves the choice.
		foreach (var v in Enum.GetValues(typeof(SelectedServer))) {
			SelectedServer selected = (SelectedServer)v;
			GUI.color = selected == currentServer ? Color.green : Color.white;
			if (GUILayout.Button(selected.ToString(), GUILayout.Height(heightMod))) {
				currentServer = selected;
				ClientManager.SetURI(GetServerURI(currentServer));
				PlayerPrefs.SetInt(SELECTED_SERVER_PREF, (int)currentServer);
				PlayerPrefs.Save();
			}
			GUI.color = Color.white;
			// PROD gets a stacked pair of sub-buttons, blue above and green below; the X marks the
			// active environment only while PROD is the selected server.
			if (selected == SelectedServer.PROD) {
				GUILayout.BeginVertical();
				GUI.color = Color.blue;
				string envChoice = string.Format("[{0}]",
					(currentServer == SelectedServer.PROD && !Setup.isPointingToGreenEnv) ?
					"X" : " ");
				// These buttons change the flag and the pref but do not call PlayerPrefs.Save or
				// SetURI. The URI is refreshed later, by Play, AUTOMATE, QUICK START or by
				// re-selecting a server, and the pref is flushed by the next Save call.
				if (GUILayout.Button(envChoice, GUILayout.Height(heightMod / 2))) {
					Setup.isPointingToGreenEnv = false;
					PlayerPrefs.SetInt(ENV_PREF, 0);
				}
				GUI.color = Color.green;
				envChoice = string.Format("[{0}]", 
					(currentServer == SelectedServer.PROD && Setup.isPointingToGreenEnv)? 
					"X" : " ");
				if (GUILayout.Button(envChoice, GUILayout.Height(heightMod /2))) {
					Setup.isPointingToGreenEnv = true;
					PlayerPrefs.SetInt(ENV_PREF, 1);
				}
				GUI.color = Color.white;
				GUILayout.EndVertical();
			}
		}
		string choice = string.Format("INACTIVE[{0}]",
			(Setup.inactiveEnvironment) ?
			"X" : " ");
		// Changing this toggle does not re-apply the server URI. The label below reads
		// GetServerURI freshly, but ClientManager keeps its previous URI until a server button,
		// Play, AUTOMATE or QUICK START is pressed.
		if (GUILayout.Button(choice, GUILayout.Height(heightMod)))
		{
			ToggleInactive();
		}
		// HTTP Only, IO Only, God Mode and Slow Server flip Setup flags only; none of them is
		// written to prefs in this class.
		if (Setup.ForceHTTP)
			GUI.backgroundColor = Color.green;
		else
			GUI.backgroundColor = Color.white;
		if (GUILayout.Button("HTTP Only", GUILayout.Height(heightMod)))
			Setup.ForceHTTP = !Setup.ForceHTTP;

		if (Setup.ForceSocketIO)
			GUI.backgroundColor = Color.green;
		else
			GUI.backgroundColor = Color.white;
		if (GUILayout.Button("IO Only", GUILayout.Height(heightMod)))
			Setup.ForceSocketIO = !Setup.ForceSocketIO;

		GUI.backgroundColor = Color.white;

		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();

		GUI.backgroundColor = Color.green;
		// Play re-applies the URI so that environment or inactive changes made since the last
		// server click take effect, then saves the selections.
		if (GUILayout.Button("Play!", GUILayout.Height(heightMod))) {
			ClientManager.SetURI(GetServerURI(currentServer));
            Setup.useOldHub = false;
            Setup.DebugUser = _username;
			SaveCurrentSelections();
			PlayerPrefs.Save();
			StartPrototype();
		}

		if (Setup.GodMode)
			GUI.backgroundColor = Color.green;
		else
			GUI.backgroundColor = Color.white;
		if (GUILayout.Button("God Mode", GUILayout.Height(heightMod))) {
			Setup.GodMode = !Setup.GodMode;
		}
		GUI.backgroundColor = Color.white;

		if (Setup.FTEEnabled)
			GUI.backgroundColor = Color.green;
		else
			GUI.backgroundColor = Color.white;
		if (GUILayout.Button("FTE", GUILayout.Height(heightMod))) {
			Setup.FTEEnabled = !Setup.FTEEnabled;
			PlayerPrefs.SetInt(FTE_ENABLED_PREF, Setup.FTEEnabled ? 1 : 0);
			PlayerPrefs.Save();
		}
		GUI.backgroundColor = Color.white;

		GUI.backgroundColor = Color.cyan;
		if (GUILayout.Button("DEV SERVERS", GUILayout.Height(heightMod))) {
			_devServerSettings = true;
		}
		GUI.backgroundColor = Color.white;

		if (Setup.ServerDebugSlowAndErrorsEnabled)
			GUI.backgroundColor = Color.green;
		else
			GUI.backgroundColor = Color.white;
		if (GUILayout.Button("Slow Server", GUILayout.Height(heightMod))) {
			Setup.ServerDebugSlowAndErrorsEnabled = !Setup.ServerDebugSlowAndErrorsEnabled;
		}
		GUI.backgroundColor = Color.white;

		// Unlike Play, this applies the URI but neither sets DebugUser nor saves the current
		// selections.
		if (GUILayout.Button("AUTOMATE", GUILayout.Height(heightMod))) {
			ClientManager.SetURI(GetServerURI(currentServer));
			StartAutomation();
		}

		GUI.color = Setup.ReconnectMatch ? Color.green : Color.white;
		if (GUILayout.Button("RECONNECT", GUILayout.Height(heightMod))) {
			Setup.ReconnectMatch = !Setup.ReconnectMatch;
			PlayerPrefs.SetInt(RECONNECT_PREF, Setup.ReconnectMatch ? 1 : 0);
			PlayerPrefs.Save();
		}

		GUI.color = Color.white;
		// SaveCurrentSelections runs before StartQuickStart forces FTEEnabled off, so the stored
		// FTE pref keeps the user's choice while this launch runs without FTE.
		if (GUILayout.Button("QUICK START", GUILayout.Height(heightMod))) {
			ClientManager.SetURI(GetServerURI(currentServer));
			SaveCurrentSelections();
			StartQuickStart();
		}

		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Gameplay Settings", GUILayout.Height(heightMod))) {
			_gameplaySettings = true;
		}

		// Settings below 2 step up by one, and at 2 or above the value goes to SERVER; the result
		// is saved at once.
		if (GUILayout.Button("GFX Settings: " + Enum.GetName(typeof(RenderProfileManager.GFXQualitySetting), RenderProfileManager.gfxQualitySetting), GUILayout.Height(heightMod))) {
			if ((int)RenderProfileManager.gfxQualitySetting < 2)
				RenderProfileManager.gfxQualitySetting += 1;
			else
				RenderProfileManager.gfxQualitySetting = RenderProfileManager.GFXQualitySetting.SERVER;
			PlayerPrefs.SetInt(GFX_SETTING, (int)RenderProfileManager.gfxQualitySetting);
			PlayerPrefs.Save();
		}

		// Shows the debug override when one is set, otherwise the manager's current locale.
		string locale = string.IsNullOrEmpty(Setup.DebugLocale) ? LocalizationManager.Locale : Setup.DebugLocale;
		if (GUILayout.Button("LANGUAGE : " + locale, GUILayout.Height(heightMod))) {
			_locSettings = true;
		}

		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUI.color = Color.white;
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("Local Address", GUILayout.Width(120));
		// The old text is captured before the TextField and compared after the reset button, so
		// typed edits and any value ResetLocalAddress puts into LOCAL are both saved, while
		// unchanged frames skip the write.
		string oldLocalText = ClientManager.Servers.LOCAL;
		ClientManager.Servers.LOCAL = GUILayout.TextField(ClientManager.Servers.LOCAL, GUILayout.Width(200));
		if (GUILayout.Button("X")) {
			ClientManager.ResetLocalAddress();
		}
		if (oldLocalText != ClientManager.Servers.LOCAL) {
			PlayerPrefs.SetString(LOCAL_HOST_PREF, ClientManager.Servers.LOCAL);
			PlayerPrefs.Save();
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		// Recomputed every event, so it can show a URI that ClientManager has not yet been given.
		GUILayout.Label(string.Format("SELECTED SERVER URI {0}", GetServerURI(currentServer)));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.FlexibleSpace();
		GUILayout.EndArea();
	}
	/// <summary>
	/// Every launch helper below sets its Setup flag before calling this scene load.
	/// </summary>
	private static void StartGame() {
		SceneManager.LoadScene("Boot");
	}
	private static void StartPrototype() {
		Setup.LoadPrototypeOnStart = true;
		StartGame();
	}
	/// <summary>
	/// BattleSim and Demo also set OfflineMode, which the other launch modes leave untouched.
	/// </summary>
	private static void StartBattleSim() {
		Setup.OfflineMode = true;
		Setup.LoadBattleSim = true;
		StartGame();

	}
	private static void StartArena() {
		Setup.LoadPrototypeArena = true;
		StartGame();

	}
	private static void StartDemo() {
		Setup.OfflineMode = true;
		Setup.LoadDemo = true;
		StartGame();
	}
	public void StartAutomation() {
		Setup.LoadAutomation = true;
		StartGame();
	}
	/// <summary>
	/// Calls Save itself, which also flushes pending ENV_PREF and INACTIVE_ENV_PREF changes made by
	/// the environment and inactive buttons.
	/// </summary>
	private void SaveCurrentSelections() {
		PlayerPrefs.SetString(DEBUG_USER_PREFS, _username);
		PlayerPrefs.SetInt(SELECTED_SERVER_PREF, (int)currentServer);
		PlayerPrefs.SetInt(FTE_ENABLED_PREF, Setup.FTEEnabled ? 1 : 0);
		PlayerPrefs.SetInt(RECONNECT_PREF, Setup.ReconnectMatch ? 1 : 0);
		PlayerPrefs.Save();
	}

	private static void StartQuickStart() {
		Setup.FTEEnabled = false;
		Setup.LoadQuickStart = true;
		StartGame();
	}
	/// <summary>
	/// Clears every pref, including server, username and local address; the static values already
	/// loaded stay in effect for the rest of this session.
	/// </summary>
	private static void DeleteData() {
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}
}
