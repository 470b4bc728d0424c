namespace ValbeRia.Models
{
    /// <summary>
    /// The kinds of file the repair page repairs.
    /// </summary>
    public enum RepairType
    {
        Photo,
        Video,
        Audio,
        Document
    }

    public enum RepairStatus
    {
        Wait,
        Repairing,
        Success,
        Failed,
        Unrepaired
    }
}

namespace ValbeRia.Models
{
    /// <summary>
    /// Where the user is on the repair page; the leave report names the option chosen.
    /// </summary>
    public enum RepairOptionKind
    {
        None,
        Home,
        Repair,
        Retrieving,
        Standard,
        Advanced,
        AI
    }

    /// <summary>
    /// The encoder a bitmap is saved with.
    /// </summary>
    public enum ExportFormat
    {
        ToPng,
        Jpeg
    }
}
