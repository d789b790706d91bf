/// <summary>
/// Drives an in-hub emerald tree that alternates between a countdown and a tap-to-collect button,
/// based on a free subscription product and a paid one looked up through ProductsManager. Start
/// creates the tree's UI, wires both buttons, then calls RefreshProductStatus, which chooses timer
/// or collect mode and calls ShowTimer; ShowTimer keeps the timerUp flag and the animator triggers
/// in step. A collect tap claims the paid subscription or buys the free product, and
/// CollectComplete plays the reward effects through TriggerPurchase, which calls
/// RefreshProductStatus again. Gacha mode hides the tree UI and freezes these updates until it is
/// switched off. Update fires a random idle animation and retries the product lookup while the paid
/// product is missing.
/// </summary>
public class SimpleTreeController : SimpleActorController {
    public UnityEngine.GameObject TreeUIPrefab;
    public UnityEngine.GameObject TreeUIRoot;
    private UnityEngine.GameObject TapToCollect;
    private UI.TimerWidgetController TreeTimerWidget;
    private UnityEngine.GameObject treeUIInstance;
    private BELNEZA.Client.Model.Product freeTreeProduct;
    private UnityEngine.Animator ac;
    private bool timerUp;
    private BELNEZA.Client.Model.Product paidTreeProduct;
    private float timeoutCounter;
    private float treeTimeOutLimit;
    private bool inGachaMode;
    private TMPro.TextMeshProUGUI _tapText;
    public SimpleTreeController() {
    }
    private void Awake() {
        GenerateTimeoutLimit();
    }
    private void GenerateTimeoutLimit() {
        // Picks a new wait of 15 to 40 seconds before the next idle-timeout animation, so repeated
        // idles are not evenly spaced.
        treeTimeOutLimit = UnityEngine.Random.Range(15f, 40f);
    }
    private void Start() {
        treeUIInstance = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(TreeUIPrefab);
        // The instance is parented and zeroed under TreeUIRoot; the TapToCollect text lookup
        // further down searches inside this instance, so it must exist first.
        treeUIInstance.transform.parent = TreeUIRoot.transform;
        treeUIInstance.transform.localPosition = UnityEngine.Vector3.zero;
        TapToCollect = BELNEZA.Keystone.Utils.FindGameObject("ButtonTapToCollect", base.gameObject, false);
        TapToCollect.GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(OnCollect);
        TreeTimerWidget = base.gameObject.GetComponentInChildren<UI.TimerWidgetController>();
        TreeTimerWidget.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnCollectFromTimer);
        UnityEngine.GameObject tapTextObject = BELNEZA.Keystone.Utils.FindGameObject("TapToCollect", treeUIInstance, false);
        if (tapTextObject != null) {
            _tapText = tapTextObject.GetComponent<TMPro.TextMeshProUGUI>();
        }
        ac = base.GetComponent<UnityEngine.Animator>();
        // Runs last because it needs TapToCollect, TreeTimerWidget and the animator, all of which
        // are assigned above.
        RefreshProductStatus();
    }
    public void EnableGachaMode(bool enable) {
        treeUIInstance.SetActive(!enable);
        inGachaMode = enable;
        if (enable) {
            ac.ResetTrigger("set_idle");
            ac.ResetTrigger("set_idle_with_emeralds");
            ac.SetTrigger("set_gacha_idle");
        } else {
            // timerUp is not updated by ShowTimer while inGachaMode is set, so the status is
            // refreshed first; the idle trigger below then matches the current state.
            RefreshProductStatus();
            if (timerUp) {
                ac.SetTrigger("set_idle");
            } else {
                ac.SetTrigger("set_idle_with_emeralds");
            }
        }
    }
    public void TriggerGachaAwe() {
        ac.SetTrigger("set_gacha_reaction");
    }
    private bool IsPaidSubscriptionActive() {
        if (paidTreeProduct == null) {
            return false;
        }
        return paidTreeProduct.IsSubscriptionActive();
    }
    /// <summary>
    /// Picks one of four displays. Paid subscription active and next claim in the future: timer to
    /// that time (now 1000, SubscriptionNextClaimAt 1500 gives a timer). Paid active and the claim
    /// is due: paid collect text. Otherwise, free tokens left: free collect text. Otherwise: timer
    /// to the free tokens' ExpiresAt. If either product is missing, nothing changes.
    /// </summary>
    public void RefreshProductStatus() {
        freeTreeProduct = ProductsManager.Instance.GetProductById(BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetFreeTreeSub());
        paidTreeProduct = ProductsManager.Instance.GetProductById(BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetPaidTreeSub());
        if (freeTreeProduct == null) {
            return;
        }
        if (paidTreeProduct == null) {
            return;
        }
        string tapText = string.Empty;
        if (IsPaidSubscriptionActive()) {
            double now = BELNEZA.Client.ClientManager.Instance.GetUTCTime();
            if (paidTreeProduct.SubscriptionNextClaimAt > now) {
                ShowTimer(true, paidTreeProduct.SubscriptionNextClaimAt);
            } else {
                ShowTimer(false, 0L);
                tapText = LocalizationManager.Instance.Localize("ID_BUTTON_TAPTOCOLLECT_PAID");
            }
        } else if (freeTreeProduct.Tokens.Count > 0) {
            ShowTimer(false, 0L);
            tapText = LocalizationManager.Instance.Localize("ID_BUTTON_TAPTOCOLLECT_FREE");
        } else {
            ShowTimer(true, freeTreeProduct.Tokens.ExpiresAt);
        }
        if (!string.IsNullOrEmpty(tapText)) {
            base.StartCoroutine(SetTapTextRoutine(tapText));
        }
    }
    /// <summary>
    /// Clears the label and destroys its first child, then waits one frame before writing the new
    /// text. Unity only destroys objects at the end of the frame, so the wait lets the child
    /// disappear before the text is set.
    /// </summary>
    private System.Collections.IEnumerator SetTapTextRoutine(string text) {
        if (_tapText != null && _tapText.transform.childCount > 0) {
            _tapText.text = string.Empty;
            UnityEngine.Object.Destroy(_tapText.transform.GetChild(0).gameObject);
        }
        yield return null;
        if (_tapText != null) {
            _tapText.text = text;
        }
    }
    private void OnDestroy() {
        if (TapToCollect != null) {
            UnityEngine.UI.Button collectButton = TapToCollect.GetComponentInChildren<UnityEngine.UI.Button>();
            if (collectButton != null) {
                collectButton.onClick.RemoveListener(OnCollect);
            }
        }
        if (TreeTimerWidget != null) {
            UnityEngine.UI.Button timerButton = TreeTimerWidget.GetComponent<UnityEngine.UI.Button>();
            if (timerButton != null) {
                timerButton.onClick.RemoveListener(OnCollectFromTimer);
            }
        }
    }
    /// <summary>
    /// Every call resets the idle counter. In gacha mode it returns before any UI or timerUp
    /// change. The timer's expiry callback calls this again with false, which flips the tree to
    /// collect mode without a server round trip.
    /// </summary>
    private void ShowTimer(bool show, long expiresAt = 0L) {
        timeoutCounter = 0f;
        if (inGachaMode) {
            return;
        }
        if (show) {
            TapToCollect.SetActive(false);
            TreeTimerWidget.gameObject.SetActive(true);
            TreeTimerWidget.Init(expiresAt, () => ShowTimer(false, 0L), false);
        } else {
            ParticleTreeMeshUpdater treeMeshUpdater = base.gameObject.GetComponent<ParticleTreeMeshUpdater>();
            treeMeshUpdater.PopulateTree(IsPaidSubscriptionActive());
            // Plays the reload animation only on a change from timer to collectable. The grow
            // sound also needs the collect button to have been hidden, so repeated refreshes while
            // collectable stay silent.
            if (timerUp != show) {
                ac.ResetTrigger("set_idle");
                ac.SetTrigger("gem_reload");
                if (!TapToCollect.activeSelf) {
                    AudioManager.Instance.PlayFromAudioBank("hub_tree_grow");
                }
            }
            TapToCollect.SetActive(true);
            TreeTimerWidget.gameObject.SetActive(false);
        }
        timerUp = show;
    }
    public void Update() {
        if (inGachaMode) {
            return;
        }
        // Frame-time accumulator. When it reaches the random limit, the idle animation fires and a
        // new limit is drawn. ShowTimer and TriggerPurchase reset it to zero.
        timeoutCounter += UnityEngine.Time.deltaTime;
        if (timeoutCounter >= treeTimeOutLimit) {
            GenerateTimeoutLimit();
            ac.SetTrigger("set_idle_timeout");
            if (!TapToCollect.activeInHierarchy) {
                AudioManager.Instance.PlayFromAudioBank("hub_tree_yawn");
            }
            timeoutCounter = 0f;
        }
        // RefreshProductStatus returns early while the paid product is unknown. This polls each
        // frame and refreshes once the lookup returns a product, which also assigns
        // paidTreeProduct and ends the polling.
        if (paidTreeProduct == null && ProductsManager.Instance != null) {
            BELNEZA.Client.Model.Product paidProduct = ProductsManager.Instance.GetProductById(BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetPaidTreeSub());
            if (paidTreeProduct != paidProduct) {
                RefreshProductStatus();
            }
        }
    }
    private void TriggerPurchase() {
        // Clearing timerUp before RefreshProductStatus makes a following ShowTimer(false) look
        // like no change, so gem_reload is not triggered on top of the collect animation.
        timerUp = false;
        timeoutCounter = 0f;
        ac.SetTrigger("collect_emeralds");
        AudioManager.Instance.PlayFromAudioBank("hub_tree_collect");
        FX collectFx = FXManager.Instance.LoadFX("ec_ui_collect_tree_emeralds", base.gameObject, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
        if (collectFx) {
            collectFx.Play();
        }
        ParticleTreeMeshUpdater treeMeshUpdater = base.gameObject.GetComponent<ParticleTreeMeshUpdater>();
        treeMeshUpdater.ClearParticles();
        UI.FXUIManager.Instance.PlayFlyingFX(UI.FXFlyingType.EMERALDS, base.GetComponent<UI.FXUIOriginController>());
        RefreshProductStatus();
    }
    private void OnCollect() {
        // The throbber shown here is hidden by CollectComplete on every path: error, empty drops,
        // or after the callout closes.
        BELNEZA.Keystone.UI.WindowsManager.ShowThrobber("default_throbber", true);
        if (IsPaidSubscriptionActive()) {
            ProductsManager.Instance.ClaimSubscription(paidTreeProduct, new System.Action<BELNEZA.Client.ResponseError, BELNEZA.Client.Model.ProductDropWrapper>(CollectComplete));
        } else {
            ProductsManager.Instance.CallBuyProduct(freeTreeProduct, true, null, new System.Action<BELNEZA.Client.ResponseError, BELNEZA.Client.Model.ProductDropWrapper>(CollectComplete));
        }
    }
    private void OnCollectFromTimer() {
        // Only without an active paid subscription does a tap on the timer open the store on the
        // Specials filter; with one, the tap does nothing.
        if (!IsPaidSubscriptionActive()) {
            UI.StoreController store = BELNEZA.Keystone.UI.WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.2_Store", BELNEZA.Keystone.UI.UILayer.POPUP).GetComponent<UI.StoreController>();
            store.Init(UI.StoreController.StoreFilter.Specials);
        }
    }
    private void CollectComplete(BELNEZA.Client.ResponseError err, BELNEZA.Client.Model.ProductDropWrapper response) {
        // On error, no collect animation or refresh happens; the tree stays as it was.
        if (err != null) {
            BELNEZA.Keystone.UI.WindowsManager.HideThrobber("default_throbber", true);
            return;
        }
        TriggerPurchase();
        // With no drops in the response the throbber is hidden right away.
        if (response.Drops != null && response.Drops.Count > 0) {
            // Only the first drop's quantity goes into the callout, and the throbber stays up
            // until the callout reports it has finished.
            int quantity = response.Drops[0].Quantity;
            UI.TextCalloutWidgetController.ShowTextCallout(string.Format(LocalizationManager.Instance.Localize("ID_EMERALD_CALLOUT"), quantity.ToString()), () => {
                BELNEZA.Keystone.UI.WindowsManager.HideThrobber("default_throbber", true);
            });
        } else {
            BELNEZA.Keystone.UI.WindowsManager.HideThrobber("default_throbber", true);
        }
    }
}
