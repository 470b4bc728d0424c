using System.Collections.Generic;
using ProtoBuf;

namespace SytaRel.Models
{
    /// <summary>
    /// One batch of found files as the scan engine sends it.
    /// </summary>
    [ProtoContract]
    public class DiskDataWrapper
    {
        [ProtoMember(1)]
        public string Uuid { get; set; }
        [ProtoMember(2)]
        public List<DiskFile> File_list { get; set; }
    }
}
