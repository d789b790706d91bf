/*
 * Raised when a numeric value exceeds max_value, held as a boxed ValueType so any numeric type
 * fits; ToString shows both.
 */
namespace Cyletix.UnityNxSignal
{
    class NxMaxValueException : NxParamRestrictionExeption
    {
        public System.ValueType max_value;
        public NxMaxValueException() : base()
        {

        }

        public override string ToString()
        {
            return "Value not allowed in event: " + this.event_type + " attribute: " + this.column_name + " value: " + this.value + " max value: " + this.max_value;
        }

    }
}
