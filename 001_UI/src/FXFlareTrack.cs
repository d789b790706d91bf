using UnityEngine;
using System;
using Newtonsoft.Json;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Track controlling flare overrides.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXFlareTrack : FXTrack
{
    [NonSerialized]
    ProFlare currentFlare;

    public AnimationCurve scaleContribution = AnimationCurve.Linear(0, 0, 1, 0);
    public AnimationCurve brightnessContribution = AnimationCurve.Linear(0, 0, 1, 0);
    public Gradient tintGradient = new Gradient();

    public override void Awake()
    {
        if (Setup.fromMenu)
        {
            this.IsActive = RenderManager.Instance.ActiveProfile.fx_flare;
        }

        base.Awake();
    }

    public override void Reset()
    {
        base.Reset();

        Stop();
    }

    public override void Stop()
	{
        if(currentFlare)
        {
            currentFlare.enabled = false;
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        if (currentFlare == null)
        {
            currentFlare = PrefabInstance.GetComponent<ProFlare>();
        }

        currentFlare.enabled = false;
    }

    public override void UpdateTrack(float time)
    {
        if (!this.IsActive)
        {
            return;
        }

        if (PrefabInstance == null)
        {
            return;
        }

        base.UpdateTrack(time);

        if (parentContainer.fxLength > 0)
        {
            var normalized = time / parentContainer.fxLength;

            if (RenderGlobals.Instance != null)
            {
                if(currentFlare == null)
                {
                    currentFlare = PrefabInstance.GetComponent<ProFlare>();
                }

                currentFlare.GlobalScale = scaleContribution.Evaluate(normalized);
                currentFlare.GlobalBrightness = brightnessContribution.Evaluate(normalized);
                currentFlare.GlobalTintColor = tintGradient.Evaluate(normalized);
                currentFlare.GlobalTintColor.a = currentFlare.GlobalBrightness; //Make alpha same as brightness since we evaluate tint and brightness seperately
            }
        }
    }
}
