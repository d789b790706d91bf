using System.Collections.Generic;
using UnityEngine;
using System;
using Newtonsoft.Json;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Track to control a particle system's emission.
/// </summary>
[Serializable, ExecuteInEditMode]
public class FXParticleTrack : FXTrack
{
    public FXTransform.TransformTarget targetEnum;
    public Transform targetTransform;
    public bool autoScale = false;
    public float scaleOffset = 0;
    public bool clear = false;

    //it might be helpful to not stop on exit certain emitters that we might want to keep emitting, 
    //imagine a move that applies a continuous damage until end of its existence. Whenever it ends,
    //we still DO want it to exit naturally and gracefully.
    //but in this case we want to keep particle systems emitting for X turns. imagine aftermath, sun's
    //reach .. 
    public bool stopOnExit = true;

    public FXParticleTrack() {}

    public override void Reset()
	{
		base.Reset();

		if(PrefabInstance)
        {
	        ParticleSystem system = PrefabInstance.GetComponent<ParticleSystem>();

    	    if(system)
            {
                //BATTLE MODE
                system.Stop(true);
                system.Clear(true);
            }
        }
	}

    public override FXTransform.FXTransformInfo FinalizeTransformInfo(FXTransform.FXTransformInfo info)
    {
        info.targetEnum = targetEnum;
        
        var move = this.parentContainer as Move;

        if (move != null)
        {
            //We have hit data, so we can set the targetTransform. We use the 'target' GO in the projectile hit node since
            //this represents a more stable tranform as the 'entity' GO moves around 
            SetParticleTarget(info);
        }
        
        return info;
    }

    public void SetParticleTarget(FXTransform.FXTransformInfo info)
    {
        Move move = (Move)this.parentContainer;
        
        if (move == null)
        {
            return;
        }

        List<FXHitData> hitData = new List<FXHitData>();

        if (Setup.fromMenu)
        {
            var targetIndex = parentContainer.ProjectileIndex;

            if (targetIndex >= 0 && targetIndex < move.targetList.Count)
            {
                hitData.Add(move.targetList[this.parentContainer.ProjectileIndex]);
            }
            else
            {
                return;
            }
        }

        if (hitData.Count > 0)
        {
			GameObject targetInfo = null;
			Transform t = hitData [0].target.transform;
			//Check if the target object has a GameObject called "target", if yes lets use that one instead
			targetInfo = BELNEZA.Keystone.Utils.FindGameObject("target", hitData[0].target, false);
			if(targetInfo != null){
				info.targetTransform = targetInfo.transform;
			}
        }

        info.autoScale = this.autoScale;
        info.scaleOffset = this.scaleOffset;
    }

    public override void Stop()
	{
        if(PrefabInstance)
        {
	        ParticleSystem system = PrefabInstance.GetComponent<ParticleSystem>();

            if (system == null)
            {                
                return;
            }

            var systems = PrefabInstance.GetComponentsInChildren<ParticleSystem>();

            //What we choose as towers are FX, lets keep those stopping on exit behavior
            if ((parentContainer && parentContainer.GetType() == typeof(FX) || this.stopOnExit))
            {

                //Stop this one
                system.loop = false;
                system.enableEmission = false;
                system.Stop(true);

                //We don't want this to ever happen, not even for towers. Imagine a
                //tower with reverseplayback, no looping, but wating for an effect at the end ..
                //it will never show up since this system aggressively clears the
                //particle system every time it stops.
                if (clear)
                    system.Clear(true);

                //Also try to stop child emitters if possible
                for (int j = 0; j < systems.Length; j++)
                {
                    systems[j].loop = false;
                    systems[j].enableEmission = false;
                    systems[j].Stop(true);

                    if(clear)
                        systems[j].Clear(true);
                }


            }
        }
	}
}
