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
