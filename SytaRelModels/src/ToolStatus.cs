namespace SytaRel.Models
{
    /// <summary>
    /// The enum ToolStatus
    /// </summary>
    public enum ToolStatus
    {
        /// <summary>
        /// idle: ready to download or start
        /// </summary>
        Normal,
        /// <summary>
        /// downloading: further clicks are ignored
        /// </summary>
        Locked,
        /// <summary>
        /// unpacking or starting
        /// </summary>
        Installing,
        /// <summary>
        /// the tool did not start
        /// </summary>
        InstallFailed,
        /// <summary>
        /// the package could not be downloaded (network, disk space, other)
        /// </summary>
        DownloadFailed
    }
}
