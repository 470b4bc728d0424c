/*
 * Runs a three-step wizard page that writes rescue media onto a chosen removable device. Step one
 * lists devices. Step two downloads a small config file and then the image archive it names into a
 * hidden folder on a local drive, and checks the archive's MD5. Step three runs a helper program
 * on a worker thread to write the archive to the device, while a timer moves the progress bar.
 * Control passes along StartCreate, StartDownload, OnDownloadCompleted (called once for each
 * file), DownloadImage, VerifyImage, StartBurn, BurnContext.Run and RefreshContext.Apply. Between
 * stages, state is carried in the shared download client's FileName and UserState and in the step
 * properties. Each visibility change tears the page down before setting it up again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using TS.Downloader;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;
using TSCommon;
using SytaRel.Utils;

public sealed partial class BurnPageViewModel : ViewModelBase2
{
    /// <summary>
    /// Passed to every product-link opener below; only the key string each opener adds picks the
    /// page.
    /// </summary>
    private const ProductLinkType GuideLinkType = (ProductLinkType)14;

    /// <summary>
    /// The three step flags mean: null is not reached, true is done and false is failed; ResetState
    /// sets all three back to null.
    /// </summary>
    private System.Nullable<bool> stepOneStatus;

    private System.Nullable<bool> stepTwoStatus;

    private System.Nullable<bool> stepThreeStatus;

    /// <summary>
    /// RefreshDevices acts only while this is StepOne, so the device list stops refreshing once a
    /// download starts.
    /// </summary>
    private App.WizardStep peStep;

    private App.DownloadAction burnStatus;

    private double burnProgress;

    private System.Collections.Generic.List<SytaRel.Models.DeviceInfo> devices;

    private SytaRel.Models.DeviceInfo selectedDevice;

    private bool displayGuide;

    /// <summary>
    /// Created each time the page becomes visible and disposed by Deactivate; StartBurn starts it
    /// and StopBurn only stops it, so one timer serves repeated burns while the page stays shown.
    /// </summary>
    private System.Timers.Timer burnTimer;

    /// <summary>
    /// Set by StartBurn; each one-second tick adds this to BurnProgress until the bar is clamped at
    /// 99.
    /// </summary>
    private double progressStep;

    /// <summary>
    /// Counted down once per tick; on reaching zero, OnTimerElapsed stops the helper program.
    /// </summary>
    private int remainingTicks;

    /// <summary>
    /// Copy of SelectedDevice taken when creation starts, so a device-list refresh during download
    /// or burn cannot change which device Run writes to.
    /// </summary>
    private SytaRel.Models.DeviceInfo burnDevice;

    private readonly System.Collections.Generic.Dictionary<string, string> configFiles;

    /// <summary>
    /// Drive holding the download folder, kept so RetryBurn can reuse it; ResetState clears it.
    /// </summary>
    private string targetDrive;

    /// <summary>
    /// Keeps two LoadDevices calls, from the refresh button and device-change messages, from
    /// scanning at the same time.
    /// </summary>
    private readonly object deviceLock;

    public BurnPageViewModel()
    {
        // Maps the app's trademark, compared ignoring case, to a config file name that
        // GetDownloadConfigUrl appends to the configured base URL; several trademarks share the
        // same file.
        this.configFiles = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            { RuntimeGuard.GetString(2051068192), RuntimeGuard.GetString(2051053806) },
            { RuntimeGuard.GetString(2051068222), RuntimeGuard.GetString(2051053806) },
            { RuntimeGuard.GetString(2051069593), RuntimeGuard.GetString(2051053806) },
            { RuntimeGuard.GetString(2051018574), RuntimeGuard.GetString(2051053763) },
            { RuntimeGuard.GetString(2051018622), RuntimeGuard.GetString(2051053763) },
            { RuntimeGuard.GetString(2051018578), RuntimeGuard.GetString(2051053763) },
            { RuntimeGuard.GetString(2051069687), RuntimeGuard.GetString(2051053734) },
            { RuntimeGuard.GetString(2051068188), RuntimeGuard.GetString(2051053734) },
            { RuntimeGuard.GetString(2051069636), RuntimeGuard.GetString(2051053702) },
            { RuntimeGuard.GetString(2051069656), RuntimeGuard.GetString(2051053702) },
            { RuntimeGuard.GetString(2051069625), RuntimeGuard.GetString(2051053702) },
            { RuntimeGuard.GetString(2051069615), RuntimeGuard.GetString(2051053720) },
            { RuntimeGuard.GetString(2051021244), RuntimeGuard.GetString(2051053637) },
            { RuntimeGuard.GetString(2051068241), RuntimeGuard.GetString(2051053658) },
            { RuntimeGuard.GetString(2051069562), RuntimeGuard.GetString(2051053658) }
        };
        // Stays empty until StartCreate finds a drive with room.
        this.targetDrive = string.Empty;
        this.deviceLock = new object();
    }

    public DelegateCommand<object> ExecuteLoaded
    {
        get
        {
            // Each getter wraps one private method in a new command object; the commands keep no
            // state of their own.
            return new DelegateCommand<object>(new System.Action<object>(this.OnLoaded));
        }
    }

    public DelegateCommand ExecuteRefreshDisk
    {
        get
        {
            return new DelegateCommand(new System.Action(this.RefreshDevices));
        }
    }

    public DelegateCommand ExecuteBurnStep
    {
        get
        {
            return new DelegateCommand(new System.Action(this.BurnStep));
        }
    }

    public DelegateCommand ExecuteBurnRetry
    {
        get
        {
            return new DelegateCommand(new System.Action(this.RetryBurn));
        }
    }

    public DelegateCommand ExecuteOpenBIOSGuide
    {
        get
        {
            return new DelegateCommand(new System.Action(this.OpenBiosGuide));
        }
    }

    public DelegateCommand ExecuteContactus
    {
        get
        {
            return new DelegateCommand(new System.Action(this.ContactUs));
        }
    }

    public DelegateCommand ExecuteCommonSolutions
    {
        get
        {
            return new DelegateCommand(new System.Action(this.OpenCommonSolutions));
        }
    }

    public DelegateCommand ExecuteVideoGuide
    {
        get
        {
            return new DelegateCommand(new System.Action(this.OpenVideoGuide));
        }
    }

    public System.Nullable<bool> StepOneStatus
    {
        get
        {
            return this.stepOneStatus;
        }
        set
        {
            // Like every setter below, this raises a change notification only when the value
            // actually differs.
            if (this.stepOneStatus != value)
            {
                this.stepOneStatus = value;
                base.RaisePropertyChanged(RuntimeGuard.GetString(2051053572));
            }
        }
    }

    public System.Nullable<bool> StepTwoStatus
    {
        get
        {
            return this.stepTwoStatus;
        }
        set
        {
            if (this.stepTwoStatus != value)
            {
                this.stepTwoStatus = value;
                base.RaisePropertyChanged(RuntimeGuard.GetString(2051053584));
            }
        }
    }

    public System.Nullable<bool> StepThreeStatus
    {
        get
        {
            return this.stepThreeStatus;
        }
        set
        {
            if (this.stepThreeStatus != value)
            {
                this.stepThreeStatus = value;
                base.RaisePropertyChanged(RuntimeGuard.GetString(2051054060));
            }
        }
    }

    public App.WizardStep PEStep
    {
        get
        {
            return this.peStep;
        }
        set
        {
            if (this.peStep != value)
            {
                this.peStep = value;
                base.RaisePropertyChanged(RuntimeGuard.GetString(2051054074));
            }
        }
    }

    public App.DownloadAction BurnStatus
    {
        get
        {
            return this.burnStatus;
        }
        set
        {
            if (this.burnStatus != value)
            {
                this.burnStatus = value;
                base.RaisePropertyChanged(RuntimeGuard.GetString(2051054025));
            }
        }
    }

    public double BurnProgress
    {
        get
        {
            return this.burnProgress;
        }
        set
        {
            if (this.burnProgress != value)
            {
                this.burnProgress = value;
                base.RaisePropertyChanged(RuntimeGuard.GetString(2051054040));
            }
        }
    }

    public System.Collections.Generic.List<SytaRel.Models.DeviceInfo> Devices
    {
        get
        {
            return this.devices;
        }
        set
        {
            if (this.devices != value)
            {
                this.devices = value;
                base.RaisePropertyChanged(RuntimeGuard.GetString(2051054005));
            }
        }
    }

    public SytaRel.Models.DeviceInfo SelectedDevice
    {
        get
        {
            return this.selectedDevice;
        }
        set
        {
            if (this.selectedDevice != value)
            {
                this.selectedDevice = value;
                base.RaisePropertyChanged(RuntimeGuard.GetString(2051054011));
            }
        }
    }

    public bool DisplayGuide
    {
        get
        {
            return this.displayGuide;
        }
        set
        {
            if (this.displayGuide != value)
            {
                this.displayGuide = value;
                base.RaisePropertyChanged(RuntimeGuard.GetString(2051053974));
            }
        }
    }

    /// <summary>
    /// The view reaches this page through its loaded element, so all setup and teardown hangs on
    /// visibility changes (a view already shown is set up at once). The handler is removed before
    /// it is added, so a repeated Loaded leaves one subscription, not two.
    /// </summary>
    private void OnLoaded(object parameter)
    {
        UIElement element = parameter as UIElement;
        if (element != null)
        {
            element.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(this.OnVisibleChanged);
            element.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.OnVisibleChanged);
            // A view loaded while already shown gets no change: it is set up now, unless it is
            // already (a repeated Loaded must not reset a running download or burn).
            if (element.IsVisible && this.burnTimer == null)
            {
                this.OnVisibleChanged(element, new DependencyPropertyChangedEventArgs(UIElement.IsVisibleProperty, false, true));
            }
        }
    }

    private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        try
        {
            // Teardown runs on every change, so hiding the page stops the timer, the helper and
            // the download, and showing it always starts from a clean StepOne state.
            this.Deactivate();
            object newValue = e.NewValue;
            bool isVisible = newValue is bool && (bool)newValue;
            if (isVisible)
            {
                // A fresh timer for each showing, ticking every 1000 ms repeatedly; nothing starts
                // it until StartBurn.
                this.burnTimer = new System.Timers.Timer();
                this.burnTimer.Elapsed += new ElapsedEventHandler(this.OnTimerElapsed);
                this.burnTimer.Interval = 1000;
                this.burnTimer.AutoReset = true;
                this.RefreshDevices();
                // Unregistering first ensures the device-change message is delivered to this page
                // once, not once per showing.
                Messenger.Default.Unregister(this);
                Messenger.Default.Register<DeviceEvent>(this, ViewAction.DeviceChanged, new System.Action<DeviceEvent>(this.OnDeviceChanged), true);
            }
        }
        catch
        {
        }
    }

    private void Deactivate()
    {
        Messenger.Default.Unregister(this);
        if (this.burnTimer != null)
        {
            this.burnTimer.Elapsed -= new ElapsedEventHandler(this.OnTimerElapsed);
            this.burnTimer.Stop();
            this.burnTimer.Dispose();
            this.burnTimer = null;
        }
        // ResetState also kills the helper through StopBurn and disposes the download client, so
        // leaving the page abandons any work in progress.
        this.ResetState();
    }

    /// <summary>
    /// Returns the user's answer. While a download or burn is running it shows the warning for that
    /// stage; otherwise it shows a separate prompt with its own title and buttons.
    /// </summary>
    public bool ConfirmExit()
    {
        string message = string.Empty;
        App.DownloadAction status = this.BurnStatus;
        if (status == App.DownloadAction.Download)
        {
            message = App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051053923));
        }
        else if (status == App.DownloadAction.Burn)
        {
            message = App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051053891));
        }
        if (string.IsNullOrWhiteSpace(message))
        {
            return DialogHelper.ShowRepairPrompt(App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051053857)), App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051053880)), App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051053840)), App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051042342)), NoticeType.OkCancel);
        }
        return DialogHelper.ShowImageMessage(message, App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051055341)), App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051042342)), NoticeType.OkCancel);
    }

    private void RefreshDevices()
    {
        // The scan runs on a pool thread, and its result is applied back on the UI thread by
        // DeviceRefreshContext.
        if (this.PEStep == App.WizardStep.StepOne)
        {
            System.Threading.Tasks.Task.Factory.StartNew(new System.Action(this.LoadDevices), System.Threading.Tasks.TaskCreationOptions.PreferFairness);
        }
    }

    private void BurnStep()
    {
        try
        {
            // In step one the same button starts creation; from any later step it resets the
            // wizard and reloads devices, which works because ResetState sets PEStep back to
            // StepOne before RefreshDevices checks it.
            if (this.PEStep == App.WizardStep.StepOne)
            {
                this.StartCreate();
            }
            else
            {
                this.ResetState();
                this.RefreshDevices();
            }
        }
        catch (System.Exception exception)
        {
            ProcessHelper.LogError(exception, RuntimeGuard.GetString(2051055355));
        }
    }

    private void StartCreate()
    {
        if (this.SelectedDevice == null)
        {
            return;
        }
        // Checks follow in order (confirmation, free space, entitlement); any one that fails
        // returns before a file or folder is touched.
        this.burnDevice = this.SelectedDevice;
        AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.PE, AnalyticsEvent.PE_ClickCreate, null);
        bool confirmed = DialogHelper.ShowImageMessage(App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051055307)), App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051031181)), App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051042697)), NoticeType.CancelOK);
        bool isPE = true;
        AnalyticsReporter2.ReportToggleEvent(isPE, confirmed);
        if (!confirmed)
        {
            AnalyticsReporter2.ReportLevelEvent(isPE, FailureReason.FirmwareError);
            return;
        }
        ulong missingSpace;
        // Returns the chosen drive and how many bytes it is short; an empty result means no drive
        // was found.
        this.targetDrive = SystemInfo.FindDriveForSpace(681574400UL, out missingSpace, null);
        if (string.IsNullOrWhiteSpace(this.targetDrive))
        {
            AnalyticsReporter2.ReportMessageEvent(isPE, RuntimeGuard.GetString(2051055275));
            AnalyticsReporter2.ReportLevelEvent(isPE, FailureReason.OutofSpace);
            DialogHelper.ShowImageMessage(App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051055238)), App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051032720)), null, NoticeType.CancelOK);
            return;
        }
        if (missingSpace > 0)
        {
            AnalyticsReporter2.ReportMessageEvent(isPE, RuntimeGuard.GetString(2051055275));
            AnalyticsReporter2.ReportLevelEvent(isPE, FailureReason.OutofSpace);
            // Worked example: a missingSpace of 52,428,800 bytes / 1024 / 1024 gives 50;
            // Substring(0, 2) turns a drive such as "D:\" into "D:" for the message.
            double missingMegabytes = (double)missingSpace / 1024 / 1024;
            DialogHelper.ShowImageMessage(string.Format(App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051055204)), (this.targetDrive.Length >= 2 ? this.targetDrive.Substring(0, 2) : string.Empty), missingMegabytes.ToString(RuntimeGuard.GetString(2051055172))), App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051032720)), null, NoticeType.CancelOK);
            return;
        }
        // After the coupon dialog the entitlement is checked again, so a purchase made in that
        // dialog lets creation continue on the same click.
        if (!PurchaseFlow.HasEntitlement())
        {
            DialogHelper.ShowCoupon(App.PromoCategory.Upgrade, App.PromoPlacement.Upgrade_PE, 0UL, 0UL, null);
            if (!PurchaseFlow.HasEntitlement())
            {
                return;
            }
        }
        AnalyticsReporter2.ReportMessageEvent(isPE, RuntimeGuard.GetString(2051026736));
        this.StartDownload(this.targetDrive);
    }

    private void RetryBurn()
    {
        // Step one stays done; only the later steps are cleared, and the whole chain restarts from
        // the config download on the same drive.
        this.StepTwoStatus = null;
        this.StepThreeStatus = null;
        this.BurnStatus = App.DownloadAction.None;
        this.BurnProgress = 0;
        this.StartDownload(this.targetDrive);
        AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.PE, AnalyticsEvent.PE_ClickRetry, null);
    }

    private void StartDownload(string drive)
    {
        this.StepOneStatus = true;
        this.PEStep = App.WizardStep.StepTwo;
        this.BurnStatus = App.DownloadAction.Download;
        // The download folder is created if missing and marked hidden on every start.
        string folder = System.IO.Path.Combine(drive, RuntimeGuard.GetString(2051055183));
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
        System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(folder);
        directoryInfo.Attributes = directoryInfo.Attributes | System.IO.FileAttributes.Hidden;
        directoryInfo.Refresh();
        string configUrl = this.GetDownloadConfigUrl();
        // The config file keeps the last segment of its URL as its name; OnDownloadCompleted tells
        // this stage apart by that name's suffix.
        string fileName = System.IO.Path.GetFileName(configUrl);
        // Covers the app menu while work runs; ResetState and EndBurn send false to uncover it.
        Messenger.Default.Send<bool>(true, ViewAction.CoverMenu);
        MultiDownloadClient client = SingleDownloadClient.Instance;
        // Handlers are removed before Dispose and the completion handler is added again, so each
        // start has exactly one completion subscription. The progress handler is left off here, so
        // the config transfer does not move the bar; DownloadImage adds it for the archive.
        client.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(this.OnDownloadProgressChanged);
        client.DownloadFileCompleted -= new AsyncCompletedEventHandler(this.OnDownloadCompleted);
        client.Dispose();
        client.AutoReconnectTimes = -1;
        client.DownloadFileCompleted += new AsyncCompletedEventHandler(this.OnDownloadCompleted);
        client.DownloadFileAsync(configUrl, folder, fileName);
    }

    private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
        this.BurnProgress = e.ProgressPercentage;
    }

    private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
    {
        // A cancelled transfer ends here with no dialog and no state change.
        if (e.Cancelled)
        {
            return;
        }
        try
        {
            if (e.Error != null)
            {
                ProcessHelper.LogError(e.Error);
                this.HandleDownloadFailure();
                return;
            }
            // Both transfers finish here. If the file name has the config's suffix, the config is
            // parsed and the archive fetched; otherwise the archive has finished and is verified.
            if (SingleDownloadClient.Instance.FileName.EndsWith(RuntimeGuard.GetString(2051042113)))
            {
                this.DownloadImage();
            }
            else
            {
                this.VerifyImage();
            }
        }
        catch
        {
            // Any exception stops the timer and helper and marks step two failed on the UI thread.
            this.StopBurn();
            DispatcherHelper.SyncRunOnUI(new System.Action(this.MarkDownloadFailed));
        }
    }

    private void DownloadImage()
    {
        BurnPageViewModel.DownloadNameContext nameContext = new BurnPageViewModel.DownloadNameContext();
        SingleDownloadClient client = SingleDownloadClient.Instance;
        // A missing or unreadable config file counts as a failed download, which offers to retry
        // the same transfer.
        if (!File.Exists(client.FilePath))
        {
            ProcessHelper.LogInfo(client.FilePath + RuntimeGuard.GetString(2051055198));
            this.HandleDownloadFailure();
            return;
        }
        SytaRel.Models.ISOConfig config = SytaRel.Helper.SerializableHelper.JsonFileDerialize<SytaRel.Models.ISOConfig>(client.FilePath);
        if (config == null)
        {
            ProcessHelper.LogInfo(RuntimeGuard.GetString(2051055146));
            this.HandleDownloadFailure();
            return;
        }
        // The archive name is the base name of the config's FileName followed by the version,
        // joined with fixed strings, so each version gets its own file name.
        nameContext.archiveName = System.IO.Path.GetFileNameWithoutExtension(config.FileName) + RuntimeGuard.GetString(2051021783) + config.Version + RuntimeGuard.GetString(2051055127);
        // Files matching the base-name pattern but not this exact archive name are treated as
        // older versions and shredded; a file already named like the current archive is kept.
        List<string> staleFiles = System.IO.Directory.GetFiles(client.Folder, System.IO.Path.GetFileNameWithoutExtension(config.FileName) + RuntimeGuard.GetString(2051031794)).Where<string>(new System.Func<string, bool>(nameContext.IsOutdated)).ToList<string>();
        foreach (string item in staleFiles)
        {
            FileSystemTools.ShredFile(item);
        }
        client.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(this.OnDownloadProgressChanged);
        client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.OnDownloadProgressChanged);
        // The expected MD5 stays in the client's UserState until VerifyImage reads it.
        client.UserState = config.FileMD5;
        client.DownloadFileAsync(config.DownloadUrl, client.Folder, nameContext.archiveName);
    }

    private void VerifyImage()
    {
        ProcessHelper.LogInfo(RuntimeGuard.GetString(2051055128));
        string eventKey = RuntimeGuard.GetString(2051024734);
        SingleDownloadClient client = SingleDownloadClient.Instance;
        // A null UserState gives an empty expected hash, which fails the check below.
        string expectedMd5 = ((client.UserState == null) ? string.Empty : client.UserState.ToString());
        string actualMd5 = SystemInfo.HashFileMd5(client.FilePath);
        // Both hashes must be non-blank; they are compared trimmed and ignoring case, so "ABC"
        // matches " abc ".
        if (!string.IsNullOrWhiteSpace(expectedMd5) && !string.IsNullOrWhiteSpace(actualMd5) && actualMd5.Trim().Equals(expectedMd5.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            AnalyticsReporter.ReportCoreEventSynced(OperationKind.PEBurn, EventLevel.Event, 0, EventCategory.PECreate, AnalyticsEvent.PECreate_DownloadStatus, new Dictionary<string, string> { { RuntimeGuard.GetString(2051041992), eventKey }, { RuntimeGuard.GetString(2051020861), RuntimeGuard.GetString(2051026736) } }, false, false);
            this.StartBurn(client.FilePath);
            return;
        }
        ProcessHelper.LogInfo(RuntimeGuard.GetString(2051055614) + expectedMd5 + RuntimeGuard.GetString(2051055575) + actualMd5 + RuntimeGuard.GetString(2051047194));
        AnalyticsReporter.ReportCoreEventSynced(OperationKind.PEBurn, EventLevel.Event, 0, EventCategory.PECreate, AnalyticsEvent.PECreate_DownloadStatus, new Dictionary<string, string> { { RuntimeGuard.GetString(2051041992), eventKey }, { RuntimeGuard.GetString(2051020861), RuntimeGuard.GetString(2051055525) } }, false, false);
        // A mismatching archive is shredded, so a retry from HandleDownloadFailure downloads it
        // again instead of re-checking the same bytes.
        FileSystemTools.ShredFile(client.FilePath);
        this.HandleDownloadFailure();
    }

    private void StartBurn(string imagePath)
    {
        BurnPageViewModel.BurnContext burnContext = new BurnPageViewModel.BurnContext();
        burnContext.owner = this;
        burnContext.filePath = imagePath;
        ProcessHelper.LogInfo(RuntimeGuard.GetString(2051055531));
        this.BurnStatus = App.DownloadAction.Burn;
        this.BurnProgress = 0;
        // Worked example: at 0.65 per tick, tick 153 takes the bar from 98.8 to 99.45 and the next
        // tick clamps it to 99. 600 ticks at 1000 ms gives about ten minutes before the timer
        // stops the helper.
        this.progressStep = 0.65;
        this.remainingTicks = 600;
        this.burnTimer.Start();
        // LongRunning because Run blocks until the helper program exits.
        System.Threading.Tasks.Task.Factory.StartNew(new System.Action(burnContext.Run), System.Threading.Tasks.TaskCreationOptions.LongRunning);
    }

    private void OnTimerElapsed(object sender, ElapsedEventArgs e)
    {
        // The countdown happens before the clamp, so the timeout still fires while progress is
        // pinned at 99. Elapsed is raised on a pool thread.
        this.remainingTicks--;
        if (this.remainingTicks <= 0)
        {
            this.StopBurn();
            return;
        }
        if (BurnProgress >= 99)
        {
            BurnProgress = 99;
            return;
        }
        BurnProgress += this.progressStep;
    }

    private void StopBurn()
    {
        // The timer is stopped, not disposed, so StartBurn can restart it. The helper is killed by
        // process name, which makes Run's wait return; errors are ignored because teardown calls
        // this even when nothing is running.
        try
        {
            if (this.burnTimer != null)
            {
                this.burnTimer.Stop();
            }
            string processName = RuntimeGuard.GetString(2051078277);
            NativeMethods2.StopProcess(processName);
        }
        catch
        {
        }
    }

    private void HandleDownloadFailure()
    {
        AnalyticsReporter2.ReportLevelEvent(true, FailureReason.DownloadFail);
        if (DialogHelper.ShowImageMessage(App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051055500)), App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051055459)), App.LanguageSettings.GetLocalizedString(RuntimeGuard.GetString(2051042342)), NoticeType.RetryCancel))
        {
            // Retry repeats the last transfer from the client's Url, Folder and FileName (config
            // or archive, whichever failed), and the completion handler is still attached, so the
            // chain resumes from that stage.
            SingleDownloadClient client = SingleDownloadClient.Instance;
            if (client != null)
            {
                client.Dispose();
                client.DownloadFileAsync(client.Url, client.Folder, client.FileName);
            }
        }
        else
        {
            // Cancel reports the outcome and marks step two failed without touching step three.
            AnalyticsReporter.ReportCoreEventSynced(OperationKind.PEBurn, EventLevel.Event, 0, EventCategory.PECreate, AnalyticsEvent.PECreate_DownloadStatus, new Dictionary<string, string> { { RuntimeGuard.GetString(2051041992), RuntimeGuard.GetString(2051024734) }, { RuntimeGuard.GetString(2051020861), RuntimeGuard.GetString(2051055481) } }, false, false);
            DispatcherHelper.SyncRunOnUI(new System.Action(this.MarkDownloadCanceled));
        }
    }

    private string GetDownloadConfigUrl()
    {
        if (this.configFiles.ContainsKey(App.AppInfo.Instance.Trademark))
        {
            return App.AppConfig.Instance.DownloadConfigUrl + this.configFiles[App.AppInfo.Instance.Trademark];
        }
        // An unknown trademark falls back to the first file name the dictionary enumerates.
        return App.AppConfig.Instance.DownloadConfigUrl + System.Linq.Enumerable.First<string>(this.configFiles.Values);
    }

    private void ResetState()
    {
        // The menu is uncovered and the helper stopped first, before the steps and progress go
        // back to their start values.
        Messenger.Default.Send<bool>(false, ViewAction.CoverMenu);
        this.StopBurn();
        this.StepOneStatus = null;
        this.StepTwoStatus = null;
        this.StepThreeStatus = null;
        this.PEStep = App.WizardStep.StepOne;
        this.BurnStatus = App.DownloadAction.None;
        this.BurnProgress = 0;
        System.Timers.Timer timer = this.burnTimer;
        if (timer != null)
        {
            timer.Stop();
        }
        this.targetDrive = string.Empty;
        SingleDownloadClient client = SingleDownloadClient.Instance;
        if (client != null)
        {
            // Handlers are detached before Dispose, so no later completion or progress event from
            // this client reaches the page after a reset.
            client.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(this.OnDownloadProgressChanged);
            client.DownloadFileCompleted -= new AsyncCompletedEventHandler(this.OnDownloadCompleted);
            client.Dispose();
        }
    }

    private void ContactUs()
    {
        PurchaseFlow.ShowFeedback();
    }

    private void OpenCommonSolutions()
    {
        // The three guide openers differ only in the link key; the solutions and BIOS ones also
        // report a click, the video one does not.
        PurchaseFlow.OpenProductLink(GuideLinkType, RuntimeGuard.GetString(2051055434));
        AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.PE, AnalyticsEvent.PE_ClickSolution, null);
    }

    private void OpenBiosGuide()
    {
        PurchaseFlow.OpenProductLink(GuideLinkType, RuntimeGuard.GetString(2051055451));
        AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.PE, AnalyticsEvent.PE_ClickBIOS, null);
    }

    private void OpenVideoGuide()
    {
        PurchaseFlow.OpenProductLink(GuideLinkType, RuntimeGuard.GetString(2051055406));
    }

    private void OnDeviceChanged(DeviceEvent message)
    {
        // A plugged or unplugged device triggers a reload, which RefreshDevices ignores outside
        // step one.
        this.RefreshDevices();
    }

    private void LoadDevices()
    {
        lock (this.deviceLock)
        {
            BurnPageViewModel.DeviceRefreshContext refreshContext = new BurnPageViewModel.DeviceRefreshContext();
            refreshContext.owner = this;
            refreshContext.devices = TaskbarProgress.LoadDevices();
            DispatcherHelper.SyncRunOnUI(new System.Action(refreshContext.Apply));
        }
    }

    private void MarkDownloadFailed()
    {
        // Unlike a cancel, a failure also clears step three.
        this.StepTwoStatus = false;
        this.StepThreeStatus = null;
        this.BurnStatus = App.DownloadAction.None;
    }

    private void MarkDownloadCanceled()
    {
        this.StepTwoStatus = false;
        this.BurnStatus = App.DownloadAction.None;
    }

    private sealed class RefreshContext
    {
        /// <summary>
        /// Helper result mapped to BurnResult; starts as Fail.
        /// </summary>
        public BurnResult source;

        /// <summary>
        /// Raw exit code of the helper program; stays -1 if it never returns one.
        /// </summary>
        public int index;

        public BurnPageViewModel.BurnContext burnContext;

        /// <summary>
        /// Shows the outcome on the UI thread: the burn is ended, step three marked and the
        /// result reported; index holds the helper's exit code.
        /// </summary>
        public void Apply()
        {
            BurnPageViewModel owner = this.burnContext.owner;
            // EndBurn stops the timer first, so no later tick can pull the 100 set below back to
            // 99.
            this.burnContext.onComplete();
            if (this.source == BurnResult.Succeed)
            {
                owner.BurnProgress = 100;
            }
            // True only for Succeed; Fail and Cancel both mark step three failed.
            owner.StepThreeStatus = this.source == BurnResult.Succeed;
            AnalyticsReporter2.ReportBurnResult(this.source, true);
        }
    }

    private sealed partial class BurnContext
    {
        public BurnPageViewModel owner;

        public string filePath;

        /// <summary>
        /// Both filters are cached on first use by the ??= in Run.
        /// </summary>
        public System.Func<SytaRel.Models.DiskPartition, bool> firstFilter;

        public System.Func<SytaRel.Models.DiskPartition, bool> secondFilter;

        public System.Action onComplete;

        /// <summary>
        /// Runs on a worker thread. The helper program (mode 4) writes the image archive onto the
        /// chosen device's disk; its exit code is the BurnResult (StopBurn killing it gives -1, a
        /// failure). On success the rescue-system config is left on this PC's system partition
        /// (else its first local one), which the rescue system matches this PC's disk by.
        /// </summary>
        public void Run()
        {
            this.onComplete = this.EndBurn;
            DispatcherHelper.SyncRunOnUI(new System.Action(this.MarkBurning));
            // These defaults make an exception before the helper returns report a failure.
            RefreshContext result = new RefreshContext { burnContext = this, source = BurnResult.Fail, index = -1 };
            try
            {
                AnalyticsReporter.ReportCoreEvent(OperationKind.PEBurn, EventLevel.Event, 0, EventCategory.PECreate, AnalyticsEvent.PECreate_StartBurn, null);
                result.index = TaskbarProgress.RunCommandWithId(this.owner.burnDevice.Index, this.filePath);
                // Worked example: exit code 0 gives Succeed and 2 gives Cancel, while 7 or -1 are
                // not defined values and give Fail.
                result.source = System.Enum.IsDefined(typeof(BurnResult), result.index) ? (BurnResult)result.index : BurnResult.Fail;
                if (result.source == BurnResult.Succeed)
                {
                    List<SytaRel.Models.DiskPartition> partitions = App.DiskScanner.Instance.LocalPartitons;
                    PartitionContext target = new PartitionContext
                    {
                        partition = partitions.FirstOrDefault(this.firstFilter ?? (this.firstFilter = this.IsSystemPartition)) ?? partitions.FirstOrDefault(this.secondFilter ?? (this.secondFilter = this.IsLocalMounted))
                    };
                    if (target.partition != null)
                    {
                        DiskConfigStore.WriteConfig(target.partition.MountPoint);
                    }
                }
            }
            catch (System.Exception exception)
            {
                // The exception is logged and execution falls through, so Apply still runs and the
                // UI always leaves the burning state.
                ProcessHelper.LogError(exception);
            }
            DispatcherHelper.SyncRunOnUI(new System.Action(result.Apply));
        }

        private void MarkBurning()
        {
            // Runs on the UI thread before the helper starts: step two done, step three current.
            this.owner.StepTwoStatus = true;
            this.owner.PEStep = App.WizardStep.StepThree;
        }

        /// <summary>
        /// Whatever the result: the timer and helper are stopped and the menu uncovered.
        /// </summary>
        private void EndBurn()
        {
            this.owner.StopBurn();
            this.owner.BurnStatus = App.DownloadAction.None;
            Messenger.Default.Send<bool>(false, ViewAction.CoverMenu);
        }

        private bool IsSystemPartition(SytaRel.Models.DiskPartition partition)
        {
            return partition.IsSystemPartition && !string.IsNullOrWhiteSpace(partition.MountPoint);
        }

        private bool IsLocalMounted(SytaRel.Models.DiskPartition partition)
        {
            return !partition.IsExternal && !string.IsNullOrWhiteSpace(partition.MountPoint);
        }
    }

    private sealed class PartitionContext
    {
        /// <summary>
        /// The chosen partition, or null when neither filter matched.
        /// </summary>
        public SytaRel.Models.DiskPartition partition;
    }

    private sealed partial class DeviceRefreshContext
    {
        public System.Collections.Generic.List<SytaRel.Models.DeviceInfo> devices;

        public BurnPageViewModel owner;

        /// <summary>
        /// Hands a fresh device list to the page, keeping the selected device when it is still
        /// plugged in; the guide shows while no device can take the media.
        /// </summary>
        public void Apply()
        {
            // The previous selection is found again by Name; otherwise the first device is
            // selected, and a null list leaves nothing selected.
            string selected = this.owner.SelectedDevice?.Name;
            this.owner.Devices = this.devices;
            this.owner.SelectedDevice = this.devices?.FirstOrDefault(d => d.Name == selected) ?? this.devices?.FirstOrDefault();
            this.owner.DisplayGuide = this.devices == null || this.devices.Count == 0;
        }
    }

    private sealed partial class DownloadNameContext
    {
        public string archiveName;

        /// <summary>
        /// Every archive of the image but the one about to be written is an older version.
        /// </summary>
        public bool IsOutdated(string file)
        {
            return !string.Equals(System.IO.Path.GetFileName(file), this.archiveName, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}

/// <summary>
/// The rescue-media helper's exit code for a write: the archive written, the device not formatted,
/// or the archive not unpacked onto it.
/// </summary>
public enum BurnResult
{
    /// <summary>
    /// Values are 0, 1 and 2 in declaration order; Run maps helper exit codes onto them, and any
    /// other code becomes Fail.
    /// </summary>
    Succeed,
    Fail,
    Cancel
}
