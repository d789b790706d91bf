/*
 * Sets up book mode. Init finds the book canvas in the scene, starts the camera and subscribes to
 * its events, plays the camera sequence and then initialises the HUD, which reports readiness
 * through onReady. SetUpLayout parents HUD layouts under the canvas, and OnDestroy undoes the
 * camera setup.
 */
using UnityEngine;
using UI;

public class BookModeController : MonoBehaviour, ISuperCamListener
{
    private Canvas _bookCanvas = null;
    private SuperCamController _superCam = null;

    private BookHudBaseController _hudController = null;
    private BookMode.Config _config = null;

    /// <summary>
    /// Initialize the mode.
    /// </summary>
    /// <param name="controller">Reference to the UI HUD controller.</param>
    /// <param name="config">Mode configuration.</param>
    public void Init(BookHudBaseController controller, BookMode.Config config,System.Action onReady)
    {
        _hudController = controller;
        _config = config;

        GameObject canvasObj = GameObject.Find("Oz_Book_Canvas");
        // Without the canvas, Init stops here before the camera or HUD are set up, so onReady is
        // not called.
        if (canvasObj == null)
        {
            Debug.LogError("No canvas object set up in the scene.");
            return;
        }

        _bookCanvas = canvasObj.GetComponent<Canvas>();

        _superCam = SuperCamManager.InitializeCamera(null, string.Empty, false);
        SuperCamManager.RegisterForEvents(this);

        string camClip = config.CamClip;
        // On 4:3 screens the clip name gets a suffix, so a CamClip of "Intro" plays "Intro_4_3".
        if (BELNEZA.Keystone.UI.WindowsManager.Instance.GetScreenRatio() == BELNEZA.Keystone.UI.ScreenRatio.RATIO_4_3)
        {
            camClip += "_4_3";
        }

        SuperCamManager.PlaySequence(camClip);

        _hudController.Init(this, config, onReady);
    }

    /// <summary>
    /// Sets up a Layout as a child of the book canvas.
    /// </summary>
    /// <param name="layout">Layout to setup in Book.</param>
    public void SetUpLayout(GameObject layout)
    {
        // Passing false keeps the layout's local position, rotation and scale rather than its
        // world ones.
        layout.transform.SetParent(_bookCanvas.transform,false);
    }

    //--------------------------------------
    // ISuperCamListener
    //--------------------------------------
    public void OnSuperCamEvent(SuperCamEventArgs args)
    {
    }

    private void OnDestroy()
    {
        SuperCamManager.UnregisterForEvents(this);
        SuperCamUtility.DestroySuperCam();
    }
}
