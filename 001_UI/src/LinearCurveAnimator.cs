/*
 * Moves the object's world position between two points and turns its local rotation between two
 * Euler angles, each driven by an AnimationCurve sampled over its own timer. Update first applies
 * the pose for the current timer, then steps that timer by deltaTime and wraps it according to the
 * shared loopMode. Start replaces startPosition with wherever the object already sits, so in play
 * only endPosition from the inspector shapes the path.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LinearCurveAnimator : MonoBehaviour
{

    /// <summary>
    /// NONE holds at the curve's end, LOOP jumps back to 0, PINGPONG reverses the timer at each
    /// end; one mode governs both translation and rotation.
    /// </summary>
    [SerializeField]
    public enum LoopMode
    {
        NONE,
        LOOP,
        PINGPONG

    };

    [SerializeField]
    public LoopMode loopMode;

    #region TRANSLATION STUFF
    [SerializeField]
    public Vector3 startPosition = Vector3.zero;
    [SerializeField]
    public Vector3 endPosition = Vector3.zero;

    [SerializeField]
    public AnimationCurve translationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

    /// <summary>
    /// Seconds into the current pass, kept within 0 to translation_time by the loop handling after
    /// each step.
    /// </summary>
    float translation_timer = 0;
    #endregion


    #region ROTATION STUFF
    [SerializeField]
    public Vector3 startRotation = Vector3.zero;
    [SerializeField]
    public Vector3 endRotation = Vector3.zero;

    [SerializeField]
    public AnimationCurve rotationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

    float rotation_timer = 0;
    #endregion



    public bool useRotation;
    public float translation_time = 1.0f;
    /// <summary>
    /// +1 or -1; only PINGPONG changes it.
    /// </summary>
    float translation_direction = 1;

    public float rotation_time = 1.0f;
    float rotation_direction = 1;

    public bool useTranslation = true;


    // Use this for initialization
    void Start()
    {
        //---grab the start position---
        startPosition = gameObject.transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (useTranslation)
        {
            // An empty curve skips the whole block, so the timer does not advance either.
            if (translationCurve.length > 0)
            {
                // The timer runs from 0 to translation_time and is divided by it, so the curve
                // is sampled over 0 to 1.
                transform.position = Vector3.Lerp(startPosition, endPosition, translationCurve.Evaluate(translation_timer / translation_time));
                // The timer advances in seconds and is compared against translation_time, so
                // one full pass takes translation_time seconds.
                translation_timer += Time.deltaTime * translation_direction;


                switch (loopMode)
                {
                    case LoopMode.NONE:
                        // Clamping to translation_time makes every later frame evaluate the
                        // curve's last point, holding the object at the end.
                        if (translation_timer >= translation_time)
                        {
                            translation_timer = translation_time;
                        }
                        break;

                    case LoopMode.LOOP:
                        if (translation_timer >= translation_time)
                        {
                            // Resetting to 0 rather than subtracting the overshoot drops part of a
                            // frame: with translation_time 1, a timer of 1.02 becomes 0, not 0.02.
                            translation_timer = 0.0f;
                        }
                        break;

                    case LoopMode.PINGPONG:
                        // With translation_time 1: 0.99 plus 0.02 gives 1.01, clamped to 1 with
                        // direction -1, so later frames count down to 0 and flip back to +1.
                        if (translation_timer >= translation_time)
                        {
                            translation_timer = translation_time;
                            translation_direction = -1;
                        }
                        else if (translation_timer <= 0f)
                        {
                            translation_timer = 0.0f;
                            translation_direction = 1;
                        }
                        break;
                }
            }

        }

        if (useRotation)
        {
            if (rotationCurve.length > 0)
            {
                Quaternion startRot = Quaternion.Euler(startRotation);
                Quaternion endRot = Quaternion.Euler(endRotation);

                float t = rotationCurve.Evaluate(rotation_timer / rotation_time);
                // Each Euler component is lerped on its own, not through a quaternion, so going
                // from 0 to 350 degrees on one axis turns through 350 degrees rather than -10.
                transform.localRotation = Quaternion.Euler(new Vector3(
                    Mathf.Lerp(startRotation.x, endRotation.x, t),
                    Mathf.Lerp(startRotation.y, endRotation.y, t),
                    Mathf.Lerp(startRotation.z, endRotation.z, t)));

                // The rotation timer follows the same rule as translation, with
                // rotation_time.
                rotation_timer += Time.deltaTime * rotation_direction;

                switch (loopMode)
                {
                    case LoopMode.NONE:
                        // Rotation keeps its own timer and direction, so it can run at a different
                        // speed from translation while obeying the same loopMode.
                        if (rotation_timer >= rotation_time)
                        {
                            rotation_timer = rotation_time;
                        }
                        break;

                    case LoopMode.LOOP:
                        if (rotation_timer >= rotation_time)
                        {
                            rotation_timer = 0.0f;
                        }
                        break;

                    case LoopMode.PINGPONG:
                        if (rotation_timer >= rotation_time)
                        {
                            rotation_timer = rotation_time;
                            rotation_direction = -1;
                        }
                        else if (rotation_timer <= 0f)
                        {
                            rotation_timer = 0.0f;
                            rotation_direction = 1;
                        }
                        break;
                }
            }
        }
    }
}
