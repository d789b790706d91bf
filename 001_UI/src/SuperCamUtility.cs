using UnityEngine;

/// <summary>
/// Helpers of the SuperCam system: finding or destroying the camera, and loading sequences (prefabs
/// under Resources/SuperCam/Sequences named after their id) into the sequence container.
/// </summary>
public static class SuperCamUtility
{
	public const string CAMERA_NAME = "SuperCam";
	public const string SEQUENCE_CONTAINER_NAME = "SuperCamSequences";
	public const string SEQUENCE_PATH = "SuperCam/Sequences/";

	public static SuperCamController FindCamera()
	{
		if (SuperCamManager.Instance != null && SuperCamManager.Instance.MainCamera != null)
		{
			return SuperCamManager.Instance.MainCamera;
		}
		GameObject go = GameObject.Find(CAMERA_NAME);
		return go != null ? go.GetComponent<SuperCamController>() : null;
	}

	/// <summary>
	/// Destroys the camera and its loaded sequences; the next InitializeCamera builds a new one.
	/// </summary>
	public static void DestroySuperCam()
	{
		SuperCamController cam = FindCamera();
		if (SuperCamManager.Instance != null)
		{
			SuperCamManager.Instance.Clear();
		}
		if (cam != null)
		{
			Object.Destroy(cam.gameObject);
		}
		GameObject container = GameObject.Find(SEQUENCE_CONTAINER_NAME);
		if (container != null)
		{
			Object.Destroy(container);
		}
	}

	public static GameObject GetSequenceContainer()
	{
		GameObject container = GameObject.Find(SEQUENCE_CONTAINER_NAME);
		if (container == null)
		{
			container = new GameObject(SEQUENCE_CONTAINER_NAME);
		}
		return container;
	}

	public static SuperCamCommon.PlayerTypes InversePlayerType(SuperCamCommon.PlayerTypes type)
	{
		return type == SuperCamCommon.PlayerTypes.PLAYER ? SuperCamCommon.PlayerTypes.OPPONENT : SuperCamCommon.PlayerTypes.PLAYER;
	}

	public static bool SequenceExists(string id)
	{
		return !string.IsNullOrEmpty(id) && Resources.Load(SEQUENCE_PATH + id) != null;
	}

	/// <summary>
	/// Returns the sequence already loaded into the container under this id, else loads it there.
	/// Null when the id is empty or there is no such sequence.
	/// </summary>
	public static SuperCamSequence LoadAndCreateSequence(string id, GameObject container)
	{
		if (string.IsNullOrEmpty(id))
		{
			return null;
		}
		if (container != null)
		{
			Transform existing = container.transform.Find(id);
			if (existing != null)
			{
				return existing.GetComponent<SuperCamSequence>();
			}
		}
		GameObject prefab = Resources.Load(SEQUENCE_PATH + id) as GameObject;
		if (prefab == null)
		{
			return null;
		}
		GameObject go = Object.Instantiate(prefab);
		go.name = id;
		if (container != null)
		{
			go.transform.SetParent(container.transform, false);
		}
		SuperCamSequence sequence = go.GetComponent<SuperCamSequence>();
		if (sequence == null)
		{
			sequence = go.AddComponent<SuperCamSequence>();
		}
		return sequence;
	}
}
