/*
 * Raised when an attribute's value is null; its message names only the attribute and the event.
 */
namespace Cyletix.UnityNxSignal
{
    class NxNullValueExcpetion : NxParamRestrictionExeption
    {
        public NxNullValueExcpetion() : base()
        {

        }
        public override string ToString()
        {
            return "Null value for attribute: " + this.column_name + " in event: " + this.event_type;
        }

    }
}
