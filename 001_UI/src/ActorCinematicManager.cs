using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ActorCinematicManager : MonoBehaviour {
	public class QueueData {
		public ActorCinematic Cinematic;
		public ActorController Target;

		List<Renderer> _hidden = new List<Renderer>();

		/// <summary>
		/// Hides the renderers of the actor, and stores it in the _hidden list to be revealed after
		/// </summary>
		public void Hide() {
			// A second Hide without a Show keeps the earlier set, so the renderers hidden first
			// get restored later.
			if (_hidden.Count > 0) {
				return;
			}
			_hidden.Clear();

			Target.PropController.enabled = false;
			for (var i = 0; i < Target.AllRenderers.Length; i++) {
				// Renderers that were already off are not recorded, so Show leaves them off
				// instead of turning them on.
				if (Target.AllRenderers[i].enabled == false) {
					continue;
				}

				_hidden.Add(Target.AllRenderers[i]);
				Target.AllRenderers[i].enabled = false;
			}
		}

		/// <summary>
		/// Reveals the renderers of the actor that were previously hidden during the last cinematic
		/// </summary>
		public void Show() {
			Target.PropController.enabled = true;
			for (var i = 0; i < _hidden.Count; i++) {
				_hidden[i].enabled = true;
			}
			_hidden.Clear();
		}
	}

	public static ActorCinematicManager Instance { get; private set; }
	
	List<ActorCinematic> _currentCinematics = new List<ActorCinematic>();

	Queue<QueueData> _cinematicQueue = new Queue<QueueData>();

	public bool IsCinematicPlaying {
		get {
			// This is true as soon as anything is queued, even before PlayQueue is called.
			return _currentCinematics.Count > 0 || _cinematicQueue.Count > 0;
		}
	}

	public void Awake() {
		// If more than one manager wakes, the last one becomes the Instance.
		Instance = this;
	}

	/// <summary>
	/// Queues cinematics for play, using optional filters to play only a subset of the cinematics
	/// </summary>
	/// <param name="cinematics">Dictionary of all cinematics across all actors in your scene</param>
	/// <param name="idFilter">Filter by the id of the cinematic</param>
	/// <param name="lvlFilter">Filter by cinematic level</param>
	public void QueueCinematics(Dictionary<ActorController, List<ActorCinematic>> cinematics, string idFilter = "", string lvlFilter = "") {
		if (cinematics == null || cinematics.Count == 0) {
			return;
		}

		List<QueueData> playableCinematics = new List<QueueData>();

		// create a list of available cinematics and the actors they are playing on
		foreach (var actor in cinematics.Keys) {
			// skip any actor that has been destroyed
			if (actor == null) {
				continue;
			}

			List<ActorCinematic> acinematics = cinematics[actor];
			for (var i = 0; i < acinematics.Count; i++) {
				ActorCinematic c = acinematics[i];
				// skip null cinematics
				if (c == null) {
					continue;
				}

				// filter out cinematics that don't play based on filter variables, if set
				if (!c.CanPlay(idFilter, lvlFilter)) {
					continue;
				}

				QueueData qd = new QueueData();
				qd.Target = actor;
				qd.Cinematic = c;
				playableCinematics.Add(qd);
			}
		}

		// Highest priority first. OrderByDescending keeps equal priorities in their gathered
		// order, e.g. 5,3,5 becomes 5,5,3.
		playableCinematics = playableCinematics.OrderByDescending(qd => qd.Cinematic.Priority).ToList();
		for (int i = 0; i < playableCinematics.Count; i++) {
			var playable = playableCinematics[i];
			_cinematicQueue.Enqueue(playable);
		}
	}

	/// <summary>
	/// Plays the cinematic queue. Will only play the first queue entry, and any cinematics that share
	/// same cinematic priority value. Eg, if the first priority is 5, and the next would be 3, only
	/// priority 5 cinematics will be played
	/// </summary>
	public void PlayQueue() {
		// Each group starts the next one. The chain ends when the queue is empty.
		StartCoroutine(PlayQueueRoutine());
	}

	public IEnumerator PlayQueueRoutine() {
		// If there's nothing in the queue, just leave
		if (_cinematicQueue.Count == 0) {
			yield break;
		}

		// de-activate all actors that are queued for play
		foreach (QueueData c in _cinematicQueue) {
			if (c == null) {
				continue;
			}
			if (c.Target == null) {
				continue;
			}
			if (c.Cinematic == null) {
				continue;
			}

			// Every queued actor is hidden, including the ones about to play; the play loop below
			// calls Show on each one before playing it.
			c.Hide();
		}

		// play the first cinematic, and all cinematics that share the same priority value
		int first = _cinematicQueue.Peek().Cinematic.Priority;
		int nextPriority = first;
		// The queue is sorted descending, so the first lower priority ends the group, e.g. 5,5,3
		// plays both 5s together.
		while (first == nextPriority && _cinematicQueue.Count > 0) {
			QueueData c = _cinematicQueue.Dequeue();
			if (c == null) {
				continue;
			}
			if (c.Target == null) {
				continue;
			}
			if (c.Cinematic == null) {
				continue;
			}

			c.Show();
			PlayCinematic(c.Target, c.Cinematic);

			// get the next cinematic in the queue so the while loop has a value to check against
			if (_cinematicQueue.Count > 0) {
				nextPriority = _cinematicQueue.Peek().Cinematic.Priority;
			}
		}

		// wait for all cinematics to end
		while (_currentCinematics.Count > 0) {
			// StopCinematic, called after each Duration, empties this list. The next group starts
			// only after every cinematic in this group has stopped.
			yield return null;
		}

		// open next queue
		PlayQueue();
	}

	/// <summary>
	/// Plays the cinematic. Will start the cinematic immediately, and queue stopping it after the duration of the
	/// cinematic has elapsed
	/// </summary>
	/// <param name="target">actor to play the cinematic on</param>
	/// <param name="c">cinematic to play</param>
	public void PlayCinematic(ActorController target, ActorCinematic c) {
		// don't play what's already playing. The queue should prevent this, but here's one additional safety against it
		if (_currentCinematics.Contains(c)) {
			// If the same cinematic is queued twice, the second entry's actor is shown but nothing
			// plays on it.
			return;
		}

		c.Play(target);
		_currentCinematics.Add(c);

		GameplayUtility.Delay(this, c.Duration, ()=> {
			StopCinematic(c);
		});
	}

	/// <summary>
	/// Stops the cinematic, and should garantee its removal from the list of running cinematics
	/// </summary>
	/// <param name="c">cinematic to stop</param>
	public void StopCinematic(ActorCinematic c) {
		if (c == null) {
			return;
		}

		if (_currentCinematics.Contains(c)) {
			_currentCinematics.Remove(c);
		}

		// Stop is called even when the cinematic was not in the running list.
		c.Stop();
	}

	/// <summary>
	/// Helper method to get a list/dictionary of cinematics from actors. Actors cannot be null
	/// </summary>
	/// <param name="actors">required, otherwise thrown exception</param>
	public static Dictionary<ActorController, List<ActorCinematic>> GetCinematicsFromActors(List<ActorController> actors) {
		Dictionary<ActorController, List<ActorCinematic>> cinematics = new Dictionary<ActorController, List<ActorCinematic>>();

		for (var i = 0; i < actors.Count; i++) {
			var actor = actors[i];

			// If actor is null, just ignore it. I don't want to have to generate a whole list of actors
			// if they're already attached to a controller
			if (actor == null || actor.ActorSpec.Cinematics.Count == 0) {
				continue;
			}
			// if key already exists, don't try and add it again
			if (cinematics.ContainsKey(actor)) {
				continue;
			}

			cinematics.Add(actor, new List<ActorCinematic>());
			// This is a new list, so later changes to the spec's list do not reach the queue.
			cinematics[actor].AddRange(actor.ActorSpec.Cinematics);
		}

		return cinematics;
	}
}
