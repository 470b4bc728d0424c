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
        public string Extension { get; set; }

        [ProtoMember(1)]
        public string TempFullPath { get; set; }
        [ProtoMember(2)]
        public ulong? Size { get; set; }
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
        public string FullPath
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
