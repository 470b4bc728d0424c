namespace ValbeRia.Common
{
    /// <summary>
    /// Names the repair engines' output shares with the page that exports it.
    /// </summary>
    public sealed class Config
    {
        public static readonly Config Value = new Config();

        /// <summary>
        /// The folder beside a repaired document where the document engine puts the parts it found
        /// intact.
        /// </summary>
        public string DocumentCorrectFolder => RuntimeGuard.dpy(2051021764);
    }
}
