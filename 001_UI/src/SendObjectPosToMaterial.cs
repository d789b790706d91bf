/*
 * Every frame, and also in the editor, copies this object's world position into the named vector
 * property of the assigned material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SendObjectPosToMaterial : MonoBehaviour { 
	public Material targetMaterial;
	public string materialGlobalName = "_ObjectPos";
	
	void Start() {
		
	}
	
	void Update() {
		if (targetMaterial != null) {
			targetMaterial.SetVector(materialGlobalName, gameObject.transform.position);
		}
	}
}
