/*
 * Drives a fade overlay. FadeOut activates it to cover the UI and FadeIn uncovers it, through an
 * animator trigger or, when Init chose to skip animation, by setting the image alpha at once.
 * Counters of pending fades let overlapping requests share one overlay: it is hidden only when a
 * fade-in completes with no fade-in or fade-out still pending. Init should run first, since it
 * sets the skip mode and starts the object inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Events;

namespace BELNEZA.Keystone.UI
{
    public class FaderController : MonoBehaviour
    {
        public enum State
        {
            FADE_IN_IDLE, // In idle don't have to worry about cleanup
            FADING_OUT,
            FADE_OUT_IDLE,
            FADING_IN
        }

        public Image Image;
        public Animator Animator;
        /// <summary>
        /// Set on every FadeOut and cleared only when the overlay is finally hidden.
        /// </summary>
        public bool Fading;

        private bool _skipAnimation;
        /// <summary>
        /// Fades started whose completion callback has not yet run.
        /// </summary>
        private int _fadeOutCount;
        private int _fadeInCount;
        private State _faderState;

        public State FaderState
        {
            get
            {
                return _faderState;
            }
        }

        public void Init(bool skipAnimation = false)
        {
            _skipAnimation = skipAnimation;

            if (_skipAnimation)
            {
                Animator.enabled = false;
            }

            gameObject.SetActive(false);
        }

        public void FadeOut(bool hasThrobber = false, System.Action onComplete = null)
        {
            if (hasThrobber)
            {
                // Places the overlay just before the last sibling, so the child in the last slot
                // draws above it.
                gameObject.transform.SetSiblingIndex(gameObject.transform.parent.childCount - 2);
            }
            else
            {
                gameObject.transform.SetAsLastSibling();
            }

            gameObject.SetActive(true);

            Fading = true;
            _fadeOutCount++;
            _faderState = State.FADING_OUT;

            TriggerAnimator("FadeOut", delegate
            {
                _faderState = State.FADE_OUT_IDLE;
                _fadeOutCount--;

                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }

        public void FadeIn(System.Action<bool> onFadeIn = null)
        {
            _fadeInCount++;

            _faderState = State.FADING_IN;
            TriggerAnimator("FadeIn", delegate
            {
                _faderState = State.FADE_IN_IDLE;
                _fadeInCount--;

                bool onFadeInSucceed = false;

                // If no FadeIns or FadeOuts are pending
                if (_fadeInCount == 0 && _fadeOutCount == 0)
                {
                    gameObject.SetActive(false);
                    Fading = false;
                    onFadeInSucceed = true;
                }

                if (onFadeIn != null)
                {
                    onFadeIn(onFadeInSucceed);
                }
            });
        }

        void TriggerAnimator(string trigger, System.Action onComplete = null)
        {
            // In skip mode the "FadeOut" trigger makes the image opaque and any other trigger
            // makes it transparent. The callback then runs synchronously, before FadeOut or FadeIn
            // returns.
            if (_skipAnimation)
            {
                if (trigger == "FadeOut")
                {
                    ToggleTransparency(false);
                }
                else
                {
                    ToggleTransparency(true);
                }

                if (onComplete != null)
                {
                    onComplete();
                }

                return;
            }

            // The coroutine runs on this component, so deactivating this object stops it before
            // its callback can lower the counters.
            StartCoroutine(Animator.TriggerWithCallback(trigger, delegate
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }));
        }

        void ToggleTransparency(bool transparent)
        {
            Color color = Image.color;
            if (transparent)
            {
                color.a = 0.0f;
            }
            else
            {
                color.a = 1.0f;
            }
            Image.color = color;
        }
    }
}
