/*
 * Runs a cloud drive's sign-in screen. On load, ExecuteLoadedFunc resets the flags and runs
 * CancelLoginTask on a worker thread, and only after that returns does it start LoginDisk.
 * LoginDisk runs DiskInfo.GetDisk as a long-running task and handles the answer on the captured
 * context. A non-zero code is sent through the messenger under LoginResultKey, and the
 * constructor's registration turns it into LoginFailed. Code 0 makes the cloud drive the scan's
 * only partition and navigates to the scan page. IsCanceled is shared between the worker and UI
 * threads through Interlocked.
 */
using System;
using System.Collections.Generic;
using SytaRel.Models;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using App;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;

public sealed class LoginViewModel : ViewModelBase
{
    private bool _loginFailed;
    /// <summary>
    /// A long so Interlocked can read and swap it atomically: 1 means canceled, 0 means not.
    /// </summary>
    private long _isCanceled;
    private AccountBind _cloudDisk;
    private readonly bool _isAddDisk;
    /// <summary>
    /// Starts true, and ExecuteLoadedFunc sets it true again on each load.
    /// </summary>
    private bool _isLogining = true;
    /// <summary>
    /// Null until the first LoginDisk call. CancelLoginTask polls it to find an earlier sign-in
    /// that is still running.
    /// </summary>
    private Task<Tuple<int, string>> _loginTask;
    public LoginViewModel(AccountBind cloudDisk, bool isAddDisk)
    {
        _isAddDisk = isAddDisk;
        CloudDisk = cloudDisk;
        // A refused sign-in comes back under LoginResultKey: the form shows it and offers a retry.
        Messenger.Default.Register<CloudDiskAuthViewModel.NASLoginStatus>(this, CloudDiskAuthViewModel.LoginResultKey, status => LoginFailed = true);
    }

    #region Commands

    /// <summary>
    /// Each read of these properties builds a new DelegateCommand instance.
    /// </summary>
    public DelegateCommand ExecuteLoaded => new DelegateCommand(ExecuteLoadedFunc);

    public DelegateCommand ExecuteCancel => new DelegateCommand(ExecuteCancelFunc);

    #endregion

    #region Properties

    public bool IsLogining
    {
        get => _isLogining;
        set
        {
            if (_isLogining != value)
            {
                _isLogining = value;
                RaisePropertyChanged(nameof(IsLogining));
            }
        }
    }

    public bool LoginFailed
    {
        get => _loginFailed;
        set
        {
            if (_loginFailed != value)
            {
                _loginFailed = value;
                RaisePropertyChanged(nameof(LoginFailed));
            }
        }
    }

    public bool IsCanceled
    {
        get
        {
            return Interlocked.Read(ref _isCanceled) == 1;
        }
        private set
        {
            Interlocked.Exchange(ref _isCanceled, value ? 1 : 0);
        }
    }

    public AccountBind CloudDisk { get => _cloudDisk; set => _cloudDisk = value; }

    #endregion

    #region Members

    private void ExecuteLoadedFunc()
    {
        ProcessHelper.LogInfo(@"CloudDiskLoginViewModel->ExecuteLoadedFunc");
        IsLogining = true;
        LoginFailed = false;
        // CancelLoginTask runs first on a pool thread, and OnCompleted schedules LoginDisk only
        // after it returns. So a new sign-in starts only once any earlier task has completed.
        Task.Factory.StartNew(CancelLoginTask).ConfigureAwait(true).GetAwaiter().OnCompleted(LoginDisk);
    }

    private void LoginDisk()
    {
        _loginTask = Task.Factory.StartNew(
            () =>
            {
                // LongRunning asks for a dedicated thread, because GetDisk's call to the cloud
                // engine runs synchronously and returns the finished tuple.
                return DiskInfo.GetDisk(CloudDisk);
            },
            TaskCreationOptions.LongRunning);
        _loginTask.ConfigureAwait(true).GetAwaiter().OnCompleted(
            () =>
            {
                // This continuation resumes on the captured context, so the bound properties are
                // set on the UI thread.
                IsLogining = false;
                // The task has completed by now, so Result returns without waiting. If GetDisk
                // threw, Result rethrows that error wrapped in an AggregateException inside this
                // continuation.
                var result = _loginTask.Result;
                int errorCode = result.Item1;
                string message = result.Item2;
                // For example, (0, "name") takes the else branch. (5, "message") is sent as a
                // NASLoginStatus, which matches the constructor's registration and sets
                // LoginFailed.
                if (errorCode != 0)
                {
                    var param = new CloudDiskAuthViewModel.NASLoginStatus
                    {
                        ErrorCode = errorCode,
                        Error = message
                    };
                    Messenger.Default.Send(param, CloudDiskAuthViewModel.LoginResultKey);
                }
                else
                {
                    // Signed in: the drive is the scan's partition; the results page starts its scan.
                    ScanState.SetPartitionType(DiskPartitionType.CloudDrive);
                    string diskName = GetDiskName();
                    // Replaces the scan partitions with one entry whose Name, MountPoint and
                    // HisUuid all equal the provider's name, e.g. "Dropbox". An unlisted provider
                    // gives an empty string for all three.
                    DiskScanner.Instance.SetScanPartitions(new List<DiskPartition> { new DiskPartition { Name = diskName, MountPoint = diskName, HisUuid = diskName, PartitionType = DiskPartitionType.CloudDrive, ScanPartitionType = DiskPartitionType.CloudDrive } });
                    NavigationService.Instance.SetNavigation(DiskFilesManage.Instance.MyDisk);
                }
                ProcessHelper.LogInfo(string.Concat(@"LoginDisk Finished! isCancled = ", IsCanceled, ", errorCode = ", errorCode, ", message = ", message));
            });
    }

    private string GetDiskName()
    {
        string diskName = string.Empty;
        // Maps the provider to a fixed display name. Any provider not listed falls to default and
        // yields an empty string.
        switch (CloudDisk.Type)
        {
            case StorageProvider.GoogleDrive:
                diskName += "GoogleDrive";
                break;
            case StorageProvider.Dropbox:
                diskName += "Dropbox";
                break;
            case StorageProvider.OneDrive:
                diskName += "OneDrive";
                break;
            case StorageProvider.iCloud:
                diskName += "iCloud Drive";
                break;
            default:
                break;
        }
        return diskName;
    }

    private void ExecuteCancelFunc()
    {
        ProcessHelper.LogInfo("CloudDiskLoginViewModel->ExecuteCancelFunc");
        // Sets the flag, disposes the shared pipe client that GetDisk also uses, then sends
        // CancelTipsType as both the payload and the token.
        IsCanceled = true;
        CloudPipeClient.GetInstance().Dispose();
        Messenger.Default.Send<ViewAction>(ViewAction.CancelTipsType, ViewAction.CancelTipsType);
    }

    private void CancelLoginTask()
    {
        // Loops only while an earlier sign-in is still running. Each pass flags the cancel,
        // disposes the pipe client and waits one second. With no earlier task, or a finished one,
        // it exits at once.
        while (_loginTask != null && !_loginTask.IsCompleted)
        {
            IsCanceled = true;
            CloudPipeClient.GetInstance().Dispose();
            Thread.Sleep(1000);
        }
        // Cleared on exit so that the sign-in LoginDisk starts next begins uncanceled.
        IsCanceled = false;
    }

    #endregion
}

/// <summary>
/// A cloud drive's sign-in. The sign-in itself is the cloud service's own, done by the cloud
/// engine; the engine answers with its code (0 signed in) and the account's name.
/// </summary>
public static class DiskInfo
{
    public static Tuple<int, string> GetDisk(AccountBind disk)
    {
        var result = CloudPipeClient.GetInstance().OpenCloudSession((int)disk.Type, LanguageSettings.GetLocalizedString("CloudLoginSuccess"), PipeCommand.Login);
        // The account name in Item2 is stored on the AccountBind and in the saved logins. Any
        // other code is returned unchanged and nothing is saved.
        if (result.Item1 == 0)
        {
            // Kept by provider number, as the cloud page reads it back at start.
            disk.Account = result.Item2;
            // Creates the map on first use. The indexer replaces any earlier account stored for
            // the same provider number.
            ReInfo.Instance.CloudLogins = ReInfo.Instance.CloudLogins ?? new Dictionary<int, string>();
            ReInfo.Instance.CloudLogins[(int)disk.Type] = result.Item2;
            ReInfo.Instance.Save();
        }
        return result;
    }
}

/// <summary>
/// The result of a cloud drive's sign-in, sent under LoginResultKey to the page that shows it.
/// </summary>
public static class CloudDiskAuthViewModel
{
    /// <summary>
    /// A plain object used as the messenger token, so senders and receivers must use this same
    /// instance.
    /// </summary>
    public static readonly object LoginResultKey = new object();

    public sealed class NASLoginStatus
    {
        public int ErrorCode { get; set; }
        public string Error { get; set; }
    }
}

/// <summary>
/// The cloud drives' page: after a sign-in the scan page of the drives is shown.
/// </summary>
public sealed class DiskFilesManage
{
    public static DiskFilesManage Instance { get; } = new DiskFilesManage();

    /// <summary>
    /// Always returns ScanTask.Scan, so every sign-in leads to the same page.
    /// </summary>
    public ScanTask MyDisk => ScanTask.Scan;
}

public sealed class NavigationService
{
    public static NavigationService Instance { get; } = new NavigationService();

    public void SetNavigation(ScanTask task)
    {
        // Hands the navigation straight to the main view model's singleton.
        MainViewModel.Instance.NavigateTo(task);
    }
}
