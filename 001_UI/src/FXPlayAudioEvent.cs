/*
 * Plays a UI audio event prefab when started. It skips an already played one-shot inside an FX
 * container in menu mode, an empty audioId and editor preview. It then builds a bundle path from
 * audioId and, in menu mode, loads the prefab asynchronously and hands its AudioEvent to the
 * AudioManager.
 */
using UnityEngine;
[System.Serializable]
[FXEvent( typeof( FXAudioTrack ))]
public class FXPlayAudioEvent : FXEvent
{
	public string audioId = string.Empty;
	public bool OneShot = true;
	public bool CheckLastPlayed = true;
	
	public FXPlayAudioEvent()
	{
	}
	
	public override void StartEvent ()
	{
		//Checks if this event belomgs to an *FX that has already played, so if its a oneShot sound, doesnt fire off when scrubbing
		if( hasPlayedEvent && OneShot && Setup.fromMenu && parentTrack != null && parentTrack.parentContainer != null && parentTrack.parentContainer.GetType() == typeof( FX ) )
		{
			return;
		}
		
		if( parentTrack != null && parentTrack.parentContainer != null )
		{
		if(string.IsNullOrEmpty(audioId))
			{
				return;
			}
			
			//Safegaurd against preview mode
			if(!Application.isPlaying)
			{
				
				return;
			}
			
			string path = "General";
			
			// A match must come after the first character. For example, "btn_ui_click" uses the UI
			// folder, while a name starting with "_ui_" stays in General.
			if( audioId.IndexOf( "_ui_" , System.StringComparison.OrdinalIgnoreCase )  > 0 )
			{
				path = "UI";
			}	
			
			if(Setup.fromMenu)
			{
				BELNEZA.AssetManager.Instance.LoadAsset(("Audio_Bundle/Events/" + path + "/" + audioId + ".prefab"), (UnityEngine.Object obj) => {
					GameObject source = obj as GameObject;
					if (source != null) {
						AudioEvent audioEvent = source.GetComponent<AudioEvent>();						
						
						// Inside a battle the container's game object is passed with the sound;
						// otherwise null is passed.
						if(BattleManager.Instance != null)
						{
							AudioManager.Instance.PlayUI( audioEvent, CheckLastPlayed, parentTrack.parentContainer.gameObject );
						}
						else
						{
							AudioManager.Instance.PlayUI( audioEvent, CheckLastPlayed, null );
						}
					}
					
				}, BELNEZA.AssetManager.AssetStorage.TEMPORARY, false);
				
			}
		}
	}
}
