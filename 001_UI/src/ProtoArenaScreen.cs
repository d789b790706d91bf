/*
 * Draws a placeholder arena lobby with immediate-mode GUI, driven by a small state machine. The
 * screen starts in STATE_CONNECTING and moves to STATE_PREGAME once the client manager reports
 * ready. In STATE_PREGAME a button moves it to STATE_MATCHMAKING, which only shows a label. OnGUI
 * checks these states and switches them, so each transition shows on the next GUI pass. Open
 * builds a GameObject with this component attached. LOAD_GAME is declared, but OnGUI has no case
 * for it, so nothing is drawn in that state.
 */
using System;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using UnityEngine;

public class ProtoArenaScreen : MonoBehaviour {
    enum ScreenStates { STATE_CONNECTING, STATE_PREGAME, STATE_MATCHMAKING, LOAD_GAME }

    private ScreenStates _screenState;
    private string playerName;


    public void Start() {
        _screenState = ScreenStates.STATE_CONNECTING;
    }


    public void OnGUI() {

        // Half the screen height and half the screen width. The label areas use the right half of
        // the screen. Their height is a quarter of the screen height plus 10: at 1920x1080 that is
        // an area at x 970, 970 wide and 280 tall.
        float screenHeight = Screen.height * 0.5f;
        float evenWidth = Screen.width * 0.5f;

        switch ( _screenState ) {
            case ScreenStates.STATE_CONNECTING:
                GUILayout.BeginArea( new Rect( Screen.width / 2f - 10, Screen.width / 2f, 20, 20 ) );
                GUILayout.Label( "Connecting to Server..." );
                GUILayout.EndArea();
                // Readiness is polled on each OnGUI call. The client is never asked for a callback
                // here.
                if ( ClientManager.Instance.IsClientReady ) {
                    _screenState = ScreenStates.STATE_PREGAME;
                }

                break;
            case ScreenStates.STATE_PREGAME:
                GUILayout.BeginArea( new Rect( evenWidth + 10, 10, evenWidth + 10, screenHeight / 2 + 10 ) );
                GUILayout.Label( "Connected Users:" );
                GUILayout.EndArea();

                // The button is 15% of the screen width by 10% of its height, anchored 10 pixels
                // from the bottom-left corner. At 1920x1080 that is 288x108 at (10, 962).
                Vector2 btnSize = new Vector2( Screen.width * 0.15f, Screen.height * 0.1f );
                // Pressing the button only changes the local state; nothing here sends a
                // matchmaking request.
                if ( GUI.Button( new Rect( 10, Screen.height - btnSize.y - 10, btnSize.x, btnSize.y ), "Start Matchmaking!" ) ) {
                    _screenState = ScreenStates.STATE_MATCHMAKING;
                }
                break;
            case ScreenStates.STATE_MATCHMAKING:
                GUILayout.BeginArea( new Rect( evenWidth + 10, 10, evenWidth + 10, screenHeight / 2 + 10 ) );
                GUILayout.Label( "Matchmaking In Progress!" );
                GUILayout.EndArea();
                break;
        }
    }

    private void LoadCharacterData() {

    }

    private void LoadAbilitiesData() {

    }

    private void DrawCharacterSelect() {


    }

    public void DrawAbilitySelect() {

    }

    /// <summary>
    /// Adds a new ProtoArenaScreen to a new GameObject; Start then puts it in STATE_CONNECTING.
    /// </summary>
    public static void Open() {
        GameObject go = new GameObject( "ProtoArenaScreen" );
        go.AddComponent<ProtoArenaScreen>();
    }

    void AddAbilityToSlot( int index, string id ) {


    }

    void OnMatchmakeResult( CharacterData data ) {
        Debug.Log( "Got it here...." );
        StartGame();
    }

    private void StartGame() {
    }
}
