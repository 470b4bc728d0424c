using System.Collections.Generic;
using ProtoBuf;

namespace SytaRel.Models
{
    public enum ProgressType
    {
        Size,
        Program,
        Recover,
        Completed
    }

    public enum ProgressSubType
    {
        None,
        NeedFullPackAndRefillEmptyDirs
    }

    /// <summary>
    /// The scan engine's progress of its current step.
    /// </summary>
    [ProtoContract]
    public class ProgressInfo
    {
        [ProtoMember(1)]
        public ProgressType Type { get; set; }
        [ProtoMember(2)]
        public ProgressSubType Sub_type { get; set; }
        [ProtoMember(3)]
        public long Progress { get; set; }
        [ProtoMember(4)]
        public long Total { get; set; }
    }

    [ProtoContract]
    public class ScanResult
    {
        [ProtoMember(1)]
        public int Code { get; set; }
    }

    /// <summary>
    /// What a scan in small memory mode has found so far.
    /// </summary>
    [ProtoContract]
    public class SmallMemoryInfo
    {
        [ProtoMember(1)]
        public long FileCount { get; set; }
        [ProtoMember(2)]
        public long TotalFileSize { get; set; }
    }

    /// <summary>
    /// The NAS engine's status, progress and, in a scan buffer, a batch of found files.
    /// </summary>
    [ProtoContract]
    public class NASCommon
    {
        [ProtoMember(1)]
        public int Status { get; set; }
        [ProtoMember(2)]
        public int Errcode { get; set; }
        [ProtoMember(3)]
        public double Progress { get; set; }
        [ProtoMember(4)]
        public byte[] Buffer { get; set; }
    }

    [ProtoContract]
    public class NASVoume : SelectedBindBase
    {
        [ProtoMember(1)]
        public string Uuid { get; set; }
        [ProtoMember(2)]
        public string VolumeName { get { return Name; } set { Name = value; } }
        [ProtoMember(3)]
        public string PartitionFileType { get; set; }
        [ProtoMember(4)]
        public ulong TotalSize { get; set; }
    }

    [ProtoContract]
    public class NASVoumeList
    {
        [ProtoMember(1)]
        public List<NASVoume> Volumes { get; set; }
    }
}

namespace SytaRel.Models.Cloud
{
    [ProtoContract]
    public class PhoneInfo
    {
        [ProtoMember(1)]
        public int Id { get; set; }
        [ProtoMember(2)]
        public string Name { get; set; }
    }

    [ProtoContract]
    public class PhoneInfoList
    {
        [ProtoMember(1)]
        public List<PhoneInfo> Phones { get; set; }
    }
}
