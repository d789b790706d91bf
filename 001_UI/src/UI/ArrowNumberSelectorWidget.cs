/*
 * Steps an integer value between a minimum and a maximum by a fixed increment, using the arrow
 * selector. A step that would leave the range wraps to the other bound. An optional change
 * callback runs after each arrow step. Init sets the range, start value and callback; if nothing
 * calls Init before Start, Start applies the default range of 0 to 250000.
 */
using UnityEngine;

namespace UI
{
    //Specific widget for use with numeric options
    public class ArrowNumberSelectorWidget : ArrowSelectorWidgetController
    {
        #region Private Properties
        private int _minAmount = 0;
        /// <summary>
        /// Step size for each arrow press, set in the inspector, 25 by default.
        /// </summary>
        [SerializeField]
        private int _IncrementAmount = 25;
        private int _maxAmount = 250000;
        private int _currentAmount = 0;
        private System.Action _onChange = null;
        private bool _initialized = false;
        #endregion

        #region Unity Methods
        private void Start()
        {
            if (!_initialized)
            {
                Init(_minAmount, _maxAmount);
            }
        }

        #endregion
        #region Public Methods
        public void Init(int minValue, int maxValue, int startValue = -1, System.Action onChange = null)
        {
            _minAmount = minValue;
            _maxAmount = maxValue;
            _onChange = onChange;
          

            // Only a start value strictly inside the range is kept. The default of -1, a value
            // equal to either bound, or one outside the range falls back to the minimum.
            if (startValue > _minAmount && startValue < _maxAmount)
            {
                SetSelection(startValue);
            }
            else
            {
                SetSelection(_minAmount);
            }
            _initialized = true;
        }
        #endregion

        #region Public Methods
        public int GetCurrentAmount()
        {
            return _currentAmount;
        }

        /// <summary>
        /// Sets the value directly, with no range check and no change callback. It updates the
        /// label at once, even when the slide animation is on.
        /// </summary>
        public void SetSelection(int amount)
        {
            _currentAmount = amount;
            _currentOption = _currentAmount.ToString();
            UpdateLabel();
        }
        #endregion

        #region UI Events
        override protected void IncreaseSelection()
        {
 
            base.IncreaseSelection();
            // A step past the maximum wraps to the minimum rather than clamping. With max 250000
            // and step 25, 249990 becomes 0, not 250000.
            if (_currentAmount + _IncrementAmount > _maxAmount)
            {
                _currentAmount = _minAmount;
            }
            else
            {
                _currentAmount = _currentAmount + _IncrementAmount;
            }
            _currentOption = _currentAmount.ToString();
            if (!_AnimateOut)
            {
                UpdateLabel();
            }

            // The callback runs in the same call as the step. With _AnimateOut on, the label can
            // still show the old value when it fires.
            if (_onChange != null)
            {
                _onChange();
            }
        }

        override protected void DecreaseSelection()
        {
           

            base.DecreaseSelection();
            // Likewise a step below the minimum jumps to the maximum: with min 0 and step 25, 10
            // becomes 250000.
            if (_currentAmount - _IncrementAmount < _minAmount)
            {
                _currentAmount = _maxAmount;
            }
            else
            {
                _currentAmount = _currentAmount - _IncrementAmount;
            }

            _currentOption = _currentAmount.ToString();
            if (!_AnimateOut)
            {
                UpdateLabel();
            }

            if (_onChange != null)
            {
                _onChange();
            }
        }

        #endregion
    }
}
