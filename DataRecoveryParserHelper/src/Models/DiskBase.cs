using System;

namespace SytaRel.Models
{
    /// <summary>
    /// What a found file and a folder of the result trees share.
    /// </summary>
    public abstract class DiskBase : BindBase
    {
        private bool? _isChecked = false;
        private bool _isSelected;

        public int Id { get; set; }
        public int ParentId { get; set; }
        public virtual string FileName { get; set; }
        public string MountPoint { get; set; }
        public FolderType FolderType { get; set; }
        public string Extension { get; set; }
        public bool IsTypeFolder { get; set; }
        public FileDecode FileDecode { get; set; }
        public abstract ulong? Size { get; set; }
        public virtual string FullPath { get; set; }
        public virtual DateTime? CreateTime { get { return null; } }
        public virtual DateTime? ModifyTime { get { return null; } }

        /// <summary>
        /// The name the lists show and sort by.
        /// </summary>
        public string DiskName { get { return FileName; } }
        public long Length { get { return (long)(Size ?? 0); } }
        public DateTime? UtcCreateTime { get { return CreateTime?.ToUniversalTime(); } }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    RaisePropertyChanged(nameof(IsChecked));
                }
            }
        }

        /// <summary>
        /// The content signature the engine gives a file a deep scan found; files with the same
        /// one are alike.
        /// </summary>
        public virtual string Signature { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
        }
    }
}
