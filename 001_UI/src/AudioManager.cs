/*
 * Routes game audio through a Unity singleton component. Short one-shot events each get their own
 * temporary emitter object, tracked by instance ID. Music and ambience are handed to persistent
 * jukebox objects by broadcasting messages to them. Awake sets the static instance and calls
 * Initialize, which builds the mixer, ambient and music objects only when Setup.fromMenu is true;
 * most volume, music and ambience calls dereference those objects, so they depend on that setup
 * having run. Audio banks are registered into a case-insensitive lookup that PlayFromAudioBank
 * plays from, and Update cleans up finished emitters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Random = UnityEngine.Random;
using BELNEZA;

public class AudioManager : MonoBehaviour
{
    #region AudioCategory
    //Edit the AudioCategory to change which categories can be played on the AudioEmitter
    public enum AudioType
    {
        /// <summary>
        /// The numeric values index userVolume and audioCategories, so the order must match the
        /// mixer's category array and the five entries of userVolume.
        /// </summary>
        UI = 0,
		AMBIENCE = 1,
		MUSIC = 2,
		SFX = 3,
		AMBIENCEFX = 4
    }
    #endregion

    private List<string> musicAvailable = new List<string>();

    #region PrivateVariables
    private static AudioManager _instance;
    private string currentMusicId = System.String.Empty;
    private string currentAmbienceId = System.String.Empty;

    /// <summary>
    /// Keys are the GetInstanceID of emitter GameObjects created in PlayUI; an entry stays until
    /// Update finds its emitter no longer playing.
    /// </summary>
    private Dictionary<int, AudioEmitter> activeEmitters = new Dictionary<int, AudioEmitter>();
	/// <summary>
	/// Maps an event name to the realtimeSinceStartup of its last throttled request, used by
	/// PlayUI's 0.35 second check.
	/// </summary>
	private Dictionary<string, float> lastPlayedAudio = new Dictionary<string, float>();
    /// <summary>
    /// The OrdinalIgnoreCase comparer means a lookup of "Menu_Click" finds the key "menu_click".
    /// </summary>
    private Dictionary<string, AudioEvent> registeredAudioBanks = new Dictionary<string, AudioEvent>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds one user volume per AudioType, kept apart from the category scalars so that unmuting
    /// can restore it.
    /// </summary>
    private float[] userVolume = new float[] { 1f, 1f, 1f, 1f, 1f };

    /// <summary>
    /// Filled from the AudioMix component in Initialize; it stays null if Initialize returns early
    /// or the mixer prefab lacks that component.
    /// </summary>
    private AudioCategory[] audioCategories;

	private GameObject musicInstance;
	private GameObject ambientInstance;
	private GameObject mixInstance;
	private AudioEmitter uiEmitter;

    public GameObject battleListener;
    private bool lockMusicState = false;
    #endregion

    public GameObject instanceRoot;

    public static AudioManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public Dictionary<string, AudioEvent> AudioBanks {
        get { return registeredAudioBanks; }
    }

    void Awake()
    {
        registeredAudioBanks.Clear();
        // Reuses an existing root found by name or creates one; it is kept across scene loads, and
        // every PlayUI emitter is parented under it.
        instanceRoot = GameObject.Find("AudioInstances");
        if(instanceRoot == null)
        {
            instanceRoot = new GameObject();
            instanceRoot.name = "AudioInstances";
        }

		DontDestroyOnLoad( instanceRoot );

        _instance = this;
        Initialize();
    }

    void Update()
    {
        // Removing an entry invalidates the Keys enumerator, so the loop breaks right after Remove
        // and at most one finished emitter is cleaned per frame; null entries are skipped and left
        // in place.
        foreach(int i in activeEmitters.Keys)
        {
            if(activeEmitters[i] == null)
                continue;

            if(activeEmitters[i].GetIsPlaying() == false)
            {
                Destroy(activeEmitters[i].gameObject);
                activeEmitters.Remove(i);
                break;
            }
        }
    }

    public void EnableLockMusic(bool lockMusic)
    {
        lockMusicState = lockMusic;
    }

    #region Methods

    //check whether an emitter is still playing
    public bool IsAudioEmitterPlaying(int id)
    {
        // Reports whether the ID is still tracked, so it can stay true for a frame or more after
        // playback ends, until Update removes the entry.
        if(activeEmitters.ContainsKey(id) == true)
            return true;
        return false;
    }

    //stop an audio emitter based on its name
    //assumes they're all unique
    public void StopFromName(string s)
    {
        // Matches the GameObject name, which PlayUI sets to the event name, and stops only the
        // first match in enumeration order; the entry is removed later by Update.
        foreach(int i in activeEmitters.Keys)
        {
            if(activeEmitters[i] == null)
                continue;

            AudioEmitter ae = activeEmitters[i];
            if(ae.name.Equals(s))
            {
                activeEmitters[i].Stop();
                break;
            }
        }
    }

    //stop from id
    public void StopFromId(int id)
    {
        if(activeEmitters.ContainsKey(id) == true)
        {
            activeEmitters[id].Stop();
        }
    }

    //get volume from audiocategory
    public float GetVolume(AudioType at)
    {
        return userVolume[(int)at];
    }

    //set the volume for an audio category
    public void SetVolume(AudioType at, float vol)
    {
        // Writes the category scalar directly, so calling this on a muted category makes it
        // audible again.
        userVolume[(int)at] = vol;
        audioCategories[(int)at].SetVolumeScalar(userVolume[(int)at]);
    }

    public void SetDuckMultiplier(AudioType at, float vol, float t)
    {
        audioCategories[(int)at].SetDuckMultiplier(vol, t);
    }

    public void ToggleMute(bool mute)
    {
        // Muting writes 0 to each scalar without touching userVolume, so unmuting restores the
        // last value given to SetVolume.
        for (int i = 0; i < audioCategories.Length; i++)
        {
            if (mute == true)
            {
                audioCategories[i].SetVolumeScalar(0);
            }
            else
            {
                audioCategories[i].SetVolumeScalar(userVolume[i]);
            }
        }
    }

    public void ToggleMute(bool mute, AudioType cat)
    {
        if (mute == true)
        {
            audioCategories[(int)cat].SetVolumeScalar(0);
        }
        else
        {
            audioCategories[(int)cat].SetVolumeScalar(userVolume[(int)cat]);
        }
    }

    #endregion

    #region PrivateMethods

    private void Initialize()
    {
        // When this returns early, musicInstance, ambientInstance, audioCategories and uiEmitter
        // all remain null.
        if (Setup.fromMenu == false)
        {
            return;
        }

        //setup audio mixer.
		GameObject prefab = (GameObject)AssetManager.Instance.LoadAsset("audio_bundle/audio_mix.prefab", AssetManager.AssetStorage.PERMANENT);
        if(prefab != null)
        {
            mixInstance = (GameObject)Instantiate((GameObject)prefab);
            mixInstance.name = "Audio_Mix";
            DontDestroyOnLoad( mixInstance );

            AudioMix mixer = mixInstance.GetComponent<AudioMix>();
            if(mixer != null)
            {
                audioCategories = mixer.AudioCategories;
            }
        }

        //setup ambient player
		prefab = (GameObject)AssetManager.Instance.LoadAsset("audio_bundle/audio_ambientplayer.prefab", AssetManager.AssetStorage.PERMANENT);
        if(prefab != null)
        {
            ambientInstance = (GameObject)Instantiate((GameObject)prefab);
            ambientInstance.name = "Audio_AmbientPlayer";
            DontDestroyOnLoad( ambientInstance );
        }

        //setup music player
		prefab = (GameObject)AssetManager.Instance.LoadAsset("audio_bundle/audio_musicplayer.prefab", AssetManager.AssetStorage.PERMANENT);
        if(prefab != null)
        {
            musicInstance = (GameObject)Instantiate((GameObject)prefab);
            musicInstance.name = "Audio_MusicPlayer";
            DontDestroyOnLoad( musicInstance );
        }


        //new ae

        GameObject emitterUI = new GameObject();
        emitterUI.name = "UI_AudioEmitter";
        uiEmitter = emitterUI.AddComponent<AudioEmitter>();
        uiEmitter.m_PlayMode = AudioEmitter.PlayMode.Breadcrumb;
        DontDestroyOnLoad(emitterUI);
    }

    #endregion

    #region PublicMethods

    public void PlayEmitter(AudioEmitter ae)
    {
		if( ae != null ) {
			ae.Play();
		}
    }

    public void StopMusic()
    {
        // While the lock is set, StopMusic does nothing; ForceStopMusic still clears the current
        // event name.
        if (lockMusicState == true)
            return;

        if (musicInstance != null)
        {
			Messenger.Broadcast (musicInstance, "StopCurrentJukeboxAudio");
        }
    }

    public void ForceStopMusic()
    {
        StopMusic();
        // Clearing the jukebox event's name means PlayMusic's name check no longer matches, so the
        // same id is loaded and played again.
        if (musicInstance != null && musicInstance.GetComponent<AudioJukebox>().m_CurrentAudioEvent != null)
        {
			musicInstance.GetComponent<AudioJukebox>().m_CurrentAudioEvent.name = string.Empty;
        }
    }

    public void StopAmbience()
    {
		if (ambientInstance != null)
		{
			Messenger.Broadcast (ambientInstance, "StopCurrentJukeboxAudio");
		}
    }

    public void ForceStopAmbience()
    {
        StopAmbience();
        if (ambientInstance != null && ambientInstance.GetComponent<AudioJukebox>().m_CurrentAudioEvent != null)
        {
            ambientInstance.GetComponent<AudioJukebox>().m_CurrentAudioEvent.name = string.Empty;
        }
    }

    //returns ID - if its -1, its failed
    public int PlayFromAudioBank(string id)
    {
        // Returns -1 when the key is unregistered or maps to null; otherwise plays through PlayUI
        // with no throttle and no panning.
        if (registeredAudioBanks.ContainsKey(id) == true)
        {
            if (registeredAudioBanks[id] != null)
            {
                return PlayUI(registeredAudioBanks[id]);
            }
        }

        return -1;
    }
	
	public void ClearAudioLastPlayedTime()
	{
		lastPlayedAudio.Clear ();
	}

    public int PlayUI(AudioEvent ev, bool checkTime = false, GameObject panObject = null)
    {
        int returnVal = -1;

        if (ev != null)
        {
            // The timestamp is updated even when a call is rejected. For example, calls at 10.0,
            // 10.2 and 10.4: the first plays, and each later one sees a 0.2 second gap and returns
            // -1. A call at 10.8 sees 0.4 and plays.
            if (checkTime == true)
            {
                if (!lastPlayedAudio.ContainsKey(ev.name))
                {
                    lastPlayedAudio.Add(ev.name, Time.realtimeSinceStartup);
                }
                else
                {
                    float timeSinceLastPlayed = Time.realtimeSinceStartup - lastPlayedAudio[ev.name];
                    lastPlayedAudio[ev.name] = Time.realtimeSinceStartup;

                    if (timeSinceLastPlayed < 0.35f)
                    {
                        return -1;
                    }
                }
            }
            GameObject emitter = new GameObject();
            emitter.name = ev.name;
            // Parenting under instanceRoot keeps the emitter alive across scene loads until Update
            // destroys it.
            emitter.transform.parent = instanceRoot.transform;

            AudioEmitter ae = emitter.AddComponent<AudioEmitter>();

            // Uses Unity's implicit bool conversion, so a destroyed panObject is treated as
            // absent.
            if (panObject)
            {
                ae.usePan = true;
                ae.panObject = panObject;
            }

            ae.Play(ev);

            // The returned instance ID is the handle accepted by StopFromId and
            // IsAudioEmitterPlaying.
            returnVal = emitter.GetInstanceID();
            activeEmitters.Add(returnVal, ae);
        }

        return returnVal;
    }

    public void LoadAudioBank(string id)
    {
        string idLow = id.ToLower();

        GameObject audioBank = AssetManager.Instance.LoadAsset("audio_bundle/audiobanks/audiobank_" + id + ".prefab", AssetManager.AssetStorage.PERMANENT) as GameObject;
        AudioBank bank = audioBank.GetComponent<AudioBank>();
        if (bank != null)
        {
            for (int i = 0; i < bank.audiobankList.Count; i++)
            {
                // The key joins the lowercased bank id and entry id; for example, bank "Menu" with
                // entry "Click" becomes "menu_click". An existing key is kept, so the first
                // registration wins.
                string regId = idLow + "_" + bank.audiobankList[i].id.ToLower();

                if (registeredAudioBanks.ContainsKey(regId) == false)
                {
                    registeredAudioBanks.Add(regId, bank.audiobankList[i].audioEvent);
                }
            }
        }
    }

    public void UnloadAudioBank(string id)
    {
        string idLow = id.ToLower();
        List<string> idsToRemove = new List<string>();

        // Keys are gathered first because removing during enumeration would throw. The match is
        // Contains, not a prefix test, so any key holding idLow + "_" anywhere is removed.
        foreach (string key in registeredAudioBanks.Keys)
        {
            if (key.Contains(idLow + "_"))
            {
                idsToRemove.Add(key);
            }
        }

        for (int i = 0; i < idsToRemove.Count; i++)
        {
            registeredAudioBanks.Remove(idsToRemove[i]);
        }

        AssetManager.Instance.UnloadAsset("audio_bundle/audiobanks/audiobank_" + idLow + ".prefab");
    }

	public void ResumeLastMusicAudio()
	{
		// Skips when no id has been recorded. The track restarts at the default volume of 0, not
		// the last one; currentMusicId is set in the load callback even when the load fails.
		if (!string.IsNullOrEmpty (currentMusicId)) {
			PlayMusic (currentMusicId);
		}
	}

	public void ForceResumeLastMusicAudio()
	{
		// Restores with the volume recorded from the last successful music load, and does not
		// check for an empty id.
		PlayMusic (currentMusicId, _lastMusicVolume);
	}

	/// <summary>
	/// Set from m_VolumeDB whenever a music or ambience event is built; both stay 0 until then.
	/// </summary>
	float _lastMusicVolume = 0F;
    float _lastAmbienceVolume = 0F;
	public void ForceResumeLastAmbienceAudio()
	{
		PlayAmbience (currentAmbienceId, _lastAmbienceVolume);
	}

	public AudioEvent GetMusicAudioEvent()
	{
		return musicInstance.GetComponent<AudioJukebox> ().m_CurrentAudioEvent;
	}

	public void PlayMusic(string id, float volumeoverride = 0F)
	{
        if (lockMusicState == true)
            return;   

		AudioEvent ev = musicInstance.GetComponent<AudioJukebox> ().m_CurrentAudioEvent;
		if( ev != null ) {
			string oldID = musicInstance.GetComponent<AudioJukebox> ().m_CurrentAudioEvent.name;
			// This is a substring test, so id "Battle" also matches a current event named
			// "AudioStream_Bundle/Music/Battle2" and returns without loading.
			if( oldID.Contains( id )) {
				//already playing that track
				return;
			}
		}

        // you can stop all music too
        if (id.Contains("None"))
        {
            Messenger.Broadcast(musicInstance, "StopCurrentJukeboxAudio");
            return;
        }

        bool isDone = false;

        // Loading is callback based, so the switch to the new track happens when the callback
        // runs, not within this call.
        AssetManager.Instance.LoadStreamingAsset("AudioStream_Bundle/Music/" + id, (UnityEngine.Object obj) =>
        {
            currentMusicId = id;

            if (obj == null)
            {
                isDone = true;
                return;
            }

            AudioEvent ae = (obj as GameObject).GetComponent<AudioEvent>();

            if (ae != null)
			{
				GameObject prefab = (GameObject)AssetManager.Instance.LoadAsset("Audio_Bundle/Helper/AudioEvent_Music.prefab", AssetManager.AssetStorage.PERMANENT);
				// ev was captured before the load, so a track whose first clip has the same name
				// as the current one is not restarted.
				if(ae != null && ev != null && ae.m_AudioClips[0].name == ev.m_AudioClips[0].name) {
					isDone = true;
					return;
				}

                GameObject audioEv = Instantiate(prefab) as GameObject;
                DontDestroyOnLoad( audioEv );
                audioEv.name = "AudioStream_Bundle/Music/" + id;
                AudioEvent audioEI = audioEv.GetComponent<AudioEvent>();
                // volumeoverride goes straight into m_VolumeDB, so the default of 0 sets it to 0
                // before RefreshAudioVolume applies it.
                audioEI.m_VolumeDB = volumeoverride;
                audioEI.RefreshAudioVolume();
                audioEI.destroyClipsOnDelete = true;
                // Only the first clip of the loaded event is copied into the helper event, which
                // destroyClipsOnDelete marks for clip cleanup.
                audioEI.m_AudioClips[0] = ae.m_AudioClips[0];
                _lastMusicVolume = audioEI.m_VolumeDB;

                if (audioEI != null)
                {
                    // The new event reaches the music jukebox only through this message, passed by
                    // reference.
                    Messenger<AudioEvent>.Broadcast(musicInstance, "SetAudioJukeboxAudioEvent", ref audioEI);
                }
            }

            isDone = true;
        });
    }
    public void SetupRandomAmbience(string id,float frequency)
    {
        // Loaded as TEMPORARY storage, unlike the PERMANENT helper prefabs.
        GameObject ev = AssetManager.Instance.LoadAsset("audio_bundle/Events/General/"+id, AssetManager.AssetStorage.TEMPORARY) as GameObject;
     
        if (ev)
        {
            
            GameObject emitter = GameObject.Find("AudioAmbience_RandomEmitter");

            // A randomizer is created only when no object with this name exists, so later calls
            // with another id or frequency leave the existing one unchanged.
            if (emitter == null)
            {
                GameObject randomEmit = new GameObject();
                randomEmit.name = "AudioAmbience_RandomEmitter";

                AudioEmitter ae = randomEmit.AddComponent<AudioEmitter>();
                AudioRandomizer randomScr = randomEmit.AddComponent<AudioRandomizer>();
                randomScr.Setup(ev,frequency);
                randomScr.StartTimer();
            }
        }

    }
    public void PlayAmbience(string id, float volumeoverride = 0)
    {
		// Unlike PlayMusic, this ignores the music lock; it uses the same substring check to skip
		// a track that is already playing.
		AudioEvent ev = ambientInstance.GetComponent<AudioJukebox> ().m_CurrentAudioEvent;
		if( ev != null ) {
			string oldID = ambientInstance.GetComponent<AudioJukebox> ().m_CurrentAudioEvent.name;
			if( oldID.Contains( id )) {
				//already playing that track
				return;
			}
		}

        bool isDone = false;

        // you can stop all music too
        if (id.Contains("None"))
        {
            Messenger.Broadcast(ambientInstance, "StopCurrentJukeboxAudio");
            return;
        }

        AssetManager.Instance.LoadStreamingAsset("AudioStream_Bundle/Ambience/" + id, (UnityEngine.Object obj) =>
        {
            currentAmbienceId = id;

            if (obj == null)
            {
                isDone = true;
                return;
            }

            GameObject prefab = (GameObject)AssetManager.Instance.LoadAsset("Audio_Bundle/Helper/AudioEvent_Ambience.prefab", AssetManager.AssetStorage.PERMANENT);
            GameObject audioEv = Instantiate(prefab) as GameObject;
            DontDestroyOnLoad(audioEv);
            audioEv.name = "AudioStream_Bundle/Ambience/" + id;
            AudioEvent audioEI = audioEv.GetComponent<AudioEvent>();
            audioEI.m_VolumeDB = volumeoverride;
            audioEI.RefreshAudioVolume();
            audioEI.destroyClipsOnDelete = true;
            // Here the streamed asset is used directly as an AudioClip, and the cast yields null
            // if the asset is not a clip.
            audioEI.m_AudioClips[0] = obj as AudioClip;
            _lastAmbienceVolume = audioEI.m_VolumeDB;
			if (audioEI != null)
			{
				Messenger<AudioEvent>.Broadcast(ambientInstance, "SetAudioJukeboxAudioEvent",ref audioEI);
			}

            isDone = true;
        });
       
    }

    #endregion
}
