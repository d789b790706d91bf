/*
 * Sets up the renderer fields from this object's own hierarchy on Awake and on Reset. The master
 * renderer comes from a "Render_Mesh" object under the nearest ActorAnimationControl parent.
 */
using UnityEngine;
using BELNEZA.Keystone;

[ExecuteInEditMode]
public class FXCustomVisibilityTracker : FXVisibilityTracker 
{
	public FXCustomVisibilityTracker()
	{
	}
	
	public void Awake()
	{
    SetupRenderer(this.gameObject);
	}
	
	public void Reset()
	{
    SetupRenderer(this.gameObject);
	}

  private void SetupRenderer(GameObject gameObject)
  {
  	GameObject found_parent = Utils.FindParentWithComponent<ActorAnimationControl>(gameObject);
  	// The fields are set only when both the ancestor and its "Render_Mesh" child are found;
  	// otherwise they keep their earlier values.
  	if(found_parent != null) {
  		GameObject found_master_g = Utils.FindGameObject("Render_Mesh", found_parent, false);
  		if(found_master_g != null) { // needs to have appropriate naming in character prefab
  			masterRenderer = found_master_g.GetComponent<Renderer>();
  			renderer = gameObject.GetComponent<Renderer>();
  			childRenderers = gameObject.GetComponentsInChildren<Renderer>();
  		}
  	}
  }
}
