/*
 * Raised when a value has the wrong type; ToString shows the expected type name and the runtime
 * Type found, such as expected string, found System.Int32.
 */
using System;

namespace Cyletix.UnityNxSignal
{
    class NxValueTypeExcpetion : NxParamRestrictionExeption
    {
        public string type_expected;
        public Type type_found;
        public NxValueTypeExcpetion() : base()
        {

        }

        public override string ToString()
        {
            return "Invalid value found in event: " + this.event_type + " for attribute: " + this.column_name + " expected: " + this.type_expected + " found: " + this.type_found;
        }
    }
}
