namespace SytaRel.Models
{
    public class Disk
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A partition or location to scan. The first of a scan's partitions decides its flags.
    /// </summary>
    public class DiskPartition
    {
        public string Uuid { get; set; }
        public string Name { get; set; }
        public string MountPoint { get; set; }
        public string ScanFolder { get; set; }
        public DiskPartitionType PartitionType { get; set; }
        public DiskPartitionType ScanPartitionType { get; set; }
        public bool IsSystemPartition { get; set; }
        public bool EnableSmallMemory { get; set; }
        public bool IsEnhancedVideoScan { get; set; }
    }
}
