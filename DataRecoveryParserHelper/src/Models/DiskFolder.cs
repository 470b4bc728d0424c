using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SytaRel.Helper;

namespace SytaRel.Models
{
    /// <summary>
    /// A folder of the path tree or of the type tree.
    /// </summary>
    public class DiskFolder : DiskBase
    {
        private readonly object _fileLock = new object();
        private bool _isExpanded;

        public ushort Level { get; set; }
        public uint Count { get; set; }
        public DiskPartitionType PartitionType { get; set; }
        public bool IsHasChildItems { get; set; }

        /// <summary>
        /// The folder's depth in its tree, by which parents are updated after their children.
        /// </summary>
        public int DeepCount { get { return Level; } }

        /// <summary>
        /// The size of the files right in this folder.
        /// </summary>
        public ulong DiskSize
        {
            get { return (ulong)ChildFileIds.ToList().Sum(id => DataParseHelper.FileDic.TryGetValue(id, out var file) ? (long)(file.Size ?? 0) : 0); }
        }

        public override ulong? Size { get { return DiskSize; } set { } }

        /// <summary>
        /// A path folder's path; a type folder has none.
        /// </summary>
        public override string FullPath { get { return IsTypeFolder ? string.Empty : DataParseHelper.UnCompressPath(Id); } }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    RaisePropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public SafeDictionary<int, DiskFolder> ChildFolderDic { get; private set; } = new SafeDictionary<int, DiskFolder>();
        public List<int> ChildFileIds { get; private set; } = new List<int>();
        public uint ChildFileCount { get { return (uint)ChildFileIds.Count; } }

        /// <summary>
        /// The child folders shown in the tree; null until CreateChilds.
        /// </summary>
        public ObservableCollection<DiskFolder> Children { get; private set; }

        public void CreateChilds()
        {
            Children = new ObservableCollection<DiskFolder>();
        }

        public void AddChild(DiskFolder folder)
        {
            Children?.Add(folder);
        }

        /// <summary>
        /// The ids are read at once, so a selector's side effects run before this returns.
        /// </summary>
        public void AddFileIds(IEnumerable<int> ids)
        {
            var list = ids.ToList();
            lock (_fileLock)
            {
                ChildFileIds.AddRange(list);
            }
        }

        /// <summary>
        /// The folder's own values, with empty child lists and no count.
        /// </summary>
        public DiskFolder Copy()
        {
            var folder = new DiskFolder
            {
                Id = Id,
                ParentId = ParentId,
                FileName = FileName,
                MountPoint = MountPoint,
                FolderType = FolderType,
                Level = Level,
                PartitionType = PartitionType,
                IsTypeFolder = IsTypeFolder,
                IsChecked = IsChecked,
                IsExpanded = IsExpanded,
                IsSelected = IsSelected
            };
            if (Children != null)
            {
                folder.CreateChilds();
            }
            return folder;
        }
    }
}
