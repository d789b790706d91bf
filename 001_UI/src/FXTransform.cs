/*
 * Positions, orients and scales an effect object every LateUpdate relative to a parent object,
 * using FXTransformInfo settings that can be read from JSON under short keys. Initialize copies
 * the settings and resets the clock. Refresh advances time, normalizes it against timeLength for
 * the animation curves, and calls TransformUpdate. TransformUpdate places the object at a point in
 * the parent's local space and applies axis locks and world-axis overrides. It then builds the
 * rotation from the parent, any camera or target facing, and rotation velocity. Nothing moves
 * until a parentObject is set.
 */
using UnityEngine;
using Newtonsoft.Json;



	[System.Serializable]
	[ExecuteInEditMode]
	public class FXTransform : MonoBehaviour 
	{
		/// <summary>
		/// Gates Refresh and TransformUpdate; set only by Initialize.
		/// </summary>
		protected bool isReady = false;
		public FXTransformInfo transformInfo;
		/// <summary>
		/// False until the first update with a parent, which records initialPosition for the
		/// position locks; Initialize resets it.
		/// </summary>
		protected bool hasInitialized = false;
		protected float currentTime = 0;
		protected float normalizedTime = 0;
		protected float normalizedRotationTime = 0;
		
		float deltaTime = 0;
		float lastTime = 0;
		
		
		protected Vector3 initialPosition = Vector3.zero;
		
		
		
		/// <summary>
		/// Rotation that locked axes are held to; identity unless CheckLock captured the parent's
		/// rotation.
		/// </summary>
		protected Quaternion lockRotation = Quaternion.identity;
		
		public enum TransformTarget
		{
			NONE,
			CAMERAFACING,
			TARGET,
		}
		
		[System.Serializable]
		public class FXTransformInfo
		{
			[JsonProperty(PropertyName = "pos")]
			public Vector3 position = Vector3.zero;
			
			[JsonProperty(PropertyName = "rot")]
			public Vector3 rotation = Vector3.zero;
			
			[JsonProperty(PropertyName = "scale")]
			public Vector3 scale = Vector3.one;
			
			[JsonProperty(PropertyName = "camerafacing_offset")]
			public float camerafacing_offset = 0;
			
			
			[JsonProperty(PropertyName = "use_pos_multiplier")]
			public bool use_position_multiplier = false;
			
			[JsonProperty(PropertyName = "pos_offset")]
			public Vector3 position_offset = Vector3.zero;
			
			[JsonProperty(PropertyName = "pos_multiplier")]
			public AnimationCurve position_multiplier = AnimationCurve.Linear(0, 1, 1, 1);
		
			


			[JsonProperty(PropertyName = "localrvel_multiplier")]
			public AnimationCurve local_rotation_multiplier = AnimationCurve.Linear(0, 1, 1, 1);
			
			[JsonProperty(PropertyName = "rvel_mult")]
			public  AnimationCurve rotation_velocity_multiplier = AnimationCurve.Linear(0, 1, 1, 1);
			
			[JsonProperty(PropertyName = "roffset")]
			public  Vector3 rotation_offset = Vector3.zero;
			
			[JsonProperty(PropertyName = "roffset_multiplier")]
			public AnimationCurve rotation_offset_multiplier = AnimationCurve.Linear(0, 1, 1, 1);
			
			[JsonProperty(PropertyName = "bone")]
			public string attachmentBone = string.Empty;
			
			
			[JsonProperty(PropertyName = "lxp")]
			public bool lockXPosition = false;
			
			[JsonProperty(PropertyName = "lyp")]
			public bool lockYPosition = false;
			
			[JsonProperty(PropertyName = "lzp")]
			public bool lockZPosition = false;
			
			[JsonProperty(PropertyName = "gxp")]
			public bool worldXPosition = false;
			
			[JsonProperty(PropertyName = "gyp")]
			public bool worldYPosition = false;
			
			[JsonProperty(PropertyName = "gzp")]
			public bool worldZPosition = false;
			
			[JsonProperty(PropertyName = "lxr")]
			public bool lockXRotation = false;
			
			[JsonProperty(PropertyName = "lyr")]
			public bool lockYRotation = false;
			
			[JsonProperty(PropertyName = "lyz")]
			public bool lockZRotation = false;
			
			[JsonProperty(PropertyName = "localrvel")]
			public Vector3 local_rotation_velocity;
			
			[JsonProperty(PropertyName = "rvel")]
			public  Vector3 rotation_velocity;
			
			[JsonProperty(PropertyName = "allow_rot_vel")]
			public  bool useRotationVelocity = false;
			
			[JsonProperty(PropertyName = "world")]
			public bool isWorld;
			
			[System.NonSerialized]
			[JsonIgnore]
			public GameObject parentObject = null;
			
			[System.NonSerialized]
			[JsonIgnore]
			public TransformTarget targetEnum = TransformTarget.NONE;
			
			[System.NonSerialized]
			[JsonIgnore]
			public Transform targetTransform = null;
			
			/// <summary>
			/// Effect length in seconds that normalizedTime is measured against; Refresh clamps
			/// currentTime into 0..timeLength.
			/// </summary>
			[System.NonSerialized]
			[JsonIgnore]
			public float timeLength = -1;
			
			
			[System.NonSerialized]
			[JsonIgnore]
			public bool autoScale = false;
			
			[System.NonSerialized]
			[JsonIgnore]
			public float scaleOffset = 0;
			
			
			public FXTransformInfo()
			{
			
			}
			
			public FXTransformInfo(FXTransformInfo src)
			{
				SetInfo(src);
			}
			/// <summary>
			/// Copies only the fields listed here. The world-axis flags, the rotation velocity and
			/// offset settings, the targeting fields, the bone name, timeLength and the scale
			/// options keep their defaults in the copy. AnimationCurve fields are shared by
			/// reference, not cloned.
			/// </summary>
			public void SetInfo(FXTransformInfo src)
			{
				position = src.position;
				rotation = src.rotation;
				scale = src.scale;
				
				use_position_multiplier = src.use_position_multiplier;
				position_offset = src.position_offset;
				camerafacing_offset = src.camerafacing_offset;
				position_multiplier = src.position_multiplier;
				
				
				lockXPosition = src.lockXPosition;
				lockYPosition = src.lockYPosition;
				lockZPosition = src.lockZPosition;
				
				lockXRotation = src.lockXRotation;
				lockYRotation = src.lockYRotation;
				lockZRotation = src.lockZRotation;
				
				
				isWorld = src.isWorld;
				parentObject = src.parentObject;
			}
		}
		
		/// <summary>
		/// Works on a copy built by SetInfo, so later changes to pInfo's value fields do not reach
		/// this object.
		/// </summary>
		public void Initialize(FXTransformInfo pInfo)
		{
			Clear();
			transformInfo = new FXTransformInfo(pInfo);
			isReady = true;
			hasInitialized = false;
		}
		
		
		/// <summary>
		/// Captures the parent's current rotation as the reference for locked rotation axes, or
		/// identity without a parent, then refreshes at once.
		/// </summary>
		public void CheckLock()
		{
			Quaternion lockRot = Quaternion.identity;
			
			if(transformInfo.parentObject)
			{
				lockRot = transformInfo.parentObject.transform.rotation;
			}
			
			lockRotation = lockRot;
			
			Refresh();
		}
		
		public void Clear()
		{	
			currentTime = 0;
			normalizedTime = 0;
			normalizedRotationTime = 0;
			lastTime = deltaTime;
		}
		
		public void LateUpdate()
		{
			Refresh();
		}
		
		public void Refresh()
		{
			
			if(!isReady)
			{
				return;
			}
			
			// Example: with timeLength 2, after 0.5 s normalizedTime is 0.25, the point where
			// every multiplier curve is sampled.
			currentTime += Time.deltaTime;
			currentTime = Mathf.Clamp(currentTime, 0, transformInfo.timeLength);
				
			normalizedTime = currentTime/ transformInfo.timeLength;
			normalizedTime = Mathf.Clamp(normalizedTime, 0, 1.0f);
			
			TransformUpdate();
		}
		
		/// <summary>
		/// Turns the local rotation to local_rotation_velocity times its curve times elapsed time,
		/// in Euler degrees, so (0,90,0) at multiplier 1 gives 180 degrees about Y after 2 s. It
		/// also swings rotation_offset by rotation_velocity and adds the result to localPosition.
		/// Because TransformUpdate resets the position from the parent every frame before this
		/// runs, the offset does not pile up.
		/// </summary>
		protected Quaternion ProcessRotationVelocity(Quaternion locRotation)
		{
			if(transformInfo.useRotationVelocity == false)
			{
				return locRotation;
			}
			
			bool canBeAdded = true;
			if(transformInfo.timeLength < 0 || float.IsNaN(transformInfo.timeLength))
			{
				canBeAdded = false;
			}
			// only apply rotation velocity if we can.
			if(transformInfo.useRotationVelocity || canBeAdded)
			{
				
				
				float vel = transformInfo.local_rotation_multiplier.Evaluate(normalizedTime);
				locRotation *= Quaternion.Euler(transformInfo.local_rotation_velocity * vel *currentTime );
				
				float rotMul = transformInfo.rotation_velocity_multiplier.Evaluate(normalizedTime);
				
				
				float rots = transformInfo.rotation_offset_multiplier.Evaluate(normalizedTime);
				
				Vector3 offsetPos = Quaternion.Euler(transformInfo.rotation_velocity * rotMul * currentTime ) * ( transformInfo.rotation_offset * rots);
				transform.localPosition += offsetPos;
			}
			return locRotation;
		}

	
		public virtual void TransformUpdate()
		{
			
			if(isReady)
			{
				Quaternion parentRotation = Quaternion.identity;
				
				if(transformInfo.parentObject)
				{
					parentRotation = transformInfo.parentObject.transform.rotation;
					
					// Position in the parent's local space, nudged by position_offset scaled by
					// the curve at normalizedTime, then converted to world space.
					Vector3 pos = transformInfo.position;
					if(transformInfo.use_position_multiplier )
					{
						float mul = transformInfo.position_multiplier.Evaluate(normalizedTime);
						
						pos += transformInfo.position_offset * mul;	
					}
					
					transform.position = transformInfo.parentObject.transform.TransformPoint(pos);
					
					
					if(!hasInitialized)
					{
						initialPosition = transform.position;
					}
					hasInitialized = true;
				}
				else
				{
					// do nothing
					return;
				}
				
				
				
				
				
				// Locked axes stay at the first-frame world position, so the effect follows the
				// parent only on its free axes.
				Vector3 pos2 = transform.position;
				if(transformInfo.lockXPosition)
				{
					pos2.x = initialPosition.x;
				}
				if(transformInfo.lockYPosition)
				{
					pos2.y = initialPosition.y;
				}
				if(transformInfo.lockZPosition)
				{
					pos2.z = initialPosition.z;
				}
				
				// Locked rotation axes take the matching Euler angle of lockRotation instead of
				// the parent's.
				Quaternion rotQ = parentRotation;
				Vector3 euler = rotQ.eulerAngles;
				if(transformInfo.lockXRotation)
				{
					euler.x = lockRotation.eulerAngles.x;
				}
				if(transformInfo.lockYRotation)
				{
					euler.y = lockRotation.eulerAngles.y;
				}
				if(transformInfo.lockZRotation)
				{
					euler.z = lockRotation.eulerAngles.z;
				}
				
				parentRotation = Quaternion.Euler(euler);
				
				
				
				// World axes take the raw position value as a world coordinate, overriding any
				// lock on the same axis.
				if(transformInfo.worldXPosition)
				{
					pos2.x = transformInfo.position.x;
				}
				if(transformInfo.worldYPosition)
				{
					pos2.y = transformInfo.position.y;
				}
				if(transformInfo.worldZPosition)
				{
					pos2.z = transformInfo.position.z;
				}
				transform.position = pos2;
				
				
				Quaternion locRotation = Quaternion.Euler(transformInfo.rotation);
				
				Quaternion targetedRotation = Quaternion.identity;
				switch(transformInfo.targetEnum)
				{
					case TransformTarget.NONE:
					break;
					// Needs Camera.main; the object faces the camera and is pushed toward it by
					// camerafacing_offset units.
					case TransformTarget.CAMERAFACING:
					{
						// Camera Facing Code
						Vector3 cameraFacingDirection = Camera.main.transform.position - transform.position;
						targetedRotation = Quaternion.LookRotation(cameraFacingDirection);
						
						transform.localPosition += Vector3.Normalize(cameraFacingDirection) * transformInfo.camerafacing_offset;
					}
					break;
					case TransformTarget.TARGET:
					{
						// Without a target transform, the facing stays identity.
						if(transformInfo.targetTransform != null)
						{
							targetedRotation = Quaternion.LookRotation(transformInfo.targetTransform.position - transform.position);
						}
						
						
					}
					break;
				}
				
				locRotation = ProcessRotationVelocity(locRotation);
				// World mode and TARGET mode drop the parent rotation, so rotation locks only
				// matter in the parented, non-target case.
				if(transformInfo.isWorld || transformInfo.targetEnum == TransformTarget.TARGET)
				{
					transform.rotation = targetedRotation * locRotation;
				}
				else
				{
					transform.rotation = targetedRotation * parentRotation * locRotation;
				}
				transform.localScale = transformInfo.scale;
				
			}
		}
	}
