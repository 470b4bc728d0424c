using System;
using System.Collections.Generic;

namespace SytaRel.Models
{
    /// <summary>
    /// A scan kept on disk, from which the results can be opened again or the scan resumed.
    /// </summary>
    public class ScanHistory
    {
        public string Key { get; set; }
        public string Uuid { get; set; }
        public string VolumeName { get; set; }
        public string FilePath { get; set; }
        public string ScanFolderPath { get; set; }
        public string SaveFilePath { get; set; }
        public string DeepFilePath { get; set; }
        public int ScanResultCode { get; set; }
        public int ScanDeepCode { get; set; }
        public int PartitionType { get; set; }
        public DiskPartitionType ScanPartitionType { get; set; }
        public FileSystemType? SystemType { get; set; }
        public DiskPartition Partition { get; set; }
        public HisSource Source { get; set; }
        public long FileCount { get; set; }
        public ulong FileSize { get; set; }
        public DateTime ScanTime { get; set; }
        public DateTime ScanDateTime { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsEnhancedVideoScan { get; set; }
        public Dictionary<FolderType, byte> FileTypeFilter { get; set; }
        public Dictionary<string, BitLockerStatus> Bitlockers { get; set; }
    }
}
