/*
 * Base class for the arrow selector widgets. The two public arrow handlers call the virtual
 * IncreaseSelection and DecreaseSelection. Subclasses override these: they call the base, which
 * starts the slide animation, and then change _currentOption. UpdateLabel copies _currentOption
 * into the text field, and ChangeValue makes that copy public for callers that refresh the label
 * later.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

namespace UI
{
    public class ArrowSelectorWidgetController : MonoBehaviour
    {
        [SerializeField]
        protected Animation _ArrowSelectorAnimator;
        [SerializeField]
        protected TextMeshProUGUI _CurrentOptionText;
        protected string _currentOption;

        protected const string CLIP_SLIDE_LEFT = "ArrowSelectorWidgetSlideLeft";
        protected const string CLIP_SLIDE_RIGHT = "ArrowSelectorWidgetSlideRight";
        protected const string CLIP_IDLE = "ArrowSelectorWidgetIdle";

        /// <summary>
        /// When true, arrow presses play the slide clips, and subclasses leave the label refresh to
        /// ChangeValue.
        /// </summary>
        [SerializeField]
        protected bool _AnimateOut = true;

        #region UI Event
        public void NextArrowClicked()
        {
            IncreaseSelection();
        }

        public void PreviousArrowClicked()
        {
            DecreaseSelection();
        }

        public void ChangeValue()
        {
            UpdateLabel();
        }

        virtual protected void IncreaseSelection()
        {

            if (_AnimateOut)
            {
                // PlayQueued starts the idle clip only after the slide clip finishes, which
                // returns the widget to rest.
                _ArrowSelectorAnimator.Play(CLIP_SLIDE_LEFT);
                _ArrowSelectorAnimator.PlayQueued(CLIP_IDLE);
            }
        }

        virtual protected void DecreaseSelection()
        {
            if (_AnimateOut)
            {
                _ArrowSelectorAnimator.Play(CLIP_SLIDE_RIGHT);
                _ArrowSelectorAnimator.PlayQueued(CLIP_IDLE);
 
            }
        }
        #endregion

        protected void UpdateLabel()
        {
            _CurrentOptionText.text = _currentOption;
        }
    }
}
