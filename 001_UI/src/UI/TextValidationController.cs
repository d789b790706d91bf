/*
 * Validates input text against a Config of length limits, a regex and an empty-field message, and
 * shows the result by recoloring TextToValidate and toggling a warning label. Init compiles the
 * configured pattern, or falls back to letters and digits only. OnValueChanged then validates each
 * change and stores the result that IsValid returns. OverrideValid sets that result directly and
 * shows a fixed invalid-name warning when it is false.
 */
using UnityEngine;
using System;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using TMPro;
using System.Text.RegularExpressions;

namespace UI
{
    public class TextValidationController : MonoBehaviour
    {
        public class Config
        {
            public string RegexPattern;
            public int MinCharacters;
            /// <summary>
            /// Limits are inclusive: with MinCharacters 3 and MaxCharacters 500, lengths 3 through
            /// 500 pass.
            /// </summary>
            public int MaxCharacters = 500;
            public string EmptyFieldMessageID = "ID_GLOBAL_WARNING_EMPTY_FIELD";
        }

        public TextController TextToValidate;
        public TMPro.TextMeshProUGUI WarningText;
        public Color DefaultTextColor;
        public Color InvalidTextColor;

        /// <summary>
        /// Used when the configured pattern is empty or fails to parse; it rejects spaces and
        /// symbols, so ab_1 fails.
        /// </summary>
        private const string DEFAULT_REGEX_PATTERN = "^[a-zA-Z0-9]+$";

        private Config _config;
        private bool _isValid = false;

        private Regex _validationRegex;

        /// <summary>
        /// Must run before OnValueChanged whenever TextToValidate is set, since Validate reads
        /// _config.
        /// </summary>
        public void Init(Config feedbackConfig)
        {
            _config = feedbackConfig;
            if (IsValidRegex(_config.RegexPattern))
            {
                _validationRegex = new Regex(_config.RegexPattern);
            }
            else
            {
                _validationRegex = new Regex(DEFAULT_REGEX_PATTERN);
            }
        }
        
        public void OverrideValid(bool valid)
        {
            _isValid = valid;
            if (valid)
            {
                ShowWarning(false, string.Empty);
            }
            else
            {
                ShowWarning(true, LocalizationManager.Instance.Localize("ID_17_USERNAME_INVALID_TEXT"));
            }

            ColorFeedback(valid);
        }

        public void OnValueChanged(string text)
        {
            _isValid = Validate(text);
            ColorFeedback(_isValid);
        }

        public bool IsValid()
        {
            return _isValid;
        }
        
        /// <summary>
        /// Checks run in this order: missing target, empty text, length, pattern. The first failure
        /// sets its warning and returns false, though a missing target returns false without any
        /// warning, and success hides the warning.
        /// </summary>
        bool Validate(string text)
        {
            if (TextToValidate == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(text))
            {
                ShowWarning(true, LocalizationManager.Instance.Localize(_config.EmptyFieldMessageID));

                return false;
            }

            // For example, with Min 3 and Max 12, the text ab fails, and the localized length
            // message receives 3 and 12 as its format arguments.
            if (text.Length < _config.MinCharacters || text.Length > _config.MaxCharacters)
            {
                ShowWarning(true,
                    string.Format(LocalizationManager.Instance.Localize("ID_17_NAME_WARNING_LENGTH"), _config.MinCharacters, _config.MaxCharacters));
                return false;
            }

            if (_validationRegex != null)
            {
                if (!_validationRegex.IsMatch(text))
                {
                    ShowWarning(true, LocalizationManager.Instance.Localize("ID_17_NAME_WARNING_INVALID_CHARACTERS"));

                    return false;
                }
            }

            ShowWarning(false, string.Empty);

            return true;
        }

        void ColorFeedback(bool valid)
        {
            if(valid)
            {
                if(TextToValidate != null)
                    TextToValidate.color = DefaultTextColor;
            } else
            {
                if (TextToValidate != null)
                    TextToValidate.color = InvalidTextColor;
            }
        }

        void ShowWarning(bool show, string text)
        {
            if(WarningText != null)
            {
                this.WarningText.text = text;
                this.WarningText.gameObject.SetActive(show);
            }
        }

        static bool IsValidRegex(string pattern)
        {
            if (string.IsNullOrEmpty(pattern)) return false;

            try
            {
                // Matching the empty string only forces the pattern to be parsed; an
                // ArgumentException marks the pattern as invalid.
                Regex.Match("", pattern);
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }
    }
}
