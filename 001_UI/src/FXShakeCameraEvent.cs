/*
 * Finds a Shake component when the event object wakes and, on start, applies the configured shake
 * count, decay, speed and amplitude to it. If no shaker was found, start does nothing.
 */
using UnityEngine;

using BELNEZA;

[System.Serializable]
[FXEvent( typeof( FXCameraShakeTrack ))]
public class FXShakeCameraEvent : FXEvent
{
	public float totalShakes = 0;
	public float decay = 0.9f;
	public float shakeSpeed = 10;
	public Vector3 amplitude = new Vector3( 1, 1, 0 );
	Shake currentShaker = null;
	
	public FXShakeCameraEvent()
	{
		
	}
	
	public void Awake()
	{
		// In the editor or outside menu mode, any Shake in the scene is used; otherwise only the
		// main camera's Shake is used.
		if(!Application.isPlaying || !Setup.fromMenu)
		{
			currentShaker = GameObject.FindObjectOfType<Shake>();
		}
		else
		{
			if( SuperCamManager.Instance != null && SuperCamManager.Instance.MainCamera != null )
			{
				currentShaker = SuperCamManager.Instance.MainCamera.GetComponent<Shake>();
			}
		}
	}
	
	public override void StartEvent ()
	{
		if( currentShaker != null )
		{
			currentShaker.ApplyShake ( totalShakes, decay, shakeSpeed, amplitude );	
		}
	}
}
