/*
 * Shows a centred, scrolling list of up to eight campaign buttons and starts a battle for the
 * chosen campaign, paired with a fixed character. DemoIndex is static, so it outlives each
 * instance. StartGame advances it and destroys the GameObject. When a later Start sees a nonzero
 * index it skips the menu and starts the next campaign, or replays the last one after a loss. Open
 * creates a fresh instance, which re-enters this flow.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone;
using UnityEngine;

public class DemoFlow : MonoBehaviour {
    /// <summary>
    /// Index of the next campaign to auto-start. Zero means "show the menu"; StartGame leaves it
    /// one past the campaign it just launched.
    /// </summary>
    public static int DemoIndex = 0;
    /// <summary>
    /// When false on auto-continue, Start steps DemoIndex back one so the campaign that was just
    /// played runs again.
    /// </summary>
    public static bool LastFightWon = false;
    public static Vector2 demoFlowPos = Vector2.zero;

    private CampaignData _selectedCampaign;
    /// <summary>
    /// The highest campaign index the demo uses. Together with the eight-entry character list, it
    /// limits the demo to campaigns 0 through 7.
    /// </summary>
    private int MAX_DEMOINDEX = 7;
    string _selectedCharacter = "scarecrow";
    /// <summary>
    /// Character for each campaign index: entry i is used for campaign i.
    /// </summary>
    List<string> _selectedCharacterList = new List<string> { "tinman", "tinman", "tinman", "scarecrow", "scarecrow", "scarecrow", "scarecrow", "tinman" };
    List<CampaignData> _loadedCampaigns = new List<CampaignData>();


    public void Start() {

        Camera.main.backgroundColor = Color.black;
        _loadedCampaigns = GamedataManager.Instance.Gamedata.Campaign.Items;

        if ( _loadedCampaigns == null ) {
            Debug.LogError( "Could not find campaigns for demo flow!" );
            return;
        }

        // Auto-continue example: after campaign 3 starts, DemoIndex is 4. A win plays campaign 4;
        // a loss steps back to 3 and replays it.
        if ( DemoIndex > 0 ) { // AUTOCONTINUE STARTED
            // Past the last campaign (8) the index wraps to 0. If the fight was also lost, the
            // decrement gives -1, which wraps to 7, the last campaign.
            if ( DemoIndex > MAX_DEMOINDEX )
                DemoIndex = 0;

            if ( !LastFightWon ) {
                DemoIndex--;
                if ( DemoIndex < 0 ) DemoIndex = MAX_DEMOINDEX;
                LastFightWon = false;
            }

            _selectedCampaign = _loadedCampaigns[DemoIndex];
            StartGame();
        }
    }

    private void StartGame() {
        // The clamp keeps the lookup within the eight list entries even if DemoIndex were out of
        // range.
        _selectedCharacter = _selectedCharacterList[Mathf.Clamp( DemoIndex, 0, _selectedCharacterList.Count - 1 )];
        CharacterManager.Instance.SelectCharacterById( _selectedCharacter );

        BattleData battle = _selectedCampaign.GetBattle();
        // Without a battle there is no scene or enemy list, so the mode is not switched and
        // DemoIndex stays unchanged.
        if ( battle == null ) {
            Debug.LogError( "Could not find battle for selected demo campaign!" );
            return;
        }

        string levelId = null;
        if ( battle != null )
            levelId = battle.SceneID;

        BattleMode.ModeData mode = new BattleMode.ModeData() {
            LevelID = levelId,
            SelectedCampaign = _selectedCampaign,
            Waves = BattleMode.ConstructWaves( _selectedCampaign.GetBattle().Enemies )
        };

        GameModeManager.Instance.SetMode( GameModeManager.GameModeType.BattleMode, mode );
        // The index is incremented only after SetMode, so on return it points at the following
        // campaign, as Start expects.
        DemoIndex++;
        // The menu object is removed once the battle mode is set. Coming back to the demo relies
        // on a new instance, for example one made by Open.
        Destroy( gameObject );
    }


    public void OnGUI() {

        Utils.DebugFontUpdate();

        if ( _loadedCampaigns == null )
            return;

        GUILayout.BeginHorizontal();

        GUILayout.FlexibleSpace();

        // The scroll position is static, so it carries over to the next instance of the menu.
        demoFlowPos = GUILayout.BeginScrollView( demoFlowPos );

        for ( int i = 0; i < _loadedCampaigns.Count; i++ ) {

            // Campaigns beyond MAX_DEMOINDEX are never listed, although the loop still walks the
            // whole list.
            if ( i > MAX_DEMOINDEX ) continue;

            CampaignData campaign = _loadedCampaigns[i];

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            // The flexible spaces on both sides centre each 600 by 100 button in its row.
            if ( GUILayout.Button( campaign.GetLocalizedName(), GUILayout.Width( 600 ), GUILayout.Height( 100 ) ) ) {

                DemoIndex = i;
                _selectedCampaign = _loadedCampaigns[DemoIndex];
                StartGame();
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        GUILayout.EndScrollView();

        GUILayout.FlexibleSpace();

        GUILayout.EndHorizontal();

    }

    public static void Open() {
        GameObject go = new GameObject( "ProtoDemoFlow" );
        go.AddComponent<DemoFlow>();
    }
}
