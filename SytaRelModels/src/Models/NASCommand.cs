using System.Collections.Generic;
using ProtoBuf;

namespace SytaRel.Models
{
    public enum NASCommandType
    {
        ConfigServer,
        StartScan,
        Preview,
        Recovery
    }

    /// <summary>
    /// A request to the NAS engine, written to its shared memory.
    /// </summary>
    [ProtoContract]
    public class NASCommand
    {
        [ProtoMember(1)]
        public NASCommandType Type { get; set; }
        [ProtoMember(2)]
        public NASServerInfo ServerInfo { get; set; }
        [ProtoMember(3)]
        public List<string> Uuids { get; set; }
        [ProtoMember(4)]
        public int FilterType { get; set; }
        [ProtoMember(5)]
        public int ScanType { get; set; }
        [ProtoMember(6)]
        public RecoveryFileInfo FileInfo { get; set; }
    }

    [ProtoContract]
    public class NASServerInfo
    {
        [ProtoMember(1)]
        public string Ip { get; set; }
        [ProtoMember(2)]
        public int Port { get; set; }
        [ProtoMember(3)]
        public string Account { get; set; }
        [ProtoMember(4)]
        public string Pwd { get; set; }
    }

    [ProtoContract]
    public class RecoveryFileInfo
    {
        [ProtoMember(1)]
        public int Type { get; set; }
        [ProtoMember(2)]
        public ulong Size { get; set; }
        [ProtoMember(3)]
        public string Dest { get; set; }
        [ProtoMember(4)]
        public long CreateTime { get; set; }
        [ProtoMember(5)]
        public long ModifyTime { get; set; }
        [ProtoMember(6)]
        public List<StorageInfo> Storage { get; set; }
    }
}
