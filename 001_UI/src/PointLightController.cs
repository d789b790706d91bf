using System;
using UnityEngine;

/// <summary>
/// A point light evaluated by the game's own shaders rather than by Unity lights. RenderGlobals
/// packs up to eight registered lights (character and environment buckets) into shader globals
/// from currentColor, currentIntensity and multiplier. While updateLight is set the intensity
/// follows IntensityCurve over Duration seconds.
/// </summary>
public abstract class PointLightController : MonoBehaviour
{
	public enum LightBucket
	{
		NONE,
		CHARACTER,
		ENVIRONMENT,
	}

	public Color LightColor = Color.white;
	public float Intensity = 1f;
	public AnimationCurve IntensityCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
	public float Duration = 1f;
	public bool Loop = true;
	/// <summary>
	/// Falloff multiplier; the shader receives its reciprocal.
	/// </summary>
	public float multiplier = 1f;
	/// <summary>
	/// Lets the light run outside play mode.
	/// </summary>
	public bool enablePreview;
	public bool updateLight = true;

	[NonSerialized]
	public LightBucket lightBucket = LightBucket.NONE;
	[NonSerialized]
	public bool hasBeenSetup;
	[NonSerialized]
	public Color currentColor = Color.black;
	[NonSerialized]
	public float currentIntensity;

	private float _timer;

	public void ResetTimers()
	{
		_timer = 0f;
	}

	/// <summary>
	/// Jumps the light to the given time since it started, as when scrubbing an effect.
	/// </summary>
	public void Simulate(float time)
	{
		_timer = Mathf.Max(0f, time);
		Evaluate();
	}

	protected virtual void Update()
	{
		if (!updateLight || (!Application.isPlaying && !enablePreview))
		{
			return;
		}
		_timer += Time.deltaTime;
		Evaluate();
	}

	protected virtual void Evaluate()
	{
		float t = 0f;
		if (Duration > 0f)
		{
			t = (Loop ? Mathf.Repeat(_timer, Duration) : Mathf.Min(_timer, Duration)) / Duration;
		}
		currentColor = LightColor;
		currentIntensity = Intensity * IntensityCurve.Evaluate(t);
	}
}
