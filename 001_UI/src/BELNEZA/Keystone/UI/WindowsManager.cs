using System;
using System.Collections.Generic;
using ConstantsManager;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BELNEZA.Keystone.UI
{
    /// <summary>
    /// Owns the main UI (canvas, UI camera, the layers of MainUIController, the popup dimmer, the
    /// fader, the loading view and the throbbers) and the windows opened on it. Setup creates it
    /// once the UI bundle is loaded; the constructor sets Instance.
    /// </summary>
    public class WindowsManager
    {
        private class Window
        {
            public GameObject Object;
            public string Path;
            /// <summary>Opened under the loading view (as a mode switch's callback does): a window of the mode being
            /// loaded, which the unload of the mode being left does not close.</summary>
            public bool ForNextMode;
        }

        private class Throbber
        {
            public GameObject Object;
            public int Count;
        }

        private const string UI_BUNDLE = "ui_bundle/";

        public static WindowsManager Instance { get; private set; }

        private MainUIController _mainUI;
        private Canvas _canvas;
        private Camera _uiCamera;
        private DimmerController _dimmer;
        private FaderController _fader;
        private GameObject _loadingView;
        private GameObject _inputBlocker;
        private bool _loadingThrobber;
        private List<Window> _windows = new List<Window>();
        private Dictionary<string, Throbber> _throbbers = new Dictionary<string, Throbber>();

        /// <summary>
        /// Set by the tutorial while its current step lets the player touch the highlighted
        /// component.
        /// </summary>
        public bool InTutorial { get; private set; }

        public bool BlockingInput
        {
            get { return _inputBlocker != null || _throbbers.ContainsKey(ThrobberConstants.THROBBER_INPUT_BLOCKER_KEY); }
        }

        public int CanvasSortOrder
        {
            get { return _canvas.sortingOrder; }
            set { _canvas.sortingOrder = value; }
        }

        /// <summary>
        /// Instantiates the main UI prefab and finds its canvas, camera, layers and dimmer by the
        /// names the prefab uses; whatever the prefab lacks is built here.
        /// </summary>
        public WindowsManager()
        {
            Instance = this;

            GameObject root = Create(CM.MAIN_UI_PREFAB, null);
            Object.DontDestroyOnLoad(root);

            _mainUI = root.GetComponentInChildren<MainUIController>(true);
            if (_mainUI == null)
            {
                _mainUI = root.AddComponent<MainUIController>();
            }

            _canvas = FindOrCreate<Canvas>(root, CM.UI_CANVAS);
            _uiCamera = FindOrCreate<Camera>(root, CM.UI_CAMERA);
            if (_canvas.worldCamera == null)
            {
                _canvas.worldCamera = _uiCamera;
            }

            _mainUI.ScreenLayer = LayerOrCreate(_mainUI.ScreenLayer, "ScreenLayer");
            _mainUI.OverlayLayer = LayerOrCreate(_mainUI.OverlayLayer, "OverlayLayer");
            _mainUI.PopupLayer = LayerOrCreate(_mainUI.PopupLayer, "PopupLayer");
            _mainUI.DialogueLayer = LayerOrCreate(_mainUI.DialogueLayer, "DialogueLayer");
            _mainUI.LoadingLayer = LayerOrCreate(_mainUI.LoadingLayer, "LoadingLayer");
            _mainUI.CriticalLayer = LayerOrCreate(_mainUI.CriticalLayer, "CriticalLayer");

            GameObject dimmer = Utils.FindGameObject(CM.UI_DIMMER, _mainUI.PopupLayer.gameObject, false);
            _dimmer = dimmer != null ? dimmer.GetComponent<DimmerController>() : CreateDimmer();

            _fader = FindOrAdd<FaderController>(Create(CM.FADER_PREFAB, _mainUI.LoadingLayer));
            _fader.Init();
        }

        // ---- windows ----

        /// <summary>
        /// Instantiates the prefab at prefabPath (relative to the UI bundle) on the layer and
        /// returns it; null when the prefab is missing.
        /// </summary>
        public GameObject OpenWindow(string prefabPath, UILayer layer = UILayer.POPUP)
        {
            GameObject prefab = LoadPrefab(prefabPath);
            if (prefab == null)
            {
                UnityEngine.Debug.LogError("WindowsManager: window '" + prefabPath + "' not found.");
                return null;
            }

            return ShowWindow(prefabPath, Object.Instantiate(prefab), layer);
        }

        /// <summary>
        /// Loads the prefab over a frame, then opens it as OpenWindow does and hands it (or null)
        /// to onOpened.
        /// </summary>
        public void OpenWindowAsync(string prefabPath, Action<GameObject> onOpened, UILayer layer = UILayer.POPUP)
        {
            AssetManager.Instance.LoadAsset(UI_BUNDLE + prefabPath + ".prefab", delegate(Object asset)
            {
                GameObject prefab = asset as GameObject;
                GameObject window = prefab != null ? ShowWindow(prefabPath, Object.Instantiate(prefab), layer) : null;
                if (onOpened != null)
                {
                    onOpened(window);
                }
            });
        }

        public bool IsWindowOpen(string prefabPath)
        {
            for (int i = 0; i < _windows.Count; i++)
            {
                if (_windows[i].Object != null && _windows[i].Path == prefabPath)
                {
                    return true;
                }
            }

            return false;
        }

        public void AddToCanvas(GameObject window, UILayer layer)
        {
            _mainUI.AddToLayer(window, layer);
        }

        public int ActiveWindows(UILayer layer)
        {
            return _mainUI.GetWindowCount(layer);
        }

        /// <summary>
        /// Closes every window on the layer (a WindowController through its Close) and destroys the
        /// other objects added to it, leaving the manager's own dimmer, fader, loading view and
        /// throbbers in place, and the windows opened under the loading view (the next mode's).
        /// </summary>
        public void CloseAllWindows(UILayer layer)
        {
            Transform parent = LayerTransform(layer);
            if (parent == null)
            {
                return;
            }

            List<GameObject> children = new List<GameObject>();
            for (int i = 0; i < parent.childCount; i++)
            {
                children.Add(parent.GetChild(i).gameObject);
            }

            for (int i = 0; i < children.Count; i++)
            {
                Window entry = FindWindow(children[i]);
                if (IsOwnObject(children[i]) || (entry != null && entry.ForNextMode))
                {
                    continue;
                }

                WindowController window = children[i].GetComponent<WindowController>();
                if (window != null)
                {
                    window.Close();
                }
                else
                {
                    CloseWindow(children[i]);
                }
            }
        }

        public void ForceToggleLayers(bool toggle, UILayer ignoreLayer = UILayer.NONE)
        {
            _mainUI.ForceToggleLayers(toggle, ignoreLayer);
        }

        internal void TrackWindow(GameObject window, string prefabPath)
        {
            Window entry = FindWindow(window);
            if (entry == null)
            {
                entry = new Window { Object = window };
                _windows.Add(entry);
            }

            if (prefabPath != null)
            {
                entry.Path = prefabPath;
            }
        }

        internal void ForgetWindow(GameObject window)
        {
            _windows.RemoveAll(w => w.Object == null || w.Object == window);
            UpdateDimmer();
        }

        internal void CloseWindow(GameObject window)
        {
            ForgetWindow(window);
            // Off at once (OnDisable runs now): a closed window no longer takes events, e.g. the
            // rest of the broadcast that closed it.
            window.SetActive(false);
            Object.Destroy(window);
        }

        internal bool IsTopMostWindow(WindowController window)
        {
            return TopWindow(UILayer.NONE) == window.gameObject;
        }

        /// <summary>
        /// The dimmer shows while a popup is open, drawn just under the top popup.
        /// </summary>
        internal void UpdateDimmer()
        {
            if (_dimmer == null)
            {
                return;
            }

            GameObject top = TopWindow(UILayer.POPUP);
            _dimmer.EnableDimmer(top != null);
            if (top != null)
            {
                _dimmer.SetAsLastSibling();
                top.transform.SetAsLastSibling();
            }
        }

        private GameObject ShowWindow(string prefabPath, GameObject window, UILayer layer)
        {
            AddToCanvas(window, layer);
            TrackWindow(window, prefabPath);
            FindWindow(window).ForNextMode = _loadingView != null;
            UpdateDimmer();
            return window;
        }

        private Window FindWindow(GameObject window)
        {
            for (int i = 0; i < _windows.Count; i++)
            {
                if (_windows[i].Object == window)
                {
                    return _windows[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The visible window on the front-most layer, the last opened there; only windows on the
        /// given layer unless it is NONE.
        /// </summary>
        private GameObject TopWindow(UILayer only)
        {
            GameObject top = null;
            UILayer topLayer = UILayer.NONE;
            for (int i = 0; i < _windows.Count; i++)
            {
                GameObject window = _windows[i].Object;
                if (window == null || !window.activeInHierarchy)
                {
                    continue;
                }

                UILayer layer = LayerOf(window.transform);
                if ((only == UILayer.NONE || layer == only) && (top == null || layer >= topLayer))
                {
                    top = window;
                    topLayer = layer;
                }
            }

            return top;
        }

        private UILayer LayerOf(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                for (UILayer layer = UILayer.SCREEN; layer <= UILayer.CRITICAL; layer++)
                {
                    if (t == LayerTransform(layer))
                    {
                        return layer;
                    }
                }
            }

            return UILayer.NONE;
        }

        private Transform LayerTransform(UILayer layer)
        {
            switch (layer)
            {
                case UILayer.SCREEN:
                    return _mainUI.ScreenLayer;
                case UILayer.OVERLAY:
                    return _mainUI.OverlayLayer;
                case UILayer.POPUP:
                    return _mainUI.PopupLayer;
                case UILayer.DIALOGUE:
                    return _mainUI.DialogueLayer;
                case UILayer.LOADING:
                    return _mainUI.LoadingLayer;
                case UILayer.CRITICAL:
                    return _mainUI.CriticalLayer;
                default:
                    return null;
            }
        }

        private bool IsOwnObject(GameObject go)
        {
            if ((_dimmer != null && (go == _dimmer.gameObject || go == _dimmer.DimmerObject))
                || go == _fader.gameObject || go == _loadingView || go == _inputBlocker)
            {
                return true;
            }

            foreach (Throbber throbber in _throbbers.Values)
            {
                if (go == throbber.Object)
                {
                    return true;
                }
            }

            return false;
        }

        // ---- loading view, fades, throbbers, input ----

        /// <summary>
        /// Fades to black, then shows the loading view (loadingViewPrefab, or the default one) and
        /// calls onFadedOut. With showThrobber a blocking throbber stays above it until
        /// FadeInFromLoadingView.
        /// </summary>
        public void FadeOutToLoadingView(Action onFadedOut = null, string loadingViewPrefab = null, bool showThrobber = false)
        {
            if (showThrobber && !_loadingThrobber)
            {
                _loadingThrobber = true;
                ShowThrobber(ThrobberConstants.DEFAULT_THROBBER_KEY, true);
            }

            _fader.FadeOut(showThrobber, delegate
            {
                if (_loadingView == null)
                {
                    _loadingView = Create(loadingViewPrefab ?? CM.DEFAULT_LOADING_PREFAB, _mainUI.LoadingLayer);
                    SetLoadingText(null);
                }

                // The view sits above the black fader, the loading throbber above the view.
                _loadingView.transform.SetAsLastSibling();
                Throbber throbber;
                if (_loadingThrobber && _throbbers.TryGetValue(ThrobberConstants.DEFAULT_THROBBER_KEY, out throbber))
                {
                    throbber.Object.transform.SetAsLastSibling();
                }

                if (onFadedOut != null)
                {
                    onFadedOut();
                }
            });
        }

        /// <summary>
        /// Removes the loading view and its throbber and fades back in; onFadedIn runs when the
        /// fade is over (at once when nothing was faded out).
        /// </summary>
        public void FadeInFromLoadingView(Action onFadedIn = null)
        {
            if (_loadingView != null)
            {
                Object.Destroy(_loadingView);
                _loadingView = null;
            }
            _windows.ForEach(w => w.ForNextMode = false);

            if (_loadingThrobber)
            {
                _loadingThrobber = false;
                HideThrobber(ThrobberConstants.DEFAULT_THROBBER_KEY, true);
            }

            if (!_fader.gameObject.activeSelf)
            {
                if (onFadedIn != null)
                {
                    onFadedIn();
                }

                return;
            }

            _fader.FadeIn(delegate(bool faded)
            {
                if (onFadedIn != null)
                {
                    onFadedIn();
                }
            });
        }

        public bool Fading()
        {
            return _fader.Fading;
        }

        /// <summary>
        /// Shows the localized tip on the loading view (null hides it).
        /// </summary>
        public void SetLoadingText(string locId)
        {
            if (_loadingView == null)
            {
                return;
            }

            LoadingScreenProtipController protip = _loadingView.GetComponentInChildren<LoadingScreenProtipController>(true);
            if (protip != null)
            {
                protip.SetProTip(locId);
            }
        }

        /// <summary>
        /// Shows the throbber of that id (ThrobberConstants) on the loading layer. Calls are
        /// counted per id: it stays until HideThrobber was called as often. blockInput also counts
        /// on the shared input blocker under the throbbers.
        /// </summary>
        public static void ShowThrobber(string id = ThrobberConstants.DEFAULT_THROBBER_KEY, bool blockInput = true)
        {
            if (Instance == null)
            {
                return;
            }

            if (blockInput)
            {
                Instance.AddThrobber(ThrobberConstants.THROBBER_INPUT_BLOCKER_KEY);
            }

            Instance.AddThrobber(id);
        }

        /// <summary>
        /// Undoes one ShowThrobber with the same arguments.
        /// </summary>
        public static void HideThrobber(string id = ThrobberConstants.DEFAULT_THROBBER_KEY, bool blockInput = true)
        {
            if (Instance == null)
            {
                return;
            }

            Instance.RemoveThrobber(id);
            if (blockInput)
            {
                Instance.RemoveThrobber(ThrobberConstants.THROBBER_INPUT_BLOCKER_KEY);
            }
        }

        private void AddThrobber(string id)
        {
            Throbber throbber;
            if (!_throbbers.TryGetValue(id, out throbber))
            {
                throbber = new Throbber { Object = Create(ThrobberPrefab(id), _mainUI.LoadingLayer) };
                _throbbers.Add(id, throbber);
            }

            throbber.Count++;
        }

        private void RemoveThrobber(string id)
        {
            Throbber throbber;
            if (_throbbers.TryGetValue(id, out throbber) && --throbber.Count <= 0)
            {
                _throbbers.Remove(id);
                Object.Destroy(throbber.Object);
            }
        }

        private static string ThrobberPrefab(string id)
        {
            switch (id)
            {
                case ThrobberConstants.THROBBER_INPUT_BLOCKER_KEY:
                    return CM.THROBBER_INPUT_BLOCKER_PREFAB;
                case ThrobberConstants.INVISIBLE_THROBBER_KEY:
                    return CM.INVISIBLE_THROBBER_PREFAB;
                case ThrobberConstants.SERVER_THROBBER_KEY:
                    return CM.CONNECTION_CORNER_THROBBER_PREFAB;
                case ThrobberConstants.HEARTBEAT_THROBBER_KEY:
                    return CM.CORNER_THROBBER_PREFAB;
                case ThrobberConstants.PVP_WAITING_THROBBER_KEY:
                    return CM.PVP_WAITING_THROBBER_PREFAB;
                case ThrobberConstants.PVP_RECONNECT_THROBBER_KEY:
                    return CM.PVP_RECONNECT_THROBBER_PREFAB;
                case ThrobberConstants.PVP_OPP_LEFT_THROBBER_KEY:
                    return CM.PVP_OPP_LEFT_THROBBER_PREFAB;
                case ThrobberConstants.PVP_OPP_ENTERED_THROBBER_KEY:
                    return CM.PVP_OPP_ENTERED_THROBBER_PREFAB;
                default:
                    return CM.CENTER_THROBBER_PREFAB;
            }
        }

        /// <summary>
        /// Puts up (or takes down) a full-screen blocker on the loading layer; alerts on the
        /// critical layer stay usable.
        /// </summary>
        public void ToggleInputBlock(bool block)
        {
            if (block && _inputBlocker == null)
            {
                _inputBlocker = Create(CM.INPUT_BLOCKER_PREFAB, _mainUI.LoadingLayer);
            }
            else if (!block && _inputBlocker != null)
            {
                Object.Destroy(_inputBlocker);
                _inputBlocker = null;
            }
        }

        public void TriggerTutorial(bool inTutorial)
        {
            InTutorial = inTutorial;
        }

        // ---- camera and screen ----

        public Camera GetUICamera()
        {
            return _uiCamera;
        }

        /// <summary>
        /// 16:9 from a width/height ratio of 1.7 (1920x1080 is 1.78), else 4:3, as AdjustCanvasScaler.
        /// </summary>
        public ScreenRatio GetScreenRatio()
        {
            return Screen.width >= 1.7f * Screen.height ? ScreenRatio.RATIO_16_9 : ScreenRatio.RATIO_4_3;
        }

        /// <summary>
        /// Distance from the UI camera to the canvas plane along its view.
        /// </summary>
        public float GetPlaneDistance()
        {
            return _uiCamera.transform.InverseTransformPoint(_canvas.transform.position).z;
        }

        /// <summary>
        /// Screen pixels per canvas unit (the canvas is sized to the screen divided by it).
        /// </summary>
        public float GetScaleFactor()
        {
            RectTransform canvasRect = _canvas.transform as RectTransform;
            float width = canvasRect != null ? canvasRect.rect.width : 0f;
            return width > 0f ? _canvas.pixelRect.width / width : 1f;
        }

        /// <summary>
        /// World units per canvas unit.
        /// </summary>
        public float GetCamUnit()
        {
            return _canvas.transform.lossyScale.x;
        }

        public Vector3 ScreenToUIPoint(Vector3 screenPoint)
        {
            screenPoint.z = GetPlaneDistance();
            return _uiCamera.ScreenToWorldPoint(screenPoint);
        }

        /// <summary>
        /// Where a point of the battle scene, seen by the scene camera, lies on the UI canvas.
        /// </summary>
        public Vector3 SuperCamToUICam(Vector3 worldPoint)
        {
            Camera sceneCamera = Camera.main;
            return sceneCamera != null ? ScreenToUIPoint(sceneCamera.WorldToScreenPoint(worldPoint)) : worldPoint;
        }

        // ---- building ----

        private static GameObject LoadPrefab(string prefabPath)
        {
            return AssetManager.Instance.LoadAsset(UI_BUNDLE + prefabPath + ".prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;
        }

        /// <summary>
        /// An instance of a UI part the manager needs, on parent (last child); an empty object of
        /// that name when the prefab is missing.
        /// </summary>
        private static GameObject Create(string prefabPath, Transform parent)
        {
            GameObject prefab = LoadPrefab(prefabPath);
            GameObject go = prefab != null ? Object.Instantiate(prefab) : new GameObject(prefabPath, typeof(RectTransform));
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }

            return go;
        }

        private static T FindOrAdd<T>(GameObject go) where T : Component
        {
            T component = go.GetComponent<T>();
            return component != null ? component : go.AddComponent<T>();
        }

        private static T FindOrCreate<T>(GameObject root, string name) where T : Component
        {
            GameObject go = Utils.FindGameObject(name, root, false);
            if (go == null)
            {
                go = new GameObject(name, typeof(RectTransform));
                go.transform.SetParent(root.transform, false);
            }

            return FindOrAdd<T>(go);
        }

        private Transform LayerOrCreate(Transform layer, string name)
        {
            if (layer != null)
            {
                return layer;
            }

            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(_canvas.transform, false);
            return go.transform;
        }

        /// <summary>
        /// A half-black full-screen image in the popup layer, hidden until a popup opens.
        /// </summary>
        private DimmerController CreateDimmer()
        {
            GameObject go = new GameObject(CM.UI_DIMMER, typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(_mainUI.PopupLayer, false);

            DimmerController dimmer = go.AddComponent<DimmerController>();
            dimmer.DimmerObject = go;
            dimmer.DimmerImage = go.AddComponent<Image>();
            dimmer.DimmerImage.color = new Color(0f, 0f, 0f, 0.5f);
            // Activating runs the dimmer's Awake, which hides it.
            go.SetActive(true);
            return dimmer;
        }
    }
}
