/*
 * Spawns projectiles for a move when started. StartEvent picks hit data from the move's target
 * list by spawn mode: either all targets, or the entry at the container's projectile index.
 * SECONDARY mode then fires once per secondary target of that entry. ProcessProjectile builds a
 * new game object with an FXProjectileTest and works out target and impact points from bones found
 * under the impacting object. It takes a spawn point from the chosen source anchor and passes
 * everything in a ProjectileInfo to Initialize.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
[FXEvent( typeof( FXProjectileTrack ))]
public class FXSpawnProjectileEvent : FXEvent
{
	public enum ProjectileSpawnMode
	{
		SINGLE,
		ALL,
		SECONDARY,
	}
	
	public enum ProjectileSource
	{
		PLAYER,
		ENEMY_CENTER_GROUND,
		ENEMY_CENTER_AIR,
		FRIENDLY_CENTER_GROUND,
		FRIENDLY_CENTER_AIR,
		ENEMY_IMPACT,
		ENEMY_TARGETBONE,
		ENEMY_FX_ROOT
	}
	
	public enum ImpactBone
	{
		FLIGHT_TARGET,
		TARGET,
		FX_ROOT
	}
	
	public FXProjectileTest.ProjectileType projectileType;
	public float timeBasedTotalTime = 0;
	
	//ENUM representing the entity to use as a source of where the projectile originates from
	public ProjectileSpawnMode  currentSpawnMode;
	public ProjectileSource projectileSource;
	public float Speed = 1f;
	public string TargetArea = string.Empty;
	public bool advanceProjectileCounter = true;
	public bool StopOnHit = true;
	public bool ClearPropOnHit = true;
	public bool RunHitEvent = true;
	public ImpactBone impactBone;
	public Vector3 TargetOffset = Vector3.zero;
	
	//Use the impact bone information to set the rotation of the projectile upon impact
	public bool UseImpactRotation = false;
	
	public FXSpawnProjectileEvent()
	{
	}

	public override void StartEvent ()
	{
		if( parentTrack != null )
		{	
			List<FXHitData> targets = new List<FXHitData>();
			
			FXProjectileTrack projTrack = parentTrack as FXProjectileTrack;
			Move move = (Move)parentTrack.parentContainer;
			
			// Outside menu mode targets stays empty, so no projectile spawns, though the
			// projectile index may still advance.
			if(Setup.fromMenu)
			{
				switch( currentSpawnMode )
				{
					case ProjectileSpawnMode.ALL:
					{
						// ALL uses the move's own list instance as the loop source.
						targets = move.targetList;
					}
					break;
					case ProjectileSpawnMode.SINGLE:
					case ProjectileSpawnMode.SECONDARY:
					{
						int targetIndex = projTrack.parentContainer.ProjectileIndex;
						
						// An out-of-range index ends the event before the counter can advance.
						if(targetIndex >= 0 && targetIndex < move.targetList.Count)
						{
							targets.Add( move.targetList[projTrack.parentContainer.ProjectileIndex] );
						}
						else
						{
							return;
						}
					}
					break;
				}
			}
			
			parentTrack.RefreshBoneId( move.targetEntity, parentTrack.transformInfo.attachmentBone );
				
			for( int i = 0; i < targets.Count; i++ )
			{
				switch( currentSpawnMode )
				{
				case ProjectileSpawnMode.SECONDARY:
					
					// Each secondary target of each selected entry gets its own projectile, with p
					// passed as the secondary index.
					for(int p=0; p<targets[i].secondaryTargetList.Count; p++)
					{
						ProcessProjectile( targets[i], true, p );
					}
					break;
					default:
						ProcessProjectile( targets[i] );
						break;
				}
			}
			
			if(advanceProjectileCounter)projTrack.parentContainer.AdvanceProjectileIndex();
		}
	}
	
	public void ProcessProjectile( FXHitData hitData, bool secondary = false, int secondaryIndex = -1 )
	{
		GameObject go = new GameObject();
		go.name = "Projectile";
	
		// Horizontal plane through the origin, used to drop targets on the "Object_Root" bone to y
		// = 0.
		Plane plane = new Plane( Vector3.up, Vector3.zero );
	
		FXProjectileTest fxProj = go.AddComponent<FXProjectileTest>();
		FXProjectileTrack pTrack = parentTrack as FXProjectileTrack;
		fxProj.flightPrefab = pTrack.flightProjectile;
		fxProj.hitPrefab = pTrack.hitProjectile;
		fxProj.srcFX = parentTrack.parentContainer;
		
		//Represents the actual target
		Vector3 targetPos = ( secondary ? hitData.secondaryTargetList[secondaryIndex] : hitData.target ).transform.position;
		
		//If the target bone is on the ground, project it down
		if( parentTrack.transformInfo.attachmentBone == "Object_Root" )
		{
			// Casting down hits the plane only from above it, so a target at (2, 3, 5) becomes (2,
			// 0, 5), while one below the plane keeps its position.
			Ray ray = new Ray( targetPos , Vector3.down );
			
			float rayDist = 0;
			if( plane.Raycast( ray, out rayDist ) )
			{
				targetPos = ray.GetPoint( rayDist);
			}
		}
		
		GameObject targetObject = null;
		GameObject impactingObject = hitData.target;
		
		if(secondary)
		{
			impactingObject = hitData.secondaryTargetList[secondaryIndex];
		}
		
		// Only the literal area "target" is looked up as a bone, and a missing bone aborts this
		// projectile.
		if( TargetArea == "target" )
		{
			targetObject = BELNEZA.Keystone.Utils.FindGameObject( TargetArea, impactingObject );
			
			if( targetObject != null )
			{
				targetPos = targetObject.transform.position;
				// The position shifts by the bone position minus TransformPoint(offset). With no
				// rotation or scale and an offset of (0, 1, 0), a bone at (4, 2, 0) gives (4, 1,
				// 0).
				targetPos += (targetPos - targetObject.transform.TransformPoint( TargetOffset ));
			}
			else
			{
				return;
			}
		}
		else
		{
			// The same shift, taken from the impacting object's transform, is applied to the
			// possibly ground-projected target position.
			targetPos += (impactingObject.transform.position - impactingObject.transform.TransformPoint( TargetOffset ));
		}
		
		//Target area actually represents the impact bone
		Vector3 actualImpactPos = targetPos;
		
		// FLIGHT_TARGET keeps actualImpactPos equal to targetPos; TARGET and FX_ROOT replace it
		// with the named bone's position and abort when that bone is missing.
		switch( impactBone )
		{
			case ImpactBone.TARGET:
				//not good that I have to use this magic string here
				targetObject = BELNEZA.Keystone.Utils.FindGameObject( "target", impactingObject );
				if( targetObject == null )
				{
					return;
				}
				actualImpactPos = targetObject.transform.position;
			break;
			case ImpactBone.FX_ROOT:
				targetObject = BELNEZA.Keystone.Utils.FindGameObject( "fx_Root", impactingObject );
				if( targetObject == null )
				{
					return;
				}
				
				actualImpactPos = targetObject.transform.position;
			break;
		}
		
		// The impact transform comes from the last bone lookup above, or the impacting object when none was found, not from actualImpactPos.
		Transform impactTransform = targetObject != null ? targetObject.transform : impactingObject.transform;
		
		
		// Without a parent object in the track's transform info, the projectile spawns at the
		// world origin.
		Vector3 spawnPos = Vector3.zero;
		
		if( pTrack.transformInfo.parentObject != null)
		{
			GameObject anchor = null;
			// ENEMY_FX_ROOT and ENEMY_TARGETBONE fall back to the target itself when their bone is
			// missing.
			switch( projectileSource )
			{
				case ProjectileSource.PLAYER:
					anchor = pTrack.transformInfo.parentObject;
					break;
				
				case ProjectileSource.ENEMY_FX_ROOT:
					anchor = BELNEZA.Keystone.Utils.FindGameObject( "fx_Root", hitData.target );
					
					if( anchor == null )
					{
						anchor = hitData.target;
					}
					break;	
				
				case ProjectileSource.ENEMY_TARGETBONE:
					anchor = BELNEZA.Keystone.Utils.FindGameObject( "target", hitData.target );
					
					if( anchor == null )
					{
						anchor = hitData.target;
					}
					
					
					break;
					
				case ProjectileSource.ENEMY_IMPACT:
					anchor = hitData.target;
					break;
				case ProjectileSource.ENEMY_CENTER_GROUND:
					// Scene center markers are found by path under the move layout root named by
					// FXGlobals.MOVELAYOUTID.
					anchor = GameObject.Find( FXGlobals.MOVELAYOUTID  + "/stage0/enemy_center_ground" );
					break;
				case ProjectileSource.ENEMY_CENTER_AIR:
					anchor = GameObject.Find( FXGlobals.MOVELAYOUTID  + "/stage0/enemy_center_air" );
					break;
				case ProjectileSource.FRIENDLY_CENTER_AIR:
					anchor = GameObject.Find( FXGlobals.MOVELAYOUTID  + "/stage0/friendly_center_air" );
					break;
				case ProjectileSource.FRIENDLY_CENTER_GROUND:
					anchor = GameObject.Find( FXGlobals.MOVELAYOUTID  + "/stage0/friendly_center_ground" );
					break;
			}
			
			// The anchor's local frame turns the track's transform position into the world spawn
			// point.
			spawnPos = anchor.transform.TransformPoint( pTrack.transformInfo.position );
		}
		
		FXProjectileTest.ProjectileInfo info = new FXProjectileTest.ProjectileInfo();
		info.src = spawnPos;
		info.stopOnHit = StopOnHit;
		info.clearPropsOnHit = ClearPropOnHit;
		info.executehitEvent = RunHitEvent;
		info.speed = Speed;
		// target is the offset flight position, while impact carries the bone transform, used
		// together with useImpactOrientation.
		info.target = targetPos;
		info.pType = projectileType;
		info.timeBasedTotalTime = this.timeBasedTotalTime;
		info.hitData = hitData;
		// Stays -1 for projectiles that are not secondary.
		info.secondaryTargetIndex = secondaryIndex;
		info.useImpactOrientation = UseImpactRotation;
		info.impact = impactTransform;
		fxProj.Initialize( info );
	}
}
