namespace SytaRel.Models
{
    /// <summary>
    /// A drive the rescue media can be written to.
    /// </summary>
    public class DeviceInfo
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// The disk number the rescue-media helper writes to.
        /// </summary>
        public int Index { get; set; }
    }

    /// <summary>
    /// What the rescue system reads to find this machine's disk and language.
    /// </summary>
    public class PEConfigInfo
    {
        public string PEGuid { get; set; }
        public string PELanguageKey { get; set; }
    }

    /// <summary>
    /// Where the rescue system image is downloaded from.
    /// </summary>
    public class ISOConfig
    {
        public string FileName { get; set; }
        public string Version { get; set; }
        public string DownloadUrl { get; set; }
        public string FileMD5 { get; set; }
    }

    /// <summary>
    /// The input the AI scan program reads.
    /// </summary>
    public class AIScanInfo
    {
        public int Task_id { get; set; }
        public string Log_folder { get; set; }
        public int Disk_index { get; set; }
        public long Disk_offset { get; set; }
        public ulong Total_size { get; set; }
        public int Device_type { get; set; }
        public int File_system { get; set; }
        public bool Interface_type { get; set; }
    }
}
