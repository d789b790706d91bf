/*
 * Raised when a string exceeds max_length; ToString reports the event, attribute, value and limit,
 * such as a 6-character value against 5.
 */
namespace Cyletix.UnityNxSignal
{
    class NxMaxLengthException : NxParamRestrictionExeption
    {
        public int max_length;
        public NxMaxLengthException() : base()
        {
        }

        public override string ToString()
        {
            return "String too long in event: " + this.event_type + " for attribute: " + this.column_name + " value: " + this.value + " max_length: " + this.max_length;
        }
    }
}
