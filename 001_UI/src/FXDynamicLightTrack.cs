using System;
using Newtonsoft.Json;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// This track meant to toggle a specific DynamicLight prefab's point light's shadow casting BASED ON if the respective render profile feature is enabled.
/// This is made to support cross device usage, on devices such as 3DS, we will disable vertext lighting, hence dynamic light needs to be turned off to not actively consume processing. 
/// 
/// NOTE: This does not work based on formal info changes.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXDynamicLightTrack : FXTrack
{
    public override void Awake()
    {
        if (Setup.fromMenu)
        {
            this.IsActive = RenderManager.Instance.ActiveProfile.enviro_vertex_features;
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
        if (PrefabInstance)
        {
            var light = PrefabInstance.GetComponent<PointLightController>();

            if (light)
            {
                light.enablePreview = true;
                light.enabled = false;
            }
        }
    }
    
    public override void Initialize()
    {
        base.Initialize();

        if (PrefabInstance.GetComponent<PointLightController>() != null)
        {
            PrefabInstance.GetComponent<PointLightController>().updateLight = false;
            PrefabInstance.GetComponent<PointLightController>().ResetTimers();
            PrefabInstance.GetComponent<PointLightController>().currentIntensity = 0;

            if (Application.isPlaying == false)
            {
                PrefabInstance.GetComponent<PointLightController>().enablePreview = true;
            }
        }
    }
}
