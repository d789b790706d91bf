/*
 * Drives a button's Animator from pointer events and from a logical ButtonState. Awake caches the
 * Button, the Animator and an optional FX controller on the same object. Pointer down, up and exit
 * set the "Press" parameter only while the button is interactable, and pointer up also reports to
 * telemetry and fires FX. SetState maps each state to the interactable flag plus the IconOn,
 * Active, Selected and Glow animator booleans.
 */
using BELNEZA.Telemetry;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class ButtonBaseController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        #region UI Properties
        private Button _button = null;
        private Animator _anim = null;
        private FXUIController _fxController = null;
        #endregion

        #region private properties
        /// <summary>
        /// Last state applied by SetState, used to skip repeat calls with the same state.
        /// </summary>
        private ButtonState _buttonState = ButtonState.IDLE;
        #endregion
        #region Public Properties
        public Button Button { get { return _button; } }
        #endregion

        #region Unity Methods
        /// <summary>
        /// Awake only logs when the Button or Animator is missing. The pointer handlers and
        /// SetState use both, so the prefab must carry them on this GameObject.
        /// </summary>
        private void Awake()
        {
            _button = GetComponent<Button>();
            if (_button == null)
            {
                Debug.LogError("Base button does not have a button component.");
            }

            _anim = GetComponent<Animator>();
            if (_anim == null)
            {
                Debug.LogError("Base button does not have an animator component.");
            }
            // The FX controller is optional; each use of it is null-checked.
            _fxController = GetComponent<FXUIController>();
        }

        /// <summary>
        /// Resetting to NONE keeps the first SetState call after re-enabling from being skipped as
        /// a repeat, so the animator flags are applied again even if the state is unchanged.
        /// </summary>
        private void OnDisable()
        {
            _buttonState = ButtonState.NONE;
        }

        #endregion

        #region UI Event Delegates
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!this._button.interactable)
            {
                return;
            }

            _anim.SetBool("Press", true);

            if (_fxController != null)
            {
                _fxController.OnFXEvent(FXEventType.BUTTON_DOWN);
            }

        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!this._button.interactable)
            {
                return;
            }

            // Release clears the pressed look. It is also where the press is reported to
            // telemetry, when a telemetry manager exists.
            _anim.SetBool("Press", false);

            if (TelemetryManager.Instance != null)
            {
                TelemetryManager.Instance.ButtonPressed(this._button);
            }
            if (_fxController != null)
            {
                _fxController.OnFXEvent(FXEventType.BUTTON_UP);
            }
        }

        /// <summary>
        /// Leaving the button clears the pressed look without firing FX or telemetry.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (!this._button.interactable)
            {
                return;
            }

            _anim.SetBool("Press", false);
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Returns early when the state equals the last one applied. A state with no case below,
        /// such as NONE, is only recorded.
        /// </summary>
        public void SetState(ButtonState state)
        {
            if (_buttonState == state)
            {
                return;
            }

            _buttonState = state;

            switch (state)
            {
                case ButtonState.IDLE:
                    _button.interactable = true;
                    _anim.SetBool("IconOn", true);
                    _anim.SetBool("Active", true);
                    _anim.SetBool("Selected", false);
                    _anim.SetBool("Glow", false);
                    break;
                case ButtonState.DISABLED:
                    _button.interactable = false;
                    _anim.SetBool("IconOn", true);
                    _anim.SetBool("Active", false);
                    _anim.SetBool("Selected", false);
                    _anim.SetBool("Glow", false);
                    break;
                // OFF hides the icon and blocks input but keeps Active true. DISABLED, by
                // contrast, keeps the icon and clears Active.
                case ButtonState.OFF:
                    _button.interactable = false;
                    _anim.SetBool("IconOn", false);
                    _anim.SetBool("Active", true);
                    _anim.SetBool("Selected", false);
                    _anim.SetBool("Glow", false);
                    break;
                case ButtonState.SELECTED:
                    _button.interactable = true;
                    _anim.SetBool("IconOn", true);
                    _anim.SetBool("Active", true);
                    _anim.SetBool("Selected", true);

                    _anim.SetBool("Glow", false);
                    break;
                case ButtonState.GLOW:
                    _button.interactable = true;
                    _anim.SetBool("IconOn", true);
                    _anim.SetBool("Active", true);
                    _anim.SetBool("Selected", false);

                    _anim.SetBool("Glow", true);
                    break;
            }
        }
        #endregion
    }
}
