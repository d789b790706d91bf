/*
 * Flies an object in two smoothed legs. The first leg is a hop away from its current position,
 * offset by SpawnVel with an optional random direction, lasting DelayMoveTime. The second leg goes
 * to the end point and lasts MoveTime. On arrival, each subscribed handler is given OnJobComplete
 * and decides through JobClosureArgs whether the object is destroyed. With no handler, the object
 * destroys itself.
 */
using UnityEngine;
using System;
using System.Collections;

public class FlyingItemWidget : MonoBehaviour
{
	public GameObject SpawnFX;
	public float MoveTime;
	public float DelayMoveTime;
	public Vector3 SpawnVel;
	public bool RandomizeSpawnVelDir = true;

	private Vector3 _start;
	private Vector3 _end;
	private Vector3 _moveVel;
	private bool _active; 

	private const float MIN_MOVE_DIST = 1f;
	
	/// <summary>
	/// Stops any move still running, so its completion callbacks cannot fire on a destroyed object.
	/// </summary>
	public void OnDestroy()
	{
		StopAllCoroutines();
	}
	
	#region EventHandler
	
	public delegate void JobCompleteHandler(Action<JobClosureArgs> closure);
	public class JobClosureArgs : EventArgs
	{
		public bool KillWhenComplete = true;
	}
	
	event JobCompleteHandler _onTargetReached;
	#endregion
	
	public void Activate(Vector3 start, Vector3 end, JobCompleteHandler onTargetReached)
	{
		_start = start;
		_end = end;
		// += adds to any handlers from earlier Activate calls instead of replacing them.
		_onTargetReached += onTargetReached;
		_active = true;

		CreateSpawnFX();
		
		// Only the x and y of the random point are kept, each between -1 and 1, and z stays 0. For
		// example, SpawnVel (2, 3, 0) with direction (0.5, -1) gives an offset of (1, -3, 0).
		// Without randomising, the offset is just SpawnVel's x and y.
		Vector2 dirizzle = Vector2.one;
		if (RandomizeSpawnVelDir)
		{
			dirizzle = UnityEngine.Random.insideUnitSphere;
		}

		Vector3 random = new Vector3(dirizzle.x * SpawnVel.x, dirizzle.y * SpawnVel.y);
		
		StartCoroutine(MoveToTarget(0f, DelayMoveTime, transform.position + random, () => 
			{
				StartCoroutine(MoveToTarget(0f, MoveTime, _end, () =>
					{
						if (_onTargetReached != null)
						{
							_onTargetReached(OnJobComplete);
						}
						else
						{
							KillSelf();
						}
					}));
			}));
	}
	
	/// <summary>
	/// Null endpoints cancel the activation quietly. The positions are read once, so later movement
	/// of the end object is not followed.
	/// </summary>
	public void Activate(GameObject start, GameObject end, JobCompleteHandler onTargetReached)
	{
		if (start == null || end == null)
		{
			return;
		}
		
		Activate(start.transform.position, end.transform.position, onTargetReached);
	}

	/// <summary>
	/// dur is SmoothDamp's smoothing time, not an exact duration. The loop ends once within
	/// MIN_MOVE_DIST (1 unit) of the target or when _active is false, then snaps to the target and
	/// calls onComplete.
	/// </summary>
	private IEnumerator MoveToTarget(float delay, float dur, Vector3 t, Action onComplete = null)
	{
		yield return new WaitForSeconds(delay);
		
		_moveVel = Vector3.zero;
		
		Vector3 dist = t - transform.position;
		
		while (_active && dist.magnitude > MIN_MOVE_DIST)
		{
			transform.position = Vector3.SmoothDamp(transform.position, t, ref _moveVel, dur);
			
			dist = t - transform.position;
			
			yield return null;
		}
        
        transform.position = t;
		
		if (onComplete != null)
		{
			onComplete();
		}
	}
	
	
	private void CreateSpawnFX()
	{
		if (SpawnFX == null)
		{
			return;
		}
		
		GameObject go = GameObject.Instantiate(SpawnFX, transform.position, Quaternion.identity);
		if (go == null)
		{ 
			return;
		}
		
		// The parenting makes the effect follow the widget and be destroyed along with it.
		go.transform.parent = transform;
	}
	
	
	private void KillSelf()
	{
		GameObject.Destroy(gameObject);
	}
	
	/// <summary>
	/// KillWhenComplete defaults to true, so a handler must set it to false to keep the object.
	/// </summary>
	public void OnJobComplete(JobClosureArgs closure)
	{
		if (closure.KillWhenComplete)
		{
			KillSelf();
		}
	}
}
