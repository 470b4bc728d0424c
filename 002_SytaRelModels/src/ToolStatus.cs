namespace SytaRel.Models
{
    /// <summary>
    /// The enum ToolStatus
    /// </summary>
    public enum ToolStatus
    {
        /// <summary>
        /// none
        /// </summary>
        None,
        /// <summary>
        /// downloading
        /// </summary>
        Downloading,
        /// <summary>
        /// starting
        /// </summary>
        Starting,
        /// <summary>
        /// fail network
        /// </summary>
        Fail_Network,
        /// <summary>
        /// fail diskspace
        /// </summary>
        Fail_Diskspace,
        /// <summary>
        /// fail other
        /// </summary>
        Fail_Other
    }
}
