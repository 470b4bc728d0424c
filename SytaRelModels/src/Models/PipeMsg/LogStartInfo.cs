using System.Collections.Generic;

namespace SytaRel.Models.PipeMsg
{
    /// <summary>Start arguments of the log-report helper (sent as Base64 JSON on its command line).</summary>
    public sealed class LogStartInfo
    {
        public int UploadEn { get; set; }

        public string TempPath { get; set; }

        public List<string> UploadType { get; set; }
    }
}
