using UnityEngine;

/// <summary>
/// Class that calls the abstract function to playback audio for NPCs based on FX tracks.
/// </summary>
[System.Serializable]
public class FXAudioTrack : FXTrack
{
	/// <summary>
	/// Reports that this track has no prefab of its own.
	/// </summary>
	public override bool UsesPrefab()
	{
        return false;
	}
}
