/*
 * Validation error for an unknown event type; its message names only event_type.
 */
namespace Cyletix.UnityNxSignal
{
    class NxInvalidEventTypeException : NxValidationException
    {
        public NxInvalidEventTypeException() : base()
        {

        }
        public override string ToString()
        {
            return "Event not found: " + this.event_type;
        }
    }
}
