/*
 * Validation error for an attribute whose value is not a valid boolean; ToString reports the
 * event, attribute and value.
 */
namespace Cyletix.UnityNxSignal
{
    class NxBooleanValidationException : NxParamRestrictionExeption
    {
        public NxBooleanValidationException() : base()
        {

        }
        public override string ToString()
        {
            return "Invalid Boolean value in event: " + this.event_type + " attribute: " + this.column_name + " value: " + this.value;
        }
    }
}
