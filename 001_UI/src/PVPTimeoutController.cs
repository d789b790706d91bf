/*
 * Shows a PvP turn-ending countdown that starts at TIMEOUT_THRESHOLD minus the whole seconds
 * already used and ticks down once per second, replaying the number animation on each tick.
 * StartTimer activates the object, queues the intro and idle text clips and runs TimerRoutine.
 * When the count reaches zero, TimerRoutine plays the outro and invokes the stored callback.
 * StopTimer cancels the routine and hides the object. While the app is paused the routine is
 * stopped and the time recorded, so on resume the elapsed seconds are subtracted before the
 * countdown restarts or ends at once.
 */
using TMPro;

using UnityEngine;

using System;
using System.Collections;

public class PVPTimeoutController : MonoBehaviour
{
    public TextMeshProUGUI TimeoutText;
    public TextMeshProUGUI TimeoutNumber;
    public Animation TimeoutTextAnim;
    public Animation TimeoutNumberAnim;

	public const int TIMEOUT_THRESHOLD = 5;

    private const float WAIT_TIME = 1f;
    /// <summary>
    /// Cached so every tick yields the same instance rather than allocating a new one.
    /// </summary>
    private readonly WaitForSeconds _waitTime = new WaitForSeconds(WAIT_TIME);

    private const string CLIP_TIMEOUT_NUMBER = "PvPTimeCalloutNumber";
    private const string CLIP_TIMEOUT_TEXT_INTRO = "PvPTimeCalloutIntro";
    private const string CLIP_TIMEOUT_TEXT_OUTRO = "PvPTimeCalloutOutro";
    private const string CLIP_TIMEOUT_TEXT_IDLE = "PvPTimeCalloutIdle";

    private Coroutine _timerRoutine = null;
    private int _count = 0;
    private bool _timerActive = false;

    private bool _minimized = false;
    private DateTime _timeMinimized;
    /// <summary>
    /// Kept in a field so OnMaximize can still invoke it after the running routine was stopped.
    /// </summary>
    private Action _onTimeFinished;

    public void StartTimer(float remainder, Action callback)
    {
        _onTimeFinished = callback;

        // Runs before activation because StopTimer deactivates the object; the callback stored
        // above survives because StopTimer does not clear it.
        StopTimer();

        // The object has to be active for StartCoroutine below to start the routine.
        gameObject.SetActive(true);

        _timerActive = true;

        if (TimeoutTextAnim != null)
        {
            TimeoutTextAnim.Play(CLIP_TIMEOUT_TEXT_INTRO);
            TimeoutTextAnim.PlayQueued(CLIP_TIMEOUT_TEXT_IDLE);
        }

        // The float is truncated: a remainder of 2.7 gives 5 - 2 = 3 ticks. A remainder of 5 or
        // more gives zero or less, so TimerRoutine skips its loop and calls back right away.
        _count = TIMEOUT_THRESHOLD - (int)remainder;
        SetText(_count);

        if (TimeoutText != null)
        {
            TimeoutText.text = string.Format(LocalizationManager.Instance.Localize("ID_TURN_ENDING"), string.Empty);
        }

        _timerRoutine = StartCoroutine(TimerRoutine(() =>
        {
            gameObject.SetActive(false);

            if (_onTimeFinished != null)
                _onTimeFinished();
        }));
    }

    private IEnumerator TimerRoutine(Action cb)
    {
        while (_count > 0)
        {
            yield return _waitTime;

            _count--;
            SetText(_count);
        }

        if (TimeoutTextAnim != null)
        {
            TimeoutTextAnim.Play(CLIP_TIMEOUT_TEXT_OUTRO);
        }

        if (cb != null)
            cb();
    }

    public void StopTimer()
    {
        _timerActive = false;

        if (_timerRoutine != null) //Null check to make sure we StopCoroutine cause _timerRoutine might not have finished setting up due to monobehavior life cycle issues.
            StopCoroutine(_timerRoutine);

        gameObject.SetActive(false);

        _timerRoutine = null;
    }

    private void SetText(int t)
    {
        if (TimeoutNumber != null)
        {
            TimeoutNumber.text = t.ToString();
            
            if (TimeoutNumberAnim != null)
            {
                TimeoutNumberAnim.Play(CLIP_TIMEOUT_NUMBER);
            }
        }
    }

    void OnApplicationPause(bool state)
    {
        if (state)
        {
            OnMinimize();
        }
        else
        {
            OnMaximize();
        }
    }

    void OnMaximize()
    {
        if (!_timerActive)
            return;

        if (!_minimized)
            return;

        _minimized = false;

        //Calculate elapsed time
        _count = (int)(_count - DateTime.Now.Subtract(_timeMinimized).TotalSeconds);

        if (_count > 0)
        {
            _timerRoutine = StartCoroutine(TimerRoutine(() =>
            {
                gameObject.SetActive(false);

                if (_onTimeFinished != null)
                    _onTimeFinished();
            }));
        }
        else
        {
            // On this path no outro clip plays; the object is hidden and the callback fires
            // directly.
            StopTimer();

            if (_onTimeFinished != null)
                _onTimeFinished();
        }
    }

    void OnMinimize()
    {
        if (!_timerActive)
            return;

        if (_minimized)
            return;

        _minimized = true;

        if (_timerRoutine != null)
            StopCoroutine(_timerRoutine);

        _timerRoutine = null;

        _timeMinimized = DateTime.Now;
    }
}
