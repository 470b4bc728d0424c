using System;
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
        public FilterBase Parent { get; set; }
        public bool IsVisiable { get { return _isVisiable; } set { _isVisiable = value; RaisePropertyChanged(nameof(IsVisiable)); } }
        private bool _isVisiable = true;
    }

    public class FileStatusFilter : FilterBase<FileStatusType>
    {
    }

    public class FileSizeFilter : FilterBase<FileSizeType>
    {
    }

    public class DateTimeFilter : FilterBase<DateTimeType>
    {
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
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
        public bool IsVisiable { get { return _isVisiable; } set { _isVisiable = value; RaisePropertyChanged(nameof(IsVisiable)); } }
        public bool IsMouseOver { get { return _isMouseOver; } set { _isMouseOver = value; RaisePropertyChanged(nameof(IsMouseOver)); } }
        private bool _isVisiable = true;
        private bool _isMouseOver;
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
