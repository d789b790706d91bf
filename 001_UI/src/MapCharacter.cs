using UnityEngine;

public class MapCharacter : MonoBehaviour {

    Vector3 prevPos;
	// Use this for initialization
	void Start () {
        // prevPos is stored but never read.
        prevPos = gameObject.transform.position;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
