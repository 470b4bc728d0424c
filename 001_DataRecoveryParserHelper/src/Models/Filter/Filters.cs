using System.Collections.Generic;

namespace SytaRel.Models.Filter
{
    /// <summary>
    /// One choice of a filter list, with the number of files it matches.
    /// </summary>
    public abstract class FilterBase<T> : BindBase
    {
        private bool? _isChecked = false;

        public T Name { get; set; }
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
    /// A choice with named sub-choices (extensions of a type, names of a tag).
    /// </summary>
    public abstract class ChildFilterBase<T> : FilterBase<T>
    {
        public int GroupId { get; set; }
        public List<NameFilter> Children { get; set; }
        public bool HasItems { get; set; }
    }

    public class FileTypeFilter : ChildFilterBase<FolderType>
    {
    }

    public class FileTagsFilter : ChildFilterBase<FileTagsType>
    {
    }
}
