/*
 * Drives the disk-scan results page: it starts a live scan or loads a saved scan archive into path
 * and type trees, and tracks the scanner's progress and end. Scanner callbacks and pipe progress
 * can arrive on any thread, so UI state changes go through the dispatcher. Two long-running
 * workers do background work. One takes folders from a concurrent queue, woken by an
 * AutoResetEvent. The other takes filter conditions and applies only the newest one. OnInitialized
 * registers the handlers before StartScanResults starts the scan. Leaving the page removes those
 * handlers, cancels both workers' tokens and sets their events so blocked workers wake and can
 * end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Shell;
using App;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;
using SytaRel;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Models.Filter;

public sealed partial class DiskScanViewModel2 : ScanViewModelBase
{
    #region fields

    /// <summary>
    /// 注册窗口是否注册成功
    /// </summary>
    private bool _isRegsitered;

    /// <summary>
    /// Holds the last scanner phase passed to SetProgressBar, which is written only inside its
    /// dispatcher-run body.
    /// </summary>
    private ScanProgress2 _progressStatus;
    private bool displayAIScan;
    private List<int> _folderIndexs;
    private List<int> _typeFolderIndexs;
    private Task _aiReportGenerateTask;
    /// <summary>
    /// The filter worker's queue, wake event and cancellation source are created together in
    /// StartFilterWorker, which the constructor calls, so they exist before any filter method runs.
    /// </summary>
    private ConcurrentQueue<FilterCondition> _filterConditionQueue;
    private AutoResetEvent _filterAutoEvent;
    private CancellationTokenSource _filterTokenSource;
    private ContextMenuKind _contextMenuMode;
    private bool _displayPro = true;
    /// <summary>
    /// The folder-load queue, event and token are created inline because StartScanResults hands
    /// these same instances to RunFolderWorker, and OnScanPromptRequested cancels and wakes through
    /// them.
    /// </summary>
    private ConcurrentQueue<DiskFolder> _folderQueue = new ConcurrentQueue<DiskFolder>();
    private CancellationTokenSource _folderTokenSource = new CancellationTokenSource();
    private AutoResetEvent _folderAutoEvent = new AutoResetEvent(false);
    #endregion

    #region constructor
    public DiskScanViewModel2()
    {
        // The filter worker starts with the view model and blocks on its event until the first
        // filter change queues a condition.
        StartFilterWorker();
    }
    #endregion

    #region property
    /// <summary>
    /// 命令：付款中窗体
    /// </summary>
    public DelegateCommand ExecuteClosePro => new DelegateCommand(CloseProAction);
    /// <summary>
    /// The async lambda returns at its first await; IsRegsitered changes only once the entitlement
    /// check finishes.
    /// </summary>
    public DelegateCommand ExecuteBuy => new DelegateCommand(async () => await BuyActionAsync());
    public DelegateCommand ExecuteOpenAIScan => new DelegateCommand(ExecuteOpenAIScanAction);

    /// <summary>
    /// 获得/设置 是否是注册软件
    /// </summary>
    public bool IsRegsitered
    {
        get => _isRegsitered;
        set
        {
            // Change notification is raised only for a differing value, so repeated writes of the
            // same value do not refresh bindings; the other properties below follow the same rule.
            if (_isRegsitered != value)
            {
                _isRegsitered = value;
                RaisePropertyChanged(nameof(IsRegsitered));
            }
        }
    }

    public bool DisplayPro
    {
        get => _displayPro;
        set
        {
            if (_displayPro != value)
            {
                _displayPro = value;
                RaisePropertyChanged(nameof(DisplayPro));
            }
        }
    }

    public ScanProgress2 ProgressStatus
    {
        get => _progressStatus;
        set
        {
            if (_progressStatus != value)
            {
                _progressStatus = value;
                RaisePropertyChanged(nameof(ProgressStatus));
            }
        }
    }

    /// <summary>
    /// 是否展示上方快速捞回丢失视频条
    /// </summary>
    public bool DisplayAIScan
    {
        get => displayAIScan;
        set
        {
            if (displayAIScan != value)
            {
                displayAIScan = value;
                RaisePropertyChanged(nameof(DisplayAIScan));
            }
        }
    }

    public List<int> FolderIndexs
    {
        get => _folderIndexs;
        set
        {
            if (_folderIndexs != value)
            {
                _folderIndexs = value;
                RaisePropertyChanged(nameof(FolderIndexs));
            }
        }
    }

    public List<int> TypeFolderIndexs
    {
        get => _typeFolderIndexs;
        set
        {
            if (_typeFolderIndexs != value)
            {
                _typeFolderIndexs = value;
                RaisePropertyChanged(nameof(TypeFolderIndexs));
            }
        }
    }

    public ContextMenuKind ContextMenuMode
    {
        get => _contextMenuMode;
        set
        {
            // The four Is*Menu properties are computed from ContextMenuMode and have no fields of
            // their own, so each must be raised here or menu bindings would keep stale values.
            if (_contextMenuMode != value)
            {
                _contextMenuMode = value;
                RaisePropertyChanged(nameof(ContextMenuMode));
                RaisePropertyChanged(nameof(IsSingleFolderMenu));
                RaisePropertyChanged(nameof(IsMultiMenu));
                RaisePropertyChanged(nameof(IsSingleFileMenu));
                RaisePropertyChanged(nameof(IsBlankMenu));
            }
        }
    }

    public bool IsSingleFileMenu => ContextMenuMode == ContextMenuKind.SingleFile;

    public bool IsSingleFolderMenu => ContextMenuMode == ContextMenuKind.SingleFolder;

    public bool IsMultiMenu => ContextMenuMode == ContextMenuKind.MultiMenu;

    public bool IsBlankMenu => ContextMenuMode == ContextMenuKind.BlankMenu;

    /// <summary>
    /// A constant true, so this view model never turns the advanced menu off.
    /// </summary>
    public bool EnableAdvancedContextMenu => true;

    /// <summary>
    /// The count of _highligtedChecks fills the localized format string; the text is rebuilt on
    /// each read.
    /// </summary>
    public string RecoverHighlightedHeader => string.Format(LanguageSettings.GetLocalizedString(GlobalConst.Text.RecoverHighlightedHeader), _highligtedChecks.Count);

    public string ToggleHighlightedCheckedHeader
    {
        get
        {
            // With no highlighted nodes the check text is offered. The uncheck text is offered
            // only when every node is true. A null IsChecked counts as false through
            // GetValueOrDefault, so nodes {true, null} still give the check text.
            if (_highligtedChecks.Count == 0)
            {
                return LanguageSettings.GetLocalizedString(GlobalConst.Text.HighlightCheck);
            }
            if (_highligtedChecks.All(node => node.IsChecked.GetValueOrDefault()))
            {
                return LanguageSettings.GetLocalizedString(GlobalConst.Text.HighlightUnCheck);
            }
            return LanguageSettings.GetLocalizedString(GlobalConst.Text.HighlightCheck);
        }
    }

    public string ToggleAllItemsHeader
    {
        get
        {
            // When IsAllChecked holds, this returns the SelectAllCheck text; otherwise it returns
            // SelectUncheckAll.
            if (IsAllChecked())
            {
                return LanguageSettings.GetLocalizedString(GlobalConst.Text.SelectAllCheck);
            }
            return LanguageSettings.GetLocalizedString(GlobalConst.Text.SelectUncheckAll);
        }
    }
    #endregion

    #region method
    /// <summary>
    /// Registered with the scanner as a scan-changed handler, so it may be called from a non-UI
    /// thread; the work is wrapped so it always runs on the dispatcher thread.
    /// </summary>
    private void SetProgressBar(ScanProgress2 progressStatus, int scanCode)
    {
        // A local function lets the same body run inline or through Dispatcher.Invoke.
        void task()
        {
            try
            {
                ProgressStatus = progressStatus;

                switch (progressStatus)
                {
                    case ScanProgress2.QuickScaning:
                        // Quick scanning adopts the scanner's recommended mode; IsLookFastScan is
                        // true only when that mode is FastScan.
                        IsOnlyCombineScan = DiskScanner.Instance.CanUseCombineScan();
                        ScanType = DiskScanner.Instance.GetRecommendedScanMode();
                        IsLookFastScan = ScanType == ScanMode.FastScan;
                        break;
                    case ScanProgress2.DeepScaning:
                        ScanType = ScanMode.CombineScan;
                        IsOnlyCombineScan = DiskScanner.Instance.CanUseCombineScan();
                        IsSupportMergeScan = DiskScanner.Instance.IsSupportMergeScan;
                        // The bar jumps to 10 only when merge scan is supported and no deep scan
                        // has been recorded yet in IsHasDeepScan.
                        if (IsSupportMergeScan && !IsHasDeepScan)
                        {
                            this.SetProgressBarValue(10);
                        }
                        break;
                    case ScanProgress2.QuickStop:
                        ScanStatus = TaskState.Stop;
                        // For stop and completion, scanCode itself is written as the progress
                        // value, and IsHasDeepScan takes the scanner's IsDeepScan.
                        SetProgressBarValue(scanCode);
                        SetProgressBarStatusByIsHide(DiskScanner.Instance.IsDeepScan);
                        break;
                    case ScanProgress2.DeepStop:
                        ScanStatus = TaskState.Stop;
                        SetProgressBarValue(scanCode);
                        SetProgressBarStatusByIsHide(DiskScanner.Instance.IsDeepScan);
                        break;
                    // Quick and deep completion share one branch; the stop branches differ from it
                    // only by setting Stop instead of Complete.
                    case ScanProgress2.QuickCompleted:
                    case ScanProgress2.DeepCompleted:
                        ScanStatus = TaskState.Complete;
                        SetProgressBarValue(scanCode);
                        SetProgressBarStatusByIsHide(DiskScanner.Instance.IsDeepScan);
                        break;
                }
            }
            catch
            {
            }
        }

        // Invoke is synchronous, so a background caller waits until the UI thread has run the
        // body.
        if (System.Windows.Application.Current.Dispatcher.CheckAccess())
        {
            task();
        }
        else
        {
            System.Windows.Application.Current.Dispatcher.Invoke(task);
        }
    }
    #endregion

    #region 扫描结束处理
    /// <summary>
    /// End-of-scan handling, queued onto the UI thread by OnScanFinished. It first resets search
    /// flags, history access, the taskbar and the AI-scan bar, then stops early when the app is
    /// exiting or a small-memory scan just ended.
    /// </summary>
    private async void RealTimeUserActivateValidCallback(int scanStatusCode)
    {
        try
        {
            scanTimer?.Stop();
            IsQuerying = false;
            IsTextSearching = false;
            Messenger.Default.Send(true, ViewAction.EnableHistory);
            IsSupportMergeScan = DiskScanner.Instance.IsSupportMergeScan;
            IsTextSearching = false;
            TaskbarProgress.SetProgressState(TaskbarItemProgressState.None);
            TaskbarProgress.SetProgressValue(0);
            DisplayAIScan = false;
            if (IsExitingApp)
            {
                return;
            }

            // A small-memory scan ends by switching the mode off and letting results load; no
            // ScanComplete message is sent for it.
            if (EnableSmallMemory)
            {
                EnableSmallMemory = false;
                ExitSmallMemoryMode();
                return;
            }
            IsAIScanReportAvailable = false;
            // Only status codes 0 and 7 run the interruption check. It runs in the background and
            // currently returns IsExitingApp. A true result refreshes the AI report flag and the
            // scan button, then stops.
            if (scanStatusCode == 0 || scanStatusCode == 7)
            {
                var result = await DialogHelper.RunInBackgroundAsync(HasDeepScanInterrupted);
                if (result)
                {
                    if (!IsExitingApp)
                    {
                        IsAIScanReportAvailable = DialogHelper.HasActiveScan();
                        ResetQuickScanBtnStatus();
                    }

                    return;
                }
            }
            // Checked again because the await above gives the app time to begin exiting.
            if (IsExitingApp)
            {
                return;
            }

            // Code 32 is forwarded as is; any other code sends the current ScanStatus as an int
            // instead. For example, code 5 after completion sends (int)TaskState.Complete.
            if (scanStatusCode == 32)
            {
                Messenger.Default.Send<object>(scanStatusCode, ViewAction.ScanComplete);
            }
            else
            {
                Messenger.Default.Send<object>((int)ScanStatus, ViewAction.ScanComplete);
            }

            DialogHelper.PostToUiIfMinimized();

            ResetQuickScanBtnStatus();
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, LogMessage.RegisterError);
        }
        finally
        {
            // Runs on every path, including the early returns and a logged exception.
            MainViewModel.Instance.RequestUserSupport();
        }
    }
    #endregion

    #region 过滤器
    /// <summary>
    /// With no scan running, the continuation runs at once. Otherwise a pool task first cancels the
    /// filter worker and waits up to 5 seconds for it, then the continuation runs.
    /// </summary>
    private async Task OnFilterConditionChanged(Action continuation)
    {
        if (!DiskScanner.Instance.IsScaning)
        {
            continuation?.Invoke();
            return;
        }
        await Task.Factory.StartNew(WaitFilterThreadExit, TaskCreationOptions.PreferFairness);
        continuation?.Invoke();
    }
    #endregion

    #region 命令与过滤线程
    private Task _filterTask;

    /// <summary>
    /// Each handler is removed before it is added so repeated initialization cannot register it
    /// twice. Handlers are attached before StartScanResults so events raised by StartScan reach
    /// them.
    /// </summary>
    protected override void OnInitialized()
    {
        DiskScanner.Instance.RemoveScanChangedHandler(SetProgressBar);
        DiskScanner.Instance.AddScanChangedHandler(SetProgressBar);
        DiskScanner.Instance.RemoveScanChangedHandler(OnScanFinished);
        DiskScanner.Instance.AddScanChangedHandler(OnScanFinished);
        Messenger.Default.Register<IntentMessage>(this, ViewAction.AIChecked, OnAIChecked, true);
        StartScanResults();
    }

    /// <summary>
    /// An answer of the help chat asks to recover what it is about: its type folder shows, or the
    /// folder of the format it named when the scan holds one.
    /// </summary>
    private void OnAIChecked(IntentMessage message)
    {
        // As the chat's own lookup: the extension intent lives under the DocumentEx root folder.
        FolderType type = SytaRel.Helper.Filter.FilterConverter.GetFolderType(message.IntentType);
        // The extension intent is looked up as the DocumentEx folder. Any other intent uses its
        // own folder type. When no top-level type folder matches, the message is ignored.
        DiskFolder folder = DataParseHelper.TypeFolderRoot.ChildFolderDic.Values.FirstOrDefault(f => f.FolderType == (type == AiChatViewModel.ExtensionFolderType ? FolderType.DocumentEx : type));
        if (folder == null)
        {
            return;
        }
        if (message.HasFileFormat)
        {
            // A named format selects the first child matching its lowercased form; with no match
            // the type folder itself stays selected.
            folder = folder.ChildFolderDic.Values.FirstOrDefault(new AiChatViewModel.FileFormatFilter { FileFormat = message.FileFormat.ToLowerInvariant() }.MatchesFormat) ?? folder;
        }
        SelectTypeFolder(folder);
        // Queues whatever shownFolder holds after the selection above.
        QueueFolderLoad(shownFolder);
    }

    /// <summary>
    /// Builds the result trees of the chosen partitions, shows the first type folder, starts the
    /// folder-list worker and then the scan; each parsed batch reloads the folder shown.
    /// </summary>
    private void StartScanResults()
    {
        DiskScanner scanner = DiskScanner.Instance;
        // Index 0 is read below, so at least one partition is required; with none, nothing is
        // built or started.
        if (scanner.ScanPartitions == null || scanner.ScanPartitions.Count == 0)
        {
            return;
        }
        try
        {
            CurrTreeType = NodeKind.TypeFolder;
            // Set before the scan or archive load starts so every parsed batch calls
            // OnScanFilesParsed and reloads the shown folder.
            DataParseHelper.ScanFileAction = OnScanFilesParsed;
            // LongRunning gives the folder worker its own thread, since it blocks on its event
            // between loads.
            Task.Factory.StartNew(() => RunFolderWorker(_folderQueue, _folderAutoEvent, _folderTokenSource), TaskCreationOptions.LongRunning);
            scanStartTime = DateTime.UtcNow;
            // A partition with a saved scan shows it from its archive instead of scanning again.
            ScanHistory history = scanner.ScanPartitions[0].History;
            // The file-type tip's low-memory choice: the results show only when the scan ends.
            EnableSmallMemory = scanner.ScanPartitions[0].EnableSmallMemory;
            // The searching indicator is on only for a live scan that is not in small-memory mode.
            IsTextSearching = history == null && !EnableSmallMemory;
            // A live scan passes AppendEntry so its data is appended to the history store; a saved
            // scan passes null because its data already exists.
            RootTypeFolder = scanner.InitCloudFolder(history == null ? ScanHistoryStore.GetInstance().AppendEntry : (Action<byte[]>)null);
            RootFolder = DataParseHelper.FolderRoot;
            // A copy, so the list bound here does not alias the root's Children collection.
            DiskTypeFolders = new List<DiskFolder>(RootTypeFolder.Children);
            // A disk's type tree grows with the parsed files: the list starts at its root.
            SelectTypeFolder(RootTypeFolder);
            QueueFolderLoad(shownFolder);
            if (history != null)
            {
                // A saved scan is marked stopped and the global switch is turned off. Its archive
                // loads on a long-running task, which sets EnableLoadResult when done. The method
                // returns before any live scan starts.
                ScanStatus = TaskState.Stop;
                DiskScanner.SetGlobalSwitch(false);
                Task.Factory.StartNew(() => ScanHistoryStore.GetInstance().LoadArchive(history.SaveFilePath, false, OnScanFilesParsed, () => EnableLoadResult = true), TaskCreationOptions.LongRunning);
                return;
            }
            ScanStatus = TaskState.Start;
            // Removed before adding so a repeated start does not double progress updates.
            ScanPipeClient.GetInstance().RemoveProgressHandler(OnScanProgress);
            ScanPipeClient.GetInstance().AddProgressHandler(OnScanProgress);
            scanner.StartScan(scanner.GetRecommendedScanMode());
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
    }

    /// <summary>
    /// Reload results: the saved scan (the one opened, else the scan's archive that just ended)
    /// is read again into new trees.
    /// </summary>
    protected override void OnRefreshRequested()
    {
        // When ScanPartitions is null the ?. yields null and the store's current history is used.
        // With no history, or while a scan runs, nothing reloads.
        ScanHistory history = DiskScanner.Instance.ScanPartitions?[0].History ?? ScanHistoryStore.GetInstance().GetCurrentHistory();
        if (history == null || DiskScanner.Instance.IsScaning)
        {
            return;
        }
        // Results stay disabled until the archive's completion callback sets EnableLoadResult
        // again; the dictionaries are cleared before the new trees are built.
        EnableLoadResult = false;
        DataParseHelper.ClearAllDic();
        RootTypeFolder = DiskScanner.Instance.InitCloudFolder(null);
        RootFolder = DataParseHelper.FolderRoot;
        DiskTypeFolders = new List<DiskFolder>(RootTypeFolder.Children);
        SelectTypeFolder(RootTypeFolder);
        QueueFolderLoad(shownFolder);
        Task.Factory.StartNew(() => ScanHistoryStore.GetInstance().LoadArchive(history.SaveFilePath, false, OnScanFilesParsed, () => EnableLoadResult = true), TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// Back: once confirmed, no refresh runs any more, this page's handlers and workers end, the
    /// scan stops and the session returns home.
    /// </summary>
    protected override void OnScanPromptRequested()
    {
        if (!ConfirmLeaveScan())
        {
            return;
        }
        // Order matters here. Refresh is stopped and messages, scanner and pipe handlers are
        // detached before the workers are cancelled and woken. That way no callback reaches the
        // page while the scan stops and the session returns home.
        DataParseHelper.IsCancelUpdated = true;
        Messenger.Default.Unregister(this);
        DiskScanner.Instance.RemoveScanChangedHandler(SetProgressBar);
        DiskScanner.Instance.RemoveScanChangedHandler(OnScanFinished);
        ScanPipeClient.GetInstance().RemoveProgressHandler(OnScanProgress);
        _folderTokenSource.Cancel();
        _folderAutoEvent.Set();
        _filterTokenSource.Cancel();
        _filterAutoEvent.Set();
        TaskbarProgress.SetProgressState(TaskbarItemProgressState.None);
        _ = StopScanAsync(LeaveForHome);
    }

    /// <summary>
    /// A folder of the path tree or of the list was chosen: its list loads.
    /// </summary>
    public override void OnFolderSelected(DiskFolder folder)
    {
        // Storing the folder lets later parsed batches reload this same folder.
        shownFolder = folder;
        QueueFolderLoad(folder);
    }

    protected override void OnTypeFolderSelected(object typeSelectedItem)
    {
        // Choosing the folder already shown does nothing, which avoids a redundant reload.
        if (typeSelectedItem is DiskFolder typeFolder && typeFolder != shownFolder)
        {
            SelectTypeFolder(typeFolder);
            QueueFolderLoad(shownFolder);
        }
    }

    private void QueueFolderLoad(DiskFolder folder)
    {
        // Enqueue comes before Set so a worker woken by the event finds the folder.
        _folderQueue.Enqueue(folder);
        _folderAutoEvent.Set();
    }

    /// <summary>
    /// The engine's progress (0..100) moves the page's bar and the taskbar's.
    /// </summary>
    private void OnScanProgress(double progress)
    {
        // Progress 40 gives a page bar value of 40 and a taskbar value of 0.4.
        SetProgressBarValue(progress);
        TaskbarProgress.SetProgressState(TaskbarItemProgressState.Normal);
        TaskbarProgress.SetProgressValue(progress / 100.0);
    }

    /// <summary>
    /// isLoadXml is not used. A batch reloads the shown folder only when one is set.
    /// </summary>
    private void OnScanFilesParsed(bool isLoadXml)
    {
        if (shownFolder != null)
        {
            QueueFolderLoad(shownFolder);
        }
    }

    /// <summary>
    /// A stopped or completed scan runs the end-of-scan handling.
    /// </summary>
    private void OnScanFinished(ScanProgress2 progressStatus, int scanCode)
    {
        // Every status other than the two scanning phases counts as an end, including quick and
        // deep stops and completions.
        if (progressStatus != ScanProgress2.QuickScaning && progressStatus != ScanProgress2.DeepScaning)
        {
            DispatcherHelper.AsyncRunOnUI(() => RealTimeUserActivateValidCallback(scanCode));
        }
    }

    /// <summary>
    /// Starts the filter worker: each filter change queues a condition, the worker applies only
    /// the newest one.
    /// </summary>
    private void StartFilterWorker()
    {
        // New instances each time, so the worker never sees a token or queue left over from a
        // previous run.
        _filterConditionQueue = new ConcurrentQueue<FilterCondition>();
        _filterAutoEvent = new AutoResetEvent(false);
        _filterTokenSource = new CancellationTokenSource();
        _filterTask = Task.Factory.StartNew(RunFilterWorker, TaskCreationOptions.LongRunning);
    }

    private void RunFilterWorker()
    {
        // Cancellation is checked before each wait; OnScanPromptRequested and WaitFilterThreadExit
        // set the event after cancelling so the wait returns and the loop exits.
        while (!_filterTokenSource.IsCancellationRequested)
        {
            _filterAutoEvent.WaitOne();
            FilterCondition condition = null;
            // Several Set calls before the worker wakes collapse into one wake, so the queue is
            // drained and only the last condition kept. Rapid changes A, B, C apply only C.
            while (_filterConditionQueue.TryDequeue(out FilterCondition next))
            {
                condition = next;
            }
            // A wake with an empty queue, or one caused by cancellation, applies nothing.
            if (condition == null || _filterTokenSource.IsCancellationRequested)
            {
                continue;
            }
            try
            {
                IsFiltering = true;
                // The previous filter is reset before new roots are built.
                DataParseHelper.ResetFilter(null);
                // With no choice checked the page goes back to the full trees.
                if (condition.HasExplicitSelection)
                {
                    // InitFilter returns the path-tree root first and the type-tree root second.
                    Tuple<DiskFolder, DiskFolder> roots = DataParseHelper.InitFilter(condition);
                    RootFolder = roots.Item1;
                    RootTypeFolder = roots.Item2;
                }
                else
                {
                    RootFolder = DataParseHelper.FolderRoot;
                    RootTypeFolder = DataParseHelper.TypeFolderRoot;
                }
                // Set after the roots change, so the flag matches the trees shown.
                HasFilterCondition = condition.HasExplicitSelection;
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex);
            }
            finally
            {
                // IsFiltering is cleared even when building the filter throws.
                IsFiltering = false;
            }
        }
    }

    private void QueueFilterCondition()
    {
        // The condition is built at call time, after the base class has updated the filter state.
        _filterConditionQueue.Enqueue(BuildFilterCondition());
        _filterAutoEvent.Set();
    }

    public override void ApplyFilter(object o)
    {
        // The base update runs first so BuildFilterCondition sees the new choice; the same holds
        // for the two overrides below.
        base.ApplyFilter(o);
        QueueFilterCondition();
    }

    public override void ClearFilterItem(object o)
    {
        base.ClearFilterItem(o);
        QueueFilterCondition();
    }

    public override void ResetAllFilters()
    {
        base.ResetAllFilters();
        QueueFilterCondition();
    }

    private void WaitFilterThreadExit()
    {
        _filterTokenSource.Cancel();
        _filterAutoEvent.Set();
        // Waits at most 5000 ms; a worker still busy after that is left running and the caller
        // goes on.
        _filterTask?.Wait(5000);
    }

    private void CloseProAction()
    {
        DisplayPro = false;
    }

    private async Task BuyActionAsync()
    {
        PurchaseFlow.ShowRegisterOrLogin();
        // The register or login step runs first; the entitlement check then runs on a pool thread
        // so the UI stays responsive.
        IsRegsitered = await Task.Run(PurchaseFlow.HasEntitlement);
    }

    private void ExecuteOpenAIScanAction()
    {
        DisplayAIScan = false;
        // The AI scan always runs on the first chosen partition.
        ProcessHelper.RunAIScan(DiskScanner.Instance.ScanPartitions[0]);
    }

    private void SetProgressBarStatusByIsHide(bool isDeepScan)
    {
        // IsHasDeepScan is read by the DeepScaning branch of SetProgressBar to decide the jump to
        // 10.
        IsHasDeepScan = isDeepScan;
    }

    /// <summary>
    /// The quick-scan button follows the mode the scanner recommends.
    /// </summary>
    private void ResetQuickScanBtnStatus()
    {
        // Called after a scan ends so the button reflects the ScanType set during quick scanning.
        IsLookFastScan = ScanType == ScanMode.FastScan;
    }

    /// <summary>
    /// A small-memory scan shows no results while it runs; its end lets them load.
    /// </summary>
    private void ExitSmallMemoryMode()
    {
        IsTextSearching = false;
        // These flags let results load now that the scan has ended.
        NeedUpdateFile = true;
        EnableLoadResult = true;
    }

    private bool HasDeepScanInterrupted()
    {
        // Called through RunInBackgroundAsync; it only reports whether the app is exiting.
        return IsExitingApp;
    }
    #endregion
}
