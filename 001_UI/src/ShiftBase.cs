/*
 * Base for timed tweens. While active, Update advances a timer and turns it into a 0–1 Progress
 * that subclasses read to drive the transform. Past Lifetime, Deactivate restarts the play,
 * reverses it for ping-pong, or optionally destroys the object. Init runs at Start or on the first
 * Activate and captures the start position and the screen scale.
 */
using UnityEngine;

public class ShiftBase : MonoBehaviour
{
    public float Lifetime = 1.0f;
    public bool PlayOnStart;
    public bool DestroyAtLifetimeEnd;
    public bool ConvertToScreenSpace;
    public bool Loop;
    public bool PingPong;

    private bool _initialized = false;
    private bool _active = false;
    private float _lifeTimer = 0.0f;
    private float _startTime = 0.0f;
    private float _scalar = 1.0f;
    private Vector3 _initialPosition;
    private float _screenScale = 1.0f;
    /// <summary>
    /// 1 plays forward and -1 backward; each ping-pong leg flips the sign.
    /// </summary>
    private float _norm;
    private int _playCount;
    private float _progress;

    //
    // Properties
    //

    public bool Active
    {
        get { return _active; }
    }

    public float Scalar
    {
        get { return _scalar; }
    }

    public Vector3 InitialPosition
    {
        get { return _initialPosition; }
    }

    public float ScreenScale
    {
        get { return _screenScale; }
    }

    public float LifeTimer
    {
        get { return _lifeTimer; }
    }

    public float StartTime
    {
        get { return _startTime; }
    }

    public float Norm
    {
        get { return _norm; }
    }

    public float Progress
    {
        get { return _progress; }
    }

    //
    // Methods
    //

    private void Start()
    {
        Init();
    }

    private void Update()
    {
        if (_active)
        {
            UpdateAction();
        }
    }

    public virtual void Init()
    {
        _initialized = true;
        _norm = 1.0f;
        _initialPosition = this.transform.position;
        if (ConvertToScreenSpace)
        {
            // Reads the static RootScale at this moment, so it is 0 if no ShiftRoot has set it
            // yet.
            _screenScale = ShiftRoot.RootScale;
        }
        else
        {
            _screenScale = 1.0f;
        }
        if (PlayOnStart)
        {
            Activate();
        }
    }

    public virtual void Activate()
    {
        if(! _initialized)
        {
            Init();
        }
        _playCount++;
        _lifeTimer = 0.0f;
        _startTime = Time.time;
        _active = true;
    }

    public virtual void Deactivate()
    {
        _active = false;
        if (Loop && !PingPong)
        {
            Activate();
        }
        else
        {
            // Without Loop, the first play leaves _playCount at 1, so one reversed leg runs and
            // then play stops. With Loop, every end reverses direction.
            if (PingPong && ((!Loop && _playCount < 2) || Loop))
            {
                _norm *= -1.0f;
                Activate();
            }
            else
            {
                if (DestroyAtLifetimeEnd)
                {
                    Destroy(gameObject);
                }
            }
        }
    }

    public virtual void UpdateAction()
    {
        _lifeTimer += Time.deltaTime;
        // E.g. Lifetime 2 with 0.5 s elapsed gives 0.25 forward, and (2 − 0.5) / 2 = 0.75
        // backward. Clamp01 holds the overshooting last frame at 1 or 0.
        _progress = Norm == 1.0f ? LifeTimer : Lifetime - LifeTimer;
        _progress = Mathf.Clamp01(_progress / Lifetime);
        // Progress is set before this check, so the last frame still reaches the end value before
        // Deactivate restarts or stops.
        if (_lifeTimer > Lifetime)
        {
            Deactivate();
        }
    }
}
