/*
 * Two view-models for a list of scanned disk items. FileListViewModel keeps the rows in DataSource
 * as two contiguous blocks, folders and files, and records each block's start and length in four
 * indices. It also holds the sort, filter, search and selection state behind bindable properties
 * and commands. Sorting and folder loads rebuild both blocks off the UI thread and swap them into
 * DataSource on the dispatcher, watching the shared DataParseHelper flags IsUpdateDataing and
 * IsCancelUpdated. ScanViewModelBase adds the scan's state and commands. Each check change goes to
 * a worker, is spread down a folder's subtree, recomputes the tri-state of parent folders in both
 * the type tree and the path tree, and ends with a recount of checked totals.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using App;
using ValbeRia.Behaviors;
using TS.MvvmLight.Command;
using TS.MvvmLight.Threading;
using SytaRel.Helper;
using SytaRel.Helper.Filter;
using SytaRel.Models;
using SytaRel.Models.Filter;

/// <summary>
/// Base view-model for a results list: rows, sort state, filter groups, search texts and selection,
/// exposed as properties and commands. Many handlers here are empty virtual hooks, so their
/// commands do nothing unless a derived class overrides them.
/// </summary>
public class FileListViewModel : ViewModelBase2
{
    private bool _hasFilterCondition;
    private string _searchText;
    private string _searchKeyword;
    private bool _isSearchFocused;
    private string _typeSearchText;
    private bool _isTypeSearchFocused;
    private bool _isQuerying;
    private bool _isTextSearching;
    private bool _isFiltering;
    private bool _enableBackUpFolder;
    /// <summary>
    /// The five filter groups, one per FilterType. Status, ModifyTime and Size use flat
    /// CommonFilterCondition lists. Type and Tags use ChildFilterCondition, whose entries carry
    /// child NameFilter choices. Code below finds a group by its FilterType with First or
    /// FirstOrDefault and casts its Condition to these exact types, so each type is expected to
    /// appear once with the condition type set here.
    /// </summary>
    private List<FilterItem> _filterItems = new List<FilterItem>() {
        new FilterItem(){ FilterType = FilterType.Status, Condition = new CommonFilterCondition<FileStatusFilter>() },
        new FilterItem(){ FilterType =  FilterType.Type, Condition= new ChildFilterCondition<FileTypeFilter>() },
        new FilterItem(){ FilterType =  FilterType.ModifyTime, Condition= new CommonFilterCondition<DateTimeFilter>() },
        new FilterItem(){ FilterType =  FilterType.Size, Condition = new CommonFilterCondition<FileSizeFilter>() },
        new FilterItem() { FilterType =  FilterType.Tags, Condition = new ChildFilterCondition<FileTagsFilter>() }
    };

    /// <summary>
    /// The filter panel starts open.
    /// </summary>
    private bool _isFilterOpen = true;
    private long _checkedItemCount;
    private double _checkedItemSize;
    private long _searchItemCount;
    private double _searchItemSize;
    private bool _isHasRecoveryItems;
    private DiskBase _selectedData;
    /// <summary>
    /// Stored as a long so Interlocked can read and swap it from any thread. ListType narrows it
    /// through byte to and from ListLayout.
    /// </summary>
    private long _listType = (long)ListLayout.List;
    private ObservableCollection<DiskFolder> _folderPaths = new ObservableCollection<DiskFolder>();
    protected DiskBaseWrapper selectedItem;
    /// <summary>
    /// volatile, so a read on a scan thread sees the latest mode without taking a lock.
    /// </summary>
    private volatile ScanMode _scanType;
    private ConcurrentCollection<DiskBaseWrapper> _dataSource;
    /// <summary>
    /// 1 means true and 0 means false. It is kept as a long so Interlocked can be used.
    /// </summary>
    private long _isSupportMergeScan;

    private bool _isEnhancedVideoScan = false;
    protected readonly object syncLock = new object();
    /// <summary>
    /// Sets of ids already placed in DataSource by the rebuild methods; the string values are
    /// always empty. A failed TryAdd marks a duplicate, which is skipped. RebuildItemList empties
    /// both sets, while RebuildItemsInPlace relies on what they still hold.
    /// </summary>
    protected readonly SafeDictionary<int, string> folderIdSet = new SafeDictionary<int, string>();
    protected readonly SafeDictionary<int, string> fileIdSet = new SafeDictionary<int, string>();
    protected bool isReady = true;
    protected bool isEnabled = true;

    private bool _isResetSort = false;
    /// <summary>
    /// The default sort key is Id, ascending. The sort methods treat Id like DiskName, so this
    /// default orders files by name.
    /// </summary>
    private string _sortMemberPath = nameof(DiskPartition.Id);
    /// <summary>
    /// Nullable: ResetSort sets it to null to mean no sort, and RunFolderWorker falls back to
    /// ascending when it is null.
    /// </summary>
    private ListSortDirection? _sortDirection = ListSortDirection.Ascending;
    private bool _isCustomSort = false;

    private DiskFolder _rootFolder;
    /// <summary>
    /// Root of the type tree. IsAllChecked and ToggleAllItems read and flip its check state.
    /// </summary>
    private DiskFolder _rootTypeFolder;

    /// <summary>
    /// This and the next three fields give the folder block's and the file block's start and length
    /// inside DataSource. Ascending lists put folders first, descending lists put files first.
    /// Example, ascending with 3 folders and 5 files: FolderStartIndex 0, FolderCount 3,
    /// FileStartIndex 3, FileCount 5.
    /// </summary>
    private long _folderStartIndex;
    private long _fileStartIndex;
    private long _folderCount;
    private long _fileCount;

    /// <summary>
    /// Holds a TaskState narrowed through byte and is accessed only with Interlocked.
    /// </summary>
    private long _scanStatus;

    /// <summary>
    /// The list refresh timer. ColumnHeaderSort stops and restarts it around a sort while
    /// ScanStatus is Start.
    /// </summary>
    protected System.Timers.Timer scanTimer;

    public FileListViewModel()
    {
    }

    #region Property
    /// <summary>
    /// Each command getter here builds a new DelegateCommand on every read. The command just
    /// forwards to the handler named in it, passing the command parameter where the handler takes
    /// one.
    /// </summary>
    public DelegateCommand ExecuteFileRecovery
    {
        get
        {
            return new DelegateCommand(FileRecovery);
        }
    }

    public DelegateCommand<object> ExecuteRightMenuRecovery
    {
        get
        {
            return new DelegateCommand<object>(RightMenuRecovery);
        }
    }

    public DelegateCommand<object> ExecuteIconClickPreview
    {
        get
        {
            return new DelegateCommand<object>(IconClickPreview);
        }
    }

    public DelegateCommand<object> ExecutePanelClickPreview
    {
        get
        {
            return new DelegateCommand<object>(PanelClickPreview);
        }
    }

    public DelegateCommand<object> ExecuteRightMenuPreview
    {
        get
        {
            return new DelegateCommand<object>(RightMenuPreview);
        }
    }

    public DelegateCommand<object> ExecuteRightMenuFind
    {
        get
        {
            return new DelegateCommand<object>(FindFromRightMenu);
        }
    }

    public DelegateCommand ExecuteTextSearch
    {
        get { return new DelegateCommand(TextSearch); }
    }

    public DelegateCommand<object> ExecuteFastSearch
    {
        get { return new DelegateCommand<object>(RunFastSearch); }
    }

    public DelegateCommand ExecuteClearSearch
    {
        get { return new DelegateCommand(ClearSearch); }
    }

    public DelegateCommand ExecuteTypeTextSearch
    {
        get { return new DelegateCommand(TypeTextSearch); }
    }

    public DelegateCommand ExecuteClearTypeSearch
    {
        get { return new DelegateCommand(ClearTypeSearch); }
    }

    public DelegateCommand ExecuteBackUpFolder
    {
        get { return new DelegateCommand(BackUpFolder); }
    }

    public DelegateCommand<object> ExecuteFolderPathChanged
    {
        get { return new DelegateCommand<object>(OnFolderPathChanged); }
    }

    public DelegateCommand<object> ExecuteDataCheckChanged
    {
        get { return new DelegateCommand<object>(OnDataCheckChanged); }
    }

    public DelegateCommand<object> ExecuteDataDoubleClickChanged
    {
        get { return new DelegateCommand<object>(OnDataDoubleClick); }
    }

    public DelegateCommand<object> ExecuteSelectionCheckSync
    {
        get { return new DelegateCommand<object>(SelectionCheckSync); }
    }

    public DelegateCommand ExecuteClearHighlightedItems
    {
        get { return new DelegateCommand(ClearHighlightedItems); }
    }

    public DelegateCommand<object> ExecuteColumnHeaderSort
    {
        get { return new DelegateCommand<object>(ColumnHeaderSort); }
    }

    public DelegateCommand<object> ExecuteClearFilter
    {
        get { return new DelegateCommand<object>(ClearFilterItem); }
    }

    public DelegateCommand<object> ExecuteFilter
    {
        get { return new DelegateCommand<object>(ApplyFilter); }
    }

    public DelegateCommand ExecuteResetFilter
    {
        get { return new DelegateCommand(ResetAllFilters); }
    }

    public DelegateCommand ExecuteOpenFilter
    {
        get { return new DelegateCommand(OpenFilter); }
    }

    public bool HasFilterCondition
    {
        get { return _hasFilterCondition; }
        set
        {
            // Like most setters in this region, this one raises PropertyChanged only when the
            // stored value changes, so assigning the same value again causes no refresh.
            if (_hasFilterCondition != value)
            {
                _hasFilterCondition = value;
                this.RaisePropertyChanged(nameof(HasFilterCondition));
            }
        }
    }

    public bool IsOpenFilter
    {
        get { return _isFilterOpen; }
        set
        {
            if (_isFilterOpen != value)
            {
                _isFilterOpen = value;
                this.RaisePropertyChanged(nameof(IsOpenFilter));
            }
        }
    }

    public List<FilterItem> FilterItems
    {
        get { return _filterItems; }
        set
        {
            if (_filterItems != value)
            {
                _filterItems = value;
                this.RaisePropertyChanged(nameof(FilterItems));
            }
        }
    }

    public string SearchText
    {
        get { return _searchText; }
        set
        {
            if (_searchText != value)
            {
                _searchText = value;
                this.RaisePropertyChanged(nameof(SearchText));
            }
        }
    }

    public string SearchKeyword
    {
        get { return _searchKeyword; }
        set
        {
            if (_searchKeyword != value)
            {
                _searchKeyword = value;
                this.RaisePropertyChanged(nameof(SearchKeyword));
            }
        }
    }

    public bool IsSearchFocused
    {
        get { return _isSearchFocused; }
        set
        {
            if (_isSearchFocused != value)
            {
                _isSearchFocused = value;
                this.RaisePropertyChanged(nameof(IsSearchFocused));
            }
        }
    }

    public string TypeSearchText
    {
        get { return _typeSearchText; }
        set
        {
            if (_typeSearchText != value)
            {
                _typeSearchText = value;
                this.RaisePropertyChanged(nameof(TypeSearchText));
            }
        }
    }

    public bool IsTypeSearchFocused
    {
        get { return _isTypeSearchFocused; }
        set
        {
            if (_isTypeSearchFocused != value)
            {
                _isTypeSearchFocused = value;
                this.RaisePropertyChanged(nameof(IsTypeSearchFocused));
            }
        }
    }

    public bool IsQuerying
    {
        get { return _isQuerying; }
        set
        {
            if (_isQuerying != value)
            {
                _isQuerying = value;
                this.RaisePropertyChanged(nameof(IsQuerying));
            }
        }
    }

    public bool IsTextSearching
    {
        get { return _isTextSearching; }
        set
        {
            if (_isTextSearching != value)
            {
                _isTextSearching = value;
                this.RaisePropertyChanged(nameof(IsTextSearching));
            }
        }
    }

    public bool IsFiltering
    {
        get { return _isFiltering; }
        set
        {
            if (_isFiltering != value)
            {
                _isFiltering = value;

                this.RaisePropertyChanged(nameof(IsFiltering));
            }
        }
    }

    public bool EnableBackUpFolder
    {
        get { return _enableBackUpFolder; }
        set
        {
            if (_enableBackUpFolder != value)
            {
                _enableBackUpFolder = value;
                this.RaisePropertyChanged(nameof(EnableBackUpFolder));
            }
        }
    }

    public long CheckedItemCount
    {
        get { return _checkedItemCount; }
        set
        {
            if (_checkedItemCount != value)
            {
                _checkedItemCount = value;
                this.RaisePropertyChanged(nameof(CheckedItemCount));
            }
        }
    }

    public double CheckedItemSize
    {
        get { return _checkedItemSize; }
        set
        {
            if (_checkedItemSize != value)
            {
                _checkedItemSize = value;
                this.RaisePropertyChanged(nameof(CheckedItemSize));
            }
        }
    }

    public long SearchItemCount
    {
        get { return _searchItemCount; }
        set
        {
            if (_searchItemCount != value)
            {
                _searchItemCount = value;
                this.RaisePropertyChanged(nameof(SearchItemCount));
            }
        }
    }

    public double SearchItemSize
    {
        get { return _searchItemSize; }
        set
        {
            if (_searchItemSize != value)
            {
                _searchItemSize = value;
                this.RaisePropertyChanged(nameof(SearchItemSize));
            }
        }
    }

    public bool IsHasRecovery
    {
        get { return _isHasRecoveryItems; }
        set
        {
            if (_isHasRecoveryItems != value)
            {
                _isHasRecoveryItems = value;
            }
        }
    }

    public DiskBase SelectedData
    {
        get { return _selectedData; }
        set
        {
            if (_selectedData != value)
            {
                _selectedData = value;
                this.RaisePropertyChanged(nameof(SelectedData));
            }
        }
    }

    public DiskBaseWrapper SelectedItem
    {
        get { return selectedItem; }
        set
        {
            try
            {
                if (selectedItem != value)
                {
                    selectedItem = value;
                    this.RaisePropertyChanged(nameof(SelectedItem));
                    // The wrapper's DiskData is copied into SelectedData so both properties stay
                    // in step. The null-conditional turns a null selection into a null
                    // SelectedData instead of an exception.
                    SelectedData = value?.DiskData;
                }
            }
            catch
            {
                // An exception from a change handler is swallowed here, and the field keeps the
                // new value already assigned.
                return;
            }
        }
    }

    public ListLayout ListType
    {
        // The stored long is narrowed to byte before the enum cast, matching how the setter stores
        // it.
        get { return (ListLayout)(byte)Interlocked.Read(ref _listType); }
        set
        {
            long val = (byte)value;
            if (Interlocked.Read(ref _listType) != val)
            {
                // CheckListTypeChanged receives the old layout before the exchange, so it can
                // react to leaving a layout.
                CheckListTypeChanged((ListLayout)(byte)Interlocked.Read(ref _listType), value);
                Interlocked.Exchange(ref _listType, val);
                this.RaisePropertyChanged(nameof(ListType));
            }
        }
    }

    public ObservableCollection<DiskFolder> FolderPaths
    {
        get { return _folderPaths; }
        set
        {
            if (_folderPaths != value)
            {
                _folderPaths = value;
                this.RaisePropertyChanged(nameof(FolderPaths));
            }
        }
    }
    public ScanMode ScanType
    {
        get { return _scanType; }
        set
        {
            if (_scanType != value)
            {
                _scanType = value;
                // The mode is also copied into the shared ScanState, so code reading ScanState
                // sees the same value.
                ScanState.ScanType = value;
                this.RaisePropertyChanged(nameof(ScanType));
            }
        }
    }

    public ConcurrentCollection<DiskBaseWrapper> DataSource
    {
        get { return _dataSource; }
        set
        {
            if (_dataSource != value)
            {
                _dataSource = value;
                this.RaisePropertyChanged(nameof(DataSource));
            }
        }
    }

    public bool IsSupportMergeScan
    {
        get { return Interlocked.Read(ref _isSupportMergeScan) == 1; }
        set
        {
            // Unlike most properties here, this one raises its notification on every set, even
            // when the value is unchanged.
            Interlocked.Exchange(ref _isSupportMergeScan, value ? 1 : 0);
            this.RaisePropertyChanged(nameof(IsSupportMergeScan));
        }
    }

    public bool IsEnhancedVideoScan
    {
        get { return _isEnhancedVideoScan; }
        set
        {
            if (_isEnhancedVideoScan != value)
            {
                _isEnhancedVideoScan = value;
                this.RaisePropertyChanged(nameof(IsEnhancedVideoScan));
            }

        }
    }

    public bool IsResetSort
    {
        get { return _isResetSort; }
        set
        {
            if (_isResetSort != value)
            {
                _isResetSort = value;
                this.RaisePropertyChanged(nameof(IsResetSort));
            }

        }
    }

    public string SortMemberPath
    {
        get { return _sortMemberPath; }
        set
        {
            if (_sortMemberPath != value)
            {
                _sortMemberPath = value;
                this.RaisePropertyChanged(nameof(SortMemberPath));
            }

        }
    }

    public ListSortDirection? SortDirection
    {
        get { return _sortDirection; }
        set
        {
            if (_sortDirection != value)
            {
                _sortDirection = value;
                this.RaisePropertyChanged(nameof(SortDirection));
            }

        }
    }


    public bool IsCustomSort
    {
        get { return _isCustomSort; }
        set
        {
            if (_isCustomSort != value)
            {
                _isCustomSort = value;
                this.RaisePropertyChanged(nameof(IsCustomSort));
            }

        }
    }

    public DiskFolder RootFolder
    {
        get { return _rootFolder; }
        set
        {
            if (_rootFolder != value)
            {
                _rootFolder = value;
                this.RaisePropertyChanged(nameof(RootFolder));
            }
        }
    }

    public DiskFolder RootTypeFolder
    {
        get { return _rootTypeFolder; }
        set
        {
            if (_rootTypeFolder != value)
            {
                _rootTypeFolder = value;
                this.RaisePropertyChanged(nameof(RootTypeFolder));
            }
        }
    }


    /// <summary>
    /// These four index properties raise no change notification. They are bookkeeping for the sort
    /// and rebuild methods, read and written atomically because those methods run on worker
    /// threads.
    /// </summary>
    public long FolderStartIndex
    {
        get { return Interlocked.Read(ref _folderStartIndex); }
        set
        {
            Interlocked.Exchange(ref _folderStartIndex, value);
        }
    }

    public long FileStartIndex
    {
        get { return Interlocked.Read(ref _fileStartIndex); }
        set
        {
            Interlocked.Exchange(ref _fileStartIndex, value);
        }
    }

    public long FolderCount
    {
        get { return Interlocked.Read(ref _folderCount); }
        set
        {
            Interlocked.Exchange(ref _folderCount, value);
        }
    }

    public long FileCount
    {
        get { return Interlocked.Read(ref _fileCount); }
        set
        {
            Interlocked.Exchange(ref _fileCount, value);
        }
    }

    public TaskState ScanStatus
    {
        get { return (TaskState)(byte)Interlocked.Read(ref _scanStatus); }
        set
        {
            // Compared as bytes, so only a real state change stores the value, copies it into
            // ScanState and raises the notification.
            if ((byte)Interlocked.Read(ref _scanStatus) != (byte)value)
            {
                Interlocked.Exchange(ref _scanStatus, (byte)value);
                ScanState.ScanStatus = value;
                this.RaisePropertyChanged(nameof(ScanStatus));
            }
        }
    }

    #endregion

    /// <summary>
    /// Disables the back-up-folder option and empties FolderPaths in place, keeping the same
    /// collection instance. A null collection is left alone, and any error is swallowed.
    /// </summary>
    protected void ResetFolderPaths()
    {
        try
        {
            EnableBackUpFolder = false;
            if (FolderPaths == null)
            {
                return;
            }
            if (FolderPaths.Count > 0)
            {
                FolderPaths.Clear();
            }
        }
        catch
        {
            return;
        }
    }

    /// <summary>
    /// Empty virtual hooks for the search commands. They have an effect only through overrides in a
    /// derived class.
    /// </summary>
    public virtual void TextSearch()
    {
    }

    public virtual void RunFastSearch(object o)
    {
    }

    public virtual void ClearSearch()
    {
    }

    /// <summary>
    /// Narrows the visible entries of the Type filter group to children whose name contains
    /// TypeSearchText, ignoring case. A blank or whitespace text instead restores every entry's
    /// visibility and clears the hover state kept by ListBoxItemOverBehavior. Any exception ends
    /// the search silently.
    /// </summary>
    private void TypeTextSearch()
    {
        try
        {
            string searchText = TypeSearchText;
            if (string.IsNullOrWhiteSpace(searchText))
            {
                // Whitespace-only text is normalised to empty before the group is reset.
                TypeSearchText = string.Empty;
                FilterItem typeFilterItem = FilterItems.FirstOrDefault(a => a.FilterType == FilterType.Type);
                ChildFilterCondition<FileTypeFilter> condition = typeFilterItem?.Condition as ChildFilterCondition<FileTypeFilter>;
                if (condition == null)
                {
                    return;
                }
                condition.ResetVisiable();
                ListBoxItemOverBehavior.Clear();
                return;
            }

            ChildFilterCondition<FileTypeFilter> filterCondition = FilterItems.FirstOrDefault(a => a.FilterType == FilterType.Type)?.Condition as ChildFilterCondition<FileTypeFilter>;
            if (filterCondition == null)
            {
                return;
            }

            foreach (var FileTypeItem in filterCondition.Items)
            {
                // VisiableCount starts at the child count and loses one for each hidden child, so
                // it ends as the number of matches. Example: 4 children with 1 match ends at 1.
                FileTypeItem.VisiableCount = FileTypeItem.Children != null ? FileTypeItem.Children.Count : 0;
                if (FileTypeItem.HasItems)
                {
                    // Matching names are gathered in parallel into a dictionary used as a lookup
                    // set. Two children with the same name make ToDictionary throw, and the outer
                    // catch then ends the search early.
                    Dictionary<string, string> dic = FileTypeItem.Children.AsParallel().Where(a => a.Name.ToLower().Contains(searchText.ToLower())).ToDictionary(a => a.Name, a => a.Name);
                    if (dic.Count > 0)
                    {
                        bool isChildVisiable = false;
                        // Hover state is cleared on every entry the search reaches, in this branch
                        // and both branches below, so no stale hover highlight survives the change
                        // of visible rows.
                        FileTypeItem.IsMouseOver = false;
                        foreach (var child in FileTypeItem.Children)
                        {
                            if (dic.ContainsKey(child.Name))
                            {
                                child.IsVisiable = true;
                                isChildVisiable = true;
                            }
                            else
                            {
                                child.IsVisiable = false;
                                FileTypeItem.VisiableCount--;
                            }
                        }
                        // A parent entry stays visible only if at least one of its children
                        // matched.
                        FileTypeItem.IsVisiable = isChildVisiable;
                    }
                    else
                    {
                        FileTypeItem.IsVisiable = false;
                        FileTypeItem.IsMouseOver = false;
                    }
                }
                else
                {
                    // An entry without children has nothing to match and is hidden.
                    FileTypeItem.IsVisiable = false;
                    FileTypeItem.IsMouseOver = false;
                }
            }
        }
        catch
        {
            return;
        }
    }

    /// <summary>
    /// Does nothing when the text is already empty. Otherwise it empties the text and restores the
    /// Type group's visibility, the same way a blank TypeTextSearch does.
    /// </summary>
    public void ClearTypeSearch()
    {
        try
        {
            if (string.IsNullOrEmpty(TypeSearchText))
            {
                return;
            }

            TypeSearchText = string.Empty;
            ChildFilterCondition<FileTypeFilter> filterCondition = FilterItems.FirstOrDefault(a => a.FilterType == FilterType.Type)?.Condition as ChildFilterCondition<FileTypeFilter>;
            if (filterCondition == null)
            {
                return;
            }

            filterCondition.ResetVisiable();
            ListBoxItemOverBehavior.Clear();
        }
        catch
        {
        }
    }

    private void IconClickPreview(object o)
    {
        // Reports the view action with the current layout, then opens the item the same way a
        // panel click or the right-menu preview does.
        AnalyticsReporter2.SendViewReport(RuntimeGuard.dpy(2051060781), ListType);
        HandleItemSelection(o);
    }

    private void PanelClickPreview(object o)
    {
        AnalyticsReporter2.SendViewReport(RuntimeGuard.dpy(2051060785), ListType);
        HandleItemSelection(o);
    }

    /// <summary>
    /// Dispatches on the runtime type: a folder goes to the OnFolderSelected hook, a file opens the
    /// file selector through LoadFileDataAsync, and anything else, including null, is ignored.
    /// </summary>
    public void HandleItemSelection(object o)
    {
        try
        {
            DiskFolder df = o as DiskFolder;
            if (df != null)
            {
                OnFolderSelected(df);
            }
            else
            {
                DiskFile diskFile = o as DiskFile;
                if (diskFile != null)
                {
                    LoadFileDataAsync(diskFile);
                }
            }
        }
        catch
        {
            return;
        }
    }

    public virtual void OnFolderSelected(DiskFolder folder)
    {
    }

    /// <summary>
    /// async void, so callers cannot await it, and every exception is swallowed inside. When the
    /// file's mount point belongs to a scanned partition, EnsurePartitionReady runs on a worker
    /// while IsQuerying shows a busy state, and a false result stops here. isRight starts true, so
    /// a file without a scan partition goes straight to the selector.
    /// </summary>
    protected async void LoadFileDataAsync(DiskFile diskFile)
    {
        try
        {
            DiskPartition partition;
            bool isRight = true;
            if (DiskScanner.Instance.TryFindScanPartition(diskFile.MountPoint, out partition))
            {
                IsQuerying = true;
                try
                {
                    isRight = await Task.Factory.StartNew(() => DiskScanner.Instance.EnsurePartitionReady(partition), TaskCreationOptions.PreferFairness);
                }
                finally
                {
                    // finally clears the busy flag even when the readiness check throws.
                    IsQuerying = false;
                }
            }

            if (isRight)
            {
                ObservableCollection<DiskFile> files = null;
                // Deep and merge scan files are grouped by Signature, so files sharing a signature
                // sit next to each other in the selector. Other scan types keep DataSource order
                // and leave out type-folder rows.
                if (diskFile.ScanType == FileScanType.DeepScan || diskFile.ScanType == FileScanType.MergeScan)
                {
                    files = new ObservableCollection<DiskFile>(DataSource?.Source?
                                                            .Where(a => a.DiskData is DiskFile)
                                                            .GroupBy(a => a.DiskData.Signature)
                                                            .SelectMany(a => a.Select(b => b.DiskData as DiskFile)));
                }
                else
                {
                    files = new ObservableCollection<DiskFile>(DataSource?.Source?
                                                            .Where(a => !a.DiskData.IsTypeFolder)
                                                            .Select(a => a.DiskData as DiskFile));
                }

                // files is null only when DataSource or its Source is null, and then no selector is
                // shown.
                if (files != null)
                {
                    // The layout is stored in ScanState before the dialog opens.
                    ScanState.ListType = ListType;
                    DialogHelper.ShowFileSelector(files, diskFile, SuggestionKind.None);
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Empty hooks for folder, check, double-click, selection and highlight changes. Their commands
    /// act only through overrides; ScanViewModelBase overrides SelectionCheckSync.
    /// </summary>
    public virtual void BackUpFolder()
    {
    }

    public virtual void OnFolderPathChanged(object o)
    {
    }

    public virtual void OnDataCheckChanged(object o)
    {
    }

    public virtual void OnDataDoubleClick(object o)
    {
    }

    public virtual void SelectionCheckSync(object o)
    {
    }

    public virtual void ClearHighlightedItems()
    {
    }

    protected virtual void OnItemsLoaded(List<DiskBaseWrapper> items)
    {
    }

    /// <summary>
    /// Always assigns a new collection, empty for null input, through DataSource, so the binding
    /// sees a new instance. The input items are copied into a new ObservableCollection, so later
    /// changes to the list passed in do not affect the rows.
    /// </summary>
    public void SetDataSource(List<DiskBaseWrapper> items)
    {
        DataSource = items == null ? new ConcurrentCollection<DiskBaseWrapper>(new ObservableCollection<DiskBaseWrapper>()) : new ConcurrentCollection<DiskBaseWrapper>(new ObservableCollection<DiskBaseWrapper>(items));
    }

    public void ResetDataSource()
    {
        // Clears the rows in place rather than replacing the collection. The selection field is
        // dropped without SelectedItem's notification, while SelectedData does notify.
        DataSource?.Clear();
        selectedItem = null;
        SelectedData = null;
    }

    /// <summary>
    /// Sets the selection without the setter's equality check, so the notification is raised even
    /// when the same wrapper is set again.
    /// </summary>
    protected void SetSelectedItem(DiskBaseWrapper wrapper)
    {
        selectedItem = wrapper;
        this.RaisePropertyChanged(nameof(SelectedItem));
        SelectedData = wrapper?.DiskData;
    }

    public void ApplyDefaultSort()
    {
        // Recycle-bin partitions sort newest first by UtcCreateTime; all others sort ascending by
        // Id.
        if (ScanState.GetPartitionType() == DiskPartitionType.ReycleBin)
        {
            SortMemberPath = nameof(DiskFolder.UtcCreateTime);
            SortDirection = ListSortDirection.Descending;
        }
        else
        {
            SortMemberPath = nameof(DiskPartition.Id);
            SortDirection = ListSortDirection.Ascending;
        }
        // IsResetSort works as a signal, not a state: flipping it always changes the value, so
        // each call raises the notification whatever the previous value was.
        IsResetSort = !IsResetSort;
    }

    public void ResetSort()
    {
        // A null path and direction mean no sort order; the toggle then signals the change.
        SortMemberPath = null;
        SortDirection = null;
        IsResetSort = !IsResetSort;
    }

    public void RefreshSort()
    {
        IsResetSort = !IsResetSort;
    }

    private async void ColumnHeaderSort(object obj)
    {
        DataGridColumn column = obj as DataGridColumn;

        if (column == null)
        {
            return;
        }

        // A column not currently ascending becomes ascending, and an ascending one becomes
        // descending. Example: a null or Descending column gives Ascending, and an Ascending
        // column gives Descending.
        ListSortDirection direction = (column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
        string sortMemberPath = column.SortMemberPath;

        SortDirection = direction;
        SortMemberPath = sortMemberPath;

        IsResetSort = !IsResetSort;
        // A header click ends any custom sort.
        IsCustomSort = false;

        AnalyticsReporter2.AddGPUUsageEventWithOnce(EventCategory.UserOperation, AnalyticsEvent.UserOperation_FlieListSort, sortMemberPath);

        // The column's own sort arrow is updated even when there are no rows to sort.
        column.SortDirection = direction;
        if (DataSource == null || DataSource.Count == 0)
        {
            return;
        }
        // Only lists of more than 100000 rows show the busy state during the sort.
        if (DataSource.Count > 100000)
        {
            IsQuerying = true;
        }

        DataParseHelper.IsUpdateDataing = true;
        if (ScanStatus == TaskState.Start)
        {
            scanTimer?.Stop();
        }

        // Sorting runs off the UI thread. IsUpdateDataing is raised around it, and the scan timer
        // is paused while a scan runs (ScanStatus Start), so no refresh writes to the source while
        // it is being replaced.
        await Task.Factory.StartNew(() => ApplySortOrder(direction, sortMemberPath), TaskCreationOptions.PreferFairness);

        // These lines run after the await and are reached even when the sort fails, because
        // ApplySortOrder catches and logs its own exceptions.
        IsQuerying = false;
        DataParseHelper.IsUpdateDataing = false;
        if (ScanStatus == TaskState.Start)
        {
            scanTimer?.Start();
        }
    }

    /// <summary>
    /// Re-sorts the two blocks separately and writes them back. The file block uses the chosen
    /// column, and the folder block always uses DiskName in the same direction. The four indices
    /// are rewritten for the new layout before the rows are swapped in on the dispatcher.
    /// </summary>
    protected virtual void ApplySortOrder(ListSortDirection direction, string sortMemberPath)
    {
        try
        {
            // GetProcessorCount(2) sets the degree of parallelism used for every PLINQ query in
            // this method.
            int degree = SystemInfo.GetProcessorCount(2);
            // The file block is cut out of the current source by its recorded start and length,
            // both cast to int for Skip and Take.
            ParallelQuery<DiskBaseWrapper> files = DataSource.Source.Skip((int)FileStartIndex).Take((int)FileCount).AsParallel().WithDegreeOfParallelism(degree);
            OrderedParallelQuery<DiskBaseWrapper> Fendo2 = null;
            switch (sortMemberPath)
            {
                // Id falls through to DiskName, so the default Id sort orders files by name.
                case nameof(DiskFolder.Id):
                case nameof(DiskFolder.DiskName):
                    // Any direction other than Descending sorts ascending.
                    if (direction != ListSortDirection.Descending)
                    {
                        Fendo2 = files.OrderBy(a => a.DiskData.DiskName);
                    }
                    else
                    {
                        Fendo2 = files.OrderByDescending(a => a.DiskData.DiskName);
                    }
                    break;
                case nameof(DiskFile.Length):
                    if (direction != ListSortDirection.Descending)
                    {
                        Fendo2 = files.OrderBy(a => a.DiskData.Length);
                    }
                    else
                    {
                        Fendo2 = files.OrderByDescending(a => a.DiskData.Length);
                    }
                    break;
                case nameof(DiskFile.Extension):
                    if (direction != ListSortDirection.Descending)
                    {
                        Fendo2 = files.OrderBy(a => a.DiskData.Extension);
                    }
                    else
                    {
                        Fendo2 = files.OrderByDescending(a => a.DiskData.Extension);
                    }
                    break;
                case nameof(DiskFile.CreateTime):
                    if (direction != ListSortDirection.Descending)
                    {
                        Fendo2 = files.OrderBy(a => a.DiskData.CreateTime);
                    }
                    else
                    {
                        Fendo2 = files.OrderByDescending(a => a.DiskData.CreateTime);
                    }
                    break;
                case nameof(DiskFile.ModifyTime):
                    if (direction != ListSortDirection.Descending)
                    {
                        Fendo2 = files.OrderBy(a => a.DiskData.ModifyTime);
                    }
                    else
                    {
                        Fendo2 = files.OrderByDescending(a => a.DiskData.ModifyTime);
                    }
                    break;
                case nameof(DiskFolder.UtcCreateTime):
                    if (direction != ListSortDirection.Descending)
                    {
                        Fendo2 = files.OrderBy(a => a.DiskData.UtcCreateTime);
                    }
                    else
                    {
                        Fendo2 = files.OrderByDescending(a => a.DiskData.UtcCreateTime);
                    }
                    break;
                default:
                    break;
            }

            // The folder block is cut out the same way, by FolderStartIndex and FolderCount.
            ParallelQuery<DiskBaseWrapper> folders = DataSource.Source.Skip((int)FolderStartIndex).Take((int)FolderCount).AsParallel().WithDegreeOfParallelism(degree);
            OrderedParallelQuery<DiskBaseWrapper> Fendo1 = direction == ListSortDirection.Descending
                ? folders.OrderByDescending(a => a.DiskData.DiskName)
                : folders.OrderBy(a => a.DiskData.DiskName);
            // The new list is filled block by block, and each index is computed from the list
            // length after its block is added.
            var list = new List<DiskBaseWrapper>();

            if (direction == ListSortDirection.Descending)
            {
                if (Fendo2 != null)
                {
                    list.AddRange(Fendo2);
                }
                // Descending puts files first. Example with 5 files and 3 folders: FileStartIndex
                // 0, FileCount 5, FolderStartIndex 5, FolderCount 3.
                FileStartIndex = 0;
                FileCount = list.Count;
                list.AddRange(Fendo1);
                FolderStartIndex = FileCount;
                FolderCount = list.Count - FileCount;
            }
            else
            {
                // Ascending puts folders first. With 3 folders and 5 files: FolderStartIndex 0,
                // FolderCount 3, FileStartIndex 3, FileCount 5.
                list.AddRange(Fendo1);
                FolderStartIndex = 0;
                FolderCount = list.Count;
                if (Fendo2 != null)
                {
                    list.AddRange(Fendo2);
                }
                FileStartIndex = FolderCount;
                FileCount = list.Count - FolderCount;
            }

            // DataSource is bound to the view, so the swap runs synchronously through the
            // dispatcher at Background priority: Clear, then Refresh, then AddRange of the whole
            // new list.
            Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                DataSource.Clear();
                DataSource.Refresh();
                DataSource.AddRange(list);
            }), DispatcherPriority.Background);

            // SetKeepAwake(false, true) is called after each rebuild, with its arguments as they
            // stand.
            NativeMethods2.SetKeepAwake(false, true);
        }
        catch (Exception e)
        {
            ProcessHelper.LogError(e);
        }
    }

    /// <summary>
    /// Builds one folder's rows from scratch. Child files are parsed from their ids and sorted by
    /// the chosen column, and child folders are sorted by name, or by size for a level-1 type
    /// folder. The id sets drop duplicates, and the result replaces DataSource on the dispatcher.
    /// IsCancelUpdated is checked between stages; when set, the method returns and leaves
    /// DataSource as it was.
    /// </summary>
    public void RebuildItemList(DiskFolder folder, string sortMemberPath, ListSortDirection direction)
    {
        int degree = SystemInfo.GetProcessorCount(2);
        // Null results from ParseFiles are filtered out before sorting.
        ParallelQuery<DiskBase> files = DataParseHelper.ParseFiles(folder.ChildFileIds)
            .AsParallel()
            .WithDegreeOfParallelism(degree)
            .Where(a => a != null);
        OrderedParallelQuery<DiskBase> Fendo2 = null;
        switch (sortMemberPath)
        {
            case nameof(DiskFolder.Id):
            case nameof(DiskFolder.DiskName):
                if (direction != ListSortDirection.Descending)
                {
                    Fendo2 = files.OrderBy(a => a.DiskName);
                }
                else
                {
                    Fendo2 = files.OrderByDescending(a => a.DiskName);
                }
                break;
            case nameof(DiskFile.Length):
                if (direction != ListSortDirection.Descending)
                {
                    Fendo2 = files.OrderBy(a => a.Length);
                }
                else
                {
                    Fendo2 = files.OrderByDescending(a => a.Length);
                }
                break;
            case nameof(DiskFile.Extension):
                if (direction != ListSortDirection.Descending)
                {
                    Fendo2 = files.OrderBy(a => a.Extension);
                }
                else
                {
                    Fendo2 = files.OrderByDescending(a => a.Extension);
                }
                break;
            case nameof(DiskFile.CreateTime):
                if (direction != ListSortDirection.Descending)
                {
                    Fendo2 = files.OrderBy(a => a.CreateTime);
                }
                else
                {
                    Fendo2 = files.OrderByDescending(a => a.CreateTime);
                }
                break;
            case nameof(DiskFile.ModifyTime):
                if (direction != ListSortDirection.Descending)
                {
                    Fendo2 = files.OrderBy(a => a.ModifyTime);
                }
                else
                {
                    Fendo2 = files.OrderByDescending(a => a.ModifyTime);
                }
                break;
            case nameof(DiskFolder.UtcCreateTime):
                if (direction != ListSortDirection.Descending)
                {
                    Fendo2 = files.OrderBy(a => a.UtcCreateTime);
                }
                else
                {
                    Fendo2 = files.OrderByDescending(a => a.UtcCreateTime);
                }
                break;
            default:
                break;
        }

        // PLINQ is lazy, so only the queries exist at this point. The parsing and sorting happen
        // when the blocks are enumerated further down.
        if (DataParseHelper.IsCancelUpdated)
        {
            return;
        }

        OrderedParallelQuery<DiskFolder> Fendo1 = null;
        // A top-level type folder lists its children largest first by DiskSize, whatever the
        // direction. Other folders sort their children by name in the chosen direction.
        if (folder.IsTypeFolder && folder.Level == 1)
        {
            Fendo1 = folder.ChildFolderDic.Values.AsParallel().WithDegreeOfParallelism(degree).OrderByDescending(a => a.DiskSize);
        }
        else
        {
            Fendo1 = direction == ListSortDirection.Descending
                ? (folder.ChildFolderDic.Values.AsParallel().WithDegreeOfParallelism(degree).OrderByDescending(a => a.DiskName))
                : (folder.ChildFolderDic.Values.AsParallel().WithDegreeOfParallelism(degree).OrderBy(a => a.DiskName));
        }

        if (DataParseHelper.IsCancelUpdated)
        {
            return;
        }

        // Both id sets are emptied before a full rebuild, because the new list replaces every row.
        fileIdSet.Clear();
        folderIdSet.Clear();

        var list = new List<DiskBaseWrapper>();

        if (direction == ListSortDirection.Descending)
        {
            if (Fendo2 != null)
            {
                foreach (var v in Fendo2)
                {
                    // TryAdd fails for an id already placed, so each file appears once even if its
                    // id occurs twice.
                    if (!fileIdSet.TryAdd(v.Id, string.Empty))
                    {
                        continue;
                    }

                    list.Add(new DiskBaseWrapper()
                    {
                        DiskData = v
                    });

                }
            }

            // Cancellation is checked after each block, so a cancelled load never reaches the swap
            // into DataSource.
            if (DataParseHelper.IsCancelUpdated)
            {
                return;
            }

            FileStartIndex = 0;
            // The set size equals the number of file rows added, because a row is added only when
            // TryAdd succeeds.
            FileCount = fileIdSet.Count;
            foreach (var v in Fendo1)
            {
                if (!folderIdSet.TryAdd(v.Id, string.Empty))
                {
                    continue;
                }

                list.Add(new DiskBaseWrapper()
                {
                    DiskData = v
                });

            }

            FolderStartIndex = FileCount;
            // The folder block is everything after the file block.
            FolderCount = list.Count - FileCount;
        }
        else
        {

            foreach (var v in Fendo1)
            {
                if (!folderIdSet.TryAdd(v.Id, string.Empty))
                {
                    continue;
                }

                list.Add(new DiskBaseWrapper()
                {
                    DiskData = v
                });

            }

            if (DataParseHelper.IsCancelUpdated)
            {
                return;
            }
            FolderStartIndex = 0;
            // In the ascending layout the folder count comes from the set, and the file block
            // starts right after it.
            FolderCount = folderIdSet.Count;
            if (Fendo2 != null)
            {
                foreach (var v in Fendo2)
                {
                    if (!fileIdSet.TryAdd(v.Id, string.Empty))
                    {
                        continue;
                    }

                    list.Add(new DiskBaseWrapper()
                    {
                        DiskData = v
                    });

                }
            }

            FileStartIndex = FolderCount;
            FileCount = list.Count - FolderCount;

        }

        if (DataParseHelper.IsCancelUpdated)
        {
            return;
        }

        // Same synchronous swap on the dispatcher as in ApplySortOrder, done only if no cancel
        // arrived during the build.
        Application.Current?.Dispatcher?.Invoke(new Action(() =>
        {
            DataSource.Clear();
            DataSource.Refresh();
            DataSource.AddRange(list);
        }), DispatcherPriority.Background);

        NativeMethods2.SetKeepAwake(false, true);

    }

    /// <summary>
    /// This adds rows straight into DataSource without clearing it or the id sets. An id already
    /// present from an earlier pass is skipped, so repeated calls only add new items, each at the
    /// end of its own block (files or folders), so the blocks stay whole. Unlike
    /// RebuildItemList, it writes to the source on the calling thread, with no dispatcher hop.
    /// </summary>
    public void RebuildItemsInPlace(DiskFolder folder, string sortMemberPath, ListSortDirection direction)
    {
        int degree = SystemInfo.GetProcessorCount(2);
        ParallelQuery<DiskBase> files = DataParseHelper.ParseFiles(folder.ChildFileIds)
            .AsParallel()
            .WithDegreeOfParallelism(degree)
            .Where(a => a != null);
        OrderedParallelQuery<DiskBase> Fendo2 = null;
        switch (sortMemberPath)
        {
            case nameof(DiskFolder.Id):
            case nameof(DiskFolder.DiskName):
                if (direction != ListSortDirection.Descending)
                {
                    Fendo2 = files.OrderBy(a => a.DiskName);
                }
                else
                {
                    Fendo2 = files.OrderByDescending(a => a.DiskName);
                }
                break;
            case nameof(DiskFile.Length):
                if (direction != ListSortDirection.Descending)
                {
                    Fendo2 = files.OrderBy(a => a.Length);
                }
                else
                {
                    Fendo2 = files.OrderByDescending(a => a.Length);
                }
                break;
            case nameof(DiskFile.Extension):
                if (direction != ListSortDirection.Descending)
                {
                    Fendo2 = files.OrderBy(a => a.Extension);
                }
                else
                {
                    Fendo2 = files.OrderByDescending(a => a.Extension);
                }
                break;
            case nameof(DiskFile.CreateTime):
                if (direction != ListSortDirection.Descending)
                {
                    Fendo2 = files.OrderBy(a => a.CreateTime);
                }
                else
                {
                    Fendo2 = files.OrderByDescending(a => a.CreateTime);
                }
                break;
            case nameof(DiskFile.ModifyTime):
                if (direction != ListSortDirection.Descending)
                {
                    Fendo2 = files.OrderBy(a => a.ModifyTime);
                }
                else
                {
                    Fendo2 = files.OrderByDescending(a => a.ModifyTime);
                }
                break;
            case nameof(DiskFolder.UtcCreateTime):
                if (direction != ListSortDirection.Descending)
                {
                    Fendo2 = files.OrderBy(a => a.UtcCreateTime);
                }
                else
                {
                    Fendo2 = files.OrderByDescending(a => a.UtcCreateTime);
                }
                break;
            default:
                break;
        }

        OrderedParallelQuery<DiskFolder> Fendo1 = null;
        if (folder.IsTypeFolder && folder.Level == 1)
        {
            // Ordering matches RebuildItemList: a level-1 type folder's children by DiskSize
            // descending, others by name.
            Fendo1 = folder.ChildFolderDic.Values.AsParallel().WithDegreeOfParallelism(degree).OrderByDescending(a => a.DiskSize);
        }
        else
        {
            Fendo1 = direction != ListSortDirection.Descending
                ? (folder.ChildFolderDic.Values.AsParallel().WithDegreeOfParallelism(degree).OrderBy(a => a.DiskName))
                : (folder.ChildFolderDic.Values.AsParallel().WithDegreeOfParallelism(degree).OrderByDescending(a => a.DiskName));
        }

        // This is the only cancel check here. Once the writes below start, they run to the end.
        if (DataParseHelper.IsCancelUpdated)
        {
            return;
        }

        if (direction == ListSortDirection.Descending)
        {
            if (Fendo2 != null)
            {
                foreach (var v in Fendo2)
                {
                    if (!fileIdSet.TryAdd(v.Id, string.Empty))
                    {
                        continue;
                    }

                    // Example: with 3 files already placed, a new file raises the set count to 4
                    // and is inserted at index 3. That is the end of the file block, and the
                    // folder block moves back by one.
                    DataSource.Insert(fileIdSet.Count - 1, new DiskBaseWrapper()
                    {
                        DiskData = v
                    });
                }
            }
            FileStartIndex = 0;
            FileCount = fileIdSet.Count;
            foreach (var v in Fendo1)
            {
                if (!folderIdSet.TryAdd(v.Id, string.Empty))
                {
                    continue;
                }

                // Folders are the trailing block in the descending layout, so Add appends them at
                // the end.
                DataSource.Add(new DiskBaseWrapper()
                {
                    DiskData = v
                });

            }
            FolderStartIndex = FileCount;
            // The folder block is everything after the file block.
            FolderCount = DataSource.Count - FileCount;
        }
        else
        {
            foreach (var v in Fendo1)
            {
                if (!folderIdSet.TryAdd(v.Id, string.Empty))
                {
                    continue;
                }

                // Folders lead in the ascending layout, so each new folder is inserted at
                // folderIdSet.Count - 1, the end of the folder block, ahead of all files.
                DataSource.Insert(folderIdSet.Count - 1, new DiskBaseWrapper()
                {
                    DiskData = v
                });
            }

            FolderStartIndex = 0;
            FolderCount = folderIdSet.Count;
            if (Fendo2 != null)
            {
                foreach (var v in Fendo2)
                {
                    if (!fileIdSet.TryAdd(v.Id, string.Empty))
                    {
                        continue;
                    }

                    DataSource.Add(new DiskBaseWrapper()
                    {
                        DiskData = v
                    });
                }
            }

            FileStartIndex = FolderCount;
            FileCount = DataSource.Count - FolderCount;
        }
    }

    private void OpenFilter()
    {
        // Reports the opening of the filter panel, then refreshes the filter choices.
        AnalyticsReporter2.FilterEventOnScan();
        LoadFilterLists();
    }

    /// <summary>
    /// Fills each filter group with the scan's choices and their counts; a group with checked
    /// choices keeps them.
    /// </summary>
    protected void LoadFilterLists()
    {
        foreach (FilterItem item in FilterItems)
        {
            switch (item.Condition)
            {
                // Each case matches both the condition's concrete type and the absence of checked
                // items. A group that already has checked choices keeps its Items; the others get
                // fresh lists from FilterConverter.
                case CommonFilterCondition<FileStatusFilter> c when !c.HasCheckedItems:
                    c.Items = FilterConverter.GetFileStatusFilter();
                    break;
                case ChildFilterCondition<FileTypeFilter> c when !c.HasCheckedItems:
                    c.Items = FilterConverter.GetFileTypeFilter();
                    break;
                case CommonFilterCondition<DateTimeFilter> c when !c.HasCheckedItems:
                    c.Items = FilterConverter.GetDateTimeFilter();
                    break;
                case CommonFilterCondition<FileSizeFilter> c when !c.HasCheckedItems:
                    c.Items = FilterConverter.GetFileSizeFilter();
                    break;
                case ChildFilterCondition<FileTagsFilter> c when !c.HasCheckedItems:
                    c.Items = FilterConverter.GetFileTagsFilter();
                    break;
            }
        }
        // Raised once after all groups, because replacing Items inside the groups leaves the
        // FilterItems reference unchanged.
        RaisePropertyChanged(nameof(FilterItems));
    }

    private void CheckListTypeChanged(ListLayout oldType, ListLayout newType)
    {
        // Only leaving the thumbnail layout has an effect: pending thumbnail work is cleared and
        // the sort toggle is flipped.
        if (oldType == ListLayout.Thumb)
        {
            ThumbnailConverter2.ClearPending();
            RefreshSort();
        }
    }

    /// <summary>
    /// Unchecks every choice of the one group passed in, chosen by its FilterType, then reports the
    /// reset. A non-FilterItem argument does nothing. Unlike ResetAllFilters, it leaves
    /// HasFilterCondition and IsFiltering unchanged.
    /// </summary>
    public virtual void ClearFilterItem(object o)
    {
        FilterItem item = o as FilterItem;
        if (item == null)
        {
            return;
        }

        try
        {
            switch (item.FilterType)
            {
                case FilterType.Status:
                    (item.Condition as CommonFilterCondition<FileStatusFilter>)?.ResetChecked();
                    break;
                case FilterType.Type:
                    (item.Condition as CommonFilterCondition<FileTypeFilter>)?.ResetChecked();
                    break;
                case FilterType.ModifyTime:
                    (item.Condition as CommonFilterCondition<DateTimeFilter>)?.ResetChecked();
                    break;
                case FilterType.Size:
                    (item.Condition as CommonFilterCondition<FileSizeFilter>)?.ResetChecked();
                    break;
                case FilterType.Tags:
                    (item.Condition as CommonFilterCondition<FileTagsFilter>)?.ResetChecked();
                    break;
            }
            AnalyticsReporter2.FilterResetEvent();
        }
        catch
        {
        }
    }

    public virtual void ResetAllFilters()
    {
        try
        {
            foreach (FilterItem item in FilterItems)
            {
                switch (item.FilterType)
                {
                    case FilterType.Status:
                        (item.Condition as CommonFilterCondition<FileStatusFilter>)?.ResetChecked();
                        break;
                    case FilterType.Type:
                        (item.Condition as CommonFilterCondition<FileTypeFilter>)?.ResetChecked();
                        break;
                    case FilterType.ModifyTime:
                        (item.Condition as CommonFilterCondition<DateTimeFilter>)?.ResetChecked();
                        break;
                    case FilterType.Size:
                        (item.Condition as CommonFilterCondition<FileSizeFilter>)?.ResetChecked();
                        break;
                    case FilterType.Tags:
                        (item.Condition as CommonFilterCondition<FileTagsFilter>)?.ResetChecked();
                        break;
                }
            }
            // HasFilterCondition is cleared only when every group was reset without an exception.
            HasFilterCondition = false;
        }
        catch
        {
        }
        // IsFiltering is cleared outside the try, so it is reset even when a group throws.
        IsFiltering = false;
    }

    /// <summary>
    /// Toggles the clicked choice in the group matching its runtime type. It then reports the
    /// group's key and a summary of its checked choices, joined with '_'. When nothing is checked,
    /// or Items is null, a fixed value from RuntimeGuard is reported instead of the joined list.
    /// </summary>
    public virtual void ApplyFilter(object o)
    {
        if (o == null)
        {
            return;
        }

        try
        {
            string key = string.Empty;
            string value = string.Empty;

            if (o is FileStatusFilter statusFilter)
            {
                // First and the cast rely on exactly one Status group holding a
                // CommonFilterCondition<FileStatusFilter>, as set up in _filterItems. If First
                // throws, the outer catch skips the report.
                CommonFilterCondition<FileStatusFilter> condition = FilterItems.First(a => a.FilterType == FilterType.Status).Condition as CommonFilterCondition<FileStatusFilter>;
                condition.Checked(statusFilter);
                key = RuntimeGuard.dpy(2051033875);
                value = !condition.HasCheckedItems || condition.Items == null
                    ? RuntimeGuard.dpy(2051023699)
                    : FilterSummaryConverter.JoinFilters(condition.Items, '_');
            }
            else if (o is FileSizeFilter sizeFilter)
            {
                CommonFilterCondition<FileSizeFilter> condition = FilterItems.First(a => a.FilterType == FilterType.Size).Condition as CommonFilterCondition<FileSizeFilter>;
                condition.Checked(sizeFilter);
                // The size group reports the Length member name itself as its key.
                key = nameof(DiskFile.Length);
                value = !condition.HasCheckedItems || condition.Items == null
                    ? RuntimeGuard.dpy(2051023699)
                    : FilterSummaryConverter.JoinFilters(condition.Items, '_');
            }
            else if (o is DateTimeFilter dateFilter)
            {
                CommonFilterCondition<DateTimeFilter> condition = FilterItems.First(a => a.FilterType == FilterType.ModifyTime).Condition as CommonFilterCondition<DateTimeFilter>;
                condition.Checked(dateFilter);
                key = RuntimeGuard.dpy(2051061185);
                value = !condition.HasCheckedItems || condition.Items == null
                    ? RuntimeGuard.dpy(2051023699)
                    : FilterSummaryConverter.JoinFilters(condition.Items, '_');
            }
            else if (o is FileTypeFilter typeFilter)
            {
                ChildFilterCondition<FileTypeFilter> condition = FilterItems.First(a => a.FilterType == FilterType.Type).Condition as ChildFilterCondition<FileTypeFilter>;
                condition.Checked(typeFilter);
                key = RuntimeGuard.dpy(2051023202);
                value = !condition.HasCheckedItems || condition.Items == null
                    ? RuntimeGuard.dpy(2051023699)
                    : FilterSummaryConverter.JoinFilters(condition.Items, '_');
            }
            else if (o is FileTagsFilter tagsFilter)
            {
                ChildFilterCondition<FileTagsFilter> condition = FilterItems.First(a => a.FilterType == FilterType.Tags).Condition as ChildFilterCondition<FileTagsFilter>;
                condition.Checked(tagsFilter);
                key = RuntimeGuard.dpy(2051032941);
                value = !condition.HasCheckedItems || condition.Items == null
                    ? RuntimeGuard.dpy(2051023699)
                    : FilterSummaryConverter.JoinFilters(condition.Items, '_');
            }
            else if (o is NameFilter nameFilter)
            {
                // A NameFilter is a child choice. Its Parent decides whether it belongs to the
                // Type or the Tags group; any other parent leaves key and value empty.
                if (nameFilter.Parent is FileTypeFilter)
                {
                    ChildFilterCondition<FileTypeFilter> condition = FilterItems.First(a => a.FilterType == FilterType.Type).Condition as ChildFilterCondition<FileTypeFilter>;
                    condition.Checked(nameFilter);
                    key = RuntimeGuard.dpy(2051023202);
                    value = !condition.HasCheckedItems || condition.Items == null
                        ? RuntimeGuard.dpy(2051023699)
                        : FilterSummaryConverter.JoinFilters(condition.Items, '_');
                }
                else if (nameFilter.Parent is FileTagsFilter)
                {
                    ChildFilterCondition<FileTagsFilter> condition = FilterItems.First(a => a.FilterType == FilterType.Tags).Condition as ChildFilterCondition<FileTagsFilter>;
                    condition.Checked(nameFilter);
                    key = RuntimeGuard.dpy(2051032941);
                    value = !condition.HasCheckedItems || condition.Items == null
                        ? RuntimeGuard.dpy(2051023699)
                        : FilterSummaryConverter.JoinFilters(condition.Items, '_');
                }
            }

            // Reached for any non-null argument. An unrecognised type reports the empty key and
            // value set above.
            AnalyticsReporter2.FilterConfirmEvent(key, value);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Turns the checked filter choices into a FilterCondition. It first finds each group's
    /// condition, then fills only the parts whose group has checked items. Any exception is
    /// swallowed and the partly filled condition is returned, so the caller always receives an
    /// object.
    /// </summary>
    public FilterCondition BuildFilterCondition()
    {
        FilterCondition filterCondition = new FilterCondition();
        try
        {
            CommonFilterCondition<FileStatusFilter> statusCondition = null;
            CommonFilterCondition<FileSizeFilter> sizeCondition = null;
            CommonFilterCondition<DateTimeFilter> dateCondition = null;
            ChildFilterCondition<FileTypeFilter> typeCondition = null;
            ChildFilterCondition<FileTagsFilter> tagsCondition = null;

            foreach (FilterItem item in FilterItems)
            {
                switch (item.FilterType)
                {
                    case FilterType.Status:
                        statusCondition = item.Condition as CommonFilterCondition<FileStatusFilter>;
                        break;
                    case FilterType.Type:
                        typeCondition = item.Condition as ChildFilterCondition<FileTypeFilter>;
                        break;
                    case FilterType.ModifyTime:
                        dateCondition = item.Condition as CommonFilterCondition<DateTimeFilter>;
                        break;
                    case FilterType.Size:
                        sizeCondition = item.Condition as CommonFilterCondition<FileSizeFilter>;
                        break;
                    case FilterType.Tags:
                        tagsCondition = item.Condition as ChildFilterCondition<FileTagsFilter>;
                        break;
                }
            }

            // HasExplicitSelection is true when at least one of the five groups has a checked
            // choice.
            filterCondition.HasExplicitSelection = statusCondition?.HasCheckedItems == true
                || sizeCondition?.HasCheckedItems == true
                || dateCondition?.HasCheckedItems == true
                || typeCondition?.HasCheckedItems == true
                || (tagsCondition != null && tagsCondition.HasCheckedItems);

            if (statusCondition != null && statusCondition.HasCheckedItems)
            {
                // Only choices with IsChecked == true count in the flat groups; their names are
                // converted by FilterConverter.
                filterCondition.FileStatusType = FilterConverter.GetFilterFileStatus(statusCondition.Items.Where(a => a.IsChecked == true).Select(a => a.Name).ToList());
            }

            if (sizeCondition != null && sizeCondition.HasCheckedItems)
            {
                filterCondition.FileSizeType = FilterConverter.GetFilterFileSize(sizeCondition.Items.Where(a => a.IsChecked == true).Select(a => a.Name).ToList());
            }

            if (dateCondition != null && dateCondition.HasCheckedItems)
            {
                filterCondition.ModifyTimeType = FilterConverter.GetFilterModifyTime(dateCondition.Items.Where(a => a.IsChecked == true).Select(a => a.Name).ToList());
                // The start and end times come from the first checked date choice only.
                DateTimeFilter dateFilter = dateCondition.Items.FirstOrDefault(a => a.IsChecked == true);
                if (dateFilter != null)
                {
                    filterCondition.ModifyStartTime = dateFilter.StartTime;
                    filterCondition.ModifyEndTime = dateFilter.EndTime;
                }
            }

            if (typeCondition != null && typeCondition.HasCheckedItems)
            {
                // For Type and Tags, IsChecked != false also accepts null, the half-checked state
                // of a parent with only some children checked.
                filterCondition.FileType = FilterConverter.GetFilterFileType(typeCondition.Items.Where(a => a.IsChecked != false).Select(a => a.Name).ToList());
                foreach (FileTypeFilter typeFilter in typeCondition.Items)
                {
                    // The dictionary is created on the first loop pass, so it stays null only when
                    // the group has no items.
                    if (filterCondition.FileTypeDic == null)
                    {
                        filterCondition.FileTypeDic = new Dictionary<FolderType, Dictionary<string, string>>();
                    }

                    if (typeFilter.IsChecked != false && !filterCondition.FileTypeDic.ContainsKey(typeFilter.Name))
                    {
                        // A half-checked parent with children maps to the set of its checked child
                        // names. Otherwise a fully checked parent maps to null, meaning the whole
                        // type. Example: type A fully checked and type B with children b1 and b2
                        // checked gives {A: null, B: {b1, b2}}.
                        if (!typeFilter.IsChecked.HasValue && typeFilter.Children != null)
                        {
                            filterCondition.FileTypeDic.Add(typeFilter.Name, new Dictionary<string, string>());
                            foreach (NameFilter child in typeFilter.Children)
                            {
                                if (child.IsChecked == true && !filterCondition.FileTypeDic[typeFilter.Name].ContainsKey(child.Name))
                                {
                                    filterCondition.FileTypeDic[typeFilter.Name].Add(child.Name, string.Empty);
                                }
                            }
                            continue;
                        }
                        // Fully checked parents, and half-checked ones without children, are added
                        // with null.
                        filterCondition.FileTypeDic.Add(typeFilter.Name, null);
                    }
                }
            }

            if (tagsCondition != null && tagsCondition.HasCheckedItems)
            {
                filterCondition.TagsType = FilterConverter.GetFilterTagsType(tagsCondition.Items.Where(a => a.IsChecked != false).Select(a => a.Name).ToList());
                foreach (FileTagsFilter tagsFilter in tagsCondition.Items)
                {
                    if (filterCondition.TagDic == null)
                    {
                        filterCondition.TagDic = new Dictionary<TagsType, Dictionary<string, string>>();
                    }

                    // Tags are keyed by the TagsType converted from the filter's name. If two
                    // names convert to the same TagsType, only the first one is added.
                    TagsType tagsType = FilterConverter.GetTagsType(tagsFilter.Name);
                    if (tagsFilter.IsChecked != false && !filterCondition.TagDic.ContainsKey(tagsType))
                    {
                        if (!tagsFilter.IsChecked.HasValue && tagsFilter.Children != null)
                        {
                            filterCondition.TagDic.Add(tagsType, new Dictionary<string, string>());
                            foreach (NameFilter child in tagsFilter.Children)
                            {
                                if (child.IsChecked == true && !filterCondition.TagDic[tagsType].ContainsKey(child.Name))
                                {
                                    filterCondition.TagDic[tagsType].Add(child.Name, string.Empty);
                                }
                            }
                            continue;
                        }
                        filterCondition.TagDic.Add(tagsType, null);
                    }
                }
            }
        }
        catch
        {
        }
        return filterCondition;
    }

    private void FileRecovery()
    {
        // The layout is stored in ScanState first. With the search panel open, the last search's
        // own recovery handler is used, and nothing happens if there is no last search. Otherwise
        // this list's RecoverFromSearchResults hook is passed to ProcessSearchResults.
        ScanState.ListType = ListType;
        if (MainViewModel.Instance.IsOpenSearch)
        {
            SearchResultViewModel lastSearch = MainViewModel.GetShellContext()?.LastScanSearch;
            if (lastSearch != null)
            {
                DiskFileOperations.ProcessSearchResults(lastSearch.RecoverFromSearchResults);
                return;
            }
        }
        else
        {
            DiskFileOperations.ProcessSearchResults(RecoverFromSearchResults);
        }
    }

    public virtual void RecoverFromSearchResults()
    {
    }

    private void RightMenuRecovery(object o)
    {
        ScanState.ListType = ListType;
        DiskFile df = o as DiskFile;
        // A folder or null argument reports "none" as the extension.
        string extension = df != null ? df.Extension : "none";
        AnalyticsReporter2.SendFailureReport("preview_menu", extension, 1);
        // The clicked node is passed on as is, so folders as well as files reach the collector.
        DiskFileOperations.CollectFilesFromNodes(o);
    }

    private void RightMenuPreview(object o)
    {
        DiskFile df = o as DiskFile;
        string extension = df != null ? df.Extension : "none";
        // The same fixed value is used as the name for both reports.
        AnalyticsReporter2.SendFailureReport(RuntimeGuard.dpy(2051061167), extension, 1);
        AnalyticsReporter2.SendViewReport(RuntimeGuard.dpy(2051061167), ListType);
        HandleItemSelection(o);
    }

    protected virtual void FindFromRightMenu(object o)
    {
    }
}

/// <summary>
/// Base of the scan results pages: the scan's state and progress, the type-folder tree, and the
/// page's commands (back, pause, resume, stop, refresh, item clicks), whose hooks the pages
/// override. Pause, resume and stop go to the scanner unless the page hands them to its own client.
/// </summary>
public abstract class ScanViewModelBase : FileListViewModel
{
    /// <summary>
    /// 按文件分组后全选,多个分组在一起选中
    /// </summary>
    public DelegateCommand<object> ExecuteGroupDataChecked
    {
        // Like the other commands, a new DelegateCommand is built each time the getter runs.
        get
        {
            System.Action<object> actionMethod = OnGroupDataChecked;

            DelegateCommand<object> actionCommand =
                new DelegateCommand<object>(actionMethod);
            return actionCommand;
        }
    }

    /// <summary>
    /// 分组后全选半选时后刷新对应状态
    /// </summary>
    /// <param name="sender"></param>
    void OnGroupDataChecked(object sender)
    {
        // The group's check state comes from GroupItemBehvior and is copied to every row of the
        // group; a half state (null) is copied as is. Only the first row is then passed on, so its
        // parent folders are recomputed in both trees and the checked totals are recounted.
        try
        {
            // The group's name: the files' scan type the list is grouped by.
            object groupName = sender;
            if (groupName == null)
            {
                return;
            }
            // The GroupItem is found from the group name; a missing item or a group without rows
            // stops here.
            GroupItem groupItem = GroupItemBehvior.GetGroupItem(groupName);
            if (groupItem == null)
            {
                return;
            }
            CollectionViewGroup group = groupItem.Tag as CollectionViewGroup;
            if (group == null || group.ItemCount <= 0)
            {
                return;
            }
            bool? isChecked = GroupItemBehvior.GetIsGroupChecked(groupItem);
            foreach (DiskBaseWrapper item in group.Items)
            {
                item.DiskData.IsChecked = isChecked;
            }
            //点击后父目录的灰或者全选
            ProcessPathExpanding((group.Items[0] as DiskBaseWrapper).DiskData as DiskFile);
        }
        catch
        {
        }
    }

    protected void SelectTypeFolder(DiskFolder typeFolder)
    {
        // The previous shownFolder is unselected first, so only one node carries IsSelected.
        if (shownFolder != null)
        {
            shownFolder.IsSelected = false;
        }
        // Both ChildFolderDic and Children must be non-empty, because Children[0] is the folder
        // that gets shown.
        if (typeFolder.ChildFolderDic.Count > 0 && typeFolder.Children != null && typeFolder.Children.Count > 0)
        {
            shownFolder = typeFolder.Children[0];
        }
        else
        {
            shownFolder = typeFolder;
        }
        ListSortDirection sortDirection;
        // The default sort depends on the type folder's partition type, not on the shown child.
        SortMemberPath = GetDefaultSortingMethodAndReturnSortName(typeFolder, out sortDirection);
        SortDirection = sortDirection;
        shownFolder.IsSelected = true;
    }

    //获取排序和排序名
    protected string GetDefaultSortingMethodAndReturnSortName(DiskFolder typeFolder, out ListSortDirection direction)
    {
        // Recycle, cleared-recycle, root, default and latest partitions sort descending by the
        // first name. All other partitions sort ascending by the second.
        direction = ListSortDirection.Ascending;
        if (typeFolder.PartitionType == DiskPartitionType.ReycleBin || typeFolder.PartitionType == DiskPartitionType.ClearRecycle
             || typeFolder.PartitionType == DiskPartitionType.ROOT || typeFolder.PartitionType == DiskPartitionType.Default
              || typeFolder.PartitionType == DiskPartitionType.Latest)
        {
            direction = ListSortDirection.Descending;
            return RuntimeGuard.dpy(2051061221);
        }
        return RuntimeGuard.dpy(2051020135);
    }


    /// <summary>
    /// The rows highlighted in the list, for the context menu.
    /// </summary>
    protected readonly List<DiskBaseWrapper> _highligtedChecks = new List<DiskBaseWrapper>();

    protected void OnBuy()
    {
        // Opens the register-or-login flow.
        PurchaseFlow.ShowRegisterOrLogin();
    }

    public DelegateCommand ExecuteBuy {
        get {
            return new DelegateCommand(OnBuy);
        }
    }
    public string RecoverHighlightedHeader {
        get {
            // The localized format receives the number of highlighted rows. The header is re-read
            // when SelectionCheckSync raises its name.
            string format = LanguageSettings.GetLocalizedString(RuntimeGuard.GetText(2051056359));
            return string.Format(format, _highligtedChecks.Count);
        }
    }
    public string ToggleHighlightedCheckedHeader {
        get {
            // With no highlighted rows, or any of them unchecked, the first text is shown. Only
            // when every highlighted row is checked is the second text shown.
            if ((_highligtedChecks.Count == 0)) {
                return LanguageSettings.GetLocalizedString(RuntimeGuard.GetText(2051056323));
            }
            if ((!(_highligtedChecks.All(item => item.IsChecked.Value)))) {
                return LanguageSettings.GetLocalizedString(RuntimeGuard.GetText(2051056323));
            }
            return LanguageSettings.GetLocalizedString(RuntimeGuard.GetText(2051056346));
        }
    }
    public string ToggleAllItemsHeader {
        get {
            // Chooses between two texts by whether the root type folder is fully checked.
            if (IsAllChecked()) {
                return LanguageSettings.GetLocalizedString(RuntimeGuard.GetText(2051056274));
            }
            return LanguageSettings.GetLocalizedString(RuntimeGuard.GetText(2051056319));
        }
    }

    /// <summary>
    /// The list's highlighted (selected) rows, for the context menu.
    /// </summary>
    public override void SelectionCheckSync(object o)
    {
        // The previous highlight is replaced, not merged. An argument that is not a list leaves it
        // empty.
        _highligtedChecks.Clear();
        if (o is System.Collections.IList items)
        {
            // OfType skips entries that are not DiskBaseWrapper rows.
            _highligtedChecks.AddRange(items.OfType<DiskBaseWrapper>());
        }
        RaisePropertyChanged("RecoverHighlightedHeader");
        RaisePropertyChanged("ToggleHighlightedCheckedHeader");
    }

    protected void RecoverHighlightedItems()
    {
        // The layout is stored in ScanState, then the data of the highlighted rows goes to the
        // recovery collector.
        ScanState.ListType = ListType;
        DiskFileOperations.CollectFilesFromNodes(_highligtedChecks.Select(a => a.DiskData).ToList());
    }

    protected void ToggleHighlightedChecked()
    {
        // If every highlighted row is checked, all become unchecked; otherwise all become checked.
        // A null IsChecked counts as unchecked. Example: rows checked, unchecked and null give
        // true, so all three become checked.
        bool isChecked = !_highligtedChecks.All(node => node.IsChecked.GetValueOrDefault());
        foreach (DiskBaseWrapper node in _highligtedChecks)
        {
            node.IsChecked = isChecked;
            node.IsBaseChecked = isChecked;
            // Each row's new state is then pushed through both trees on a worker.
            ExecuteAsyncItemAction(node.DiskData);
        }
        RaisePropertyChanged("ToggleHighlightedCheckedHeader");
    }

    protected void CheckUnrecoveredItems()
    {
        // Checks every file row not yet recovered and propagates its state. Folder rows and
        // recovered files keep their state. A null DataSource gives an empty loop.
        foreach (DiskBaseWrapper node in DataSource ?? Enumerable.Empty<DiskBaseWrapper>())
        {
            if (node.DiskData is DiskFile file && !file.IsRecovered)
            {
                node.IsBaseChecked = true;
                ExecuteAsyncItemAction(file);
            }
        }
    }

    protected bool IsAllChecked()
    {
        // True only when the root type folder is fully checked. A half state (null) or a missing
        // root counts as not all checked.
        return RootTypeFolder?.IsChecked == true;
    }

    protected void ToggleAllItems()
    {
        if (RootTypeFolder == null)
        {
            return;
        }
        // Flips the root between checked and unchecked, and a half-checked root becomes checked.
        // When this root is DataParseHelper.TypeFolderRoot, propagation takes the CheckAllFolders
        // path.
        RootTypeFolder.IsChecked = !IsAllChecked();
        ExecuteAsyncItemAction(RootTypeFolder);
        RaisePropertyChanged("ToggleAllItemsHeader");
    }


    /// <summary>
    /// The folder whose list is shown.
    /// </summary>
    protected DiskFolder shownFolder;
    /// <summary>
    /// When the scan started (UTC).
    /// </summary>
    protected DateTime scanStartTime;
    /// <summary>
    /// The last-result event is still to be reported.
    /// </summary>
    protected bool lastResultPending = true;

    private NodeKind _currTreeType;
    private List<DiskFolder> _diskTypeFolders;
    private bool _enableLoadResult;
    private bool _isLookFastScan;
    private bool _isOnlyFastScan;
    private bool _isOnlyCombineScan;
    private bool _isHasDeepScan;
    private bool _enableSmallMemory;
    private bool _isAIScanReportAvailable;
    /// <summary>
    /// _isExitingApp and _needUpdateFile are longs accessed with Interlocked, 1 for true and 0 for
    /// false.
    /// </summary>
    private long _isExitingApp;
    private long _needUpdateFile;
    private double _scanProgress;
    private double _scanItemSize;

    /// <summary>
    /// These expression-bodied commands, like the getters above, create a new command on every
    /// read.
    /// </summary>
    public DelegateCommand ExecuteRecoverHighlightedItems => new DelegateCommand(RecoverHighlightedItems);
    public DelegateCommand ExecuteToggleHighlightedChecked => new DelegateCommand(ToggleHighlightedChecked);
    public DelegateCommand ExecuteCheckUnrecoveredItems => new DelegateCommand(CheckUnrecoveredItems);
    public DelegateCommand ExecuteToggleAllItems => new DelegateCommand(ToggleAllItems);
    public DelegateCommand ExecuteScanPrompt => new DelegateCommand(OnScanPromptRequested);
    public DelegateCommand ExecuteStopScan => new DelegateCommand(OnStopScanRequested);
    public DelegateCommand ExecutePauseScan => new DelegateCommand(PauseScan);
    public DelegateCommand ExecuteResumeScan => new DelegateCommand(ResumeScan);
    public DelegateCommand ExecuteRefresh => new DelegateCommand(OnRefreshRequested);
    public DelegateCommand<object> ExecuteFileItemSelected => new DelegateCommand<object>(OnFileItemSelected);
    public DelegateCommand<object> ExecuteFolderItemSelected => new DelegateCommand<object>(OnFolderItemSelected);
    public DelegateCommand<object> ExecuteTypeFolderSelected => new DelegateCommand<object>(OnTypeFolderSelected);
    public DelegateCommand<object> ExecuteAsyncItem => new DelegateCommand<object>(ExecuteAsyncItemAction);

    public NodeKind CurrTreeType
    {
        get { return _currTreeType; }
        set { if (_currTreeType != value) { _currTreeType = value; RaisePropertyChanged(nameof(CurrTreeType)); } }
    }

    public List<DiskFolder> DiskTypeFolders
    {
        get { return _diskTypeFolders; }
        set { if (_diskTypeFolders != value) { _diskTypeFolders = value; RaisePropertyChanged(nameof(DiskTypeFolders)); } }
    }

    public bool EnableLoadResult
    {
        get { return _enableLoadResult; }
        set { if (_enableLoadResult != value) { _enableLoadResult = value; RaisePropertyChanged(nameof(EnableLoadResult)); } }
    }

    public bool IsLookFastScan
    {
        get { return _isLookFastScan; }
        set { if (_isLookFastScan != value) { _isLookFastScan = value; RaisePropertyChanged(nameof(IsLookFastScan)); } }
    }

    public bool IsOnlyFastScan
    {
        get { return _isOnlyFastScan; }
        set { if (_isOnlyFastScan != value) { _isOnlyFastScan = value; RaisePropertyChanged(nameof(IsOnlyFastScan)); } }
    }

    public bool IsOnlyCombineScan
    {
        get { return _isOnlyCombineScan; }
        set { if (_isOnlyCombineScan != value) { _isOnlyCombineScan = value; RaisePropertyChanged(nameof(IsOnlyCombineScan)); } }
    }

    public bool IsHasDeepScan
    {
        get { return _isHasDeepScan; }
        set { if (_isHasDeepScan != value) { _isHasDeepScan = value; RaisePropertyChanged(nameof(IsHasDeepScan)); } }
    }

    public bool EnableSmallMemory
    {
        get { return _enableSmallMemory; }
        set { if (_enableSmallMemory != value) { _enableSmallMemory = value; RaisePropertyChanged(nameof(EnableSmallMemory)); } }
    }

    public bool IsAIScanReportAvailable
    {
        get { return _isAIScanReportAvailable; }
        set { if (_isAIScanReportAvailable != value) { _isAIScanReportAvailable = value; RaisePropertyChanged(nameof(IsAIScanReportAvailable)); } }
    }

    /// <summary>
    /// Whether the AI help for the results is switched on.
    /// </summary>
    public bool QueryAISetting => App.MainViewModel.Instance.EnableAIScan;

    /// <summary>
    /// Set from the window's closing and the login handlers, read on scan threads.
    /// </summary>
    public bool IsExitingApp
    {
        get { return Interlocked.Read(ref _isExitingApp) == 1; }
        // Raises its notification on every set, even when the value is unchanged.
        set { Interlocked.Exchange(ref _isExitingApp, value ? 1 : 0); RaisePropertyChanged(nameof(IsExitingApp)); }
    }

    /// <summary>
    /// Set by the scan callback, cleared by the refresh timer.
    /// </summary>
    public bool NeedUpdateFile
    {
        get { return Interlocked.Read(ref _needUpdateFile) == 1; }
        // Unlike IsExitingApp, the setter raises no notification; it is only a flag between
        // threads.
        set { Interlocked.Exchange(ref _needUpdateFile, value ? 1 : 0); }
    }

    public double ScanProgress
    {
        get { return _scanProgress; }
        set { if (_scanProgress != value) { _scanProgress = value; RaisePropertyChanged(nameof(ScanProgress)); } }
    }

    public double ScanItemSize
    {
        get { return _scanItemSize; }
        set { if (_scanItemSize != value) { _scanItemSize = value; RaisePropertyChanged(nameof(ScanItemSize)); } }
    }

    /// <summary>
    /// A new load of a folder's list: it clears the cancel flag that asked the previous load to
    /// stop, rebuilds the list, and then lets the refreshes run again.
    /// </summary>
    protected void LoadFolderList(DiskFolder folder, string sortMemberPath, ListSortDirection direction)
    {
        DataParseHelper.IsCancelUpdated = false;
        try
        {
            RebuildItemList(folder, sortMemberPath, direction);
        }
        finally
        {
            // finally clears IsUpdateDataing even when the rebuild throws or returns early on
            // cancel, so this load never leaves the flag set.
            DataParseHelper.IsUpdateDataing = false;
        }
    }

    /// <summary>
    /// Loads the list of the newest folder queued, until cancelled; older requests are dropped.
    /// </summary>
    protected void RunFolderWorker(System.Collections.Concurrent.ConcurrentQueue<DiskFolder> queue, AutoResetEvent signal, CancellationTokenSource cancel)
    {
        // Runs until cancel is requested; each signal wakes one pass.
        while (!cancel.IsCancellationRequested)
        {
            // WaitOne has no timeout, so a cancel request is noticed only after the next Set on
            // signal.
            signal.WaitOne();
            DiskFolder folder = null;
            // The queue is drained and only the last folder is kept. Example: A, B and C queued
            // before one wake-up load only C.
            while (queue.TryDequeue(out DiskFolder next))
            {
                folder = next;
            }
            if (folder == null)
            {
                // A wake-up with an empty queue goes back to waiting.
                continue;
            }
            try
            {
                ScanItemSize = DataParseHelper.ScanTotalFileSize;
                // The current sort is read at load time, and a null direction falls back to
                // ascending.
                LoadFolderList(folder, SortMemberPath, SortDirection ?? ListSortDirection.Ascending);
            }
            catch (Exception ex)
            {
                // Errors are logged, and the loop keeps serving later requests.
                ProcessHelper.LogError(ex);
            }
        }
    }

    protected void SetProgressBarValue(double value)
    {
        ScanProgress = value;
    }

    private void PauseScan()
    {
        // Only a running scan can be paused. The hook runs before the state changes, so ScanStatus
        // becomes Pause only after the request was sent.
        if (ScanStatus != TaskState.Start)
        {
            return;
        }
        OnPauseScanRequested();
        ScanStatus = TaskState.Pause;
    }

    private void ResumeScan()
    {
        // Only a paused scan can be resumed; the hook again runs before ScanStatus changes.
        if (ScanStatus != TaskState.Pause)
        {
            return;
        }
        OnResumeScanRequested();
        ScanStatus = TaskState.Start;
    }

    protected virtual void OnPauseScanRequested()
    {
        // Default hook: forwards the pause to the shared DiskScanner. An override can route it to
        // a different client.
        DiskScanner.Instance.PauseScan();
    }

    protected virtual void OnResumeScanRequested()
    {
        DiskScanner.Instance.ResumeScan();
    }

    /// <summary>
    /// Stops a running scan off the calling thread, waiting up to 5 s for it, then runs action.
    /// </summary>
    protected async Task StopScanAsync(Action action)
    {
        // When no scan is running, nothing waits and action runs at once.
        if (DiskScanner.Instance.IsScaning)
        {
            await Task.Factory.StartNew(() =>
            {
                DiskScanner.Instance.StopScan();
                // IsScaning is checked before each one-second sleep, at most five times, so the
                // wait ends as soon as the scan stops. After five seconds, action runs whether or
                // not the scan has stopped.
                for (int count = 5; DiskScanner.Instance.IsScaning && count > 0; count--)
                {
                    Thread.Sleep(1000);
                }
            }, TaskCreationOptions.PreferFairness);
        }
        action?.Invoke();
    }

    protected virtual void OnScanPromptRequested()
    {
    }

    /// <summary>
    /// Asks whether to leave the results; the question names a scan still running.
    /// </summary>
    protected static bool ConfirmLeaveScan()
    {
        string message;
        if (DiskScanner.Instance.IsScaning)
        {
            // A running scan gets a message with the application's title inserted; otherwise a
            // plain message is used.
            message = string.Format(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051056550)), AppInfo.Instance.Title);
        }
        else
        {
            message = LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051056585));
        }

        bool result = DialogHelper.ShowRepairPrompt(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051051334)), message,
                LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051051314)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051042342)), NoticeType.Warn);
        // The answer is passed to FileTypeFilterCount before it is returned.
        AnalyticsReporter2.FileTypeFilterCount(result);
        return result;
    }

    /// <summary>
    /// The last step of leaving the results: the scan's filter, partitions and suggestions go and
    /// the session returns to the home page.
    /// </summary>
    protected static void LeaveForHome()
    {
        // The scanner's filter, partitions and suggestions are cleared first. Then the main and
        // history views are re-enabled by message, and the session is reset last.
        DiskScanner.SetFileFilter(null);
        DiskScanner.Instance.ResetScanPartitions();
        DiskScanner.Instance.ClearSearchSuggestions();
        TS.MvvmLight.Messaging.Messenger.Default.Send<bool>(true, ViewAction.EnableMain);
        TS.MvvmLight.Messaging.Messenger.Default.Send<bool>(true, ViewAction.EnableHistory);
        MainViewModel.Instance.ResetSession(true);
    }

    protected virtual void OnStopScanRequested()
    {
        // The returned task is not awaited, so this returns before the stop completes, and no
        // action follows it.
        StopScanAsync(null);
    }

    protected virtual void OnRefreshRequested()
    {
    }

    public virtual void OnFileItemSelected(object item)
    {
        // The as cast turns the wrong kind of item into null, which HandleItemSelection ignores.
        HandleItemSelection(item as DiskFile);
    }

    public virtual void OnFolderItemSelected(object item)
    {
        HandleItemSelection(item as DiskFolder);
    }

    public virtual void ExecuteAsyncItemAction(object expandedParentItemPath)
    {
        // Null items are ignored. The propagation then starts on a worker, and this returns
        // without waiting for it.
        if (expandedParentItemPath == null)
        {
            return;
        }
        Task.Factory.StartNew(() =>
        {
            ProcessPathExpanding(expandedParentItemPath);
        });
    }
    /// <summary>
    /// 处理单个节点的方法
    /// </summary>
    /// <param name="item"></param>
    protected void ProcessPathExpanding(object item)
    {
        // Propagates one check change. The type-tree root sets every folder and file. Any other
        // folder pushes its state down and recomputes its ancestors. A file recomputes its parent
        // folders. finally always recounts the checked totals, even after an error.
        try
        {
            DiskFolder targetFolder = item as DiskFolder;
            if (targetFolder != null)
            {
                if (targetFolder == DataParseHelper.TypeFolderRoot)
                {
                    this.CheckAllFolders(targetFolder);
                    return;
                }
                this.ExpandingPath(targetFolder);
                return;
            }
            if (item is DiskFile diskFile)
            {
                // A file sits in both trees: its folder and their parents are updated in each.
                ExpandingParentPath(diskFile, true);
                ExpandingParentPath(diskFile, false);
                // For the cloud scan types, the cloud preview button is shown, synchronously on
                // the UI thread.
                if (diskFile.ScanType == FileScanType.GoogleCloud || diskFile.ScanType == FileScanType.OneDriveCloud)
                {
                    DispatcherHelper.SyncRunOnUI(()=>NoteRelativeEvents.ShowCloudPreviewButton());
                }
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
        finally
        {
            UpdateCheckedTotals();
        }
    }

    /// <summary>
    /// 根节点勾选时设置所有文件夹和文件
    /// </summary>
    /// <param name="targetFolder"></param>
    void CheckAllFolders(DiskFolder targetFolder)
    {
        System.Threading.Tasks.ParallelOptions options = SystemInfo.CreateParallelOptions(2);
        // A checked or half-checked root counts as checked, so clicking a half-checked root checks
        // everything.
        bool isChecked = targetFolder.IsChecked != false;
        // Type folders and files are set in two parallel loops that run side by side. Type folders
        // whose Count is 0 keep their state.
        Parallel.Invoke(
            () => Parallel.ForEach(DataParseHelper.TypeFolderDic.Values, options, folder =>
            {
                if (folder.Count > 0)
                {
                    folder.IsChecked = isChecked;
                }
            }),
            () => Parallel.ForEach(DataParseHelper.FileDic.Values, options, file =>
            {
                file.IsChecked = isChecked;
            }));
        try
        {
            // When the shown folder's first file belongs to a cloud scan type, that type's group
            // headers get the same state on the UI thread. Errors in this step are ignored.
            if (shownFolder != null)
            {
                List<int> childFileIds = shownFolder.ChildFileIds;
                if (childFileIds != null && childFileIds.Count > 0 && DataParseHelper.FileDic.TryGetValue(childFileIds[0], out DiskFile firstFile))
                {
                    if (firstFile.ScanType == FileScanType.GoogleCloud || firstFile.ScanType == FileScanType.OneDriveCloud)
                    {
                        DispatcherHelper.SyncRunOnUI(() => GroupItemBehvior.SetAllSelected(isChecked, firstFile.ScanType));
                    }
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// 将文件夹的勾选状态应用到子节点，并更新父节点
    /// </summary>
    /// <param name="targetFolder"></param>
    void ExpandingPath(DiskFolder targetFolder)
    {
        // A half-checked folder (null) counts as checked.
        bool isChecked = targetFolder.IsChecked != false;
        // Two branches run in parallel. One pushes the state down the subtree and then recomputes
        // the folders of the changed files. The other recomputes the clicked folder's ancestors.
        Parallel.Invoke(
            () =>
            {
                List<DiskFile> changedFiles = new List<DiskFile>();
                Queue<DiskFolder> pathQueue = new Queue<DiskFolder>();
                pathQueue.Enqueue(targetFolder);
                // A breadth-first walk over ChildFolderDic gives every descendant folder and file
                // the same state. changedFiles collects the files for the parent recompute.
                while (pathQueue.Count > 0)
                {
                    DiskFolder current = pathQueue.Dequeue();
                    //处理子节点文件夹
                    if (current.ChildFolderDic.Count > 0)
                    {
                        foreach (DiskFolder child in current.ChildFolderDic.Values)
                        {
                            child.IsChecked = isChecked;
                            pathQueue.Enqueue(child);
                        }
                    }
                    //处理孩子文件
                    if (current.ChildFileCount > 0)
                    {
                        current.ChildFileIds.ForEach(id =>
                        {
                            DiskFile file = DataParseHelper.FileDic[id];
                            file.IsChecked = isChecked;
                            changedFiles.Add(file);
                        });
                    }
                }
                // Recomputes the folders that hold changed files, and their ancestors, bottom-up,
                // in both trees.
                ExpandingChangedFilesAll(changedFiles, true);
                ExpandingChangedFilesAll(changedFiles, false);
                if (changedFiles.Count > 0)
                {
                    // Only the first changed file decides whether the cloud group headers are
                    // updated.
                    if (changedFiles[0].ScanType == FileScanType.GoogleCloud || changedFiles[0].ScanType == FileScanType.OneDriveCloud)
                    {
                        DispatcherHelper.SyncRunOnUI(() => GroupItemBehvior.SetAllSelected(isChecked, changedFiles[0].ScanType));
                    }
                }
            },
            () => ExpandingTreeFolderParent(targetFolder.IsTypeFolder ? DataParseHelper.TypeFolderDic : DataParseHelper.FolderDic, targetFolder));
    }

    /// <summary>
    /// 文件勾选后更新其所在文件夹及父节点
    /// </summary>
    /// <param name="item"></param>
    /// <param name="isTypeTree">The type tree's folders (by ParentTypeId), else the path tree's (by ParentId).</param>
    void ExpandingParentPath(DiskFile item, bool isTypeTree)
    {
        SafeDictionary<int, DiskFolder> rootPathFolderDic = isTypeTree ? DataParseHelper.TypeFolderDic : DataParseHelper.FolderDic;
        // Files link to their type-tree folder by ParentTypeId and to their path-tree folder by
        // ParentId. A file whose folder is not in the chosen dictionary is skipped.
        if (!rootPathFolderDic.TryGetValue(isTypeTree ? item.ParentTypeId : item.ParentId, out DiskFolder parentFolder))
        {
            return;
        }
        // The file's own folder is recomputed first, then its ancestors.
        this.ExpandingFolderItemParent(parentFolder);
        this.ExpandingTreeFolderParent(rootPathFolderDic, parentFolder);
    }

    /// <summary>
    /// 从最深的父节点开始更新所有父节点的状态
    /// </summary>
    /// <param name="folders"></param>
    /// <param name="targetFolder"></param>
    void ExpandingTreeFolderParent(SafeDictionary<int, DiskFolder> folders, DiskFolder targetFolder)
    {
        // Walks up by ParentId from targetFolder, collecting each ancestor but not targetFolder
        // itself. The walk ends at the first ParentId not found in the dictionary.
        Queue<DiskFolder> pathQueue;
        Dictionary<int, DiskFolder> folderDic = new Dictionary<int, DiskFolder>();
        pathQueue = new Queue<DiskFolder>();
        pathQueue.Enqueue(targetFolder);
        while (pathQueue.Count > 0)
        {
            DiskFolder preFolder = pathQueue.Dequeue();
            if (folders.TryGetValue(preFolder.ParentId, out DiskFolder item))
            {
                folderDic.Add(item.Id, item);
                pathQueue.Enqueue(item);
            }
        }
        // Ancestors are recomputed by DeepCount, highest first, so each folder reads its
        // children's states after they were settled.
        foreach (DiskFolder folder in folderDic.Values.OrderByDescending(d => d.DeepCount))
        {
            this.ExpandingFolderItemParent(folder);
        }
    }

    /// <summary>
    ///更新父节点状态，仅用于一个节点的状态显示正确
    /// </summary>
    void ExpandingFolderItemParent(DiskFolder targetFolder)
    {

        // Derives a folder's tri-state from its children. The child folders set a first result,
        // then the child files adjust it.
        int folderCount;

        try
        {
            // folderCount stays 0 for a folder without child folders, and the file step below uses
            // that to decide.
            folderCount = targetFolder.ChildFolderDic.Count;
            if (folderCount > 0)
            {
                IEnumerable<DiskFolder> folders = targetFolder.ChildFolderDic.Values;
                // For child folders, all true gives true, any true or null gives null, and
                // otherwise the result is false.
                if (folders.All(f => f.IsChecked == true))
                {
                    targetFolder.IsChecked = true;
                }
                else if (folders.Any(f => (f.IsChecked == true || f.IsChecked == null)))
                {
                    targetFolder.IsChecked = null;
                }
                else
                {
                    targetFolder.IsChecked = false;
                }
            }
            //孩子里面再操作
            if (targetFolder.ChildFileCount > 0)
            {
                List<int> childFileIds = targetFolder.ChildFileIds;
                // A file id missing from FileDic counts as not checked in the All test and is
                // ignored in the Any test.
                if (childFileIds.All(c => DataParseHelper.FileDic.TryGetValue(c, out var d) && d.IsChecked == true))
                {
                    // All files checked: a folder without child folders becomes true. Otherwise a
                    // false folder result becomes null, and true or null is kept. Example: child
                    // folders all false and files all true gives null.
                    targetFolder.IsChecked = folderCount <= 0 ? true : (targetFolder.IsChecked == false ? null : targetFolder.IsChecked);
                }
                else if (childFileIds.Any(c => DataParseHelper.FileDic.TryGetValue(c, out var d) && (d.IsChecked == true || d.IsChecked == null)))
                {
                    // Any checked or half-checked file makes the folder half, whatever the folders
                    // gave.
                    targetFolder.IsChecked = null;
                }
                else
                {
                    // No file checked: a folder without child folders becomes false. Otherwise a
                    // false result stays false, and true or null becomes null. Example: child
                    // folders all true and no file checked gives null.
                    targetFolder.IsChecked = folderCount <= 0 ? false : (targetFolder.IsChecked == false ? targetFolder.IsChecked : null);
                }
            }

        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
    }
    /// <summary>
    /// 更新为全部文件
    /// </summary>
    /// <param name="targetIds"></param>
    /// <param name="isTypeTree">The type tree's folders (by ParentTypeId), else the path tree's (by ParentId).</param>
    void ExpandingChangedFilesAll(IEnumerable<DiskFile> targetIds, bool isTypeTree)
    {
        // Collects the distinct folders holding the changed files and every ancestor of them into
        // one set. Each folder in the set is then recomputed once, highest DeepCount first.
        try
        {
            SafeDictionary<int, DiskFolder> rootPathFolderDic = isTypeTree ? DataParseHelper.TypeFolderDic : DataParseHelper.FolderDic;
            // GroupBy gives one entry per parent folder, so a folder holding many changed files is
            // walked once.
            var tempIds = targetIds
                     .GroupBy(c => isTypeTree ? c.ParentTypeId : c.ParentId)
                     .Where((c) => rootPathFolderDic.ContainsKey(c.Key))
                     .Select(c => rootPathFolderDic[c.Key])
                     .ToList();
            SafeDictionary<int, DiskFolder> tempStatusSource = new SafeDictionary<int, DiskFolder>();
            // The walks run in parallel. When TryAdd finds a folder already in the shared set,
            // that walk stops, because the walk that added the folder covers its ancestors.
            Parallel.ForEach(tempIds, SystemInfo.CreateParallelOptions(2), (folder) =>
            {
                Queue<DiskFolder> branch = new Queue<DiskFolder>();
                branch.Enqueue(folder);
                while (branch.Count > 0)
                {
                    DiskFolder current = branch.Dequeue();
                    if (tempStatusSource.TryAdd(current.Id, current))
                    {
                        if (rootPathFolderDic.TryGetValue(current.ParentId, out DiskFolder parent))
                        {
                            branch.Enqueue(parent);
                        }
                    }
                }
            });
            // The recompute is sequential, so each folder sees its children's final state.
            foreach (DiskFolder item in tempStatusSource.Values.OrderByDescending(c => c.DeepCount))
            {
                this.ExpandingFolderItemParent(item);
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
    }

    /// <summary>
    /// 统计已勾选的文件数量和大小
    /// </summary>
    private void UpdateCheckedTotals()
    {
        // Counts every checked file in FileDic and sums the positive sizes. Interlocked is used
        // because the loop is parallel. Half-checked (null) files are not counted, and sizes are
        // truncated to long before they are added.
        try
        {
            long checkedCount = 0;
            long checkedSize = 0;
            Parallel.ForEach(DataParseHelper.FileDic.Values, SystemInfo.CreateParallelOptions(2), file =>
            {
                if (file.IsChecked == true)
                {
                    Interlocked.Increment(ref checkedCount);
                    if (file.Size.HasValue && file.Size.Value > 0)
                    {
                        Interlocked.Add(ref checkedSize, (long)file.Size.Value);
                    }
                }
            });
            // These setters raise notifications only when the totals change.
            this.CheckedItemCount = checkedCount;
            this.CheckedItemSize = checkedSize;
        }
        catch
        {
        }
    }

    /// <summary>
    /// A type folder was clicked: the pages load its list.
    /// </summary>
    protected virtual void OnTypeFolderSelected(object typeSelectedItem)
    {
    }
}
