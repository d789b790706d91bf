/*
 * Drives a row of star animators that show a rating. SetStarRating stores the count, then lights
 * the stars one at a time, playing a numbered sound for each and waiting between them, and runs
 * the callback at the end. SetStarRatingImmediate lights every star up to the count at once. The
 * stored count is shared with OnEnable, which replays the immediate version, so a widget that is
 * disabled and enabled again shows the stored rating.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    public class StarRatingWidgetController : MonoBehaviour
    {
        public List<Animator> StarAnimators = new List<Animator>();

        /// <summary>
        /// -1 means no rating has been set yet, so OnEnable skips the replay and Start switches off
        /// every star from index 0.
        /// </summary>
        private int _startCount = -1;
        /// <summary>
        /// Seconds between stars on the animated path, so three stars take about 1.2 s before
        /// onComplete runs.
        /// </summary>
        private float _starDelay = 0.4f;

        private void OnEnable()
        {
            if (_startCount != -1)
            {
                SetStarRatingImmediate(_startCount);
            }
        }

        /// <summary>
        /// Start runs after the first OnEnable, so only the stars beyond any rating already set are
        /// switched off here.
        /// </summary>
        void Start()
        {
            for (int i = Mathf.Max(0, _startCount); i < StarAnimators.Count; i++)
            {
                StarAnimators[i].SetTrigger("StarRatingGroupOff");
            }
        }

        public void SetStarRating(int count, System.Action onComplete = null)
        {
            // A count equal to the number of stars is allowed. A larger count is logged and
            // ignored, and the stored count stays unchanged.
            if (count > StarAnimators.Count)
            {
                Debug.LogError("Trying to set more stars than is available!");
                return;
            }

            // The count is stored before the coroutine starts, so a later OnEnable replays the
            // final rating even if the animation was cut short.
            _startCount = count;
            StartCoroutine(SetStarsRoutine(count, onComplete));
        }

        public void SetStarRatingImmediate(int count)
        {
            if (count > StarAnimators.Count)
            {
                Debug.LogError("Trying to set more stars than is available!");
                return;   
            }

            _startCount = count;

            for (int i = 0; i < count; i++)
            {
                if (!StarAnimators[i].gameObject.activeSelf)
                {
                    StarAnimators[i].gameObject.SetActive(true);
                }

                StarAnimators[i].SetTrigger("StarRatingGroupOn");
            }
        }

        /// <summary>
        /// Toggles the stars in the star bar, only show when needed
        /// </summary>
        public void ToggleStars(bool on)
        {
            for (int i = 0; i < StarAnimators.Count; i++)
            {
                StarAnimators[i].gameObject.SetActive(on);
            }
        }

        private IEnumerator SetStarsRoutine(int count, System.Action onComplete)
        {
            for (int i = 0; i < count; i++)
            {
                StarAnimators[i].SetTrigger("StarRatingGroupOn");
                // Sound names are 1-based, so the first star plays ui_fx_star_1.
                AudioManager.Instance.PlayFromAudioBank("ui_fx_star_" + (i + 1));
                yield return new WaitForSeconds(_starDelay);
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

    }
}
