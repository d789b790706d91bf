namespace UI
{
    /// <summary>
    /// The visual states of a ButtonBaseController (see SetState). NONE is the state before the
    /// first SetState.
    /// </summary>
    public enum ButtonState
    {
        NONE,
        IDLE,
        DISABLED,
        SELECTED,
        GLOW,
        OFF
    }
}
