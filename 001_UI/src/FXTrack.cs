using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Base of the timeline tracks of an FX container (FX, Move, FXProjectile). A track sits on the
/// container's GameObject, owns a list of FXEvents that it starts, updates and ends as the
/// container's time passes, and may own a prefab instance (PrefabInstance) placed on the target by
/// transformInfo. Events are shared per effect id and track index through FXManager's cache and
/// cloned for each instance.
/// </summary>
[Serializable, ExecuteInEditMode]
public abstract class FXTrack : MonoBehaviour
{
	[JsonIgnore]
	public FXBase parentContainer;
	public bool IsActive = true;
	[JsonIgnore]
	public GameObject srcPrefab;
	public FXTransform.FXTransformInfo transformInfo = new FXTransform.FXTransformInfo();
	[JsonIgnore]
	public List<FXEvent> events = new List<FXEvent>();
	/// <summary>
	/// The events written out by SerializeEventsOut: one entry per event, its type and its JSON.
	/// </summary>
	[HideInInspector]
	public string serializedEvents = string.Empty;

	[NonSerialized, JsonIgnore]
	public GameObject PrefabInstance;

	[NonSerialized]
	private readonly HashSet<FXEvent> _endedEvents = new HashSet<FXEvent>();

	private class SerializedEvent
	{
		public string type;
		public string data;
	}

	public GameObject SrcPrefab
	{
		get { return srcPrefab; }
		set { srcPrefab = value; }
	}

	public virtual void Awake()
	{
		if (parentContainer == null)
		{
			parentContainer = GetComponent<FXBase>();
		}
	}

	public virtual void OnDestroy()
	{
		ClearPrefab();
	}

	/// <summary>
	/// Tracks driving a prefab instance (particles, props, lights...) return true; tracks that only
	/// fire events override this with false.
	/// </summary>
	public virtual bool UsesPrefab()
	{
		return true;
	}

	/// <summary>
	/// Builds the prefab instance (hidden until SetupAsset places it) and readies the events.
	/// </summary>
	public virtual void Initialize()
	{
		if (UsesPrefab() && srcPrefab != null && PrefabInstance == null)
		{
			PrefabInstance = Instantiate(srcPrefab);
			PrefabInstance.name = srcPrefab.name;
			PrefabInstance.SetActive(false);
		}
		for (int i = 0; i < events.Count; ++i)
		{
			if (events[i] != null)
			{
				events[i].parentTrack = this;
				events[i].Initialize();
			}
		}
	}

	/// <summary>
	/// Places the prefab instance on the target (or on the bone named in transformInfo) and shows
	/// it. Without an instance one is built only when createIfMissing is set.
	/// </summary>
	public void SetupAsset(GameObject target, bool createIfMissing = true)
	{
		if (PrefabInstance == null)
		{
			if (!createIfMissing || srcPrefab == null)
			{
				return;
			}
			PrefabInstance = Instantiate(srcPrefab);
			PrefabInstance.name = srcPrefab.name;
		}

		if (target != null)
		{
			RefreshBoneId(target, transformInfo.attachmentBone);
		}
		transformInfo = FinalizeTransformInfo(transformInfo);

		Transform t = PrefabInstance.transform;
		if (!transformInfo.isWorld && transformInfo.parentObject != null)
		{
			t.SetParent(transformInfo.parentObject.transform, false);
			t.localPosition = transformInfo.position;
			t.localEulerAngles = transformInfo.rotation;
		}
		else
		{
			Vector3 origin = transformInfo.parentObject != null ? transformInfo.parentObject.transform.position : Vector3.zero;
			t.SetParent(null, false);
			t.position = origin + transformInfo.position;
			t.eulerAngles = transformInfo.rotation;
		}
		t.localScale = transformInfo.scale;
		PrefabInstance.SetActive(true);
	}

	/// <summary>
	/// Points transformInfo at the child of target named boneId, or at target itself when there
	/// is no such bone.
	/// </summary>
	public void RefreshBoneId(GameObject target, string boneId)
	{
		if (target == null)
		{
			return;
		}
		GameObject bone = null;
		if (!string.IsNullOrEmpty(boneId))
		{
			bone = BELNEZA.Keystone.Utils.FindGameObject(boneId, target, false);
		}
		transformInfo.parentObject = bone != null ? bone : target;
	}

	/// <summary>
	/// Last chance for a track to adjust its placement before the instance is placed.
	/// </summary>
	public virtual FXTransform.FXTransformInfo FinalizeTransformInfo(FXTransform.FXTransformInfo info)
	{
		return info;
	}

	/// <summary>
	/// Advances the events to the container time: an event starts once time reaches its trigger
	/// time, updates while it lasts (always, when it has no duration) and ends once past it.
	/// </summary>
	public virtual void UpdateTrack(float time)
	{
		if (!IsActive)
		{
			return;
		}
		for (int i = 0; i < events.Count; ++i)
		{
			FXEvent e = events[i];
			if (e == null || _endedEvents.Contains(e))
			{
				continue;
			}
			if (!e.hasPlayedEvent)
			{
				if (time < e.TriggerTime)
				{
					continue;
				}
				e.hasPlayedEvent = true;
				e.StartEvent();
			}
			if (e.Duration >= 0f && time > e.TriggerTime + e.Duration)
			{
				_endedEvents.Add(e);
				e.EndEvent();
				continue;
			}
			e.UpdateEvent(time);
		}
	}

	/// <summary>
	/// Rewinds the events so the track can play again.
	/// </summary>
	public virtual void Reset()
	{
		_endedEvents.Clear();
		for (int i = 0; i < events.Count; ++i)
		{
			if (events[i] != null)
			{
				events[i].ResetEvent();
				events[i].hasPlayedEvent = false;
			}
		}
	}

	/// <summary>
	/// Ends every event that has started and not ended yet.
	/// </summary>
	public virtual void Stop()
	{
		for (int i = 0; i < events.Count; ++i)
		{
			FXEvent e = events[i];
			if (e == null || !e.hasPlayedEvent || _endedEvents.Contains(e))
			{
				continue;
			}
			_endedEvents.Add(e);
			e.EndEvent();
		}
	}

	public virtual void ClearPrefab()
	{
		if (PrefabInstance != null)
		{
			Destroy(PrefabInstance);
			PrefabInstance = null;
		}
	}

	public List<T> GetEventsFromTrack<T>() where T : FXEvent
	{
		List<T> list = new List<T>();
		for (int i = 0; i < events.Count; ++i)
		{
			T e = events[i] as T;
			if (e != null)
			{
				list.Add(e);
			}
		}
		return list;
	}

	/// <summary>
	/// Loads this instance's own copy of the events of track index of effect id. The first instance
	/// of an effect reads them (from serializedEvents, or the track's list) into FXManager's cache.
	/// </summary>
	public void SerializeEventsIn(int index, string id)
	{
		string key = id + "_" + index;
		if (!FXManager.Instance.cachedEventList.ContainsKey(key))
		{
			FXManager.Instance.cachedEventList[key] = ReadSerializedEvents();
		}
		events = FXManager.Instance.CloneCachedEventList(key, this);
		_endedEvents.Clear();
	}

	/// <summary>
	/// Writes the events into serializedEvents, so instances can be rebuilt without the assets.
	/// </summary>
	public void SerializeEventsOut()
	{
		List<SerializedEvent> entries = new List<SerializedEvent>();
		JsonSerializerSettings settings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
		for (int i = 0; i < events.Count; ++i)
		{
			if (events[i] == null)
			{
				continue;
			}
			entries.Add(new SerializedEvent { type = events[i].GetType().FullName, data = JsonConvert.SerializeObject(events[i], settings) });
		}
		serializedEvents = JsonConvert.SerializeObject(entries);
	}

	private List<FXEvent> ReadSerializedEvents()
	{
		if (string.IsNullOrEmpty(serializedEvents))
		{
			return new List<FXEvent>(events);
		}
		List<FXEvent> list = new List<FXEvent>();
		List<SerializedEvent> entries = JsonConvert.DeserializeObject<List<SerializedEvent>>(serializedEvents);
		for (int i = 0; i < entries.Count; ++i)
		{
			Type type = typeof(FXEvent).Assembly.GetType(entries[i].type);
			if (type == null || !typeof(FXEvent).IsAssignableFrom(type))
			{
				continue;
			}
			FXEvent e = (FXEvent)ScriptableObject.CreateInstance(type);
			JsonConvert.PopulateObject(entries[i].data, e);
			list.Add(e);
		}
		return list;
	}
}
