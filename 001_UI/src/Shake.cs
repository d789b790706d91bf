/*
 * Computes a decaying shake offset in finalPos and moves no transform itself. ApplyShake sets the
 * parameters and enters SHAKE. LateUpdate then measures real time, so Time.timeScale does not slow
 * it. Every timeBetweenCycles seconds it scales the amplitude by decayRate, counts a shake and
 * picks a new random target. Between those points it interpolates finalPos from where the previous
 * cycle ended toward that target, and it returns to IDLE after numShakes cycles.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class Shake : MonoBehaviour
{
	public Vector3 finalPos = Vector3.zero;
	
	public float numShakes;
	public int currentShake;
	public bool squarePercent;
	
	public float decayRate 		= 0.5f;
	public float currentDecay 	= 1.0f;

	private Vector3 shakeAmplitude = new Vector3(0.1f, 0.1f, 0.1f);
	private Vector3 shakeOffset  = Vector3.zero;
	private Vector3 srcPos = Vector3.zero;
	
	private ShakeState currentState;
	
	public bool returnToCentre;

	public float lastTimeSinceStartup;
	public float timeBetweenCycles;
	public float timeSinceLastCycle;
	private bool findNewPoint = true;
	
	public float speed = 5f;
	
	public bool normalizeShake = true;
	
	public bool decayTime = true;
	public float decayTimeFactor = 0.1f;
	
	
	private enum ShakeState {
		IDLE,
		SHAKE,
	}
	
	public float timeScale = 1f;
		
	public bool IsShaking()
	{
		if ( currentState == ShakeState.IDLE )
			return false;
		
		return true;
	}
	
	void LateUpdate () 
	{
		switch ( currentState )
		{
		case ShakeState.IDLE:
		break;
		
		case ShakeState.SHAKE:
			float timeSinceLastUpdate = (Time.realtimeSinceStartup - lastTimeSinceStartup) / (1f/30f);
			
			// Real seconds since the previous LateUpdate; realtimeSinceStartup keeps counting
			// while the game is paused.
			float updateModeTimeScale = Time.realtimeSinceStartup - lastTimeSinceStartup;
			
			timeSinceLastCycle += updateModeTimeScale;
			
			lastTimeSinceStartup = Time.realtimeSinceStartup;
			
			if ( timeSinceLastCycle > timeBetweenCycles ) {
				
				// Subtracting rather than zeroing carries leftover time into the next cycle.
				timeSinceLastCycle -= timeBetweenCycles;
				
				//	speed up the timescale based upon the shake # (decay)
				if ( decayTime ) {
					// Cycles shorten each time: with decayRate 0.5 and decayTimeFactor 0.1, a 2.4
					// s cycle becomes 2.28 s.
					timeBetweenCycles -= timeBetweenCycles * (1 - decayRate) * decayTimeFactor;
				}
				
				currentDecay *= decayRate;
				
				currentShake ++;
				
				if ( currentShake >= numShakes ) {
					currentState = ShakeState.IDLE;
						
					return;
				}
				
				findNewPoint = true;
			}
			
			if ( findNewPoint ) {
				findNewPoint = false;
				
				// Starting from the current finalPos makes each cycle continue from where the last
				// one stopped.
				srcPos = finalPos;
				
				//	choose a new point on the map to shake towards
				shakeOffset.x 	= UnityEngine.Random.value * 2 - 1;
				shakeOffset.y 	= UnityEngine.Random.value * 2 - 1;
				shakeOffset.z 	= UnityEngine.Random.value * 2 - 1;

				// Normalizing puts the random direction on the unit sphere before the per-axis
				// amplitude and decay scale it.
				if ( normalizeShake)
					shakeOffset.Normalize();
				
				shakeOffset.x	*= shakeAmplitude.x * currentDecay;
				shakeOffset.y	*= shakeAmplitude.y * currentDecay;
				shakeOffset.z	*= shakeAmplitude.z * currentDecay;
			}
			
			//	calculate how much to shake by
			float lerpRange = timeSinceLastCycle / timeBetweenCycles;
			
			if ( lerpRange >= 1 )
				lerpRange = 1;
			
			if ( returnToCentre ) {
				//	if we're going to return to the center at the end, then a single cycle goes to the shake point, then back
				if ( lerpRange > 0.5f ) {
					float lerpAmt = lerpRange - 0.5f;
					lerpAmt = 1.0f - lerpAmt * 2;
					
					if ( squarePercent )
						lerpAmt *= lerpAmt;
					
					finalPos 	= Vector3.Lerp(srcPos, shakeOffset, lerpAmt);
				} else {
					float lerpAmt = lerpRange * 2;
					
					if ( squarePercent )
						lerpAmt *= lerpAmt;
					
					finalPos 	= Vector3.Lerp(srcPos, shakeOffset, lerpAmt);
				}
			} else {
				//	if we're not going back to the center, then a single cycle is from the center to the shake point
				
				if ( squarePercent )
					lerpRange *= lerpRange;
				
				finalPos 	= Vector3.Lerp(srcPos, shakeOffset, lerpRange);
			}
			
		break;
		}
	}
	
	public void StopShake() {
		currentState = ShakeState.IDLE;
	}
	
	public void ApplyShake(float totalShakes, float decay, float shakeSpeed, Vector3 amplitude) {
		shakeAmplitude 	= amplitude;
		currentShake 	= 0;
		currentDecay	= 1;
		findNewPoint 	= true;
		numShakes 	= totalShakes;
		decayRate	= decay;
		speed 		= shakeSpeed;
		shakeOffset = amplitude;
		
		currentState = ShakeState.SHAKE;
		
		// Halved because each return-to-centre cycle goes out and back, so 6 shakes become 3
		// cycles.
		if ( returnToCentre )
			numShakes /= 2;
		
		lastTimeSinceStartup = Time.realtimeSinceStartup;
		timeSinceLastCycle = 0.0f;
		// Cycle length is 360/speed frames at 30 fps: speed 5 gives 72 * 1/30 = 2.4 seconds, which
		// is then scaled by timeScale.
		timeBetweenCycles = 360f / speed;
		timeBetweenCycles *= 0.033333333333333333333f;
		timeBetweenCycles *= timeScale;
		
	}
}
