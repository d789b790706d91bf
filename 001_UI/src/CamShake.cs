/*
 * Shakes a target transform for a set time, using random offsets whose size decays every frame.
 * The coroutine computes each frame's offset and stores only its difference from the previous one,
 * and LateUpdate adds that difference. The target's net displacement therefore equals the latest
 * offset while any other movement of the target is kept.
 */
using UnityEngine;
using System.Collections;

public class CamShake : MonoBehaviour
{
    public Transform Target;
    public Vector3 ShakeStrength = Vector3.one;
    public float Duration;
    public float Amp;
    public float Decay;

    private Vector3 _initialPosition;
    private Vector3 _currentShake;
    private Vector3 _lastShake = Vector3.zero;

    public void ApplyShake()
    {
        ApplyShake(Duration, Amp, Decay);
    }

    /// <summary>
    /// Stopping earlier coroutines first means only one shake feeds _currentShake at a time.
    /// </summary>
    public void ApplyShake(float duration, float amp, float decay)
    {
        StopAllCoroutines();
        _initialPosition = Target.position;
        StartCoroutine(ShakeRoutine(duration, amp, decay));
    }

    public void StopAll()
    {
        StopAllCoroutines();
    }

    private void LateUpdate()
    {
        Target.position += _currentShake;
        _currentShake = Vector3.zero;
    }

    private IEnumerator ShakeRoutine(float duration, float amp, float decay)
    {
        var timer = 0f;

        while (timer < duration)
        {
            var r           = Random.insideUnitSphere;
            // Each axis is scaled by ShakeStrength. With decay 0.9, amp falls to about 0.35
            // of its start after 10 frames.
            var shake       = new Vector3(r.x * ShakeStrength.x, r.y * ShakeStrength.y, r.z * ShakeStrength.z) * amp;
            _currentShake   = shake - _lastShake;
            _lastShake = shake;
            timer   += Time.deltaTime;   // time.deltatime is 0 if we're paused, we might need realtimesincestartup to handle that case
            // Clamped at zero so a negative decay cannot flip the sign of the amplitude.
            amp     = Mathf.Clamp(amp * decay, 0f, int.MaxValue);
            yield return null;
        }

        // Removing the last offset puts the target back where it would be without the shake.
        _currentShake = Vector3.zero;
        Target.position = Target.position - _lastShake;
        _lastShake = Vector3.zero;
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }
}
