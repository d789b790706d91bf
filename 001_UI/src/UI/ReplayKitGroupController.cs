/*
 * Shows the replay status indicator. Refresh turns the glow on when the capture overlay is open
 * and sets the label to recording, streaming or not recording. It runs in Awake, when Toggle is
 * called with true, and on each overlay-state event received while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using static BELNEZA.AssetManager;
using BELNEZA.Events;
using TMPro;

namespace UI
{
    public class ReplayKitGroupController : MonoBehaviour
    {
        public GameObject GroupObject;
        public GameObject GlowObject;
        public TextMeshProUGUI RecordText;

#region Unity Methods
        void OnEnable()
        {
            // The listener is added on enable and removed on disable, so a disabled indicator
            // ignores overlay events.
            GameEventsManager.Instance.RegisterListener("ANDROID_VIDEO_CAPTURE_OVERLAY_STATE_CHANGED", Refresh);
        }

        void OnDisable()
        {
            GameEventsManager.Instance.UnregisterListener("ANDROID_VIDEO_CAPTURE_OVERLAY_STATE_CHANGED", Refresh);
        }

        void Awake()
        {
            Refresh();
        }

        void Update()
        {
        }
#endregion Unity Methods

        void Refresh()
        {
            if (GlowObject != null)
            {
                GlowObject.SetActive(ReplayManager.IsCaptureOverlayOpen());
            }

            if (RecordText != null)
            {
                // An open overlay takes priority, so the label reads recording even while
                // broadcasting.
                if (ReplayManager.IsCaptureOverlayOpen())
                {
                    RecordText.text = LocalizationManager.Instance.Localize("ID_BUTTON_RECORDING");
                }
                else if (ReplayManager.IsBroadcasting())
                {
                    RecordText.text = LocalizationManager.Instance.Localize("ID_BUTTON_STREAMING");
                }
                else
                {
                    RecordText.text = LocalizationManager.Instance.Localize("ID_BUTTON_NOTRECORDING");
                }
            }
        }

        public void Toggle(bool on)
        {
            if (GroupObject != null)
            {
                GroupObject.SetActive(on);
            }

            // Hiding does not refresh, so the label is brought up to date the next time the group
            // is shown.
            if (on)
            {
                Refresh();
            }
        }
    }
}
