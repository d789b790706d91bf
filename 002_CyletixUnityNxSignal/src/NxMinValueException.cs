/*
 * Raised when a numeric value is below min_value, a boxed ValueType; ToString reports the event,
 * attribute, value and minimum.
 */
namespace Cyletix.UnityNxSignal
{
    class NxMinValueException : NxParamRestrictionExeption
    {
        public System.ValueType min_value;
        public NxMinValueException() : base()
        {

        }

        public override string ToString()
        {
            return "Value not allowed in event: " + this.event_type + " attribute: " + this.column_name + " value: " + this.value + " min value: " + this.min_value;
        }

    }
}
