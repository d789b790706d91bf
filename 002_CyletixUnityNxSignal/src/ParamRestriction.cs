namespace Cyletix.UnityNxSignal
{
    /// <summary>
    /// Interface For typecheckers and restrictions for event parameters
    /// validateValue function gets executed when analyticsmanager validates the event
    /// each typechecker or restriction has a corresponding exception that they should
    /// throw if the event parameter depending on the checker or restriction
    /// if exception is throwed when validating , the event wont be logged
    /// </summary>
    public interface ParamRestriction
    {
        void validateValue(object value);
    }
}
