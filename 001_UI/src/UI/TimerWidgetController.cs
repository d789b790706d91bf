/*
 * Counts down to an absolute time in seconds, measured against ClientManager's UTC time. Init
 * stores the target and picks the caption. If the object is active, Init restarts the countdown
 * coroutine. The loop redraws the label once a second until the remaining time is no longer
 * positive, then calls onExpire.
 */
using System;
using System.Collections;
using BELNEZA.Client;
using BELNEZA.Keystone;
using TMPro;
using UnityEngine;

namespace UI
{
    public class TimerWidgetController : MonoBehaviour
    {
        public TextMeshProUGUI TimeLabel;
        public TextMeshProUGUI PreTextLabel;
        public  int MaxTimeUnits;

        private TimeSpan _expiryTime;
        private double _time;
        private Action _onExpire;

	    private WaitForSeconds _waitOneSecond = new WaitForSeconds(1);

        public void Init(double time, Action onExpire = null, bool expireType = false)
        {
            _time = time;
            // The remaining span is the target minus now. A target that has already passed gives a
            // span that is not positive, so the loop body is skipped and onExpire fires on the
            // coroutine's first step.
            _expiryTime = TimeSpan.FromSeconds(_time-ClientManager.Instance.GetUTCTime());
            _onExpire = onExpire;

            if (PreTextLabel != null)
            {
                if (expireType)
                {
                    //"Time Left"
                    PreTextLabel.SetText(LocalizationManager.Instance.Localize("ID_17_5_TIMELEFT"));
                }
                else
                {
                    //"Available in"
                    PreTextLabel.SetText(LocalizationManager.Instance.Localize("ID_GACHA_FREE_IN"));
                }
            }
            

            // Stops any earlier countdown so repeated Init calls never leave two loops running.
            // When the object is inactive, no countdown starts and onExpire does not fire from
            // here.
            StopAllCoroutines();
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(CountDownRoutine());
            }
        }

        private IEnumerator CountDownRoutine()
        {
            while (_expiryTime.TotalSeconds > 0)
            {
                if (TimeLabel != null)
                {
                    TimeLabel.text = _expiryTime.GetFormattedTime(MaxTimeUnits);
                }

                // The same cached WaitForSeconds instance is reused for every tick.
                yield return _waitOneSecond;

                // delta time is inaccurate, calculate timespan based on server
                _expiryTime = TimeSpan.FromSeconds(_time - ClientManager.Instance.GetUTCTime());
            }

            if (_onExpire != null)
            {
                _onExpire();
            }
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }
    }
}
