/*
 * Holds a map's name, start node object and two flags.
 */
using UnityEngine;

[AddComponentMenu("Example Works/MapThis!")]
public class MapThis : MonoBehaviour
{
	public string MapName;

	public GameObject StartNode;

	public bool initialized = false;

	public bool pathVisible = true;
}
