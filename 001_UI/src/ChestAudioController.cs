/*
 * Exposes three methods that play the assigned intro, idle or open AudioEvent through
 * AudioManager.PlayUI. Each is skipped when its event is unassigned or no AudioManager exists.
 */
using UnityEngine;

[System.Serializable]
public class ChestAudioController : MonoBehaviour {
	
	public AudioEvent introEvent;
	public AudioEvent idleEvent;
	public AudioEvent openEvent;

	public void PlayIntroAudio() {
		if(introEvent && AudioManager.Instance) {
			AudioManager.Instance.PlayUI(introEvent, false);
		}
	}

	public void PlayIdleAudio() {
		if(idleEvent && AudioManager.Instance) {
			AudioManager.Instance.PlayUI(idleEvent, false);
		}
	}

	public void PlayOpenAudio() {
		if(openEvent && AudioManager.Instance) {
			AudioManager.Instance.PlayUI(openEvent, false);
		}
	}
}
