/*
 * Fades a UI Text's alpha in or out over Lifetime seconds once StartDelay has passed. Activate
 * starts the per-frame updates, either from Start when PlayOnStart is set or from another script.
 * When the fade is done, Deactivate stops it and can destroy the object.
 */
using UnityEngine.UI;
using UnityEngine;

public class TextFader : MonoBehaviour
{
    public enum FadeTypes
    {
        IN,
        OUT
    }

    public bool PlayOnStart;
    public float Lifetime = 1f;
    public float StartDelay = 1f;
    public FadeTypes FadeType;
    public bool DestroyAtLifetimeEnd = false;
    public Text Target;

    private bool _active = false;
    private float _lifeTimer = 0f;
    private float _startTime = 0f;

    public bool Active { get { return _active; } }
    public float LifeTimer { get { return _lifeTimer; } }
    public float StartTime { get { return _startTime; } }


    private void Start()
    {
        if (PlayOnStart)
        {
            Activate();
        }
    }

    private void Update()
    {
        //Only update if active

        if (_active)
        {
            UpdateAction();
        }
    }

    public virtual void Activate()
    {
        _startTime = Time.time;
        _active = true;
    }

    public virtual void Deactivate()
    {
        _active = false;

        //Check for immediate destruction

        if (DestroyAtLifetimeEnd)
        {
            Destroy(gameObject);
        }
    }

    public virtual void UpdateAction()
    {
        _lifeTimer += Time.deltaTime;

        //Fade values

        if (Target != null)
        {
            // Progress counts from the end of StartDelay. With StartDelay 1 and Lifetime 2, a
            // timer of 2 gives (2 - 1) / 2 = 0.5. During the delay the value is below zero.
            float targetAlpha = (_lifeTimer - StartDelay) / Lifetime;
            if (FadeType == FadeTypes.OUT) { targetAlpha = 1f - targetAlpha; }

            Target.color = new Color(Target.color.r, Target.color.g, Target.color.b, targetAlpha);
        }

        //Check for deactivation

        if (_lifeTimer - StartDelay > Lifetime) { Deactivate(); }
    }

}
