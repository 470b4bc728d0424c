/*
 * Backs a scan view and the File History drive scan it starts. Refresh loads a config list on a
 * long-running task and publishes it through FhConfigs. If the list holds an entry named
 * Defines.NAME_SOFTWARE, Refresh also passes that entry's URLs and size to the updater. The
 * DriveScanner singleton keeps the partitions whose drives have a FileHistory folder at the root,
 * marks them as backup scans and hands them to ScanState and DiskScanner before navigating to the
 * scan page. Cancel sends the close message and clears the kept partitions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TS.Common.Helper;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using UpdateCom.Model;
using System;
using System.IO;
using App;
using SytaRel.Models;

/// <summary>
/// 扫描视图绑定类
/// </summary>
public sealed class ScanViewModel : ViewModelBase
{
    #region Properties & Indexers : 属性与索引
    private List<IconListItem> _fhConfigs;
    /// <summary>
    /// 列表项属性
    /// </summary>
    public List<IconListItem> FhConfigs
    {
        get { return _fhConfigs; }
        set
        {
            // This is a reference comparison, so assigning the same list instance after changing
            // it in place raises no notification.
            if (_fhConfigs == value)
                return;

            _fhConfigs = value;

            this.RaisePropertyChanged("FhConfigs");
        }
    }

    private bool _isRefreshing;
    /// <summary>
    /// 刷新标志属性
    /// </summary>
    public bool IsRefreshing
    {
        get { return _isRefreshing; }
        set
        {
            if (_isRefreshing == value)
                return;

            _isRefreshing = value;

            this.RaisePropertyChanged("IsRefreshing");
        }
    }
    #endregion

    #region Methods : 函数

    #region ExecuteRefresh : 刷新命令函数
    /// <summary>
    /// ExecuteRefresh : 刷新命令函数
    /// </summary>
    public DelegateCommand ExecuteRefresh
    {
        get
        {
            return new DelegateCommand(() =>
            {
                // A second invocation while a refresh is running returns without starting another
                // task.
                if(IsRefreshing == true)
                {
                    return ;
                }

                IsRefreshing = true;

                var taskscan = Task.Factory.StartNew(() =>
                {
                    return FhConfigMgr.Instance.GetFhConfigList();
                }, TaskCreationOptions.LongRunning);

                // ConfigureAwait(true) keeps the captured context, so when the command runs on the
                // UI thread the continuation and its property notifications run there too.
                taskscan.ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
                {
                    try
                    {
                        // A faulted load leaves FhConfigs unchanged, and the finally block still
                        // clears the flag.
                        if (taskscan.IsFaulted)
                            return;

                        //FhConfigs集合重新赋值，相应刷新的界面自动刷新
                        this.FhConfigs = taskscan.Result;

                        var list = taskscan.Result.FirstOrDefault(fh => fh.Name == Defines.NAME_SOFTWARE);

                        if (list != null)
                            LifecycleHost.Instance.AppMgr_Updater_Execute(list.DownloadUrls, list.Size);
                    }
                    finally
                    {
                        // This sits in finally so that an exception from the updater call still
                        // lets later refreshes run.
                        IsRefreshing = false;
                    }
                });
            });
        }
    }
    #endregion

    #region ExecuteCancel : 取消命令函数
    /// <summary>
    /// ExecuteCancel : 取消命令函数
    /// </summary>
    public DelegateCommand ExecuteCancel
    {
        get
        {
            return new DelegateCommand(() =>
            {
                Messenger.Default.Send(ViewAction.CancelTipsType, ViewAction.CancelTipsType);
                // Dispose only clears the kept partitions; the singleton stays alive and is reused
                // by the next GetInstance call.
                DriveScanner.GetInstance().Dispose();
            });
        }
    }
    #endregion

    #region ExecuteOpenSetting : 打开设置命令函数
    /// <summary>
    /// ExecuteOpenSetting : 打开设置命令函数
    /// </summary>
    public DelegateCommand ExecuteOpenSetting
    {
        get
        {
            return new DelegateCommand(() =>
            {
                try
                {
                    var platform = SystemInfo.GetPlatform();
                    // Windows XP, Vista and 7 start a process, while later versions open a
                    // website; any exception is caught and ignored.
                    if (platform == PlatformVersion.WinXP || platform == PlatformVersion.WinVista || platform == PlatformVersion.Win7)
                    {
                        using (System.Diagnostics.Process.Start("", ""))
                        {
                        }
                    }
                    else
                    {
                        WebSiteHelper.OpenWebSite("");
                    }
                }
                catch
                {
                }
            });
        }
    }
    #endregion

    #region ExecuteStartScan : 开始扫描命令函数
    /// <summary>
    /// ExecuteStartScan : 开始扫描命令函数
    /// </summary>
    public DelegateCommand ExecuteStartScan
    {
        get
        {
            return new DelegateCommand(() =>
            {
                // Passing false makes MountDrive search the drives now.
                DriveScanner.GetInstance().ScanAllPartitions(false);
            });
        }
    }
    #endregion

    #endregion
}

/// <summary>
/// The Windows backup (File History) as a scan source: finds the backup folders on the attached
/// drives and scans them.
/// </summary>
public sealed class DriveScanner : IDisposable
{
    private static DriveScanner instance;

    private static readonly object instanceLock = new object();

    private readonly List<DiskPartition> backupPartitions = new List<DiskPartition>();

    public static DriveScanner GetInstance()
    {
        if (instance == null)
        {
            lock (instanceLock)
            {
                // The second check inside the lock stops two threads that both saw null from
                // creating two instances.
                if (instance == null)
                {
                    instance = new DriveScanner();
                }
            }
        }
        return instance;
    }

    /// <summary>
    /// True when a drive holds a File History folder at its root; those partitions are kept for
    /// the scan, the folder as their scan folder.
    /// </summary>
    public bool MountDrive()
    {
        // The list is cleared on each call, so partitions from an earlier search do not
        // accumulate.
        backupPartitions.Clear();
        foreach (DriveInfo drive in DriveInfo.GetDrives())
        {
            try
            {
                string folder = Path.Combine(drive.RootDirectory.FullName, "FileHistory");
                // The lookup runs only for a ready drive whose root holds the folder. For example,
                // D:\ with D:\FileHistory yields D's partition with ScanFolder set to
                // D:\FileHistory.
                DiskPartition partition = drive.IsReady && Directory.Exists(folder) ? DiskScanner.Instance.FindPartitionByPath(drive.RootDirectory.FullName) : null;
                if (partition != null)
                {
                    partition.ScanFolder = folder;
                    backupPartitions.Add(partition);
                }
            }
            catch (Exception ex)
            {
                // A failure on one drive is logged, and the loop goes on to the remaining drives.
                ProcessHelper.LogError(ex);
            }
        }
        return backupPartitions.Count > 0;
    }

    /// <summary>
    /// Scans the backup folders; mounted tells that MountDrive found them already.
    /// </summary>
    public void ScanAllPartitions(bool mounted)
    {
        // With mounted true, the search is skipped and the list from an earlier MountDrive is
        // used. With false and no folder found, nothing is scanned and no navigation happens.
        if (!mounted && !MountDrive())
        {
            return;
        }
        // This copy is what ScanState and DiskScanner receive, so a later Dispose clearing
        // backupPartitions does not empty it.
        List<DiskPartition> partitions = backupPartitions.ToList();
        foreach (DiskPartition p in partitions)
        {
            p.ScanPartitionType = DiskPartitionType.Backup;
            p.EnableSmallMemory = false;
            p.IsEnhancedVideoScan = false;
            p.History = null;
        }
        ScanState.SetPartitionType(DiskPartitionType.Backup);
        ScanState.SetPartitions(partitions);
        // The file system type comes from the first partition only.
        ScanState.SetFileSystem(partitions[0].SystemType);
        Messenger.Default.Send(ViewAction.CancelTipsType, ViewAction.CancelTipsType);
        DiskScanner.Instance.SetScanPartitions(partitions);
        MainViewModel.Instance.NavigateTo(ScanTask.Scan);
    }

    public void Dispose()
    {
        backupPartitions.Clear();
    }
}

// Stand-in for the maker's companion-software list and installer (its update service), kept
// beside its only caller because it hands back the app's own IconListItem: the service is not
// known here, so the list is empty and nothing is installed.
public sealed class FhConfigMgr
{
    public static FhConfigMgr Instance { get; } = new FhConfigMgr();

    /// <summary>
    /// A new empty list is returned on each call, so a refresh sets FhConfigs to an empty list and
    /// never reaches the updater.
    /// </summary>
    public List<IconListItem> GetFhConfigList() => new List<IconListItem>();
}

public static class Defines
{
    public const string NAME_SOFTWARE = "FileHistory";
}

public sealed class LifecycleHost
{
    public static LifecycleHost Instance { get; } = new LifecycleHost();

    /// <summary>
    /// The body is empty, so the refresh's updater call has no effect.
    /// </summary>
    public void AppMgr_Updater_Execute(List<string> downloadUrls, long size)
    {
    }
}
