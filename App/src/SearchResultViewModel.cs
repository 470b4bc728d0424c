/*
 * A view model that searches the scanned file list and tracks which results are checked. Each edit
 * of the search text restarts a 500 ms one-shot timer. When the timer fires it queues a snapshot
 * of the text, the folder shortcut and the filter, then wakes a long-running worker. The worker
 * keeps only the newest queued search, runs it in parallel over the parsed files, and pushes the
 * rows and totals to the UI. The check commands set the wrappers' check flags and then recompute
 * the counts and the three-state all-checked value; the highlighted rows follow the list selection
 * and drive the context menu labels.
 */
using App;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TS.MvvmLight.Messaging;
using SytaRel.Helper;
using SytaRel.Helper.Filter;
using TS.MvvmLight.Threading;
using SytaRel.Models;
using SytaRel.Models.Filter;

public sealed partial class SearchResultViewModel : FileListViewModel
{
    private List<TagSelection> suggestFiles;
    private TagSelection currentSuggest;
    private bool enablePreview;
    /// <summary>
    /// One-shot debounce timer; restarting it on each edit delays the search until the input
    /// pauses.
    /// </summary>
    private System.Timers.Timer searchTimer;
    private ParallelOptions parallelOptions;
    private FolderShortcut currentFolderShortcut;
    /// <summary>
    /// Set by the worker around each search run.
    /// </summary>
    private bool isSearchRunning;
    /// <summary>
    /// The rows currently selected in the list, replaced as a whole by SelectionCheckSync.
    /// </summary>
    private readonly List<DiskBaseWrapper> highlightedItems = new List<DiskBaseWrapper>();
    /// <summary>
    /// Three-state: true when every row is checked, false when none is, null when only some are.
    /// </summary>
    private bool? isAllChecked = false;
    protected readonly SafeDictionary<DiskBase, ConcurrentCollection<DiskBaseWrapper>> CheckedItemsByParent = new SafeDictionary<DiskBase, ConcurrentCollection<DiskBaseWrapper>>();
    /// <summary>
    /// Filled by the timer callback and drained by the worker; each entry freezes the text,
    /// shortcut and filter at the moment the timer fired.
    /// </summary>
    private ConcurrentQueue<Tuple<string, FolderShortcut, FilterCondition>> searchQueue = new ConcurrentQueue<Tuple<string, FolderShortcut, FilterCondition>>();
    private CancellationTokenSource searchCancellation = new CancellationTokenSource();
    /// <summary>
    /// An auto-reset event: several Set calls before the worker waits count as one wake-up, which
    /// is enough because the worker drains the whole queue each time.
    /// </summary>
    private AutoResetEvent searchSignal = new AutoResetEvent(false);
    /// <summary>
    /// Keys compare without case; when the trimmed search text equals a key, the search matches on
    /// path segments instead of file names.
    /// </summary>
    private Dictionary<string, FolderShortcut> folderShortcuts = new Dictionary<string, FolderShortcut>(StringComparer.OrdinalIgnoreCase)
    {
        { RuntimeGuard.dpy(2051018110), FolderShortcut.Desktop },
        { RuntimeGuard.dpy(2051018063), FolderShortcut.Documents },
        { RuntimeGuard.dpy(2051018089), FolderShortcut.Downloads },
        { RuntimeGuard.dpy(2051018076), FolderShortcut.Pictures }
    };
    private ConcurrentCollection<DiskBaseWrapper> checkedWrappers = new ConcurrentCollection<DiskBaseWrapper>(new ObservableCollection<DiskBaseWrapper>());
    private ConcurrentCollection<DiskBaseWrapper> uncheckedWrappers = new ConcurrentCollection<DiskBaseWrapper>(new ObservableCollection<DiskBaseWrapper>());
    /// <summary>
    /// The text of the last completed search, cleared again by ClearSearch.
    /// </summary>
    private string lastSearchText = string.Empty;

    #region Constructs

    /// <summary>
    /// Any exception in these steps is caught and discarded, so the steps after the one that fails
    /// do not run.
    /// </summary>
    public SearchResultViewModel()
    {
        try
        {
            IsSupportMergeScan = DiskScanner.Instance.IsSupportMergeScan;
            ScanType = DiskScanner.GetFileFilter().ScanType;
            SearchText = DiskScanner.GetFileFilter().Condition.Text;
            IsEnhancedVideoScan = DiskScanner.GetFileFilter().IsEnhancedVideoScan;
            ListType = DiskScanner.GetFileFilter().ListType;
            RootTypeFolder = DataParseHelper.TypeFolderRoot;
            IsTextSearching = true;
            // Search falls back to a degree of 2 when these options are missing or their maximum
            // is not positive.
            parallelOptions = SystemInfo.CreateParallelOptions(2);
            searchTimer = new System.Timers.Timer();
            searchTimer.Interval = 500;
            searchTimer.Elapsed += OnSearchTimerElapsed;
            searchTimer.AutoReset = false;
            // The worker loops and blocks on the signal, so it is started as long-running rather
            // than as a short pool task.
            Task.Factory.StartNew(ProcessSearchQueue, TaskCreationOptions.LongRunning);
            // The filter condition is passed as an object, so RunFastSearch leaves SearchText as
            // set above and only starts the timer.
            RunFastSearch(DiskScanner.GetFileFilter().Condition);
            // Unregistering first keeps this instance to a single ClearSearch handler.
            Messenger.Default.Unregister(this);
            Messenger.Default.Register<ViewAction>(this, ViewAction.ClearSearch, OnViewActionReceived, true);
        }
        catch { }
    }
    #endregion

    /// <summary>
    /// Each read of these command properties creates a new command object that wraps the handler.
    /// </summary>
    public TS.MvvmLight.Command.DelegateCommand ExecuteBackScan => new TS.MvvmLight.Command.DelegateCommand(ExecuteBackScanMethod);
    public TS.MvvmLight.Command.DelegateCommand ExecuteDataAllCheckChanged => new TS.MvvmLight.Command.DelegateCommand(ExecuteDataAllCheckChangedMethod);
    /// <summary>
    /// 上一个结果
    /// </summary>
    public TS.MvvmLight.Command.DelegateCommand<object> ExecuteUpPreview => new TS.MvvmLight.Command.DelegateCommand<object>(ExecuteUpPreviewMethod);
    /// <summary>
    /// 下一个结果
    /// </summary>
    public TS.MvvmLight.Command.DelegateCommand<object> ExecuteDownPreview => new TS.MvvmLight.Command.DelegateCommand<object>(ExecuteDownPreviewMethod);
    public TS.MvvmLight.Command.DelegateCommand<object> ExecuteSuggestFileChanged => new TS.MvvmLight.Command.DelegateCommand<object>(ExecuteSuggestFileChangedMethod);

    // Context menu commands
    public TS.MvvmLight.Command.DelegateCommand ExecuteRecoverHighlightedItems => new TS.MvvmLight.Command.DelegateCommand(ExecuteRecoverHighlightedItemsMethod);
    public TS.MvvmLight.Command.DelegateCommand ExecuteToggleHighlightedChecked => new TS.MvvmLight.Command.DelegateCommand(ExecuteToggleHighlightedCheckedMethod);
    public TS.MvvmLight.Command.DelegateCommand ExecuteCheckUnrecoveredItems => new TS.MvvmLight.Command.DelegateCommand(ExecuteCheckUnrecoveredItemsMethod);
    public TS.MvvmLight.Command.DelegateCommand ExecuteToggleAllItems => new TS.MvvmLight.Command.DelegateCommand(ExecuteToggleAllItemsMethod);

    /// <summary>
    /// Change notification is raised only when the value differs.
    /// </summary>
    public bool? IsAllChecked
    {
        get
        {
            return isAllChecked;
        }
        set
        {
            if (isAllChecked != value)
            {
                isAllChecked = value;
                RaisePropertyChanged("IsAllChecked");
            }
        }
    }

    #region Context menu related properties

    private ContextMenuKind contextMenuMode;
    /// <summary>
    /// The four menu flags below derive from this value and raise no notification of their own, so
    /// they are re-raised here.
    /// </summary>
    public ContextMenuKind ContextMenuMode
    {
        get
        {
            return contextMenuMode;
        }
        set
        {
            if (contextMenuMode != value)
            {
                contextMenuMode = value;
                RaisePropertyChanged("ContextMenuMode");
                RaisePropertyChanged("IsSingleFileMenu");
                RaisePropertyChanged("IsSingleFolderMenu");
                RaisePropertyChanged("IsMultiMenu");
                RaisePropertyChanged("IsBlankMenu");
            }
        }
    }
    public bool IsSingleFileMenu => ContextMenuMode == ContextMenuKind.SingleFile;
    public bool IsSingleFolderMenu => ContextMenuMode == ContextMenuKind.SingleFolder;
    public bool IsMultiMenu => ContextMenuMode == ContextMenuKind.MultiMenu;
    public bool IsBlankMenu => ContextMenuMode == ContextMenuKind.BlankMenu;

    /// <summary>
    /// 是否启用高级右键菜单（当为 false 时，不显示新增的高级右键菜单项）
    /// </summary>
    public bool EnableAdvancedContextMenu => true;

    /// <summary>
    /// The count of highlighted rows fills the localized format; with 3 rows selected, the
    /// placeholder becomes 3.
    /// </summary>
    public string RecoverHighlightedHeader
    {
        get
        {
            return string.Format(LanguageSettings.GetLocalizedString("MenuRecoverHighlighted"), highlightedItems.Count);
        }
    }

    public string ToggleHighlightedCheckedHeader
    {
        get
        {
            // The empty case needs this check because All on an empty list is true and would
            // otherwise show the uncheck label.
            if (highlightedItems.Count == 0)
                return LanguageSettings.GetLocalizedString("MenuToggleHighlightedChecked_Check");
            var allChecked = highlightedItems.All(x => x.IsBaseChecked == true);
            return allChecked ? LanguageSettings.GetLocalizedString("MenuToggleHighlightedChecked_Uncheck") : LanguageSettings.GetLocalizedString("MenuToggleHighlightedChecked_Check");
        }
    }

    public string ToggleAllItemsHeader
    {
        get
        {
            // A partly checked list (null) counts as not all checked, so the label offers to
            // check.
            bool allChecked = IsAllChecked == true;
            return allChecked ? LanguageSettings.GetLocalizedString("MenuToggleAllItems_uncheck") : LanguageSettings.GetLocalizedString("MenuToggleAllItems_Check");
        }
    }
    #endregion

    public List<TagSelection> SuggestFiles
    {
        get
        {
            return suggestFiles;
        }
        set
        {
            if (suggestFiles != value)
            {
                suggestFiles = value;
                RaisePropertyChanged("SuggestFiles");
            }
        }
    }

    public TagSelection CurrentSuggest
    {
        get
        {
            return currentSuggest;
        }
        set
        {
            if (currentSuggest != value)
            {
                currentSuggest = value;
                RaisePropertyChanged("CurrentSuggest");
            }
        }
    }

    public bool EnablePreview
    {
        get
        {
            return enablePreview;
        }
        set
        {
            if (enablePreview != value)
            {
                enablePreview = value;
                RaisePropertyChanged(nameof(EnablePreview));
            }
        }
    }

    #region Search

    public override void TextSearch()
    {
        RunFastSearch(SearchText);
    }

    /// <summary>
    /// Restarts the 500 ms timer, so the search runs once typing pauses.
    /// </summary>
    public override void RunFastSearch(object o)
    {
        if (o is string text)
        {
            SearchText = text;
        }
        IsTextSearching = true;
        // Stop then Start resets the countdown: keystrokes 200 ms apart keep postponing the search
        // until 500 ms after the last one.
        searchTimer.Stop();
        searchTimer.Start();
    }

    public override void ClearSearch()
    {
        SearchText = string.Empty;
        lastSearchText = string.Empty;
        ResetDataSource();
        SearchItemCount = 0;
        SearchItemSize = 0;
        // Clears the result ids previously handed to FilterConverter by the worker.
        FilterConverter.ResetSearchFileIds();
    }

    private void OnViewActionReceived(ViewAction action)
    {
        ClearSearch();
    }

    private void OnSearchTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        string text = SearchText ?? string.Empty;
        FolderShortcut shortcut;
        // Trimming is used only for the shortcut lookup; the untrimmed text is what gets queued
        // and matched against file names.
        currentFolderShortcut = folderShortcuts.TryGetValue(text.Trim(), out shortcut) ? shortcut : FolderShortcut.Text;
        searchQueue.Enqueue(Tuple.Create(text, currentFolderShortcut, BuildFilterCondition()));
        searchSignal.Set();
    }

    /// <summary>
    /// Runs the newest queued search; older ones are dropped.
    /// </summary>
    private void ProcessSearchQueue()
    {
        while (!searchCancellation.IsCancellationRequested)
        {
            // The cancellation check runs only between waits, so a cancel takes effect after the
            // next signal.
            searchSignal.WaitOne();
            Tuple<string, FolderShortcut, FilterCondition> search = null;
            // If three searches were queued while the last one ran, only the third runs and the
            // other two are dropped.
            while (searchQueue.TryDequeue(out Tuple<string, FolderShortcut, FilterCondition> next))
            {
                search = next;
            }
            // The queue can be empty here when an earlier drain already took the entries that this
            // signal was raised for.
            if (search == null)
            {
                continue;
            }
            try
            {
                isSearchRunning = true;
                List<DiskBaseWrapper> result = Search(search.Item1, search.Item2, search.Item3);
                lastSearchText = search.Item1;
                // The matching ids reach FilterConverter before the rows are shown.
                FilterConverter.UpdateSearchFileIds(result.Select(a => a.DiskData.Id).ToList());
                DispatcherHelper.SyncRunOnUI(() =>
                {
                    SetDataSource(result);
                    SearchItemCount = result.Count;
                    SearchItemSize = result.Sum(a => a.DiskData.Length);
                    // Every search builds new wrappers, so the all-checked state is reset together
                    // with the new rows.
                    IsAllChecked = false;
                });
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex);
            }
            finally
            {
                // Runs on error too, so a failed search still clears the busy flags.
                isSearchRunning = false;
                IsTextSearching = false;
            }
        }
    }

    /// <summary>
    /// The found files whose name holds the text (any casing), or, for a folder shortcut, whose
    /// path runs through that folder, and that pass the filter.
    /// </summary>
    public List<DiskBaseWrapper> Search(string text, FolderShortcut shortcut, FilterCondition condition)
    {
        // Blank or whitespace-only text returns an empty list without scanning.
        if (string.IsNullOrWhiteSpace(text))
        {
            return new List<DiskBaseWrapper>();
        }
        // The backslashes on both sides make a shortcut match a whole path segment: text Music
        // matches a path containing \Music\ but not one containing \MyMusic\.
        string folder = "\\" + text.Trim() + "\\";
        // The filter's status, type, size, time and tag choices become the set of allowed filter
        // keys.
        HashSet<int> keys = new HashSet<int>(FilterHelper.GetFilterKeys(condition.FileStatusType, condition.FileType, condition.FileSizeType, condition.ModifyTimeType, condition.TagsType));
        return DataParseHelper.FileDic.Values.AsParallel().WithDegreeOfParallelism(parallelOptions?.MaxDegreeOfParallelism > 0 ? parallelOptions.MaxDegreeOfParallelism : 2)
            .Where(a => shortcut == FolderShortcut.Text
                ? a.FileName != null && a.FileName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                : a.FullPath != null && a.FullPath.IndexOf(folder, StringComparison.OrdinalIgnoreCase) >= 0)
            .Where(a => keys.Contains(a.FilterKey)
                && (condition.FileTypeDic == null || (condition.FileTypeDic.TryGetValue(a.FolderType, out var exts) && (exts == null || exts.ContainsKey(a.Extension ?? string.Empty))))
                && (condition.TagDic == null || (condition.TagDic.TryGetValue(a.TagType, out var names) && (names == null || names.ContainsKey(a.TagName ?? string.Empty)))))
            .OrderBy(a => a.FileName, StringComparer.OrdinalIgnoreCase)
            .Select(a => new DiskBaseWrapper { DiskData = a })
            .ToList();
    }

    private void ExecuteBackScanMethod()
    {
        ClearSearch();
        // Clears the results before closing the search view.
        MainViewModel.Instance.IsOpenSearch = false;
    }

    private void ExecuteUpPreviewMethod(object o)
    {
        MovePreview(-1);
    }

    private void ExecuteDownPreviewMethod(object o)
    {
        MovePreview(1);
    }

    /// <summary>
    /// Previews the result before or after the selected one.
    /// </summary>
    private void MovePreview(int offset)
    {
        List<DiskBaseWrapper> rows = DataSource?.ToList();
        if (rows == null || rows.Count == 0)
        {
            return;
        }
        // IndexOf gives -1 when nothing is selected, so +1 lands on the first row and -1 is
        // clamped to 0. With 5 rows and the last one selected, +1 gives 5, which is clamped to 4.
        int index = Math.Max(0, Math.Min(rows.Count - 1, rows.IndexOf(SelectedItem) + offset));
        SelectedItem = rows[index];
        EnablePreview = true;
        HandleItemSelection(rows[index].DiskData);
    }

    private void ExecuteSuggestFileChangedMethod(object o)
    {
        TagSelection suggest = o as TagSelection;
        if (suggest == null)
        {
            return;
        }
        CurrentSuggest = suggest;
        // The suggestion's tag name becomes the search text and starts a search.
        RunFastSearch(suggest.TagName);
    }

    #endregion

    #region Check

    private void ExecuteDataAllCheckChangedMethod()
    {
        // Null (partly checked) is treated as false, so this pass unchecks every row.
        bool isChecked = IsAllChecked == true;
        foreach (DiskBaseWrapper item in DataSource ?? Enumerable.Empty<DiskBaseWrapper>())
        {
            item.IsBaseChecked = isChecked;
        }
        UpdateCheckedTotals();
    }

    /// <summary>
    /// Counts the checked results: all checked, none, or partly (null).
    /// </summary>
    private void UpdateCheckedTotals()
    {
        List<DiskBaseWrapper> rows = DataSource?.ToList() ?? new List<DiskBaseWrapper>();
        List<DiskBaseWrapper> checkedRows = rows.Where(a => a.IsBaseChecked == true).ToList();
        CheckedItemCount = checkedRows.Count;
        CheckedItemSize = checkedRows.Sum(a => a.DiskData.Length);
        // For 3 of 5 rows checked the result is null, for 0 it is false, for 5 it is true. An
        // empty list gives false.
        IsAllChecked = checkedRows.Count == 0 ? false : (checkedRows.Count == rows.Count ? true : (bool?)null);
        RaisePropertyChanged(nameof(ToggleAllItemsHeader));
        RaisePropertyChanged(nameof(ToggleHighlightedCheckedHeader));
    }

    public override void OnDataCheckChanged(object o)
    {
        // Totals are rebuilt from all rows rather than adjusted by the single changed item.
        UpdateCheckedTotals();
    }

    /// <summary>
    /// Recovery with nothing checked takes every result.
    /// </summary>
    public override void RecoverFromSearchResults()
    {
        // Set before calling the handler because the handler reads this value to decide the check
        // state.
        IsAllChecked = true;
        ExecuteDataAllCheckChangedMethod();
    }

    public override void SelectionCheckSync(object o)
    {
        highlightedItems.Clear();
        // Only the DiskBaseWrapper items of a list are kept; any other argument simply clears the
        // highlight.
        if (o is System.Collections.IList items)
        {
            highlightedItems.AddRange(items.OfType<DiskBaseWrapper>());
        }
        RaisePropertyChanged(nameof(RecoverHighlightedHeader));
        RaisePropertyChanged(nameof(ToggleHighlightedCheckedHeader));
    }

    private void ExecuteRecoverHighlightedItemsMethod()
    {
        // The current list type is copied to ScanState before the highlighted files are collected.
        ScanState.ListType = ListType;
        DiskFileOperations.CollectFilesFromNodes(highlightedItems.Select(a => a.DiskData).ToList());
    }

    private void ExecuteToggleHighlightedCheckedMethod()
    {
        // If every highlighted row is checked, all of them get unchecked; otherwise all get
        // checked. An empty highlight does nothing.
        bool isChecked = !highlightedItems.All(x => x.IsBaseChecked == true);
        highlightedItems.ForEach(a => a.IsBaseChecked = isChecked);
        UpdateCheckedTotals();
    }

    private void ExecuteCheckUnrecoveredItemsMethod()
    {
        foreach (DiskBaseWrapper item in DataSource ?? Enumerable.Empty<DiskBaseWrapper>())
        {
            // Only files not yet recovered are checked; folders and rows that are already checked
            // keep their state.
            if (item.DiskData is DiskFile file && !file.IsRecovered)
            {
                item.IsBaseChecked = true;
            }
        }
        UpdateCheckedTotals();
    }

    private void ExecuteToggleAllItemsMethod()
    {
        // True becomes false, while false or partly checked (null) becomes true, and the handler
        // then applies that value to every row.
        IsAllChecked = IsAllChecked != true;
        ExecuteDataAllCheckChangedMethod();
    }

    #endregion
}
