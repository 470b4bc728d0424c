using System.Collections.Generic;

namespace SytaRel.Models.Filter
{
    /// <summary>
    /// One choice of a filter list, with the number of files it matches.
    /// </summary>
    public abstract class FilterBase : BindBase
    {
        private bool? _isChecked = false;

        public int Count { get; set; }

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
    }

    public abstract class FilterBase<T> : FilterBase
    {
        public T Name { get; set; }
    }

    public class NameFilter : FilterBase<string>
    {
    }

    public class FileStatusFilter : FilterBase<FileStatusType>
    {
    }

    public class FileSizeFilter : FilterBase<FileSizeType>
    {
    }

    public class DateTimeFilter : FilterBase<DateTimeType>
    {
    }

    /// <summary>
    /// A choice with named sub-choices (extensions of a type, names of a tag), of which
    /// VisiableCount are shown.
    /// </summary>
    public abstract class ChildFilterBase : FilterBase
    {
        public int GroupId { get; set; }
        public List<NameFilter> Children { get; set; }
        public bool HasItems { get; set; }
        public int VisiableCount { get; set; }
    }

    public class FileTypeFilter : ChildFilterBase
    {
        public FolderType Name { get; set; }
    }

    public class FileTagsFilter : ChildFilterBase
    {
        public FileTagsType Name { get; set; }
    }
}
