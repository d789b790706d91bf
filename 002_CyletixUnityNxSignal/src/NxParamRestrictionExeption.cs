/*
 * Base for errors tied to one attribute, carrying column_name and the rejected value.
 */
using System;

namespace Cyletix.UnityNxSignal
{
    class NxParamRestrictionExeption : NxValidationException
    {
        public string column_name;
        public System.Object value;
        public NxParamRestrictionExeption() : base()
        {

        }
    }
}
