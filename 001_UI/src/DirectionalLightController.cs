/*
 * Writes one directional light's direction and colors into global shader properties. The property
 * names must first be supplied through SetShaderPropertyNames, and UpdateDirectionalLight, the
 * call that does the writing, does nothing until that has happened.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class DirectionalLightController : MonoBehaviour
{
	#region Public Settings
	
	public Color diffuseColor = new Color(1.0f, 1.0f, 1.0f);

	public Color specularColor = new Color(1.0f, 1.0f, 1.0f);

	public string label = string.Empty;

	public float diffuseIntensity = 1.0f;

	#endregion
	
	#region Shader Property Names

	public string shaderProperty_direction = string.Empty;
	public string shaderProperty_diffuseColor = string.Empty;
	public string shaderProperty_specularColor = string.Empty;
	#endregion
	
	#region Private Members
	
	private Vector3 direction = new Vector3();

	private Vector4 colorVector = new Vector4();

	[NonSerialized]
	public bool isTurnedOff;
	private bool initialized = false;
	#endregion

	private void OnDestroy()
	{
		diffuseColor = Color.black;
		specularColor = Color.black;
	}

	public void SetShaderPropertyNames(string directionName, string diffuseColorName, string specularColorName)
	{
		shaderProperty_direction = directionName;
		shaderProperty_diffuseColor = diffuseColorName;
		shaderProperty_specularColor = specularColorName;
		initialized = true;
	}

	public void UpdateDirectionalLight()
	{
		if(initialized)
		{
			// A turned-off light writes -100 into every channel of both color properties and
			// leaves the direction property untouched.
			if(isTurnedOff)
			{
				colorVector = Vector4.one * -100;

				Shader.SetGlobalColor(shaderProperty_diffuseColor,  colorVector);
				Shader.SetGlobalColor(shaderProperty_specularColor, colorVector);
			}
			else
			{
				// Rotates -forward by the local rotation, so an identity rotation gives the
				// direction (0, 0, -1).
				direction = (this.gameObject.transform.localRotation * -Vector3.forward);
				
				// Intensity scales all four diffuse channels, alpha included, so white at
				// intensity 2 gives (2, 2, 2, 2). The specular color is sent unscaled.
				colorVector.x = diffuseColor.r * diffuseIntensity;
				colorVector.y = diffuseColor.g * diffuseIntensity;
				colorVector.z = diffuseColor.b * diffuseIntensity;
				colorVector.w = diffuseColor.a * diffuseIntensity;
				
				Shader.SetGlobalVector(shaderProperty_direction, direction);
				
				Shader.SetGlobalColor(shaderProperty_diffuseColor,  colorVector);
				Shader.SetGlobalColor(shaderProperty_specularColor, specularColor);
			}	
		}
	}
	
	/// <summary>
	/// Copies the colors, the intensity and the world position and rotation, but not the label, the
	/// property names or the off state.
	/// </summary>
	public void CopyLightValuesTo(DirectionalLightController target)
	{
		target.diffuseColor = diffuseColor;

		target.specularColor = specularColor;
		target.diffuseIntensity = diffuseIntensity;
		
		target.transform.position = transform.position;
		target.transform.rotation = transform.rotation;
	}
}
