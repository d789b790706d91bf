/*
 * Plays a full-screen movie from a prefab and reports to a caller-supplied callback whether the
 * user skipped it. PlayMovie builds the player, and the player's OnReady event runs MovieStart.
 * MovieStart hides the UI and main cameras after a fixed update, recording which ones it turned
 * off. MovieEnd, reached through the OnEnd event or the skip button, destroys the player,
 * re-enables the recorded cameras and invokes the callback. The optional skip button starts
 * hidden; input makes it appear, and it hides again after three seconds without input.
 */
using UnityEngine;
using UI;
using System.Collections;
using System;
using System.Collections.Generic;
using BELNEZA.Keystone.UI;


public class MoviePlayer : MonoBehaviour
{

    static MoviePlayer _instance;
    public static MoviePlayer Instance { get { return _instance; } }


    /// <summary>
    /// A non-null value means a movie is loaded; PlayMovie refuses to start another until MovieEnd
    /// clears it.
    /// </summary>
    MediaPlayerCtrl m;

    Action<bool> callback;

    GameObject _skipObject;
    ButtonBaseController _skipButton;

    float _timeSinceTouch = 0;

    bool skipped = false;

    /// <summary>
    /// Set only when MovieStart itself disabled the camera, so MovieEnd re-enables only cameras
    /// that were on before the movie.
    /// </summary>
    private bool _uiCamOn = false;
    private bool _superCamOn = false;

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
        // Unsubscribes before destroying the group that was instantiated from the prefab, so no
        // further events reach this object.
        if (m != null)
        {
            m.OnReady -= MovieStart;
            m.OnEnd -= MovieEnd;
            Destroy(m.transform.parent.gameObject);
            m = null;
        }

        if (_skipObject != null)
            Destroy(_skipObject);

        if (_uiCamOn && BELNEZA.Keystone.UI.WindowsManager.Instance != null &&
            BELNEZA.Keystone.UI.WindowsManager.Instance.GetUICamera() != null){
            BELNEZA.Keystone.UI.WindowsManager.Instance.GetUICamera().enabled = true;
        }

        if (_superCamOn && SuperCamManager.Instance != null && 
            SuperCamManager.Instance.MainCamera != null && 
            SuperCamManager.Instance.MainCamera.Cam != null){
            SuperCamManager.Instance.MainCamera.Cam.enabled = true;
        }

        Resources.UnloadUnusedAssets ();

        // The callback runs on every MovieEnd call, even when no movie was loaded.
        if(callback != null){
            callback(skipped);
        }

    }

    public void PlayMovie(string movieFile, Action<bool> cb, bool showSkip = false)
    {
        // The flag is cleared before the early return, so it is reset even when a movie is already
        // playing.
        skipped = false;
		
        if (m != null)
        {
            // Already exists. Don't create another.
            return;
        }

        callback = cb;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        GameObject _mPrefab = Resources.Load<GameObject>("MoviePlayerGroup");

        GameObject player = GameObject.Instantiate(_mPrefab) as GameObject;

        m = player.GetComponentInChildren<MediaPlayerCtrl>();

        GameObject root = player.transform.Find("MoviePlayerScreen").gameObject;

        var fitter = root.AddComponent<UnityEngine.UI.AspectRatioFitter>();
        fitter.aspectMode = UnityEngine.UI.AspectRatioFitter.AspectMode.WidthControlsHeight;
        // A 16:9 ratio, with the width driving the height.
        fitter.aspectRatio = 1.777f;

        var can = root.AddComponent<Canvas>();
        can.renderMode = RenderMode.ScreenSpaceCamera;
        can.worldCamera = player.GetComponentInChildren<Camera>();

        var canScaler = root.AddComponent<UnityEngine.UI.CanvasScaler>();
        canScaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
        canScaler.referenceResolution = new Vector2(800, 600);

        root.transform.GetComponent<RectTransform>().localPosition = Vector3.zero;
        root.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        root.transform.localScale = Vector3.one;

        // Replaces the earlier lookup with the component on the screen object itself; the events
        // below are attached to this one.
        m = root.GetComponent<MediaPlayerCtrl>();
        m.Load(movieFile);
        m.OnReady += MovieStart;
        m.OnEnd += MovieEnd;

        if (showSkip)
        {
            _skipObject = UIManager.LoadPrefab("UI/Widgets/ButtonMovieSkip", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            if (_skipObject != null)
            {
                _skipButton = _skipObject.GetComponentInChildren<ButtonBaseController>();
                    
                if (_skipButton != null)
                {
                    _skipButton.gameObject.SetActive(false); //Will be opened after a timeframe

                    _skipButton.Button.onClick.AddListener(()=>MovieSkipEnd());
                }

                this.StartCoroutine(this.SkipButtonRoutine());
            }
        }
        
    }

    public void MovieSkipEnd(){
        skipped = true;

        MovieEnd ();
    }

    public void MovieStart()
    {
        StartCoroutine (_movieStart ());
    }

    public IEnumerator _movieStart()
    {
        yield return new WaitForFixedUpdate();

        if (BELNEZA.Keystone.UI.WindowsManager.Instance != null &&
            BELNEZA.Keystone.UI.WindowsManager.Instance.GetUICamera() != null &&
           BELNEZA.Keystone.UI.WindowsManager.Instance.GetUICamera().enabled) {

            _uiCamOn = true;
            BELNEZA.Keystone.UI.WindowsManager.Instance.GetUICamera().enabled = false;
        }

        if (SuperCamManager.Instance != null && 
            SuperCamManager.Instance.MainCamera != null && 
            SuperCamManager.Instance.MainCamera.Cam != null && 
            SuperCamManager.Instance.MainCamera.Cam.enabled) {

            _superCamOn = true;
            SuperCamManager.Instance.MainCamera.Cam.enabled = false;
        }

        if (m != null){
            m.Play ();
        }


    }

    IEnumerator SkipButtonRoutine()
    {
        // Unity's overloaded null check treats a destroyed button as null, so the loop ends once
        // MovieEnd destroys the skip widget.
        while (_skipButton != null)
        {
            // Any touch, a left-click press or an Escape release restarts the hide timer and shows
            // the button if it is hidden.
            if (Input.touchCount > 0 || Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape))
            {
                _timeSinceTouch = 0;

                if (!_skipButton.gameObject.activeSelf)
                {
                    this.StartCoroutine(this.ShowSkipButton());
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

        // Counts up until three seconds pass without input. Example: a touch at t=0 and another at
        // t=2 reset the count, so the button hides at about t=5.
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
