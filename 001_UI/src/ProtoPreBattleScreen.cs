/*
 * Runs a step-by-step pre-battle menu drawn with Unity's immediate-mode GUI, moving through
 * version, character, ability and quest selection before starting a battle. OnGUI reads
 * _screenState and draws the matching page, and the bottom-row buttons change that field to move
 * between pages. Character choice lives in CharacterManager, while the chosen campaign and map
 * objects are held in fields here. A battle starts only through StartGame, which needs a selected
 * campaign and at least one selected entry on the current character. StartGame then hands a
 * BattleMode.ModeData to GameModeManager and destroys this screen's GameObject.
 */
using CampaignMap;
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using UnityEngine;

/// <summary>
/// This is just a GUI overlay.
/// </summary>
public class ProtoPreBattleScreen : MonoBehaviour
{
    private enum ScreenStates
    {
        VERSION_SELECT,
        CHARACTER_SELECT,
        ABILITY_SELECT,
        CHARMS_SELECT,
        CHARMS_ENHANCE,
        CHARMS_SOCKET,
        SPELL_BOOK,
        GEMS_COMBINE,
        QUEST_SELECT,
        LOAD_GAME,
        TEST_SCREEN,
        PVP_MATCH,
    }

    /// <summary>
    /// Starts at VERSION_SELECT because that is the enum's first member and the field's default
    /// value.
    /// </summary>
    private ScreenStates _screenState;

    /// <summary>
    /// Static, so the chosen version outlives this screen and is shared by every instance opened
    /// through Open.
    /// </summary>
    public static int GameplayVersion;
    public static int VersionCount = 4;

    private bool _verticalLayout = true;
    private bool _showEnemyBar = true;

    private Vector2 _scrollViewPos;
    private Vector2 _selectedAbilScrollViewPos;
    private Vector2 _questsScrollViewPos;
    private Vector2 _charmsSecondaryViewPos;

    /// <summary>
    /// Cache of ability prefabs keyed by prefab name, filled the first time the ability page is
    /// drawn.
    /// </summary>
    private Dictionary<string, AbilityController> _abilityPrefs = new Dictionary<string, AbilityController>();

    private string _selectedCharacterID;
    private string _selectedAbilityID;
    private string _selectedCharmID;
    private string _selectedGemID;

    private CampaignData _selectedCampaign;

    private int intField;

    private GameObject _mapCanvas;
    private GameObject _mainCamera;

    public void Start()
    {
    }

    /// <summary>
    /// Set once the quest page has run SetUpGameMap, so later GUI calls skip it. DestroyMap clears
    /// it only when _mapCanvas is non-null.
    /// </summary>
    private bool _mapSetUp;

    /// <summary>
    /// Unity can call this several times per frame, for layout and for repaint events. States with
    /// no case here, such as TEST_SCREEN, draw no page, but the selected character's name is still
    /// drawn.
    /// </summary>
    public void OnGUI()
    {
        switch (_screenState)
        {
            case ScreenStates.VERSION_SELECT:
                DrawVersionSelect();
                break;
            case ScreenStates.CHARACTER_SELECT:
                DrawCharacterSelect();
                break;
            case ScreenStates.ABILITY_SELECT:
                DrawAbilitySelect();
                break;
            case ScreenStates.QUEST_SELECT:
                DrawQuestSelect();
                break;
        }
        DrawCharacter();
    }

    private MainMode.Config _modeConfig;

    /// <summary>
    /// Centers one button per gameplay version in a full-screen area and highlights the current
    /// GameplayVersion in green.
    /// </summary>
    private void DrawVersionSelect()
    {

        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
        GUILayout.FlexibleSpace();

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.Label("Version Select:");
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();

        for (int i = 0; i < VersionCount; i++)
        {
            string text = string.Empty;

            // Index 0 to 2 get their own labels, and every index from 3 up falls to the last
            // branch. With VersionCount at 4, only index 3 gets "Cooldowns".
            if (i == 0)
            {
                text = "One Action / Cooldowns";
            }
            else if (i == 1)
            {
                text = "Const 4 Mana System";

            }
            else if (i == 2)
            {
                text = "HS Mana";

            }
            else
            {
                text = "Cooldowns";
            }

            // Clicking sets GameplayVersion during this GUI call, but the green highlight moves
            // only on the next call, which redraws the buttons.
            GUI.color = (i == GameplayVersion) ? Color.green : Color.white;
            if (GUILayout.Button(text, GUILayout.Height(60)))
            {
                GameplayVersion = i;
            }
        }

        GUI.color = Color.white;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();

        GUILayout.EndArea();

        DrawNextBtn(() =>
        {
            _screenState = ScreenStates.CHARACTER_SELECT;
        });
    }

    /// <summary>
    /// Lists every character as a square button in a horizontal scroll view that begins 20% down
    /// the screen. The current selection is shown in green.
    /// </summary>
    private void DrawCharacterSelect()
    {
        var bottomMulti = 0.5f;
        float width = Screen.width;
        float bottomHeight = Screen.height * bottomMulti;
        var posStart = new Vector2(0, Screen.height * .2f);

        // Buttons are square at 75% of the area height. At 1080 px, bottomHeight is 540 and size
        // is 405, so each button is 385 by 405.
        var size = new Vector2(bottomHeight * .75f, bottomHeight * .75f);
        GUILayout.BeginArea(new Rect(posStart.x, posStart.y, width + 10f, bottomHeight + 10f));
        _scrollViewPos = GUILayout.BeginScrollView(_scrollViewPos, GUILayout.Width(width + 10f), GUILayout.Height(bottomHeight + 10f));

        GUILayout.Label("Available Characters:");

        GUILayout.BeginHorizontal();

        foreach (var character in CharacterManager.Instance.Characters)
        {
            // Dereferences SelectedCharacter with no null check, so a character must already be
            // selected when this page draws.
            if (character.ID == CharacterManager.Instance.SelectedCharacter.ID)
            {
                GUI.color = Color.green;
            }
            else
            {
                GUI.color = Color.white;
            }
            if (GUILayout.Button(character.GetCharacterData().GetLocalizedName(), GUILayout.Width(size.x - 20), GUILayout.Height(size.y)))
            {
                CharacterManager.Instance.SelectCharacterById(character.ID);
            }
            GUI.color = Color.white;
        }

        GUILayout.EndHorizontal();


        GUILayout.EndScrollView();
        GUILayout.EndArea();




        DrawNextBtn(() =>
        {
            _screenState = ScreenStates.ABILITY_SELECT;
        }, "ABILITY\nSELECT");
    }

    /// <summary>
    /// Draws the ability page, loads the ability prefab cache on first use, and shows Back, PVP
    /// Arena, Dev Tools and, when allowed, Next.
    /// </summary>
    private void DrawAbilitySelect()
    {
        var bottomMulti = 0.15f;
        float height = Screen.height;
        float width = Screen.width;
        var posStart = new Vector2(0, Screen.height * bottomMulti);

        GUILayout.BeginArea(new Rect(posStart.x, posStart.y, width + 10f, height + 10f));


        GUILayout.Label("Available Abilities:");

        string details = string.Empty;
        UnityEngine.Debug.LogError("fix");
        GUILayout.Label("Description: " + details);


        var size = new Vector2(height * .25f, height * .2f);
        // Shares _scrollViewPos with the character page, so the horizontal scroll offset carries
        // over between the two pages.
        _scrollViewPos = GUILayout.BeginScrollView(_scrollViewPos, GUILayout.Width(width + 10f), GUILayout.Height(size.y + 40f));

        GUILayout.BeginHorizontal();

        // Loading happens only while the cache is empty. If no loaded prefab has an
        // AbilityController, the cache stays empty and the load repeats on every GUI call.
        if (_abilityPrefs.Count == 0)
        {
            var selectionPrefs = AbilityController.LoadAllAbilitiesPrefabs();


            foreach (var pref in selectionPrefs)
            {
                AbilityController cont = pref.GetComponent<AbilityController>();

                if (cont == null)
                {
                    continue;
                }


                // Dictionary.Add throws if two prefabs share a name, so prefab names must be
                // unique.
                _abilityPrefs.Add(pref.name, cont);
            }
     

        }
        UnityEngine.Debug.LogError("fix");

        GUILayout.EndHorizontal();


        GUILayout.EndScrollView();

        GUILayout.Label("Ability Slots:");

        var size2 = new Vector2(height * .25f, height * .15f);
        _selectedAbilScrollViewPos = GUILayout.BeginScrollView(_selectedAbilScrollViewPos, GUILayout.Width(width + 10f), GUILayout.Height(size.y + 10));

        GUILayout.BeginHorizontal();

        UnityEngine.Debug.LogError("fix");

        GUI.color = Color.white;

        GUILayout.EndHorizontal();

        GUILayout.EndScrollView();

        GUILayout.EndArea();


        DrawBackBtn(() =>
        {
            _screenState = ScreenStates.CHARACTER_SELECT;
        }, "BACK");

        DrawExtraButtonC(() =>
        {
            StartArena();
        }, "PVP ARENA");

        DrawExtraButtonD(() =>
        {

            _screenState = ScreenStates.TEST_SCREEN;
        }, "DEV\nTOOLS");

        // Next to the quest page appears only when the selected character has at least one
        // non-null entry in Selected.
        if (CanSelectQuest())
        {
            DrawNextBtn(() =>
            {
                _screenState = ScreenStates.QUEST_SELECT;
            });
        }
    }

    /// <summary>
    /// Remembers the main camera so DestroyMap and BackToAbility can reactivate it. Camera.main is
    /// null when no enabled camera is tagged MainCamera, and the .gameObject access would then
    /// throw.
    /// </summary>
    private void SetUpGameMap()
    {
        _mapSetUp = true;


        _mainCamera = Camera.main.gameObject;
    }

    /// <summary>
    /// Destroys the map canvas but leaves _mapCanvas and _mapSetUp as they are.
    /// </summary>
    public void CleanUp()
    {
        if (_mapCanvas != null)
        {
            Destroy(_mapCanvas);
        }
    }

    /// <summary>
    /// Tears down the map and turns the saved main camera back on. The map flag resets only when a
    /// canvas existed.
    /// </summary>
    public void DestroyMap()
    {
        if (_mapCanvas != null)
        {
            Destroy(_mapCanvas.gameObject);
            _mapCanvas = null;
            _mapSetUp = false;

        
        }

        if (_mainCamera != null)
        {
            _mainCamera.SetActive(true);
        }
    }

    public void SelectCampaign(CampaignData campaign)
    {
        _selectedCampaign = campaign;
    }


    public void ResetSelection()
    {
        _selectedCampaign = null;
    }

    /// <summary>
    /// Order matters: the map controller is disabled and the camera restored while the loading view
    /// hides the screen, then the map is destroyed and the state reset once it fades back in. The
    /// map controller step is skipped when _mapCanvas is null.
    /// </summary>
    public void BackToAbility()
    {
        WindowsManager.Instance.FadeOutToLoadingView(() =>
        {
            if (_mapCanvas != null)
            {
                _mapCanvas.GetComponentInChildren<CampaignMap.MapCanvasController>().Disable();
            }


            if (_mainCamera != null)
            {
                _mainCamera.SetActive(true);
            }

            WindowsManager.Instance.FadeInFromLoadingView(() =>
            {

                // Runs after the fade back in, so the map is destroyed and the page switches while
                // the screen is covered by the transition.
                DestroyMap();
                _selectedCampaign = null;

                _screenState = ScreenStates.ABILITY_SELECT;
            });

        }, null, true);
    }

    /// <summary>
    /// The quest page draws nothing itself. It only sets up the map once, guarded by _mapSetUp.
    /// </summary>
    private void DrawQuestSelect()
    {
        if (!_mapSetUp)
        {
            SetUpGameMap();
        }
    }

    /// <summary>
    /// The bottom row is split into six slots, each about a sixth of the width less 20 px. Back
    /// uses slot 0, buttons A to D use slots 1 to 4, and Next uses slot 5. At 1920x1080, a slot is
    /// about 316.7 px wide and 108 px tall, drawn at y = 962.
    /// </summary>
    private void DrawExtraButtonA(Action onClick, string text = "Extra Btn A")
    {
        var boxSize = new Vector2((Screen.width - 20) * .1667f, Screen.height * 0.1f);



        GUI.color = Color.yellow;
        if (GUI.Button(new Rect(10 + boxSize.x + (0 * (boxSize.x)), Screen.height - boxSize.y - 10, boxSize.x - 5f, boxSize.y), text))
        {

            // The three selected IDs are cleared only after a non-null callback has run. A null
            // callback leaves them unchanged.
            if (onClick != null)
            {
                onClick();
                _selectedCharmID = string.Empty;
                _selectedAbilityID = string.Empty;
                _selectedGemID = string.Empty;
            }
        }
        GUI.color = Color.white;
    }
    private void DrawExtraButtonB(Action onClick, string text = "Extra Btn B")
    {
        var boxSize = new Vector2((Screen.width - 20) * .1667f, Screen.height * 0.1f);



        GUI.color = Color.yellow;
        if (GUI.Button(new Rect(10 + boxSize.x * 2, Screen.height - boxSize.y - 10, boxSize.x - 5f, boxSize.y), text))
        {

            if (onClick != null)
            {
                onClick();
                _selectedCharmID = string.Empty;
                _selectedAbilityID = string.Empty;
                _selectedGemID = string.Empty;
            }
        }
        GUI.color = Color.white;
    }

    private void DrawExtraButtonC(Action onClick, string text = "Extra Btn C")
    {
        var boxSize = new Vector2((Screen.width - 20) * .1667f, Screen.height * 0.1f);



        GUI.color = Color.yellow;
        if (GUI.Button(new Rect(10 + boxSize.x * 3, Screen.height - boxSize.y - 10, boxSize.x - 5f, boxSize.y), text))
        {

            if (onClick != null)
            {
                onClick();
                _selectedCharmID = string.Empty;
                _selectedAbilityID = string.Empty;
                _selectedGemID = string.Empty;
            }
        }
        GUI.color = Color.white;
    }
    private void DrawExtraButtonD(Action onClick, string text = "Extra Btn D")
    {
        var boxSize = new Vector2((Screen.width - 20) * .1667f, Screen.height * 0.1f);



        GUI.color = Color.yellow;
        if (GUI.Button(new Rect(10 + boxSize.x * 4, Screen.height - boxSize.y - 10, boxSize.x - 5f, boxSize.y), text))
        {

            if (onClick != null)
            {
                onClick();
                _selectedCharmID = string.Empty;
                _selectedAbilityID = string.Empty;
                _selectedGemID = string.Empty;
            }
        }
        GUI.color = Color.white;
    }

    /// <summary>
    /// Slot 5 starts at 10 + 5 × 316.7 ≈ 1593.7 px at 1920 width, so its right edge, about 1905 px,
    /// stays inside the screen.
    /// </summary>
    private void DrawNextBtn(Action onClick, string text = "NEXT")
    {
        var boxSize = new Vector2((Screen.width - 20) * .1667f, Screen.height * 0.1f);



        GUI.color = Color.green;
        if (GUI.Button(new Rect(10 + boxSize.x * 5, Screen.height - boxSize.y - 10, boxSize.x - 5f, boxSize.y), text))
        {

            if (onClick != null)
            {
                onClick();
                _selectedCharmID = string.Empty;
                _selectedAbilityID = string.Empty;
                _selectedGemID = string.Empty;
            }
        }
        GUI.color = Color.white;
    }

    private void DrawBackBtn(Action onClick, string text = "BACK")
    {
        var boxSize = new Vector2((Screen.width - 20) * .1667f, Screen.height * 0.1f);



        GUI.color = Color.red;
        if (GUI.Button(new Rect(10 + boxSize.x * 0, Screen.height - boxSize.y - 10, boxSize.x - 5f, boxSize.y), text))
        {

            if (onClick != null)
            {
                onClick();
                _selectedCharmID = string.Empty;
                _selectedAbilityID = string.Empty;
                _selectedGemID = string.Empty;
            }
        }
        GUI.color = Color.white;
    }

    /// <summary>
    /// Shows soft currency, premium currency and energy in the top-right fifth of the screen. The
    /// buttons act as labels, and their click results are ignored.
    /// </summary>
    private void DrawInventory()
    {
        UnityEngine.Debug.LogError("fix");
        Vector2 SIZE = new Vector2(0.2f * Screen.width, 0.15f * Screen.height);
        Vector2 position = new Vector2(0.8f * Screen.width, 0);

        GUILayout.BeginArea(new Rect(position, SIZE));

        GUI.backgroundColor = Color.black;

        GUI.color = Color.yellow;
        GUILayout.Button("Gold: " + ClientManager.Instance.UserStat.SoftCurrency);
        GUI.color = Color.cyan;
        GUILayout.Button("Premium: " + ClientManager.Instance.UserStat.TotalPremiumCurrency);
        GUI.color = Color.magenta;
        GUILayout.Button("Energy: " + ClientManager.Instance.UserStat.PVE.EnergyLeft());

        GUI.backgroundColor = Color.white;
        GUI.color = Color.white;

        GUILayout.EndArea();
    }

    /// <summary>
    /// Returns early with no character selected. Otherwise it shows the character's friendly name
    /// in a strip from 55% to 80% of the width at the top.
    /// </summary>
    private void DrawCharacter()
    {

        if (CharacterManager.Instance.SelectedCharacter == null)
        {
            return;
        }
        Vector2 SIZE = new Vector2(0.25f * Screen.width, 0.1f * Screen.height);
        Vector2 position = new Vector2(0.55f * Screen.width, 0);

        GUILayout.BeginArea(new Rect(position, SIZE));

        GUI.backgroundColor = Color.black;

        GUI.color = Color.white;
        GUILayout.Button(CharacterManager.Instance.SelectedCharacter.GetCharacterData().FriendlyName);


        GUI.backgroundColor = Color.white;
        GUILayout.EndArea();
    }

    /// <summary>
    /// Creates a new GameObject carrying this screen each time it is called, so repeated calls give
    /// separate, independent screens. The config is only stored here.
    /// </summary>
    public static void Open(MainMode.Config config = null)
    {
        var obj = new GameObject("ProtoPreBattleScreen");
        var screen = obj.AddComponent<ProtoPreBattleScreen>();
        screen._modeConfig = config;
    }


    /// <summary>
    /// Toggles the selection: choosing the current ID again clears it to an empty string.
    /// SelectCharm, SelectGem and SelectCharacter follow the same rule for their own fields.
    /// </summary>
    private void SelectAbility(string id)
    {
        if (_selectedAbilityID == id)
        {
            _selectedAbilityID = string.Empty;
        }
        else
        {
            Debug.Log("Selecting Ability: " + id);
            _selectedAbilityID = id;
        }
    }

    private void SelectCharm(string id)
    {
        if (_selectedCharmID == id)
        {
            _selectedCharmID = string.Empty;
        }
        else
        {
            Debug.Log("Selecting Charm: " + id);
            _selectedCharmID = id;
        }
    }

    private void SelectGem(string id)
    {
        if (_selectedGemID == id)
        {
            _selectedGemID = string.Empty;
        }
        else
        {
            Debug.Log("Selecting Gem: " + id);
            _selectedGemID = id;
        }
    }

    private void SelectCharacter(string id)
    {
        if (_selectedCharacterID == id)
        {
            _selectedCharacterID = string.Empty;
        }
        else
        {
            Debug.Log("Selecting Character: " + id);
            _selectedCharacterID = id;
        }
    }



    #region Battle Mode for Coordinator to Use
    /// <summary>
    /// Does nothing unless CanStartGame passes. The map is destroyed before the mode switch, and
    /// the screen object is destroyed last. Unity's Destroy is deferred to the end of the frame.
    /// </summary>
    public void StartGame()
    {
        if (!CanStartGame())
        {
            return;
        }        
        DestroyMap();
        UnityEngine.Debug.LogError("fix");
        UnityEngine.Debug.LogError("fix");
        BattleMode.ModeData modeData = getModeData(CharacterManager.Instance.SelectedCharacter);
        GameModeManager.Instance.SetMode(GameModeManager.GameModeType.BattleMode, modeData, null, false);
        UnityEngine.Object.Destroy(this.gameObject);

    }

    /// <summary>
    /// The level ID comes from the selected campaign's battle SceneID, which replaces the initial
    /// value. _selectedCampaign must be non-null here, which the CanStartGame check in StartGame
    /// ensures.
    /// </summary>
    private BattleMode.ModeData getModeData(BELNEZA.Client.Model.Character c)
    {
        String levelId = "Dark_Forest_merged_Bundle/Dark_Forest_merged";

        BattleMode.ModeData md = new BattleMode.ModeData();

        levelId = _selectedCampaign.GetBattle().SceneID;
        md.LevelID = levelId;
        md.SelectedCampaign = _selectedCampaign;
        return md;
    }

    /// <summary>
    /// Only when the client is ready, picks the first campaign in the game data, so Items must be
    /// non-empty. When called through button C, the selected ability, charm and gem IDs are cleared
    /// afterwards.
    /// </summary>
    public void StartArena()
    {
        if (ClientManager.Instance.IsClientReady)
        {
            _selectedCampaign = GamedataManager.Instance.Gamedata.Campaign.Items[0];
            UnityEngine.Debug.LogError("fix");
        }
    }

    /// <summary>
    /// True once any slot in the character's Selected list is non-null. An empty list or a list of
    /// all nulls gives false. SelectedCharacter must be non-null.
    /// </summary>
    private bool CanSelectQuest()
    {
        var character = CharacterManager.Instance.SelectedCharacter;

        for (int i = 0; i < character.Selected.Count; i++)
        {
            if (character.Selected[i] != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Requires both a quest-ready character and a chosen campaign, which is set by SelectCampaign
    /// or StartArena and cleared by ResetSelection and BackToAbility.
    /// </summary>
    private bool CanStartGame()
    {
        return CanSelectQuest() && _selectedCampaign != null;
    }
    #endregion
}
