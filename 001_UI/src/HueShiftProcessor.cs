/*
 * In Start, reads the _Hue, _Saturation and _Value floats from each shared material on this
 * object's renderer. It then writes three vectors derived from them into _HueShiftRed,
 * _HueShiftGreen and _HueShiftBlue.
 */
using UnityEngine;

[ExecuteInEditMode]
[HideInInspector]
public class HueShiftProcessor : MonoBehaviour
{
	private Material[] materials = null;
	
	void Start ()
	{
	    Setup();
	    SetHueShiftVectors();
	}
	
	void Setup()
	{
		Renderer renderer = gameObject.GetComponent<Renderer>();

		if ((bool)renderer)
		{
			// Shared materials are edited in place, so every renderer using the same material
			// assets gets the new vectors.
			materials = renderer.sharedMaterials;
		}		
	}
	
	void SetHueShiftVectors()
	{
		if (materials != null)
		{
			foreach (Material material in materials)
			{
				SetHueShiftForMaterial(material);
			}
		}
		else
		{
			// Reached when the object has no Renderer.
			Debug.LogError("Could not find materials");
		}
	}
	
	public static void SetHueShiftForMaterial(Material material)
	{	
		if (material == null)
		{
			return;
		}

		float hue		= material.GetFloat("_Hue");
		float sat 		= material.GetFloat("_Saturation");
		float value		= material.GetFloat("_Value");
		
		// Hue is in degrees; vsu and vsw are its cosine and sine scaled by value times saturation.
		// For example, hue 90, saturation 1 and value 1 give vsu of about 0 and vsw of 1.
		float vsu 		= value * sat * Mathf.Cos(hue * Mathf.PI / 180f);
		float vsw 		= value * sat * Mathf.Sin(hue * Mathf.PI / 180f);
		
		Vector3 hueShiftRed		= new Vector3(0.299f * value + 0.701f * vsu + 0.168f * vsw, 0.587f * value - 0.587f * vsu + 0.330f * vsw, 0.114f * value - 0.114f * vsu - 0.497f * vsw);
		Vector3 hueShiftGreen	= new Vector3(0.299f * value - 0.299f * vsu - 0.328f * vsw, 0.587f * value + 0.413f * vsu + 0.035f * vsw, 0.114f * value - 0.114f * vsu + 0.292f * vsw);
		Vector3 hueShiftBlue 	= new Vector3(0.299f * value - 0.3f * vsu + 1.25f * vsw, 0.587f * value - 0.588f * vsu - 1.05f * vsw, 0.114f * value + 0.886f * vsu - 0.203f * vsw);

		material.SetVector("_HueShiftRed", hueShiftRed);
		material.SetVector("_HueShiftGreen", hueShiftGreen);
		material.SetVector("_HueShiftBlue", hueShiftBlue);
	}
}
