/*
 * Sets up and tears down a battle as a game mode. ModeData carries the level, fight type,
 * opponent, companions and enemy waves, and for a resumed match it also carries the previous turns
 * and ability state. Callers build that data directly, through QuickLaunch, or from a server
 * reconnect message, and pass it to GameModeManager.SetMode; OnLoad reads it back from Data.
 * OnLoad mutes effects audio, sets a loading tip and loads the level scene. It then makes sure a
 * persistent BattleManager exists, may start a tutorial, and turns ModeData into player and
 * opponent placements for BattleManager.Init. FadeIn then either starts the battle intro or, when
 * an earlier game state was applied, skips it.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using static BELNEZA.AssetManager;
using BELNEZA.Client.Gamedata;
using BELNEZA.FTE;

public class BattleMode : GameMode
{
    /// <summary>
    /// Input for one battle. CreateModeDataFromServerReplay fills the Prev* fields, turn count and
    /// turn index from a reconnect message. OnLoad applies PrevGameData only when
    /// ShouldApplyPrevGameState is set.
    /// </summary>
    public class ModeData : BaseModeConfig
    {
        /// <summary>
        /// OnLoad turns this into a scene asset through LevelInfoList, and it is also passed
        /// unchanged into the battle configuration.
        /// </summary>
        public string LevelID;
        /// <summary>
        /// NORMAL versus any other value decides several things: which loading tip pool is used,
        /// whether the saved PvP character is selected, and whether the PvP coin effects and
        /// pre-battle prefab are preloaded.
        /// </summary>
        public BattleManager.FightType FightType;
        public int Slot;
        public string Name;

        /// <summary>
        /// When set, InitBattle puts this character in player position 0 instead of the currently
        /// selected character.
        /// </summary>
        public Character QuickStartOverrideCharacter;
        /// <summary>
        /// Each wave's index becomes the wave index of its enemies' placements, and Waves.Count
        /// becomes the configured wave count.
        /// </summary>
        public List<BattleWave> Waves = new List<BattleWave>();
        public string FTE_ID = "fte_battle"; // default FTE_ID, mostly for colosseum atm
        /// <summary>
        /// Placed at player positions 1 onward in list order; null entries are skipped but still
        /// use up a position.
        /// </summary>
        public List<Character> Companions = new List<Character>();
        public List<string> HazardIDs = new List<string>();
        public List<string> BattleConsumablesIDs = new List<string>();

        public CampaignData SelectedCampaign;
        public PVPMode.PVPInfo PvpInfo = null;

        public bool IsFriendlyPVP = false;
        public bool IsEventBattle = false; // flag indicating if this is a "special" event type battle
        public int CurrentEventBattleWave; // only used when IsEventBattle is true, to indicate the current wave # (1/15)
        public int TotalEventBattleWaves; // only used when IsEventBattle is true, to indicate the total # of waves

        /// <summary>
        /// Turn data from a previous session. OnLoad hands it to BattleManager.ApplyPrevGameState
        /// when ShouldApplyPrevGameState is true, and InitBattle always copies it into the
        /// configuration.
        /// </summary>
        public List<OutputData> PrevGameData = new List<OutputData>();
        public int PrevGameTurnCount;
        public int PrevGameTurnIndex;
        /// <summary>
        /// Besides triggering the replay in OnLoad, this flag makes FadeIn skip the battle intro.
        /// </summary>
        public bool ShouldApplyPrevGameState = false;

        public ModeData() {}

		/// <summary>
		/// Flattens the waves into one new list in wave order, keeping whatever entries each wave
		/// holds; with no waves it returns an empty list.
		/// </summary>
		public List<Character> GetAllEnemies()
		{
			List<Character> enemies = new List<Character>();
			for (int i=0; i<Waves.Count; i++)
			{
                enemies.AddRange(Waves[i].Enemies);
			}
			return enemies;
		}

        /// <summary>
        /// Appends each item's ID to BattleConsumablesIDs without clearing the list first, so
        /// calling it twice with the same two items leaves four IDs.
        /// </summary>
        public void FormatConsumables(List<ItemData> consumables)
        {
            for (int i = 0; i < consumables.Count; i++)
            {
                BattleConsumablesIDs.Add(consumables[i].ID);
            }
        }

        /// <summary>
        /// Ability and property state taken from a reconnect message by
        /// CreateModeDataFromServerReplay.
        /// </summary>
        public List<EquippedAbilityData>    PrevEquippedAbilities       = new List<EquippedAbilityData>();
        public List<EmpoweredAbilityData>   PrevEmpoweredAbilities      = new List<EmpoweredAbilityData>();
        public List<ActivePropertyData>     PrevActiveProperties        = new List<ActivePropertyData>();

    }

    // Inner classes
    public class BattleWave
    {
        /// <summary>
        /// ConstructWaves starts wave x at index x times this value, while it computes the wave's
        /// end index and the number of waves from a literal 3.
        /// </summary>
        public const int ENEMIES_PER_WAVE = 3;

        // Members
        public List<Character> Enemies = new List<Character>();

        /// <summary>
        /// Stores the caller's list itself rather than a copy, so later changes to that list show
        /// up in the wave.
        /// </summary>
        public BattleWave(List<Character> enemies)
        {
            Enemies = enemies;
        }
    }

    // ================================================================================================================
    // PRIVATES --------------------------------------------------------------------------------------------------------

    // ================================================================================================================
    // MEMBERS ========================================================================================================

    private ModeData            _data               = null;

    // ================================================================================================================
    // MONOBEHAVIOUR ==================================================================================================

    // ================================================================================================================
    // GAME MODE ======================================================================================================

    public override IEnumerator OnLoad()
    {
        // Effects volume is remembered and muted for the load; it is restored only after
        // InitBattle and the one-second wait further down.
        float origVol = AudioManager.Instance.GetVolume(AudioManager.AudioType.SFX);
        AudioManager.Instance.SetVolume( AudioManager.AudioType.SFX, 0.0f);

        UI.GlobalTopBarController.CloseTopBar();

        // Data is cast with as, so any other config type gives null and the load ends here with
        // nothing loaded.
        _data = Data as ModeData;
        if (_data == null)
        {
            yield break;
        }

        // Select quickstart character if necessary
        if( _data.FightType != BattleManager.FightType.NORMAL && PlayerPrefs.HasKey("PVP_SELECTED_CHARACTER_PREFS_KEY") )
        {
            // For every fight type except NORMAL, the character saved under this preference key
            // becomes the selected one before InitBattle reads SelectedCharacter.
            CharacterManager.Instance.SelectCharacterById( PlayerPrefs.GetString( "PVP_SELECTED_CHARACTER_PREFS_KEY" ) );
        }

        // If we're in the tutorial, do not set the loading text
        if (!FtueManager.Instance.InTutorial)
        {
            // Set loading text
            if( _data.SelectedCampaign != null && _data.SelectedCampaign.LoadingTip != null )
            {
                // A campaign's own loading tip takes priority over the random pools below.
                WindowsManager.Instance.SetLoadingText( _data.SelectedCampaign.LoadingTip );
            }
            else if( _data.FightType == BattleManager.FightType.NORMAL )
            {
                // Collects every localization entry whose ID starts with the normal-battle prefix
                // from the constants.
                List<LocalizationData> tips = GamedataManager.Instance.Gamedata.Localization.Items.FindAll( loc => loc.ID.StartsWith( GamedataManager.Instance.Gamedata.Constants.GetNormalBattleLoadingTooltip() ) );
                if( tips != null && tips.Count > 0 )
                {
                    // Random.Range with integer bounds excludes the upper bound, so with four
                    // matching tips the index is 0 to 3; the chosen entry's ID is what gets
                    // passed.
                    WindowsManager.Instance.SetLoadingText( tips[UnityEngine.Random.Range( 0, tips.Count )].ID );
                }
            }
            else
            {
                // Same selection as above, but from the PvP prefix; this pool serves every
                // non-NORMAL fight that has no campaign tip.
                List<LocalizationData> tips = GamedataManager.Instance.Gamedata.Localization.Items.FindAll( loc => loc.ID.StartsWith( GamedataManager.Instance.Gamedata.Constants.GetPVPBattleLoadingTooltip() ) );
                if( tips != null && tips.Count > 0 )
                {
                    WindowsManager.Instance.SetLoadingText( tips[UnityEngine.Random.Range( 0, tips.Count )].ID );
                }
            }
        }

        // Load the battle audio bank
        AudioManager.Instance.LoadAudioBank("battle");
        // Initialize the fx manager
        FXManager.Instance.Initialize();
        // Load the level portion
        bool isDone = false;
        // The level ID is mapped to a scene asset; the callback sets isDone and the loop polls it
        // once per frame until the scene has loaded.
        string scene = LevelInfoList.Instance.GetLevelAsset(_data.LevelID);
        AssetManager.Instance.LoadScene( scene, new Action( delegate() { isDone = true; }) );
        while (!isDone)
        {
            yield return null;
        }

        // Lets one fixed update pass after the scene load before the scene is searched below.
        yield return new WaitForFixedUpdate();

        // Disable VTAR
        GameObject vtarManager = GameObject.Find("VTAR");
        if (vtarManager != null)
        {
            // An object named VTAR in the loaded scene, if there is one, is deactivated before the
            // battle starts.
            vtarManager.SetActive(false);
        }

        // Create or get the battle manager
        CreateBattleManager();

        // Override the default FTE_ID checking for fte_battle_01 id if we're running a fte
        if (Setup.FTEEnabled)
        {
            string ftueID;

            if (_data != null && _data.SelectedCampaign != null)
            {
                // The ID is the prefix, then the campaign's chapter, then its node divided by 100;
                // for example, chapter 2 with node 300 gives fte_battle_23.
                ftueID = FtueManager.Instance.GetNextAvailableFTE("fte_battle_" +  _data.SelectedCampaign.Chapter + (_data.SelectedCampaign.Node / 100));

                // Try getting a character specific battle tutorial
                // Only if a battle specific tutorial cannot be found for this battle
                if (_data != null && _data.SelectedCampaign != null && ftueID == null)
                {
                    // Falls back to a tutorial keyed on the selected character's ID when no
                    // battle-specific one is available.
                    ftueID = FtueManager.Instance.GetNextAvailableFTE("fte_" + CharacterManager.Instance.SelectedCharacter.ID + "_battle");
                }
            }
            else
            {
                // Try to fetch a colosseum FTE
                ftueID = FtueManager.Instance.GetNextAvailableFTE("fte_colliseum_");
            }

            // A null or empty result means no tutorial is started.
            if (!string.IsNullOrEmpty(ftueID))
            {
                FtueManager.Instance.StartFTE(ftueID);
            }
        }

        // Init the battle
        InitBattle();

        // Wait a bit before kicking off battle
        yield return new WaitForSeconds(1.0f);
		AudioManager.Instance.SetVolume( AudioManager.AudioType.SFX, origVol );

        // This runs after InitBattle, so the manager already holds the configuration built from
        // the same ModeData before the saved turns are applied.
        if( _data.ShouldApplyPrevGameState == true )
        {
            // Pass along the system id of the starting player just to bypass the system init check
            BattleManager.Instance.ApplyPrevGameState( _data.PrevGameData, 0 );
            // Pause a frame so the battle display can sync up
            yield return null;
        }
    }

    /// <summary>
    /// Cleans up the battle manager if one exists, unloads the battle audio bank, then waits one
    /// second before finishing.
    /// </summary>
    public override IEnumerator OnUnload()
    {
        // Clean up the battle manager
        if( BattleManager.Instance != null )
        {
            BattleManager.Instance.CleanBattleManager();
        }

        // Unload the audio that we only needed in battle
        AudioManager.Instance.UnloadAudioBank("battle");

        // get the wait some more so that assets are unloaded first
        yield return new WaitForSeconds(1.0f);

    }

    public override void OnReady()
    {
    }

    public override IEnumerator FadeOut()
    {
        // Yields each frame until the FadeOutToLoadingView callback clears the flag.
        bool fading = true;
        WindowsManager.Instance.FadeOutToLoadingView( () => { fading = false; }, null, true );
        while( fading )
        {
            yield return null;
        }
    }

    public override IEnumerator FadeIn()
    {
        // The intro is skipped for a resumed match, whose state was already applied in OnLoad.
        if( BattleManager.Instance != null && _data.ShouldApplyPrevGameState == false )
        {
            BattleManager.Instance.StartBattleIntro();
        }

        // Delay a couple frames
        yield return null;
        // Two frames pass before the loading view fades away; unlike FadeOut, this coroutine does
        // not wait for the fade to finish.
        yield return null;

        WindowsManager.Instance.FadeInFromLoadingView();
    }

    // ================================================================================================================
    // TESTING --------------------------------------------------------------------------------------------------------

    public static ModeData CreateModeDataFromServerReplay( MatchReconnectMessage replay )
    {
        // Players are split by nickname. The one matching the signed-in user becomes the player,
        // and any other non-null entry becomes the opponent; if there are several others, the last
        // one wins.
        PlayerInfo playerInfo = null;
        PlayerInfo opponentInfo = null;
        for( int i = 0; i < replay.Players.Count; i++ )
        {
            PlayerInfo p = replay.Players[i];
            if( p == null )
            {
                continue;
            }
            else if( p.Nickname == BELNEZA.Client.ClientManager.Instance.User.Nickname )
            {
                playerInfo = p;
            }
            else
            {
                opponentInfo = p;
            }
        }

        // Without both sides the replay cannot be turned into a battle, so null is returned.
        if( playerInfo == null || opponentInfo == null )
        {
            return null;
        }

        List<Character> companions = new List<Character>();
        // Starts at index 1, so the player's first character is left out of the companions;
        // InitBattle puts the selected character in position 0 instead.
        for( int i = 1; i < playerInfo.characters.Count; i++ )
        {
            Character c = playerInfo.characters[i];
            if( c == null )
            {
                continue;
            }
            companions.Add( c );
        }

        // The opponent's characters become waves of three, and the async flag picks PVP_ASYNC or
        // PVP. The saved turns, turn counters and ability state are assigned as they are, with
        // ShouldApplyPrevGameState set so OnLoad replays them.
        ModeData data = new ModeData
        {
            LevelID = replay.Venue,
            FightType = replay.AsyncMatch ? BattleManager.FightType.PVP_ASYNC : BattleManager.FightType.PVP,
            Slot = opponentInfo.slot,
            Name = opponentInfo.Nickname,
            Companions = companions,
            Waves = ConstructWaves( opponentInfo.characters ),
            PrevGameTurnCount = replay.LastTurnCount,
            PrevGameTurnIndex = replay.LastTurnIndex,
            PrevGameData = replay.Turns,
            PrevEquippedAbilities = replay.EquippedAbilities,
            PrevEmpoweredAbilities = replay.EmpoweredAbilities,
            PrevActiveProperties = replay.ActiveProperties,
            ShouldApplyPrevGameState = true
        };
        return data;
    }

    /// <summary>
    /// Builds ModeData for a battle with no campaign and no previous state, splitting the enemies
    /// into waves of three, then starts the mode.
    /// </summary>
    public static void QuickLaunch( string lvl, BattleManager.FightType fightType, int slot, string nickname, List<Character> companions, List<Character> enemies )
    {
        ModeData data = new ModeData
        {
            LevelID = lvl,
            FightType = fightType,
            Slot = slot,
            Name = nickname,
            Companions = companions,
            Waves = ConstructWaves( enemies )
        };

        QuickLaunch( data );
    }

    public static void QuickLaunch( ModeData data )
    {
        // Hands the data to the mode manager for a switch to BattleMode; OnLoad expects to find it
        // there as ModeData.
        GameModeManager.Instance.SetMode( GameModeManager.GameModeType.BattleMode, data, null );
    }

    /// <summary>
    /// Leaves an existing BattleManager in place. Otherwise it creates a new GameObject carrying
    /// the component and marks it with DontDestroyOnLoad so later scene loads keep it.
    /// </summary>
    void CreateBattleManager()
    {
        if( BattleManager.Instance != null )
        {
            return;
        }

        GameObject g = new GameObject("BattleManager", typeof(BattleManager));
        DontDestroyOnLoad(g);
    }

    /// <summary>
    /// Translates ModeData into player and opponent placements and a configuration for
    /// BattleManager.Init; it does nothing if no BattleManager instance exists yet.
    /// </summary>
    void InitBattle()
    {
        if( BattleManager.Instance == null )
        {
            return;
        }

        // PvP-style fights get the two turn-coin effects and the pre-battle screen prefab
        // preloaded into temporary storage.
        if( _data.FightType != BattleManager.FightType.NORMAL )
        {
            FXManager.Instance.PreloadFX("ec_ui_pvp_coin_your_turn_default", AssetStorage.TEMPORARY);
            FXManager.Instance.PreloadFX("ec_ui_pvp_coin_opponent_turn_default", AssetStorage.TEMPORARY);

            UI.UIManager.LoadPrefab("UI/17.0_DailyPvp/17.4.1_PreBattle", false, true, AssetStorage.TEMPORARY);
        }

        // Player side: position 0 holds the override character, or else the selected character.
        // Companions follow at their list index plus one; for example, companions [A, null, B]
        // land at positions 1 and 3, leaving 2 empty.
        List<CharacterPlacement> playerCharacters = new List<CharacterPlacement>();
        if( _data.QuickStartOverrideCharacter != null )
        {
            playerCharacters.Add( new CharacterPlacement(0, _data.QuickStartOverrideCharacter, 0) );
        }
        else
        {
            playerCharacters.Add( new CharacterPlacement(0, CharacterManager.Instance.SelectedCharacter, 0) );
        }
        for( int i = 0; i < _data.Companions.Count; i++ )
        {
            Character c = _data.Companions[i];
            if( c == null )
            {
                continue;
            }
            playerCharacters.Add( new CharacterPlacement(i+1, c, 0) );
        }

        // Opponent side: each enemy is given its index within its wave and the wave's index; nulls
        // are skipped without shifting the others.
        List<CharacterPlacement> opponentCharacters = new List<CharacterPlacement>();
        for( int i = 0; i < _data.Waves.Count; i++ )
        {
            BattleWave wave = _data.Waves[i];
            for( int j = 0; j < wave.Enemies.Count; j++ )
            {
                if( wave.Enemies[j] == null )
                {
                    continue;
                }
                CharacterPlacement cp = new CharacterPlacement( j, wave.Enemies[j], i );
                opponentCharacters.Add( cp );
            }
        }

        // CurrentTurnCount and CurrentTurnIndex come from the previous game's values, which stay 0
        // when ModeData was built without them.
        BattleManager.BattleConfiguration config = new BattleManager.BattleConfiguration()
        {
            PlayerLayout = playerCharacters,
            OpponentLayout = opponentCharacters,
            Campaign = _data.SelectedCampaign,
            LevelID = _data.LevelID,
            WaveCount = _data.Waves.Count,
            fightType = _data.FightType,
            slot = _data.Slot,
            ModeData = _data,
            PrevGameData = _data.PrevGameData,
            CurrentTurnCount = _data.PrevGameTurnCount,
            CurrentTurnIndex = _data.PrevGameTurnIndex,
        };

        BattleManager.Instance.Init( config );
    }

    /// <summary>
    /// Loads a scene directly through the scene manager and calls onComplete, if given, once the
    /// async load finishes.
    /// </summary>
    IEnumerator LoadLevel(string lvl, System.Action onComplete)
    {
        AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(lvl); 
        yield return async;

        if( onComplete != null )
        {
            onComplete();
        }
    }

    /// <summary>
    /// Returns level 1 for every entry whatever it holds, so three IDs give [1, 1, 1] and an empty
    /// list gives an empty result.
    /// </summary>
    public static List<int> ConstructEnemyLevels(List<string> enemies)
    {
        List<int> result = new List<int>();
        for (int count = 0; count < enemies.Count; count++)
        {
            result.Add(1);
        }
        return result;
    }

    /// <summary>
    /// Splits enemies into consecutive groups of three, making one wave per group and leaving out
    /// null entries.
    /// </summary>
    public static List<BattleWave> ConstructWaves(List<Character> enemies)
    {
        List<BattleWave> result = new List<BattleWave>();
        // For example, 7 enemies give ceil(7 / 3.0) = 3 groups, covering indices 0–2, 3–5 and 6;
        // an empty list gives 0 groups and no waves.
        int rounds = Mathf.CeilToInt(enemies.Count / 3.0f); // Rounded up division: how many rounds max
        int count = 0;
        for (int x = 0; x < rounds; x++)
        {
            // count is the number of entries consumed so far, nulls included, and it stops both
            // loops at the end of the list.
            if( count >= enemies.Count )
            {
                break;
            }

            int max = (x + 1) * 3;
            List<Character> waveEnemies = new List<Character>();

            bool foundEnemies = false;
            for (int i = (BattleMode.BattleWave.ENEMIES_PER_WAVE * x); i < max; i++)
            {
                if( count >= enemies.Count )
                {
                    break;
                }
                // Nulls are counted before being skipped, so group boundaries stay on the original
                // indices.
                count++;
                if( enemies[i] == null )
                {
                    continue;
                }

                waveEnemies.Add(enemies[i]);
                foundEnemies = true;
            }

            // A group made only of nulls adds no wave, so later waves move up: [null, null, null,
            // d] yields a single wave holding d.
            if( foundEnemies == true )
            {
                result.Add( new BattleWave(waveEnemies) );
            }
        }
        return result;
    }

	//***************************************************************
}  // END class BattleMode
