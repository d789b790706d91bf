/*
 * On start, hands the parent track's prefab instance transform, the layer and includeChildren to
 * the shared SetLayer helper.
 */
using UnityEngine;

[System.Serializable]
[FXEvent( typeof( FXParticleTrack ))]
[FXEvent( typeof( FXTrailEvent ))]
public class FXSetLayerEvent : FXEvent
{
	public int layer;
	public bool includeChildren = true;
	
	public FXSetLayerEvent()
	{
		
	}
	
	public override void StartEvent ()
	{
		if( parentTrack != null && parentTrack.PrefabInstance != null )
		{
			BELNEZA.Keystone.Utils.SetLayer( parentTrack.PrefabInstance.transform, layer, includeChildren );
		}
	}
}
