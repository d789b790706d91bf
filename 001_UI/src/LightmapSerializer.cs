using UnityEngine;

//*****************************************************************************
// Class Lightmap Serializer
// This script will just serialize a GameObject's Meshes lightmap index and 
// lightmap offset, so that then that Object can be instanced and still keep
// the lightmap info from the original Object.
//
//*****************************************************************************

[ExecuteInEditMode]
public class LightmapSerializer : MonoBehaviour 
{
    [SerializeField] public int lightmapIndex;
	/// <summary>
	/// Same layout as Renderer.lightmapScaleOffset: xy is scale, zw is offset.
	/// </summary>
	[SerializeField] public Vector4 lightmapOffset = Vector4.zero;
    
    /// <summary>
    /// With ExecuteInEditMode this also runs in the editor, so instances show the stored lightmap
    /// there too.
    /// </summary>
    public void Start()
    {
        Refresh ();
    }

    /// <summary>
    /// Call again after changing the fields. Without a MeshRenderer this does nothing.
    /// </summary>
    public void Refresh()
    {
        MeshRenderer renderer =  GetComponent<MeshRenderer>() as MeshRenderer;
        if (renderer != null)
        {
            renderer.lightmapIndex = lightmapIndex;
            renderer.lightmapScaleOffset = lightmapOffset;
        }
    }
}
