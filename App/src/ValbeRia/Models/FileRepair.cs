using System;
using System.IO;
using SytaRel.Models;
using TS.MvvmLight;

namespace ValbeRia.Models
{
    /// <summary>
    /// A file added to the repair page. Two entries are the same file when their paths match,
    /// ignoring case, so the page's Contains check drops a file added twice.
    /// </summary>
    public class FileRepair : TS.MvvmLight.BindBase
    {
        private static readonly Random random = new Random();

        private RepairStatus status;

        private string repairPath;

        private bool isChecked;

        private bool isSelected;

        private string msg;

        private string checkMsg;

        private int progress;

        public FileRepair()
        {
        }

        public FileRepair(string filePath, RepairType repairType)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
            Extension = Path.GetExtension(filePath);
            RepairType = repairType;
            FileInfo info = new FileInfo(filePath);
            FileSize = info.Exists ? info.Length : 0;
        }

        /// <summary>
        /// Names the work folder of this file (and its thumbnail in the backup folder).
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Zero until RandomId gives the entry its own id.
        /// </summary>
        public long FileId { get; set; }

        /// <summary>
        /// The extension, with or without its dot.
        /// </summary>
        public string Extension { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public long FileSize { get; set; }

        public RepairType RepairType { get; set; }

        public FileDecode FileDecode { get; set; }

        /// <summary>
        /// The format the file's header names (see FileImage and DataCache).
        /// </summary>
        public string extraParams { get; set; }

        public int ImageWidth { get; set; }

        public int ImageHeight { get; set; }

        public string VideoCodec { get; set; }

        public string AudioCodec { get; set; }

        public string Revision { get; set; }

        /// <summary>
        /// True when the header was read whole.
        /// </summary>
        public bool IsRepaired { get; set; }

        /// <summary>
        /// True when only a preview of the file could be made; the export then copies that preview.
        /// </summary>
        public bool IsPreviewFile { get; set; }

        public RepairStatus Status
        {
            get => status;
            set { status = value; RaisePropertyChanged(nameof(Status)); }
        }

        public string RepairPath
        {
            get => repairPath;
            set { repairPath = value; RaisePropertyChanged(nameof(RepairPath)); }
        }

        public bool IsChecked
        {
            get => isChecked;
            set { isChecked = value; RaisePropertyChanged(nameof(IsChecked)); }
        }

        public bool IsSelected
        {
            get => isSelected;
            set { isSelected = value; RaisePropertyChanged(nameof(IsSelected)); }
        }

        public string Msg
        {
            get => msg;
            set { msg = value; RaisePropertyChanged(nameof(Msg)); }
        }

        public string CheckMsg
        {
            get => checkMsg;
            set { checkMsg = value; RaisePropertyChanged(nameof(CheckMsg)); }
        }

        public int Progress
        {
            get => progress;
            set { progress = value; RaisePropertyChanged(nameof(Progress)); }
        }

        public void RandomId()
        {
            lock (random)
            {
                FileId = random.NextInt64(1, long.MaxValue);
            }
        }

        public override bool Equals(object obj)
        {
            return obj is FileRepair other && string.Equals(FilePath, other.FilePath, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return FilePath == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(FilePath);
        }
    }
}
