/*
 * Copies a master renderer's enabled flag onto its own renderer and child renderers every frame,
 * in the editor too, whenever a master is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FXVisibilityTracker : MonoBehaviour 
{

	// Used to track Renderer Visibility in Editor

	protected Renderer masterRenderer;
	protected Renderer renderer;
	protected Renderer[] childRenderers;
	
	protected bool isVisible = true;
	
	
	
	
	void Update()
	{
		if(masterRenderer != null )
		{
			if(renderer != null)
			{
				renderer.enabled = masterRenderer.enabled;
			
			}
			for(int i = 0; i < childRenderers.Length; i++)
			{
				childRenderers[i].enabled = masterRenderer.enabled;
			}
				
		}
	}
}
