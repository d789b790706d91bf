using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene camera driven by SuperCam sequences (the "SuperCam" object). UpdateCamera places it
/// for a point in a sequence around the framed targets.
/// </summary>
public class SuperCamController : MonoBehaviour
{
	public Camera Cam;
	public Vector3 DefaultFocus = Vector3.zero;

	public SuperCamSequence CurrentSequence { get; private set; }
	public float CurrentTime { get; private set; }
	public Vector3 Focus { get; private set; }

	void Awake()
	{
		if (Cam == null)
		{
			Cam = GetComponent<Camera>();
		}
	}

	/// <summary>
	/// The camera looks at the centre of all targets (DefaultFocus without any) from the sequence's
	/// offset at normalizedTime.
	/// </summary>
	public void UpdateCamera(float normalizedTime, SuperCamSequence sequence, List<GameObject> playerTargets, List<GameObject> opponentTargets)
	{
		if (sequence == null)
		{
			return;
		}
		CurrentSequence = sequence;
		CurrentTime = normalizedTime;
		Focus = GetFocus(playerTargets, opponentTargets);

		Vector3 offset = sequence.GetOffset(normalizedTime);
		float blend = sequence.Duration > 0f ? (normalizedTime * sequence.Duration) / Mathf.Max(sequence.BlendTime, 0.0001f) : 1f;
		if (sequence.BlendSequence != null && blend < 1f)
		{
			offset = Vector3.Lerp(sequence.BlendSequence.GetOffset(1f), offset, blend);
		}
		transform.position = Focus + offset;
		transform.LookAt(Focus);
		if (Cam != null)
		{
			Cam.fieldOfView = sequence.FieldOfView;
		}
	}

	private Vector3 GetFocus(List<GameObject> playerTargets, List<GameObject> opponentTargets)
	{
		Vector3 sum = Vector3.zero;
		int count = 0;
		List<GameObject>[] sets = { playerTargets, opponentTargets };
		for (int s = 0; s < sets.Length; s++)
		{
			if (sets[s] == null)
			{
				continue;
			}
			for (int i = 0; i < sets[s].Count; i++)
			{
				if (sets[s][i] == null)
				{
					continue;
				}
				sum += sets[s][i].transform.position;
				count++;
			}
		}
		return count > 0 ? sum / count : DefaultFocus;
	}
}
