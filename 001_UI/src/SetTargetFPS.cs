/*
 * At Start, sets the application's target frame rate once from TargetFPS.
 */
using UnityEngine;

public class SetTargetFPS : MonoBehaviour {
	
	public int TargetFPS = 60;
	
	void Start () {
		Application.targetFrameRate = TargetFPS;
	}
}
