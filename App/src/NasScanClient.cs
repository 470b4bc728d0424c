/*
 * Acts as a single shared client for an external NAS scanning engine, linked by named pipes and
 * memory-mapped files. Short JSON commands are Base64-wrapped and written to inPipe, and each
 * reply is read from outPipe, PrimaryPipe or SecondaryPipe depending on the request. Larger
 * protobuf payloads go through mapped views as a frame: a 4-byte mark, a 4-byte length, then the
 * body. Connection calls StartServer and then ReceiveVolumes, and StartScan relies on the begin
 * map they open. A background reader task waits on a named event, parses progress and status
 * frames from that map and raises the listener callbacks, while Dispose cancels the reader and
 * releases every handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App;
using SytaRel;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Enumerations;
using SytaRel.Models.PipeMsg;

public sealed partial class NasScanClient : PipeClientBase2
{
    /// <summary>
    /// Access mask passed to OpenEvent for both scan events in StartScan.
    /// </summary>
    private const uint EventAllAccess = 0x1F0003;

    /// <summary>
    /// Values placed in PipeMsg.Cmd; each public operation or Send* helper picks exactly one of
    /// them before writing to inPipe.
    /// </summary>
    private const sbyte CmdConfigServer = 1;
    private const sbyte CmdScanDevice = 2;
    private const sbyte CmdStartScan = 3;
    private const sbyte CmdPauseScan = 4;
    private const sbyte CmdStopScan = 5;
    private const sbyte CmdRecoverFile = 6;
    private const sbyte CmdPreviewFile = 7;
    private const sbyte CmdReset = 9;
    private const sbyte CmdResumeScan = 10;

    /// <summary>
    /// Values of the first int32 of a frame the engine writes into the begin map; ReadMessageFunc
    /// dispatches on them and ignores any other value.
    /// </summary>
    private const int MsgScanStatus = 1;
    private const int MsgScanBuffer = 4;
    private const int MsgScanProgress = 5;

    /// <summary>
    /// Listener lists filled through the Add/Remove methods; they are raised mostly from the reader
    /// task, so handlers run off the thread that registered them.
    /// </summary>
    private event Action<double> _scanProgressChangedAction;
    private event Action<TaskState, int> _scanStatusChangedAction;
    private event Action _scanEndAction;

    // Pipe引用（使用 NamedPipeClientStream）
    protected NamedPipeClientStream PrimaryPipe;
    // 每次读取开始
    protected NamedPipeClientStream SecondaryPipe;

    // 共享内存映射（用于接收大量指令数据，带宽大）
    private MemoryMappedFile _beginMappedFile;
    // 共享内存映射（用于发送大量指令数据，带宽大）
    private MemoryMappedFile _endMappedFile;
    // 共享内存映射（用于发送小量指令数据，实时发送，带宽小）
    private MemoryMappedFile _msgEndMappedFile;
    // 读取视图
    private MemoryMappedViewStream _beginStream;
    // 发送视图
    private MemoryMappedViewStream _endStream;
    // 发送小量指令视图
    private MemoryMappedViewStream _msgEndStream;

    /// <summary>
    /// Owns the reader task started by StartScan; a null or cancelled source means no reader is
    /// running. StartScan, Dispose and the reader's cleanup all touch it under _scanedListLock.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    // NAS卷
    private List<NASVoume> _nasVolumes;

    /// <summary>
    /// Lazily created by GetInstance; the constructor is private, so this is the only instance.
    /// </summary>
    private static NasScanClient _instance;
    private static readonly object _instanceLock = new object();

    /// <summary>
    /// Previews and recoveries each reuse one shared map view and read their reply from their own
    /// pipe, so each kind is serialised by its own lock.
    /// </summary>
    private readonly object _contentLock = new object();
    private readonly object _recoveryLock = new object();
    // IPC 事件句柄的值
    private volatile IntPtr _dataReadyEvent = IntPtr.Zero;
    // IPC 事件句柄的值
    private IntPtr _dataReadEvent = IntPtr.Zero;

    // 扫描文件列表
    private readonly object _scanedListLock = new object();
    /// <summary>
    /// Volume UUIDs for the current scan; StartScan replaces the contents, and the second pass
    /// started from ScanProcessNotify sends the same list again.
    /// </summary>
    private readonly List<string> _scanedFileList = new List<string>();

    // 记录当前扫描模式
    private long _scanType;
    /// <summary>
    /// 0 during the first scan pass and 3 during the second, set by ScanProcessNotify. It is read
    /// on the reader task and written on caller threads, hence the Interlocked access.
    /// </summary>
    public long ScanType
    {
        get => Interlocked.Read(ref _scanType);
        private set => Interlocked.Exchange(ref _scanType, value);
    }

    // 记录当前扫描状态
    private long _scanStatus = (long)TaskState.Stop;

    /// <summary>
    /// Stored as a long so Interlocked can read and write it atomically from the reader task,
    /// caller threads and the pool tasks.
    /// </summary>
    public TaskState ScanStatus
    {
        get => (TaskState)Interlocked.Read(ref this._scanStatus);
        private set => Interlocked.Exchange(ref this._scanStatus, (long)value);
    }

    // The thread running Connection; a Dispose from any other thread meanwhile is a cancel.
    private volatile Thread _connectThread;
    /// <summary>
    /// Set by Dispose when it runs on a thread other than _connectThread, so Connection reports
    /// ERROR_CANCEL whatever code StartServer or ReceiveVolumes returned.
    /// </summary>
    private volatile bool _connectCanceled;

    private NasScanClient()
    {
    }

    /// <summary>
    /// Each Add/Remove pair combines or removes a delegate on a private event, so only this class
    /// can raise it.
    /// </summary>
    public void AddProgressListener(Action<double> action)
    {
        _scanProgressChangedAction += action;
    }

    public void RemoveProgressListener(Action<double> action)
    {
        _scanProgressChangedAction -= action;
    }

    public void AddStatusListener(Action<TaskState, int> action)
    {
        _scanStatusChangedAction += action;
    }

    public void RemoveStatusListener(Action<TaskState, int> action)
    {
        _scanStatusChangedAction -= action;
    }

    public void AddScanEndListener(Action action)
    {
        _scanEndAction += action;
    }

    public void RemoveScanEndListener(Action action)
    {
        _scanEndAction -= action;
    }

    public override string Name
    {
        // Resolved at runtime from the RuntimeGuard table and Base64-decoded; it prefixes the log
        // text written when a send fails.
        get { return DecodeBase64(RuntimeGuard.dpy(2051075044)); }
    }

    public override string InPipeName()
    {
        // Every pipe name joins a decoded base name, a second fixed piece and
        // NativeMethods2.InstanceId, so each instance id gets its own set of pipes.
        return DecodeBase64(RuntimeGuard.dpy(2051075069)) + RuntimeGuard.dpy(2051021783) + NativeMethods2.InstanceId;
    }

    public override string OutPipeName()
    {
        return DecodeBase64(RuntimeGuard.dpy(2051075038)) + RuntimeGuard.dpy(2051021783) + NativeMethods2.InstanceId;
    }

    public string GetPrimaryPipeName()
    {
        return DecodeBase64(RuntimeGuard.dpy(2051074947)) + RuntimeGuard.dpy(2051021783) + NativeMethods2.InstanceId;
    }

    public string GetSecondaryPipeName()
    {
        return DecodeBase64(RuntimeGuard.dpy(2051074932)) + RuntimeGuard.dpy(2051021783) + NativeMethods2.InstanceId;
    }

    public override string ProcessArguments()
    {
        // The instance id is the only argument; an unset id gives an empty string rather than
        // null.
        return NativeMethods2.InstanceId ?? string.Empty;
    }

    public override UInt32 GetBufferSize()
    {
        // Size of the reply buffer; every Send* helper takes one Read of at most this many bytes
        // as the whole reply.
        return 1024 * 1024;  // 1MB
    }

    public List<NASVoume> GetVolumes()
    {
        return _nasVolumes;
    }

    private void SetNasVolumes(List<NASVoume> volumes)
    {
        _nasVolumes = volumes;
    }

    public bool IsIdleOrPaused()
    {
        // ScanStatus == 0 compares against whichever TaskState member has the value 0.
        return ScanStatus == 0 || ScanStatus == TaskState.Pause;
    }

    public static NasScanClient GetInstance()
    {
        // Double-checked locking: the outer test skips the lock once the instance exists, and the
        // inner test stops two threads that both passed the outer test from each creating one.
        if (_instance == null)
        {
            lock (_instanceLock)
            {
                if (_instance == null)
                {
                    _instance = new NasScanClient();
                }
            }
        }

        return _instance;
    }

    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public ErrorCode StartServer(NASServerInfo server)
    {
        try
        {
            Dispose();
            if (!Connect())
            {
                return ErrorCode.ERROR_START_SERVER;
            }

            inPipe = new NamedPipeClientStream(RuntimeGuard.dpy(2051038082), InPipeName(), PipeDirection.InOut);
            outPipe = new NamedPipeClientStream(RuntimeGuard.dpy(2051038082), OutPipeName(), PipeDirection.InOut);
            if (!WaitForConnection(inPipe, GetTimeout()) || !WaitForConnection(outPipe, GetTimeout()))
            {
                return ErrorCode.ERROR_START_SERVER;
            }

            PrimaryPipe = new NamedPipeClientStream(RuntimeGuard.dpy(2051038082), GetPrimaryPipeName(), PipeDirection.InOut);
            SecondaryPipe = new NamedPipeClientStream(RuntimeGuard.dpy(2051038082), GetSecondaryPipeName(), PipeDirection.InOut);
            if (!WaitForConnection(PrimaryPipe, GetTimeout()) || !WaitForConnection(SecondaryPipe, GetTimeout()))
            {
                return ErrorCode.ERROR_START_SERVER;
            }

            _beginMappedFile = MemoryMappedFile.OpenExisting(RuntimeGuard.dpy(2051074905) + NativeMethods2.InstanceId, MemoryMappedFileRights.ReadWrite);
            // The view covers 32 MB plus 512 bytes, which leaves room for the 8-byte frame header
            // in front of a body.
            _beginStream = _beginMappedFile.CreateViewStream(0, 32 * 1024 * 1024 + 512, MemoryMappedFileAccess.ReadWrite);
            _beginStream.Seek(0, SeekOrigin.Begin);
            byte[] data = SerializableHelper.ProtoBufSerialize(new NASCommand
            {
                Type = NASCommandType.ConfigServer,
                ServerInfo = server,
            });
            // Frame layout: int32 mark 2, int32 body length, then the body; for example, a
            // 300-byte body fills bytes 0 to 307 of the view.
            byte[] StartMark = BitConverter.GetBytes(2);
            _beginStream.Write(StartMark, 0, StartMark.Length);
            byte[] datalen = BitConverter.GetBytes(data.Length);
            _beginStream.Write(datalen, 0, datalen.Length);
            _beginStream.Write(data, 0, data.Length);
            //发送指令
            string str = SerializableHelper.JsonSerializeCaseName(new PipeMsg<NASCommand>() { Cmd = CmdConfigServer });
            SendMessage<string>(str, out PipeMsg<string> rsp);
            if (rsp == null)
            {
                return ErrorCode.ERROR_START_SERVER;
            }

            // rsp.Code goes through its string form; a failed parse leaves code at the enum's zero
            // value.
            Enum.TryParse<ErrorCode>(rsp.Code.ToString(), out ErrorCode code);
            return code;
        }
        catch (Exception e)
        {
            ProcessHelper.LogError(e, RuntimeGuard.dpy(2051074872));
        }

        return ErrorCode.ERROR_PARAM;
    }

    public ErrorCode Connection(string ip, string port, string account, string pwd, bool isRemembered, out Reason err)
    {
        // A port that is not an integer fails at once with ERROR_START_SERVER, before Dispose or
        // any other connection step runs.
        if (!int.TryParse(port, out int value))
        {
            err = ToReason(ErrorCode.ERROR_START_SERVER);
            return ErrorCode.ERROR_START_SERVER;
        }
        return Connection(ip, value, account, pwd, isRemembered, out err);
    }

    /// <summary>
    /// Starts the NAS engine on the given server and reads its volumes (GetVolumes). A
    /// successful connection is remembered by IP, with its password only if isRemembered.
    /// </summary>
    public ErrorCode Connection(string ip, int port, string account, string pwd, bool isRemembered, out Reason err)
    {
        // Recording the thread lets a Dispose from elsewhere during the connect mark the attempt
        // as cancelled; the flag is cleared for this attempt.
        _connectThread = Thread.CurrentThread;
        _connectCanceled = false;
        ErrorCode code = StartServer(new NASServerInfo { Ip = ip, Port = port, Account = account, Pwd = pwd });
        if (code == ErrorCode.ERROR_NO)
        {
            code = ReceiveVolumes();
        }
        _connectThread = null;
        // The cancel flag overrides err even when code is ERROR_NO, so a cancelled connect is
        // never saved, yet the raw code is still returned.
        err = _connectCanceled ? Reason.ERROR_CANCEL : ToReason(code);
        if (err == Reason.ERROR_NO)
        {
            var connects = ReInfo.Instance.NasConnects ?? new List<NasConnect>();
            // Entries for the same IP are dropped case-insensitively before the new one goes to
            // the front; with [A, B] saved, reconnecting to B gives [B, A].
            connects.RemoveAll(r => string.Compare(r.IpAddress, ip, StringComparison.OrdinalIgnoreCase) == 0);
            connects.Insert(0, new NasConnect { IpAddress = ip, Port = port.ToString(), Account = account, Pwd = isRemembered ? pwd : string.Empty, IsRemembered = isRemembered });
            ReInfo.Instance.NasConnects = connects;
            ReInfo.Instance.Save();
        }
        return code;
    }

    /// <summary>
    /// The engine's codes that name a connection failure map to the Reason of that name; any
    /// other failure to a value no Reason names.
    /// </summary>
    public static Reason ToReason(ErrorCode code)
    {
        if (code == ErrorCode.ERROR_NO)
        {
            return Reason.ERROR_NO;
        }
        // The match is by member name; ERROR_NO is excluded here so only the first branch can
        // yield success.
        return Enum.TryParse(code.ToString(), out Reason reason) && reason != Reason.ERROR_NO ? reason : (Reason)(-1);
    }

    [HandleProcessCorruptedStateExceptions]
    [SecuritySafeCritical]
    public ErrorCode ReceiveVolumes()
    {
        try
        {
            //发送指令
            if (!IsProcessActive())
            {
                return ErrorCode.ERROR_START_SERVER;
            }

            string str = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>() { Cmd = CmdScanDevice });
            SendMessage<string>(str, out PipeMsg<string> rsp);

            if (rsp == null)
            {
                return ErrorCode.ERROR_PARAM;
            }

            Enum.TryParse<ErrorCode>(rsp.Code.ToString(), out ErrorCode code);
            if (code != 0)
            {
                return code;
            }

            //等待开始指令
            _beginStream.Seek(4, SeekOrigin.Begin);
            byte[] data = new byte[4];
            _beginStream.Read(data, 0, data.Length);
            int total_len = BitConverter.ToInt32(data, 0);

            data = new byte[total_len];
            int recv_len = 0;
            while (recv_len < total_len)
            {
                var len = _beginStream.Read(data, recv_len, total_len - recv_len);
                recv_len += len;
            }
            SetNasVolumes(DataParser.ParseNASVoume(data));
            return code;
        }
        catch (Exception e)
        {
            ProcessHelper.LogError(e, RuntimeGuard.dpy(2051074832));
        }

        return ErrorCode.ERROR_PARAM;
    }

    [HandleProcessCorruptedStateExceptions]
    [SecuritySafeCritical]
    public void StartScan(List<string> uuids)
    {
        try
        {
            _scanedFileList.Clear();
            _scanedFileList.AddRange(uuids);
            ProcessHelper.LogInfo(RuntimeGuard.dpy(2051074282));

            // The events are created once and reused by later scans until Dispose clears the
            // handles; a reader thread is started whenever none is running.
            if (_dataReadyEvent == IntPtr.Zero)
            {
                // Both event names embed the instance id. If either open fails, the status
                // listeners get Stop and the method returns before any reader is started.
                _dataReadyEvent = NativeMethods2.OpenEvent(EventAllAccess, 0, RuntimeGuard.dpy(2051074242) + NativeMethods2.InstanceId + RuntimeGuard.dpy(2051074265));
                _dataReadEvent = NativeMethods2.OpenEvent(EventAllAccess, 0, RuntimeGuard.dpy(2051074220) + NativeMethods2.InstanceId + RuntimeGuard.dpy(2051074265));

                if (_dataReadyEvent == IntPtr.Zero || _dataReadEvent == IntPtr.Zero)
                {
                    _scanStatusChangedAction?.Invoke(TaskState.Stop, (int)ErrorCode.ERROR_START_SERVER);
                    return;
                }
            }

            lock (_scanedListLock)
            {
                // A new reader starts only when none is running, so repeated scans share one
                // reader; the lock pairs with the reader's cleanup that clears this field.
                if (_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested)
                {
                    _cancellationTokenSource = new CancellationTokenSource();
                    // LongRunning gives the reader its own thread, because it blocks in
                    // WaitForSingleObject with no timeout.
                    Task.Factory.StartNew(() =>
                    {
                        // 读取文件线程指令
                        ReadMessageFunc();
                    }, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                }
            }

            ScanType = 0;
            StartScan();
        }
        catch (Exception e)
        {
            _scanStatusChangedAction?.Invoke(TaskState.Stop, (int)ErrorCode.ERROR_START_SERVER);
            ProcessHelper.LogError(e, RuntimeGuard.dpy(2051074234));
            _scanEndAction?.Invoke();
        }
    }

    /// <summary>
    /// Also called from ScanProcessNotify on the reader thread to start the second pass. The frame
    /// carries the UUIDs, the file-type filter and the current ScanType, and the reply to
    /// CmdStartScan is not checked.
    /// </summary>
    private void StartScan()
    {
        ScanStatus = TaskState.Start;
        _beginStream.Seek(0, SeekOrigin.Begin);
        byte[] msg = SerializableHelper.ProtoBufSerialize(new NASCommand()
        {
            Type = NASCommandType.StartScan,
            Uuids = _scanedFileList,
            FilterType = (int)DiskScanner.GetFileTypeFilterFlags(),
            ScanType = (int)ScanType,
        });

        byte[] buff = msg;
        byte[] StartMark = BitConverter.GetBytes(2);
        _beginStream.Write(StartMark, 0, StartMark.Length);
        byte[] datalen = BitConverter.GetBytes(buff.Length);
        _beginStream.Write(datalen, 0, datalen.Length);
        _beginStream.Write(buff, 0, buff.Length);

        //发送开始扫描指令
        string s = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>() { Cmd = CmdStartScan });
        SendMessage<string>(s, out PipeMsg<string> rsp);
    }

    public void PauseScan()
    {
        // With the engine process gone there is nothing to pause, so only scan-end is raised.
        // Otherwise the status changes at once and the command goes out on a pool task, so the
        // caller does not wait for the pipe round trip.
        if (!IsProcessActive())
        {
            _scanEndAction?.Invoke();
            return;
        }

        ScanStatus = TaskState.Pause;
        Task.Factory.StartNew(SendPauseCommand, TaskCreationOptions.PreferFairness);
    }

    public void ResumeScan()
    {
        if (!IsProcessActive())
        {
            _scanEndAction?.Invoke();
            return;
        }

        ScanStatus = TaskState.Start;
        Task.Factory.StartNew(SendResumeCommand, TaskCreationOptions.PreferFairness);
    }

    public void StopScan()
    {
        // Unlike Pause and Resume, the status is set to Stop before the process check, so it reads
        // Stop even when the engine is already gone.
        ScanStatus = TaskState.Stop;
        if (!IsProcessActive())
        {
            _scanEndAction?.Invoke();
            return;
        }

        Task.Factory.StartNew(SendStopCommand, TaskCreationOptions.PreferFairness);
    }

    public void AbortScan()
    {
        // Same as StopScan except that no scan-end callback is raised when the process is gone.
        ScanStatus = TaskState.Stop;
        if (!IsProcessActive())
        {
            return;
        }

        Task.Factory.StartNew(SendAbortCommand, TaskCreationOptions.PreferFairness);
    }

    [HandleProcessCorruptedStateExceptions]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    private void ReadMessageFunc()
    {
        var cts = _cancellationTokenSource;
        try
        {
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // 进度接收端
                    if (NativeMethods2.WaitForSingleObject(_dataReadyEvent, uint.MaxValue) != 0 || _beginMappedFile == null || _beginStream == null || _dataReadyEvent == IntPtr.Zero)
                    {
                        return;
                    }

                    _beginStream.Seek(0, SeekOrigin.Begin);
                    // 读取消息
                    byte[] data = new byte[4];
                    _beginStream.Read(data, 0, data.Length);
                    // Frame header: message type, then body length; the body is read in a loop
                    // because one Read may return fewer bytes.
                    int cmd = BitConverter.ToInt32(data, 0);
                    _beginStream.Read(data, 0, data.Length);
                    int len = BitConverter.ToInt32(data, 0);
                    data = new byte[len];
                    int begin = 0;
                    while (begin < len)
                    {
                        var l = _beginStream.Read(data, begin, len - begin);
                        begin += l;
                    }

                    if (len > 0)
                    {
                        if (cmd == MsgScanProgress)
                        {
                            var pro = DataParser.ParseNASCommon(data);
                            if (pro != null)
                            {
                                // The first pass reports raw progress; the second is scaled into
                                // 10 to 100, for example 50 becomes 10 + 45 = 55 and 100 stays
                                // 100.
                                _scanProgressChangedAction?.Invoke(ScanType == 0 ? pro.Progress : 10 + pro.Progress * 0.9);
                            }
                        }
                        else if (cmd == MsgScanStatus)
                        {
                            var pro = DataParser.ParseNASCommon(data);
                            // ScanProcessNotify returning true means the scan is over; the return
                            // still runs the finally below, so the last frame is acknowledged.
                            if (pro != null && ScanProcessNotify(pro))
                            {
                                return;
                            }
                        }
                        else if (cmd == MsgScanBuffer)
                        {
                            var pro = DataParseHelper.ParseNASBuffer(data);
                            if (pro != null)
                            {
                                _scanProgressChangedAction?.Invoke(ScanType == 0 ? pro.Progress : 10 + pro.Progress * 0.9);
                                if (ScanProcessNotify(pro))
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A bad frame is skipped rather than ending the reader; the finally still
                    // acknowledges it.
                    continue;
                }
                finally
                {
                    try
                    {
                        // Each frame, good or bad, is acknowledged by resetting the ready event
                        // and signalling the read event, so the engine is told the frame was
                        // consumed.
                        if (_dataReadyEvent != IntPtr.Zero)
                        {
                            NativeMethods2.ResetEvent(_dataReadyEvent);
                        }

                        if (_dataReadEvent != IntPtr.Zero)
                        {
                            NativeMethods2.SetEvent(_dataReadEvent);
                        }
                    }
                    catch { }
                }
            }
        }
        finally
        {
            try
            {
                // The field is cleared only if it still holds this task's source, so a newer
                // reader's source is left alone.
                lock (_scanedListLock)
                {
                    cts.Dispose();
                    if (_cancellationTokenSource == cts)
                    {
                        _cancellationTokenSource = null;
                    }
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Returns true when the reader should stop. Every terminal branch sets ScanStatus and waits on
    /// the parse queue before telling the status listeners. Only the logoff branch raises scan-end.
    /// A Complete status in the first pass returns false, because the second pass begins on this
    /// same reader.
    /// </summary>
    private bool ScanProcessNotify(NASCommon nAScommon)
    {
        //扫描状态
        if (nAScommon.Errcode == (int)ErrorCode.ERROR_SERVER_LOGOFF)
        {
            ScanStatus = TaskState.Stop;
            DataParseHelper.WaitQueueCompleted();
            _scanStatusChangedAction?.Invoke(ScanStatus, nAScommon.Errcode);
            _scanEndAction?.Invoke();
            ProcessHelper.LogInfo(string.Format(RuntimeGuard.dpy(2051074198), ScanType, nAScommon.Status, nAScommon.Errcode, DataParseHelper.ScanTotalFileCount));
            return true;
        }
        else if (nAScommon.Status == (int)TaskState.Stop)
        {
            ScanStatus = TaskState.Stop;
            DataParseHelper.WaitQueueCompleted();
            _scanStatusChangedAction?.Invoke(ScanStatus, nAScommon.Errcode);
            ProcessHelper.LogInfo(string.Format(RuntimeGuard.dpy(2051074198), ScanType, nAScommon.Status, nAScommon.Errcode, DataParseHelper.ScanTotalFileCount));
            return true;
        }
        else if (nAScommon.Status == (int)TaskState.Complete)
        {
            var err = (ErrorCode)nAScommon.Errcode;
            switch (err)
            {
                // 扫描通信错误
                case ErrorCode.ERROR_TIMEOUT:
                    {
                        ScanStatus = TaskState.Stop;
                        DataParseHelper.WaitQueueCompleted();
                        _scanStatusChangedAction?.Invoke(ScanStatus, nAScommon.Errcode);
                        ProcessHelper.LogInfo(string.Format(RuntimeGuard.dpy(2051074198), ScanType, nAScommon.Status, nAScommon.Errcode, DataParseHelper.ScanTotalFileCount));
                    }
                    return true;
                default:
                    {
                        ScanStatus = TaskState.Complete;
                        if (ScanType == 0)
                        {
                            // Progress is pinned at 10, where the scaled second-pass range begins,
                            // before switching ScanType to 3 and rerunning StartScan with the same
                            // UUIDs.
                            _scanProgressChangedAction?.Invoke(10);
                            _scanStatusChangedAction?.Invoke(ScanStatus, nAScommon.Errcode);

                            ScanType = 3;
                            StartScan();
                        }
                        else
                        {
                            DataParseHelper.WaitQueueCompleted();
                            _scanStatusChangedAction?.Invoke(ScanStatus, nAScommon.Errcode);
                            ProcessHelper.LogInfo(string.Format(RuntimeGuard.dpy(2051074198), ScanType, nAScommon.Status, nAScommon.Errcode, DataParseHelper.ScanTotalFileCount));

                            return true;
                        }
                    }
                    break;
            }
        }

        return false;
    }

    public string GetVolumeUuid(DiskFile f)
    {
        // The target UUID comes from ThumbnailUrl when it is not blank, otherwise from the
        // partition lookup. A null file or an unloaded volume list gives null.
        if (f == null)
        {
            return null;
        }

        var filter = new UuidFilter
        {
            TargetUuid = !string.IsNullOrWhiteSpace(f.ThumbnailUrl) ? f.ThumbnailUrl : App.DiskScanner.Instance.FindPartitionByFile(f)?.Uuid,
        };

        List<NASVoume> volumes = GetVolumes();
        if (volumes == null)
        {
            return null;
        }

        return volumes.FirstOrDefault(filter.MatchesUuid).Uuid;
    }

    /// <summary>
    /// 执行文件恢复操作
    /// </summary>
    /// <param name="f">需要恢复的文件</param>
    /// <param name="dest">恢复文件的目标路径</param>
    /// <returns>操作状态码: 0-成功 其他值-失败</returns>
    [HandleProcessCorruptedStateExceptions]
    [SecuritySafeCritical]
    public int RequestFileRecovery(DiskFile f, string dest)
    {
        lock (_recoveryLock)
        {
            try
            {
                if (!IsProcessActive())
                {
                    return (int)ErrorCode.ERROR_SERVER_LOGOFF;
                }

                // The map is opened on first use; Dispose nulls the field, so the next recovery
                // after a reconnect opens it again.
                if (_msgEndMappedFile == null)
                {
                    _msgEndMappedFile = MemoryMappedFile.OpenExisting(RuntimeGuard.dpy(2051074086) + NativeMethods2.InstanceId, MemoryMappedFileRights.ReadWrite);
                    _msgEndStream = _msgEndMappedFile.CreateViewStream(0, 1024 * 1024, MemoryMappedFileAccess.ReadWrite);
                }

                List<StorageInfo> scs = null;
                // Storage data that is present but parses to no entries fails with -99; absent
                // data sends a null Storage list.
                if (f.FileStoragesData != null)
                {
                    var storages = StorageInfo.ParseStoragesData(f.FileStoragesData);
                    if (storages.Count == 0)
                    {
                        return -99;
                    }

                    scs = storages.Select(a => new StorageInfo { Storages = a }).ToList();
                }

                var cmd = new NASCommand { Type = NASCommandType.Recovery };
                cmd.Uuids = new List<string> { GetVolumeUuid(f) };
                cmd.FileInfo = new RecoveryFileInfo()
                {
                    Type = 0,
                    Size = f.Size.Value,
                    Dest = dest,
                    CreateTime = f.Create_time ?? 0,
                    ModifyTime = f.Modify_time ?? 0,
                    Storage = scs,
                };

                var msg = SerializableHelper.ProtoBufSerialize(cmd);

                _msgEndStream.Seek(0, SeekOrigin.Begin);
                byte[] StartMark = BitConverter.GetBytes(2);
                _msgEndStream.Write(StartMark, 0, StartMark.Length);
                byte[] datalen = BitConverter.GetBytes(msg.Length);
                _msgEndStream.Write(datalen, 0, datalen.Length);
                _msgEndStream.Write(msg, 0, msg.Length);

                string jsonMsg = SerializableHelper.JsonSerializeCaseName(new PipeMsg<NASCommand>() { Cmd = CmdRecoverFile });
                SendMessageEnd<string>(jsonMsg, out PipeMsg<string> rsp);

                if (rsp == null)
                {
                    return (int)ErrorCode.ERROR_SERVER_LOGOFF;
                }

                return rsp.Code;
            }
            catch (Exception e)
            {
                ProcessHelper.LogError(e, RuntimeGuard.dpy(2051074061));
                Dispose();
            }

            return (int)ErrorCode.ERROR_SERVER_LOGOFF;
        }
    }

    /// <summary>
    /// 执行文件预览操作
    /// </summary>
    /// <param name="f">要预览的文件对象</param>
    /// <param name="content">输出参数，存储预览文件的内容</param>
    /// <returns>操作状态码: 0-成功 其他值-失败</returns>
    [HandleProcessCorruptedStateExceptions]
    [SecuritySafeCritical]
    public int RequestFileContent(DiskFile f, out byte[] content)
    {
        lock (_contentLock)
        {
            content = null;
            try
            {
                if (!IsProcessActive())
                {
                    return (int)ErrorCode.ERROR_SERVER_LOGOFF;
                }

                if (_endMappedFile == null)
                {
                    _endMappedFile = MemoryMappedFile.OpenExisting(RuntimeGuard.dpy(2051074532) + NativeMethods2.InstanceId, MemoryMappedFileRights.ReadWrite);
                    // The view covers 30 MB plus 512 bytes, and it serves both for the request and
                    // for the returned file bytes.
                    _endStream = _endMappedFile.CreateViewStream(0, 30 * 1024 * 1024 + 512, MemoryMappedFileAccess.ReadWrite);
                }

                List<StorageInfo> scs = null;
                if (f.FileStoragesData != null)
                {
                    var storages = StorageInfo.ParseStoragesData(f.FileStoragesData);
                    if (storages.Count == 0)
                    {
                        return -99;
                    }

                    scs = storages.Select(a => new StorageInfo { Storages = a }).ToList();
                }

                var cmd = new NASCommand { Type = NASCommandType.Preview };
                cmd.Uuids = new List<string> { GetVolumeUuid(f) };
                cmd.FileInfo = new RecoveryFileInfo()
                {
                    Type = 0,
                    Size = f.Size.Value,
                    CreateTime = f.Create_time ?? 0,
                    ModifyTime = f.Modify_time ?? 0,
                    Storage = scs,
                    Dest = f.FileName,
                };

                var msg = SerializableHelper.ProtoBufSerialize(cmd);

                _endStream.Seek(0, SeekOrigin.Begin);
                byte[] StartMark = BitConverter.GetBytes(2);
                _endStream.Write(StartMark, 0, StartMark.Length);
                byte[] datalen = BitConverter.GetBytes(msg.Length);
                _endStream.Write(datalen, 0, datalen.Length);
                _endStream.Write(msg, 0, msg.Length);

                string jsonMsg = SerializableHelper.JsonSerializeCaseName(new PipeMsg<NASCommand>() { Cmd = CmdPreviewFile });
                SendMessagePrimary<string>(jsonMsg, out PipeMsg<string> rsp);

                if (rsp == null)
                {
                    return (int)ErrorCode.ERROR_SERVER_LOGOFF;
                }

                if (rsp.Code != 0)
                {
                    return rsp.Code;
                }

                // The engine's reply overwrites the request frame: offset 4 holds the length and
                // the bytes follow from offset 8.
                _endStream.Seek(4, SeekOrigin.Begin);
                byte[] datalen1 = new byte[4];
                _endStream.Read(datalen1, 0, datalen1.Length);
                int total_len = BitConverter.ToInt32(datalen1, 0);

                content = new byte[total_len];
                int recv_len = 0;
                while (recv_len < total_len)
                {
                    var len = _endStream.Read(content, recv_len, total_len - recv_len);
                    recv_len += len;
                }

                return 0;
            }
            catch (Exception e)
            {
                ProcessHelper.LogError(e, RuntimeGuard.dpy(2051074496));
            }

            return (int)ErrorCode.ERROR_SERVER_LOGOFF;
        }
    }

    public void SendResetCommand()
    {
        if (!IsProcessActive())
        {
            return;
        }

        // The reply is discarded, and nothing is sent when the engine process is not active.
        string jsonMsg = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>() { Cmd = CmdReset });
        SendMessage<string>(jsonMsg, out PipeMsg<string> rsp);
    }

    /// <summary>
    /// Every command and reply crosses inPipe/outPipe under requestLock, so only one round trip
    /// runs at a time. The text is UTF-8 encoded, Base64-encoded and sent as UTF-8; for example
    /// "{}" goes out as the four bytes "e30=". A single Read is taken as the whole JSON reply. Any
    /// failure disposes the client and raises scan-end.
    /// </summary>
    private void SendMessage<T>(string text, out PipeMsg<T> pipe)
    {
        pipe = null;
        lock (requestLock)   // 不能删除
        {
            try
            {
                if (inPipe != null && inPipe.IsConnected && outPipe != null && outPipe.IsConnected)
                {
                    byte[] buff = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)));
                    // 发送指令
                    inPipe.Write(buff, 0, buff.Length);
                    inPipe.Flush();
                    // WaitForPipeDrain blocks until the other end has read the command, before the
                    // reply is read.
                    inPipe.WaitForPipeDrain();

                    buff = new byte[GetBufferSize()];
                    int l = outPipe.Read(buff, 0, buff.Length);
                    string json = Encoding.UTF8.GetString(buff, 0, l);
                    pipe = json == null ? null : SerializableHelper.JsonDerialize<PipeMsg<T>>(json);
                }
            }
            catch (Exception e)
            {
                ProcessHelper.LogError(e, Name + RuntimeGuard.dpy(2051072967));
                Dispose();

                _scanEndAction?.Invoke();
            }
        }
    }

    /// <summary>
    /// Same wire format as SendMessage, but the reply is read from PrimaryPipe and requestLock is
    /// not taken; the _contentLock in RequestFileContent orders previews among themselves.
    /// </summary>
    private void SendMessagePrimary<T>(string text, out PipeMsg<T> pipe)
    {
        pipe = null;
        try
        {
            if (inPipe != null && inPipe.IsConnected && outPipe != null && outPipe.IsConnected)
            {
                byte[] buff = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)));
                // 发送指令
                inPipe.Write(buff, 0, buff.Length);
                inPipe.Flush();
                inPipe.WaitForPipeDrain();

                buff = new byte[GetBufferSize()];
                int l = PrimaryPipe.Read(buff, 0, buff.Length);
                string json = Encoding.UTF8.GetString(buff, 0, l);
                pipe = json == null ? null : SerializableHelper.JsonDerialize<PipeMsg<T>>(json);
            }
        }
        catch (Exception e)
        {
            ProcessHelper.LogError(e, Name + RuntimeGuard.dpy(2051072967));
            Dispose();

            _scanEndAction?.Invoke();
        }
    }

    /// <summary>
    /// The reply comes from SecondaryPipe. Unlike the other two senders, a failure here is only
    /// logged, so RequestFileRecovery sees a null reply and reaches its own catch only for its own
    /// exceptions.
    /// </summary>
    private void SendMessageEnd<T>(string text, out PipeMsg<T> pipe)
    {
        pipe = null;
        try
        {
            if (inPipe != null && inPipe.IsConnected && outPipe != null && outPipe.IsConnected)
            {
                byte[] buff = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)));
                // 发送指令
                inPipe.Write(buff, 0, buff.Length);
                inPipe.Flush();
                inPipe.WaitForPipeDrain();

                buff = new byte[GetBufferSize()];
                int l = SecondaryPipe.Read(buff, 0, buff.Length);
                string json = Encoding.UTF8.GetString(buff, 0, l);
                pipe = json == null ? null : SerializableHelper.JsonDerialize<PipeMsg<T>>(json);
            }
        }
        catch (Exception e)
        {
            ProcessHelper.LogError(e, Name + RuntimeGuard.dpy(2051072967));
        }
    }

    public void RaiseFinished()
    {
        _scanEndAction?.Invoke();
    }

    public override void Dispose()
    {
        // Dispose is also called from StartServer inside Connection; the thread check keeps that
        // call from counting as a cancel.
        if (_connectThread != null && _connectThread != Thread.CurrentThread)
        {
            _connectCanceled = true;
        }
        ScanStatus = TaskState.Stop;
        try
        {
            lock (_scanedListLock)
            {
                // Cancelling lets the reader leave its loop at the next check; the reader itself
                // disposes the source.
                if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
                {
                    _cancellationTokenSource.Cancel();
                }
            }
        }
        catch { }

        try
        {
            base.Dispose();
            _beginStream?.Dispose();
            _beginMappedFile?.Dispose();
            if (_dataReadEvent != IntPtr.Zero)
            {
                NativeMethods2.CloseHandle(_dataReadEvent);
            }

            if (_dataReadyEvent != IntPtr.Zero)
            {
                // Setting the ready event before closing it wakes a reader blocked in
                // WaitForSingleObject so it can see the cancellation.
                NativeMethods2.SetEvent(_dataReadyEvent);
                NativeMethods2.CloseHandle(_dataReadyEvent);
            }
        }
        catch { }
        try
        {
            PrimaryPipe?.Dispose();
            SecondaryPipe?.Dispose();
        }
        catch { }

        try
        {
            _msgEndStream?.Dispose();
            _msgEndMappedFile?.Dispose();
        }
        catch { }

        try
        {
            _endStream?.Dispose();
            _endMappedFile?.Dispose();
        }
        catch { }

        // Clearing these fields makes StartScan reopen the events and lets RequestFileContent and
        // RequestFileRecovery reopen their maps after the next connection.
        _dataReadEvent = IntPtr.Zero;
        _dataReadyEvent = IntPtr.Zero;
        _beginMappedFile = null;
        _endMappedFile = null;
        PrimaryPipe = null;
        SecondaryPipe = null;
        _msgEndMappedFile = null;
        // Dropping the volumes makes GetVolumeUuid return null until ReceiveVolumes runs again.
        SetNasVolumes(null);
    }

    /// <summary>
    /// Pause, resume, stop and abort senders run on pool tasks started by the public methods, and
    /// their replies are discarded.
    /// </summary>
    private void SendPauseCommand()
    {
        string s = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>() { Cmd = CmdPauseScan });
        SendMessage<string>(s, out PipeMsg<string> rsp);
    }

    private void SendResumeCommand()
    {
        string s = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>() { Cmd = CmdResumeScan });
        SendMessage<string>(s, out PipeMsg<string> rsp);
    }

    private void SendStopCommand()
    {
        string s = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>() { Cmd = CmdStopScan });
        SendMessage<string>(s, out PipeMsg<string> rsp);
    }

    private void SendAbortCommand()
    {
        // Abort sends the same CmdStopScan code as stop; the two public methods differ only in
        // whether scan-end is raised when the process is gone.
        string s = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>() { Cmd = CmdStopScan });
        SendMessage<string>(s, out PipeMsg<string> rsp);
    }

    private sealed partial class UuidFilter
    {
        public string TargetUuid;

        /// <summary>
        /// Plain string equality, so it is ordinal and case-sensitive, and a null TargetUuid
        /// matches a volume whose Uuid is null.
        /// </summary>
        public bool MatchesUuid(NASVoume volume)
        {
            return volume.Uuid == TargetUuid;
        }
    }
}
