using System.Collections.Generic;

namespace SytaRel.Models
{
    /// <summary>
    /// The kind written before a frame in the scan engine's shared view.
    /// </summary>
    public enum FrameKind
    {
        Scan = 1
    }

    /// <summary>
    /// The scan engine's statistics (frame kind 7, JSON): a status 0 part is held until the next
    /// one, which is reported with it.
    /// </summary>
    public class GAHighCluster
    {
        public int Status { get; set; }
        public Dictionary<string, string> Dict { get; set; }
    }
}
