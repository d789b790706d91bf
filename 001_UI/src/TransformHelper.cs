/*
 * Animates an object's local rotation and local position each frame. SIMPLE rotation spins at a
 * fixed rate, while FANCY rotation and translation each map a normalized 0 to 1 timer through an
 * AnimationCurve onto a lerp between a start and end vector. Rotation and translation each keep
 * their own timer, direction and wrap mode, and Refresh resets both. Both default curves run from
 * 0 to 0, so nothing moves off its start values until a curve is edited.
 */
using UnityEngine;

[System.Serializable]
public class TransformHelper : MonoBehaviour {

    public enum RotationType
    {
        SIMPLE,
        FANCY
    }

    /// <summary>
    /// LOOP restarts at 0, ONCE makes one pass and then resets to 0 and stops the timer, PINGPONG
    /// bounces between 0 and 1, and CLAMPATEND holds at 1.
    /// </summary>
    public enum LoopMode
    {
        LOOP,
        ONCE,
        PINGPONG,
        CLAMPATEND
    }

    public RotationType currentRotationType;
    /// <summary>
    /// Applies to FANCY rotation only; translation uses translateWrapMode.
    /// </summary>
    public LoopMode curveWrapMode;

    


    public bool useRotation = true;

    public Vector3 startRotationVector = Vector3.zero;
    /// <summary>
    /// Degrees per second on each axis, passed to transform.Rotate; used only by SIMPLE.
    /// </summary>
    public Vector3 rotationRate = Vector3.zero;

    public Vector3 endRotationVector = Vector3.zero;
    public AnimationCurve fancyRotationCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 0.0f);
    /// <summary>
    /// Seconds for one 0-to-1 pass: the timer gains deltaTime / RotationTime, so 2 seconds at 60
    /// fps adds about 0.0083 per frame.
    /// </summary>
    public float RotationTime = 1.0f;
    float rotationCurveTime =0.0f;

    public LoopMode translateWrapMode;

    public bool useTranslation = true;

    public Vector3 startTranslation = Vector3.zero;
    public Vector3 endTranslation = Vector3.zero;
    public AnimationCurve translationCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 0.0f);
    public float TranslateTime = 1.0f;
    float translateCurveTime = 0.0f;

    /// <summary>
    /// Cleared by ONCE after its pass; only Refresh sets it again.
    /// </summary>
    bool updateRotationTimer = true; // 'once' and then why bother..
    bool updateTranslationTimer = true;

    bool rotationTimerDirection = true; // true = positive or forward, false = negative or backward


    bool translateTimerDirection = true; // true = positive or forward, false = negative or backward


    // Use this for initialization
    void Start () {
        Refresh();
    }
    
    /// <summary>
    /// Restarts both animations: rotation snaps to startRotationVector, both timers return to 0 and
    /// run forward, and timers stopped by ONCE resume. Position is not set here; the next Update
    /// places it.
    /// </summary>
    public void Refresh()
    {
        transform.localRotation = Quaternion.Euler(startRotationVector);
        updateTranslationTimer = true;
        updateRotationTimer = true;
        rotationCurveTime = 0.0f;
        translateCurveTime = 0.0f;
        rotationTimerDirection = true;
        translateTimerDirection = true;
    }
	
	// Update is called once per frame
	void Update () {
	    
        if(useRotation)
        {
            switch(currentRotationType)
            {
                
                case RotationType.SIMPLE:
                {
                    transform.Rotate(rotationRate * Time.deltaTime);
                }
                    break;

                case RotationType.FANCY:
                {
                    // The curve is read before the timer steps, so each frame shows the time
                    // reached on the previous frame.
                    float t = fancyRotationCurve.Evaluate(rotationCurveTime);
                    Vector3 rot = Vector3.Lerp(startRotationVector, endRotationVector, t);
                    transform.localRotation = Quaternion.Euler(rot);


                    if (updateRotationTimer)
                    {
                        if (rotationTimerDirection == true)
                        {
                            rotationCurveTime += (1.0f / (RotationTime)) * Time.deltaTime;
                        }
                        else
                        {
                            rotationCurveTime -= (1.0f / (RotationTime)) * Time.deltaTime;
                        }
                    }
                    

                    switch (curveWrapMode)
                    {
                        // The direction is toggled at either end; Refresh sets it back to forward.
                        case LoopMode.PINGPONG:
                            {
                                if (rotationCurveTime >= 1.0f)
                                {
                                    rotationCurveTime = 1.0f;
                                    rotationTimerDirection = !rotationTimerDirection;
                                }
                                else if (rotationCurveTime <= 0f)
                                {
                                    rotationCurveTime = 0.0f;
                                    rotationTimerDirection = !rotationTimerDirection; // switch the time direction
                                }

                            }
                            break;
                        case LoopMode.LOOP:
                            {
                                if (rotationCurveTime >= 1.0f)
                                {
                                    rotationCurveTime = 0.0f;
                                }
                            }
                            break;
                        case LoopMode.ONCE:
                            {
                                // Time returns to 0 before the timer stops, so every later frame
                                // evaluates the curve's start and the rotation stays there.
                                if (rotationCurveTime >= 1.0f)
                                {
                                    rotationCurveTime = 0.0f;
                                    updateRotationTimer = false;
                                }


                            }
                            break;
                        case LoopMode.CLAMPATEND:
                            {
                                // The timer keeps being pushed past 1 and clamped back each frame,
                                // holding the end pose.
                                if (rotationCurveTime >= 1.0f)
                                {
                                    rotationCurveTime = 1.0f;
                                }
                            }
                            break;
                    }
                }
                    break;

            }
        }

        // Runs whatever the rotation type, and assigning localPosition outright each frame
        // overrides any other movement of this object.
        if(useTranslation)
        {
            float t = translationCurve.Evaluate(translateCurveTime);
            Vector3 translate = Vector3.Lerp(startTranslation, endTranslation, t);
            transform.localPosition = translate;

            if (updateTranslationTimer)
            {
                if (translateTimerDirection == true)
                {
                    translateCurveTime += (1.0f / (TranslateTime)) * Time.deltaTime;
                }
                else
                {
                    translateCurveTime -= (1.0f / (TranslateTime)) * Time.deltaTime;
                }
            }
                switch (translateWrapMode)
                {
                    // Explicit directions are set here instead of toggling; the bouncing is the
                    // same.
                    case LoopMode.PINGPONG:
                        {
                            if (translateCurveTime >= 1.0f)
                            {
                                translateCurveTime = 1.0f;
                                translateTimerDirection = false;
                            }
                            else if (translateCurveTime <= 0.0f)
                            {
                                translateCurveTime = 0.0f; 
                                translateTimerDirection = true;
                            }
                        }
                        break;
                    case LoopMode.LOOP:
                        {
                            if (translateCurveTime >= 1.0f)
                            {
                                translateCurveTime = 0.0f;
                            }
                        }
                        break;
                    case LoopMode.ONCE:
                        {
                            if (translateCurveTime >= 1.0f)
                            {
                                translateCurveTime = 0.0f;
                                updateTranslationTimer = false;
                            }
                            
                            
                        }
                        break;
                    case LoopMode.CLAMPATEND:
                        {
                            if (translateCurveTime >= 1.0f)
                            {
                                translateCurveTime = 1.0f;
                            }
                        }
                        break;
                }
            }
        }
}
