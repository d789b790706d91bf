using UnityEngine;
using System.Collections;
using TMPro;

namespace UI
{
    /// <summary>
    /// Controller for the scale progress bar using transform.localscale.
    /// It will increase and decrease the bar using X as the main value.
    /// Make sure the pivot is anchored to the left in the image object.
    /// </summary>
    public class ProgressBarWidgetController : MonoBehaviour
    {
        /// <summary>
        /// The transform object of the progress bar.
        /// </summary>
        public Transform Bar;

        /// <summary>
        /// The text above the bar if there is one.
        /// </summary>
        public TextMeshProUGUI Text;

        /// <summary>
        /// Animation timeout constant.
        /// </summary>
        public float AnimConstantTime = 1.0f;

        /// <summary>
        /// Optional particle effect found under Bar in Awake; every use checks it for null.
        /// </summary>
        private FXUIController _fxController;

        /// <summary>
        /// Cleared when a grow starts and set when it ends; the sound loop keeps playing until
        /// then.
        /// </summary>
        private bool _progressBarDone;    

        void Awake()
        {
            _fxController = Bar.GetComponentInChildren<FXUIController>();
        }

        /// <summary>
        /// Sets the progress bar.
        /// </summary>
        /// <param name="progress">The float between 0 and 1.</param>
        /// <param name="text">Optional Label for the progress bar.</param>
        public void Set(float progress, string text = "")
        {
            var localScale = Bar.localScale;
            var localX = 0f;

            // Clamps to 0..1, so negative or NaN progress gives an empty bar and anything above 1
            // a full one.
            if (progress > 1)
            {
                localX = 1;
            }
            else if (progress > 0)
            {
                localX = progress;
            }

            Bar.localScale = new Vector3(localX, localScale.y, localScale.z);

            // An empty string, the default, leaves the label as it was; use SetBarText to clear
            // it.
            if (text != string.Empty && Text != null)
            {
                Text.text = text;
            }
        }

        /// <summary>
        /// Grow the bar to the target value.
        /// </summary>
        /// <param name="target">The float between 0 and 1.</param>
        /// <param name="onComplete">Optional callback method, to trigger when animation is complete.</param>
        public void Grow(float target, System.Action onComplete = null)
        {
            // Only grows forward; a level-up must grow to 1, reset with Set(0), then grow again.
            if (target < Bar.localScale.x)
            {
                Debug.LogError("Trying to grow the bar backwards! If we're leveling up, grow the bar to 1 first.");
                return;
            }

            // A full bar or an unchanged target skips the animation but still calls onComplete at
            // once.
            if (!IsBarFull() && target != Bar.localScale.x)
            {
                _progressBarDone = false;
                // Sound and growth run as two coroutines tied together only by _progressBarDone.
                StartCoroutine(ProgressBarSound());
                StartCoroutine(GrowRoutine(target, onComplete));
            }
            else
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        public void StopBar()
        {
            if (_fxController != null)
            {
                _fxController.StopPartcle();
            }
        }

        private IEnumerator ProgressBarSound()
        {
            while (!_progressBarDone)
            {
                AudioManager.Instance.PlayFromAudioBank("ui_fx_progress_bar");
                // One progress sound every 0.1 seconds, so about ten over the default one-second
                // animation.
                yield return new WaitForSeconds(0.1f);
            }
        }

        private IEnumerator GrowRoutine(float target, System.Action onComplete = null)
        {
            if (_fxController != null)
            {
                _fxController.PlayParticle();
            }

            var time = 0.0f;
            var startScale = Bar.localScale.x;

            // Runs for AnimConstantTime seconds whatever the distance; e.g. 0.2 to 0.8 over 1s
            // moves about 0.6 per second.
            while (time <= AnimConstantTime)
            {
                time += Time.deltaTime;
                var localX = Mathf.Lerp(startScale, target, time / AnimConstantTime);
                Set(localX);

                // Lerp clamps t to 1, so this only guards against overshooting the target.
                if (localX > target)
                {
                    Set(target);
                }

                yield return null;
            }

            // The end sound plays only when this grow reached a full bar.
            if (IsBarFull())
            {
                AudioManager.Instance.PlayFromAudioBank("ui_fx_progress_bar_end");
            }

            // Stops the sound loop before the callback, which may start another grow.
            _progressBarDone = true;

            if (_fxController != null)
            {
                _fxController.StopPartcle();
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Drain the bar to the target value.
        /// </summary>
        /// <param name="target">The float between 0 and 1.</param>
        /// <param name="onComplete">Optional callback method, to trigger when animation is complete.</param>
        public void Drain(float target, System.Action onComplete = null)
        {
            // Drain has no full-bar shortcut and no sound, and always runs the full animation,
            // even to the same value.
            if (target > Bar.localScale.x)
            {
                Debug.LogError("Trying to drain the bar backwards.");
                return;
            }

            StartCoroutine(DrainRoutine(target, onComplete));
        }

        private IEnumerator DrainRoutine(float target, System.Action onComplete = null)
        {
            if (_fxController != null)
            {
                _fxController.PlayParticle();
            }

            var time = 0.0f;
            var startScale = Bar.localScale.x;

            while (time <= AnimConstantTime)
            {
                time += Time.deltaTime;
                var localX = Mathf.Lerp(startScale, target, time / AnimConstantTime);
                Set(localX);

                if (localX < target)
                {
                    Set(target);
                }

                yield return null;
            }

            if (_fxController != null)
            {
                _fxController.StopPartcle();
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Is the bar fully increased.
        /// </summary>
        public bool IsBarFull()
        {
            // Set never scales above 1, so this is true only at exactly 1.
            return Bar.localScale.x >= 1; 
        }

        /// <summary>
        /// Sets the text above the Bar if there is one.
        /// </summary>
        /// <param name="text">The new text of the object</param>
		public void SetBarText(string text)
        {
            if (Text != null)
            {
                Text.text = text;
            }
        }
    }
}
