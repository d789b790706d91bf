/*
 * Raised when event data carries an attribute the event does not define; ToString names that
 * attribute and the event.
 */
namespace Cyletix.UnityNxSignal
{
    class NxUndefinedAttributeException : NxValidationException
    {
        public string undefined_attribute;
        public NxUndefinedAttributeException() : base()
        {

        }

        public override string ToString()
        {
            return "Undefined attribute: " + this.undefined_attribute + " for event: " + this.event_type;
        }

    }
}
