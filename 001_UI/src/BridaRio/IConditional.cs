using System.Collections.Generic;

namespace BridaRio
{
    /// <summary>
    /// A node of the condition graph (actor, ability, property, effect). Triggers and conditions
    /// walk it upwards through Parent and downwards through GetChildren, and read its variables.
    /// </summary>
    public interface IConditional
    {
        IConditional Parent { get; }
        GameplayCommon.CoreTypes CoreType { get; }
        List<IConditional> GetChildren();
        List<IConditional> GetTargets();
        List<IConditional> GetLastImmediateTargets();
        bool HasState(GameplayCommon.CoreStateKeys key, string value);
        IConditional GetContainer();
        Variables.ComparisonTypeWrapper GetVariable(Variables.ComparisonTypes comparisonType, string variableID);
    }
}
