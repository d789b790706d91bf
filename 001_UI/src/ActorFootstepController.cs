/*
 * Plays a footstep sound for an actor. Awake picks the audio event once from substrings of the
 * game object's name and falls back to a dirt footstep. Loading and playback both happen only
 * while Setup.fromMenu is set, and playback also needs a BattleManager instance.
 */
using UnityEngine;
using BELNEZA;

[System.Serializable]
public class ActorFootstepController : MonoBehaviour
{
    /// <summary>
    /// Holds the component from the prefab that Awake loads with TEMPORARY storage, and
    /// PlayFootstep reuses it on every call.
    /// </summary>
    AudioEvent ev;

    public void Awake()
    {
        if (Setup.fromMenu)
        {
            // The checks run in order, so a name containing several keys gets the first match;
            // golem and ruggedo share one event.
            if (base.gameObject.name.Contains("wizardbeast"))
            {
                var audioEventWizardbeastFootLoaded = AssetManager.Instance.LoadAsset("audio_bundle/events/general/audioevent_mv_chr_wizardbeast_foot.prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;
                ev = audioEventWizardbeastFootLoaded.GetComponent<AudioEvent>();
            }
            else if (base.gameObject.name.Contains("golem") || base.gameObject.name.Contains("ruggedo"))
            {
                var audioEventFootLoaded = AssetManager.Instance.LoadAsset("audio_bundle/events/general/audioevent_mv_chr_golem_foot.prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;
                ev = audioEventFootLoaded.GetComponent<AudioEvent>();
            }
            else if (base.gameObject.name.Contains("tinman"))
            {
                var audioEventTinmanFootLoaded = AssetManager.Instance.LoadAsset("audio_bundle/events/general/audioevent_mv_chr_tinman_foot.prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;
                ev = audioEventTinmanFootLoaded.GetComponent<AudioEvent>();
            }
            else if (base.gameObject.name.Contains("tiktok"))
            {
                var audioEventTiktokFootLoaded = AssetManager.Instance.LoadAsset("audio_bundle/events/general/audioevent_mv_chr_tiktok_foot.prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;
                ev = audioEventTiktokFootLoaded.GetComponent<AudioEvent>();
            }
            else
            {
                var audioEventDefaultFootLoaded = AssetManager.Instance.LoadAsset("audio_bundle/events/general/audioevent_foot_dirt.prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;
                ev = audioEventDefaultFootLoaded.GetComponent<AudioEvent>();   
            }
        }
    }

    /// <summary>
    /// Sends the event chosen in Awake through AudioManager's UI playback, and returns without
    /// sound whenever no BattleManager exists.
    /// </summary>
    public void PlayFootstep()
    {
        if (Setup.fromMenu)
        {
            if (BattleManager.Instance == null)
                return;

            AudioManager.Instance.PlayUI(ev);
        }        
    }
}
