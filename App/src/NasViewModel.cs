using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows;
using SytaRel;
using SytaRel.Models;
using SytaRel.Enumerations;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;
using App;

#region Nas
public sealed partial class NasViewModel : ViewModelBase2
{
    private bool _isDisplayNasRaid = false;
    private bool _isNas = false;
    private bool _isDisplayNas = false;
    private int _nasCount = 0;
    private bool _isDisplayConnect = false;
    private bool _isDisplayVolume = false;
    private NasConnect  _mannual = null;
    private bool _enableConnect = false;
    private bool _isConnecting = false;
    private bool _isConnectFailed = false;
    private int _nasVolumeCount = 0;
    private List<NASVoume> _volumes = null;
    private ErrorCode _errorCode = ErrorCode.ERROR_NO;
    private ConcurrentCollection<UpnpDevice> _nasDevices = new ConcurrentCollection<UpnpDevice>(new ObservableCollection<UpnpDevice>());
    private readonly Dictionary<string, string> _ipAddressDic = new Dictionary<string, string>();
    private CancellationTokenSource scanCancel = new CancellationTokenSource();
    private AutoResetEvent InScan_Event = new AutoResetEvent(false);
    private long _isVisible = 0;
    private Task Scan_Task = null;
    public NasViewModel()
    {
        // Runs for the life of the view model. It does one discovery pass at once, then one more
        // each time InScan_Event is signalled.
        Task.Factory.StartNew(ManualScan, TaskCreationOptions.LongRunning);
    }
    public DelegateCommand ExecuteNas => new DelegateCommand(ExecuteNasCommand);
    public DelegateCommand ExecuteRaid => new DelegateCommand(ExecuteRaidCommand);
    public DelegateCommand ExecuteRefreshDisk => new DelegateCommand(ExecuteRefreshDiskCommand);
    public DelegateCommand ExecuteJoinNas => new DelegateCommand(ExecuteJoinNasCommand);
    public DelegateCommand<object> ExecuteLoaded => new DelegateCommand<object>(ExecuteLoadedCommand);
    public DelegateCommand ExecuteManulConnect => new DelegateCommand(ExecuteManulConnectCommand);
    public DelegateCommand<object> ExecuteDeviceChanged => new DelegateCommand<object>(ExecuteDeviceChangedCommand);
    public DelegateCommand ExecuteSSHNotOpen => new DelegateCommand(ExecuteSSHNotOpenCommand);
    public DelegateCommand ExecuteTextChanged => new DelegateCommand(ConnectionTextChanged);
    public DelegateCommand ExecuteConnect => new DelegateCommand(ExecuteConnectCommand);
    public DelegateCommand ExecuteCancelConnect => new DelegateCommand(ExecuteCancelConnectCommand);
    public DelegateCommand ExecuteRefreshVolume => new DelegateCommand(ExecuteRefreshVolumeCommand);
    public DelegateCommand<object> ExecuteNASScan => new DelegateCommand<object>(ExecuteNasScanCommand);
    public ConcurrentCollection<UpnpDevice> NasDevices { get { return _nasDevices; } set { if (_nasDevices != value) { _nasDevices = value; RaisePropertyChanged(() => NasDevices); } } }
    public bool DisplayNasRaid { get { return _isDisplayNasRaid; } set { if (_isDisplayNasRaid != value) { _isDisplayNasRaid = value; RaisePropertyChanged(() => DisplayNasRaid); } } }
    public bool EnableNas { get { return _isNas; } set { if (_isNas != value) { _isNas = value; RaisePropertyChanged(() => EnableNas); } } }
    public bool DisplayNAS { get { return _isDisplayNas; } set { if (_isDisplayNas != value) { _isDisplayNas = value; RaisePropertyChanged(() => DisplayNAS); } } }
    public int NasDeviceCount { get { return _nasCount; } set { if (_nasCount != value) { _nasCount = value; RaisePropertyChanged(() => NasDeviceCount); } } }
    public bool DisplayConnect { get { return _isDisplayConnect; } set { if (_isDisplayConnect != value) { _isDisplayConnect = value; RaisePropertyChanged(() => DisplayConnect); } } }
    public bool DisplayVolume { get { return _isDisplayVolume; } set { if (_isDisplayVolume != value) { _isDisplayVolume = value; RaisePropertyChanged(() => DisplayVolume); } } }
    public NasConnect Connect { get { return _mannual; } set { if (_mannual != value) { _mannual = value; RaisePropertyChanged("Connect"); } } }
    public bool EnableConnect { get { return _enableConnect; } set { if (_enableConnect != value) { _enableConnect = value; RaisePropertyChanged(() => EnableConnect); } } }
    public bool IsConnecting { get { return _isConnecting; } set { if (_isConnecting != value) { _isConnecting = value; RaisePropertyChanged(() => IsConnecting); } } }
    public bool IsConnectFailed { get { return _isConnectFailed; } set { if (_isConnectFailed != value) { _isConnectFailed = value; RaisePropertyChanged(() => IsConnectFailed); } } }
    public int NasVolumeCount { get { return _nasVolumeCount; } set { if (_nasVolumeCount != value) { _nasVolumeCount = value;RaisePropertyChanged(() => NasVolumeCount); } } }
    public List<NASVoume> NASVoumes { get { return _volumes; } set { if (_volumes != value) { _volumes = value; RaisePropertyChanged(() => NASVoumes); } } }
    public ErrorCode ErrorCode { get { return _errorCode; } set { if (_errorCode != value) { _errorCode = value; RaisePropertyChanged(() => ErrorCode); } } }
    /// <summary>
    /// Read by the background Scan loop and written from the UI thread, so a long is used through
    /// Interlocked, with 1 for visible and 0 for hidden.
    /// </summary>
    public bool IsVisibled { get { return Interlocked.Read(ref _isVisible) == 1; } private set { Interlocked.Exchange(ref _isVisible, value ? 1 : 0); } }

    private void ExecuteNasCommand()
    {
        EnableNas = true;
        DisplayNasRaid = true;
        AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.NASandRAID,
                            AnalyticsEvent.NASandRAID_Click_NASEntry, null);
    }

    private void ExecuteRaidCommand()
    {
        EnableNas = false;
        DisplayNasRaid = true;
        AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.NASandRAID,
                            AnalyticsEvent.NASandRAID_Click_RAIDEntry, null);
    }
    
    private void ExecuteRefreshDiskCommand()
    {
        Messenger.Default.Send(ViewAction.RefreshRaid, (object)ViewAction.RefreshRaid);
        AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.RAID,
                            AnalyticsEvent.RAID_Click_RAIDRefresh, null);
    }

    private void ExecuteJoinNasCommand()
    {
        DisplayNAS = true;
        AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.NAS,
                           AnalyticsEvent.NAS_Click_NAS, null);
    }

    private void ExecuteLoadedCommand(object parameter)
    {
        // Loaded can fire more than once for the same element. Removing the handler first keeps
        // exactly one subscription, so each visibility change starts at most one Scan.
        if (!(parameter is UIElement element)) { return; }
        element.IsVisibleChanged -= Element_IsVisibleChanged;
        element.IsVisibleChanged += Element_IsVisibleChanged;
    }

    private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        try
        {
            // A non-bool NewValue is treated as hidden.
            var isVisibled = e.NewValue is bool value ? value : false;
            if (isVisibled)
            {
                IsVisibled = true;
                // Starts the 20-second ticker only when none is running. A ticker that is still
                // sleeping after a quick hide and show is still Running, so it simply continues.
                if (Scan_Task is null || Scan_Task.Status != TaskStatus.Running)
                {
                    Scan_Task = Task.Factory.StartNew(Scan, TaskCreationOptions.LongRunning);
                }
            }
            else
            {
                // Scan does not stop at once. It exits when it next checks the flag after its
                // current sleep, which can take up to 20 seconds.
                IsVisibled = false;
            }
        }
        catch (Exception)
        {
            // Any failure here stops periodic refresh until the element becomes visible again.
            IsVisibled = false;
            return;
        }
    }

    private void ManualScan()
    {
        // Nothing in this class cancels scanCancel, so this loop keeps waiting for signals after
        // the view is hidden.
        while (!scanCancel.IsCancellationRequested)
        {
            NasScan();
            // AutoResetEvent lets one waiter through per Set. Signals raised while a pass is
            // running collapse into one, so passes never queue up.
            InScan_Event.WaitOne();
        }
    }

    private void Scan()
    {
        // While visible, this asks for a discovery pass about every 20 seconds. The first Set
        // happens immediately on becoming visible.
        while (IsVisibled)
        {
            InScan_Event.Set();
            Thread.Sleep(TimeSpan.FromSeconds(20));
        }
    }

    /// <summary>
    /// Makes NasDevices match the latest discovery result. Devices that disappeared are removed,
    /// and new IPs are appended. Devices already listed are kept as the same instances, so the
    /// user's selection survives a refresh.
    /// </summary>
    private void NasScan()
    {
        try
        {
            var curIpAddressDicitionary = UpnpDevice.DiscoverDevices();
            // ToList takes a snapshot, so removing devices below does not change the sequence
            // being filtered.
            var removeDevices = this.NasDevices.ToList().Where((item) => curIpAddressDicitionary.ContainsKey(item.IP) == false).ToArray();
            foreach (var device in removeDevices)
            {
                this.NasDevices.Remove(device);
                _ipAddressDic.Remove(device.IP);
            }
            // New devices are appended in IP string order. Devices already in the list keep their
            // position.
            foreach (var ip in curIpAddressDicitionary.Keys.OrderBy(r => r))
            {
                // _ipAddressDic is the record of IPs already in NasDevices and must be kept in
                // step with it. An IP is added only once, even if it was seen on an earlier pass.
                if (!_ipAddressDic.ContainsKey(ip))
                {
                    _ipAddressDic.Add(ip, string.Empty);
                    this.NasDevices.Add(curIpAddressDicitionary[ip]);
                }
            }
            // The count is taken on this thread before dispatching, so the UI shows the size after
            // this pass, not a later one.
            var counts = NasDevices.Count;
            DispatcherHelper.AsyncRunOnUI(() =>
            {
                NasDeviceCount = counts;
            });
        }
        catch (Exception)
        {
        }

    }

    private void ExecuteDeviceChangedCommand(object parameter)
    {
        if (!(parameter is UpnpDevice device)) { return; }
        if (device == null) { return; }
        // A saved connection is matched by IP, ignoring case and surrounding spaces on the device
        // IP. It is copied, so edits in the form do not change the saved entry until a connect
        // succeeds elsewhere. If nothing matches, the form starts with only the IP filled in.
        Connect = SytaRel.Models.ReInfo.Instance.NasConnects?.FirstOrDefault((r) => string.Compare(r.IpAddress, device.IP.Trim(), StringComparison.OrdinalIgnoreCase) == 0)?.Copy() ?? new NasConnect() { IpAddress = device.IP };
        ConnectionClear();
        // This runs after Connect is replaced, so the Connect button reflects the prefilled
        // fields.
        ConnectionTextChanged();
        DisplayConnect = true;
        AnalyticsReporter.ReportCoreEvent(OperationKind.Null,
                                EventLevel.Event,
                                0, EventCategory.NAS,
                                AnalyticsEvent.NAS_Click_Manual,
                                new Dictionary<string, string>
                                {
                                             { "Error",NasDevices.Count>0?"NoError": "NoNas"}
                                });
    }
    private void ExecuteManulConnectCommand()
    {
        // A connection typed by hand starts from an empty form.
        Connect = new NasConnect();
        ConnectionClear();
        ConnectionTextChanged();
        DisplayConnect = true;
    }

    private void ConnectionClear()
    {
        IsConnectFailed = false;
        IsConnecting = false;
        DisplayVolume = false;
        EnableConnect = false;
        ErrorCode = ErrorCode.ERROR_NO;
        NASVoumes = null;
    }

    private void ConnectionTextChanged()
    {
        IsConnectFailed = false;
        ErrorCode = ErrorCode.ERROR_NO;
        // Connect must be non-null here. The button is enabled only when all four fields contain
        // non-whitespace text.
        EnableConnect = !string.IsNullOrWhiteSpace(Connect.IpAddress) &&
                                          !string.IsNullOrWhiteSpace(Connect.Port) &&
                                          !string.IsNullOrWhiteSpace(Connect.Account) &&
                                          !string.IsNullOrWhiteSpace(Connect.Pwd);
    }

    private void ExecuteSSHNotOpenCommand()
    {
        Messenger.Default.Send(HelpTopic.SSHHelp);
    }

    private void ExecuteConnectCommand()
    {
        if (Connect == null) { return; }
        // Blocks a second connection attempt while one is in progress.
        if (IsConnecting) { return; }
        AnalyticsReporter.ReportCoreEvent(OperationKind.Null,
                            EventLevel.Event,
                            0, EventCategory.NAS,
                            AnalyticsEvent.NAS_Click_ManualConnect, null);

        // Checks the address format and that the port is an integer before any network work.
        // Failure is reported as ERROR_START_SERVER, and the menu is not covered.
        if (!NetworkHelper.MatchesSecondaryPattern(Connect.IpAddress.Trim()) || !int.TryParse(Connect.Port.Trim(), out int port))
        {
            IsConnectFailed = true;
            ErrorCode = ErrorCode.ERROR_START_SERVER;
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null,
                                EventLevel.Event,
                                0, EventCategory.NAS,
                                AnalyticsEvent.NAS_Result_ManualConnect,
                                new Dictionary<string, string>
                                {
                                             { "Error","SSHPortBlocked"},
                                             { "ErrorCode",$"E{(int)ErrorCode}"},
                                             { "IsRemember", Connect.IsRemembered ? "YES" : "NO" }
                                });
            return;
        }
        // Covers the menu for the duration of the attempt.
        Messenger.Default.Send(true, (object)ViewAction.CoverMenu);
        IsConnecting = true;
        IsConnectFailed = false;
        ErrorCode = ErrorCode.ERROR_NO;
        var connectTask = Task.Factory.StartNew(() =>
        {
            // The connection call blocks, so it runs on its own long-running thread to keep the UI
            // responsive.
            NasScanClient.GetInstance().Connection(Connect.IpAddress.Trim(), port, Connect.Account.Trim(), Connect.Pwd.Trim(), Connect.IsRemembered, out Reason err);
            return err;
        }, TaskCreationOptions.LongRunning
         );
        // ConfigureAwait(true) resumes on the captured context, so the property changes below
        // happen on the UI thread when connect was started from there.
        connectTask.ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
        {
            // Cleared before the result is handled, so a new attempt is possible in every outcome,
            // including cancel.
            IsConnecting = false;
            var err = connectTask.GetAwaiter().GetResult();
            var KPMMessage = AnalyticsEvent.NAS_Result_ManualConnect;
            switch (err)
            {
                case Reason.ERROR_NO:
                    Messenger.Default.Send(HelpTopic.NasConnected);
                    NASVoumes = NasScanClient.GetInstance().GetVolumes();
                    ErrorCode = ErrorCode.ERROR_NO;
                    AnalyticsReporter.ReportCoreEvent(OperationKind.Null,
                                        EventLevel.Error,
                                        2, EventCategory.NAS,
                                        AnalyticsEvent.NAS_Result_ManualConnect,
                                        new Dictionary<string, string>
                                        {
                                             { "Error","NoError"},
                                             { "ErrorCode",$"E{(int)ErrorCode}"},
                                             { "IsRemember", Connect.IsRemembered ? "YES" : "NO" }
                                        });
                    // Success returns early, so IsConnectFailed stays false and the shared failure
                    // report below is skipped.
                    return;
                case Reason.ERROR_SMB_LOGIN_FAIL:
                    ErrorCode = ErrorCode.ERROR_SMB_LOGIN_FAIL;
                    Messenger.Default.Send(new TSKPMWindowEvents { SytaRelClientMessages = SytaRelClientMsg.None, MessageId = MessageIds.AuthorizationAlert });
                    KPMMessage = AnalyticsEvent.NAS_Result_ManualConnect;
                    break;
                case Reason.ERROR_SSH_LOGIN_FAIL:
                    ErrorCode = ErrorCode.ERROR_SSH_LOGIN_FAIL;
                    KPMMessage = AnalyticsEvent.NAS_Result_ManualConnect;
                    break;
                case Reason.ERROR_CAN_NOT_REACH:
                    ErrorCode = ErrorCode.ERROR_CAN_NOT_REACH;
                    KPMMessage = AnalyticsEvent.NAS_Result_ManualConnect;
                    break;
                case Reason.ERROR_NET_IS_UNCONNECTED:
                case Reason.ERROR_INVALID_HOST:
                    ErrorCode = ErrorCode.ERROR_INVALID_HOST;
                    KPMMessage = AnalyticsEvent.NAS_Result_ManualConnect;
                    break;
                case Reason.ERROR_TIMEOUT:
                    ErrorCode = ErrorCode.ERROR_TIMEOUT;
                    KPMMessage = AnalyticsEvent.NAS_Result_ManualConnect;
                    break;
                case Reason.ERROR_CANCEL:
                    // A cancel shows no error and sends no result event.
                    IsConnectFailed = false;
                    return;
                default:
                    ErrorCode = ErrorCode.ERROR_UNKNOW;
                    KPMMessage = AnalyticsEvent.NAS_Result_ManualConnect;
                    break;
            }
            // Reached only for the error cases that break out of the switch. It shows the error
            // state that ErrorCode has just selected.
            IsConnectFailed = true;
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null,
                                EventLevel.Error,
                                2, EventCategory.NAS,
                                KPMMessage,
                                new Dictionary<string, string>
                                {
                                             { "Error",$"NasNet:{err}"},
                                             { "ErrorCode",$"E{(int)ErrorCode}"},
                                             { "IsRemember", Connect.IsRemembered ? "YES" : "NO" }
                                });
        });
    }

    private void ExecuteCancelConnectCommand()
    {
        // IsConnecting is cleared immediately, so Connect can be pressed again without waiting for
        // the pending task to finish.
        IsConnecting = false;
        NasScanClient.GetInstance().Dispose();
    }

    private void ExecuteRefreshVolumeCommand()
    {
        Messenger.Default.Send(true, (object)ViewAction.RefreshNAS);
        var volumeTask = Task.Factory.StartNew(() =>
        {
            // Connect is read on the worker thread, so changing the form while this runs affects
            // the values that are sent.
            NasScanClient.GetInstance().Connection(Connect.IpAddress.Trim(), Connect.Port.Trim(), Connect.Account.Trim(), Connect.Pwd.Trim(), Connect.IsRemembered, out Reason err);
            return err;
        }, TaskCreationOptions.LongRunning
          );
        volumeTask.ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
       {
           var err = volumeTask.GetAwaiter().GetResult();
           switch (err)
           {
               case Reason.ERROR_NO:
                   // The reconnect reads the volumes anew; the list shown must be the client's,
                   // where the scan looks for the chosen one.
                   NASVoumes = NasScanClient.GetInstance().GetVolumes();
                   ErrorCode = ErrorCode.ERROR_NO;
                   break;
               case Reason.ERROR_SMB_LOGIN_FAIL:
                   ErrorCode = ErrorCode.ERROR_SMB_LOGIN_FAIL;
                   Messenger.Default.Send(new TSKPMWindowEvents { SytaRelClientMessages = SytaRelClientMsg.None, MessageId = MessageIds.AuthorizationAlert });
                   break;
               case Reason.ERROR_SSH_LOGIN_FAIL:
                   ErrorCode = ErrorCode.ERROR_SSH_LOGIN_FAIL;
                   break;
               case Reason.ERROR_CAN_NOT_REACH:
                   ErrorCode = ErrorCode.ERROR_CAN_NOT_REACH;
                   break;
               case Reason.ERROR_NET_IS_UNCONNECTED:
               case Reason.ERROR_INVALID_HOST:
                   ErrorCode = ErrorCode.ERROR_INVALID_HOST;
                   break;
               case Reason.ERROR_TIMEOUT:
                   ErrorCode = ErrorCode.ERROR_TIMEOUT;
                   break;
               default:
                   ErrorCode = ErrorCode.ERROR_UNKNOW;
                   break;
           }
       });
    }

    private void ExecuteNasScanCommand(object parameter)
    {
        if (!(parameter is NASVoume volume)) { return; }
        if (volume == null) { return; }
        // Clears every volume the client holds before marking the chosen one, so only one volume
        // is selected when the scan starts.
        foreach (var nasvolume in NasScanClient.GetInstance().GetVolumes())
        {
            nasvolume.IsSelected = false;
        }
        volume.IsSelected = true;
        // The scan settings are set before navigating so the NAS scan page reads them.
        ScanState.SetPartitionType(DiskPartitionType.NAS);
        ScanState.IsEnhancedVideoScan = false;
        AnalyticsReporter2.ReportDiskSummary(volume.PartitionFileType, "NAS", "SendSourceType");
        MainViewModel.Instance.NavigateTo(ScanTask.ScanNAS);
        DisplayConnect = false;
        DisplayNAS = false;
        // This resets the connection state after leaving, so reopening the form starts clean.
        ConnectionClear();
    }
}
#endregion

/// <summary>
/// Asks the shell to show an alert window (the NAS sign-in refused).
/// </summary>
public sealed class TSKPMWindowEvents
{
    public SytaRelClientMsg SytaRelClientMessages { get; set; }

    public MessageIds MessageId { get; set; }
}

public enum SytaRelClientMsg
{
    None
}

public enum MessageIds
{
    AuthorizationAlert
}
