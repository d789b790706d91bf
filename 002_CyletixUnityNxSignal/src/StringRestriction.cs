/*
 * Checks one event parameter against string rules read from its JSON definition: an allowed-value
 * set, a regex, a maximum length and a minimum length. validateValue first rejects null and
 * non-string values, then applies the rules in that order and throws the exception of the first
 * one that fails; passing all of them returns normally. The thrown exceptions carry the value and
 * the rule's limit, not column_name or event_type.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Cyletix.JSON;

namespace Cyletix.UnityNxSignal
{
    class StringRestriction : ParamRestriction
    {
        string pattern;
        /// <summary>
        /// -1 marks a length limit that the definition did not set.
        /// </summary>
        int length = -1;
        int minimumLength = -1;
        HashSet<string> validValues;

        public StringRestriction(JSONObject jsonObject)
        {
            if (jsonObject.has(EventKeys.RESTRICTION_PATTERN))
            {
                pattern = jsonObject.getString(EventKeys.RESTRICTION_PATTERN);
            }
            if (jsonObject.has(EventKeys.RESTRICTION_LENGTH))
            {
                this.length = jsonObject.getInt(EventKeys.RESTRICTION_LENGTH);
            }
            if (jsonObject.has(EventKeys.RESTRICTION_LENGTH_MIN))
            {
                this.minimumLength = jsonObject.getInt(EventKeys.RESTRICTION_LENGTH_MIN);
            }
            if (jsonObject.has(EventKeys.RESTRICTION_VALID_VALUES))
            {
                // Elements are read as strings; duplicates collapse in the set, and the later
                // membership test is case-sensitive.
                JSONArray validValuesJsonArray = jsonObject.getJSONArray(EventKeys.RESTRICTION_VALID_VALUES);
                this.validValues = new HashSet<string>();
                for (int i = 0; i < validValuesJsonArray.length(); i++)
                {
                    string validValue = validValuesJsonArray.getString(i);
                    this.validValues.Add(validValue);
                }

            }
        }

        public void validateValue(object value)
        {
            if (value != null)
            {
                if (value is string)
                {
                    string stringValue = value as string;
                    if (this.validValues != null)
                    {
                        if (!this.validValues.Contains(stringValue))
                        {
                            throw new NxValueNotAllowedException<string>
                            {
                                value = stringValue,
                                allowed_params = this.validValues
                            };
                        }

                    }

                    if (pattern != null)
                    {
                        // An invalid pattern throws ArgumentException here, on each validation
                        // rather than when the restriction is built. The pattern is unanchored
                        // unless it says otherwise, so one match anywhere passes: [0-9] accepts
                        // "ab1".
                        Regex rgx = new Regex(pattern);
                        MatchCollection matches = rgx.Matches(stringValue);
                        if (matches.Count <= 0)
                        {
                            throw new NxRegexNotMatchingException
                            {
                                regex = pattern,
                                value = stringValue
                            };
                        }
                    }
                    if (this.length != -1)
                    {
                        // The maximum is inclusive: with length 5, "abcde" passes and "abcdef"
                        // throws.
                        if (stringValue.Length > this.length)
                        {
                            throw new NxMaxLengthException
                            {
                                value = stringValue,
                                max_length = this.length
                            };
                        }
                    }

                    if (this.minimumLength != -1)
                    {
                        // The minimum is inclusive as well: with a minimum of 2, "a" throws and
                        // "ab" passes.
                        if (stringValue.Length < this.minimumLength)
                        {
                            throw new NxMinLengthException
                            {
                                value = stringValue,
                                min_length = this.minimumLength
                            };
                        }
                    }
                }
                else
                {
                    // Any non-string value, such as an int 5, fails here with type_found
                    // System.Int32 before the rules are checked.
                    throw new NxValueTypeExcpetion
                    {
                        type_found = value.GetType(),
                        type_expected = "string"
                    };
                }
            }
            else
            {
                // Null fails every restriction, so a null value never reaches the string rules.
                throw new NxNullValueExcpetion();
            }
        }

    }
}
