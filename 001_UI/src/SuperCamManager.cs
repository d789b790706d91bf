using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays SuperCam sequences on the scene camera. One sequence plays at a time; when it ends the
/// idle sequence (if set) takes over and loops, and PlayingIdle is true while it does. Targets
/// added per side are what the sequences frame. The API is static; the component lives on the
/// Setup object (or is created by InitializeCamera).
/// </summary>
public class SuperCamManager : MonoBehaviour
{
	public static SuperCamManager Instance { get; private set; }

	public SuperCamController MainCamera { get; private set; }
	public bool PlayingIdle { get; private set; }
	public SuperCamSequence CurrentSequence { get; private set; }

	private string _idleSequenceID = string.Empty;
	private Coroutine _routine;
	private readonly List<SuperCamTarget> _playerTargets = new List<SuperCamTarget>();
	private readonly List<SuperCamTarget> _opponentTargets = new List<SuperCamTarget>();
	private readonly List<ISuperCamListener> _listeners = new List<ISuperCamListener>();

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	private static SuperCamManager GetOrCreate()
	{
		if (Instance == null)
		{
			new GameObject("SuperCamManager").AddComponent<SuperCamManager>();
		}
		return Instance;
	}

	public static SuperCamController InitializeCamera()
	{
		return InitializeCamera(null, string.Empty, false);
	}

	/// <summary>
	/// Uses cameraObject, else the scene's SuperCam, else builds one from Resources/SuperCam/SuperCam.
	/// A non-empty sequence then plays, looping as the idle sequence when asIdle is set.
	/// </summary>
	public static SuperCamController InitializeCamera(GameObject cameraObject, string sequence, bool asIdle)
	{
		SuperCamManager manager = GetOrCreate();
		SuperCamController controller = cameraObject != null ? cameraObject.GetComponent<SuperCamController>() : SuperCamUtility.FindCamera();
		if (controller == null)
		{
			GameObject go = cameraObject;
			if (go == null)
			{
				GameObject prefab = Resources.Load("SuperCam/" + SuperCamUtility.CAMERA_NAME) as GameObject;
				go = prefab != null ? Instantiate(prefab) : new GameObject();
				go.name = SuperCamUtility.CAMERA_NAME;
			}
			if (go.GetComponent<Camera>() == null)
			{
				go.AddComponent<Camera>();
			}
			controller = go.GetComponent<SuperCamController>();
			if (controller == null)
			{
				controller = go.AddComponent<SuperCamController>();
			}
		}
		manager.MainCamera = controller;
		manager.StopRoutine();
		manager.PlayingIdle = false;
		manager._idleSequenceID = string.Empty;
		ClearTargets();

		if (!string.IsNullOrEmpty(sequence))
		{
			if (asIdle)
			{
				SetIdleSequence(sequence, true);
			}
			else
			{
				PlaySequence(sequence);
			}
		}
		return controller;
	}

	/// <summary>
	/// Forgets the camera, the sequences and the targets (the camera is being destroyed).
	/// </summary>
	public void Clear()
	{
		StopRoutine();
		MainCamera = null;
		CurrentSequence = null;
		PlayingIdle = false;
		_idleSequenceID = string.Empty;
		_playerTargets.Clear();
		_opponentTargets.Clear();
	}

	public static void AddTarget(SuperCamTarget target, SuperCamCommon.PlayerTypes type)
	{
		if (target == null)
		{
			return;
		}
		List<SuperCamTarget> list = type == SuperCamCommon.PlayerTypes.PLAYER ? GetOrCreate()._playerTargets : GetOrCreate()._opponentTargets;
		if (!list.Contains(target))
		{
			list.Add(target);
		}
	}

	public static void ClearTargets()
	{
		if (Instance == null)
		{
			return;
		}
		Instance._playerTargets.Clear();
		Instance._opponentTargets.Clear();
	}

	/// <summary>
	/// The idle sequence plays whenever nothing else does. With playNow it starts at once, cutting
	/// off the current sequence; otherwise it waits for the current one to end.
	/// </summary>
	public static void SetIdleSequence(string id, bool playNow)
	{
		SuperCamManager manager = GetOrCreate();
		manager._idleSequenceID = id;
		if (playNow || manager._routine == null)
		{
			manager.PlayIdle();
		}
	}

	public static void PlaySequence(string id)
	{
		PlaySequence(id, null);
	}

	public static void PlaySequence(string id, Action<SuperCamSequence> onComplete)
	{
		SuperCamManager manager = GetOrCreate();
		if (id == manager._idleSequenceID)
		{
			manager.PlayIdle();
			if (onComplete != null)
			{
				onComplete(manager.CurrentSequence);
			}
			return;
		}
		PlaySequence(SuperCamUtility.LoadAndCreateSequence(id, SuperCamUtility.GetSequenceContainer()), onComplete);
	}

	/// <summary>
	/// A missing sequence completes at once. The callback runs when the sequence has played through,
	/// not when it is stopped or replaced.
	/// </summary>
	public static void PlaySequence(SuperCamSequence sequence, Action<SuperCamSequence> onComplete)
	{
		SuperCamManager manager = GetOrCreate();
		manager.StopRoutine();
		if (sequence == null)
		{
			if (onComplete != null)
			{
				onComplete(null);
			}
			manager.PlayIdle();
			return;
		}
		manager._routine = manager.StartCoroutine(manager.SequenceRoutine(sequence, false, onComplete));
	}

	/// <summary>
	/// Stops the playing sequence without calling back or returning to idle.
	/// </summary>
	public static void StopSequence()
	{
		if (Instance == null)
		{
			return;
		}
		Instance.StopRoutine();
	}

	public static void RegisterForEvents(ISuperCamListener listener)
	{
		SuperCamManager manager = GetOrCreate();
		if (listener != null && !manager._listeners.Contains(listener))
		{
			manager._listeners.Add(listener);
		}
	}

	public static void UnregisterForEvents(ISuperCamListener listener)
	{
		if (Instance != null)
		{
			Instance._listeners.Remove(listener);
		}
	}

	/// <summary>
	/// Shows or hides the lens flare set up under the camera (its "ProFlareSetup" child).
	/// </summary>
	public static void ToggleProFlare(bool on)
	{
		if (Instance == null || Instance.MainCamera == null)
		{
			return;
		}
		GameObject flare = BELNEZA.Keystone.Utils.FindGameObject("ProFlareSetup", Instance.MainCamera.gameObject, false);
		if (flare != null)
		{
			flare.SetActive(on);
		}
	}

	private void PlayIdle()
	{
		StopRoutine();
		SuperCamSequence idle = SuperCamUtility.LoadAndCreateSequence(_idleSequenceID, SuperCamUtility.GetSequenceContainer());
		if (idle == null)
		{
			return;
		}
		_routine = StartCoroutine(SequenceRoutine(idle, true, null));
	}

	private void StopRoutine()
	{
		if (_routine != null)
		{
			StopCoroutine(_routine);
			_routine = null;
		}
		PlayingIdle = false;
	}

	private IEnumerator SequenceRoutine(SuperCamSequence sequence, bool idle, Action<SuperCamSequence> onComplete)
	{
		CurrentSequence = sequence;
		PlayingIdle = idle;
		Notify(SuperCamEventArgs.EventTypes.SEQUENCE_STARTED, sequence);
		float time = 0f;
		do
		{
			time = 0f;
			while (time < sequence.Duration)
			{
				UpdateCamera(sequence, time / sequence.Duration);
				yield return null;
				time += Time.deltaTime;
			}
			UpdateCamera(sequence, 1f);
			if (idle || sequence.Loop)
			{
				// Looping sequences give a frame back even when they have no length.
				yield return null;
			}
		}
		while (idle || sequence.Loop);

		_routine = null;
		Notify(SuperCamEventArgs.EventTypes.SEQUENCE_COMPLETED, sequence);
		if (onComplete != null)
		{
			onComplete(sequence);
		}
		// Nothing else started from the callback: return to idle.
		if (_routine == null)
		{
			PlayIdle();
		}
	}

	private void UpdateCamera(SuperCamSequence sequence, float normalizedTime)
	{
		if (MainCamera == null)
		{
			return;
		}
		MainCamera.UpdateCamera(normalizedTime, sequence, ToObjects(_playerTargets), ToObjects(_opponentTargets));
	}

	private static List<GameObject> ToObjects(List<SuperCamTarget> targets)
	{
		List<GameObject> objects = new List<GameObject>();
		for (int i = 0; i < targets.Count; i++)
		{
			if (targets[i] != null)
			{
				objects.Add(targets[i].gameObject);
			}
		}
		return objects;
	}

	private void Notify(SuperCamEventArgs.EventTypes type, SuperCamSequence sequence)
	{
		SuperCamEventArgs args = new SuperCamEventArgs(type, sequence);
		List<ISuperCamListener> listeners = new List<ISuperCamListener>(_listeners);
		for (int i = 0; i < listeners.Count; i++)
		{
			if (listeners[i] != null)
			{
				listeners[i].OnSuperCamEvent(args);
			}
		}
	}
}
