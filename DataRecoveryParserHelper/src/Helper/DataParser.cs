using System.Collections.Generic;
using ProtoBuf;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Models.Cloud;

namespace SytaRel
{
    /// <summary>
    /// Turns the engine programs' messages into models, and files into the requests they read.
    /// </summary>
    public static class DataParser
    {
        /// <summary>
        /// Queues a batch of found files for the parser thread.
        /// </summary>
        public static bool ParseBufferAsync(byte[] buffer)
        {
            if (buffer == null || buffer.Length == 0)
            {
                return false;
            }
            DataParseHelper.AddBufferToQueue(buffer);
            return true;
        }

        public static ScanResult ParseScanResult(byte[] buffer)
        {
            return SerializableHelper.ProtoBufDerialize<ScanResult>(buffer) ?? new ScanResult();
        }

        public static ProgressInfo ParseProgress(byte[] buffer)
        {
            return SerializableHelper.ProtoBufDerialize<ProgressInfo>(buffer) ?? new ProgressInfo();
        }

        public static SmallMemoryInfo ParseSmallMemoryInfo(byte[] buffer)
        {
            return SerializableHelper.ProtoBufDerialize<SmallMemoryInfo>(buffer) ?? new SmallMemoryInfo();
        }

        public static NASCommon ParseNASCommon(byte[] buffer)
        {
            return SerializableHelper.ProtoBufDerialize<NASCommon>(buffer);
        }

        public static List<NASVoume> ParseNASVoume(byte[] buffer)
        {
            return SerializableHelper.ProtoBufDerialize<NASVoumeList>(buffer)?.Volumes ?? new List<NASVoume>();
        }

        public static List<PhoneInfo> ParsePhoneInfo(byte[] buffer)
        {
            return SerializableHelper.ProtoBufDerialize<PhoneInfoList>(buffer)?.Phones ?? new List<PhoneInfo>();
        }

        /// <summary>
        /// A request for a found file's data: the file as the engine sent it, under the partition
        /// it was found on, to be written to the given path. Without a file it asks for the whole
        /// partition (a disk image).
        /// </summary>
        public static byte[] FileToProtoBuf(DiskFile file, DiskPartition partition, string path)
        {
            return SerializableHelper.ProtoBufSerialize(new FileRequest
            {
                Uuid = partition?.Uuid,
                MountPoint = partition?.MountPoint,
                FullPath = file?.FullPath,
                Dest = path,
                File = file
            });
        }

        /// <summary>
        /// As FileToProtoBuf, for a cloud file: its mount point holds its scan type.
        /// </summary>
        public static byte[] CloudFileToProtoBuf(DiskFile file, string path)
        {
            return SerializableHelper.ProtoBufSerialize(new FileRequest
            {
                MountPoint = file.MountPoint,
                FullPath = file.FileName,
                Dest = path,
                File = file
            });
        }

        [ProtoContract]
        private class FileRequest
        {
            [ProtoMember(1)]
            public string Uuid { get; set; }
            [ProtoMember(2)]
            public string MountPoint { get; set; }
            [ProtoMember(3)]
            public string FullPath { get; set; }
            [ProtoMember(4)]
            public string Dest { get; set; }
            [ProtoMember(5)]
            public DiskFile File { get; set; }
        }
    }
}
