/*
 * Extension methods let a TextMeshProUGUI start, skip or stop a text animation by handing it to a
 * TextAnimController on the same GameObject. Both Animate overloads fetch that component and add
 * one if it is missing. One overload forwards a target string, and the other forwards start and
 * target numbers with a completion callback. SkipAnimation and StopAnimation only act if a
 * controller already exists.
 */
using System;
using UnityEngine;
using TMPro;

namespace UI
{
    public static class TMProExtension
    {
        public static void Animate(this TextMeshProUGUI tmpText, string targetText, float time = 1.0f, bool delay = false)
        {
            // Reusing an existing controller means repeated calls drive one component instead of
            // adding more.
            TextAnimController anim = tmpText.GetComponent<TextAnimController>();
            if (anim == null)
            {
                anim = tmpText.gameObject.AddComponent<TextAnimController>();
            }

            if (anim != null)
            {
                anim.Animate(tmpText, targetText, time, delay);
            }
        }

        public static void Animate(this TextMeshProUGUI tmpText, int startAmount, int targetAmount, Action onComplete = null, float duration = 1.0f, float delayStart = 0f)
        {
            TextAnimController anim = tmpText.GetComponent<TextAnimController>();
            if (anim == null)
            {
                anim = tmpText.gameObject.AddComponent<TextAnimController>();
            }

            if (anim != null)
            {
                anim.AnimateNumbers(tmpText, startAmount, targetAmount, onComplete, duration, delayStart);
            }
        }

        /// <summary>
        /// Skipping stops the animation and shows the target text it was heading for.
        /// </summary>
        public static void SkipAnimation(this TextMeshProUGUI tmpText)
        {
            TextAnimController anim = tmpText.GetComponent<TextAnimController>();
            if (anim != null)
            {
                anim.StopAnimation(string.Empty);
            }
        }

        public static void StopAnimation(this TextMeshProUGUI tmpText)
        {
            TextAnimController anim = tmpText.GetComponent<TextAnimController>();
            if (anim != null)
            {
                // Unlike SkipAnimation, this halts every coroutine on the controller directly
                // instead of calling its StopAnimation.
                anim.StopAllCoroutines();
            }
        }

    }
}
