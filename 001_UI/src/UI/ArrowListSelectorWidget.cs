/*
 * Cycles through a list of strings with the arrow selector. Each arrow press moves the index by
 * one and wraps at both ends. It then stores the matching string as the current option and
 * refreshes the label at once, unless the slide animation is on. GetCurrentIndex lets callers map
 * the shown text back to its list position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    //Specific widget for use with List of String options
    public class ArrowListSelectorWidget : ArrowSelectorWidgetController
    {
        #region Private Properties
        private int _currentIndex = 0;
        private List<string> _options;
        #endregion

        #region Public Methods
        /// <summary>
        /// The list is kept by reference, not copied. The first entry is shown at once, so the list
        /// needs at least one entry.
        /// </summary>
        public void Init(List<string> options)
        {
            _options = options;
            _currentIndex = 0;
            _currentOption = _options[_currentIndex];
            UpdateLabel();
        }
        #endregion

        #region Public Methods
        public int GetCurrentIndex()
        {
            return _currentIndex;
        }
        #endregion

        #region UI Events
        override protected void IncreaseSelection()
        {
            if (_options.Count <= 0)
            {
                return;
            }

            base.IncreaseSelection();

            // Wraps past the end: with 3 options, index 2 goes back to 0.
            if (_currentIndex + 1 >= _options.Count)
            {
                _currentIndex = 0;
            }
            else
            {
                _currentIndex = _currentIndex + 1;
            }
            _currentOption = _options[_currentIndex];
            // With _AnimateOut on, the label is not touched here. It keeps the old text until
            // ChangeValue copies in the new option.
            if (!_AnimateOut)
            {
                UpdateLabel();
            }
        }

        override protected void DecreaseSelection()
        {
            if (_options.Count <= 0)
            {
                return;
            }

            base.DecreaseSelection();
            // Wraps below the start: with 3 options, index 0 goes to 2.
            if (_currentIndex - 1 < 0)
            {
                _currentIndex = _options.Count - 1;
            }
            else
            {
                _currentIndex = _currentIndex - 1;
            }

            _currentOption = _options[_currentIndex];
            if (!_AnimateOut)
            {
                UpdateLabel();
            }
        }

        #endregion
    }
}
