using UnityEngine;

/// <summary>
/// Only holds data for a combat spot; Start and Update are empty.
/// </summary>
public class CombatNode : MonoBehaviour {

    public int PrizeID;
    public int Level = 1;
    public float Difficulty = 0.5f;
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
