/*
 * Registers a character point light with RenderGlobals in Awake and evaluates it. On destroy it
 * zeroes color, intensity and multiplier, then unregisters.
 */
using UnityEngine;

public class CharacterPointLightController : PointLightController
{
	private void Setup()
	{
		if (!hasBeenSetup && RenderGlobals.Instance != null)
		{
			RenderGlobals.Instance.SetupPointLight(this);
		}
	}
	
	private void Awake()
	{
		hasBeenSetup = false;
		Setup();
		Evaluate();
	}
	
	private void OnDestroy()
	{
		currentColor = Color.black;
		currentIntensity = 0f;
		multiplier = 0f;
		if (RenderGlobals.Instance != null)
		{
			RenderGlobals.Instance.RemovePointLight(this);
		}
	}
}
