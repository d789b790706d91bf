/*
 * Drives the boot screen. On Awake it finds and hides its popups and progress bars. It then either
 * mounts expansion data straight away or fades the canvas in and walks the player through a
 * storage-permission flow before mounting. currentFlow is the shared state: UpdatePermissionFlow
 * shows or requests what the current step needs, and OnPermissionResult, subscribed to
 * PermissionGranter, advances or rewinds it. The WifiOk preference records that the permission was
 * requested, so later launches skip the flow. Download code reports progress through the Update*
 * methods, and two Korean terms checkboxes gate acceptance of the terms.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using BELNEZA.Keystone;

/// <summary>
/// manage progress bars, download information, clear, etc
/// </summary>
public class BootScript : MonoBehaviour
{
	/// <summary>
	/// UpdatePermissionFlow(true) advances with ++, so the declared order of these members is the
	/// order of the flow.
	/// </summary>
	public enum PermissionFlow
	{
		INFO,
		STORAGE_PERMISSION,
		SHOW_WIFI
	}

	/// <summary>
	/// PlayerPrefs key set to 1 once the storage permission has been refused twice; FadeIn and
	/// OnPermissionResult read it to stop sending the player back to the intro screen.
	/// </summary>
	private static string DENIED_GOOGLE_TWICE = "denied_google_twice";

	public Canvas BootCanvas;
	public Transform  FXContainer;
	public GameObject ContinueButton;
	public GameObject LogoSplash;

	// download tracking
	private Image   	  overallBarProgress;
	private Text    	  overallDownloadText;
    private Image		  fileBarProgress;
	private Text	      fileDownloadText;
	private CanvasGroup   canvasG;
	private DownloadObbExample db;

	// popup tracking
	private GameObject popupDialog;
	private GameObject popupPermissions;
	private GameObject popupNoConnection;
	private GameObject popupMediaRequired;

	// permission levels
	private GameObject         koreaTerms;
    private GameObject         koreaSelectCheckboxes;
    private GameObject         koreaMustAgree;

	/// <summary>
	/// Set by RetryDownload and consumed in Update, so StartDownload runs on the next frame rather
	/// than inside the popup button callback.
	/// </summary>
	private bool			   retryRequired;

	private bool korea_tos_checked = false;
	private bool korea_pp_checked = false;
	public  CheckboxWidgetController korea_tos;
	public  CheckboxWidgetController korea_pp;

	PermissionFlow currentFlow;

	/// <summary>
	/// Holds the most recent action given to RegisterContinueCallback; a later registration
	/// replaces it.
	/// </summary>
	private System.Action _onContinue;

	/// <summary>
	/// True while a refusal may still send the player back to the INFO screen; OnPermissionResult
	/// clears it on that first refusal and sets it again after the second.
	/// </summary>
	private bool _permissionAccepted = true;

	void Awake()
	{
		// Subscribed before anything else so a result from GrantPermission reaches
		// OnPermissionResult.
		PermissionGranter.PermissionRequestCallback += OnPermissionResult;

		popupDialog = Utils.FindGameObject("PopupWifi",          this.gameObject, false);
		if (popupDialog != null) {
			popupDialog.SetActive(false);
		}


		popupPermissions = Utils.FindGameObject("PopupPermissions", this.gameObject, false);
		if (popupPermissions != null) {
			popupPermissions.SetActive(false);
		}

		popupNoConnection = Utils.FindGameObject("PopupNoConnection", this.gameObject, false);
		if (popupNoConnection != null) {
			popupNoConnection.SetActive(false);
		}

		popupMediaRequired = Utils.FindGameObject("PopupMediaRequired", this.gameObject, false);
		if (popupMediaRequired != null) {
			popupMediaRequired.SetActive(false);
		}

		koreaTerms = Utils.FindGameObject("KoreaTerms", this.gameObject, false);
		koreaTerms.SetActive(false);

		koreaSelectCheckboxes = Utils.FindGameObject("KoreaTermsCheckBoxes", this.gameObject, false);
        koreaSelectCheckboxes.SetActive(false);

		koreaMustAgree = Utils.FindGameObject("KoreaTermsMustAgree", this.gameObject, false);
		koreaMustAgree.SetActive(false);

		if (ContinueButton != null) {
			ContinueButton.SetActive(false);
		}

		if (korea_tos) korea_tos.SetCheck(false);
		if (korea_pp)  korea_pp.SetCheck(false);

		GameObject barfile   = Utils.FindGameObject("FileBar",    this.gameObject, false);
		fileBarProgress      = Utils.FindGameObject("BarTexture", barfile, false).GetComponent<Image>();
		fileBarProgress.fillAmount = 0f;

		GameObject barover   = Utils.FindGameObject("OverallBar", this.gameObject, false);

		overallBarProgress   = Utils.FindGameObject("BarTexture", barover, false).GetComponent<Image>();
		overallBarProgress.fillAmount = 0f;
		overallDownloadText  = Utils.FindGameObject("Text", barover, false).GetComponent<Text>();
		overallDownloadText.text = string.Empty;
		canvasG = BootCanvas.GetComponent<CanvasGroup>();

		// Writing WifiOk here makes OpenBootDownloaderOBB mount immediately on these devices,
		// skipping the permission popups.
		int sdkInt = AndroidHelper.getSDKInt();
		if (sdkInt < 23)
		{
			// < 23 (M), no need to ask for storage permission
			PlayerPrefs.SetInt("WifiOk", 1);
			currentFlow = PermissionFlow.STORAGE_PERMISSION;
		}

		if (BootCanvas != null && FXContainer != null)
		{
			// Width over height: 1920x1080 gives about 1.78, so the effects container is reset to
			// unit scale, while narrower screens keep the scale set in the scene.
			float aspect = BootCanvas.pixelRect.width / BootCanvas.pixelRect.height;

			if (aspect >= 1.7f) // 16:9 16:10 18:10
			{
				FXContainer.localScale = UnityEngine.Vector3.one;
			}
		}
    }

	public void OnViewToS()
	{
		Application.OpenURL("http://game.example/ko_termsofservice.html");
	}

	public void OnViewPP()
	{
		Application.OpenURL("http://game.example/ko_privacypolicy.html");
	}

	public void OnAcceptTos()
	{
		korea_tos.SetCheck (!korea_tos.Checked());
	}

	public void OnAcceptPP()
	{
		korea_pp.SetCheck (!korea_pp.Checked());
	}

	public void CloseLicenceWarningPopup()
    {
        koreaMustAgree.SetActive(false);
		koreaSelectCheckboxes.SetActive(false);
		koreaTerms.SetActive(true);
	}

	/// <summary>
	/// Both checkboxes must be ticked; otherwise the terms panel is swapped for the checkbox prompt
	/// and nothing is saved. With both ticked, TOSGood is written and saved before Setup.ToSAccept
	/// takes over.
	/// </summary>
	public void OnAcceptLicense()
	{
		if (!korea_pp.Checked() || !korea_tos.Checked()) {
			koreaTerms.SetActive (false);
			koreaSelectCheckboxes.SetActive (true);
			return;
		}

		PlayerPrefs.SetInt ("TOSGood", 1);
		PlayerPrefs.Save ();

		ClientManager.Instance.GetComponent<Setup>().ToSAccept();
	}

	public void OnDeclineToS()
	{
		koreaTerms.SetActive (false);
		koreaMustAgree.SetActive (true);
	}

	public void ShowToS()
	{
		koreaTerms.SetActive (true);
	}

    public void OpenBootDownloaderOBB()
    {
		// This local db is the DownloadObbOriginal mounter, not the DownloadObbExample field that
		// StartDownload uses.
		DownloadObbOriginal db = FindObjectOfType<DownloadObbOriginal>();
		// WifiOk is 1 once the storage permission has been requested, or on pre-23 devices, so
		// mounting starts without showing the boot canvas.
		int wifiResult = PlayerPrefs.GetInt("WifiOk", 0);
		if (wifiResult == 1)
		{
			db.BeginOBBMount();
		}
		else
		{
			StartCoroutine(FadeIn());
		}
	}

    public void OpenBootDownloader()
    {
		db = FindObjectOfType<DownloadObbExample>();

        // ValidateDLC runs as a coroutine on this object and reports whether the data is already
        // cached; the canvas is faded in only when it is not.
        StartCoroutine(db.ValidateDLC(
            true,
            delegate (bool result) {
                if (result)
                {
                    // Pull it down, it is in cache
                    db.LaunchMain();
                }
                else
                {
                    StartCoroutine(FadeIn());
                }
            }
        ));
    }

    /// <summary>
    /// Alpha rises by twice the frame time, so from 0 it takes about half a second, around 30
    /// frames at 60 fps. Then, if the permission was never requested, the current step is shown
    /// again, or the flow advances one step if it was refused twice; otherwise it jumps to
    /// SHOW_WIFI and mounts.
    /// </summary>
    private System.Collections.IEnumerator FadeIn()
	{
		while(canvasG.alpha < 1f)
		{
			canvasG.alpha += Time.deltaTime * 2f;
			yield return null;
		}
		canvasG.alpha = 1f;

		int wifiResult = PlayerPrefs.GetInt("WifiOk", 0);
		if (wifiResult == 0)
		{
			// force when retry
			UpdatePermissionFlow(DeniedGoogleTwice());
		}
		else
		{
			currentFlow = PermissionFlow.SHOW_WIFI;
			UpdatePermissionFlow(false);
		}
    }

	private bool DeniedGoogleTwice()
	{
		return PlayerPrefs.GetInt(BootScript.DENIED_GOOGLE_TWICE, 0) == 1;
	}

	private void ShowNoConnection()
	{
		popupDialog.SetActive(false);
		popupPermissions.SetActive(false);
		popupNoConnection.SetActive(true);
		popupMediaRequired.SetActive(false);
	}

	/// <summary>
	/// A grant advances the flow. A first refusal rewinds to the INFO screen; a second refusal
	/// saves DENIED_GOOGLE_TWICE and shows the media-required popup instead.
	/// </summary>
	private void OnPermissionResult(bool result)
	{
		if (result)
		{
			UpdatePermissionFlow(true);
		}
		else if (_permissionAccepted && !DeniedGoogleTwice())
		{
			_permissionAccepted = false;
			currentFlow = PermissionFlow.INFO;
			UpdatePermissionFlow(false);
		}
		else
		{
			PlayerPrefs.SetInt(DENIED_GOOGLE_TWICE, 1);
			// denied permission twice
			popupMediaRequired.SetActive(true);
			_permissionAccepted = true;
		}
	}

	/// <summary>
	/// With moveToNextState the INFO popup is hidden and currentFlow incremented before the switch
	/// acts on the new step. STORAGE_PERMISSION writes WifiOk at once and waits for
	/// OnPermissionResult; SHOW_WIFI starts the OBB mount.
	/// </summary>
	public void UpdatePermissionFlow(bool moveToNextState)
	{
		if (moveToNextState)
		{
			switch (currentFlow)
			{
				case PermissionFlow.INFO: 
					popupPermissions.SetActive(false); 
					break;
			}

			currentFlow++;
		}

		switch (currentFlow)
		{
			case PermissionFlow.INFO:							// just show intro screen
				popupPermissions.SetActive(true);
				popupMediaRequired.SetActive(false);
				break;
			case PermissionFlow.STORAGE_PERMISSION:             // request permission, wait til it comes back
				PermissionGranter.GrantPermission(PermissionGranter.AndroidPermission.WRITE_STORAGE);
				PlayerPrefs.SetInt("WifiOk", 1);
				break;
			case PermissionFlow.SHOW_WIFI:
				popupMediaRequired.SetActive(false);

				// kick it off
				DownloadObbOriginal db = FindObjectOfType<DownloadObbOriginal>();
				db.BeginOBBMount();
				break;
		}
	}

	public void PermissionInfoClicked()
	{
		UpdatePermissionFlow(true);
	}

	/// <summary>
	/// Uses the db field, which only OpenBootDownloader assigns, so that must have run first. All
	/// popups are hidden and the particle effect restarted before the download begins.
	/// </summary>
	public void StartDownload()
	{
		popupPermissions.SetActive(false);
		popupDialog.SetActive(false);
		popupNoConnection.SetActive(false);
		popupMediaRequired.SetActive(false);

		if (FXContainer != null)
		{
			FXContainer.transform.gameObject.SetActive(true);
			ParticleSystem ps = FXContainer.GetComponentInChildren<ParticleSystem>();
			if (ps != null)
			{
				// restart it
				ps.Play(true);
			}
		}

		overallDownloadText.text = LocalizationManager.Instance.Localize("ID_BOOT_CHECKING_GAMEDATA");
		db.KickOffDownload();
	}

	public void RetryDownload()
	{
		popupPermissions.SetActive(false);
		popupDialog.SetActive(false);
		popupNoConnection.SetActive(false);
		popupMediaRequired.SetActive(false);

		// hack to fix popup related crash
		retryRequired = true;
	}

	private void RetryRequired()
	{
		retryRequired = true;
	}

	// retry hack
	private void Update()
	{
		if (retryRequired)
		{
			retryRequired = false;
			StartDownload();
		}
	}

	/// <summary>
	/// pct is a 0 to 1 fraction, as Image.fillAmount expects.
	/// </summary>
	public void UpdateFileDownloadStatus(float pct)
	{
		fileBarProgress.fillAmount = pct;
	}

	public void UpdateOverallDownloadStatus(int currentFile, int totalFiles)
	{
		// we destroy this object when done, could be called as async continution
		if (overallDownloadText == null) {
			return;
		}

		string downloadedText = LocalizationManager.Instance.Localize("ID_BOOT_DOWNLOADED");
		overallDownloadText.text = string.Format(downloadedText, currentFile, totalFiles);
		// Float division gives the fraction done: 3 of 12 files fills a quarter of the bar.
		overallBarProgress.fillAmount = ((float)currentFile)/((float)totalFiles);
	}

	/// <summary>
	/// After sending the player to system settings, the flow returns to the INFO screen so the
	/// permission can be requested again on return.
	/// </summary>
	public void GoToSettings()
	{
		PermissionGranter.OpenAppSettings();
		currentFlow = PermissionFlow.INFO;
		UpdatePermissionFlow(false);
	}

	/// <summary>
	/// Shows the continue button if assigned and stores the action that OnClickContinue runs; a
	/// click does nothing until an action is registered.
	/// </summary>
	public void RegisterContinueCallback(System.Action onContinue)
	{
		if (ContinueButton != null)
		{
			ContinueButton.SetActive(true);
		}

		_onContinue = onContinue;
    }

	public void OnClickContinue()
	{
		if (_onContinue != null)
		{
			_onContinue();
		}
	}
}
