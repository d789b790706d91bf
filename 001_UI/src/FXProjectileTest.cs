/*
 * Drives one projectile effect from a source point to a target. Initialize copies the launch data,
 * spawns the flight effect, tells the source Move that a projectile exists, and Refresh then
 * advances it each frame. While in flight, the flight effect slides at a fixed velocity until
 * currentTime reaches totalTime. At that point it stops, the source Move gets a hit event and its
 * projectile count drops, and a hit effect may spawn at the impact point. Once the hit effect
 * finishes, both effects keep updating until done; then the hit entity is unregistered and this
 * object destroys itself.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FXProjectileTest : MonoBehaviour
{
	/// <summary>
	/// Set only after a flight effect with an FXProjectile component exists; Refresh does nothing
	/// until then.
	/// </summary>
	bool isReady = false;
	Vector3 srcPos;
	Vector3 targetPos;
	Vector3 impactPos;
	float currentTime = 0;
	float totalTime = 0;
	
	public GameObject flightPrefab; // projectile
	public GameObject hitPrefab; // impact effect
	public FXBase srcFX;
	
	FXProjectile flightInstance;
	FXProjectile hitInstance;
	
	
	bool shutdownInProgress = false;
	
	float speed = 1.0f;
	Vector3 direction = Vector3.one;
	/// <summary>
	/// Cleared when currentTime reaches totalTime; the hit event and the hit effect spawn happen
	/// only on that transition.
	/// </summary>
	bool inFlight = true;
	
	
	bool stopFlightProjectileOnHit = false;
	bool clearAnyPropsOnHit = false;
	
	bool runHitEvent = true;
	
	/// <summary>
	/// Empty object placed at the impact point and handed to the hit effect as its own target,
	/// named after the struck entity.
	/// </summary>
	GameObject hitEntity;
	public enum ProjectileType
	{
		DISTANCE,
		TIME,
	};
	public ProjectileType
			projectileType;
	
	int secondaryTargetID = -1;
	
	GameObject  targetEntity;
	int targetID;

	public void OnDestroy()
	{
		
		Move move = srcFX as Move;
		
		
		if(flightInstance && Setup.fromMenu)
		{
			Destroy(flightInstance.gameObject);
		}
		else
		{
		}
		
		if(hitInstance && Setup.fromMenu)
		{
			Destroy(hitInstance.gameObject);
			Destroy(hitEntity);
		}
	}
	
	public class ProjectileInfo
	{
		public Vector3 src = Vector3.zero;
		public Vector3 target = Vector3.zero;
		public Transform impact;
		public FXHitData hitData;
		public int secondaryTargetIndex = -1;
		public bool stopOnHit = true;
		public bool clearPropsOnHit = true;
		
		public bool executehitEvent = true;
		
		public ProjectileType
				pType;
		
		public float speed = 1.0f;
	
		public float timeBasedTotalTime = 0;
		public GameObject listener;
		public bool useImpactOrientation = false;
	}
	public void Initialize(ProjectileInfo pInfo)
	{
		srcPos = pInfo.src;
		stopFlightProjectileOnHit = pInfo.stopOnHit;
		clearAnyPropsOnHit = pInfo.clearPropsOnHit;
		runHitEvent = pInfo.executehitEvent;
		
		targetEntity = pInfo.hitData.target;
		targetID = pInfo.hitData.HitID;
		
		projectileType = pInfo.pType;
		
		
		// A secondary index replaces the primary target with that entry of the secondary list, and
		// is passed on as SecondaryID in the hit event.
		secondaryTargetID = pInfo.secondaryTargetIndex;
		if(secondaryTargetID != -1)
		{
			targetEntity = pInfo.hitData.secondaryTargetList[secondaryTargetID];
		}
		
		Vector3 dir = pInfo.target - pInfo.src;
		if(pInfo.useImpactOrientation)
		{
		   transform.rotation = pInfo.impact.rotation;
		}
		else
		{
			transform.rotation = Quaternion.LookRotation(dir);
		}
		
		hitEntity = new GameObject();
		hitEntity.name = "hit_" + targetEntity.name;
		
		targetPos = pInfo.target;
		impactPos = pInfo.impact.position;
		
		speed = pInfo.speed;
		
		// Travel time and per-second velocity come from distance and speed: from (0,0,0) to
		// (0,0,10) at speed 5, totalTime is 2 and direction is (0,0,5).
		totalTime = Vector3.Distance(targetPos, srcPos) / speed;
		direction = (pInfo.target- srcPos)/totalTime;
		
		// TIME mode only swaps the duration; direction stays speed-based, but Refresh moves
		// nothing in this mode, so the effect just waits for the timer.
		if(projectileType == ProjectileType.TIME)
		{
			totalTime = pInfo.timeBasedTotalTime;
		}
		
		GameObject go = null;
		if(flightPrefab == null)
		{
			go = new GameObject();
			go.AddComponent<FXProjectile>();
		}
		else
		{
			go = Instantiate(flightPrefab) as GameObject;
		}
		
		flightInstance = go.GetComponent<FXProjectile>();
		
		
		if(flightInstance != null)
		{
			if(flightPrefab != null)
				flightInstance.name = flightPrefab.name;
			
			if(pInfo.listener != null)
			{
				flightInstance.RegisterListener(pInfo.listener);
			}
			
			currentTime = 0;
			
			flightInstance.SerializeIn(flightInstance.name);
			
			flightInstance.InitializeAssets( 0);
			flightInstance.transform.position = srcPos;
			flightInstance.transform.rotation = transform.rotation;
			flightInstance.SetTarget(flightInstance.gameObject, null);
			
			
			
			
			
			flightInstance.projectileLength = totalTime;
			
			flightInstance.SetFXState(FXBase.FXState.PLAYING);
			isReady = true;
		}
		
		Move movement = srcFX as Move;
		if(movement)
		{
			if(flightInstance)
			{
			movement.ProjectileCreated();
			}
			
		}
		
		// A zero step places this transform at srcPos before the first frame.
		Refresh(0);
	}
	
	public void Refresh(float dt)
	{
		if(isReady)
		{
			
			// With stopOnHit, the flight effect moves only while in flight; without it, the effect
			// keeps drifting along direction after impact and during shutdown.
			if((stopFlightProjectileOnHit == false) || (inFlight && stopFlightProjectileOnHit))
			{
				if(projectileType == ProjectileType.DISTANCE)
				{
					flightInstance.transform.position += direction*dt;
				}
			}
			
			
			if(shutdownInProgress)
			{
				
				hitInstance.UpdateState(dt);
				flightInstance.UpdateState(dt);
				// Only when both effects report finished is the hit entity unregistered and this
				// object destroyed.
				if(hitInstance.HasFinished() && flightInstance.HasFinished())
				{
					FXManager.Instance.UnRegisterHitEntity(hitInstance.gameObject);
					Destroy(gameObject);
					return;
				}
				currentTime += dt;
				return;
			}
			
			if(inFlight)
			{
				// Runs only in DISTANCE mode; in TIME mode this transform stays where Initialize
				// left it.
				if(projectileType == ProjectileType.DISTANCE)
				{
					transform.position = Vector3.Lerp(srcPos, targetPos, currentTime/totalTime);
				}
				if(currentTime >= totalTime)
				{
					if(clearAnyPropsOnHit)
					{
						
						flightInstance.ClearInstances(typeof(FXPropTrack));
					}
					
					flightInstance.Stop();
					inFlight = false;
					// fire hit event
					
					if(srcFX != null && runHitEvent)
					{
						FXHitData hitData = new FXHitData();
						hitData.target = targetEntity;
						hitData.HitID = targetID;
						hitData.SecondaryID = secondaryTargetID;
						if(srcFX != null)
						{
							Move move = srcFX as Move;
							if(move)
								move.FireHitEvent(hitData);
						}
					}
					
					
					if(srcFX != null)
					{
						Move move = srcFX as Move;
						if(move)
						{
						move.ProjectileDestroyed();
						}
					}
					
					if(hitPrefab != null)
					{
						GameObject go = Instantiate(hitPrefab) as GameObject;
						go.name = hitPrefab.name;
						
						go.transform.position = impactPos;
						go.transform.localRotation = flightInstance.transform.localRotation;
						
						
						
						
						hitEntity.transform.position = impactPos;
						hitEntity.transform.localRotation = flightInstance.transform.localRotation;							
						
						hitInstance = go.GetComponent<FXProjectile>();
						
						hitInstance.SerializeIn(go.name);							
						hitInstance.InitializeAssets( 0);
						
						hitInstance.SetTarget(hitEntity, targetEntity);
						
						hitInstance.SetFXState(FXBase.FXState.PLAYING);
						
						FXManager.Instance.RegisterHitEntity(go);
					}
					else
					{
						
					}
					 
				}
			}
			else
			{
				if(hitInstance != null)
				{
					hitInstance.UpdateState(dt);
					if(hitInstance.HasFinished())
					{
						
						shutdownInProgress = true;
					}
					
				}
			}
			
			
			flightInstance.UpdateState(dt);						
			
			currentTime += dt;
		}
	}
	
	
	public void Update()
	{
		if(Application.isPlaying && Setup.fromMenu)
		{
			Refresh(Time.deltaTime);
		}	
	}
}
