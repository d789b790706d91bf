/*
 * Loads an FX by EC_ID onto a chosen target and plays it. With TARGET on a Move, the target is the
 * entry at the container's projectile index in the move's target list. Otherwise it is the
 * container's target entity, and a projectile container uses its userData instead. When instanceId
 * is set, the event registers itself on its FXECTrack, whose unregister call is used later by
 * FXStopECEvent with that id.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
[FXEvent( typeof( FXECTrack ))]
public class FXSpawnECEvent : FXEvent
{
	[Newtonsoft.Json.JsonIgnore][System.NonSerializedAttribute]public FX instance;
	
	public enum EC_SOURCE
	{
		SOURCE,
		TARGET,
	}
	
	public string EC_ID = string.Empty;
	public EC_SOURCE instanceTransform;
	public string instanceId = string.Empty;
	
	public FXSpawnECEvent()
	{
		
	}
	
	public override void StartEvent ()
	{
		if(string.IsNullOrEmpty(EC_ID))
		{
			return;
		}
		
		Move move = parentTrack.parentContainer as Move;
		GameObject target = null;
		
		// Outside menu mode the list stays empty, which leaves target null, so the event returns
		// without loading.
		if( move && instanceTransform == EC_SOURCE.TARGET )
		{
			List<FXHitData> targets = new List<FXHitData>();
			
			if(Setup.fromMenu)
			{
				int targetIndex = parentTrack.parentContainer.ProjectileIndex;
				
				if(targetIndex >= 0 && targetIndex < move.targetList.Count)
				{
					targets.Add( move.targetList[parentTrack.parentContainer.ProjectileIndex] );
				}
				else
				{
					return;
				}
			}
			
			if(targets.Count>0)
				target = targets[0].target;
			
			
		}
		else
		{
			target = parentTrack.parentContainer.targetEntity;
			
			if( parentTrack.parentContainer.GetType() == typeof(FXProjectile))
			{
				FXProjectile projectile = parentTrack.parentContainer as FXProjectile;
				
				target = projectile.userData;
			}
		}
		
		if(target == null)
			return;
		
		instance = FXManager.Instance.LoadFX ( EC_ID, target, BELNEZA.AssetManager.AssetStorage.TEMPORARY );
		
		if(!string.IsNullOrEmpty(instanceId))
		{
			FXECTrack track = parentTrack as FXECTrack;
			track.RegisterFXInstance(this);
		}
		
		if (instance != null) 
		{
			if(!Setup.fromMenu)
			{
				// Outside menu mode the loaded instance is switched to preview before it plays.
				instance.EnablePreview(true);
			}
			
			instance.Play();		
		}
	}
}
