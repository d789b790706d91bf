/**
 * TextAnimController
 * A component to allow animations to/from specific text
 * 
 */

using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class TextAnimController : MonoBehaviour
    {
        /// <summary>
        /// Label and target recorded by the last Animate call; StopAnimation falls back to them,
        /// while AnimateNumbers leaves them untouched.
        /// </summary>
        TextMeshProUGUI _tmpText;
        string _targetText = string.Empty;
        /// <summary>
        /// Cached and reused for the optional one-second pause in AnimateRoutine.
        /// </summary>
        WaitForSeconds _waitOneSec = new WaitForSeconds(1f);

        public void Animate(TextMeshProUGUI tmpText, string targetText, float time, bool delay) // non-string conversion if digit
        {
            if (tmpText.Equals(targetText))
                return;

            _tmpText = tmpText;
            _targetText = targetText;

            // Coroutines cannot start on an inactive GameObject, so in that case the label jumps
            // straight to the target. StopAllCoroutines cancels any running animation on this
            // component, including one started by AnimateNumbers.
            if (gameObject.activeInHierarchy)
            {
                StopAllCoroutines();
                StartCoroutine(AnimateRoutine(targetText, time, delay));
            }
            else
            {
                _tmpText.text = targetText;
            }
        }

        public void StopAnimation(string targetText = "")
        {
            // Cancels whatever animation is running on this component, leaving the label at its
            // last interpolated value unless a target is written below.
            StopAllCoroutines();
            // With no targetText the label takes the target of the last Animate.
            if (string.IsNullOrEmpty(targetText))
                targetText = _targetText;
            if(_tmpText != null && !string.IsNullOrEmpty(targetText))
                _tmpText.text = targetText;
        }

        IEnumerator AnimateRoutine(string targetText, float time, bool delay)
        {
            int origIntValue = 0;
            // Two text formats are animated: a plain integer, or two integers separated by a
            // slash, such as a count over a maximum.
            if (int.TryParse(_tmpText.text, out origIntValue))
            {
                int intValue = 0;
                if(int.TryParse(targetText, out intValue))
                {
                    if(delay)
                    {
                        yield return _waitOneSec;
                    }

                    float currTime = 0f;
                    // Time is clamped to the duration so the last frame lands exactly on the
                    // target; for example, going from 10 to 20 over 2 seconds, the label shows 15
                    // at 1 second. A time of zero or less skips the loop and the target is written
                    // directly.
                    while (currTime < time)
                    {
                        currTime += Time.deltaTime;
                        if (currTime > time)
                            currTime = time;
                        float currValue = Mathf.Lerp(origIntValue, intValue, currTime / time);
                        _tmpText.text = ((int)currValue).ToString();

                        yield return null;
                    }
                }
                // Also reached when the current text is a number but the target is not, which
                // simply replaces the text.
                _tmpText.text = targetText;
            }
            else
            {
                string[] valueTexts = _tmpText.text.Split('/');
                string[] targetValueTexts = targetText.Split('/');

                // Anything other than exactly one slash on both sides is logged and replaced
                // outright.
                if (valueTexts.Length != 2 || targetValueTexts.Length != 2)
                {
                    Debug.LogError("Unhandled text formats for TextAnimController: " + _tmpText + ", " + targetText);
                    _tmpText.text = targetText;
                    yield break;
                }

                int firstOrigValue = 0;
                if (int.TryParse(valueTexts[0], out firstOrigValue))
                {
                    int secondOrigValue = 0;
                    if (int.TryParse(valueTexts[1], out secondOrigValue))
                    {
                        int firstTargetValue = 0;
                        if (int.TryParse(targetValueTexts[0], out firstTargetValue))
                        {
                            int secondTargetValue = 0;
                            if (int.TryParse(targetValueTexts[1], out secondTargetValue))
                            {
                                if (delay)
                                {
                                    yield return _waitOneSec;
                                }

                                float currTime = 0f;
                                // Both halves are blended with the same fraction, so "2/10" to
                                // "6/20" over 1 second shows "4/15" halfway. If any half fails to
                                // parse, the text is set to the target after the nested checks.
                                while (currTime < time)
                                {
                                    currTime += Time.deltaTime;
                                    if (currTime > time)
                                        currTime = time;
                                    float currFirstValue = Mathf.Lerp(firstOrigValue, firstTargetValue, currTime / time);
                                    float currSecondValue = Mathf.Lerp(secondOrigValue, secondTargetValue, currTime / time);
                                    _tmpText.text = (int)currFirstValue + "/" + (int)currSecondValue;
                                    yield return null;
                                }
                            }
                        }
                    }
                }
            }

            _tmpText.text = targetText; //just to be safe, make sure the text is at its proper value (it could've shot past it!)

            yield break;
        }

        // Animate an amount.
        public void AnimateNumbers(TextMeshProUGUI tmpText, int startAmount, int targetAmount, System.Action onComplete = null, float duration = 1.0f, float delayStart=0f)
        {
            // Equal amounts skip the coroutine but still call onComplete right away.
            if (startAmount == targetAmount)
            {
                tmpText.text = targetAmount.ToString();
                if (onComplete != null)
                {
                    onComplete();
                }
                return;
            }

            if (gameObject.activeInHierarchy)
            {
                StopAllCoroutines();
                StartCoroutine(AnimateNumbersRoutine(tmpText, startAmount, targetAmount, onComplete, duration, delayStart));
            }
            else
            {
                tmpText.text = targetAmount.ToString();
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        public IEnumerator AnimateNumbersRoutine(TextMeshProUGUI tmpText, int startAmount, int targetAmount, System.Action onComplete = null, float duration = 1.0f, float delayStart=0f)
        {
            // The delay passes before any text is written, so during it the label still shows
            // whatever it held before.
            if (delayStart > 0)
                yield return new WaitForSeconds(delayStart);

            float time = 0;
            int lastAmount = startAmount;
            int currAmount = startAmount;
            // Mathf.Lerp clamps its fraction to 1, so the pass in which time exceeds duration
            // writes targetAmount exactly. The int cast truncates, so going from 0 to 100 over 1
            // second shows 25 at 0.255 seconds.
            while(time <= duration)
            {
                time += Time.deltaTime;
                currAmount = (int)Mathf.Lerp(startAmount, targetAmount, time / duration);
                tmpText.text = currAmount.ToString();
                lastAmount = currAmount;

                yield return null;
            }

            // Skipped if the coroutine is cancelled by StopAllCoroutines from another call on this
            // component.
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
