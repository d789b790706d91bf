/*
 * Tags an instantiated prop with the id that FXPropManager files it under.
 */
using UnityEngine;

public class FXProp : MonoBehaviour 
{

	public string propId = string.Empty;
	
	
}
