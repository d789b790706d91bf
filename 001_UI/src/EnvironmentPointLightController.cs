/*
 * Registers an environment point light with RenderGlobals in Start rather than Awake, then
 * evaluates it. On destroy it zeroes its output and unregisters if RenderGlobals still exists.
 */
using UnityEngine;

public class EnvironmentPointLightController : PointLightController
{
    private void Setup()
    {
        if (!hasBeenSetup && RenderGlobals.Instance != null)
        {
            RenderGlobals.Instance.SetupPointLight(this);
        }
    }

    void Start()
    {
        hasBeenSetup = false;
        Setup();
        Evaluate();
    }

    void OnDestroy()
    {
        currentColor = Color.black;
        currentIntensity = 0;
        multiplier = 0;
        if (RenderGlobals.Instance != null)
        {
            RenderGlobals.Instance.RemovePointLight(this);
        }
    }
}
