using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using SytaRel.Helper;

namespace SytaRel.Models
{
    /// <summary>
    /// A file the scan engine found. The engine sends the members marked for protobuf; the rest is
    /// filled while the batch is parsed. Paths are kept compressed in DataParseHelper's path
    /// dictionaries.
    /// </summary>
    [ProtoContract]
    public class DiskFile : DiskBase
    {
        private string _fileName;
        private int _sourceFolderId;
        private string _sourceFileName;

        public int ParentTypeId { get; set; }
        public int FilterKey { get; set; }

        [ProtoMember(1)]
        public string TempFullPath { get; set; }
        [ProtoMember(2)]
        public override ulong? Size { get; set; }
        [ProtoMember(3)]
        public long? Modify_time { get; set; }
        [ProtoMember(4)]
        public long? Create_time { get; set; }
        [ProtoMember(5)]
        public bool IsExist { get; set; }
        [ProtoMember(6)]
        public bool IsLostLocation { get; set; }
        [ProtoMember(7)]
        public FileScanType ScanType { get; set; }
        [ProtoMember(8)]
        public TagsType TagType { get; set; }
        [ProtoMember(9)]
        public string TagName { get; set; }
        /// <summary>
        /// A cloud item's own data (a calendar entry's JSON, a note attachment's id).
        /// </summary>
        [ProtoMember(11)]
        public string Key { get; set; }
        [ProtoMember(12)]
        public string ThumbnailUrl { get; set; }
        [ProtoMember(13)]
        public string FileStoragesData { get; set; }
        [ProtoMember(14)]
        public DeviceDiscSearchViewResultType FileScreenResult { get; set; }
        [ProtoMember(15)]
        public override string Signature { get; set; }

        public bool IsRecovered { get; set; }
        public bool IsRepairSuccessed { get; set; }
        public bool IsPreviewChecked { get; set; }
        public bool IsPreviewSelected { get; set; }
        public ulong FileSize { get { return Size ?? 0; } }
        public bool IsDeletedState { get { return !IsExist; } }
        public bool IsGenuineFile { get { return !IsLostLocation; } }
        public override DateTime? CreateTime { get { return Create_time.TimestampToDataTime(); } }
        public override DateTime? ModifyTime { get { return Modify_time.TimestampToDataTime(); } }

        /// <summary>
        /// Where the file stands on a disk already, else its path in the scan.
        /// </summary>
        public string AbsolutePath { get { return SourcePath ?? FullPath; } }

        /// <summary>
        /// The stretches of a NAS file's data; null when the engine sent none.
        /// </summary>
        public List<StorageInfo> Storage
        {
            get { return FileStoragesData == null ? null : StorageInfo.ParseStoragesData(FileStoragesData).Select(a => new StorageInfo { Storages = a }).ToList(); }
        }

        /// <summary>
        /// Where the file already stands on a disk, for scans that find existing copies.
        /// </summary>
        [ProtoMember(10)]
        public string SourcePath
        {
            get { return _sourceFolderId == 0 ? null : DataParseHelper.UnCompressSourcePath(_sourceFileName, _sourceFolderId); }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _sourceFolderId = 0;
                    _sourceFileName = null;
                    return;
                }
                _sourceFolderId = value.SaveSourcePathToDic(out _sourceFileName);
            }
        }

        /// <summary>
        /// Setting it gives the file its id, its folder id and mount point, and its name.
        /// </summary>
        public override string FullPath
        {
            get { return DataParseHelper.UnCompressPath(this, FileName, ParentId); }
            set
            {
                value.SavePathToDic(this, out string fileName);
                FileName = fileName;
            }
        }

        /// <summary>
        /// Setting the name sets the extension, without its dot.
        /// </summary>
        public override string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                Extension = PathHelper.GetExtension(value).TrimStart('.');
            }
        }
    }
}
