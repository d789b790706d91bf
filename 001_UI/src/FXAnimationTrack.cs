using UnityEngine;
using System;
using Newtonsoft.Json;
using BELNEZA.Keystone;

#if UNITY_EDITOR
using UnityEditor;
#endif
/// <summary>
/// Track to handle burning timeline FX animations.
/// </summary>
[Serializable, ExecuteInEditMode]
public class FXAnimationTrack : FXTrack
{
    public bool isAnimPlaying;
    /// <summary>
    /// Destroys the prefab instance when the animation clip has finished.
    /// </summary>
    public bool destroyOnAnimFinish;

    Animation _anim;

    public override void Initialize()
    {
        base.Initialize();
        if (PrefabInstance) {
            _anim = PrefabInstance.GetComponent<Animation>();
            _anim.playAutomatically = false;            
            if (_anim.clip != null) {
                _anim.clip.wrapMode = WrapMode.ClampForever;
            }
			_anim.cullingType = AnimationCullingType.AlwaysAnimate;
                     
            Renderer[] rens = PrefabInstance.GetComponentsInChildren<Renderer>(true);
            foreach(Renderer ren in rens) {
                ren.gameObject.layer = LayerMask.NameToLayer("Character");
            }
        }

        if (destroyOnAnimFinish && _anim != null && Application.isPlaying) {
            if(_anim.clip != null) {
                GameplayUtility.Delay(this, _anim.clip.length, delegate { StopAndCleanUpAnimation(); });
            }
        }
    }

    public override void Reset()
	{
		base.Reset();
		Stop();
        isAnimPlaying = false;
	}

    public bool IsPlaying()
    {
        return isAnimPlaying;
    }                

    void StopAndCleanUpAnimation()
    {
        isAnimPlaying = false;

        if (PrefabInstance) {
            if(_anim != null) {
                _anim.Stop();
            }

            // If the animation is being playing in runtime, just destroy the prefab instance.
            if (Application.isPlaying) {
                Destroy(PrefabInstance);
            }
        }
    }

    public override void Stop()
	{
        base.Stop();
	}
}
