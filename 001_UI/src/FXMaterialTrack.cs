using System.Collections.Generic;
using UnityEngine;
using System;
using Newtonsoft.Json;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Track to override material properties on track length.
/// 
/// Currently, this does NOT create actualy multiple layers / instance of material in a given renderer. (mixer calculates overrides, but
/// it cannot apply more than one set of them to a given material. This is something that needs to be investigated
/// and replicated the way this exists in a bunch of major free defeat effects).
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXMaterialTrack : FXTrack
{
    /// <summary>
    /// We set this value every time we set them to in durations in the scene creator.
    /// Needs to be set in tool while using it to get proper fades as this variable can and will and up in the clip files.
    /// </summary>
    public float fadeOutTime = 0f;

    /// <summary>
    /// The materials to target
    /// </summary>
    public MaterialProperties propertyList = new MaterialProperties();
    
	/// <summary>
	/// The amount.
	/// </summary>
	public AnimationCurve overrideMix = AnimationCurve.Linear(0, 0, 1, 0);
    
    /// <summary>
    /// The registered mixer component on the object.
    /// </summary>
    List<MaterialOverrideMixer> mixerList = new List<MaterialOverrideMixer>();

    public override bool UsesPrefab()
	{
        return false;
	}

    public override void ClearPrefab()
	{
		base.ClearPrefab();

        for (int i = 0; i < mixerList.Count; i++)
        {
            if(mixerList[i] == null)
            {
                continue;
            }

            mixerList[i].UnregisterOverride(this, propertyList, fadeOutTime);
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        mixerList.Clear();

        //When initializing the fx track, find and register the track with the mixer (it will auto find and register materils associated with the renderers in its child heirarchy).
        var overrideMixers = parentContainer.targetEntity.GetComponentsInChildren<MaterialOverrideMixer>();

        for (int i = 0; i < overrideMixers.Length; i++)
        {
            //Prepare the mixer for our override type
            overrideMixers[i].RegisterNewOverride(this, this.propertyList);

            //Add it to our internal list so we can update overridemix value
            mixerList.Add(overrideMixers[i]);
        }

        //Prepare the material at least once to make sure it has the right properties, even if they're neutral (e.g. white tint = no color gain)
        UpdateTrack(0f);
    }

    public override void UpdateTrack(float time)
    {
        if (!this.IsActive)
        {
            return;
        }

        base.UpdateTrack(time);
        
        if(parentContainer == null || parentContainer.targetEntity == null)
        {
            return;
        }

        if (RenderGlobals.Instance && parentContainer.fxLength > 0)
        {
            var normalized = time / parentContainer.fxLength;

            //Now set the mix value along with the normalized time (simply to match emission)
            if (mixerList != null)
            {
                for(int i = 0; i < mixerList.Count; i++)
                {
                    mixerList[i].SetOverrideMixAndNormalizedTime(this, overrideMix.Evaluate(normalized), normalized);    
                }
            }
        }
    }
}

public class FXMessageTrack : FXTrack
{
    public string userData = string.Empty;

    public override bool UsesPrefab()
    {
        return false;
    }
}
