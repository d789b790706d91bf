/*
 * A coroutine started in Start keeps FPS updated with the frame rate averaged over each
 * half-second window. Instance is the most recently awoken component and stays null until an Awake
 * runs.
 */
using System.Collections;
using UnityEngine;

public class PerformanceStats : MonoBehaviour
{
	private static PerformanceStats _this;

	public int FPS { get; protected set; }

	private float frequency = 0.5f; // The update frequency of the fps

	public static PerformanceStats Instance
	{
		get
		{
			return _this;
		}
	}

	void Awake()
	{
		_this = this;
	}

	void Start()
	{
		StartCoroutine(MeasureFPS());
	}

	IEnumerator MeasureFPS()
	{
		for (;;) 
		{
			// Capture frame-per-second
			int lFramecount = Time.frameCount;
			float last = Time.realtimeSinceStartup;
			yield return new WaitForSeconds(frequency);
			float span = Time.realtimeSinceStartup - last;
			int count = Time.frameCount - lFramecount;

			// Divides the frames counted by the real seconds elapsed, so 30 frames in 0.5 s give
			// 60.
			FPS = Mathf.RoundToInt(count / span);
		}
	}

	public void PrintAvailableMemory()
	{
	}

	public void PrintCurrentMemoryUsage()
	{
	}

	public float CurrentMemoryUsage()
	{
		float mem = -1;
		return mem;
	}

	public float AvailableMemory()
	{
		float mem = -1f;
		return mem;
	}
}
