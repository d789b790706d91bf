/*
 * Starts and stops this object's particle systems together, its own system and those of its
 * children, and switches the object off when they finish. Init must run before Activate because it
 * collects the systems and fixes the lifetime that triggers the automatic Deactivate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ParticleControl : MonoBehaviour
{
	public bool Active { get; private set; }
	private float _lifetime;
	private List<ParticleSystem> _systems = new List<ParticleSystem>();

	public void Init ()
	{
		var parentSystem = GetComponent<ParticleSystem>();
		_systems = new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>());
		if (parentSystem != null)
			_systems.Add(parentSystem);

		if (parentSystem != null && parentSystem.loop)
		{
			// A looping root system sets -1, so Activate starts no timer and only an explicit
			// Deactivate stops it.
			_lifetime = -1;
		}
		else
		{
			foreach (ParticleSystem system in _systems)
			{
				// The lifetime is the longest duration plus start lifetime, e.g. 2 + 1.5 gives 3.5
				// seconds.
				if (system.duration + system.startLifetime > _lifetime)
					_lifetime = system.duration + system.startLifetime;
			}
		}
	}

	public void Activate()
	{
		Active = true;
		gameObject.SetActive(true);
		foreach (ParticleSystem system in _systems)
		{
			if (system == null)
				continue;

			system.Play();
		}

		if (_lifetime > 0)
			StartCoroutine(LifetimeRoutine());
	}

	public void Deactivate()
	{
		Active = false;
		foreach (ParticleSystem system in _systems)
		{
			if (system == null)
				continue;

			system.Clear();
		}
		gameObject.SetActive(false);
		// Cancels any pending LifetimeRoutine, so a later Activate starts a fresh timer.
		StopAllCoroutines();
	}

	IEnumerator LifetimeRoutine()
	{
		float t = 0;
		while (t < _lifetime)
		{
			t += Time.deltaTime;
			yield return null;
		}

		Deactivate();
	}
}
