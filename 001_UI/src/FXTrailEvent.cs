/*
 * On start, turns emission of the prefab instance's SmoothTrail on or off, and when turning it on
 * also sets the trail lifetime to lifeTime.
 */
using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;

[System.Serializable]
[FXEvent( typeof( FXTrailTrack ))]
public class FXTrailEvent : FXEvent
{
	public bool emit = false;
	public float lifeTime = 0.5f;
	
	public FXTrailEvent()
	{
		
	}
	
	public override void StartEvent ()
	{
		if( parentTrack != null && parentTrack.PrefabInstance != null )
		{	
			SmoothTrail trail = parentTrack.PrefabInstance.GetComponent<SmoothTrail> ();
			
			if(trail != null)
			{
				trail.Emit = emit;
				
				if( emit )
				{
					trail.TrailData.Lifetime = lifeTime;
				}
			}
		}
	}
}
