/*
 * On start, can clear all live particles and can turn off emission on the prefab instance's root
 * ParticleSystem and every ParticleSystem beneath it. Nothing happens when the prefab has no root
 * system.
 */
using UnityEngine;

[System.Serializable]
[FXEvent( typeof( FXParticleTrack ))]
public class FXResetParticleEvent : FXEvent
{
	public bool clearParticle = false;
	public bool stopParticle = true;
	public FXResetParticleEvent()
	{
		
	}
	
	public override void StartEvent ()
	{
		if( parentTrack != null && parentTrack.PrefabInstance != null )
		{
			ParticleSystem ps = parentTrack.PrefabInstance.GetComponent<ParticleSystem>();
			
			if( ps == null ) 
			{
				return;
			}
			
			
			// GetComponentsInChildren also returns the root's own system, so the root is cleared
			// or stopped a second time in the loops.
			ParticleSystem[] childrenParticles = parentTrack.PrefabInstance.GetComponentsInChildren<ParticleSystem>();
			
			if( ps != null )
			{
				if(clearParticle)
				{
					ps.Clear( true );
					
					for( int i = 0; i< childrenParticles.Length; i++ )
					{
						childrenParticles[i].Clear( true );
					}	
				}
				
				if(stopParticle)
				{
					ps.enableEmission = false;
					
					for( int i = 0; i< childrenParticles.Length; i++ )
					{
						childrenParticles[i].enableEmission = false;
					}
				}
			}
		}
	}
}
