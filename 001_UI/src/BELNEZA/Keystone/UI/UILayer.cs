namespace BELNEZA.Keystone.UI
{
    /// <summary>
    /// The canvas layers of the main UI, from the back to the front. NONE stands for "no layer"
    /// (for example the layer ForceToggleLayers leaves alone).
    /// </summary>
    public enum UILayer
    {
        NONE,
        SCREEN,
        OVERLAY,
        POPUP,
        DIALOGUE,
        LOADING,
        CRITICAL
    }
}
