/*
 * Raised when a string is shorter than min_length; ToString reports the event, attribute,
 * offending value and minimum length.
 */
using System;

namespace Cyletix.UnityNxSignal
{
    class NxMinLengthException : NxParamRestrictionExeption
    {
        public int min_length;
        public NxMinLengthException() : base()
        {

        }

        public override string ToString()
        {
            return "String too short in event: " + this.event_type + " for attribute: " + this.column_name + " value: " + this.value + "min_length: " + this.min_length;
        }
    }
}
