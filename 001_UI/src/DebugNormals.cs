using UnityEngine;

//useful script for visualising normal info of any scene objects at editor time 

//pretty useful for understanding mesh normals and placing plane decals etc
[ExecuteInEditMode]
public class DebugNormals : MonoBehaviour {
	
	public Color col = Color.red;
	
	void Start ()
	{

	}

	void OnGUI()
	{
		if(gameObject.GetComponent<MeshRenderer>() != null)
		{
			Mesh mesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
			for( int i=0; i<mesh.vertices.Length; ++i )
			{
				// TransformDirection ignores scale, so each unit normal draws a ray of about one
				// world unit at any object scale.
				Vector3 normW = transform.TransformDirection( mesh.normals[i] );
				Vector3 vexW = transform.TransformPoint( mesh.vertices[i] );
				// Rays appear in the Scene view, or in the Game view only with Gizmos on.
				Debug.DrawRay( vexW, normW*1.0f, col );
		    } 
		}
	}
}
