namespace UI {
   
    #region Enums
    /// <summary>
    /// Each type of item that can be flung up to the HUD after receiving it.
    /// </summary>
    public enum FXFlyingType {
        /// <summary>
        /// NONE is first, so a default-initialized field means no fly effect.
        /// </summary>
        NONE,
        ESSENCE,
        EMERALDS,
        ENERGY,
        PLAYER_XP,
        GENERIC
    };

    #endregion
}
