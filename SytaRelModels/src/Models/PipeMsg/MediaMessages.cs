using System.Collections.Generic;

namespace SytaRel.Models.PipeMsg
{
    /// <summary>Play-state commands to the media engine (AVControl.Cmd).</summary>
    public enum ControlCommand : sbyte
    {
        Play = 1,
        Pause = 2,
        Stop = 3
    }

    /// <summary>Opens a found file in the media engine, read from the device through its storage runs.</summary>
    public class AVFlle
    {
        public int Cmd { get; set; }
        public string File_fullpath { get; set; }
        public int Client_id { get; set; }
        public string Device_id { get; set; }
        public List<StorageInfo> Storage { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public byte Type { get; set; }
    }

    public class AVControl
    {
        public sbyte Cmd { get; set; }
    }

    /// <summary>Seeks to a timestamp in milliseconds.</summary>
    public class AVProgress
    {
        public int Cmd { get; set; }
        public ulong Timestamp { get; set; }
    }

    public class AVVolume
    {
        public int Cmd { get; set; }
        public uint Volume { get; set; }
    }

    /// <summary>The media engine's reply to AVFlle: the length in milliseconds and the frame size.</summary>
    public class MediaInfo
    {
        public ulong Total_timestamp { get; set; }
        public int Video_width { get; set; }
        public int Video_height { get; set; }
    }
}
