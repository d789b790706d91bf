/*
 * Keeps a list of prop transforms whose renderers are switched on or off every frame, in the
 * editor too, to match each entry's propEnable flag. Renderers are looked up lazily and cached in
 * RendererMain. That field is not serialized, so the renderer is fetched again after a reload.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
[ExecuteInEditMode]
public class FXPropController : MonoBehaviour 
{
	[System.Serializable]
	public class FXPropState
	{
		public Transform propTransform;
		public bool propEnable = true;
		
		[System.NonSerialized]
		public Renderer RendererMain = null;

	}
	public List<FXPropState> propList = new List<FXPropState>();
	
	public List<bool> storeState = new List<bool>();
	
	/// <summary>
	/// Re-enables only entries whose renderer has already been cached by Update or StorePropStates.
	/// </summary>
	public void RestorePropStates()
	{
		for(int i = 0; i < propList.Count; i++)
		{
			FXPropState state = propList[i];
			if(state != null)
			{
				if(state.propTransform != null && state.RendererMain != null)
				{
					state.propEnable = true;					
				}
			}
		}
	}
	
	/// <summary>
	/// Records the current enabled flag of each renderer that differs from its desired state;
	/// storeState keeps no entry index, so only its order ties values to props.
	/// </summary>
	void StorePropStates()
	{
		storeState.Clear();
		
		for(int i = 0; i < propList.Count; i++)
		{
			FXPropState state = propList[i];
			if(state != null)
			{			
				if(state.propTransform != null)
				{					
					if(state.RendererMain == null)
					{
						state.RendererMain = state.propTransform.gameObject.GetComponent<Renderer>();	
					}
					
					if(state.RendererMain != null)
					{
						if(state.RendererMain.enabled != state.propEnable)
						{
							storeState.Add(state.RendererMain.enabled);
						}
					}
				}
			}
		}
	}
	
	
	
	void Update()
	{
		for (int i = 0; i < propList.Count; i++)
		{
            FXPropState state = propList[i];
			if(state != null)
			{			
				if(state.propTransform != null)
				{
					
					if(state.RendererMain == null)
					{
						state.RendererMain = state.propTransform.gameObject.GetComponent<Renderer>();	
					}
					
					if(state.RendererMain != null)
					{
						if(state.RendererMain.enabled != state.propEnable)
						{
							state.RendererMain.enabled = state.propEnable;
						}
					}
				}
			}
		}
	}
}
