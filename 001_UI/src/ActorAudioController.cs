/*
 * Plays an actor's audio event through its own emitter, which Awake creates under the audio
 * manager's root and OnDestroy destroys.
 */
using System;
using UnityEngine;

[Serializable]
public class ActorAudioController : MonoBehaviour
{
	public GameObject audioEvent;

	private AudioEvent ev;

	private AudioEmitter emitter;

	public void Awake()
	{
		if (this.audioEvent != null)
		{
			this.ev = this.audioEvent.GetComponent<AudioEvent>();
		}
		GameObject gameObject = new GameObject();
		if (this.ev != null)
		{
			gameObject.name = this.ev.name;
		}
		gameObject.transform.parent = AudioManager.Instance.instanceRoot.transform;
		this.emitter = gameObject.AddComponent<AudioEmitter>();
	}

	private void OnDestroy()
	{
		if (this.emitter != null)
		{
			UnityEngine.Object.Destroy(this.emitter.gameObject);
		}
		this.emitter = null;
		this.ev = null;
		this.audioEvent = null;
	}

	/// <summary>
	/// Does nothing if audioEvent was unset at Awake or had no AudioEvent component.
	/// </summary>
	public void PlayAudioEvent()
	{
		if (this.ev != null)
		{
			this.emitter.Play(this.ev);
		}
	}
}
