/*
 * Plays a video from StreamingAssets through a prefab loaded from Resources, reached through the
 * static Instance. PlayMovie builds and prepares the player. Once preparation completes, playback
 * starts after a fixed update with the UI and main cameras turned off, and an optional skip button
 * can appear. MovieEnd runs when the clip ends, when the skip button is pressed or when the app
 * resumes; it stops playback, restores the cameras, unloads unused assets and tells the callback
 * whether the user skipped.
 */
using UnityEngine;
using System.Collections;
using System;
using BELNEZA;
using UI;
using BELNEZA.Keystone.UI;

public class MoviePlayeriOS : MonoBehaviour 
{
    private UnityEngine.Video.VideoPlayer m;
    private GameObject groupObject = null;
		
    private bool _showSkip = false;
    private static MoviePlayeriOS _instance;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy.
    /// </summary>
    public static MoviePlayeriOS Instance
    {
        get { return _instance; }
    }
    private Action<bool> callback = null;

    GameObject _skipObject;
    ButtonBaseController _skipButton;
    float _timeSinceTouch;
    bool skipped = false;

    /// <summary>
    /// These record which cameras were enabled when playback began, so that MovieEnd re-enables
    /// only those.
    /// </summary>
    bool _uiCamOn = false;
    bool _superCamOn = false;

    void Awake()
    {
        _instance = this;
    }

    void OnDestroy()
    {
        _instance = null;
    }

    public void MovieEnd()
    {
        if (m != null)
        {
            m.Stop();
            groupObject.SetActive(false);
            // Clearing m lets a later PlayMovie call get past its early return.
            groupObject = null;
            m = null;
        }

        if (_skipObject != null)
        {
            _skipObject.SetActive(false);
        }

        if (_uiCamOn && WindowsManager.Instance != null && WindowsManager.Instance.GetUICamera() != null)
        {
            WindowsManager.Instance.GetUICamera().enabled = true;
        }
        if (_superCamOn && SuperCamManager.Instance != null && SuperCamManager.Instance.MainCamera != null && SuperCamManager.Instance.MainCamera.Cam != null)
        {
            SuperCamManager.Instance.MainCamera.Cam.enabled = true;
        }

        Resources.UnloadUnusedAssets();

        if(callback != null)
        {
            callback(skipped);
        }
    }		
    private void EndReached(UnityEngine.Video.VideoPlayer vp)
    {	
        MovieEnd();
    }		
    public void PlayMovie(string movieFile, Action<bool> cb, bool showSkip = false)
    {
        skipped = false;
        // If a movie is already playing, the call does nothing and the first callback is kept.
        if (m != null)
            return;

        callback = cb;

        _showSkip = showSkip;
        // Stops the device screen from dimming during playback.
        Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;

        // create camera and end movie object
        GameObject prefabGroup = Resources.Load<GameObject>("MoviePlayerGroupiOS");
        groupObject = Instantiate(prefabGroup) as GameObject;
        // The group survives scene loads until MovieEnd deactivates it.
        DontDestroyOnLoad(groupObject);

        // create movie player object
        m = groupObject.GetComponentInChildren<UnityEngine.Video.VideoPlayer>();
        m.aspectRatio = UnityEngine.Video.VideoAspectRatio.FitInside;
        // movieFile is relative to StreamingAssets; for example, "intro.mp4" becomes the
        // StreamingAssets path plus "/intro.mp4".
        m.url = Application.streamingAssetsPath + "/" + movieFile;
        m.controlledAudioTrackCount = 1;
        m.SetTargetAudioSource(0, groupObject.GetComponentInChildren<AudioSource>());
        m.EnableAudioTrack (0, true);
        m.SetDirectAudioVolume (0, 1);

        // Playback does not start here: _playMovie runs on prepareCompleted, and loopPointReached
        // ends the movie.
        m.Prepare();
        m.prepareCompleted += _playMovie;
        m.loopPointReached += EndReached;
    }

    public void OnApplicationPause(bool paused)
    {
        // Coming back from the background ends the movie instead of resuming it.
        if (m != null && !paused)
        {
            MovieEnd();
        }
    }

    void _playMovie(UnityEngine.Video.VideoPlayer vp)
    {		
        StartCoroutine(_movieStart());

        if(_showSkip)
        {
            // The skip button starts hidden, and SkipButtonRoutine shows it on a touch, a click or
            // Escape.
            _skipObject = UIManager.LoadPrefab("UI/Widgets/ButtonMovieSkip", true, true, AssetManager.AssetStorage.TEMPORARY);

            if(_skipObject != null)
            {
                _skipButton = _skipObject.GetComponentInChildren<ButtonBaseController>();

                if(_skipButton != null)
                {
                    _skipButton.gameObject.SetActive(false);
                    _skipButton.Button.onClick.AddListener(MovieSkipEnd);
                }
                StartCoroutine(SkipButtonRoutine());
            }
        }
    }

    public void MovieSkipEnd()
    {
        skipped = true;
        MovieEnd();
    }

    public void MovieStart()
    {
        StartCoroutine(_movieStart());
    }

    public IEnumerator _movieStart()
    {
        // Turning off the cameras and calling Play are delayed by one fixed update.
        yield return new WaitForFixedUpdate();

        if (WindowsManager.Instance != null && WindowsManager.Instance.GetUICamera() != null && WindowsManager.Instance.GetUICamera().enabled)
        {
            _uiCamOn = true;
            WindowsManager.Instance.GetUICamera().enabled = false;
        }
        if (SuperCamManager.Instance != null && SuperCamManager.Instance.MainCamera != null && SuperCamManager.Instance.MainCamera.Cam != null && SuperCamManager.Instance.MainCamera.Cam.enabled)
        {
            _superCamOn = true;
            SuperCamManager.Instance.MainCamera.Cam.enabled = false;
        }

        if (m != null)
        {
            m.Play();
        }
    }

    IEnumerator SkipButtonRoutine()
    {
        while (_skipButton != null)
        {
            // Any of these inputs resets the idle timer. ShowSkipButton is started only while the
            // button is hidden, so only one runs at a time.
            if (Input.touchCount > 0 || Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape))
            {
                _timeSinceTouch = 0;
                if (!_skipButton.gameObject.activeSelf)
                {
                    StartCoroutine(ShowSkipButton());
                }
            }
            yield return null;
        }
    }

    IEnumerator ShowSkipButton()
    {
        if (_skipButton != null && !_skipButton.gameObject.activeSelf)
        {
            _skipButton.gameObject.SetActive(true);
        }
        
        // The button stays visible until 3 seconds pass without input, because each input resets
        // _timeSinceTouch to 0.
        while (_timeSinceTouch < 3)
        {
            _timeSinceTouch += Time.deltaTime;
            yield return null;
        }

        if (_skipButton != null && _skipButton.gameObject.activeSelf)
        {
            _skipButton.gameObject.SetActive(false);
        }
    }
}
