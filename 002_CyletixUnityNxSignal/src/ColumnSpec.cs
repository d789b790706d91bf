/*
 * Turns one column definition from a JSONObject into checks on event values. The constructor reads
 * the names, value source, type and required flag, then the limits for that type: a
 * StringRestriction for strings, an optional min and max for int and float, and none for boolean.
 * A JSONException or an unknown type is recorded in the error list rather than thrown.
 * validateValue later applies those limits to each value.
 */
using System;
using System.Collections.Generic;
using Cyletix.JSON;

namespace Cyletix.UnityNxSignal
{
    /// <summary>
    /// One column (event attribute) of the configuration: its name, the short name the payload
    /// uses, where its value comes from ("sdk", "developer", or a source the SDK does not fill),
    /// whether it is required, its type ("string", "int", "float" or "boolean") and its
    /// restrictions. Problems found while reading it are collected, not thrown: check isValid.
    /// </summary>
    public class ColumnSpec
    {
        private string columnName;
        private string shortName;
        private string valueSource = string.Empty;
        private string valueType;
        private bool required;
        private ParamRestriction stringRestriction;
        private object minValue;
        private object maxValue;
        private List<string> errors = new List<string>();

        public ColumnSpec(JSONObject json)
        {
            try
            {
                // The keys are read in this order, and the first failure jumps to the catch with
                // later fields left at their defaults: with no short name, valueSource stays
                // empty, valueType stays null, and only that one error is recorded.
                columnName = json.getString(EventKeys.COLUMN_NAME);
                shortName = json.getString(EventKeys.SHORT_NAME);
                valueSource = json.getString(EventKeys.VALUE_SOURCE);
                valueType = json.getString(EventKeys.VALUE_TYPE);
                // When the required key is absent, the flag is false and getBool is never called.
                required = json.has(EventKeys.REQUIRED) && json.getBool(EventKeys.REQUIRED);

                if (valueType == "string")
                {
                    stringRestriction = new StringRestriction(json);
                }
                else if (valueType == "int" || valueType == "float")
                {
                    if (json.has(EventKeys.RESTRICTION_MIN_VALUE))
                        minValue = json.getObject(EventKeys.RESTRICTION_MIN_VALUE);
                    if (json.has(EventKeys.RESTRICTION_MAX_VALUE))
                        maxValue = json.getObject(EventKeys.RESTRICTION_MAX_VALUE);
                    if ((minValue != null && !IsNumber(minValue)) || (maxValue != null && !IsNumber(maxValue)))
                        errors.Add("Limits of column " + columnName + " are not numbers");
                }
                else if (valueType != "boolean")
                {
                    errors.Add("Unknown type " + valueType + " of column " + columnName);
                }
            }
            catch (JSONException ex)
            {
                errors.Add(ex.Message);
            }
        }

        public string getColumnName()
        {
            return columnName;
        }

        public string getShortname()
        {
            return shortName;
        }

        public string getValueSource()
        {
            return valueSource;
        }

        public bool isRequired()
        {
            return required;
        }

        public bool isValid()
        {
            return errors.Count == 0;
        }

        public List<string> getErrors()
        {
            // This returns the list itself, not a copy, so anything added to it also makes
            // isValid() false.
            return errors;
        }

        /// <summary>
        /// Throws the NxParamRestrictionExeption that matches the first rule the value breaks:
        /// null, wrong type, then the string restrictions or the numeric limits.
        /// </summary>
        public void validateValue(object value)
        {
            if (value == null)
                throw new NxNullValueExcpetion();

            if (stringRestriction != null)
            {
                stringRestriction.validateValue(value);
                return;
            }

            if (valueType == "boolean")
            {
                // Only a real bool passes; the string "true" and the number 1 are both rejected.
                if (!(value is bool))
                    throw new NxBooleanValidationException { value = value };
                return;
            }

            // An int column accepts only integral CLR types, so 3.0 fails even though it is whole;
            // a float column accepts any numeric type, integers included.
            if (valueType == "int" ? !IsInteger(value) : !IsNumber(value))
                throw new NxValueTypeExcpetion { value = value, type_found = value.GetType(), type_expected = valueType };

            // The value and the limits are compared as doubles, so types can mix: an int 7 against
            // a max of 6.5 gives 7.0 > 6.5 and throws NxMaxValueException. Both limits are
            // inclusive.
            double number = Convert.ToDouble(value);
            if (minValue != null && number < Convert.ToDouble(minValue))
                throw new NxMinValueException { value = value, min_value = (ValueType)minValue };
            if (maxValue != null && number > Convert.ToDouble(maxValue))
                throw new NxMaxValueException { value = value, max_value = (ValueType)maxValue };
        }

        /// <summary>
        /// Covers the eight built-in integral types; char and bool do not count.
        /// </summary>
        private static bool IsInteger(object value)
        {
            return value is int || value is long || value is short || value is byte
                || value is uint || value is ulong || value is ushort || value is sbyte;
        }

        private static bool IsNumber(object value)
        {
            return IsInteger(value) || value is float || value is double || value is decimal;
        }
    }
}
