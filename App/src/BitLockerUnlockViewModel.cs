using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using VariousUtils;
using SytaRel.Models;
using SytaRel;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using System;
using TS.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Threading;
using TS.Common.Helper;
using App;

/// <summary>
/// Walks the user through a list of locked partitions one at a time. The first item in the list is
/// always the current LockPartition.
/// </summary>
public sealed class BitLockerUnlockViewModel : ViewModelBase
{
    private DiskPartition _lockPartition;
    private string _lockPassword = string.Empty;
    private bool _isLookPwd = false;
    private bool _enableDecrypt = true;
    private bool _isDecryptFailed = false;
    private RefreshMode _lockerStatus;
    private bool _isAutoDecrypt = false;
    private DecryptState _bitlockerStatus;
    private int _index = 1;
    private int _total = 1;
    /// <summary>
    /// Countdown value for the automatic unlock, in seconds. It starts at 180 and each 100 ms tick
    /// takes off 0.1, so it drops by 1 per second.
    /// </summary>
    private double _progress = 180;
    private bool _isMirror = false;
    private bool _isDisk = false;
    private Action _mirrorAction;
    private System.Windows.Threading.DispatcherTimer _timerPwd;
    private System.Random _rndPwd = new System.Random();
    private List<DiskPartition> _lockPartitions;
    private SytaRel.Models.ScanHistory _scanHistory = null;
    /// <summary>
    /// Expects a non-empty list. disks[0] is read at once and becomes the current partition. The
    /// list is kept by reference, and skipping removes items from it.
    /// </summary>
    public BitLockerUnlockViewModel(List<DiskPartition> disks, bool isMirror = false, SytaRel.Models.ScanHistory history = null)
    {
        _lockPartitions = disks;
        _scanHistory = history;
        this.IsMirror = isMirror;
        this.LockPartition = _lockPartitions[0];
        this.Total = disks.Count;
        _timerPwd = new DispatcherTimer();
        _timerPwd.Interval = TimeSpan.FromMilliseconds(100);
        _timerPwd.Tick += OnPasswordTimerTick;
        // Whole disks and image types are flagged so the view can treat them apart from plain
        // partitions.
        this.IsDisk = this.LockPartition.ScanPartitionType == DiskPartitionType.Disk ||
                      this.LockPartition.ScanPartitionType == DiskPartitionType.DiskImage ||
                      this.LockPartition.ScanPartitionType == DiskPartitionType.VirtualDiskImage ||
                      this.LockPartition.ScanPartitionType == DiskPartitionType.OtherImage;
        AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetPartitionScanCategory(), EventLevel.Event, 0, EventCategory.BitLocker, AnalyticsEvent.BitLocker_Show_Unlock, null);
    }

    /// <summary>
    /// Each getter builds a new command object on every read.
    /// </summary>
    public DelegateCommand ExecuteCancel { get { return new DelegateCommand(CancelUnlock); } }
    public DelegateCommand ExecuteSkipLockParttion { get { return new DelegateCommand(OnSkipLockPartition); } }
    public DelegateCommand ExecuteDecryptParttion { get { return new DelegateCommand(DecryptPartition); } }
    public DelegateCommand ExecuteRetryDecrypt { get { return new DelegateCommand(RetryDecrypt); } }
    public DelegateCommand ExecuteForgetPwd { get { return new DelegateCommand(Execute); } }
    public DelegateCommand ExecuteDirectScan { get { return new DelegateCommand(DirectScan); } }
    public DelegateCommand ExecutStop { get { return new DelegateCommand(StopUnlock); } }
    public DelegateCommand ExecutManual { get { return new DelegateCommand(SwitchToManual); } }
    public DelegateCommand ExecuteMicrosoftAccount { get { return new DelegateCommand(OpenMicrosoftAccount); } }

    public DiskPartition LockPartition
    {
        get { return _lockPartition; }
        set
        {
            if (_lockPartition != value)
            {
                _lockPartition = value;
                this.RaisePropertyChanged("LockPartition");
            }
        }
    }

    public string LockPassword
    {
        get { return _lockPassword; }
        set
        {
            if (_lockPassword != value)
            {
                _lockPassword = value;
                this.RaisePropertyChanged("LockPassword");
                // Any edit to the password clears the failure flag, so an old error is not shown
                // against new input.
                this.IsDecryptFailed = false;
            }
        }
    }

    public bool IsLookPwd
    {
        get { return _isLookPwd; }
        set
        {
            if (_isLookPwd != value)
            {
                _isLookPwd = value;
                this.RaisePropertyChanged("IsLookPwd");
            }
        }
    }

    public bool EnableDecrypt
    {
        get { return _enableDecrypt; }
        set
        {
            if (_enableDecrypt != value)
            {
                _enableDecrypt = value;
                this.RaisePropertyChanged("EnableDecrypt");
            }
        }
    }


    public bool IsDecryptFailed
    {
        get { return _isDecryptFailed; }
        set
        {
            if (_isDecryptFailed != value)
            {
                _isDecryptFailed = value;
                this.RaisePropertyChanged("IsDecryptFailed");
            }
        }
    }

    public RefreshMode LockerStatus
    {
        get { return _lockerStatus; }
        set
        {
            if (_lockerStatus != value)
            {
                _lockerStatus = value;
                this.RaisePropertyChanged("LockerStatus");
            }
        }
    }

    public bool IsAutoDecrypt
    {
        get { return _isAutoDecrypt; }
        set
        {
            if (_isAutoDecrypt != value)
            {
                _isAutoDecrypt = value;
                this.RaisePropertyChanged("IsAutoDecrypt");
            }
        }
    }

    public DecryptState BitlockerStatus
    {
        get { return _bitlockerStatus; }
        set
        {
            if (_bitlockerStatus != value)
            {
                _bitlockerStatus = value;
                this.RaisePropertyChanged("BitlockerStatus");
            }
        }
    }

    public int Index
    {
        get { return _index; }
        set
        {
            if (_index != value)
            {
                _index = value;
                this.RaisePropertyChanged("Index");
            }
        }
    }

    public int Total
    {
        get { return _total; }
        set
        {
            if (_total != value)
            {
                _total = value;
                this.RaisePropertyChanged("Total");
            }
        }
    }

    public double Progress
    {
        get { return _progress; }
        set
        {
            if (_progress != value)
            {
                _progress = value;
                this.RaisePropertyChanged("Progress");
            }
        }
    }

    public bool IsMirror
    {
        get { return _isMirror; }
        set
        {
            if (_isMirror != value)
            {
                _isMirror = value;
                this.RaisePropertyChanged("IsMirror");
            }
        }
    }

    public bool IsDisk
    {
        get { return _isDisk; }
        set
        {
            if (_isDisk != value)
            {
                _isDisk = value;
                this.RaisePropertyChanged("IsDisk");
            }
        }
    }

    public Action MirrorAction
    {
        get { return _mirrorAction; }
        set { _mirrorAction = value; }
    }

    /// <summary>
    /// Runs only while the automatic unlock is active. On each tick it fills LockPassword with 30
    /// random digits in five groups of six plus a trailing carriage return, for example
    /// "123456-...-654321\r". Once Progress goes below zero it clamps Progress to 0, stops the
    /// timer and closes the "BitLockerUnlock" process.
    /// </summary>
    private void OnPasswordTimerTick(object sender, EventArgs e)
    {
        // Progress reaches 0 exactly after 1800 ticks. One more tick is needed to drop it below
        // zero and reach the else branch.
        if (this.Progress >= 0)
        {
            this.Progress -= 0.1;
            var rndpwd = new StringBuilder();
            for (int i = 1; i <= 30; i++)
            {
                rndpwd.Append(String.Format("{0:d}", _rndPwd.Next(0, 10)));
                if (i != 30 && i % 6 == 0)
                {
                    rndpwd.Append('-');
                }
            }
            rndpwd.Append('\r');
            this.LockPassword = rndpwd.ToString();
        }
        else
        {
            this.Progress = 0;
            if (_timerPwd != null)
            {
                _timerPwd.Stop();
            }
            NativeMethods2.CloseByName("BitLockerUnlock");
        }
    }

    /// <summary>
    /// If an unlock is running, the user must confirm before the helper process is closed.
    /// Declining leaves the unlock running and the dialog open.
    /// </summary>
    private void CancelUnlock()
    {
        if (this.BitlockerStatus == DecryptState.Decrypting)
        {
            if (!DialogHelper.ShowRepairPrompt(LanguageSettings.GetLocalizedString("Title"),
                                               string.Format(LanguageSettings.GetLocalizedString("StopStopBitlokcerTips"), AppInfo.Instance.Title),
                                               LanguageSettings.GetLocalizedString("finability_1"),
                                               LanguageSettings.GetLocalizedString("finability_71"),
                                               NoticeType.Question))
            {
                return;
            }

            NativeMethods2.CloseByName("BitLockerUnlock");
        }

        if (_timerPwd != null)
        {
            _timerPwd.Stop();
        }

        Messenger.Default.Send<ViewAction>(ViewAction.CancelTipsType, ViewAction.CancelTipsType);
    }

    private void OnSkipLockPartition()
    {
        AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetPartitionScanCategory(), EventLevel.Event, 0, EventCategory.BitLocker, AnalyticsEvent.BitLocker_Click_SkipUnlock, null);
        SkipLockPartition();
    }

    /// <summary>
    /// There are three outcomes. In mirror mode the dialog closes and the mirror callback runs.
    /// With more partitions left, the dialog moves to the next one. On the last partition, it
    /// resets, closes, and opens either the scan history or the BitLocker view.
    /// </summary>
    private void SkipLockPartition()
    {
        this.IsDecryptFailed = false;
        this.LockerStatus = RefreshMode.Manual;

        if (_isMirror)
        {
            if (_timerPwd != null)
            {
                _timerPwd.Stop();
            }

            Messenger.Default.Send<ViewAction>(ViewAction.CancelTipsType, ViewAction.CancelTipsType);
            _mirrorAction?.Invoke();
        }
        else if (_lockPartitions != null && _lockPartitions.Count > 1)
        {
            // Removing the head keeps index 0 as the current partition. Index counts up toward
            // Total for display.
            _lockPartitions.RemoveAt(0);
            this.LockPartition = _lockPartitions[0];
            this.Index++;
        }
        else
        {
            
            // Pins the counter to Total so the display reads "n of n" while closing.
            this.Index = this.Total;
            this.LockPassword = string.Empty;
            this.LockPartition = null;
            Messenger.Default.Send<ViewAction>(ViewAction.CancelTipsType, ViewAction.CancelTipsType);
            if (this._scanHistory != null)
            {
                Messenger.Default.Send<object>(this._scanHistory, ViewAction.ScanHistory);
            }
            else
            {
                Messenger.Default.Send<ViewAction>(ViewAction.OpenBitLock, ViewAction.OpenBitLock);
            }
        }
    }

    /// <summary>
    /// An empty password does nothing and is not reported to analytics.
    /// </summary>
    private void DecryptPartition()
    {
        if (string.IsNullOrEmpty(this.LockPassword))
        {
            return;
        }
        else
        {
            UnlockWithPassword();
        }

        AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetPartitionScanCategory(), EventLevel.Event, 0, EventCategory.BitLocker, AnalyticsEvent.BitLocker_Result_Verify, null);
    }

    private void Execute()
    {
        AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetPartitionScanCategory(), EventLevel.Event, 0, EventCategory.BitLocker, AnalyticsEvent.BitLocker_Click_AutoUnlock, null);
        // Entitlement is checked again after the coupon dialog, because the purchase may finish
        // inside it. If the check still fails, the method returns without unlocking.
        if (PurchaseFlow.HasEntitlement() == false)
        {
            DialogHelper.ShowCoupon(PromoCategory.Upgrade, PromoPlacement.Upgrade_Unlock_BitLocker, 0ul, 0ul, null);

            if (PurchaseFlow.HasEntitlement() == false)
            {
                return;
            }
        }

        AutoUnlock();
    }

    private void DirectScan()
    {
        if (_timerPwd != null)
        {
            _timerPwd.Stop();
        }

        Messenger.Default.Send<ViewAction>(ViewAction.CancelTipsType, ViewAction.CancelTipsType);

        // _scanHistory may be null here. It is sent as is.
        Messenger.Default.Send<object>(this._scanHistory, ViewAction.ScanBitLock);

        AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetPartitionScanCategory(), EventLevel.Event, 0, EventCategory.BitLocker, AnalyticsEvent.BitLocker_Click_DirectScan, null);
    }

    private void RetryDecrypt()
    {
        AutoUnlock();
    }

    private void UnlockWithPassword()
    {
        UnlockParams param = new UnlockParams()
        {
            LockPartition = this.LockPartition,
            LockPassword = this.LockPassword
        };
        ProcessHelper.LogInfo("xml_path=" + this.LockPartition.MountPoint);

        // Progress is set to 0 so the countdown display stays off during a password unlock. The
        // password timer is not started on this path.
        this.Progress = 0;
        this.IsDecryptFailed = false;
        this.EnableDecrypt = false;
        this.BitlockerStatus = DecryptState.Decrypting;
        var task = Task.Factory.StartNew<DiskPartition>(() =>
        {
            return BitlockerUtils.CreateInstace().UnlockBitkcker(param);
        }, TaskCreationOptions.LongRunning);

        // ConfigureAwait(true) resumes on the UI thread, so the bound properties can be set from
        // the continuation.
        task.ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
        {
            if (_timerPwd != null)
            {
                this._timerPwd.Stop();
            }

            // A true IsDecry on the returned partition counts as failure, and the user can retry.
            // Otherwise the result counts as success and the next partition is checked.
            if ((task.Result.IsDecry))
            {
                this.BitlockerStatus = DecryptState.CancelForPassword;
                this.EnableDecrypt = true;
                this.IsDecryptFailed = true;
            }
            else
            {
                this.BitlockerStatus = DecryptState.CancelForSuccess;
                this.EnableDecrypt = true;
                this.CheckLockPartitions();
                return;
            }
        });
    }

    /// <summary>
    /// The password box is cleared and revealed (IsLookPwd = true) while the timer writes random
    /// digits into it. The earlier IsLookPwd value is saved in isLook but never restored on the
    /// shown paths.
    /// </summary>
    private void AutoUnlock()
    {
        UnlockParams param = new UnlockParams()
        {
            LockPartition = this.LockPartition
        };

        ProcessHelper.LogInfo("xml_path=" + this.LockPartition.MountPoint);

        this.IsDecryptFailed = false;
        this.EnableDecrypt = false;
        this.LockerStatus = RefreshMode.Auto;
        this.LockPassword = string.Empty;
        // Starts the countdown from 180 seconds (see OnPasswordTimerTick).
        this.Progress = 180;
        if (_timerPwd != null)
        {
            _timerPwd.Start();
        }

        var isLook = this.IsLookPwd;
        this.IsLookPwd = true;
        this.BitlockerStatus = DecryptState.Decrypting;

        AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetPartitionScanCategory(), EventLevel.Event, 0, EventCategory.BitLocker, AnalyticsEvent.BitLocker_Trigger_UnlockBegin, null);
        var task = Task.Factory.StartNew<DiskPartition>(() =>
        {
            return BitlockerUtils.CreateInstace().AutoUnlockBitlocker(param);
        }, TaskCreationOptions.LongRunning);

        task.ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
        {

            // LockerStatus is reset before the result is inspected, so the view leaves auto mode
            // on both success and failure.
            this.LockerStatus = RefreshMode.None;

            if (this._timerPwd != null)
            {
                this._timerPwd.Stop();
            }

            // On failure, Progress and the password are cleared so the random digits and countdown
            // do not stay on screen.
            if ((task.Result.IsDecry))
            {
                this.BitlockerStatus = DecryptState.CancelForFailure;
                this.EnableDecrypt = true;
                this.Progress = 0;
                this.LockPassword = string.Empty;
                this.IsDecryptFailed = true;
            }
            else
            {
                this.BitlockerStatus = DecryptState.CancelForSuccess;
                this.EnableDecrypt = true;
                this.CheckLockPartitions();
                return;
            }
        });
    }

    /// <summary>
    /// Closing the helper process ends the unlock. The task continuation then runs with whatever
    /// result the unlock call returns.
    /// </summary>
    private void StopUnlock()
    {
        if (!DialogHelper.ShowRepairPrompt(LanguageSettings.GetLocalizedString("Title"),
                                           string.Format(LanguageSettings.GetLocalizedString("StopStopBitlokcerTips"), AppInfo.Instance.Title),
                                           LanguageSettings.GetLocalizedString("finability_1"),
                                           LanguageSettings.GetLocalizedString("finability_71"),
                                           NoticeType.Question))
        {
            return;
        }

        if (this._timerPwd != null)
        {
            this._timerPwd.Stop();
        }

        NativeMethods2.CloseByName("BitLockerUnlock");
    }

    /// <summary>
    /// The unlocked partition is marked open for the scan; the dialog then moves on as a skip does:
    /// the image is made, the next locked partition is shown, or the scan goes on.
    /// </summary>
    private void CheckLockPartitions()
    {
        this.LockPartition.BitLockerStatus = BitLockerStatus.None;
        SkipLockPartition();
    }

    /// <summary>
    /// Returns to manual entry and stops the password timer, without stopping any running task.
    /// </summary>
    private void SwitchToManual()
    {
        if (this._timerPwd != null)
        {
            this._timerPwd.Stop();
        }

        this.BitlockerStatus = DecryptState.None;
        this.LockPassword = string.Empty;
        IsDecryptFailed = false;
    }

    private void OpenMicrosoftAccount()
    {
        WebSiteHelper.OpenWebSite("Microsoftaccount_Safeurl");
        AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetPartitionScanCategory(), EventLevel.Event, 0, EventCategory.BitLocker, AnalyticsEvent.BitLocker_Click_Microsoft, null);
    }
}
