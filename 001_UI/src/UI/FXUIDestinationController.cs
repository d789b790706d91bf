/*
 * PlayFlyFX cancels any running flight and starts FlyRoutine. It clones FlyingObject at the
 * origin, moves it toward this element over the origin's Duration, destroys it and plays
 * ArrivalFX. StopEC cancels a flight at any point, destroying the clone held in _flying and
 * stopping the arrival effect.
 */
using System.Collections;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// A HUD element that flying FX travel to (PVP trophies, star chest). PlayFlyFX sends the flying
    /// object from the origin and plays the arrival effect when it lands.
    /// </summary>
    public class FXUIDestinationController : MonoBehaviour
    {
        public GameObject FlyingObject;
        public FXUIController ArrivalFX;

        /// <summary>
        /// Holds the live clone, so StopEC can destroy it mid-flight.
        /// </summary>
        private GameObject _flying;

        public void PlayFlyFX(FXUIOriginController origin)
        {
            // A second call cancels the first flight, so only one clone exists at a time.
            StopEC();
            StartCoroutine(FlyRoutine(origin));
        }

        public void StopEC()
        {
            StopAllCoroutines();
            if (_flying != null)
            {
                Destroy(_flying);
                _flying = null;
            }
            if (ArrivalFX != null)
            {
                ArrivalFX.StopEC();
            }
        }

        private IEnumerator FlyRoutine(FXUIOriginController origin)
        {
            // Without an origin the duration is 0, so the loop is skipped and the arrival effect
            // plays in the same frame.
            float duration = origin != null ? origin.Duration : 0f;
            Vector3 start = origin != null ? origin.transform.position : transform.position;
            if (FlyingObject != null)
            {
                _flying = Instantiate(FlyingObject, start, Quaternion.identity);
                // The clone is moved under this element's parent while keeping its world position.
                _flying.transform.SetParent(transform.parent, true);
            }
            float t = 0f;
            while (t < duration)
            {
                if (_flying != null)
                {
                    // The destination is read each frame, so the clone follows a moving target.
                    // Example: with duration 0.5 at t 0.25, the clone is halfway.
                    _flying.transform.position = Vector3.Lerp(start, transform.position, t / duration);
                }
                yield return null;
                // Time advances after the yield, so the last drawn step can fall short of the
                // target. The clone is destroyed right after anyway.
                t += Time.deltaTime;
            }
            if (_flying != null)
            {
                Destroy(_flying);
                _flying = null;
            }
            if (ArrivalFX != null)
            {
                ArrivalFX.PlayEC();
            }
        }
    }
}
