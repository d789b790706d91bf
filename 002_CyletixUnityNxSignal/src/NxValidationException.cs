/*
 * Root of the validation errors; event_type names the event being checked.
 */
using System;

namespace Cyletix.UnityNxSignal
{
    class NxValidationException : Exception
    {
        public string event_type;
        public NxValidationException() : base()
        {

        }
    }
}
