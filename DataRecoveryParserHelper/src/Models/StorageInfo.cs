using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace SytaRel.Models
{
    /// <summary>
    /// One stretch of a NAS file's data, as the NAS engine lists it in a file's storage data.
    /// </summary>
    [ProtoContract]
    public class StorageInfo
    {
        [ProtoMember(1)]
        public string Storages { get; set; }

        /// <summary>
        /// The storage data holds the stretches separated by ';'; empty entries are dropped.
        /// </summary>
        public static List<string> ParseStoragesData(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return new List<string>();
            }
            return data.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }
    }
}
