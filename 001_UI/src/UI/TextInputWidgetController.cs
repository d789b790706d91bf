/*
 * Wraps an InputField. ValueHasChanged and OnEndEditText are public hooks that copy the field's
 * text into a cached value and forward to one registered callback each. Registering again replaces
 * the earlier callback instead of adding another.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class TextInputWidgetController : MonoBehaviour
    {

        [SerializeField]
        InputField _InputField;

        /// <summary>
        /// Only ValueHasChanged and ClearText update this value, so SetCurrentText reaches it only
        /// through the change hook.
        /// </summary>
        private string _currentText;

        private Action _onEndEdit;
        private Action _onValueChanged;

        public string GetCurrentText()
        {
            return _currentText;
        }

        public void SetCurrentText(string value)
        {
            if (_InputField != null)
            {
                _InputField.text = value;
            }
        }

        public void ValueHasChanged()
        {
		    _currentText = _InputField.text;
            if (_onValueChanged != null)
            {
                _onValueChanged();
            }
        }

        public void OnEndEditText()
        {
            // An edit that ends by cancelling skips the end-edit callback.
            if (_InputField.wasCanceled)
            {
                return;
            }

            if (_onEndEdit != null)
            {
                _onEndEdit();
            }
        }

        public void FocusOnInputField()
        {
            _InputField.ActivateInputField();
        }

        public void RegisterOnEndEdit(Action onEndEdit)
        {
            _onEndEdit = onEndEdit;
        }

        public void RegisterOnValueChanged(Action onValueChanged)
        {
            _onValueChanged = onValueChanged;
        }

        public void SetMaxText(int max)
        {
            _InputField.characterLimit = max;
        }

        public void ClearText()
        {
            _currentText = string.Empty;
            _InputField.text = string.Empty;
        }
    }
}
