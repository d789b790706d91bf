using UnityEngine;

/// <summary>
/// Only holds private fields; nothing sets or reads them.
/// </summary>
public class Message : MonoBehaviour {

    string SUBJECT_ID; // title ID

    string FROM_ID; // NPC

    string HEADER_URI; // assosciated thumbnail for an NPC

    string BODY_TXT; // localization ID

    string REWARDS_URI; // localization ID

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
