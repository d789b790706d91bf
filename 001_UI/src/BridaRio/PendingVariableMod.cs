/*
 * Plain data holder that pairs two string ids with a Variables.ComparisonTypeWrapper value.
 */
using UnityEngine;

namespace BridaRio
{
    public class PendingVariableMod
    {
         
        public string LookpID;
        public string VariableID;
        public Variables.ComparisonTypeWrapper Var;
    }
}
