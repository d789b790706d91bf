/*
 * The replay options window. Start copies the current ReplayManager state into the four checkboxes
 * and disables buttons that should not change during a session. The click handlers toggle
 * checkboxes, keeping broadcast and record from both being checked. OnClickConfirm applies and
 * saves the camera and microphone options. It then starts a broadcast, starts a recording, or
 * stops whatever is active. It closes the window, except after stopping a recording, when a
 * coroutine waits for the preview first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Keystone.UI;

namespace UI
{
    public class ReplayKitMenuController : WindowController
    {
#region Public Members
    public CheckboxWidgetController BroadcastCheckbox;
    public ButtonBaseController BroadcastButton;
    public CheckboxWidgetController RecordCheckbox;
    public ButtonBaseController RecordButton;
    public CheckboxWidgetController MicrophoneCheckbox;
    public ButtonBaseController MicrophoneButton;
    public CheckboxWidgetController CameraCheckbox;
    public ButtonBaseController CameraButton;
#endregion Public Members

#region Private and Protected Members
        /// <summary>
        /// Only the presence of this key matters; the stored value is never read.
        /// </summary>
        private const string PLAYER_PREFS_FIRST_TIME_REPLAY_KEY = "PLAYER_PREFS_FIRST_TIME_REPLAY_KEY";
#endregion Private and Protected Members

#region Unity Methods
        protected override void Start()
        {
            base.Start();
            BroadcastCheckbox.SetCheck(ReplayManager.IsBroadcasting());
            RecordCheckbox.SetCheck(ReplayManager.IsRecording());
            ReplayKitOptions options = ReplayKitOptions.GetReplayKitOptions();
            // With no saved options, the microphone and camera checkboxes keep their prefab state.
            if (options != null)
            {
                MicrophoneCheckbox.SetCheck(options.MicrophoneEnabled);
                CameraCheckbox.SetCheck(options.CameraEnabled);
            }
            // While any session runs, the microphone and camera settings are locked.
            if (ReplayManager.IsRecording() || ReplayManager.IsBroadcasting())
            {
                MicrophoneButton.SetState(ButtonState.DISABLED);
                CameraButton.SetState(ButtonState.DISABLED);
            }
            // A running recording locks the broadcast choice, and a running broadcast locks the
            // record choice.
            if (ReplayManager.IsRecording())
            {
                BroadcastButton.SetState(ButtonState.DISABLED);
            }
            if (ReplayManager.IsBroadcasting())
            {
                RecordButton.SetState(ButtonState.DISABLED);
            }
        }
#endregion Unity Methods

#region Callbacks
        public void OnClickBroadcast()
        {
            // Checking one mode unchecks the other. Unchecking leaves the other alone, so both can
            // be off, which Confirm treats as stop.
            if (BroadcastCheckbox.Checked())
            {
                BroadcastCheckbox.SetCheck(false);
            }
            else
            {
                BroadcastCheckbox.SetCheck(true);
                if (RecordCheckbox.Checked())
                {
                    RecordCheckbox.SetCheck(false);
                }
            }
        }

        public void OnClickRecord()
        {
            if (RecordCheckbox.Checked())
            {
                RecordCheckbox.SetCheck(false);
            }
            else
            {
                RecordCheckbox.SetCheck(true);
                if (BroadcastCheckbox.Checked())
                {
                    BroadcastCheckbox.SetCheck(false);
                }
            }
        }

        public void OnClickMicrophone()
        {
            MicrophoneCheckbox.SetCheck(!MicrophoneCheckbox.Checked());
        }

        public void OnClickCamera()
        {
            CameraCheckbox.SetCheck(!CameraCheckbox.Checked());
        }

        public void OnClickConfirm()
        {
            // A new options object is built from the checkboxes, applied to ReplayManager, then
            // saved.
            ReplayKitOptions options = new ReplayKitOptions();
            options.CameraEnabled = CameraCheckbox.Checked();
            options.MicrophoneEnabled = MicrophoneCheckbox.Checked();
            ReplayManager.ToggleCamera(options.CameraEnabled);
            ReplayManager.ToggleMicrophone(options.MicrophoneEnabled);

            ReplayKitOptions.SaveReplayKitOptions(options);

            bool shouldClose = true;
            // Broadcast is checked before record, so it would win if both were ever checked.
            if (BroadcastCheckbox.Checked())
            {
                if (!ReplayManager.IsBroadcasting())
                {
                    Action showCountdown = () =>
                    {
                        ReplayManager.StartBroadcast();
                    };

                    // The first broadcast shows an info alert, and the broadcast starts only from
                    // that alert's button. The key is written as soon as the alert is shown, so
                    // later confirms skip the alert.
                    if (PlayerPrefs.HasKey(PLAYER_PREFS_FIRST_TIME_REPLAY_KEY))
                    {
                        showCountdown();
                    }
                    else
                    {
                        Alert.Config config = new Alert.Config
                        {
                            Title = LocalizationManager.Instance.Localize("ID_BUTTON_BROADCAST"),
                            Message = LocalizationManager.Instance.Localize("ID_REPLAY_FIRSTBROADCAST"),
                            WindowActions = new List<Action>() { showCountdown },
                            ButtonInfo = new List<string>() { LocalizationManager.Instance.Localize("ID_BUTTON_BROADCAST") },
                            UILayer = UILayer.POPUP
                        };

                        Alert.Show(config);
                        PlayerPrefs.SetInt(PLAYER_PREFS_FIRST_TIME_REPLAY_KEY, 0);
                        PlayerPrefs.Save();
                    }
                }
            }
            else if (RecordCheckbox.Checked())
            {
                if (!ReplayManager.IsRecording())
                {
                    ReplayManager.StartRecording(options.MicrophoneEnabled);
                }
            }
            else
            {
                // With neither box checked, any active broadcast or recording is stopped.
                if (ReplayManager.IsBroadcasting())
                {
                    ReplayManager.StopBroadcast();
                }
                if (ReplayManager.IsRecording())
                {
                    ReplayManager.StopRecording();
                    // The window stays open here, and WaitForPreviewRoutine closes it once the
                    // preview appears.
                    shouldClose = false;
                    StartCoroutine(WaitForPreviewRoutine());
                }
            }

            if (shouldClose)
            {
                Close();
            }
        }

        /// <summary>
        /// Checks every frame until a preview is available, with the throbber shown. It then plays
        /// the preview, hides the throbber and closes.
        /// </summary>
        IEnumerator WaitForPreviewRoutine()
        {
            WindowsManager.ShowThrobber("default_throbber");
            while (!ReplayManager.IsPreviewAvailable())
            {
                yield return null;
            }
            ReplayManager.PreviewRecording();
            WindowsManager.HideThrobber("default_throbber");
            Close();
        }

        void ShowCountdown(ReplayKitOptions.RecordType type)
        {
            GameObject countdown = WindowsManager.Instance.OpenWindow("UI/18.0_Options/RecordTimeCallout", UILayer.POPUP);
            ReplayKitCountdownController controller = countdown.GetComponent<ReplayKitCountdownController>();
            // If the popup has no countdown controller, the window is opened but no countdown
            // runs.
            if (controller != null)
            {
                controller.Init(type);
            }
        }
#endregion Callbacks
    }
}
