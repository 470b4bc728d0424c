/*
 * Drives the scan start page. It lists local, external and removable storage from the disk
 * scanner, and turns a click on a partition, a shortcut entry, a whole disk or an SD card into a
 * list of partitions to scan. Every start path fills _selDiskPar and the shared ScanState, then
 * calls CheckBitLocker. That either hands locked partitions to an unlock dialog or looks up the
 * latest scan history, which resumes a scan, asks for video formats first, or opens the file type
 * page. Messages registered in OnActivated bring the dialogs back into this flow, and StartScan
 * runs the slower setup on a worker task before navigating on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading.Tasks;
using App;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;
using SytaRel.Helper;
using SytaRel.Models;

/// <summary>
/// 扫描主界面VM
/// </summary>
public sealed partial class DiskScanViewModel : ViewModelBase2
{
    #region Fileds
    /// <summary>
    /// Set while a partition check dialog is open, so further diagnosis clicks are ignored until
    /// OnPartitionChecked clears it, or until the dialog call throws.
    /// </summary>
    private bool _isCheckingPartition;
    /// <summary>
    /// 显示磁盘列表
    /// </summary>
    private bool _displayDisk;
    /// <summary>
    /// 显示镜像列表
    /// </summary>
    private bool _displayMirror;
    /// <summary>
    /// 显示高清倒掉
    /// </summary>
    private bool _displayEnVideoDisk;
    /// <summary>
    /// 高清视频格式
    /// </summary>
    private bool _displayEnVideoFormat;
    /// <summary>
    /// 本地分区数
    /// </summary>
    private int _localCount;
    /// <summary>
    /// 外部分区数
    /// </summary>
    private int _externalCount;
    /// <summary>
    /// 本地分区列表
    /// </summary>
    private List<DiskPartition> _localDrives;
    /// <summary>
    /// 外部分区列表
    /// </summary>
    private List<DiskPartition> _externalDrives;
    /// <summary>
    /// 常用分区列表
    /// </summary>
    private List<DiskPartition> _commonDrives;
    /// <summary>
    /// 磁盘列表
    /// </summary>
    private List<Disk> _allDisks;
    /// <summary>
    /// 内存卡个数
    /// </summary>
    private int _sDCardCount;
    /// <summary>
    /// 内存卡列表
    /// </summary>
    private List<Disk> _sDCardDisks;
    /// <summary>
    /// 视频格式
    /// </summary>
    private List<SelectionItem> _videoFormats;

    /// <summary>
    /// 视频来源
    /// </summary>
    private List<VideoSourceOption> _videoSources;

    /// <summary>
    /// 视频来源索引
    /// </summary>
    private int _videoSourceIndex;
    /// <summary>
    /// 视频全选状态
    /// </summary>
    private bool? _isAllVideoSelected;
    /// <summary>
    /// 视频选择中的标志
    /// </summary>
    private bool _isSelVedioChanging;
    /// <summary>
    /// 视频选择率
    /// </summary>
    private double _videoSelectPercent;

    /// <summary>
    /// Locked partitions of the current selection, collected by CheckBitLocker and handed to the
    /// unlock dialog.
    /// </summary>
    private List<DiskPartition> _bitLockerPartitions;
    /// <summary>
    /// Partitions of the scan being started. Each start path sets it, and LoadScanHistory,
    /// FindLatestHistory and the StartScan message handler read it later, so it must be filled
    /// before those run; they index element 0 and need at least one entry.
    /// </summary>
    private List<DiskPartition> _selDiskPar;
    /// <summary>
    /// JSON copies of the selection, kept while the video format panel is open.
    /// OnEnVideoConfirmExecute scans them and clears the field, and ResetVideoDiskState drops them
    /// when the page is shown again.
    /// </summary>
    private List<DiskPartition> _fullScanVideoPartitions;
    /// <summary>
    /// Page model sent for the file type choice when a scan starts with no usable history.
    /// </summary>
    private ScanPageViewModel _scanPageViewModel;

    /// <summary>
    /// Set by RefreshDisk so repeated refresh clicks are dropped; RefreshDiskSource clears it when
    /// the disk lists are rebuilt.
    /// </summary>
    private bool IsTryScaning;

    /// <summary>
    /// 已选择视频格式
    /// </summary>
    private string _videoFormatString = string.Empty;
    /// <summary>
    /// 是否能扫描硬盘
    /// </summary>
    private bool _enableDiskScan = true;

    #endregion
    /// <summary>
    /// Does no work. Lists, handlers and message registrations are set up in OnActivated each time
    /// the page is shown.
    /// </summary>
    public DiskScanViewModel()
    {
    }

    /// <summary>
    /// 是否是第一次扫描
    /// </summary>
    private static bool IsFirstTime = true;

    #region 命令
    /// <summary>
    /// 磁盘按钮执行方法
    /// </summary>
    public DelegateCommand ExecuteSwitchDisk
    {
        // Every read of a command property builds a new command around the handler; page state
        // lives in the fields, not in the command objects.
        get { return new DelegateCommand(ShowDisk); }
    }
    /// <summary>
    /// 高清视频按钮执行方法
    /// </summary>
    public DelegateCommand ExecuteEnVideoDisk
    {
        get { return new DelegateCommand(ShowEnVideoDisk); }
    }
    /// <summary>
    /// 刷新按钮
    /// </summary>
    public DelegateCommand ExecuteRefreshDisk
    {
        get { return new DelegateCommand(RefreshDisk); }
    }
    /// <summary>
    /// 未发现设备按钮
    /// </summary>
    public DelegateCommand ExecuteDeviceNotFind
    {
        get { return new DelegateCommand(DeviceNotFind); }
    }
    /// <summary>
    /// 分区扫描
    /// </summary>
    public DelegateCommand<object> ExecuteDriveScan
    {
        get { return new DelegateCommand<object>(OnDriveScanExecuted); }
    }
    /// <summary>
    /// Opens a check dialog for the partition before scanning it; see OnDiskDiagnosisExecuted.
    /// </summary>
    public DelegateCommand<object> ExecuteDiskDiagnosis
    {
        get { return new DelegateCommand<object>(OnDiskDiagnosisExecuted); }
    }
    /// <summary>
    /// 创建镜像文件
    /// </summary>
    public DelegateCommand<object> ExecuteCreateMirror
    {
        get { return new DelegateCommand<object>(CreateMirror); }
    }
    /// <summary>
    /// 导入镜像文件
    /// </summary>
    public DelegateCommand ExecuteImportMirror
    {
        get { return new DelegateCommand(ImportMirror); }
    }
    /// <summary>
    /// 物理硬盘扫描
    /// </summary>
    public DelegateCommand<object> ExecuteDiskScan
    {
        get { return new DelegateCommand<object>(OnDiskScanExecuted); }
    }

    /// <summary>
    /// 高清视频分区扫描
    /// </summary>
    public DelegateCommand<object> ExecuteEnVideoDriveScan
    {
        get { return new DelegateCommand<object>(OnEnVideoDriveScanExecuted); }
    }
    /// <summary>
    /// 高清视频物理硬盘扫描
    /// </summary>
    public DelegateCommand<object> ExecuteEnVideoDiskScan
    {
        get { return new DelegateCommand<object>(OnEnVideoDiskExecuted); }
    }
    /// <summary>
    /// 高清视频确定按钮
    /// </summary>
    public DelegateCommand ExecuteEnVideoConfirm
    {
        get { return new DelegateCommand(OnEnVideoConfirmExecute); }
    }
    /// <summary>
    /// 内存卡分区扫描
    /// </summary>
    public DelegateCommand<object> ExecuteSDCardScan
    {
        get { return new DelegateCommand<object>(OnSDCardScanExecuted); }
    }
    /// <summary>
    /// 视频格式选中
    /// </summary>
    public DelegateCommand ExecuteVideoFormatSelected
    {
        get { return new DelegateCommand(VideoFormatSelected); }
    }
    /// <summary>
    /// 关闭磁盘窗口
    /// </summary>
    public DelegateCommand ExecuteCloseDisk
    {
        get { return new DelegateCommand(CloseDisk); }
    }
    /// <summary>
    /// 关闭高清视频磁盘窗口
    /// </summary>
    public DelegateCommand ExecuteCloseVideoDisk
    {
        get { return new DelegateCommand(CloseVideoDisk); }
    }

    #endregion
    #region 界面显示控制
    /// <summary>
    /// 显示磁盘列表
    /// </summary>
    public bool DisplayDisk
    {
        get
        {
            return _displayDisk;
        }
        set
        {
            // All setters in this class raise the change notification only when the stored value
            // differs, so assigning the same value does not refresh bindings.
            if (_displayDisk != value)
            {
                _displayDisk = value;
                RaisePropertyChanged("DisplayDisk");
            }
        }
    }

    /// <summary>
    /// 显示镜像列表
    /// </summary>
    public bool DisplayMirror
    {
        get
        {
            return _displayMirror;
        }
        set
        {
            if (_displayMirror != value)
            {
                _displayMirror = value;
                RaisePropertyChanged("DisplayMirror");
            }
        }
    }
    /// <summary>
    /// 显示高清倒掉
    /// </summary>
    public bool DisplayEnVideoDisk
    {
        get
        {
            return _displayEnVideoDisk;
        }
        set
        {
            if (_displayEnVideoDisk != value)
            {
                _displayEnVideoDisk = value;
                RaisePropertyChanged("DisplayEnVideoDisk");
                // Each real open or close of the video disk panel is also reported to analytics
                // with true as the second argument, while ShowDisk reports the plain disk panel
                // with false.
                AnalyticsReporter2.ReportFeatureEvent(value, true);
            }
        }
    }

    /// <summary>
    /// 高清视频格式
    /// </summary>
    public bool DisplayEnVideoFormat
    {
        get
        {
            return _displayEnVideoFormat;
        }
        set
        {
            if (_displayEnVideoFormat != value)
            {
                _displayEnVideoFormat = value;
                RaisePropertyChanged("DisplayEnVideoFormat");
            }
        }
    }
    #endregion
    #region 数据绑定变量
    /// <summary>
    /// 本地分区数
    /// </summary>
    public int LocalCount
    {
        get
        {
            return _localCount;
        }
        set
        {
            if (_localCount != value)
            {
                _localCount = value;
                RaisePropertyChanged("LocalCount");
            }
        }
    }

    /// <summary>
    /// 外部分区数
    /// </summary>
    public int ExternalCount
    {
        get
        {
            return _externalCount;
        }
        set
        {
            if (_externalCount != value)
            {
                _externalCount = value;
                RaisePropertyChanged("ExternalCount");
            }
        }
    }

    /// <summary>
    /// 本地分区列表
    /// </summary>
    public List<DiskPartition> LocalDrives
    {
        get
        {
            return _localDrives;
        }
        set
        {
            // Lists compare by reference: assigning a new list object always notifies, even with
            // the same content, while edits inside the current list do not.
            if (_localDrives != value)
            {
                _localDrives = value;
                RaisePropertyChanged("LocalDrives");
            }
        }
    }
    /// <summary>
    /// 外部分区列表
    /// </summary>
    public List<DiskPartition> ExternalDrives
    {
        get
        {
            return _externalDrives;
        }
        set
        {
            if (_externalDrives != value)
            {
                _externalDrives = value;
                RaisePropertyChanged("ExternalDrives");
            }
        }
    }
    /// <summary>
    /// 常用分区列表
    /// </summary>
    public List<DiskPartition> CommonDrives
    {
        get
        {
            return _commonDrives;
        }
        set
        {
            if (_commonDrives != value)
            {
                _commonDrives = value;
                RaisePropertyChanged("CommonDrives");
            }
        }
    }
    /// <summary>
    /// 磁盘列表
    /// </summary>
    public List<Disk> AllDisks
    {
        get
        {
            return _allDisks;
        }
        set
        {
            if (_allDisks != value)
            {
                _allDisks = value;
                RaisePropertyChanged("AllDisks");
            }
        }
    }
    /// <summary>
    /// 内存卡个数
    /// </summary>
    public int SDCardCount
    {
        get
        {
            return _sDCardCount;
        }
        set
        {
            if (_sDCardCount != value)
            {
                _sDCardCount = value;
                RaisePropertyChanged("SDCardCount");
            }
        }
    }
    /// <summary>
    /// 内存卡列表
    /// </summary>
    public List<Disk> SDCardDisks
    {
        get
        {
            return _sDCardDisks;
        }
        set
        {
            if (_sDCardDisks != value)
            {
                _sDCardDisks = value;
                RaisePropertyChanged("SDCardDisks");
            }
        }
    }
    /// <summary>
    /// 视频格式
    /// </summary>
    public List<SelectionItem> VideoFormats
    {
        get
        {
            return _videoFormats;
        }
        set
        {
            if (_videoFormats != value)
            {
                _videoFormats = value;
                RaisePropertyChanged("VideoFormats");
            }
        }
    }

    /// <summary>
    ///  视频来源
    /// </summary>
    public List<VideoSourceOption> VideoSources
    {
        get
        {
            return _videoSources;
        }
        set
        {
            if (_videoSources != value)
            {
                _videoSources = value;
                RaisePropertyChanged("VideoSources");
            }
        }
    }

    /// <summary>
    /// 视频来源索引
    /// </summary>
    public int VideoSourceIndex
    {
        get
        {
            return _videoSourceIndex;
        }
        set
        {
            if (_videoSourceIndex != value)
            {
                _videoSourceIndex = value;
                RaisePropertyChanged("VideoSourceIndex");
            }
        }
    }

    /// <summary>
    /// 视频全选状态
    /// </summary>
    public bool? IsAllVideoSelected
    {
        get
        {
            return _isAllVideoSelected;
        }
        set
        {
            // Nullable comparison: moving between true, false and null (partly selected) each
            // counts as a change.
            if (_isAllVideoSelected != value)
            {
                _isAllVideoSelected = value;
                RaisePropertyChanged("IsAllVideoSelected");
                // A change of the tri-state box is pushed to every format item.
                // VideoFormatSelected also sets this property, so the setter can run from both the
                // box and the item handler; VideoFormatSelectAll does nothing for null.
                VideoFormatSelectAll(value);
            }
        }
    }
    /// <summary>
    /// 已选择视频格式
    /// </summary>
    public string VideoFormatString
    {
        get
        {
            return _videoFormatString;
        }
        set
        {
            if (_videoFormatString != value)
            {
                _videoFormatString = value;
                RaisePropertyChanged("VideoFormatString");
            }
        }
    }
    /// <summary>
    /// 视频选择率
    /// </summary>
    public double VideoSelectPercent
    {
        get
        {
            return _videoSelectPercent;
        }
        set
        {
            if (_videoSelectPercent != value)
            {
                _videoSelectPercent = value;
                // Fraction of selected formats, from 0 to 1, not a 0 to 100 value.
                RaisePropertyChanged("VideoSelectPercent");
            }
        }
    }
    /// <summary>
    /// 是否能扫描硬盘
    /// </summary>
    public bool EnableDiskScan
    {
        get
        {
            return _enableDiskScan;
        }
        set
        {
            if (_enableDiskScan != value)
            {
                _enableDiskScan = value;
                RaisePropertyChanged("EnableDiskScan");
            }
        }
    }
    #endregion
    #region 界面加载
    /// <summary>
    /// 界面加载初始化
    /// </summary>
    protected override void OnActivated()
    {
        // Runs each time the page becomes active. Each handler is removed before it is added, so
        // repeated activations leave exactly one subscription to disk and config changes.
        try
        {
            ProcessHelper.LogInfo("界面初始化");
            // Rebuilds the shortcut entries first, so the list shows before the recycle bin and
            // backup checks finish.
            LoadCommonDrives();
            // Any video format panel left from an earlier visit is closed, and its kept partitions
            // are dropped.
            ResetVideoDiskState();
            MainViewModel.Instance.ResetSession(false);
            DiskScanner.Instance.RemoveDisksChangedHandler(OnDisksChanged);
            DiskScanner.Instance.AddDisksChangedHandler(OnDisksChanged);
            // Reads the disk scan switch once here; later changes arrive through OnConfigChanged.
            EnableDiskScan = ConfigManager.GetInstance().GetDiskScan();
            ConfigManager.GetInstance().RemoveChangedHandler(OnConfigChanged);
            ConfigManager.GetInstance().AddChangedHandler(OnConfigChanged);
            // Calls the handler once by hand so the lists fill now instead of waiting for the next
            // disk change event.
            OnDisksChanged();
        }
        catch (Exception ex)
        {
            // Only logged; the finally block below still registers the message handlers.
            ProcessHelper.LogError(ex);
        }
        finally
        {
            // Unregister first removes every registration this object holds, so after several
            // activations each token maps to one handler. Doing it in finally keeps the page
            // reachable by messages even when loading throws.
            Messenger.Default.Unregister(this);
            // Token to handler: ScanHistory resumes a history, OpenBitLock continues after
            // unlocking, StartScan scans the current selection, and ScanBitLock starts a fresh
            // scan of a history's partitions.
            Messenger.Default.Register<object>(this, ViewAction.ScanHistory, OnScanHistoryMessage, true);
            Messenger.Default.Register<ViewAction>(this, ViewAction.OpenBitLock, OnBitLockOpened, true);
            Messenger.Default.Register<ViewAction>(this, ViewAction.StartScan, OnStartScanMessage, true);
            Messenger.Default.Register<object>(this, ViewAction.ScanBitLock, OnScanBitLockMessage, true);
        }
    }

    /// <summary>
    /// 常用分区列表
    /// </summary>
    private void LoadCommonDrives()
    {
        // Default order of the shortcut entries is ReycleBin, Document, Desktop, Mirror.
        List<DiskPartition> commonDrives = new List<DiskPartition>()
        {
            new DiskPartition() { PartitionType = DiskPartitionType.ReycleBin },
            new DiskPartition() { PartitionType = DiskPartitionType.Document },
            new DiskPartition() { PartitionType = DiskPartitionType.Desktop },
            new DiskPartition() { PartitionType = DiskPartitionType.Mirror }
        };
        // When GetPlatform returns a nonzero value, a Backup entry goes in at index 2, giving
        // ReycleBin, Document, Backup, Desktop, Mirror.
        if ((int)SystemInfo.GetPlatform() != 0)
        {
            commonDrives.Insert(2, new DiskPartition() { PartitionType = DiskPartitionType.Backup });
        }
        CommonDrives = commonDrives;
        // LoadTipState runs on a worker task; the list is bound at once and the IsValid flags of
        // the recycle bin and backup entries are filled in when the task ends.
        Task<Tuple<bool, bool>> tipTask = Task.Factory.StartNew<Tuple<bool, bool>>(LoadTipState, TaskCreationOptions.PreferFairness);
        // ConfigureAwait(true) runs the continuation on the captured context, which is the UI
        // thread when activation comes from there, so ApplyTipState can change bound items.
        tipTask.ConfigureAwait(true).GetAwaiter().OnCompleted(() => ApplyTipState(tipTask, commonDrives));
    }

    /// <summary>
    /// Closes both video panels and forgets kept video partitions. Closing the disk panel also
    /// reports analytics if it was open; any exception from the setters is swallowed.
    /// </summary>
    public void ResetVideoDiskState()
    {
        try
        {
            DisplayEnVideoDisk = false;
            DisplayEnVideoFormat = false;
            _fullScanVideoPartitions = null;
        }
        catch
        {
        }
    }

    /// <summary>
    /// 显示高清视频格式
    /// </summary>
    private void ShowEnVideoFormats()
    {
        // Builds fresh format items and sources each time, so earlier choices are not kept.
        VideoFormats = SelectionItem.CreateDefaultItems();
        VideoSources = VideoSourceOption.GetAll();
        // Preselects the last source; with an empty source list this gives -1.
        VideoSourceIndex = VideoSources.Count - 1;
        // Works out the tri-state box, the joined names and the percentage for the new items.
        VideoFormatSelected();
    }

    /// <summary>
    /// Stops message and disk change handling while the page is hidden. The config handler stays
    /// registered; OnActivated removes it before adding it again.
    /// </summary>
    protected override void OnDeactivated()
    {
        ProcessHelper.LogInfo(RuntimeGuard.GetString(2051062022));
        Messenger.Default.Unregister(this);
        DiskScanner.Instance.RemoveDisksChangedHandler(OnDisksChanged);
    }

    /// <summary>
    /// Disk change events may come from any thread, so the rebuild of bound lists is queued on the
    /// UI thread.
    /// </summary>
    private void OnDisksChanged()
    {
        DispatcherHelper.AsyncRunOnUI(RefreshDiskSource);
    }

    /// <summary>
    /// Queued on the UI thread for the same reason: EnableDiskScan is a bound property.
    /// </summary>
    private void OnConfigChanged()
    {
        DispatcherHelper.AsyncRunOnUI(UpdateEnableDiskScan);
    }
    #endregion

    #region 分区扫描事件
    /// <summary>
    /// Opens a check dialog for one partition, and OnPartitionChecked starts the normal drive scan
    /// when it reports true. Arguments that are not a DiskPartition, and clicks while a check is
    /// open, are ignored.
    /// </summary>
    private void OnDiskDiagnosisExecuted(object obj)
    {
        DiskPartition partition = obj as DiskPartition;
        if (partition == null || _isCheckingPartition)
        {
            return;
        }
        _isCheckingPartition = true;
        try
        {
            AnalyticsReporter2.ReportAIAssisted(AnalyticsEvent.AIAssisted_Click_SmartCard, partition, (ModelInfo)null);
            DialogHelper.CheckPartitionAsync(partition, new Action<bool>(result => OnPartitionChecked(partition, result)));
        }
        catch (Exception ex)
        {
            // The flag is cleared here only on a throw; when the dialog opens, the callback clears
            // it.
            _isCheckingPartition = false;
            ProcessHelper.LogError(ex, RuntimeGuard.GetString(2051062047));
        }
    }

    /// <summary>
    /// 分区扫描
    /// </summary>
    /// <param name="obj"></param>
    private void OnDriveScanExecuted(object obj)
    {
        try
        {
            // false marks a scan started by the user, not one resumed from history.
            StartDriveScan(obj, false);
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
    }

    /// <summary>
    /// Splits by entry kind: Backup mounts and scans the backup, Mirror opens the image page, and
    /// anything else is resolved to concrete partitions by GetSelDiskPar and passed to
    /// CheckBitLocker.
    /// </summary>
    private void StartDriveScan(object obj, bool isHistory)
    {
        try
        {
            DiskPartition partition = obj as DiskPartition;
            if (partition == null)
            {
                return;
            }
            if (partition.PartitionType == DiskPartitionType.Backup)
            {
                // MountDrive decides the branch. On success every partition is scanned as a backup
                // scan and the mount is reported as found; otherwise the backup page is sent
                // through the messenger and the failure is reported.
                if (DriveScanner.GetInstance().MountDrive())
                {
                    ScanState.SetPartitionType(DiskPartitionType.Backup);
                    ScanState.IsEnhancedVideoScan = false;
                    AnalyticsReporter2.ReportBackupMount(true);
                    DriveScanner.GetInstance().ScanAllPartitions(true);
                }
                else
                {
                    Messenger.Default.Send<object>(new ScanViewModel(), ViewAction.ScanBackup);
                    AnalyticsReporter2.ReportBackupMount(false);
                }
            }
            else if (partition.PartitionType == DiskPartitionType.Mirror)
            {
                // IsSetVmemory makes the memory trim run once per partition object, on a worker
                // task, so the image page opens without waiting for it.
                if (!partition.IsSetVmemory)
                {
                    partition.IsSetVmemory = true;
                    Task.Factory.StartNew(SetVirtualMemory, TaskCreationOptions.PreferFairness);
                }
                // The image page gets ShowMirrorDisks as its callback, which opens the disk list
                // in image mode.
                Messenger.Default.Send<object>(new MirrorViewModel() { MirrorAction = ShowMirrorDisks }, ViewAction.SelectMirror);
                AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.ImageRecovery, AnalyticsEvent.ImageRecovery_Click_ImageRecovery, null);
            }
            else
            {
                // An empty or null result means the user cancelled a folder pick, a warning was
                // shown, or no partition matched; nothing more happens.
                _selDiskPar = GetSelDiskPar(partition);
                if (_selDiskPar == null || _selDiskPar.Count == 0)
                {
                    return;
                }
                AnalyticsReporter2.ReportPartitions(_selDiskPar, isHistory);
                // Locked partitions are handled first; otherwise the flow goes on to the history
                // lookup.
                CheckBitLocker();
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
    }

    /// <summary>
    /// Locked partitions go through the unlock dialog, which gets StartMirrorScan as its
    /// MirrorAction; any other partition goes straight to the folder picker. Null or non-partition
    /// arguments are ignored.
    /// </summary>
    private void CreateMirror(object obj)
    {
        DiskPartition partition = obj as DiskPartition;
        if (partition == null)
        {
            return;
        }
        try
        {
            Action createMirror = () => StartMirrorScan(partition);
            if (partition.BitLockerStatus == BitLockerStatus.Locked)
            {
                ProcessHelper.LogInfo(RuntimeGuard.GetString(2051063495));
                // ScanState is set to an image job with no video flag before the unlock dialog
                // opens.
                ScanState.SetPartitionType(DiskPartitionType.Mirror);
                ScanState.IsEnhancedVideoScan = false;
                BitLockerUnlockViewModel unlockViewModel = new BitLockerUnlockViewModel(new List<DiskPartition>() { partition }, true, null);
                unlockViewModel.MirrorAction = createMirror;
                Messenger.Default.Send<object>(unlockViewModel, ViewAction.OpenBitLock);
            }
            else
            {
                createMirror();
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
    }

    /// <summary>
    /// Lets the user pick an existing image file and passes its path to the scan pipe client; a
    /// cancelled or blank pick does nothing.
    /// </summary>
    private void ImportMirror()
    {
        AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.ImageRecovery, AnalyticsEvent.ImageRecovery_Click_AddImage, null);
        string path = FileDialogs.PickFile(RuntimeGuard.GetString(2051063517), LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051063465)));
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }
        ScanPipeClient.GetInstance().StartFileOperation(path, false, null);
    }

    /// <summary>
    /// 磁盘列表关闭按钮
    /// </summary>
    private void CloseDisk()
    {
        DisplayDisk = false;
    }
    /// <summary>
    /// 关闭磁盘高清列表
    /// </summary>
    private void CloseVideoDisk()
    {
        DisplayEnVideoDisk = false;
    }

    /// <summary>
    /// 磁盘扫描
    /// </summary>
    /// <param name="obj"></param>
    private void OnDiskScanExecuted(object obj)
    {
        // Arguments that are not a Disk are ignored; the whole disk is scanned as a plain disk
        // scan.
        Disk disk = obj as Disk;
        if (disk == null)
            return;
        StartDiskScan(disk, DiskPartitionType.Disk, false);
    }
    /// <summary>
    /// 高清视频分区扫描
    /// </summary>
    /// <param name="obj"></param>
    private void OnEnVideoDriveScanExecuted(object obj)
    {
        // Like the drive scan, but GetSelDiskPar clears IsEnhancedVideoScan on every partition and
        // in ScanState. The video flag is therefore set again afterwards; moving these lines
        // before that call would lose it.
        DiskPartition partition = obj as DiskPartition;
        if (partition == null)
            return;
        try
        {
            AnalyticsReporter2.ReportDiskSelected(null, partition);
            _selDiskPar = GetSelDiskPar(partition);
            if (_selDiskPar == null || _selDiskPar.Count == 0)
                return;
            // Marks every resolved partition for a video scan, not only the clicked one.
            foreach (DiskPartition p in _selDiskPar)
            {
                p.IsEnhancedVideoScan = true;
            }
            ScanState.IsEnhancedVideoScan = true;
            AnalyticsReporter2.ReportPartitions(_selDiskPar, false);
            CheckBitLocker();
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
    }
    /// <summary>
    /// 高清视频物理硬盘扫描
    /// </summary>
    /// <param name="obj"></param>
    private void OnEnVideoDiskExecuted(object obj)
    {
        Disk disk = obj as Disk;
        if (disk == null)
            return;
        // The chosen disk is reported, then it is scanned whole with the video flag set.
        AnalyticsReporter2.ReportDiskSelected(disk, null);
        StartDiskScan(disk, DiskPartitionType.Disk, true);
    }
    /// <summary>
    /// 内存卡分区扫描
    /// </summary>
    /// <param name="obj"></param>
    private void OnSDCardScanExecuted(object obj)
    {
        Disk disk = obj as Disk;
        if (disk == null)
            return;
        // An SD card is scanned whole like a disk, but typed SDCard.
        StartDiskScan(disk, DiskPartitionType.SDCard, false);
    }

    /// <summary>
    /// 执行扫描
    /// </summary>
    /// <param name="disk"></param>
    /// <param name="scanType"></param>
    /// <param name="isEnVideo"></param>
    private void StartDiskScan(Disk disk, DiskPartitionType scanType, bool isEnVideo)
    {
        // A missing disk or a disk with no partitions gives nothing to scan and is ignored.
        if (null == disk || null == disk.Children || 0 == disk.Children.Count)
        {
            return;
        }

        // Copies the child list into a new list so _selDiskPar can be replaced without touching
        // the disk's own list; the partition objects themselves are shared.
        this._selDiskPar = new List<DiskPartition>();
        this._selDiskPar.AddRange(disk.Children);

        // Resets each partition for a fresh whole-disk scan. With History null, LoadScanHistory
        // later searches for the latest history instead of resuming one.
        foreach (DiskPartition diskPartition in this._selDiskPar)
        {
            diskPartition.ScanPartitionType = scanType;
            diskPartition.ScanFolder = null;
            diskPartition.EnableSmallMemory = false;
            diskPartition.IsEnhancedVideoScan = isEnVideo;
            diskPartition.History = null;
        }
        ScanState.SetPartitionType(scanType);
        ScanState.IsEnhancedVideoScan = isEnVideo;
        ScanState.SetPartitions(this._selDiskPar);
        // The file system recorded for the scan is taken from the first partition only.
        ScanState.SetFileSystem(this._selDiskPar[0].SystemType);
        ScanState.IsLostPartition = false;
        AnalyticsReporter2.ReportPartitions(this._selDiskPar, false);
        CheckBitLocker();
    }

    /// <summary>
    /// 检查BitLocker分区
    /// </summary>
    private void CheckBitLocker()
    {
        // Any locked partition stops the flow here. The unlock dialog gets all of the locked ones,
        // and ScanState takes the video flag and scan type of the first. A ViewAction sent with
        // the OpenBitLock token later resumes at LoadScanHistory through OnBitLockOpened.
        _bitLockerPartitions = _selDiskPar.Where(IsLockedPartition).ToList();
        if (_bitLockerPartitions.Count > 0)
        {
            ProcessHelper.LogInfo(RuntimeGuard.GetString(2051063495));
            ScanState.IsEnhancedVideoScan = _bitLockerPartitions[0].IsEnhancedVideoScan;
            ScanState.SetPartitionType(_bitLockerPartitions[0].ScanPartitionType);
            Messenger.Default.Send<object>(new BitLockerUnlockViewModel(_bitLockerPartitions, false, null), ViewAction.OpenBitLock);
            return;
        }
        ProcessHelper.LogInfo(RuntimeGuard.GetString(2051063424));
        // No locked partitions, so the flow goes straight on to the history lookup.
        LoadScanHistory();
    }

    /// <summary>
    /// 加载扫描历史
    /// </summary>
    private void LoadScanHistory()
    {
        // A history already attached to the first partition is resumed at once with its scan time
        // and the history cache enabled. Otherwise the latest history of the first partition is
        // searched on a long-running task and passed to OnHistoryLoaded on the captured context.
        if (_selDiskPar[0].History != null)
        {
            ProcessHelper.LogInfo(RuntimeGuard.GetString(2051063450));
            ScanHistoryStore.SetCacheEnabled(true);
            ProcessHelper.LogInfo(RuntimeGuard.GetString(2051063367));
            StartScan(_selDiskPar, _selDiskPar[0].History.ScanTime);
            return;
        }
        ProcessHelper.LogInfo(RuntimeGuard.GetString(2051063329));
        Task<ScanHistory> historyTask = Task.Factory.StartNew<ScanHistory>(FindLatestHistory, TaskCreationOptions.LongRunning);
        historyTask.ConfigureAwait(true).GetAwaiter().OnCompleted(() => OnLatestHistoryLoaded(historyTask));
    }

    /// <summary>
    /// Decides what a history lookup leads to. A video history with no partition opens the format
    /// panel, no history or no partition opens the file type page, and any other history is resumed
    /// on the partitions it covers.
    /// </summary>
    private void OnHistoryLoaded(ScanHistory history)
    {
        if (history != null)
        {
            // A video history without a partition asks for formats first. The selection is copied
            // and kept until the confirm button scans it.
            if (history.Partition == null && history.IsEnhancedVideoScan)
            {
                ShowEnVideoFormats();
                // The JSON round trip gives separate objects, so changes made to the live
                // partitions before confirming do not reach the kept list.
                _fullScanVideoPartitions = _selDiskPar?.Select(ClonePartition).ToList();
                DisplayEnVideoFormat = true;
                return;
            }
        }
        // Nothing to resume: the scan starts fresh, so the update time is stamped and the file
        // type page is requested.
        if (history == null || history.Partition == null)
        {
            ProcessHelper.LogInfo(RuntimeGuard.GetString(2051062681));
            ScanState.SetLastUpdateTime(DateTime.UtcNow);
            _scanPageViewModel = new ScanPageViewModel();
            Messenger.Default.Send<object>(_scanPageViewModel, ViewAction.ScanFileType);
            return;
        }
        try
        {
            if (history.ScanPartitionType == DiskPartitionType.Disk || history.ScanPartitionType == DiskPartitionType.SDCard)
            {
                // Physical-disk and SD-card histories expand to every partition of the disk. A
                // null disk throws into the catch, which logs it and returns without scanning.
                _selDiskPar = DiskScanner.Instance.FindDiskByIndex(history.Partition.DiskIndex).Children.ToList();
            }
            else if (history.ScanPartitionType == DiskPartitionType.ReycleBin)
            {
                // A recycle bin history is resumed on every local partition with a mount point,
                // without the lock filter that GetSelDiskPar applies.
                _selDiskPar = DiskScanner.Instance.LocalPartitons.Where(IsLocalPartition).ToList();
            }
            else
            {
                // Any other history kind is resumed on its one recorded partition object.
                _selDiskPar = new List<DiskPartition>() { history.Partition };
            }
            // Stops with a warning when a selected partition is still locked and the history
            // recorded it as locked under the same Uuid.
            if (history.Bitlockers != null && history.Bitlockers.Count > 0 && _selDiskPar.Where(p => IsHistoryBitLocker(history, p)).ToList().Count != 0)
            {
                DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051049720)), LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051032720)), null, NoticeType.Warn);
                return;
            }
            ScanHistoryStore.SetCacheEnabled(true);
            // Marks a resumed scan. StartScan sets the flag again from partitions[0].History,
            // which the loop below makes non-null.
            ScanState.SetIsCancelled(true);
            ScanState.SetPartitionType(history.ScanPartitionType);
            ScanState.SetPartitions(_selDiskPar);
            ScanState.IsLostPartition = history.Partition.IsLostPartition;
            ScanState.IsEnhancedVideoScan = history.IsEnhancedVideoScan;
            // The shared file type filter is rebuilt from the history; a missing or empty filter
            // leaves it empty.
            DataParseHelper.FileTypeFilterDic.Clear();
            if (history.FileTypeFilter != null && history.FileTypeFilter.Count > 0)
            {
                foreach (FolderType folderType in history.FileTypeFilter.Keys)
                {
                    // Keys come from the history's own dictionary, so after the Clear above, Add
                    // meets no duplicate key.
                    DataParseHelper.FileTypeFilterDic.Add(folderType, history.FileTypeFilter[folderType]);
                }
            }
            // Attaches the history to every partition. StartScan reads it to mark a resumed scan,
            // and SetScanThumbFolder skips partitions that have one.
            foreach (DiskPartition p in _selDiskPar)
            {
                p.ScanPartitionType = history.ScanPartitionType;
                p.ScanFolder = history.ScanFolderPath;
                p.EnableSmallMemory = false;
                p.IsEnhancedVideoScan = history.IsEnhancedVideoScan;
                p.History = history;
            }
            ScanHistoryStore.NormalizeFileSystemType(history);
            ScanState.SetFileSystem(history.Partition.SystemType);
            // Reports the start of a history scan with the history's file count and formatted
            // size.
            AnalyticsReporter.ReportActionWithExit(EventCategory.ChurnRate, AnalyticsEvent.ChurnRate_ScanHistoryStart, string.Format(RuntimeGuard.GetString(2051020397), history.FileCount, SizeFormatter.FormatSize(history.FileSize, 2, SizeUnit.GIGA, false)), false);
            // Reports the import with the history's source, its size in bytes and its file count;
            // null texts are sent as empty strings.
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.History, AnalyticsEvent.History_Trigger_Import,
                new Dictionary<string, string>
                {
                    {"Style", "67"},
                    {"nSource", history.Source.ToString() ?? string.Empty},
                    {"FileSize", SizeFormatter.FormatSize(history.FileSize, 2, SizeUnit.BYTE, true) ?? string.Empty},
                    {"FileCount", SizeFormatter.FormatLong(history.FileCount) ?? string.Empty}
                });
            ProcessHelper.LogInfo(RuntimeGuard.GetString(2051063296));
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
            return;
        }
        // Runs only when the block above completed.
        StartScan(_selDiskPar, history.ScanTime);
    }

    /// <summary>
    /// Starts a fresh scan of what a history covered. Whole-disk kinds take every partition of the
    /// history's disk, other kinds take the one recorded partition, typed as External or Partition.
    /// Any exception is swallowed.
    /// </summary>
    private void RescanHistory(object obj)
    {
        try
        {
            DataParseHelper.FileTypeFilterDic.Clear();
            ScanHistory history = obj as ScanHistory;
            if (history != null)
            {
                this._selDiskPar = new List<DiskPartition>();
                // AllLocal and ReycleBin histories are also expanded from the disk of the recorded
                // partition here, not from all local partitions.
                if (history.ScanPartitionType == DiskPartitionType.AllLocal || history.ScanPartitionType == DiskPartitionType.ReycleBin
                    || history.ScanPartitionType == DiskPartitionType.Disk || history.ScanPartitionType == DiskPartitionType.SDCard)
                {
                    _selDiskPar.AddRange(DiskScanner.Instance.FindDiskByIndex(history.Partition.DiskIndex).Children);
                    foreach (DiskPartition p in _selDiskPar)
                    {
                        p.ScanPartitionType = history.ScanPartitionType;
                        p.IsEnhancedVideoScan = history.IsEnhancedVideoScan;
                    }
                }
                else
                {
                    _selDiskPar.Add(history.Partition);
                    foreach (DiskPartition p in _selDiskPar)
                    {
                        p.ScanPartitionType = p.IsExternal ? DiskPartitionType.External : DiskPartitionType.Partition;
                        p.IsEnhancedVideoScan = history.IsEnhancedVideoScan;
                    }
                }
            }
            // When obj is not a ScanHistory, _selDiskPar keeps the previous selection and that is
            // what gets rescanned.
            if (_selDiskPar[0].IsEnhancedVideoScan)
            {
                // Video scans filter on video and photo only; any other scan gets the nine types
                // below, each with value 0.
                DataParseHelper.FileTypeFilterDic.Add(FolderType.CVideo, 0);
                DataParseHelper.FileTypeFilterDic.Add(FolderType.BPhoto, 0);
            }
            else
            {
                DataParseHelper.FileTypeFilterDic.Add(FolderType.BPhoto, 0);
                DataParseHelper.FileTypeFilterDic.Add(FolderType.CVideo, 0);
                DataParseHelper.FileTypeFilterDic.Add(FolderType.EAudio, 0);
                DataParseHelper.FileTypeFilterDic.Add(FolderType.Document, 0);
                DataParseHelper.FileTypeFilterDic.Add(FolderType.FArchive, 0);
                DataParseHelper.FileTypeFilterDic.Add(FolderType.GEmail, 0);
                DataParseHelper.FileTypeFilterDic.Add(FolderType.HWeb, 0);
                DataParseHelper.FileTypeFilterDic.Add(FolderType.Exe, 0);
                DataParseHelper.FileTypeFilterDic.Add(FolderType.IOther, 0);
            }
            // Clears the history link so the rescan counts as new: not cancelled, and the
            // thumbnail folder may be set.
            foreach (DiskPartition p in _selDiskPar)
            {
                p.History = null;
            }
            // The current time becomes the scan time of the new scan.
            StartScan(_selDiskPar, DateTime.Now);
        }
        catch
        {
        }
    }

    /// <summary>
    /// 开始扫描
    /// </summary>
    /// <param name="partitions"></param>
    /// <param name="scanTime"></param>
    private async void StartScan(List<DiskPartition> partitions, DateTime scanTime)
    {
        // The disk-loaded flag works as a guard: while one start is in progress, any other call
        // returns here. RunScan clears it on the UI thread when it ends.
        if (ScanState.GetIsDiskLoaded())
        {
            return;
        }
        // An empty selection only resets the flag and logs the failure.
        if (partitions == null || partitions.Count == 0)
        {
            ScanState.SetIsDiskLoaded(false);
            ProcessHelper.LogInfo(RuntimeGuard.GetString(2051062007));
            return;
        }
        // Each locked partition on a known disk gets an id made of the disk's Uuid followed by its
        // offset as formatted by FormatLong, plus the disk's device id. The same values go to the
        // matching entry in AllPartitons, found by disk index, offset and size, so both objects
        // agree.
        foreach (DiskPartition partition in partitions)
        {
            Disk disk = DiskScanner.Instance.FindDiskByIndex(partition.DiskIndex);
            if (disk != null && partition.BitLockerStatus == BitLockerStatus.Locked)
            {
                partition.Uuid = disk.Uuid + SizeFormatter.FormatLong(partition.DiskOffset);
                partition.DeviceId = disk.DeviceId;
                partition.IsUsedDiskId = true;
                DiskPartition samePartition = DiskScanner.Instance.AllPartitons.FirstOrDefault(p => p.DiskIndex == partition.DiskIndex && p.DiskOffset == partition.DiskOffset && p.TotalSize == partition.TotalSize);
                if (samePartition != null)
                {
                    samePartition.Uuid = partition.Uuid;
                    samePartition.DeviceId = partition.DeviceId;
                    samePartition.IsUsedDiskId = partition.IsUsedDiskId;
                }
            }
        }
        // Taken before any await, so a second call arriving meanwhile is turned away.
        ScanState.SetIsDiskLoaded(true);
        ScanState.IsEnhancedVideoScan = partitions[0].IsEnhancedVideoScan;
        // True only when the first partition carries a history, meaning a resumed scan.
        ScanState.SetIsCancelled(partitions[0].History != null);
        ScanState.SetPartitionType(partitions[0].ScanPartitionType);
        ProcessHelper.LogInfo(RuntimeGuard.GetString(2051061962));
        // RunScan goes to a thread-pool task; because the method is async void, callers go on at
        // once without waiting for it.
        await Task.Factory.StartNew(() => RunScan(partitions, scanTime));
    }

    /// <summary>
    /// Prepares the chosen partitions on a worker thread, then navigates on the UI thread.
    /// isScanSucceeded is cleared only when nothing readable is left, and that case skips the
    /// navigation.
    /// </summary>
    private void RunScan(List<DiskPartition> partitions, DateTime scanTime)
    {
        bool isScanSucceeded = true;
        try
        {
            // Filtering happens only when every partition has some encryption status. For example,
            // one None and one Locked partition fails All, so both are kept; two Locked partitions
            // are both removed.
            if (partitions.All(IsEncryptedPartition))
            {
                partitions = partitions.Where(IsAccessiblePartition).ToList();
                // With nothing left, ScanState is fully reset and a warning is shown. The finally
                // block still runs and clears the disk-loaded flag.
                if (partitions == null || partitions.Count == 0)
                {
                    ScanState.SetIsDiskLoaded(false);
                    ScanState.SetIsCancelled(false);
                    ScanState.SetPartitionType(DiskPartitionType.None);
                    ScanState.IsEnhancedVideoScan = false;
                    isScanSucceeded = false;
                    ProcessHelper.LogInfo(RuntimeGuard.GetString(2051062641));
                    DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051062609)), LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051032720)), null, NoticeType.Warn);
                    return;
                }
            }
            foreach (DiskPartition p in partitions)
            {
                // The low-memory option from the app config replaces the false set on each
                // partition earlier.
                p.EnableSmallMemory = AppConfig.Instance.EnableSmallMemory;
            }
            // Read and clear of the static flag, so only the first scan in this process reports as
            // first.
            bool isFirstTime = IsFirstTime;
            IsFirstTime = false;
            // The work folder and thumbnail folder follow the first partition.
            SystemInfo.RunInBackground(partitions[0].MountPoint);
            StoragePaths.SetWorkingDirectory(partitions[0].MountPoint);
            SetScanThumbFolder(partitions[0]);
            AnalyticsReporter.ReportActionWithExit(EventCategory.IsItTheFirstTime, AnalyticsEvent.IsItTheFirstTime_ScanSituation, isFirstTime ? RuntimeGuard.GetString(2051062549) : RuntimeGuard.GetString(2051062587), false);
            AnalyticsReporter2.ReportDatedEvent(true, scanTime, RuntimeGuard.GetString(2051019523));
        }
        catch (Exception ex)
        {
            // Only logged: isScanSucceeded stays true, so the finally block still hands the
            // partitions over and navigates.
            ProcessHelper.LogError(ex, RuntimeGuard.GetString(2051061989));
        }
        finally
        {
            // SyncRunOnUI makes this worker wait until the UI work ends; errors inside are
            // swallowed.
            DispatcherHelper.SyncRunOnUI(new Action(() =>
            {
                try
                {
                    Messenger.Default.Send<ViewAction>(ViewAction.CancelTipsType, ViewAction.CancelTipsType);
                    // Clears the guard taken in StartScan whether or not the scan goes ahead.
                    ScanState.SetIsDiskLoaded(false);
                    if (isScanSucceeded)
                    {
                        // A logged-in cloud client gets an iCloudExpired message with true before
                        // navigation.
                        if (CloudPipeClient2.GetInstance().IsLogined)
                        {
                            Messenger.Default.Send<bool>(true, ViewAction.iCloudExpired);
                        }
                        // The partitions, after any filtering above, are handed to the disk
                        // scanner before the page changes to the scan view.
                        DiskScanner.Instance.SetScanPartitions(partitions);
                        MainViewModel.Instance.NavigateTo(ScanTask.Scan);
                    }
                }
                catch
                {
                }
            }));
        }
    }

    /// <summary>
    /// These attributes let the catch below receive corrupted-state exceptions on the .NET
    /// Framework. The method maps a clicked entry to partitions, stamps them with the scan type and
    /// folder, fills ScanState, and returns an empty list when cancelled or when no partition
    /// matches.
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    private List<DiskPartition> GetSelDiskPar(DiskPartition partition)
    {
        ProcessHelper.LogInfo(string.Format(RuntimeGuard.GetString(2051063782), partition.PartitionType));
        List<DiskPartition> partitons = new List<DiskPartition>();
        try
        {
            // Cleared first so a folder left from an earlier click is not reused.
            partition.ScanFolder = null;
            switch (partition.PartitionType)
            {
                case DiskPartitionType.Desktop://桌面
                    // Desktop scans the desktop folder on the partition whose mount point starts
                    // with the folder's first character, e.g. a desktop under C:\ matches a mount
                    // point starting with C.
                    partition.ScanFolder = SystemInfo.GetSpecialFolderPath(Environment.SpecialFolder.Desktop);
                    ProcessHelper.LogInfo(RuntimeGuard.GetString(2051063748) + partition.ScanFolder);

                    if (string.IsNullOrWhiteSpace(partition.ScanFolder))
                    {
                        DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051030486)), LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051032720)), null, NoticeType.Warn);
                        return partitons;
                    }
                    var diskPartition = DiskScanner.Instance.AllPartitons?.FirstOrDefault(p => p.MountPoint != null && p.MountPoint.StartsWith(partition.ScanFolder.Substring(0, 1), StringComparison.OrdinalIgnoreCase));
                    if (diskPartition == null)
                    {
                        DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051030486)), LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051032720)), null, NoticeType.Warn);
                        return partitons;
                    }
                    partitons.Add(diskPartition);
                    break;
                case DiskPartitionType.Document: //其他位置
                    // Other location: the user picks any folder; a cancelled pick returns the
                    // empty list without a warning.
                    string scanFolder = FileDialogs.PickFolder();
                    if (string.IsNullOrWhiteSpace(scanFolder))
                    {
                        return partitons;
                    }
                    ProcessHelper.LogInfo("其他扫描目录=" + scanFolder);
                    partition.ScanFolder = scanFolder;

                    if (string.IsNullOrWhiteSpace(partition.ScanFolder))
                    {
                        DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051030486)), LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051032720)), null, NoticeType.Warn);
                        return partitons;
                    }
                    // Matched by drive letter the same way as for the desktop.
                    var folderPartition = DiskScanner.Instance.AllPartitons?.FirstOrDefault(p => p.MountPoint != null && p.MountPoint.StartsWith(partition.ScanFolder.Substring(0, 1), StringComparison.OrdinalIgnoreCase));
                    if (folderPartition == null)
                    {
                        DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051030486)), LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051032720)), null, NoticeType.Warn);
                        return partitons;
                    }
                    partitons.Add(folderPartition);
                    break;
                case DiskPartitionType.ReycleBin: //回收站
                // Both kinds take every local partition that has a mount point and is not locked.
                case DiskPartitionType.AllLocal:
                    partitons.AddRange(DiskScanner.Instance.LocalPartitons.Where(IsLocalScanPartition));
                    break;
                default:
                    // A plain partition, or any other entry, is scanned as it is.
                    partitons.Add(partition);
                    break;
            }
            // The scan type starts as the entry's type and may change below for the Document
            // entry.
            DiskPartitionType scanPartitionType = partition.PartitionType;
            if (partition.PartitionType == DiskPartitionType.Document)
            {
                // A picked folder equal to the desktop path is scanned as a Desktop scan.
                if (partition.ScanFolder.Equals(SystemInfo.GetSpecialFolderPath(Environment.SpecialFolder.Desktop), StringComparison.OrdinalIgnoreCase))
                {
                    scanPartitionType = DiskPartitionType.Desktop;
                }
                else
                {
                    // A drive root splits into one part, e.g. D:\ gives ["D:"], and becomes a
                    // whole-partition scan with that partition's type and no folder. First throws
                    // when nothing matches; the catch logs it and the cleared list comes back
                    // empty.
                    string[] pathParts = partition.ScanFolder.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                    if (pathParts.Length == 1)
                    {
                        partitons.Clear();
                        DiskPartition rootPartition = DiskScanner.Instance.AllPartitons.First(p => p.MountPoint != null && p.MountPoint.StartsWith(pathParts[0], StringComparison.OrdinalIgnoreCase));
                        scanPartitionType = rootPartition.PartitionType;
                        partition.ScanFolder = null;
                        partitons.Add(rootPartition);
                    }
                }
            }
            // Every chosen partition gets the same type and folder, and loses any video flag and
            // history.
            foreach (var p in partitons)
            {
                p.ScanPartitionType = scanPartitionType;
                p.ScanFolder = partition.ScanFolder;
                p.EnableSmallMemory = false;
                p.IsEnhancedVideoScan = false;
                p.History = null;
            }
            ScanState.SetPartitionType(scanPartitionType);
            ScanState.IsEnhancedVideoScan = false;
            ScanState.SetPartitions(partitons);
            // With an empty list, e.g. no accessible local partition, indexing [0] throws; the
            // catch logs it and the empty list is returned.
            ScanState.SetFileSystem(partitons[0].SystemType);
            ScanState.IsLostPartition = partitons[0].IsLostPartition;
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
        ProcessHelper.LogInfo(RuntimeGuard.GetString(2051063740));
        return partitons;
    }

    /// <summary>
    /// Rebuilds the partition set from a partition's stored ScanPartitionType. Unlike GetSelDiskPar
    /// it keeps the video flag and history and leaves ScanState alone. A disk index with no disk
    /// throws; the exception is logged and the list so far is returned.
    /// </summary>
    private List<DiskPartition> GetScanPartitions(DiskPartition partition)
    {
        List<DiskPartition> partitons = new List<DiskPartition>();
        try
        {
            switch (partition.ScanPartitionType)
            {
                case DiskPartitionType.ReycleBin:
                case DiskPartitionType.AllLocal:
                    partitons.AddRange(DiskScanner.Instance.LocalPartitons.Where(IsLocalRescanPartition));
                    break;
                case DiskPartitionType.Disk:
                case DiskPartitionType.SDCard:
                    partitons.AddRange(DiskScanner.Instance.FindDiskByIndex(partition.DiskIndex).Children);
                    break;
                default:
                    partitons.Add(partition);
                    break;
            }
            foreach (var p in partitons)
            {
                p.ScanPartitionType = partition.ScanPartitionType;
                p.ScanFolder = partition.ScanFolder;
                p.EnableSmallMemory = false;
                p.IsEnhancedVideoScan = partition.IsEnhancedVideoScan;
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
        ProcessHelper.LogInfo(RuntimeGuard.GetString(2051063740));
        return partitons;
    }

    /// <summary>
    /// Only fresh scans of internal, non-lost partitions, without history and not limited to deep
    /// scanning, get a thumbnail folder, and only when that folder under LocalApplicationData
    /// exists.
    /// </summary>
    private void SetScanThumbFolder(DiskPartition partition)
    {
        if (partition.IsExternal || partition.IsLostPartition || partition.History != null || partition.OnlyDeepScan)
        {
            return;
        }
        try
        {
            string thumbFolder = Path.Combine(SystemInfo.GetSpecialFolderPath(Environment.SpecialFolder.LocalApplicationData), RuntimeGuard.GetString(2051063697));
            if (Directory.Exists(thumbFolder))
            {
                partition.ScanThumbFolder = thumbFolder;
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, RuntimeGuard.GetString(2051063667));
        }
    }
    #endregion

    #region 磁盘分区加载事件
    /// <summary>
    /// 显示磁盘列表
    /// </summary>
    private void ShowDisk()
    {
        // Leaves image mode and toggles the disk list, reporting the new state with false for the
        // plain disk panel.
        DisplayMirror = false;
        DisplayDisk = !DisplayDisk;
        AnalyticsReporter2.ReportFeatureEvent(DisplayDisk, false);
    }

    /// <summary>
    /// 显示高清视频磁盘列表
    /// </summary>
    private void ShowEnVideoDisk()
    {
        // Toggling this property also reports analytics through its setter.
        DisplayEnVideoDisk = !DisplayEnVideoDisk;
    }
    /// <summary>
    /// 刷新磁盘列表
    /// </summary>
    private void RefreshDisk()
    {
        // Drops clicks while a refresh is pending.
        if (IsTryScaning)
        {
            return;
        }
        IsTryScaning = true;
        ProcessHelper.LogInfo("刷新列表");
        AnalyticsReporter.ReportActionWithExit(EventCategory.UserOperation, AnalyticsEvent.UserOperation_RefreshLink, RuntimeGuard.GetString(2051047627), false);
        // The refresh is asked for by message. The flag stays set until RefreshDiskSource runs,
        // which happens after a disk change event.
        Messenger.Default.Send<ViewAction>(ViewAction.RefreshPart, ViewAction.RefreshPart);
    }
    /// <summary>
    /// 未发现分区
    /// </summary>
    private void DeviceNotFind()
    {
        // Reports the click and sends the help topic for a device that cannot be found.
        AnalyticsReporter.ReportActionWithExit(EventCategory.UserOperation, AnalyticsEvent.UserOperation_RefreshLink, RuntimeGuard.GetString(2051063595), false);
        Messenger.Default.Send<HelpTopic>(HelpTopic.DeviceNotFind);
    }
    #endregion

    #region 高清视频格式
    /// <summary>
    /// 全选业务处理
    /// </summary>
    /// <param name="value"></param>
    private void VideoFormatSelectAll(bool? value)
    {
        // null is the partly selected state and leaves the items as they are.
        if (!value.HasValue)
        {
            return;
        }

        // Set while items change, so VideoFormatSelected returns at once instead of recomputing
        // the box mid-loop.
        _isSelVedioChanging = true;
        try
        {
            foreach (SelectionItem entity in this.VideoFormats)
            {
                SelectionItem model = entity;
                model.IsSelected = value.Value ? true : false;
            }
        }
        finally
        {
            _isSelVedioChanging = false;
        }

        IEnumerable<SelectionItem> selFormats = this.VideoFormats.Where(
            p => p.IsSelected);
        this.VideoFormatString = SelectionItem.JoinNames(selFormats);
        // Example: 3 of 12 selected gives 0.25; with no items the double division 0/0 gives NaN.
        this.VideoSelectPercent = (double)selFormats.Count() / this.VideoFormats.Count;
    }

    /// <summary>
    /// 选中格式
    /// </summary>
    private void VideoFormatSelected()
    {
        // Skipped while VideoFormatSelectAll is changing the items.
        if (this._isSelVedioChanging)
        {
            return;
        }
        try
        {
            // All over an empty list is true, so no formats shows the box as fully selected.
            if (this.VideoFormats.All(p => p.IsSelected))
            {
                // Setting the box can run VideoFormatSelectAll, which also recomputes the string
                // and percentage; the lines below compute them again either way.
                this.IsAllVideoSelected = true;
            }
            else if (this.VideoFormats.Any(p => p.IsSelected))
            {
                this.IsAllVideoSelected = null;
            }
            else
            {
                this.IsAllVideoSelected = false;
            }

            IEnumerable<SelectionItem> selFormats = this.VideoFormats.Where(p => p.IsSelected);
            this.VideoFormatString = SelectionItem.JoinNames(selFormats);
            // Same fraction as in VideoFormatSelectAll: selected count over total count.
            this.VideoSelectPercent = (double)selFormats.Count() / this.VideoFormats.Count;
        }
        catch
        {
        }
    }
    #endregion

    #region 消息处理
    private void OnScanHistoryMessage(object obj)
    {
        // Any payload that is not a ScanHistory becomes null and leads to a fresh scan.
        OnHistoryLoaded(obj as ScanHistory);
    }

    private void OnBitLockOpened(ViewAction action)
    {
        // Continues after an unlock with the history lookup for the current selection.
        LoadScanHistory();
    }

    private void OnStartScanMessage(ViewAction action)
    {
        // Scans the current selection with no scan time.
        StartScan(_selDiskPar, default(DateTime));
    }

    private void OnScanBitLockMessage(object obj)
    {
        // The payload is expected to be a ScanHistory; see RescanHistory.
        RescanHistory(obj);
    }
    #endregion

    #region 绑定磁盘数据
    /// <summary>
    /// 绑定磁盘数据
    /// </summary>
    private void RefreshDiskSource()
    {
        try
        {
            // Lets RefreshDisk accept clicks again now that fresh lists are in.
            IsTryScaning = false;
            LocalDrives = DiskScanner.Instance?.LocalPartitons;
            LocalCount = LocalDrives != null ? LocalDrives.Count : 0;
            ExternalDrives = DiskScanner.Instance?.ExternalPartitons;
            ExternalCount = ExternalDrives != null ? ExternalDrives.Count : 0;
            // Boot disks come first. OrderByDescending is stable, so the other disks keep their
            // order.
            AllDisks = DiskScanner.Instance?.AllDisks?.OrderByDescending(p => p.IsBoot).ToList();
            // The SD card list is every disk flagged external, taken from the sorted list.
            SDCardDisks = AllDisks?.Where(p => p.IsExternal == true).ToList();
            SDCardCount = SDCardDisks != null ? SDCardDisks.Count : 0;
        }
        catch
        {
        }
    }

    private void UpdateEnableDiskScan()
    {
        EnableDiskScan = ConfigManager.GetInstance().GetDiskScan();
    }

    /// <summary>
    /// 显示镜像列表
    /// </summary>
    private void ShowMirrorDisks()
    {
        // Opens the disk list in image mode; this is the callback given to the image page.
        DisplayMirror = true;
        DisplayDisk = true;
    }

    private ScanHistory FindLatestHistory()
    {
        // Runs on a worker task; only the first selected partition is looked up.
        return ScanHistoryStore.FindLatestScan(this._selDiskPar[0]);
    }
    #endregion

    #region 条件与回调
    /// <summary>
    /// Tips of the common entries: the recycle bin is offered while a local volume is mounted,
    /// the backup while a drive holds a File History folder.
    /// </summary>
    private Tuple<bool, bool> LoadTipState()
    {
        // Runs on a worker task. A failed mount is logged and counts as no backup; an exception
        // from the partition list faults the task instead.
        bool hasRecycleBin = DiskScanner.Instance.LocalPartitons.Any(IsLocalPartition);
        bool hasBackup = false;
        try
        {
            hasBackup = DriveScanner.GetInstance().MountDrive();
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
        return Tuple.Create(hasRecycleBin, hasBackup);
    }

    private void ApplyTipState(Task<Tuple<bool, bool>> tipTask, List<DiskPartition> commonDrives)
    {
        // A faulted task leaves both entries' IsValid as they were.
        if (tipTask.IsFaulted)
        {
            return;
        }
        foreach (DiskPartition p in commonDrives)
        {
            if (p.PartitionType == DiskPartitionType.ReycleBin)
            {
                p.IsValid = tipTask.Result.Item1;
            }
            else if (p.PartitionType == DiskPartitionType.Backup)
            {
                p.IsValid = tipTask.Result.Item2;
            }
        }
    }

    /// <summary>
    /// The diagnosis is over; a partition that opens is scanned.
    /// </summary>
    private void OnPartitionChecked(DiskPartition partition, bool result)
    {
        // Clears the guard before scanning, so a new check can open even while the scan starts.
        _isCheckingPartition = false;
        if (result)
        {
            StartDriveScan(partition, false);
        }
    }

    /// <summary>
    /// Trims this process's memory before an image is made.
    /// </summary>
    private void SetVirtualMemory()
    {
        NativeMethods2.Cleanup();
    }

    /// <summary>
    /// The image goes into a folder the user picks, named after the partition; the image page
    /// reads it from the partition's ScanThumbFolder.
    /// </summary>
    private void StartMirrorScan(DiskPartition partition)
    {
        // A cancelled folder pick does nothing. The file name falls back from the partition name
        // to the disk name to the disk index, with invalid characters removed, e.g. "Data:1" gives
        // Data1.img on Windows.
        string folder = FileDialogs.PickFolder();
        if (string.IsNullOrWhiteSpace(folder))
        {
            return;
        }
        string name = string.IsNullOrWhiteSpace(partition.Name) ? DiskScanner.Instance.FindDiskByIndex(partition.DiskIndex)?.Name : partition.Name;
        name = new string((name ?? partition.DiskIndex.ToString()).Where(c => Array.IndexOf(Path.GetInvalidFileNameChars(), c) < 0).ToArray());
        partition.ScanThumbFolder = Path.Combine(folder, name + ".img");
        // The scanner keeps the partition as the image source, then the page moves to the image
        // view.
        DiskScanner.Instance.MirrorPartition = partition;
        MainViewModel.Instance.NavigateTo(ScanTask.CreateMirror);
    }

    /// <summary>
    /// The chosen video formats are scanned on the whole disk kept by the history.
    /// </summary>
    private void OnEnVideoConfirmExecute()
    {
        // Needs both kept partitions and at least one checked format; otherwise the click is
        // ignored and the panel stays open.
        if (_fullScanVideoPartitions == null || _fullScanVideoPartitions.Count == 0 || !VideoFormats.Any(p => p.IsSelected))
        {
            return;
        }
        DisplayEnVideoFormat = false;
        _selDiskPar = _fullScanVideoPartitions;
        _fullScanVideoPartitions = null;
        // The filter is reset to the video type only.
        DataParseHelper.FileTypeFilterDic.Clear();
        DataParseHelper.FileTypeFilterDic.Add(FolderType.CVideo, 0);
        foreach (DiskPartition p in _selDiskPar)
        {
            p.IsEnhancedVideoScan = true;
            p.History = null;
        }
        ScanState.SetLastUpdateTime(DateTime.UtcNow);
        StartScan(_selDiskPar, DateTime.Now);
    }

    private void OnLatestHistoryLoaded(Task<ScanHistory> historyTask)
    {
        // A faulted lookup counts as no history and leads to a fresh scan.
        OnHistoryLoaded(historyTask.IsFaulted ? null : historyTask.Result);
    }

    private static DiskPartition ClonePartition(DiskPartition partition)
    {
        // The JSON round trip gives a separate object; only members that serialize carry over.
        return SerializableHelper.JsonSerialize(partition).JsonDerialize<DiskPartition>();
    }

    private static bool IsLockedPartition(DiskPartition partition)
    {
        return partition.BitLockerStatus == BitLockerStatus.Locked;
    }

    private static bool IsEncryptedPartition(DiskPartition partition)
    {
        // Any status other than None counts, unlocked volumes included.
        return partition.BitLockerStatus != BitLockerStatus.None;
    }

    private static bool IsAccessiblePartition(DiskPartition partition)
    {
        // Both locked states mean the contents cannot be read.
        return partition.BitLockerStatus != BitLockerStatus.Locked && partition.BitLockerStatus != BitLockerStatus.LockedAndNoAccess;
    }

    /// <summary>
    /// A local volume with a drive letter: the recycle bin and lost files scans cover those.
    /// </summary>
    private static bool IsLocalPartition(DiskPartition partition)
    {
        // Only checks that MountPoint is non-empty.
        return !string.IsNullOrEmpty(partition.MountPoint);
    }

    private static bool IsLocalScanPartition(DiskPartition partition)
    {
        // Local and readable: used to build recycle bin and all-local selections.
        return IsLocalPartition(partition) && IsAccessiblePartition(partition);
    }

    private static bool IsLocalRescanPartition(DiskPartition partition)
    {
        // Rescans of those kinds use the same rule.
        return IsLocalScanPartition(partition);
    }

    /// <summary>
    /// The partition is still locked and the history recorded it locked.
    /// </summary>
    private static bool IsHistoryBitLocker(ScanHistory history, DiskPartition partition)
    {
        // A partition without an id is never matched, and the id check runs before the dictionary
        // lookup.
        return partition.Uuid != null && history.Bitlockers.ContainsKey(partition.Uuid) && IsLockedPartition(partition);
    }
    #endregion
}
