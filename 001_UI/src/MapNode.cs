using UnityEngine;
using System.Collections.Generic;

public class MapNode : MonoBehaviour {
    
    public enum STATE
    {
        UNINITIALIZED,
        INITIALIZED
    }

	public string Name;
	public MapNode parentNode;
    public int connectionCount;

	public string Type;
    public STATE currState = STATE.UNINITIALIZED;

	public List<MapNode> connections = new List<MapNode>();
	public List<iTweenPath> paths = new List<iTweenPath>();

	public MapNode ()
	{
	
	}

	/// <summary>
	/// MonoBehaviours created with new are not attached to a GameObject; Unity expects AddComponent
	/// instead.
	/// </summary>
	public MapNode(string name, MapNode parent)
	{
		Name = name;
		parentNode = parent;
	}

    /// <summary>
    /// currState is set to INITIALIZED before recursing, so a cycle of connections visits each node once.
    /// </summary>
    public void InitNode()
    {
        if(currState == STATE.UNINITIALIZED)
        {
            currState = STATE.INITIALIZED;
            foreach(MapNode x in connections)
            {
                x.InitNode();
            }
        }
        
    }


	
}
