namespace BELNEZA.Keystone.UI
{
    /// <summary>
    /// The two layouts the screens are built for. Screens name them in several spellings; each
    /// spelling is the same value.
    /// </summary>
    public enum ScreenRatio
    {
        RATIO_4_3 = 0,
        RATIO_16_9 = 1,

        FourByThree = RATIO_4_3,
        STANDARDSCREEN = RATIO_4_3,

        SixteenByNine = RATIO_16_9,
        RATIO16x9 = RATIO_16_9,
        Ratio16x9 = RATIO_16_9,
        WIDE = RATIO_16_9,
        Ratio_630_by_338 = RATIO_16_9,
        Ratio_18_9 = RATIO_16_9
    }
}
