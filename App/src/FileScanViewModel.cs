/*
 * Drives a disk scan screen: Initialize hooks this instance into the disk scanner, the cloud
 * client, the parse helper and the main window's Closing event. It then either starts a live scan
 * with a 3-second refresh timer, or loads a saved scan history. Scanner callbacks reach
 * ReportScanStatus and ReportCloudProgress, which move work to the UI thread and end in
 * OnScanFinished. Folder selections pass through a concurrent queue and an AutoResetEvent to the
 * long-running DispatchChanges loop, which loads only the newest request. Leaving the screen stops
 * the dispatcher, stops the scan and then detaches every handler in ClearUpDates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shell;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Models.Cloud;
using ValbeRia.Behaviors;
using App;

public sealed class FileScanViewModel : ScanViewModelBase
{
    private string _username;
    private bool _IsRegsitered;
    private ScanProgress2 _ProgressStatus;
    private DiskFolder _TypeSelectedItem;
    /// <summary>
    /// Pending folder loads. OnTypeFolderSelected empties it before enqueueing, and DispatchChanges
    /// drains it and keeps only the last folder it dequeued.
    /// </summary>
    private System.Collections.Concurrent.ConcurrentQueue<DiskFolder> _targetFolders = new System.Collections.Concurrent.ConcurrentQueue<DiskFolder>();

    /// <summary>
    /// Cancelled by StopDispatching to end the DispatchChanges loop. The loop disposes it and sets
    /// it to null on exit, so it serves a single dispatch loop per instance.
    /// </summary>
    private CancellationTokenSource _doneEvent = new CancellationTokenSource();
    /// <summary>
    /// Wakes DispatchChanges when it is blocked on an empty queue. Because it auto-resets, each Set
    /// releases one wait, and a Set with no waiter stays signalled until the next WaitOne.
    /// </summary>
    private AutoResetEvent _evtEvent = new AutoResetEvent(false);

    #region 命令

    public FileScanViewModel()
    {
        // All setup happens in Initialize, which catches and logs its own exceptions, so
        // construction goes on even when setup fails.
        Initialize();
    }

    /// <summary>
    /// 双击后预览笔记
    /// </summary>
    public DelegateCommand<object> ExecuteNotePreview
    {
        get
        {
            // A new command wrapping OnNotePreview is built on every read of the property, so each
            // binding gets its own instance.
            System.Action<object> actionMethod = OnNotePreview;

            DelegateCommand<object> actionCommand =
                new DelegateCommand<object>(actionMethod);
            return actionCommand;
        }
    }
    #endregion
    #region 属性

    public string UserName
    {
        get
        {
            return _username;
        }
        set
        {
            if (_username != value)
            {
                _username = value;
                RaisePropertyChanged("UserName");
            }
        }
    }
    public bool IsRegsitered
    {
        get
        {
            return this._IsRegsitered;
        }
        set
        {
            if (_IsRegsitered != value)
            {
                _IsRegsitered = value;
                RaisePropertyChanged("IsRegsitered");
            }
        }
    }

    public ScanProgress2 ProgressStatus
    {
        get
        {
            return this._ProgressStatus;
        }
        set
        {
            if (_ProgressStatus != value)
            {
                _ProgressStatus = value;
                RaisePropertyChanged("ProgressStatus");
            }
        }
    }

    public DiskFolder TypeSelectedItem
    {
        get
        {
            return this._TypeSelectedItem;
        }
        set
        {
            // The object casts force a reference comparison. After notifying, the new folder is
            // handed to OnTypeFolderSelected, which ignores null and the folder already shown.
            if ((object)_TypeSelectedItem != (object)value)
            {
                _TypeSelectedItem = value;
                RaisePropertyChanged("TypeSelectedItem");
                this.OnTypeFolderSelected(value);
            }
        }
    }
    #endregion

    /// <summary>
    /// 初始化窗口信息
    /// </summary>
    private void Initialize()
    {
        try
        {
            ProcessHelper.LogInfo(RuntimeGuard.dpy(2051057523));
            // The registration state is read once here; later changes come only through the
            // property setter.
            this.IsRegsitered = PurchaseFlow.HasEntitlement();
            AnalyticsReporter.InvokeLoginHandlers();
            // Removing before adding keeps a single subscription of this instance's handler if one
            // is already attached.
            AnalyticsReporter.RemoveLoginHandler(OnLoginStateChanged);
            AnalyticsReporter.AddLoginHandler(OnLoginStateChanged);
            this.CurrTreeType = NodeKind.TypeFolder;
            ScanState.SetScanTarget(CurrTreeType);
            this.UserName = CloudPipeClient2.GetInstance().UserName;

            DiskScanner scanner = DiskScanner.Instance;
            // With no partition there is nothing to scan, so no timer, dispatcher or handlers are
            // set up. The finally block still registers the expiry message.
            if (scanner == null || scanner.ScanPartitions == null || scanner.ScanPartitions.Count == 0)
            {
                return;
            }

            try
            {
                // Handlers left by an earlier scan screen are cleared first. Failures are ignored
                // because a fresh set is attached below.
                DataParseHelper.RemoveAllEvent();
                DiskScanner.Instance.DetachProgressHandlers();
            }
            catch { }

            DataParseHelper.GCAction = NativeMethods2.SetKeepAwake;
            DataParseHelper.ErrorAction = ProcessHelper.LogError;
            // Parse notifications reach this instance through ScanFileAction, which sets
            // NeedUpdateFile or forces a refresh in UpdateScanFileList.
            DataParseHelper.ScanFileAction = UpdateScanFileList;

            // Each handler is removed before it is added, so running Initialize again does not
            // double the subscriptions.
            Application.Current.MainWindow.Closing -= Window_Closing;
            CloudPipeClient2.GetInstance().RemoveScanProgressHandler(ReportCloudProgress);
            DiskScanner.Instance.RemoveScanChangedHandler(ReportScanStatus);

            Application.Current.MainWindow.Closing += Window_Closing;
            CloudPipeClient2.GetInstance().AddScanProgressHandler(ReportCloudProgress);
            DiskScanner.Instance.AddScanChangedHandler(ReportScanStatus);

            // The dispatcher loop gets its own long-running thread, because it blocks on _evtEvent
            // between requests. It starts before the first selection below is queued.
            Task.Factory.StartNew(StartDispatching, TaskCreationOptions.LongRunning);

            this.IsOnlyFastScan = DiskScanner.Instance.NeedsMultiPartitionScan();
            this.ScanType = scanner.GetRecommendedScanMode();
            this.IsLookFastScan = this.ScanType == ScanMode.FastScan;
            this.scanStartTime = DateTime.UtcNow;
            // Only the first partition is used, both for the history check here and in
            // LoadScanHistory.
            DiskPartition partition = scanner.ScanPartitions[0];

            MainViewModel.Instance.EnableHistoryExport = false;
            // Elapsed runs on a thread-pool thread. UpdateFileList stops the timer around each
            // refresh, so a slow refresh does not overlap the next 3000 ms tick.
            this.scanTimer = new System.Timers.Timer();
            // 设置定时间隔(毫秒为单位)
            this.scanTimer.Interval = 3000;
            this.scanTimer.Elapsed += new System.Timers.ElapsedEventHandler(UpdateFileList);
            this.scanTimer.AutoReset = true;


            // These busy and cancel flags are reset so that state left by an earlier scan does not
            // block refreshes in UpdateTreeFolder and FileTypeFolderChanged.
            DataParseHelper.IsCancelUpdated = false;
            DataParseHelper.IsUpdateDataing = false;
            DataParseHelper.IsRefreshDataing = false;
            DataParseHelper.IsCheckeding = false;
            ResetFolderPaths();
            ScanState.SetIsDeepScan(false);
            // A partition with saved history skips the live scan: the status becomes Stop and
            // OnHistoryScanComplete loads the archive. The method returns before the timer is
            // started.
            if (partition.History != null)
            {
                this.ScanStatus = TaskState.Stop;
                DiskScanner.SetGlobalSwitch(false);
                this.OnHistoryScanComplete();
                return;
            }


            // The text-search indicator is shown only when small-memory mode is off.
            this.IsTextSearching = !EnableSmallMemory;
            ScanState.SetRetryCount(ScanState.GetRetryCount() + 1);
            // ScanHistoryStore.AppendEntry is given as the folder callback here, while the history
            // path in OnHistoryScanComplete passes null.
            this.RootTypeFolder = scanner.InitCloudFolder(ScanHistoryStore.GetInstance().AppendEntry);
            // The first type folder is selected before the scan starts, so the first progress
            // refresh already has a current folder (shownFolder). An empty Children list throws here, and
            // the error is logged by the outer catch.
            this.DiskTypeFolders = new List<DiskFolder>(this.RootTypeFolder.Children);
            this.DiskTypeFolders[0].IsSelected = true;
            this.SelectTypeFolder(this.DiskTypeFolders[0]);
            // The scan mode is asked from the scanner again rather than taken from ScanType, which
            // was set from the same call above.
            scanner.StartScan(scanner.GetRecommendedScanMode());
            // The timer starts only after the scan does, so its first tick can already see parse
            // results.
            scanTimer.Start();
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051056185));
        }
        finally
        {
            // This finally block runs on every path, including the early returns and the catch.
            // Unregistering first keeps a single registration for the iCloudExpired message.
            Messenger.Default.Unregister(this);
            Messenger.Default.Register<bool>(this, ViewAction.iCloudExpired, this.OnICloudExpired, true);
        }

    }

    /// <summary>
    ///回到首界面
    /// </summary>
    void DoBackEnterPage()
    {
        try
        {
            // The login handler is detached first, so a late login change cannot set IsExitingApp
            // on a screen that is being left.
            AnalyticsReporter.RemoveLoginHandler(OnLoginStateChanged);
            // The timer is fully torn down and set to null, so the later scanTimer?. calls in
            // callbacks become no-ops.
            if (this.scanTimer != null)
            {
                this.scanTimer.Stop();
                this.scanTimer.Elapsed -= UpdateFileList;
                this.scanTimer.Dispose();
                this.scanTimer = null;
            }

            this.ClearScanningStatus();
            TaskbarProgress.SetProgressState(TaskbarItemProgressState.None);
            TaskbarProgress.SetProgressValue(0);
            // The file type filter is cleared along with the scan data, so the next scan starts
            // unfiltered.
            DataParseHelper.FileTypeFilterDic.Clear();
            ProcessHelper.LogInfo(RuntimeGuard.dpy(2051057500));
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051057467));
        }
        finally
        {
            // Messages are unregistered in finally, so this instance stops receiving them even if
            // the cleanup above throws.
            Messenger.Default.Unregister(this);
        }
    }

    protected override void OnScanPromptRequested()
    {
        // The screen is left only when the user confirms; otherwise nothing changes.
        if (ConfirmLeaveScan())
        {
            ProcessHelper.LogInfo(RuntimeGuard.dpy(2051056865));
            this.ReturnToHomePage();
        }
    }

    /// <summary>
    /// 停止扫描并返回首界面
    /// </summary>
    private void ReturnToHomePage()
    {
        // The timer stops before anything else, and IsCancelUpdated is raised (the same flag
        // DispatchChanges raises before a load).
        scanTimer?.Stop();
        DataParseHelper.IsCancelUpdated = true;
        // Once set, OnScanFinished returns before sending any completion message, and
        // Window_Closing ignores further close clicks.
        this.IsExitingApp = true;
        this.IsTextSearching = false;
        try
        {
            // The found-file count is saved before the parse events are removed.
            ReInfo.Instance.FindFileCount = DataParseHelper.ScanTotalFileCount;
            DiskScanner.Instance?.DetachProgressHandlers();
            DataParseHelper.RemoveAllEvent();
        }
        catch { }
        // The dispatcher loop ends before the scan stop begins.
        StopDispatching();
        Messenger.Default.Send<bool>(false, ViewAction.EnableMain);
        // The call is not awaited, so this method returns at once. ClearUpDates runs after the
        // scanner stops, or right away if no scan is running.
        StopScanAsync(ClearUpDates);
    }

    #region SubMethod

    private void OnLoginStateChanged(bool isEnabled)
    {
        // The login callback can come from any thread, so the state change is posted to the UI
        // thread without waiting for it.
        DispatcherHelper.AsyncRunOnUI(() =>
        {
            this.IsTextSearching = false;
            this.IsExitingApp = isEnabled;
        });
    }
    /// <summary>
    /// 窗口关闭前需要进行处理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
        try
        {
            // The window stays open unless ExitApplication is reached, which removes this handler
            // and shuts the application down.
            e.Cancel = true;//默认不关闭

            // When an activity is available, exiting is handed to the discount screen, with
            // ExitApplication as its callback, and the window stays open.
            if (ActivityManager.Instance.IsSupport && ActivityManager.Instance.HasActivity)
            {
                ReInfo.Instance.FindFileCount = DataParseHelper.ScanTotalFileCount;
                Messenger.Default.Send<object>(new MainMenuViewModel(this.ExitApplication), ViewAction.DiscountCodeExit);
                return;
            }

            //点击了退出程序后，再次点击程序不同应答
            if (this.IsExitingApp == true)
            {
                return;
            }
            this.IsExitingApp = true;

            string Info;
            // The prompt text differs depending on whether a scan is still running.
            if (DiskScanner.Instance.IsScaning)
            {
                Info = string.Format(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051056491)), AppInfo.Instance.Title);
            }
            else
            {
                Info = LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051053880));
            }

            bool isExit = DialogHelper.ShowRepairPrompt(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051053857)), Info, LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051053840)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051042342)), NoticeType.Warn);
            // The answer is reported only for deep scans.
            if (ScanState.GetIsDeepScan())
            {
                AnalyticsReporter2.KeySearch(isExit);
            }

            // If the user declines, the flag is cleared, so the next close click prompts again.
            if (!isExit)
            {
                this.IsExitingApp = false;
                return;
            }
            //在这里处理退出程序需要的逻辑
            ExitApplication();
        }

        catch
        {
            // Any failure while prompting still exits the application.
            ExitApplication();
        }

    }

    /// <summary>
    /// 退出程序
    /// </summary>
    void ExitApplication()
    {
        try
        {
            // The handler is detached first so that the window closing during Shutdown does not
            // reach Window_Closing and get cancelled again.
            Application.Current.MainWindow.Closing -= Window_Closing;
            //停止扫描
            StopScanAsync(null);

            // StopScanAsync is not awaited, so the stop may still be running when Shutdown is
            // called.
            DialogHelper.MarkUserResearch();
            return;
        }
        catch
        {
            return;
        }
        finally
        {
            // Shutdown sits in finally, so it runs after the return in either the try or the catch
            // block.
            Application.Current.Shutdown(0);
        }

    }

    /// <summary>
    /// 清空扫描状态
    /// </summary>
    private void ClearScanningStatus()
    {

        // Returns every counter, collection and selection to its empty state. DoBackEnterPage and
        // OnHistoryScanComplete both call this before reloading.
        this.IsAIScanReportAvailable = false;
        DialogHelper.CloseScan();
        GroupItemBehvior.Clear();
        ThumbnailConverter2.ClearPending();

        //清除所有字典内容
        DataParseHelper.ClearAllDic();
        // The null-conditional calls let this run before any folders or ID sets exist.
        this.DiskTypeFolders?.Clear();
        folderIdSet?.Clear();
        fileIdSet?.Clear();
        this.ScanProgress = 0;
        this.ScanItemSize = 0;
        //重置统计数据
        this.CheckedItemCount = 0;
        this.CheckedItemSize = 0;
        this.SearchItemCount = 0;
        this.SearchItemSize = 0;

        base.SetSelectedItem(null);
        this.IsTextSearching = false;
        this.ScanProgress = 0;

        this.ResetDataSource();
        // This is the same keep-awake method that Initialize installs as DataParseHelper.GCAction,
        // here called with false as its first argument.
        NativeMethods2.SetKeepAwake(false, true);
    }
    /// <summary>
    /// 报告进度状态
    /// </summary>
    /// <param name="status"></param>
    /// <param name="count"></param>
    private void ReportScanStatus(ScanProgress2 status, int count)
    {
        // The synchronous UI call makes sure ScanStatus is updated before OnScanFinished reads it
        // as the completion code.
        DispatcherHelper.SyncRunOnUI(() =>
        {
            this.ProgressStatus = status;
            ScanStatus = DiskScanner.Instance.ScanStatus;
        });
        // A stopped or completed scan runs the end-of-scan handling with the engine's code.
        if (status != ScanProgress2.QuickScaning && status != ScanProgress2.DeepScaning)
        {
            // The end-of-scan work is posted rather than run inline, so the scanner's callback
            // thread is not held while it runs.
            DispatcherHelper.AsyncRunOnUI(() => OnScanFinished(count));
        }

    }
    /// <summary>
    /// 扫描结束后的处理
    /// </summary>
    /// <param name="scanStatusCode"></param>
    private async void OnScanFinished(int scanStatusCode)
    {
        try
        {
            // Stopping the timer here means no list refresh starts after the scan has ended.
            scanTimer?.Stop();
            this.IsQuerying = false;
            this.IsTextSearching = false;
            Messenger.Default.Send<bool>(true, ViewAction.EnableHistory);
            this.IsSupportMergeScan = DiskScanner.Instance.IsSupportMergeScan;
            this.IsTextSearching = false;
            TaskbarProgress.SetProgressState(TaskbarItemProgressState.None);
            TaskbarProgress.SetProgressValue(0);

            // A screen that is being left or closed sends no completion message.
            if (this.IsExitingApp)
            {
                return;
            }
            this.IsAIScanReportAvailable = false;
            // Only codes 0 and 7 await the exit check through DialogHelper.RunInBackgroundAsync.
            // If that returns true, the method ends here, and it sets IsAIScanReportAvailable only
            // while no exit is under way. Any other code falls through to the completion message.
            bool quit = scanStatusCode == 0 || scanStatusCode == 7;
            if (quit)
            {
                quit = await DialogHelper.RunInBackgroundAsync(IsExitingApplication);
            }

            if (quit)
            {
                if (!IsExitingApp)
                {
                    this.IsAIScanReportAvailable = DialogHelper.HasActiveScan();
                }
                return;
            }
            // Checked again because the await above can let an exit begin in the meantime.
            if (IsExitingApp)
            {
                return;
            }

            // Code 32 is forwarded as it is. Any other code sends the current ScanStatus as an int
            // instead, so a code of 5 sends (int)ScanStatus.
            if (scanStatusCode == 32)
            {
                Messenger.Default.Send<object>(scanStatusCode, ViewAction.ScanComplete);
            }
            else
            {
                Messenger.Default.Send<object>((int)ScanStatus, ViewAction.ScanComplete);
            }
            DialogHelper.PostToUiIfMinimized();
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051063179));
        }
    }

    /// <summary>
    /// 报告进度
    /// </summary>
    /// <param name="progress"></param>
    private void ReportCloudProgress(double progress)
    {
        try
        {
            // A progress value of zero or less keeps the previous value. For example, 0 arriving
            // after 40 keeps 40, and the taskbar then gets 40 / 100.0 = 0.4.
            this.ScanProgress = progress > 0 ? progress : ScanProgress;
            TaskbarProgress.SetProgressState(TaskbarItemProgressState.Normal);
            TaskbarProgress.SetProgressValue(ScanProgress / 100.0);
        }
        catch
        {
        }
    }

    protected override void OnStopScanRequested()
    {
        TaskState status = DiskScanner.Instance.ScanStatus;
        // No prompt is shown while a query runs or once the scan is already stopped or complete.
        if (IsQuerying || status == TaskState.Stop || status == TaskState.Complete)
        {
            return;
        }

        if (DialogHelper.ShowRepairPrompt(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051055638)),
                string.Format(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051056108)), AppInfo.Instance.Title),
                LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051052784)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051042342)), NoticeType.Warn))
        {
            // The pause is reported before the stop begins. Passing null means nothing further
            // runs after the stop, unlike ReturnToHomePage.
            AnalyticsReporter2.PauseScanCount(ScanType == ScanMode.CombineScan, TaskState.Stop);
            StopScanAsync(null);
        }
    }

    private void ReportScanSummary(bool isCompleted)
    {
        try
        {
            // Elapsed time since scanStartTime was set in Initialize. For example, a 90 s scan reports 90000
            // ms.
            TimeSpan elapsed = DateTime.UtcNow - scanStartTime;
            long elapsedMilliseconds = (long)elapsed.TotalMilliseconds;
            // The current ScanProgress is reported together with the parse totals. Any failure is
            // swallowed, so reporting cannot break the caller.
            AnalyticsReporter2.ScanDataOnCompleted(isCompleted, DataParseHelper.ScanTotalFileCount, DataParseHelper.ScanTotalFileSize, elapsedMilliseconds, ScanProgress);
        }
        catch
        {
        }
    }

    protected override void OnRefreshRequested()
    {
        // A refresh reloads the results from the saved history through the same path that
        // Initialize uses.
        OnHistoryScanComplete();
    }

    private void OnHistoryScanComplete()
    {
        ProcessHelper.LogInfo(RuntimeGuard.dpy(2051057358));
        // lastResultPending is cleared once it is reported, so the last-result event is sent only once per
        // instance.
        if (this.lastResultPending)
        {
            this.lastResultPending = false;
            AnalyticsReporter.ReportActionWithExit(EventCategory.DeepScan, AnalyticsEvent.DeepScan_LastScanResult, RuntimeGuard.dpy(2051019523), false);
        }

        // EnableLoadResult stays false until LoadHistoryCompleted sets it once the background load
        // finishes.
        AnalyticsReporter2.ReportScanOption(false);
        this.EnableLoadResult = false;

        //清除所有字典内容
        ClearScanningStatus();

        this.ScanType = ScanMode.FastScan;
        // The null callback means that nothing is appended to the history store, unlike the live
        // scan path in Initialize.
        this.RootTypeFolder = DiskScanner.Instance.InitCloudFolder((Action<byte[]>)null);
        // No catch is used here, so an empty Children list throws to the caller; when called from
        // Initialize, the outer catch logs it.
        this.DiskTypeFolders = new List<DiskFolder>(this.RootTypeFolder.Children);
        this.DiskTypeFolders[0].IsSelected = true;

        this.SelectTypeFolder(this.DiskTypeFolders[0]);

        DiskScanner.Instance.IsDeepScan = false;

        // LoadScanHistory runs on its own long-running thread. ConfigureAwait(true) posts
        // LoadHistoryCompleted to the caller's captured context when the task ends.
        // LoadScanHistory swallows its own errors, so the task does not fault.
        Task.Factory.StartNew(LoadScanHistory, TaskCreationOptions.LongRunning)
            .ConfigureAwait(true).GetAwaiter()
            .OnCompleted(LoadHistoryCompleted);
    }

    /// <summary>
    /// 异步操作
    /// </summary>
    /// <returns></returns>
    private async Task StopScanAsync(System.Action action)
    {
        // When no scan is running, the action runs synchronously, before this method returns to
        // its caller.
        if (!DiskScanner.Instance.IsScaning)
        {
            action?.Invoke();
            return;
        }
        // ForceStopScan blocks for up to about 5 s while polling, so it runs off the calling
        // thread. The action runs afterwards on the captured context.
        await Task.Factory.StartNew(ForceStopScan, TaskCreationOptions.PreferFairness);
        action?.Invoke();
    }

    public override void OnFileItemSelected(object item)
    {
        try
        {
            // Items that are not files are ignored.
            DiskFile file = item as DiskFile;
            if (file == null)
            {
                return;
            }
            // The shared ScanContext is set up before the file loads; it is enabled only in fast
            // scan mode.
            ScanContext.GetInstance().SetVisible(false);
            ScanContext.GetInstance().ScanStatus = ScanStatus;
            ScanContext.GetInstance().SetEnabled(ScanType == ScanMode.FastScan);
            this.LoadFileDataAsync(file);
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
    }

    public override void OnFolderItemSelected(object item)
    {
        DiskFolder folder = item as DiskFolder;
        if (folder == null)
        {
            return;
        }
        // The load is queued first, then the folder is marked as selected.
        OnTypeFolderSelected(item);
        folder.IsSelected = true;
    }

    /// <summary>
    /// 重写父类的点击FileType Item的判断
    /// </summary>
    /// <param name="typeSelectedItem"></param>
    protected override void OnTypeFolderSelected(object typeSelectedItem)
    {
        DiskFolder typeFolder = typeSelectedItem as DiskFolder;

        // Reselecting the folder that is already current (shownFolder) does nothing, to avoid reloading a
        // list that has not changed.
        if (typeFolder == null || typeFolder == shownFolder)
        {
            return;
        }
        try
        {
            SelectTypeFolder(typeFolder);
            // Stale requests are dropped so the dispatcher loads only shownFolder, which may be a child of
            // the clicked folder.
            while (!_targetFolders.IsEmpty)
            {
                DiskFolder temp;
                _targetFolders.TryDequeue(out temp);
            }
            _targetFolders.Enqueue(shownFolder);
            // Set follows Enqueue, so the woken loop finds the item. If the loop is busy, the
            // signal stays set and its next WaitOne returns at once.
            _evtEvent.Set();
        }
        catch
        {
        }
    }

    /// <summary>
    /// 开始分发文件改变事件
    /// </summary>
    void DispatchChanges()
    {
        // Holds the previous load task, so a new request can wait briefly for it.
        Task dispatchTask = null;
        // Runs until StopDispatching cancels the token. Each pass either waits for a signal or
        // starts one load.
        while (!_doneEvent.IsCancellationRequested)
        {
            try
            {
                DiskFolder targetFolder = null;
                if (_targetFolders.IsEmpty)
                {
                    // When woken, the loop continues to the top and rechecks both cancellation and
                    // the queue.
                    _evtEvent.WaitOne();
                    continue;
                }
                //获取最后一个
                while (!_targetFolders.IsEmpty) _targetFolders.TryDequeue(out targetFolder);
                // The queue can be emptied between the IsEmpty check and the dequeue, which leaves
                // targetFolder null.
                if (targetFolder == null) continue;

                // While IsUpdateDataing is set, UpdateTreeFolder and FileTypeFolderChanged skip
                // their timer-driven refreshes.
                DataParseHelper.IsUpdateDataing = true;

                DataParseHelper.IsCancelUpdated = true;
                // A load that is still running gets one fixed 500 ms wait. After that, the new
                // load starts anyway, without joining the old one.
                if (dispatchTask != null && !dispatchTask.IsCompleted)
                    Thread.Sleep(500);

                if (ScanStatus == TaskState.Start)
                {
                    // The refresh timer is paused during a scan so it does not reload the list
                    // under this load. It starts again once the load is done, if the scan runs.
                    scanTimer?.Stop();
                }

                // The sort settings are read here, when the request is taken, and a null direction
                // means Ascending.
                string name = this.SortMemberPath;
                ListSortDirection sortea = this.SortDirection == null ? ListSortDirection.Ascending : (ListSortDirection)this.SortDirection;
                // The load runs on its own task, so the loop goes back to waiting at once, and a
                // newer selection can start while this load runs.
                dispatchTask = Task.Factory.StartNew(() =>
                            {
                                this.LoadFolderList(targetFolder, name, sortea);
                                if (ScanStatus == TaskState.Start)
                                {
                                    scanTimer?.Start();
                                }
                            },
                            TaskCreationOptions.PreferFairness);

            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex);
            }
        }
        try
        {
            // The loop is the last user of both handles, so it disposes them here; this ends their
            // use for this instance.
            _doneEvent.Dispose();
            _evtEvent.Dispose();
            _evtEvent = null;
            _doneEvent = null;
        }
        catch
        {
        }
    }
    /// <summary>
    /// 停止分发
    /// </summary>
    void StopDispatching()
    {
        try
        {
            // The queue is emptied so the loop does not start another load before it sees the
            // cancellation.
            while (!_targetFolders.IsEmpty)
            {
                DiskFolder temp;
                _targetFolders.TryDequeue(out temp);
            }
            // Cancel must come before Set. If the loop woke first, it would find the queue empty,
            // see no cancellation and block in WaitOne again.
            _doneEvent.Cancel();
            _evtEvent.Set();
        }
        catch
        {
        }
    }
    /// <summary>
    /// 定时器执行的方法
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void UpdateFileList(object sender, ElapsedEventArgs e)
    {
        // Does nothing until a parse notification has set NeedUpdateFile.
        if (!this.NeedUpdateFile)
        {
            return;
        }
        // Stopped during the refresh and restarted only while the scan runs, so the timer stays
        // off once the scan ends.
        scanTimer?.Stop();
        this.UpdateTreeFolder(false);

        if (ScanStatus == TaskState.Start)
        {
            scanTimer?.Start();
        }
    }

    private void UpdateScanFileList(bool isLoadXml)
    {
        try
        {
            this.IsTextSearching = false;
            // Ordinary notifications only set the flag, and the timer picks the change up within 3
            // s.
            if (!isLoadXml)
            {
                this.NeedUpdateFile = true;
                return;
            }
            // An XML load clears both busy flags and refreshes at once, passing true so the
            // refresh skips the busy checks.
            scanTimer?.Stop();
            this.NeedUpdateFile = true;
            DataParseHelper.IsUpdateDataing = false;
            DataParseHelper.IsRefreshDataing = false;
            this.UpdateTreeFolder(isLoadXml);
        }
        catch
        {
        }
    }

    /// <summary>
    /// 刷新当前文件夹的文件列表
    /// </summary>
    /// <param name="isLoaedFileFromXml">导入XML扫描文件</param>
    private void UpdateTreeFolder(bool isLoaedFileFromXml)
    {
        try
        {
            // Needs a pending change, plus either no load in progress or a forced XML refresh. The
            // flag is cleared before refreshing, so a notification that arrives during the refresh
            // is kept for the next tick.
            if (NeedUpdateFile && (!DataParseHelper.IsUpdateDataing || isLoaedFileFromXml))
            {
                this.NeedUpdateFile = false;
                this.ScanItemSize = DataParseHelper.ScanTotalFileSize;
                FileTypeFolderChanged(isLoaedFileFromXml);
            }
        }
        catch
        {
        }
    }

    private void FileTypeFolderChanged(bool isClearLast)
    {
        // A forced refresh (true) skips the busy checks; otherwise either busy flag cancels it.
        if (!isClearLast)
        {
            if (DataParseHelper.IsUpdateDataing || DataParseHelper.IsRefreshDataing)
            {
                return;
            }
        }
        var timeOut = syncLock;
        // The lock keeps timer refreshes and history-load callbacks from rebuilding the list at
        // the same time.
        lock (timeOut)
        {
            DataParseHelper.IsRefreshDataing = true;
            try
            {
                DiskFolder currentFolder = shownFolder;
                if (currentFolder == null)
                {
                    return;
                }
                var oldFiles = this.DataSource?.Source;
                // The counts are compared only. For example, a folder with 120 files and 3
                // subfolders whose list already holds 123 items is not reloaded.
                if (oldFiles != null && oldFiles.Count == (long)currentFolder.ChildFileCount + currentFolder.ChildFolderDic.Count)
                {
                    return;
                }

                // An empty or missing list gets a full load. Otherwise RebuildItemsInPlace runs
                // with the same sort settings.
                if (oldFiles == null || this.DataSource.Count == 0)
                {
                    // A null direction becomes 0, which is ListSortDirection.Ascending.
                    this.LoadFolderList(currentFolder, this.SortMemberPath, (ListSortDirection)(this.SortDirection == null ? 0 : this.SortDirection));
                }
                else
                {
                    this.RebuildItemsInPlace(currentFolder, this.SortMemberPath, (ListSortDirection)(this.SortDirection == null ? 0 : this.SortDirection));
                }
            }
            catch (Exception ex)
            {
                ProcessHelper.LogInfo(ex);
            }
            finally
            {
                // Cleared in finally, so the early returns above also release the flag.
                DataParseHelper.IsRefreshDataing = false;
            }

        }
    }

    /// <summary>
    /// 双击之后预览该笔记文件
    /// </summary>
    /// <param name="x"></param>
    private void OnNotePreview(object x)
    {
        NoteLabelField noteLabelField = x as NoteLabelField;
        if (noteLabelField == null)
        {
            return;
        }
        try
        {
            // The attachment ID is looked up in NoteFileDic; a missing ID or key leaves noteFile
            // null and nothing is shown.
            DiskFile noteFile = noteLabelField != null && noteLabelField.AttachmentId != null && DataParseHelper.NoteFileDic.ContainsKey(noteLabelField.AttachmentId) ? DataParseHelper.NoteFileDic[noteLabelField.AttachmentId] : null;//文件查找字典来查找附件文件（虚拟文件）
            if (noteFile == null)
            {
                return;
            }
            ObservableCollection<DiskFile> folderFiles = new ObservableCollection<DiskFile>();
            folderFiles.Add(noteFile);
            DiskFile selectedFile = noteFile;
            // A one-item collection is passed, so the selector shows just this file.
            DialogHelper.ShowFileSelector(folderFiles, selectedFile, default(SuggestionKind));
        }
        catch (Exception)
        {
        }
    }

    private void StartDispatching()
    {
        try
        {
            // Exceptions are caught so the long-running task never ends in a faulted state.
            this.DispatchChanges();
        }
        catch
        {
        }
    }

    private void OnICloudExpired(bool param)
    {
        // The message value is not used; any expiry notice leaves the screen.
        this.ReturnToHomePage();
    }
    /// <summary>
    /// 进入首界面，清除原先信息
    /// </summary>
    private void ClearUpDates()
    {
        // Runs after the scan has stopped. It detaches the handlers that Initialize attached, then
        // leaves for the home page even if detaching fails.
        DoBackEnterPage();
        try
        {
            DataParseHelper.RemoveAllEvent();
            CloudPipeClient2.GetInstance().RemoveScanProgressHandler(ReportCloudProgress);
            DiskScanner.Instance.RemoveScanChangedHandler(ReportScanStatus);
            Application.Current.MainWindow.Closing -= Window_Closing;
        }
        catch { }
        LeaveForHome();
    }

    private bool IsExitingApplication()
    {
        // Passed as a delegate in OnScanFinished, so the flag is read when the delegate is
        // invoked, not when it is passed.
        return this.IsExitingApp;
    }
    /// <summary>
    /// 加载扫描历史
    /// </summary>
    private void LoadScanHistory()
    {
        try
        {
            // Storage folders are cleared before the archive is read.
            StoragePaths.ClearAllFolders();
            ScanHistory history = DiskScanner.Instance.ScanPartitions[0].History;
            if (history != null)
            {
                DispatcherHelper.SyncRunOnUI(() => RaisePropertyChanged(nameof(QueryAISetting)));
                // Each batch loaded from the archive reaches ReturnDiskFolders, which forwards the
                // result to UpdateTreeFolder.
                ScanHistoryStore.GetInstance().LoadArchive(history.SaveFilePath, true, ReturnDiskFolders, () => { });
            }
            else
            {
                // With no history, the screen shows a stopped quick scan instead.
                DispatcherHelper.SyncRunOnUI(ChangeScanStatus);
            }
        }
        catch
        {
        }
    }
    void ReturnDiskFolders(bool result)
    {
        // A true result forces the refresh past the busy checks. With false, the refresh happens
        // only if a change is pending and no load is running.
        this.UpdateTreeFolder(result);
    }


    void ChangeScanStatus()
    {
        this.IsHasDeepScan = false;
        this.ProgressStatus = ScanProgress2.QuickStop;
        this.ScanStatus = TaskState.Stop;
    }
    void LoadHistoryCompleted()
    {
        this.EnableLoadResult = true;
    }
    /// <summary>
    /// 强制停止扫描并等待结束
    /// </summary>
    void ForceStopScan()
    {
        try
        {
            string str = string.Format(RuntimeGuard.dpy(2051056049), ScanProgress, ScanType, DataParseHelper.ScanTotalFileCount, DataParseHelper.ScanTotalFileSize);
            ProcessHelper.LogInfo(str);
            DiskScanner.Instance.StopScan();

            DataParseHelper.PauseParseJson(false);
            DataParseHelper.ClearJsonQueue();
            // The scanner is polled once per second up to 5 times, so this returns after about 5 s
            // even if the scan has not yet stopped.
            var count = 5;
            while (DiskScanner.Instance.IsScaning && count > 0)
            {
                count--;
                Thread.Sleep(1000);
            }
        }
        catch { }
    }
    #endregion
}

/// <summary>
/// Note-page notices: a found cloud-drive file (Google Drive, OneDrive) can be previewed from the
/// cloud.
/// </summary>
public static class NoteRelativeEvents
{
    /// <summary>
    /// The event is static, so handlers stay attached across view models until they are removed.
    /// </summary>
    public static event Action CloudPreviewButtonShown;

    public static void ShowCloudPreviewButton()
    {
        // With no subscribers, the null-conditional call does nothing.
        CloudPreviewButtonShown?.Invoke();
    }
}
