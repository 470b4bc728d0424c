using System.Collections.Generic;

namespace SytaRel.Models
{
    public class Disk
    {
        public string Name { get; set; }
        public string Uuid { get; set; }
        public string DeviceId { get; set; }
        public int Index { get; set; }
        public ulong TotalSize { get; set; }
        public DiskType DiskType { get; set; }
        public string DiskPTType { get; set; }
        public bool IsExternal { get; set; }
        public bool IsBoot { get; set; }
        public string VendorName { get; set; }
        public string ProductName { get; set; }
        public List<DiskPartition> Children { get; set; }
    }

    /// <summary>
    /// A partition or location to scan. The first of a scan's partitions decides its flags.
    /// </summary>
    public class DiskPartition
    {
        public int Id { get; set; }
        public string Uuid { get; set; }
        public string HisUuid { get; set; }
        public string Name { get; set; }
        public string PartitionName { get; set; }
        public string DeviceId { get; set; }
        public string DosDeviceName { get; set; }
        public string MountPoint { get; set; }
        public string ScanFolder { get; set; }
        public string ScanThumbFolder { get; set; }
        public DiskPartitionType PartitionType { get; set; }
        public DiskPartitionType ScanPartitionType { get; set; }
        public string PartitionFileType { get; set; }
        public FileSystemType SystemType { get; set; }
        public DiskType DiskType { get; set; }
        public BitLockerStatus BitLockerStatus { get; set; }
        public int DiskIndex { get; set; }
        public long DiskOffset { get; set; }
        public ulong TotalSize { get; set; }
        public double FreeSize { get; set; }
        public bool IsSystemPartition { get; set; }
        public bool IsExternal { get; set; }
        public bool IsLostPartition { get; set; }
        public bool IsValid { get; set; }
        public bool IsDecry { get; set; }
        public bool IsSetVmemory { get; set; }
        public bool IsUsedDiskId { get; set; }
        public bool IsTsRaid { get; set; }
        public bool IsWorldProDrive { get; set; }
        public bool OnlyDeepScan { get; set; }
        public bool EnableSmallMemory { get; set; }
        public bool IsEnhancedVideoScan { get; set; }
        public ScanHistory History { get; set; }

        /// <summary>
        /// The disk type and file system as numbers, as the AI scan program reads them.
        /// </summary>
        public int EnumDiskType { get { return (int)DiskType; } }
        public int EnumSystemType { get { return (int)SystemType; } }
    }
}
