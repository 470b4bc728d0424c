namespace SytaRel.Models
{
    /// <summary>Input of the AI scan helper: the partition to scan (written as JSON to its input file).</summary>
    public sealed class AIScanInfo
    {
        public int Task_id { get; set; }

        public string Log_folder { get; set; }

        public int Disk_index { get; set; }

        public long Disk_offset { get; set; }

        public double Total_size { get; set; }

        public int Device_type { get; set; }

        public int File_system { get; set; }

        public bool Interface_type { get; set; }
    }
}
