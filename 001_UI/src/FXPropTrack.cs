using UnityEngine;

/// <summary>
/// This track performs a prop emission for the length of the track. Emissions are controlled with props with 
/// a material editor the location of 'Props' directory in a character prefab, which is found via FXPropController
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXPropTrack : FXTrack
{
    public bool restorePropsOnCleanup = false;

    public override void Initialize()
    {
        // A missing PrefabInstance skips the layer setup and the deactivation.
        base.Initialize();

        //Update all children
		if (PrefabInstance) {            
			//It's a valid prefab so set all the layers
			Renderer[] rens = PrefabInstance.GetComponentsInChildren<Renderer>(true);
			// Includes inactive renderers, so hidden children also end up on the Character layer.
			foreach (Renderer ren in rens) {
				ren.gameObject.layer = LayerMask.NameToLayer("Character");			            
			}

            //Turn off this prop
            PrefabInstance.SetActive(false);
		}
    }

    public override void ClearPrefab()
    {
        // Props are restored before the base cleanup runs; a missing target or controller silently
        // skips the restore.
        if(restorePropsOnCleanup)
        {
            if(this.parentContainer != null && this.parentContainer.targetEntity != null)
            {
                var propController = this.parentContainer.targetEntity.GetComponent<FXPropController>();

                if(propController != null)
                {
                    propController.RestorePropStates();
                }
            }
        }

        base.ClearPrefab();
    }
}
