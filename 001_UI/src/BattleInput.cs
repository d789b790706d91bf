/*
 * Turns touch or left-mouse input into three events each frame: down, held and up, each carrying a
 * screen position. Touch takes priority: while any touch exists, only the phase of touch 0 is read
 * and the mouse is ignored. Listeners that implement IBattleScreenInputListener subscribe through
 * RegisterInputListener and must unregister to stop receiving calls.
 */
using UnityEngine;

public class BattleInput : MonoBehaviour
{

    public class InputData
    {
        public Vector3 ScreenPos;

        public InputData( Vector3 pos )
        {
            ScreenPos = pos;
        }
    }

    string _debugInputValue;

    public void Update()
    {
        if ( Input.touchCount > 0 )
        {
            // The position is taken from Input.mousePosition, not from the touch itself.
            InputData inputData = new InputData( Input.mousePosition );
            // Began maps to down, Moved and Stationary map to held, and Canceled and Ended map to
            // up.
            switch ( Input.GetTouch( 0 ).phase )
            {
                case TouchPhase.Began:
                    
                    // Each event is null while it has no subscribers, which is why it is checked
                    // before being invoked.
                    if ( OnScreenInputDown != null )
                    {
                        OnScreenInputDown( inputData );
                    }

                    UpdateDebugDisplay( "touchDown" );

                    break;
                case TouchPhase.Moved:
                case TouchPhase.Stationary:

                    if ( OnScreenInput != null )
                    {
                        OnScreenInput( inputData );
                    }

                    UpdateDebugDisplay( "touch" );

                    break;
                case TouchPhase.Canceled:
                case TouchPhase.Ended:

                    if ( OnScreenInputUp != null )
                    {
                        OnScreenInputUp( inputData );
                    }

                    UpdateDebugDisplay( "touchUp" );

                    break;
            }
        }
        else if ( Input.GetMouseButton( 0 ) )
        {
            InputData inputData = new InputData( Input.mousePosition );
            // GetMouseButton is also true on the frame the button is pressed, so this check
            // separates that first frame (down) from the later held frames.
            if (Input.GetMouseButtonDown(0))
            {
                if ( OnScreenInputDown != null )
                {
                    OnScreenInputDown( inputData );
                }
                UpdateDebugDisplay( "mouseDown0" );
            }
            else
            {
                if ( OnScreenInput != null )
                {
                    OnScreenInput( inputData );
                }
                UpdateDebugDisplay( "mouse0" );
            }
        }
        else if ( Input.GetMouseButtonUp( 0 ) )
        {
            InputData inputData = new InputData( Input.mousePosition );
            if ( OnScreenInputUp != null )
            {
                OnScreenInputUp( inputData );
            }
            UpdateDebugDisplay( "mouseUp0" );
        }
        else
        {
            UpdateDebugDisplay( string.Empty );
        }
    }

    void UpdateDebugDisplay(string s)
    {
    }

    public delegate void InputHandler( InputData i );
    private event InputHandler OnScreenInput;
    private event InputHandler OnScreenInputUp;
    private event InputHandler OnScreenInputDown;

    /// <summary>
    /// Registering the same listener twice delivers each event to it twice. Each call to
    /// UnregisterInputListener removes one subscription.
    /// </summary>
    public void RegisterInputListener(IBattleScreenInputListener l)
    {
        OnScreenInput += l.OnScreenInput;
        OnScreenInputUp += l.OnScreenInputUp;
        OnScreenInputDown += l.OnScreenInputDown;
    }

    public void UnregisterInputListener(IBattleScreenInputListener l)
    {
        OnScreenInput -= l.OnScreenInput;
        OnScreenInputUp -= l.OnScreenInputUp;
        OnScreenInputDown -= l.OnScreenInputDown;
    }
}
