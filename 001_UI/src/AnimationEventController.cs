/*
 * When the scene was entered from the menu, adds a PlayAnimAudio event to the idle clip that an
 * override controller maps to defaultState. At that point the event plays a voice AudioEvent
 * loaded from an asset path built from the actor's UniqueMoveID, or from overrideAudioId when that
 * is set. Awake resolves and caches the emitter and the event, and PlayAnimAudio plays them when
 * the animation reaches time.
 */
using UnityEngine;

[System.Serializable]
public class AnimationEventController : MonoBehaviour {
	
	public string defaultState = "DefaultIdle";
	public float time;
	public string overrideAudioId = string.Empty;
	[System.NonSerialized]
	AudioEvent audioEvent;
	[System.NonSerialized]
	AudioEmitter ae;
	
	void Awake () {
		if(!Setup.fromMenu) {
			return;
		}
		
		ActorAnimationControl aac = GetComponent<ActorAnimationControl>();
		if(aac == null)
			return;
		
		Animator animator = GetComponent<Animator>();

		// Only an AnimatorOverrideController is handled, because its indexer is what maps the
		// defaultState name to a concrete clip.
		if(animator != null && animator.runtimeAnimatorController is AnimatorOverrideController) {
			AnimatorOverrideController overrideControl = (AnimatorOverrideController) animator.runtimeAnimatorController;
			AnimationClip animationClip = overrideControl[defaultState] as AnimationClip;
			if(animationClip != null) {
				string eventPath = "Audio_Bundle/Events/General/AudioEvent_chr_" + aac.UniqueMoveID + "_voice_idle.prefab";
				if(!string.IsNullOrEmpty(overrideAudioId)) {
					eventPath = "Audio_Bundle/Events/General/AudioEvent_" + overrideAudioId + ".prefab";
				}
				
				// Adds an AudioEmitter only if the object lacks one, so an existing emitter is
				// reused.
				if(gameObject.GetComponent<AudioEmitter>() == null) {
					gameObject.AddComponent<AudioEmitter>();
				
				}
				ae = gameObject.GetComponent<AudioEmitter>();
				
				GameObject g = BELNEZA.AssetManager.Instance.LoadAsset(eventPath, BELNEZA.AssetManager.AssetStorage.TEMPORARY) as GameObject;
				if(g != null) {
					audioEvent = g.GetComponent<AudioEvent>();
					if(audioEvent != null) {
						// The clip object may already carry the event from an earlier Awake.
						// Returning here avoids a duplicate, and ae and audioEvent are already set
						// by this point, so playback still works.
						for(int i = 0; i < animationClip.events.Length; i++) {
							if(animationClip.events[i].functionName.Contains("PlayAnimAudio")) {
								return;
							}
						}
						
						AnimationEvent event1 = new AnimationEvent();
						event1.functionName = "PlayAnimAudio";
						event1.time = time;
						
						animationClip.AddEvent(event1);
						// Rebind makes the animator pick up the event just added to the clip.
						animator.Rebind();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Called by name from the clip event. It does nothing unless the AudioManager, the emitter and
	/// the loaded event all exist.
	/// </summary>
	public void PlayAnimAudio() {
		if(AudioManager.Instance && ae && audioEvent) {
			ae.Play(audioEvent);
		}
	}
}
