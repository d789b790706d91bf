/*
 * Drives one dialogue portrait slot: it loads a character's portrait prefab as a child, tints it
 * for active or inactive speakers, and plays fade and slide animations. SetPortrait compares the
 * requested name with CharacterName to choose a transition. The choices are an instant swap, a
 * fade to empty, a retint only, a cross-fade between two names with the same base, a first
 * fade-in, or a fade-out followed by a fade-in. Fades are Animation clips started through
 * PlayWithCallback coroutines, and slides use AnimCurveTool. StopAnimations jumps any running fade
 * to its end and removes a cross-fade clone.
 */
using UnityEngine;
using System.Collections;
using System;
using BELNEZA.Keystone;
using UI;
using static BELNEZA.AssetManager;

namespace Dialogs
{
    public class PortraitController : MonoBehaviour
    {
        private const string BOOL_SHAKE = "Shake";
        private const float SHAKE_TIME = 2.0f;
        /// <summary>
        /// Clip names looked up on the Animation component.
        /// </summary>
        private const string FADE_IN = "PortraitFadeIn";
        private const string FADE_OUT = "PortraitFadeOut";

        /// <summary>
        /// Updated at different moments depending on the path. It changes before the fade-out when
        /// switching characters, inside the callback when fading to empty, and only after both
        /// fades in a cross-fade.
        /// </summary>
        public string CharacterName { get; private set; }

        public Color ActiveColor { get; set; }
        public Color InactiveColor { get; set; }

        private GameObject _portrait;
        private Animation _animation;
        private AnimCurveTool _curveTool;
        private RectTransform _rectTransform;
        private CanvasGroup _canvasGroup;

        private GameObject _crossFadeClone;

        /// <summary>
        /// One-shot flag that the next FadeOut consumes. SetPortrait clears it on the
        /// same-character, cross-fade and first-show paths.
        /// </summary>
        private bool _slideOffScreen = false;
        private Vector3 _offScreenPos = Vector3.zero;

        private void Awake()
        {
            _animation = GetComponent<Animation>();
            _curveTool = GetComponent<AnimCurveTool>();
            _canvasGroup = GetComponent<CanvasGroup>();
            _rectTransform = GetComponent<RectTransform>();

            if(_animation == null || _curveTool == null || _canvasGroup == null || _rectTransform == null)
            {
                Debug.LogError("Portrait is not set up properly!");
            }
        }

        public void SetPortrait(string character, bool active, bool immediate, Action onComplete = null)
        {   
            // Clears any offset left by a slide before a new transition starts.
            _rectTransform.anchoredPosition = Vector2.zero;

            if(immediate)
            {
                CharacterName = character;
                SetCharacter(character);
                SetImageActive(active);

                if(onComplete != null)
                {
                    onComplete();
                }

                // Alpha is set directly because no fade plays: 1 for a named character, 0 for
                // none.
                if(!string.IsNullOrEmpty(character))
                {
                    _canvasGroup.alpha = 1.0f;
                }
                else
                {
                    _canvasGroup.alpha = 0.0f;
                }
            }
            else if(string.IsNullOrEmpty(character))
            {
                FadeOut(() =>
                {
                    CharacterName = character;
                    SetCharacter(character);
                    SetImageActive(active);

                    if(onComplete != null)
                    {
                        onComplete();
                    }
                });
            }
            else if(CharacterName != null && CharacterName == character)
            {
                _slideOffScreen = false;
                SetImageActive(active);

                if(onComplete != null)
                {
                    onComplete();
                }
            }
            else if(CharacterName != null && CheckSameCharacter(CharacterName, character))
            {
                _slideOffScreen = false;
                StartCoroutine(CrossFadeRoutine(character, active, onComplete));
            }
            else if(CharacterName == null)
            {
                _slideOffScreen = false;
                CharacterName = character;
                SetCharacter(character);
                SetImageActive(active);

                FadeIn(() =>
                {
                    if(onComplete != null)
                    {
                        onComplete();
                    }
                });
            }
            else
            {
                CharacterName = character;

                FadeOut(() =>
                {
                    SetCharacter(character);
                    SetImageActive(active);

                    FadeIn(() =>
                    {
                        if(onComplete != null)
                        {
                            onComplete();
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Slides from the current position to the target. After the callback, anchoredPosition is
        /// reset to zero, so the portrait snaps back to its slot once the slide ends.
        /// </summary>
        public void MoveTo(Vector3 targetPos, Action onComplete = null)
        {
            _curveTool.Animate(transform.position, targetPos, () =>
            {
                if(onComplete != null)
                {
                    onComplete();
                }

                _rectTransform.anchoredPosition = Vector2.zero;
            }, 1);
        }

        /// <summary>
        /// Slides in from the given off-screen point to the current position, then resets to the
        /// slot as MoveTo does.
        /// </summary>
        public void MoveFromOffScreen(Vector3 offScreenPos, Action onComplete = null)
        {
            _curveTool.Animate(offScreenPos, transform.position, () =>
            {
                if(onComplete != null)
                {
                    onComplete();
                }

                _rectTransform.anchoredPosition = Vector2.zero;
            }, 1);
        }

        public void SetSlideOffScreen(bool shouldSlide, Vector3 offScreenPos)
        {
            _slideOffScreen = shouldSlide;
            _offScreenPos = offScreenPos;
        }

        public void Shake()
        {
        }

        public void FadeIn(Action onComplete = null)
        {
            StartCoroutine(_animation.PlayWithCallback(FADE_IN, () =>
            {
                if(onComplete != null)
                {
                    onComplete();
                }
            }));
        }

        public void FadeOut(Action onComplete = null)
        {
            // The slide runs alongside the fade, and only the fade's completion calls onComplete.
            if(_slideOffScreen)
            {
                _slideOffScreen = false;

                MoveTo(_offScreenPos);
            }

            StartCoroutine(_animation.PlayWithCallback(FADE_OUT, () => 
            {
                if(onComplete != null)
                {
                    onComplete();
                }
            }));
        }

        /// <summary>
        /// Forces a running fade to its final frame and samples it, so the portrait is left fully
        /// faded rather than mid-animation.
        /// </summary>
        public void StopAnimations()
        {
            _curveTool.StopAnimation();

            if(_animation.IsPlaying(FADE_OUT))
            {
                _animation[FADE_OUT].time = _animation[FADE_OUT].length;
                _animation.Sample();
            }
            else if(_animation.IsPlaying(FADE_IN))
            {
                _animation[FADE_IN].time = _animation[FADE_IN].length;
                _animation.Sample();
            }

            _animation.Stop();
            // Stops the PlayWithCallback coroutines and any CrossFadeRoutine running on this
            // object.
            StopAllCoroutines();

            if(_crossFadeClone != null)
            {
                GameObject.Destroy(_crossFadeClone);
            }
        }

        /// <summary>
        /// Always removes the current portrait first. A null name, or a load that returns null,
        /// leaves the slot empty.
        /// </summary>
        private void SetCharacter(string character)
        {
            if(_portrait != null)
            {
                Destroy(_portrait);
            }

            if(character == null)
            {
                return;
            }

            _portrait = UIManager.LoadPrefabAbsolute("Dialog_Bundle/Portraits/" + character, true, true, AssetStorage.TEMPORARY);

            if(_portrait == null)
            {
                return;
            }

            _portrait.transform.SetParent(transform, false);
        }

        /// <summary>
        /// Expects an Image on the portrait root. FX controllers in its children play while active
        /// and stop otherwise.
        /// </summary>
        private void SetImageActive(bool active)
        {
            if(_portrait == null)
            {
                return;
            }

            var image = _portrait.GetComponent<UnityEngine.UI.Image>();

            if (active)
            {
                image.color = ActiveColor;
            }
            else
            {
                image.color = InactiveColor;
            }

            var fxs = _portrait.GetComponentsInChildren<FXUIController>();

            if(fxs != null)
            {
                for(var i = 0; i < fxs.Length; i++)
                {
                    if(active)
                    {
                        fxs[i].PlayEC();
                    }
                    else
                    {
                        fxs[i].StopEC();
                    }
                }
            }
        }

        /// <summary>
        /// Compares the part before the first underscore, e.g. "Hero_Angry" and "Hero_Happy" both
        /// give "Hero". A name with no underscore is compared whole.
        /// </summary>
        private bool CheckSameCharacter(string a, string b)
        {
            int ia = a.IndexOf('_');
            int ib = b.IndexOf('_');
            return (ia < 0 ? a : a.Substring(0, ia)) == (ib < 0 ? b : b.Substring(0, ib));
        }

        /// <summary>
        /// Clones this whole object, including the current portrait, under the same parent. The
        /// clone fades out while this object loads the new portrait and fades in. The routine waits
        /// until both callbacks have raised the counter to 2.
        /// </summary>
        private IEnumerator CrossFadeRoutine(string character, bool active, Action onComplete)
        {
            _crossFadeClone = GameObject.Instantiate(gameObject);
            _crossFadeClone.transform.SetParent(transform.parent, false);
            PortraitController controller = _crossFadeClone.GetComponent<PortraitController>();
            // Kept in a local because a later cross-fade may overwrite _crossFadeClone; the field
            // is cleared only if it still points to this clone.
            GameObject clone = _crossFadeClone;

            int animsComplete = 0;
            controller.FadeOut(() =>
            {
                animsComplete ++;

                Destroy(clone);
            });

            SetCharacter(character);
            SetImageActive(active);
            FadeIn(() => 
            {
                animsComplete ++;
            });

            while(animsComplete < 2)
            {
                yield return null;
            }

            if(onComplete != null)
            {
                onComplete();
            }

            if(_crossFadeClone == clone)
            {
                _crossFadeClone = null;
            }
            CharacterName = character;
        }
    }
}
