/*
 * A popup that counts down before a replay starts. Init stores the record type and starts a
 * coroutine that shows 3, 2 and 1 for one second each, then shows a recording or streaming label
 * for one second. Then it closes the window, broadcasts an options-changed event, and starts
 * recording only for the RECORD type.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using BELNEZA.Keystone.UI;
using BELNEZA.Events;

namespace UI
{
    public class ReplayKitCountdownController : WindowController
    {
        public TextMeshProUGUI ActionText;
        public TextMeshProUGUI CountText;

        public Animator ActionAnim;
        public Animator CountAnim;

        ReplayKitOptions.RecordType _type;
        public void Init(ReplayKitOptions.RecordType type)
        {
            _type = type;
            ActionAnim.gameObject.SetActive(false);
            CountAnim.gameObject.SetActive(false);
            StartCoroutine(CountdownRoutine());
        }

        IEnumerator CountdownRoutine()
        {
            CountAnim.gameObject.SetActive(true);
            int countdown = 3;
            while (countdown > 0)
            {
                CountText.text = countdown.ToString();
                CountAnim.SetTrigger("Play");
                float start = Time.realtimeSinceStartup;
                // realtimeSinceStartup ignores Time.timeScale, so the countdown keeps running
                // while the game is paused.
                while (Time.realtimeSinceStartup < (start + 1.0f))
                {
                    yield return null;
                }
                --countdown;
            }

            CountAnim.gameObject.SetActive(false);
            ActionAnim.gameObject.SetActive(true);
            if (_type == ReplayKitOptions.RecordType.BROADCAST)
            {
                ActionText.text = LocalizationManager.Instance.Localize("ID_BUTTON_STREAMING");
            }
            else if (_type == ReplayKitOptions.RecordType.RECORD)
            {
                ActionText.text = LocalizationManager.Instance.Localize("ID_BUTTON_RECORDING");
            }
            else
            {
                // An unknown type logs an error and shows a blank label, but the sequence still
                // goes on to StartReplayKit.
                Debug.LogError("Unhandled record type: " + _type);
                ActionText.text = string.Empty;
            }

            ActionAnim.SetTrigger("Play");
            float timeNow = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < (timeNow + 1.0f))
            {
                yield return null;
            }
            StartReplayKit();
        }

        void StartReplayKit()
        {
            // The window closes before recording starts. A BROADCAST type starts nothing here.
            Close();
            GameEventsManager.Instance.BroadcastMessage("REPLAY_KIT_OPTIONS_CHANGED");
            ReplayKitOptions options = ReplayKitOptions.GetReplayKitOptions();
            if (_type == ReplayKitOptions.RecordType.RECORD)
            {
                ReplayManager.StartRecording(options.MicrophoneEnabled);
            }
        }
    }
}
