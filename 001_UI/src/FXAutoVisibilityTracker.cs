/*
 * Fills the renderer fields of the visibility tracker. The master renderer is taken from a
 * "Render_Mesh" object under the nearest parent that holds ActorAnimationControl, or from this
 * object when no such child exists.
 */
using UnityEngine;
using BELNEZA.Keystone;

[ExecuteInEditMode]
public class FXAutoVisibilityTracker : FXVisibilityTracker 
{
	public FXAutoVisibilityTracker()
	{
	}
	
	public void SetupRenderer(GameObject parent)
	{
		// With a null parent, this object's own renderer also serves as the master. When a parent
		// is given but no ActorAnimationControl ancestor is found, no field is set.
		if(parent != null) {
			GameObject found_parent = Utils.FindParentWithComponent<ActorAnimationControl>(parent);
			if(found_parent != null) {
				GameObject found_master_g = Utils.FindGameObject("Render_Mesh", found_parent, false);
				if(found_master_g != null) { // needs to have appropriate naming in character prefab
					masterRenderer = found_master_g.GetComponent<Renderer>();
				}
				else {
					masterRenderer = this.gameObject.GetComponent<Renderer>();
				}			
				
				renderer = this.gameObject.GetComponent<Renderer>();		
				childRenderers = this.gameObject.GetComponentsInChildren<Renderer>();
			}
		}
		else {
			masterRenderer = this.GetComponent<Renderer>();		
			renderer = this.GetComponent<Renderer>();		
			childRenderers = this.GetComponentsInChildren<Renderer>();			
		}		
	}
}
