/*
 * Raised when a string has no match for the pattern; ToString reports the event, attribute, value
 * and regex text.
 */
namespace Cyletix.UnityNxSignal
{
    class NxRegexNotMatchingException : NxParamRestrictionExeption
    {
        
        public string regex;
        public NxRegexNotMatchingException() : base()
        {
        }

        public override string ToString()
        {
            return "Regex not matching in event: " + this.event_type + " attribute: " + this.column_name + " value: " + this.value + " regex: "+ this.regex;
        }
    }
}
