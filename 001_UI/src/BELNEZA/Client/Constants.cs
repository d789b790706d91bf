namespace BELNEZA.Client
{
    /// <summary>
    /// Client-side constants that text builders use.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Indexes into the "currency" sprite sheet used in &lt;sprite="currency" index=N&gt; tags, as
        /// the other text builders write them: 0 soft currency, 1 energy, 2 premium currency, which
        /// also pays the daily refresh of a campaign node.
        /// </summary>
        public enum ECurrency
        {
            SOFT = 0,
            GOLD = SOFT,
            LOCAL = SOFT,
            ENERGY = 1,
            FORGE = 2
        }

        /// <summary>
        /// Stars won on a campaign node; a node's value holds the count.
        /// </summary>
        public enum EStarStatus
        {
            NONE = 0,
            ONE = 1,
            TWO = 2,
            THREE = 3
        }
    }
}
