using System.Collections.Generic;

namespace SytaRel.Models
{
    /// <summary>
    /// The program's downloadable settings file. Sizes are in megabytes, times in seconds; a null
    /// ConfigSettings leaves every reader on its default.
    /// </summary>
    public sealed class ConfigInfo
    {
        public string ConfigVersion { get; set; } = "1.0.0.0";

        public ConfigSettings ConfigSettings { get; set; }
    }

    public sealed class ConfigSettings
    {
        public PreviewSettings ImgPreview { get; set; }

        public PreviewSettings DocPreview { get; set; }

        public int VisualMemoryMinSize { get; set; }

        public int PhysicalMemoryMinSize { get; set; }

        /// <summary>Memory cap per engine process name.</summary>
        public Dictionary<string, ulong> ProcessMaxMemorys { get; set; }

        public bool DiskScan { get; set; } = true;

        public bool EnableLocalVideoScan { get; set; }

        public bool VideoScan { get; set; } = true;

        public int VideoScanMinSize { get; set; } = 1024;

        public int VideoScanPreviewMinSize { get; set; } = 1024;

        public int FreeDefaultSize { get; set; } = 500;

        public int FreeShareSize { get; set; } = 1536;
    }

    public sealed class PreviewSettings
    {
        public int MaxSize { get; set; }

        public int TimeOut { get; set; }
    }
}
