/*
 * Raised when event data lacks an attribute the event requires; ToString names required_attribute
 * and the event type.
 */
namespace Cyletix.UnityNxSignal
{
    class NxRequiredAttributeNotFoundException : NxValidationException
    {
        public string required_attribute;
        public NxRequiredAttributeNotFoundException() : base()
        {

        }

        public override string ToString()
        {
            return "Attribute: " + this.required_attribute + " not found for event: " + this.event_type;
        }

    }
}
