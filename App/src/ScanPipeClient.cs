/*
 * Runs scans through a separate engine process and keeps the machine's disk list. ScanPipeClient
 * is one shared instance. It sends JSON commands over a pair of named pipes and exchanges larger
 * frames through a shared memory view, with two named events marking when a frame is ready and
 * when it has been handled. EnsureConnected must open all of these before a frame is written; a
 * long-running message loop then reads each frame the engine signals and turns it into progress
 * percentages, a final result code, size totals or analytics events. DiskScanner reads disks and
 * partitions from WMI, holds the partitions chosen for a scan, and starts, pauses and stops the
 * scan through the client (or the cloud client for cloud drives). Only the first end of a scan
 * counts: it drains the parser queue, finishes the archive and notifies listeners, while Dispose
 * tears down pipes, view, events and loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SytaRel;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Models.PipeMsg;
using System.Linq;
using System.Management;
using SytaRel.Models.Filter;
using TS.MvvmLight.Messaging;

public sealed partial class ScanPipeClient : PipeClientBase2
{
    /// <summary>
    /// Created once by GetInstance; the constructor is private, so every caller shares one
    /// connection, one message loop and one set of handler lists.
    /// </summary>
    private static ScanPipeClient instance;

    private static readonly object instanceLock = new object();

    /// <summary>
    /// Listeners for scan progress in percent, called on the message loop thread through
    /// ReportProgress. The field is changed only through compare-and-swap loops, so concurrent adds
    /// and removes are not lost.
    /// </summary>
    private Action<double> progressHandlers;

    /// <summary>
    /// Listeners for the file count and total file size carried by frame kind 6; they are called
    /// only while EnableSmallMemory is true.
    /// </summary>
    private Action<ulong, ulong> scanResultHandlers;

    /// <summary>
    /// Raised on the message loop thread with the code parsed from a result frame (kind 2);
    /// DiskScanner subscribes OnScanCompleted here when a scan starts.
    /// </summary>
    public Action<int> ScanCompleted;

    private bool enableSmallMemory;

    /// <summary>
    /// Steps already finished; the progress formula adds the fraction of the current step to it.
    /// DiskScanner sets it to 0 when a scan starts.
    /// </summary>
    private int completedSteps;

    /// <summary>
    /// Total number of steps, the divisor of the progress formula. DiskScanner sets it to the
    /// number of chosen partitions, so it is at least 1 for a started scan.
    /// </summary>
    private double totalSteps;

    /// <summary>
    /// When true, ordinary progress is mapped onto 10 to 100 percent instead of 0 to 100 (see the
    /// kind 3 case of MessageLoop).
    /// </summary>
    private bool twoPhase;

    /// <summary>
    /// Last percent computed from a progress frame; a frame that yields the same value reports
    /// nothing.
    /// </summary>
    private double lastProgress;

    /// <summary>
    /// 1 while a file-system query started by StartFileOperation is pending, 0 otherwise; a long so
    /// Interlocked.Read and Interlocked.Exchange can work on it.
    /// </summary>
    private long busyFlag;

    private bool running;

    /// <summary>
    /// Shared memory used for frames in both directions: an int32 kind, an int32 length, then the
    /// payload, always written and read from offset 0, so the view holds one frame at a time.
    /// </summary>
    private MemoryMappedFile mappedFile;

    private MemoryMappedViewStream mappedView;

    /// <summary>
    /// Cancels the current message loop. It is replaced and read under loopLock because Dispose
    /// cancels it from one thread while the loop disposes and clears it on exit.
    /// </summary>
    private CancellationTokenSource loopCancellation;

    private readonly object loopLock = new object();

    /// <summary>
    /// A kind 7 cluster with Status 0, held until a later cluster with another status arrives; its
    /// keys are then merged into that one before reporting.
    /// </summary>
    private GAHighCluster pendingCluster;

    /// <summary>
    /// Event the engine signals when a frame is in the view. Volatile because Dispose closes and
    /// zeroes it on another thread while the loop may be waiting on it.
    /// </summary>
    private volatile IntPtr dataReadyEvent = IntPtr.Zero;

    /// <summary>
    /// Event set after each frame has been handled, telling the engine the view may be written
    /// again.
    /// </summary>
    private volatile IntPtr ackEvent = IntPtr.Zero;

    /// <summary>
    /// Time of the last report that reset the throttle; ordinary progress reports closer than 300
    /// ms to it are dropped.
    /// </summary>
    private DateTime lastReportTime = DateTime.UtcNow;

    private ScanPipeClient()
    {
    }

    public override string Name
    {
        get
        {
            return PipeClientBase2.DecodeBase64(RuntimeGuard.dpy(2051072262));
        }
    }

    /// <summary>
    /// Both pipe names join a prefix and NativeMethods2.InstanceId with the same separator string,
    /// so each engine instance gets its own pipe pair.
    /// </summary>
    public override string InPipeName()
    {
        return string.Concat(PipeClientBase2.DecodeBase64(RuntimeGuard.dpy(2051072283)), RuntimeGuard.dpy(2051021783), NativeMethods2.InstanceId);
    }

    public override string OutPipeName()
    {
        return PipeClientBase2.DecodeBase64(RuntimeGuard.dpy(2051073740)) + RuntimeGuard.dpy(2051021783) + NativeMethods2.InstanceId;
    }

    public override string ProcessArguments()
    {
        return NativeMethods2.InstanceId ?? string.Empty;
    }

    /// <summary>
    /// SendRequest reads a reply with a single Read into a buffer of this size (1048576 bytes);
    /// bytes beyond it are not read in that call.
    /// </summary>
    public override uint GetBufferSize()
    {
        return 1048576u;
    }

    /// <summary>
    /// Double-checked locking: the outer null test skips the lock once the instance exists, and the
    /// inner test stops two threads that both saw null from each creating a client.
    /// </summary>
    public static ScanPipeClient GetInstance()
    {
        if (ScanPipeClient.instance == null)
        {
            lock (ScanPipeClient.instanceLock)
            {
                if (ScanPipeClient.instance == null)
                {
                    ScanPipeClient.instance = new ScanPipeClient();
                }
            }
        }
        return ScanPipeClient.instance;
    }

    /// <summary>
    /// Lock-free add: reads the current delegate, combines the handler into a new one and swaps it
    /// in only if the field still holds the value read. If another thread changed it,
    /// CompareExchange returns the newer value and the loop retries with it. Adding the same
    /// handler twice makes it run twice.
    /// </summary>
    public void AddProgressHandler(Action<double> handler)
    {
        Action<double> action = this.progressHandlers;
        while (true)
        {
            Action<double> action2 = action;
            Action<double> value = (Action<double>)Delegate.Combine(action2, handler);
            action = Interlocked.CompareExchange<Action<double>>(ref this.progressHandlers, value, action2);
            if ((object)action == (object)action2)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Same compare-and-swap loop with Delegate.Remove. Removing a handler that is not subscribed
    /// leaves the list as it is; removing the last one leaves the field null.
    /// </summary>
    public void RemoveProgressHandler(Action<double> handler)
    {
        Action<double> action = this.progressHandlers;
        while (true)
        {
            Action<double> action2 = action;
            Action<double> value = (Action<double>)Delegate.Remove(action2, handler);
            action = Interlocked.CompareExchange<Action<double>>(ref this.progressHandlers, value, action2);
            if ((object)action == (object)action2)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Overload for the count-and-size listeners of frame kind 6: despite its name it edits
    /// scanResultHandlers, not progressHandlers.
    /// </summary>
    public void AddProgressHandler(Action<ulong, ulong> handler)
    {
        Action<ulong, ulong> action = this.scanResultHandlers;
        while (true)
        {
            Action<ulong, ulong> action2 = action;
            Action<ulong, ulong> value = (Action<ulong, ulong>)Delegate.Combine(action2, handler);
            action = Interlocked.CompareExchange<Action<ulong, ulong>>(ref this.scanResultHandlers, value, action2);
            if ((object)action == (object)action2)
            {
                break;
            }
        }
    }

    public void RemoveProgressHandler(Action<ulong, ulong> handler)
    {
        Action<ulong, ulong> action = this.scanResultHandlers;
        while (true)
        {
            Action<ulong, ulong> action2 = action;
            Action<ulong, ulong> value = (Action<ulong, ulong>)Delegate.Remove(action2, handler);
            action = Interlocked.CompareExchange<Action<ulong, ulong>>(ref this.scanResultHandlers, value, action2);
            if ((object)action == (object)action2)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Gates frame kind 6: while false those frames are still read and acknowledged but ignored.
    /// DiskScanner copies it from the first chosen partition at scan start.
    /// </summary>
    public bool EnableSmallMemory
    {
        get
        {
            return this.enableSmallMemory;
        }

        set
        {
            this.enableSmallMemory = value;
        }
    }

    public int GetCompletedSteps()
    {
        return this.completedSteps;
    }

    public void SetCompletedSteps(int value)
    {
        this.completedSteps = value;
    }

    public double GetTotalSteps()
    {
        return this.totalSteps;
    }

    public void SetTotalSteps(double value)
    {
        this.totalSteps = value;
    }

    public bool IsTwoPhase()
    {
        return this.twoPhase;
    }

    public void SetTwoPhase(bool value)
    {
        this.twoPhase = value;
    }

    public double GetLastProgress()
    {
        return this.lastProgress;
    }

    public void SetLastProgress(double value)
    {
        this.lastProgress = value;
    }

    /// <summary>
    /// Interlocked.Read gives an atomic read of the 64-bit flag even in a 32-bit process, pairing
    /// with the Interlocked.Exchange in SetBusy.
    /// </summary>
    public bool IsBusy()
    {
        return Interlocked.Read(ref this.busyFlag) == 1L;
    }

    private void SetBusy(bool value)
    {
        Interlocked.Exchange(ref this.busyFlag, value ? 1L : 0L);
    }

    public bool IsRunning()
    {
        return this.running;
    }

    private void SetRunning(bool value)
    {
        this.running = value;
    }

    /// <summary>
    /// Removes every subscriber of the three handler sets, one at a time, walking a snapshot of
    /// each invocation list. Any exception is swallowed so a caller tearing down is not
    /// interrupted. This also removes DiskScanner's OnScanCompleted, which is why
    /// DetachProgressHandlers adds it back.
    /// </summary>
    public void ClearHandlers()
    {
        try
        {
            if (this.progressHandlers != null)
            {
                Delegate[] invocationList = this.progressHandlers.GetInvocationList();
                for (int i = 0; i < invocationList.Length; i++)
                {
                    Action<double> action = invocationList[i] as Action<double>;
                    if (action != null)
                    {
                        this.RemoveProgressHandler(action);
                    }
                }
            }
            if (this.ScanCompleted != null)
            {
                IEnumerator enumerator = this.ScanCompleted.GetInvocationList().GetEnumerator();
                while (enumerator.MoveNext())
                {
                    object current = enumerator.Current;
                    Action<int> completedHandler = current as Action<int>;
                    if (completedHandler != null)
                    {
                        this.ScanCompleted -= completedHandler;
                    }
                }
            }
            if (this.scanResultHandlers != null)
            {
                IEnumerator enumerator = this.scanResultHandlers.GetInvocationList().GetEnumerator();
                while (enumerator.MoveNext())
                {
                    object current = enumerator.Current;
                    Action<ulong, ulong> resultHandler = current as Action<ulong, ulong>;
                    if (resultHandler != null)
                    {
                        this.RemoveProgressHandler(resultHandler);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Writes one frame into the shared view and then sends pipe command 1 so the engine reads it.
    /// If EnsureConnected fails, everything opened so far is disposed and nothing is sent. Example:
    /// a 100-byte payload fills bytes 0 to 107, 4 for the kind, 4 for the length and 100 for the
    /// data. Errors are logged, not thrown.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public void SendFrame(byte[] payload, FrameKind kind)
    {
        try
        {
            if (!this.EnsureConnected())
            {
                this.Dispose();
                return;
            }
            // Each frame starts at offset 0 and overwrites the previous one; the engine is told
            // only after the whole frame is in the view.
            this.mappedView.Seek(0L, SeekOrigin.Begin);
            byte[] buffer = BitConverter.GetBytes((int)kind);
            this.mappedView.Write(buffer, 0, buffer.Length);
            byte[] bytes = BitConverter.GetBytes(payload.Length);
            this.mappedView.Write(bytes, 0, bytes.Length);
            this.mappedView.Write(payload, 0, payload.Length);
            // Command 1 carries no data: it only says a frame is waiting in the view. The reply is
            // discarded.
            string json = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>
            {
                Cmd = 1
            });
            this.SendRequest<string>(json, out PipeMsg<string> _);
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051073717));
        }
    }

    /// <summary>
    /// Opens, in order, the base connection, the two named pipes, the shared mapping and the two
    /// named events, each only when it is missing, and starts the message loop once the events are
    /// open. A failing step returns false and leaves earlier pieces open for the caller's Dispose.
    /// On an already connected client the call only repeats Connect.
    /// </summary>
    private bool EnsureConnected()
    {
        bool connectFailed = !this.Connect();
        bool result;
        if (connectFailed)
        {
            result = false;
        }
        else
        {
            if (this.inPipe == null)
            {
                // The first argument is the server name. Both pipes must connect within GetTimeout
                // or the call fails; the second is not tried when the first times out.
                this.inPipe = new NamedPipeClientStream(RuntimeGuard.dpy(2051038082), this.InPipeName(), PipeDirection.InOut);
                this.outPipe = new NamedPipeClientStream(RuntimeGuard.dpy(2051038082), this.OutPipeName(), PipeDirection.InOut);
                if (!base.WaitForConnection(this.inPipe, this.GetTimeout()) || !base.WaitForConnection(this.outPipe, this.GetTimeout()))
                {
                    return false;
                }
            }
            if (this.mappedFile == null)
            {
                // OpenExisting requires the engine to have created the mapping already and throws
                // otherwise; the callers catch it. The view spans the first 94372352 bytes, so a
                // payload plus its 8-byte header must fit in that size.
                this.mappedFile = MemoryMappedFile.OpenExisting(string.Concat(RuntimeGuard.dpy(2051073664), NativeMethods2.InstanceId), MemoryMappedFileRights.ReadWrite);
                this.mappedView = this.mappedFile.CreateViewStream(0L, 94372352L, MemoryMappedFileAccess.ReadWrite);
                if (this.mappedFile == null || this.mappedView == null)
                {
                    return false;
                }
            }
            if (this.dataReadyEvent == IntPtr.Zero)
            {
                // 2031619 is 0x1F0003, EVENT_ALL_ACCESS. Both events use the mapping's name prefix
                // and the instance id and differ only in their suffix.
                this.dataReadyEvent = NativeMethods2.OpenEvent(2031619u, 0, string.Concat(RuntimeGuard.dpy(2051073664), NativeMethods2.InstanceId, RuntimeGuard.dpy(2051072667)));
                this.ackEvent = NativeMethods2.OpenEvent(2031619u, 0, string.Concat(RuntimeGuard.dpy(2051073664), NativeMethods2.InstanceId, RuntimeGuard.dpy(2051072616)));
                if (this.dataReadyEvent == IntPtr.Zero || this.ackEvent == IntPtr.Zero)
                {
                    return false;
                }
                // A new cancellation source for each loop, which the loop captures when it starts.
                // LongRunning asks for a dedicated thread because the loop blocks in
                // WaitForSingleObject without a time limit.
                this.loopCancellation = new CancellationTokenSource();
                Task.Factory.StartNew(new Action(this.RunMessageLoop), this.loopCancellation.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Dispose always runs, whatever the outcome. The result is true only when the process existed
    /// and the IsCrashExitCode check on its exit code returned false. When that check returns true, a crash
    /// report is sent instead.
    /// </summary>
    public bool TryCompleteScan()
    {
        bool result = false;
        try
        {
            if (this.process != null)
            {
                // WaitForever blocks until the engine process exits, which is why OnScanCompleted
                // starts this method on its own thread.
                this.process.WaitForever();
                if (this.process != null)
                {
                    string message = string.Format(RuntimeGuard.dpy(2051072545), this.process.GetExitCode());
                    ProcessHelper.LogInfo(message);
                    if (NativeMethods2.IsCrashExitCode(this.process.GetExitCode()))
                    {
                        AnalyticsReporter2.ReportCrashScan();
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        this.Dispose();
        return result;
    }

    /// <summary>
    /// Sends command 2. DiskScanner uses it both to pause and to stop a scan. Nothing is sent while
    /// the engine process is not active, and the reply is not used.
    /// </summary>
    public void SendStopRequest()
    {
        if (!this.IsProcessActive())
        {
            return;
        }
        string json = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>
        {
            Cmd = 2
        });
        this.SendRequest<string>(json, out PipeMsg<string> _);
        ProcessHelper.LogInfo(RuntimeGuard.dpy(2051073643));
    }

    /// <summary>
    /// Sends command 3, which DiskScanner uses to resume after a pause; skipped while the engine
    /// process is not active.
    /// </summary>
    public void SendRestartRequest()
    {
        if (this.IsProcessActive())
        {
            string json = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>
            {
                Cmd = 3
            });
            this.SendRequest<string>(json, out PipeMsg<string> _);
            ProcessHelper.LogInfo(RuntimeGuard.dpy(2051073658));
        }
    }

    /// <summary>
    /// Each close and the kill sits in its own try, so one failure does not keep the others from
    /// running. The mapping, the events and the message loop are left for Dispose.
    /// </summary>
    public void CloseConnections()
    {
        try
        {
            this.inPipe?.Close();
        }
        catch (Exception)
        {
        }
        try
        {
            this.outPipe?.Close();
        }
        catch (Exception)
        {
        }
        try
        {
            this.process?.Kill();
        }
        catch (Exception)
        {
        }
        ProcessHelper.LogInfo(RuntimeGuard.dpy(2051073620));
    }

    /// <summary>
    /// Runs QueryScanResult on a dedicated thread and waits up to 15 seconds, blocking the caller.
    /// On timeout the pipes are closed, the process is killed and -99 is returned; the query task
    /// itself is not cancelled.
    /// </summary>
    public int RunScanWithTimeout()
    {
        Task<int> task = Task.Factory.StartNew<int>(new Func<int>(this.QueryScanResult), TaskCreationOptions.LongRunning);
        bool finished = task.Wait(TimeSpan.FromSeconds(15.0));
        int result;
        if (finished)
        {
            result = task.Result;
        }
        else
        {
            this.CloseConnections();
            result = -99;
        }
        return result;
    }

    /// <summary>
    /// Starts from a fresh connection (Dispose, then EnsureConnected), writes the buffer as a kind
    /// 9 frame and sends command 6, returning the engine's code. -99 stands for no connection, no
    /// reply or an exception.
    /// </summary>
    public int SendBufferRequest(byte[] buffer)
    {
        try
        {
            this.Dispose();
            if (!this.EnsureConnected())
            {
                this.Dispose();
                return -99;
            }
            this.mappedView.Seek(0L, SeekOrigin.Begin);
            byte[] bytes = BitConverter.GetBytes(9);
            this.mappedView.Write(bytes, 0, bytes.Length);
            byte[] bytes2 = BitConverter.GetBytes(buffer.Length);
            this.mappedView.Write(bytes2, 0, bytes2.Length);
            this.mappedView.Write(buffer, 0, buffer.Length);
            string json = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>
            {
                Cmd = 6
            });
            this.SendRequest<string>(json, out PipeMsg<string> response);
            bool noResponse = response == null;
            int result;
            if (noResponse)
            {
                result = -99;
            }
            else
            {
                result = response.Code;
            }
            return result;
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051073717));
        }
        return -99;
    }

    /// <summary>
    /// Checks an image file and, when the engine can read it, makes it the scan source. A missing
    /// file shows the warning and runs onComplete at once. While a query is already pending the
    /// call returns without doing anything, and onComplete is not run. Otherwise the busy flag is
    /// set and the engine query runs on its own thread; ScanImageOrWarn then clears the flag and
    /// runs onComplete.
    /// </summary>
    public void StartFileOperation(string filePath, bool overwrite, Action onComplete)
    {
        FileOperation operation = new FileOperation();
        operation.Owner = this;
        operation.FilePath = filePath;
        operation.Overwrite = overwrite;
        operation.CompletionCallback = onComplete;
        this.SetRunning(operation.Overwrite);
        if (!File.Exists(operation.FilePath))
        {
            DialogHelper.ShowRepairPrompt(App.LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051073572)), App.LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051073597)), App.LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032720)), null, NoticeType.Warn);
            operation.CompletionCallback?.Invoke();
        }
        else
        {
            if (!this.IsBusy())
            {
                this.SetBusy(true);
                operation.Task = Task.Factory.StartNew<Tuple<int, FileSystemType>>(new Func<Tuple<int, FileSystemType>>(operation.RequestFileSystem), TaskCreationOptions.LongRunning);
                // ConfigureAwait(true) runs the completion on the captured context, so ScanImageOrWarn can
                // touch UI-bound state.
                operation.Task.ConfigureAwait(true).GetAwaiter().OnCompleted(new Action(operation.ScanImageOrWarn));
            }
        }
    }

    /// <summary>
    /// Sends command 7 with the image path; the reply's Code and Data become the tuple. Like
    /// SendBufferRequest it reconnects from scratch first. Any failure gives (-99, default
    /// FileSystemType).
    /// </summary>
    private Tuple<int, FileSystemType> RequestFileSystem(string path)
    {
        try
        {
            this.Dispose();
            if (!this.EnsureConnected())
            {
                this.Dispose();
                return Tuple.Create<int, FileSystemType>(-99, default(FileSystemType));
            }
            string json = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>
            {
                Cmd = 7,
                Data = path
            });
            this.SendRequest<FileSystemType>(json, out PipeMsg<FileSystemType> pipeMsg);
            bool noResponse = pipeMsg == null;
            Tuple<int, FileSystemType> result;
            if (noResponse)
            {
                result = Tuple.Create<int, FileSystemType>(-99, default(FileSystemType));
            }
            else
            {
                result = Tuple.Create<int, FileSystemType>(pipeMsg.Code, pipeMsg.Data);
            }
            return result;
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051073717));
        }
        return Tuple.Create<int, FileSystemType>(-99, default(FileSystemType));
    }

    /// <summary>
    /// Runs on its own thread for one connection. It waits for the data-ready event, reads one
    /// frame from offset 0 of the view and acts on its kind. Its finally then resets data-ready and
    /// sets ack, even when handling threw, so the engine can write the next frame. It ends when
    /// cancelled, when the wait fails, when Dispose has cleared the view or event, or after a
    /// result frame.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    private void MessageLoop()
    {
        CancellationTokenSource ownCancellation;
        // Captures this loop's own source under the lock. Dispose may cancel the field and a
        // reconnect may replace it, and this loop must test and dispose the source it started
        // with.
        lock (this.loopLock)
        {
            ownCancellation = this.loopCancellation;
        }
        try
        {
            while (ownCancellation != null && !ownCancellation.IsCancellationRequested)
            {
                try
                {
                    // uint.MaxValue is INFINITE. Any return other than 0 (WAIT_OBJECT_0), such as
                    // a failed wait on a closed handle, ends the loop.
                    if (NativeMethods2.WaitForSingleObject(this.dataReadyEvent, uint.MaxValue) != 0u)
                    {
                        break;
                    }
                    // Dispose sets data-ready before closing it to wake this wait. The
                    // cancellation and the cleared fields are checked here so the loop exits
                    // instead of reading a disposed view.
                    if (this.mappedFile == null || this.mappedView == null || this.dataReadyEvent == IntPtr.Zero || ownCancellation.IsCancellationRequested)
                    {
                        break;
                    }
                    this.mappedView.Seek(0L, SeekOrigin.Begin);
                    // The same 4-byte buffer reads the kind and then the length. BitConverter uses
                    // this machine's byte order, the same order SendFrame writes with.
                    byte[] buffer = new byte[4];
                    this.mappedView.Read(buffer, 0, buffer.Length);
                    int kind = BitConverter.ToInt32(buffer, 0);
                    this.mappedView.Read(buffer, 0, buffer.Length);
                    int length = BitConverter.ToInt32(buffer, 0);
                    byte[] payload = new byte[length];
                    int received = 0;
                    // Read may return fewer bytes than requested, so reading repeats until the
                    // payload is full. A length of 0 gives an empty payload and skips the loop.
                    while (received < length)
                    {
                        int count = this.mappedView.Read(payload, received, length - received);
                        received += count;
                    }
                    switch (kind)
                    {
                        // Progress frame. Example: 1 of 4 steps done and Progress 50 of Total 100
                        // give stepFraction 0.5 and 1.5 / 4 * 100 = 37.5 percent; in two-phase
                        // mode 10 + 1.5 / 4 * 90 = 43.75. The refill sub-type always uses the 0 to
                        // 100 scale.
                        case 3:
                        {
                            try
                            {
                                ProgressInfo progressInfo = DataParser.ParseProgress(payload);
                                double stepFraction;
                                // A Total of 0 counts as no progress in the current step rather
                                // than dividing by zero.
                                if (progressInfo.Total == 0)
                                {
                                    stepFraction = 0.0;
                                }
                                else
                                {
                                    stepFraction = (double)progressInfo.Progress / (double)progressInfo.Total;
                                }
                                bool isRefillStep = progressInfo.Sub_type == ProgressSubType.NeedFullPackAndRefillEmptyDirs;
                                double percent;
                                if (isRefillStep)
                                {
                                    percent = (this.GetCompletedSteps() + stepFraction) / this.GetTotalSteps() * 100.0;
                                }
                                else
                                {
                                    if (this.IsTwoPhase())
                                    {
                                        percent = 10.0 + (this.GetCompletedSteps() + stepFraction) / this.GetTotalSteps() * 90.0;
                                    }
                                    else
                                    {
                                        percent = (this.GetCompletedSteps() + stepFraction) / this.GetTotalSteps() * 100.0;
                                    }
                                }
                                // Unchanged percentages are dropped. A size frame during the first
                                // step is always reported and restarts the 300 ms throttle. A
                                // program frame during the last step (completed = total - 1) is
                                // always reported. Anything else is reported only 300 ms or more
                                // after the last throttle restart; for example, a change 120 ms
                                // after one is skipped.
                                if (this.GetLastProgress() != percent)
                                {
                                    this.SetLastProgress(percent);
                                    if (progressInfo.Type == ProgressType.Size && this.GetCompletedSteps() == 0)
                                    {
                                        this.lastReportTime = DateTime.UtcNow;
                                        this.ReportProgress(percent);
                                    }
                                    else
                                    {
                                        if (progressInfo.Type == ProgressType.Program && (double)this.GetCompletedSteps() == this.GetTotalSteps() - 1.0)
                                        {
                                            this.ReportProgress(percent);
                                        }
                                        else
                                        {
                                            if ((DateTime.UtcNow - this.lastReportTime).TotalMilliseconds >= 300.0)
                                            {
                                                this.lastReportTime = DateTime.UtcNow;
                                                this.ReportProgress(percent);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051073556));
                            }
                            break;
                        }
                        case 2:
                        {
                            // Frame kind 2 is the final result. After notifying listeners and
                            // calling Kill on the process, the loop returns for good.
                            int code = DataParser.ParseScanResult(payload).Code;
                            // Subscribers run on this loop's thread before the process is killed.
                            // The inner finally still acknowledges this frame, and the outer
                            // finally disposes the source, before the method returns.
                            this.ScanCompleted?.Invoke(code);
                            this.process?.Kill();
                            return;
                        }
                        case 4:
                            DataParser.ParseBufferAsync(payload);
                            break;
                        case 6:
                        {
                            if (this.EnableSmallMemory)
                            {
                                SmallMemoryInfo smallMemoryInfo = DataParser.ParseSmallMemoryInfo(payload);
                                this.scanResultHandlers?.Invoke((ulong)smallMemoryInfo.FileCount, (ulong)smallMemoryInfo.TotalFileSize);
                            }
                            break;
                        }
                        // Only the event is recorded through AddEventWithOnce; the frame's payload
                        // is not read.
                        case 5:
                            AnalyticsReporter2.AddEventWithOnce(EventCategory.Scan, AnalyticsEvent.Scan_BSectorsCheck, RuntimeGuard.dpy(2051019523));
                            break;
                        // Clusters come in pairs. One with Status 0 is held, replacing any earlier
                        // held one. The next with another status gets every key it lacks copied
                        // from the held one, keeping its own values on shared keys; it is then
                        // reported and the held one dropped. Example: held {a:1, b:2} and arriving
                        // {b:3} report {a:1, b:3}.
                        case 7:
                        {
                            GAHighCluster cluster = SerializableHelper.JsonDerialize<GAHighCluster>(Encoding.UTF8.GetString(payload));
                            if (cluster != null)
                            {
                                if (cluster.Status == 0)
                                {
                                    this.pendingCluster = cluster;
                                }
                                else
                                {
                                    if (this.pendingCluster != null && this.pendingCluster.Dict != null && cluster.Dict != null)
                                    {
                                        IEnumerator<string> enumerator = this.pendingCluster.Dict.Keys.GetEnumerator();
                                        while (enumerator.MoveNext())
                                        {
                                            string key = enumerator.Current;
                                            if (!cluster.Dict.ContainsKey(key))
                                            {
                                                cluster.Dict.Add(key, this.pendingCluster.Dict[key]);
                                            }
                                        }
                                    }
                                    AnalyticsReporter2.ReportDictionaryEvent(cluster.Dict);
                                    this.pendingCluster = null;
                                }
                            }
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    try
                    {
                        // Data-ready is reset before ack is set. Once ack is set the engine may
                        // signal a new frame at once, and a reset after that could erase the new
                        // signal.
                        if (this.dataReadyEvent != IntPtr.Zero)
                        {
                            NativeMethods2.ResetEvent(this.dataReadyEvent);
                        }
                        if (this.ackEvent != IntPtr.Zero)
                        {
                            NativeMethods2.SetEvent(this.ackEvent);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        finally
        {
            // The loop disposes the source it captured, and it clears the field only while the
            // field still holds that source, so a newer loop started by a reconnect keeps its own.
            try
            {
                lock (this.loopLock)
                {
                    if (ownCancellation != null)
                    {
                        ownCancellation.Dispose();
                        if (this.loopCancellation == ownCancellation)
                        {
                            this.loopCancellation = null;
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// One request and one reply under requestLock, so concurrent callers never interleave on the
    /// pipes. The JSON is Base64-encoded and written to the in-pipe, and WaitForPipeDrain waits
    /// until the engine has read it. The reply is read from the out-pipe with a single Read as
    /// plain UTF-8 JSON. response stays null when either pipe is not connected, on an exception, or
    /// when parsing yields null.
    /// </summary>
    private void SendRequest<T>(string json, out PipeMsg<T> response)
    {
        response = null;
        lock (this.requestLock)
        {
            try
            {
                if (this.inPipe != null && this.inPipe.IsConnected && this.outPipe != null && this.outPipe.IsConnected)
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));
                    this.inPipe.Write(buffer, 0, buffer.Length);
                    this.inPipe.Flush();
                    this.inPipe.WaitForPipeDrain();
                    buffer = new byte[(int)this.GetBufferSize()];
                    int count = this.outPipe.Read(buffer, 0, buffer.Length);
                    string reply = Encoding.UTF8.GetString(buffer, 0, count);
                    response = reply != null ? SerializableHelper.JsonDerialize<PipeMsg<T>>(reply) : null;
                }
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, string.Concat(this.Name, RuntimeGuard.dpy(2051072967)));
            }
        }
    }

    /// <summary>
    /// Runs the subscribers on the calling thread; for progress frames that is the message loop
    /// thread.
    /// </summary>
    public void ReportProgress(double value)
    {
        this.progressHandlers?.Invoke(value);
    }

    /// <summary>
    /// Cancels the loop first, then tears down the base connection, the view, the mapping and the
    /// events. Data-ready is set before its handle is closed so a loop blocked in
    /// WaitForSingleObject wakes, sees the cancellation and exits. The fields are zeroed outside
    /// the try, so after a failed close EnsureConnected still reopens everything.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public override void Dispose()
    {
        try
        {
            lock (this.loopLock)
            {
                if (this.loopCancellation != null)
                {
                    if (!this.loopCancellation.IsCancellationRequested)
                    {
                        this.loopCancellation.Cancel();
                    }
                }
            }
        }
        catch
        {
        }
        try
        {
            base.Dispose();
            lock (this.disposeLock)
            {
                this.mappedView?.Dispose();
                this.mappedFile?.Dispose();
                if (this.ackEvent != IntPtr.Zero)
                {
                    NativeMethods2.CloseHandle(this.ackEvent);
                }
                if (this.dataReadyEvent != IntPtr.Zero)
                {
                    NativeMethods2.SetEvent(this.dataReadyEvent);
                    NativeMethods2.CloseHandle(this.dataReadyEvent);
                }
            }
        }
        catch
        {
        }
        this.ackEvent = IntPtr.Zero;
        this.dataReadyEvent = IntPtr.Zero;
        this.mappedFile = null;
        this.mappedView = null;
    }

    private void RunMessageLoop()
    {
        this.MessageLoop();
    }

    /// <summary>
    /// Sends command 5 and returns the engine's code, or -99 without a reply. RunScanWithTimeout
    /// runs it under a 15-second limit.
    /// </summary>
    private int QueryScanResult()
    {
        try
        {
            string json = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>
            {
                Cmd = 5
            });
            this.SendRequest<string>(json, out PipeMsg<string> response);
            bool noResponse = response == null;
            int result;
            if (noResponse)
            {
                result = -99;
            }
            else
            {
                result = response.Code;
            }
            return result;
        }
        catch
        {
        }
        return -99;
    }

    private sealed partial class FileOperation
    {
        /// <summary>
        /// The client whose RequestFileSystem and busy flag this operation uses.
        /// </summary>
        public ScanPipeClient Owner;

        public string FilePath;

        /// <summary>
        /// Assigned before OnCompleted is attached, so ScanImageOrWarn reads the Result of a
        /// finished task and does not block.
        /// </summary>
        public Task<Tuple<int, FileSystemType>> Task;

        public bool Overwrite;

        /// <summary>
        /// Run once the operation ends: after the warning for a missing file, or at the end of
        /// ScanImageOrWarn.
        /// </summary>
        public Action CompletionCallback;

        public Func<DiskPartition, bool> PartitionFilter;

        /// <summary>
        /// Asks the engine which file system the image file holds.
        /// </summary>
        public Tuple<int, FileSystemType> RequestFileSystem()
        {
            return this.Owner.RequestFileSystem(this.FilePath);
        }

        /// <summary>
        /// Frees the client; an image the engine read (code 0) is scanned as one partition,
        /// anything else shows a warning.
        /// </summary>
        public void ScanImageOrWarn()
        {
            // The flag is cleared first, so the next image can be queued whatever the later steps
            // do.
            this.Owner.SetBusy(false);
            Tuple<int, FileSystemType> result = this.Task.Result;
            if (result.Item1 == 0)
            {
                // The image becomes a Mirror partition. Its path is the device id and every id,
                // and TotalSize is the file's length in bytes; for example, D:\img\disk.img gets
                // the name disk.img.
                DiskPartition partition = new DiskPartition
                {
                    Name = Path.GetFileName(this.FilePath),
                    DeviceId = this.FilePath,
                    Uuid = this.FilePath,
                    HisUuid = this.FilePath,
                    PartitionType = DiskPartitionType.Mirror,
                    ScanPartitionType = DiskPartitionType.Mirror,
                    SystemType = result.Item2,
                    TotalSize = (ulong)new FileInfo(this.FilePath).Length
                };
                List<DiskPartition> partitions = new List<DiskPartition> { partition };
                // Scan state and the scanner's partition list are set before navigating to the
                // scan, so that view finds the image already chosen.
                ScanState.SetPartitionType(DiskPartitionType.Mirror);
                ScanState.SetPartitions(partitions);
                ScanState.SetFileSystem(partition.SystemType);
                App.DiskScanner.Instance.SetScanPartitions(partitions);
                App.MainViewModel.Instance.NavigateTo(App.ScanTask.Scan);
            }
            else
            {
                DialogHelper.ShowRepairPrompt(App.LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051073572)), App.LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051073597)), App.LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032720)), null, NoticeType.Warn);
            }
            this.CompletionCallback?.Invoke();
        }
    }
}

/// <summary>
/// An item with a name and a selection flag inherited from SelectedBindBase, used for choice lists.
/// </summary>
public sealed class SelectionItem : SelectedBindBase
{
    private string name;

    public string Name
    {
        get
        {
            return this.name;
        }

        set
        {
            this.name = value;
        }
    }

    /// <summary>
    /// Makes one item per comma-separated name from the string RuntimeGuard.dpy returns and
    /// preselects the first two. That string must yield at least two names, or the indexing throws.
    /// </summary>
    public static List<SelectionItem> CreateDefaultItems()
    {
        string[] names = RuntimeGuard.dpy(2051051933).Split(new char[]
        {
            ','
        });
        List<SelectionItem> result = new List<SelectionItem>();
        for (int i = 0; i < names.Length; i++)
        {
            string itemName = names[i];
            result.Add(new SelectionItem
            {
                Name = itemName
            });
        }
        result[0].IsSelected = true;
        result[1].IsSelected = true;
        return result;
    }

    /// <summary>
    /// Appends each name followed by the separator string, then deletes the final character of the
    /// result. Null or an empty sequence gives an empty string.
    /// </summary>
    public static string JoinNames(IEnumerable<SelectionItem> items)
    {
        bool noItems = items == null;
        string result;
        if (noItems)
        {
            result = string.Empty;
        }
        else
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (SelectionItem current in items)
            {
                stringBuilder.Append(current.Name + RuntimeGuard.dpy(2051027607));
            }
            if (stringBuilder.Length <= 0)
            {
                result = string.Empty;
            }
            else
            {
                result = stringBuilder.Remove(stringBuilder.Length - 1, 1).ToString();
            }
        }
        return result;
    }
}

namespace App
{
    /// <summary>
    /// The disks and partitions of this machine and the scan of the chosen ones in the scan engine
    /// (ScanPipeClient): the screens' one way to the engine.
    /// </summary>
    public sealed class DiskScanner
    {
        /// <summary>
        /// Created by the static initializer, so Instance needs no lock.
        /// </summary>
        private static readonly DiskScanner instance = new DiskScanner();

        /// <summary>
        /// Static filter state written by SetFileFilter and read by GetFileFilter; it belongs to no
        /// particular instance.
        /// </summary>
        private static FileFilter fileFilter;

        private Action disksChanged;

        private Action<ScanProgress2, int> scanChanged;

        /// <summary>
        /// Partitions of the current scan; most checks look only at the first
        /// (CurrentScanPartition). Replaced by SetScanPartitions and cleared by
        /// ResetScanPartitions.
        /// </summary>
        private List<DiskPartition> scanPartitions;

        /// <summary>
        /// 1 when no scan end is pending. StartScan sets it to 0; the first OnScanCompleted swaps
        /// in 1, and later calls find 1 and return.
        /// </summary>
        private long finished = 1;

        /// <summary>
        /// Volatile because the message loop, the stop path and the UI all read and write it.
        /// </summary>
        private volatile bool isScaning;

        public static DiskScanner Instance
        {
            get { return instance; }
        }

        public List<Disk> AllDisks { get; private set; } = new List<Disk>();

        public List<DiskPartition> AllPartitons { get; private set; } = new List<DiskPartition>();

        public List<DiskPartition> LocalPartitons { get; private set; } = new List<DiskPartition>();

        public List<DiskPartition> ExternalPartitons { get; private set; } = new List<DiskPartition>();

        public List<DiskPartition> ScanPartitions
        {
            get { return scanPartitions; }
        }

        public DiskPartition CurrentScanPartition
        {
            get { return scanPartitions?.FirstOrDefault(); }
        }

        /// <summary>
        /// The partition an image is made of.
        /// </summary>
        public DiskPartition MirrorPartition { get; set; }

        public bool IsScaning
        {
            get { return isScaning; }
        }

        /// <summary>
        /// Stored in DataParseHelper's static state, so the parser sees the same value.
        /// </summary>
        public bool IsDeepScan
        {
            get { return DataParseHelper.IsDeepScan; }
            set { DataParseHelper.IsDeepScan = value; }
        }

        public TaskState ScanStatus { get; private set; } = TaskState.Stop;

        public bool DisplaySuggest { get; set; }

        /// <summary>
        /// The quick scan's results are kept in a deep scan when the engine reads the file system
        /// itself (NTFS to FAT64).
        /// </summary>
        public bool IsSupportMergeScan
        {
            // Relies on FileSystemType placing NTFS through FAT64 next to each other; a value
            // added between them would count as supported too.
            get
            {
                DiskPartition p = CurrentScanPartition;
                return p != null && p.SystemType >= FileSystemType.NTFS && p.SystemType <= FileSystemType.FAT64;
            }
        }

        #region Disk list

        /// <summary>
        /// Reads the disks, their partitions and volumes from WMI, then tells the disk-list
        /// handlers. False when WMI could not be read.
        /// </summary>
        public bool LoadDisks()
        {
            List<Disk> disks = new List<Disk>();
            try
            {
                // The root of the Windows folder, such as C:\. Each volume's mount point is
                // compared with it to mark the system partition.
                string systemRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                {
                    foreach (ManagementObject drive in searcher.Get())
                    {
                        // A USB bus, or a media type starting with Removable, marks the disk as
                        // external. That decides its DiskType and the type of its partitions.
                        string bus = drive["InterfaceType"] as string;
                        string media = drive["MediaType"] as string;
                        Disk disk = new Disk
                        {
                            Index = Convert.ToInt32(drive["Index"]),
                            Name = drive["Model"] as string,
                            ProductName = drive["Model"] as string,
                            VendorName = drive["Manufacturer"] as string,
                            DeviceId = drive["DeviceID"] as string,
                            Uuid = (drive["SerialNumber"] as string)?.Trim(),
                            TotalSize = Convert.ToUInt64(drive["Size"] ?? 0UL),
                            IsExternal = bus == "USB" || (media != null && media.StartsWith("Removable", StringComparison.OrdinalIgnoreCase)),
                            Children = new List<DiskPartition>()
                        };
                        disk.DiskType = disk.IsExternal ? DiskType.UDISK : DiskType.HDD;
                        // Each partition's Id is its position among the disk's partitions read so
                        // far: 0 for the first, 1 for the second.
                        foreach (ManagementObject part in drive.GetRelated("Win32_DiskPartition"))
                        {
                            DiskPartition partition = new DiskPartition
                            {
                                Id = disk.Children.Count,
                                DiskIndex = disk.Index,
                                DiskType = disk.DiskType,
                                DeviceId = disk.DeviceId,
                                IsExternal = disk.IsExternal,
                                DiskOffset = Convert.ToInt64(part["StartingOffset"] ?? 0L),
                                TotalSize = Convert.ToUInt64(part["Size"] ?? 0UL),
                                PartitionName = part["Name"] as string,
                                PartitionType = disk.IsExternal ? DiskPartitionType.External : DiskPartitionType.Partition,
                                IsValid = true
                            };
                            // The volume fields are assigned for each related logical disk, so
                            // with several the last one's values remain.
                            foreach (ManagementObject volume in part.GetRelated("Win32_LogicalDisk"))
                            {
                                string letter = volume["DeviceID"] as string;
                                partition.MountPoint = letter + "\\";
                                partition.DosDeviceName = letter;
                                partition.Name = volume["VolumeName"] as string;
                                partition.Uuid = volume["VolumeSerialNumber"] as string;
                                partition.PartitionFileType = volume["FileSystem"] as string;
                                // The WMI file-system name becomes the engine's enum, with Unknown
                                // for names not listed in ToFileSystemType.
                                partition.SystemType = ToFileSystemType(partition.PartitionFileType);
                                partition.IsSystemPartition = string.Equals(partition.MountPoint, systemRoot, StringComparison.OrdinalIgnoreCase);
                            }
                            // A partition without a drive letter gets an id made of the disk
                            // serial and its offset; for example, serial S1 and offset 1048576
                            // give S11048576.
                            if (partition.MountPoint == null)
                            {
                                partition.Uuid = disk.Uuid + partition.DiskOffset;
                            }
                            // The history id starts equal to the final Uuid, whichever way that
                            // was set.
                            partition.HisUuid = partition.Uuid;
                            // A disk is marked as boot when any of its partitions holds the
                            // Windows folder.
                            disk.IsBoot |= partition.IsSystemPartition;
                            disk.Children.Add(partition);
                        }
                        disks.Add(disk);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any WMI failure the current lists are kept and the disk-list handlers are not
                // called.
                ProcessHelper.LogError(ex);
                return false;
            }
            SetDisks(disks);
            return true;
        }

        /// <summary>
        /// Takes a new disk list: every partition, the internal and the external ones.
        /// </summary>
        public void SetDisks(List<Disk> disks)
        {
            // Disks with null Children are skipped. The lists are replaced by new ones rather than
            // edited, so a caller holding an earlier list keeps it unchanged. disks itself must
            // not be null.
            List<DiskPartition> all = disks.Where(d => d.Children != null).SelectMany(d => d.Children).ToList();
            AllDisks = disks;
            AllPartitons = all;
            LocalPartitons = all.Where(p => !p.IsExternal).ToList();
            ExternalPartitons = all.Where(p => p.IsExternal).ToList();
            disksChanged?.Invoke();
        }

        private static FileSystemType ToFileSystemType(string name)
        {
            // Case-insensitive. Null or an unlisted name gives Unknown; FAT maps to FAT16 and
            // EXFAT to FAT64.
            switch ((name ?? string.Empty).ToUpperInvariant())
            {
                case "NTFS":
                    return FileSystemType.NTFS;
                case "FAT":
                case "FAT16":
                    return FileSystemType.FAT16;
                case "FAT12":
                    return FileSystemType.FAT12;
                case "FAT32":
                    return FileSystemType.FAT32;
                case "EXFAT":
                    return FileSystemType.FAT64;
                case "REFS":
                    return FileSystemType.REFS;
                default:
                    return FileSystemType.Unknown;
            }
        }

        public Disk FindDiskByIndex(int index)
        {
            return AllDisks?.FirstOrDefault(d => d.Index == index);
        }

        /// <summary>
        /// The volume holding the path: the longest mount point it starts with.
        /// </summary>
        public DiskPartition FindPartitionByPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            // Matching ignores case. For example, for D:\Mount\x.txt with mount points D:\ and
            // D:\Mount\, the longer D:\Mount\ wins.
            return AllPartitons?.Where(p => !string.IsNullOrEmpty(p.MountPoint) && path.StartsWith(p.MountPoint, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(p => p.MountPoint.Length).FirstOrDefault();
        }

        /// <summary>
        /// The scanned partition a found file came from, by its mount point; with one partition,
        /// that one.
        /// </summary>
        public DiskPartition FindPartitionByFile(DiskFile file)
        {
            // The field is read once, so a concurrent SetScanPartitions cannot swap the list
            // during the search.
            List<DiskPartition> parts = scanPartitions;
            if (file == null || parts == null || parts.Count == 0)
            {
                return null;
            }
            DiskPartition partition;
            // A NAS file's mount point is empty: its path starts with its partition's mount point.
            if (TryFindScanPartition(file.MountPoint, out partition) || TryFindScanPartition(file.FullPath?.Split('\\')[0], out partition))
            {
                return partition;
            }
            // With no match, a single chosen partition is taken to hold the file; with several,
            // the result is null.
            return parts.Count == 1 ? parts[0] : null;
        }

        public bool TryFindScanPartition(string mountPoint, out DiskPartition partition)
        {
            // Equality ignores case. Partitions without a mount point never match, and a null
            // mountPoint matches nothing.
            partition = scanPartitions?.FirstOrDefault(p => p.MountPoint != null && string.Equals(p.MountPoint, mountPoint, StringComparison.OrdinalIgnoreCase));
            return partition != null;
        }

        /// <summary>
        /// A partition with a drive letter is ready while its root can be read.
        /// </summary>
        public bool EnsurePartitionReady(DiskPartition partition)
        {
            if (partition == null)
            {
                return false;
            }
            // A partition without a mount point, such as an image from ScanImageOrWarn, counts as
            // ready.
            return string.IsNullOrEmpty(partition.MountPoint) || Directory.Exists(partition.MountPoint);
        }

        /// <summary>
        /// The file's partition is still in the disk list (its device was not removed).
        /// </summary>
        public bool IsFileOnAvailableDisk(DiskFile file)
        {
            DiskPartition partition = FindPartitionByFile(file);
            // The found partition is matched by disk index and start offset, not by object, so it
            // also matches partitions in a list loaded after the scan started.
            return partition != null && AllPartitons.Any(p => p.DiskIndex == partition.DiskIndex && p.DiskOffset == partition.DiskOffset);
        }

        /// <summary>
        /// Where the engines find a found file: its partition's id and its path there.
        /// </summary>
        public string ResolveFileLocationKey(DiskFile file)
        {
            DiskPartition partition = FindPartitionByFile(file);
            // Example: partition Uuid 1234 and path D:\a.txt give 1234|D:\a.txt. Without a
            // partition the file's own mount point is used.
            return (partition?.Uuid ?? file.MountPoint) + "|" + file.FullPath;
        }

        public void AddDisksChangedHandler(Action handler)
        {
            disksChanged += handler;
        }

        public void RemoveDisksChangedHandler(Action handler)
        {
            disksChanged -= handler;
        }

        #endregion

        #region Scan

        /// <summary>
        /// Several partitions or a location given by folder are only scanned quickly.
        /// </summary>
        public bool NeedsMultiPartitionScan()
        {
            List<DiskPartition> parts = scanPartitions;
            if (parts == null || parts.Count == 0)
            {
                return false;
            }
            DiskPartitionType type = parts[0].ScanPartitionType;
            // True for more than one partition, or for a first partition whose scan type is a
            // folder location (ReycleBin, Desktop, Document or Backup).
            return parts.Count > 1 || type == DiskPartitionType.ReycleBin || type == DiskPartitionType.Desktop || type == DiskPartitionType.Document || type == DiskPartitionType.Backup;
        }

        /// <summary>
        /// Lost partitions, deep-only ones and file systems the engine does not read get the deep
        /// (combined) scan only.
        /// </summary>
        public bool CanUseCombineScan()
        {
            DiskPartition p = CurrentScanPartition;
            // True only for a single partition of a non-folder type that is deep-only, lost, or on
            // a file system outside NTFS to FAT64.
            return p != null && !NeedsMultiPartitionScan() && (p.OnlyDeepScan || p.IsLostPartition || !IsSupportMergeScan);
        }

        public ScanMode GetRecommendedScanMode()
        {
            return CanUseCombineScan() ? ScanMode.CombineScan : ScanMode.FastScan;
        }

        public bool IsRecoveryPartition()
        {
            return CurrentScanPartition?.ScanPartitionType == DiskPartitionType.RecoveryPartition;
        }

        public bool IsMp4PartitionType()
        {
            return CurrentScanPartition?.IsEnhancedVideoScan == true;
        }

        public bool IsCloudPartitionType()
        {
            DiskPartitionType? type = CurrentScanPartition?.ScanPartitionType;
            // Without a partition the type is null, and lifted comparisons with null are false, so
            // the result is false. Relies on every cloud type lying between Cloud and
            // ICloudCalendarAttach in the enum.
            return type >= DiskPartitionType.Cloud && type <= DiskPartitionType.ICloudCalendarAttach;
        }

        public void SetScanPartitions(List<DiskPartition> partitions)
        {
            scanPartitions = partitions;
        }

        /// <summary>
        /// Leaves the scan: the parser thread stops and no partition is chosen.
        /// </summary>
        public void ResetScanPartitions()
        {
            // The parser thread is aborted before the list is cleared, so no parsing runs against
            // a missing partition list.
            DataParseHelper.AbortThread();
            scanPartitions = null;
            MirrorPartition = null;
        }

        /// <summary>
        /// Builds the result trees for the chosen partitions and returns the type tree's root.
        /// </summary>
        public DiskFolder InitCloudFolder(Action<byte[]> zipFileAction)
        {
            List<DiskPartition> parts = scanPartitions;
            if (IsCloudPartitionType())
            {
                return DataParseHelper.InitiCloudFolder(parts, zipFileAction);
            }
            // Non-cloud scans need a non-empty list, because the first partition's disk is looked
            // up; an unknown disk index uses an empty Disk. The second item of the returned tuple
            // is the type tree's root.
            return DataParseHelper.InitRootFolder(parts, FindDiskByIndex(parts[0].DiskIndex) ?? new Disk(), zipFileAction)?.Item2;
        }

        public void AddScanChangedHandler(Action<ScanProgress2, int> handler)
        {
            scanChanged += handler;
        }

        public void RemoveScanChangedHandler(Action<ScanProgress2, int> handler)
        {
            scanChanged -= handler;
        }

        /// <summary>
        /// Drops the screens' progress handlers of the engine client; the scanner's own end of
        /// scan stays.
        /// </summary>
        public void DetachProgressHandlers()
        {
            // ClearHandlers also removes OnScanCompleted, so it is added back right away.
            ScanPipeClient client = ScanPipeClient.GetInstance();
            client.ClearHandlers();
            client.ScanCompleted += OnScanCompleted;
        }

        /// <summary>
        /// Starts the parser thread and sends the scan request of the chosen partitions to the
        /// engine (frame Scan, JSON). A combined scan of a file system the engine reads runs in two
        /// phases.
        /// </summary>
        public void StartScan(ScanMode mode)
        {
            List<DiskPartition> parts = scanPartitions;
            // Ignored when nothing is chosen or a scan is already running.
            if (parts == null || parts.Count == 0 || isScaning)
            {
                return;
            }
            IsDeepScan = mode == ScanMode.CombineScan;
            ScanStatus = TaskState.Start;
            isScaning = true;
            // Re-arms OnScanCompleted so the first end of this scan is handled.
            Interlocked.Exchange(ref finished, 0);
            ScanPipeClient client = ScanPipeClient.GetInstance();
            // Removing before adding keeps a repeated StartScan from adding a second subscription.
            client.ScanCompleted -= OnScanCompleted;
            client.ScanCompleted += OnScanCompleted;
            client.EnableSmallMemory = parts[0].EnableSmallMemory;
            // Two-phase progress (10 to 100 percent) applies only to a deep scan of a file system
            // the engine reads itself.
            client.SetTwoPhase(IsDeepScan && IsSupportMergeScan);
            client.SetCompletedSteps(0);
            // One progress step per partition: with three partitions each covers a third of the
            // scale.
            client.SetTotalSteps(parts.Count);
            client.SetLastProgress(0);
            // The archive and the parser thread are started before the scan-changed handlers hear
            // of the start and before any request is sent.
            ScanHistoryStore.GetInstance().StartArchive(parts[0], parts[0].IsEnhancedVideoScan, false);
            DataParseHelper.InitThread();
            scanChanged?.Invoke(IsDeepScan ? ScanProgress2.DeepScaning : ScanProgress2.QuickScaning, 0);
            if (parts[0].PartitionType == DiskPartitionType.CloudDrive)
            {
                // A signed-in cloud drive is scanned by the cloud engine; its end ends the scan.
                CloudPipeClient cloud = CloudPipeClient.GetInstance();
                cloud.PruneScanHandlers();
                // Each cloud end runs TryFinishScan on its own thread and passes the code on to
                // OnScanCompleted, which ignores every end after the first.
                cloud.ScanCompleted += code => { Task.Factory.StartNew(() => cloud.TryFinishScan(), TaskCreationOptions.LongRunning); OnScanCompleted(code); };
                cloud.StartListening();
                return;
            }
            // The request reaches the engine as a Scan frame in the shared view, followed by pipe
            // command 1.
            client.SendFrame(BuildScanRequest(parts, mode), FrameKind.Scan);
        }

        /// <summary>
        /// The request the engine reads: mode, file-type flags and the partitions.
        /// </summary>
        public static byte[] BuildScanRequest(List<DiskPartition> partitions, ScanMode mode)
        {
            return Encoding.UTF8.GetBytes(SerializableHelper.JsonSerializeCaseName(new ScanRequest
            {
                Mode = (int)mode,
                FilterType = GetFileTypeFilterFlags(),
                Partitions = partitions
            }));
        }

        /// <summary>
        /// A signed-in cloud drive is scanned by the cloud engine (StartScan): its pause, resume and
        /// stop go there.
        /// </summary>
        private bool IsCloudDriveScan => scanPartitions?.FirstOrDefault()?.PartitionType == DiskPartitionType.CloudDrive;

        /// <summary>
        /// The parser pauses too. For the scan engine a pause is the same command 2 that StopScan
        /// sends; ResumeScan's command 3 continues the scan.
        /// </summary>
        public void PauseScan()
        {
            if (!isScaning)
            {
                return;
            }
            ScanStatus = TaskState.Pause;
            DataParseHelper.PauseParseJson(true);
            if (IsCloudDriveScan)
            {
                CloudPipeClient.GetInstance().SendStopCommand();
                return;
            }
            ScanPipeClient.GetInstance().SendStopRequest();
        }

        public void ResumeScan()
        {
            if (!isScaning)
            {
                return;
            }
            ScanStatus = TaskState.Start;
            DataParseHelper.PauseParseJson(false);
            if (IsCloudDriveScan)
            {
                CloudPipeClient.GetInstance().SendStartCommand();
                return;
            }
            ScanPipeClient.GetInstance().SendRestartRequest();
        }

        /// <summary>
        /// Stops the engine and asks for its result; without one in 15 s the scan ends here with
        /// that code.
        /// </summary>
        public void StopScan()
        {
            if (!isScaning)
            {
                return;
            }
            ScanStatus = TaskState.Stop;
            // The parser is unpaused, so a stop after a pause does not leave parsing halted while
            // OnScanCompleted waits for the queue.
            DataParseHelper.PauseParseJson(false);
            if (IsCloudDriveScan)
            {
                // The cloud engine is stopped and ended here, without a result (-99, as the scan
                // engine's timeout); an end it sends later no longer counts.
                CloudPipeClient cloud = CloudPipeClient.GetInstance();
                cloud.SendStopCommand();
                Task.Factory.StartNew(() => cloud.TryFinishScan(), TaskCreationOptions.LongRunning);
                OnScanCompleted(-99);
                return;
            }
            ScanPipeClient client = ScanPipeClient.GetInstance();
            client.SendStopRequest();
            // Blocks the caller for up to 15 seconds while RunScanWithTimeout waits for the
            // engine's code. If a result frame arrives first, this call's OnScanCompleted returns
            // without effect.
            OnScanCompleted(client.RunScanWithTimeout());
        }

        /// <summary>
        /// The engine's final result: the queued batches are parsed first and the scan's archive
        /// is finished with its record, then the handlers hear of the end (stopped or completed,
        /// with the code). Only the first end counts.
        /// </summary>
        private void OnScanCompleted(int code)
        {
            // Interlocked.Exchange returns the old value: the first caller gets 0 and goes on, and
            // every later one gets 1 until StartScan resets it. The stop state and the partition
            // are taken now because the callback runs later, once the parser's queue is empty.
            if (Interlocked.Exchange(ref finished, 1) == 1)
            {
                return;
            }
            bool stopped = ScanStatus == TaskState.Stop;
            DiskPartition partition = CurrentScanPartition;
            ScanPipeClient client = ScanPipeClient.GetInstance();
            client.ScanCompleted -= OnScanCompleted;
            // TryCompleteScan waits for the engine process to exit and then disposes the client,
            // so it runs on its own thread.
            Task.Factory.StartNew(() => client.TryCompleteScan(), TaskCreationOptions.LongRunning);
            DataParseHelper.WaitQueueCompleted(() =>
            {
                ScanHistoryStore.GetInstance().FinishArchive(CreateScanHistory(partition), code);
                ScanStatus = stopped ? TaskState.Stop : TaskState.Complete;
                isScaning = false;
                ScanProgress2 phase = stopped ? ScanProgress2.QuickStop : ScanProgress2.QuickCompleted;
                // Adding 3 turns a quick state into its deep one, so ScanProgress2 must keep each
                // deep value three above its quick counterpart.
                scanChanged?.Invoke(IsDeepScan ? phase + 3 : phase, code);
            });
        }

        /// <summary>
        /// The record of a scan that ends: its source, what it found and the types it asked for.
        /// </summary>
        private static ScanHistory CreateScanHistory(DiskPartition partition)
        {
            // The filter dictionary is copied, so later filter changes do not alter this record.
            // Both time fields take local time, and FilePath and ScanFolderPath both take
            // ScanFolder.
            return new ScanHistory
            {
                Uuid = ScanHistoryStore.GetPartitionUuid(partition),
                VolumeName = partition.Name,
                FilePath = partition.ScanFolder,
                ScanFolderPath = partition.ScanFolder,
                PartitionType = (int)partition.ScanPartitionType,
                ScanPartitionType = partition.ScanPartitionType,
                SystemType = partition.SystemType,
                Partition = partition,
                FileCount = DataParseHelper.ScanTotalFileCount,
                FileSize = (ulong)DataParseHelper.ScanTotalFileSize,
                ScanTime = DateTime.Now,
                ScanDateTime = DateTime.Now,
                IsEnhancedVideoScan = partition.IsEnhancedVideoScan,
                FileTypeFilter = new Dictionary<FolderType, byte>(DataParseHelper.FileTypeFilterDic)
            };
        }

        /// <summary>
        /// Tells the scan screen the device was lost (false): the scan stops.
        /// </summary>
        public void SendScanStateMessage(bool isRunning)
        {
            // StopScan returns at once when no scan runs; the message is sent either way.
            if (!isRunning)
            {
                StopScan();
            }
            Messenger.Default.Send<bool>(isRunning, ViewAction.ScanStop);
        }

        public void ClearSearchSuggestions()
        {
            DisplaySuggest = false;
        }

        /// <summary>
        /// The report's default file name: the scanned location and the time.
        /// </summary>
        public string BuildReportFileName()
        {
            DiskPartition p = CurrentScanPartition;
            // The name falls back to the mount point and then to an empty string. For mount point
            // E:\ without a name, the invalid : and \ are removed, giving E, an underscore and a
            // 14-digit local timestamp from year to second.
            string name = p == null ? string.Empty : (string.IsNullOrEmpty(p.Name) ? p.MountPoint : p.Name) ?? string.Empty;
            name = new string(name.Where(c => Array.IndexOf(Path.GetInvalidFileNameChars(), c) < 0).ToArray());
            return name + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// The chosen file types as bits (1 &lt;&lt; type, 64 of them: Zip, Exe and Info are past 32);
        /// 0 when all types are scanned.
        /// </summary>
        public static long GetFileTypeFilterFlags()
        {
            long flags = 0;
            foreach (FolderType type in DataParseHelper.FileTypeFilterDic.Keys)
            {
                // Example: types with values 0 and 3 give 1 | 8 = 9, and an empty dictionary gives
                // 0. A shift on a long uses only the low six bits of the count, so type values
                // must stay below 64.
                flags |= 1L << (int)type;
            }
            return flags;
        }

        public static void SetGlobalSwitch(bool isOn)
        {
            // Sets the scanning flag directly, without StartScan's setup or OnScanCompleted's
            // teardown.
            instance.isScaning = isOn;
        }

        public static FileFilter GetFileFilter()
        {
            // When no filter is set, a new default one is returned but not kept in the field.
            return fileFilter ?? new FileFilter();
        }

        public static void SetFileFilter(FileFilter filter)
        {
            fileFilter = filter;
        }

        #endregion

        /// <summary>
        /// Serialized by BuildScanRequest. Mode holds the ScanMode value and FilterType the bits
        /// from GetFileTypeFilterFlags.
        /// </summary>
        private sealed class ScanRequest
        {
            public int Mode { get; set; }
            public long FilterType { get; set; }
            public List<DiskPartition> Partitions { get; set; }
        }
    }

    /// <summary>
    /// What the result screen shows, kept for the search screen.
    /// </summary>
    public sealed class FileFilter
    {
        public ScanMode ScanType { get; set; }
        public ListLayout ListType { get; set; }
        public FilterCondition Condition { get; set; } = new FilterCondition();
        public bool IsEnhancedVideoScan { get; set; }
    }
}
