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
