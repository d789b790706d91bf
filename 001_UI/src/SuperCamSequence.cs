using UnityEngine;

/// <summary>
/// One camera move, kept as a prefab named after its id. Over Duration seconds the camera goes from
/// StartOffset to EndOffset (along Curve) around the framed targets and looks at them. A sequence
/// with a BlendSequence starts from that sequence's end pose during its first BlendTime.
/// </summary>
public class SuperCamSequence : MonoBehaviour
{
	public float Duration = 1f;
	public bool Loop;
	public Vector3 StartOffset = new Vector3(0f, 4f, -10f);
	public Vector3 EndOffset = new Vector3(0f, 4f, -10f);
	public AnimationCurve Curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public float FieldOfView = 40f;
	public float BlendTime = 0.25f;

	/// <summary>
	/// The sequence that played before this one (set when loaded for a move).
	/// </summary>
	[System.NonSerialized]
	public SuperCamSequence PrevSequence;
	[System.NonSerialized]
	public SuperCamSequence BlendSequence;

	public Vector3 GetOffset(float normalizedTime)
	{
		return Vector3.LerpUnclamped(StartOffset, EndOffset, Curve.Evaluate(Mathf.Clamp01(normalizedTime)));
	}
}
