/*
 * Spawns a prop taken from the target entity's FXPropController. The entry at propIndex supplies a
 * transform, and that object or its nearest ancestor tagged "prop" is registered with the prop
 * manager under propId. The result is positioned from the track's FXTransform info, activated, and
 * has its material override mixer disabled. Any missing piece ends the event without spawning.
 */
using UnityEngine;

[System.Serializable]
[FXEvent( typeof( FXPropTrack ))]
public class FXSpawnPropFromControllerEvent : FXEvent
{
	public int propIndex;
	
	public string propId = string.Empty;
	public const string PROP_TAG = "prop"; 
	
	public FXSpawnPropFromControllerEvent()
	{
		
	}
	
	public override void StartEvent ()
	{
		FXPropController propController = parentTrack.parentContainer.targetEntity.GetComponent<FXPropController>();
		
		if( propController != null )
		{
			if( propController.propList.Count > 0 && propIndex < propController.propList.Count )
			{
				GameObject propRoot = propController.propList[propIndex].propTransform.gameObject;
				
				if( propRoot == null )
				{
					return;
				}
				
				GameObject prop = FindFirstWithTag( PROP_TAG, propRoot );
				
				if( prop == null )
				{
					return;
				}
				
				GameObject projectileInstance = FXPropManager.Instance.RegisterProp( prop, propId );
				
				if( projectileInstance == null )
				{
					return;
				}
				
				FXTransform projectileTransform = projectileInstance.GetComponent<FXTransform>();
				
				// An FXTransform is added when the registered instance lacks one, so Initialize
				// always has a component to act on.
				if( projectileTransform == null )
				{
					projectileTransform = projectileInstance.AddComponent<FXTransform>();
				}
				
				projectileTransform.Initialize( parentTrack.PrefabInstance.GetComponent<FXTransform>().transformInfo );
				projectileInstance.SetActive( true );
				
				MaterialOverrideMixer mixer = projectileInstance.GetComponentInChildren<MaterialOverrideMixer>();
				
				if( mixer != null )
					mixer.enabled = false;
			}
		}
	}
	
	//Searches up the parent hierarchy
	public GameObject FindFirstWithTag( string tag, GameObject root )
	{
		// The root itself counts first. A tagged grandparent is found after two steps up, and
		// reaching the top of the hierarchy without a match returns null.
		if( root.tag == tag)
		{
			return root;
		}
		
		GameObject currentRoot = root;
		
		while( currentRoot != null && currentRoot.transform.parent != null )
		{
			currentRoot = currentRoot.transform.parent.gameObject;
			
			if( currentRoot.tag == tag )
				return currentRoot;
		}
		
		return null;
	}
}
