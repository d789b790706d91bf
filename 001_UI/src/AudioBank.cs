/*
 * Holds an inspector-serialized list pairing string ids with AudioEvent assets. Awake does
 * nothing.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class AudioBank : MonoBehaviour {
	
	[System.Serializable]
	public class AudioBankInfo {
		public AudioEvent audioEvent;
		public string id = string.Empty;
	}
	
	public List<AudioBankInfo> audiobankList = new List<AudioBankInfo>() ;
	
	public void Awake() {
		
	}
}
