namespace SytaRel.Models
{
    /// <summary>
    /// A found file or folder as a list row: its own check and visibility over the item's.
    /// </summary>
    public class DiskBaseWrapper : BindBase
    {
        private bool? _isChecked = false;

        public DiskBase DiskData { get; set; }
        public bool IsVisiable { get; set; }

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
        /// The wrapped item's own check.
        /// </summary>
        public bool? IsBaseChecked
        {
            get { return DiskData?.IsChecked; }
            set
            {
                if (DiskData != null)
                {
                    DiskData.IsChecked = value;
                }
            }
        }
    }
}
