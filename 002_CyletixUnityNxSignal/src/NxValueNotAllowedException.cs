/*
 * Raised when a value lies outside a set of allowed values of any element type T; ToString lists
 * that set.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cyletix.UnityNxSignal
{
    class NxValueNotAllowedException<T> : NxParamRestrictionExeption 
    {
        public HashSet<T> allowed_params;
        public NxValueNotAllowedException() : base()
        {

        }

        public override string ToString()
        {
            string allowed_params_string = string.Empty;
            // allowed_params must be set or ToArray throws; entries join with " , ", so {a, b}
            // reads "a , b" in the set's order.
            foreach (T s in this.allowed_params.ToArray())
            {
                if(allowed_params_string.Length > 0)
                {
                    allowed_params_string += " , " ;
                }
                allowed_params_string += s;
            }

            return "Value not allowed in event: " + this.event_type + " attribute: " +
                this.column_name + " value: " + this.value + " allowed values: " + allowed_params_string;
        }

    }
}
