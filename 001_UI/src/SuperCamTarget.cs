using UnityEngine;

/// <summary>
/// Marks a model (in a character prefab) as something the SuperCam frames, on the given side.
/// </summary>
public class SuperCamTarget : MonoBehaviour
{
	public SuperCamCommon.PlayerTypes TargetType = SuperCamCommon.PlayerTypes.PLAYER;
}
