using System.Text;
using UnityEngine;

/// <summary>
/// Contains utility methods for formatting ids as strings for the output manager class
/// </summary>
public static class OutputManagerUtility
{
    /// <summary>
    /// Formats an action id given unique descriptors of the action
    /// </summary>
    /// <param name="uniqueOwnerIndex">The unique ability id of action originator</param>
    /// <param name="sourceType">The type of input that is consuming the ability</param>
    /// <param name="source">The name of the source item</param>
    /// <param name="activationCount">The number of times this ability has been activated causing an action</param>
    /// <param name="primaryID">The primary id of the action, usually the turn it can to be</param>
    /// <param name="secondaryID">The secondary id of the action, used to differentiate actions from the same primary id</param>
    /// <returns>Returns an action id formatted as a string which can be used as a dictionary key</returns>
    public static string FormatActionID(int uniqueOwnerIndex, string sourceType, string source, int activationCount, int primaryID = 0, int secondaryID = -1)
    {
        // The layout is "(primary,secondary)" followed by type, source, owner index, "_" and
        // count, such as "(1,-1)(PR)Name4_0". OutputAction reads the whole primary number back
        // from the parentheses, and only one digit of the secondary.
        StringBuilder builder = new StringBuilder(100);
        builder.Append("(");
        builder.Append(primaryID);
        builder.Append(",");
        builder.Append(secondaryID);
        builder.Append(")");
        builder.Append(sourceType);
        builder.Append(source);
        builder.Append(uniqueOwnerIndex);
        builder.Append("_");
        builder.Append(activationCount);

        return builder.ToString();
    }

    /// <summary>
    /// Formats a group id from an action id
    /// </summary>
    /// <param name="aid">The action id to format the group id from</param>
    /// <returns>group id formatted as a string</returns>
    public static string FormatGroupIDFromActionID(string aid)
    {
        // Everything after the first ')' becomes the group, so actions differing only in primary
        // or secondary id share a group.
        int index = aid.IndexOf(')');
        if (index != -1)
        {
            return aid.Substring(index + 1);
        }

        return string.Empty;
    }

    /// <summary>
    /// Gets a unique action id that does not conflict with a previous action id
    /// </summary>
    /// <param name="uniqueOwnerIndex">The unique ability id of action originator</param>
    /// <param name="sourceType">The type of input that is consuming the ability</param>
    /// <param name="source">The name of the source item</param>
    /// <returns>Returns a unique action id</returns>
    public static string GetUniqueActionID(int uniqueOwnerIndex, string sourceType, string source)
    {
        if (OutputManager.Instance == null)
        {
            return string.Empty;
        }

        // Counting starts at 0 and goes up until an id is found that the manager has not stored.
        // Ids are only reserved once the action is stored, so two calls before storing return the
        // same id.
        int count = 0;

        string id = FormatActionID(uniqueOwnerIndex, sourceType, source, count);

        while (OutputManager.Instance.HasActionID(id))
        {
            id = FormatActionID(uniqueOwnerIndex, sourceType, source, ++count);
        }

        return id;
    }
}
