/*
 * Drives a scan in another process: commands go over two named pipes, while bulk data travels
 * through a shared memory-mapped buffer guarded by two named events. SendRequest connects, maps
 * the buffer, starts OnReceiveScanResultThread, writes a framed request into the buffer and then
 * sends a Read command. The receive thread blocks on the ready event, reads each framed block,
 * passes it to DataParser or ScanResultReceived, then signals the read event so the peer can write
 * again. Dispose cancels and wakes that thread before releasing pipes, view, map and events.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.IO.Pipes;
using System.IO.MemoryMappedFiles;
using System.Threading.Tasks;

using SytaRel;
using TS.Common;
using SytaRel.Models;
using SytaRel.Models.PipeMsg;
using SytaRel.Helper;

public sealed class ScanPipeClient2 : PipeClientBase2
{
    #region Fields

    private const uint EVENT_ALL_ACCESS = 0x1F0003;
    /// <summary>
    /// Win32 INFINITE: the receive thread waits on the ready event with no time limit until it is
    /// signaled, including by Dispose.
    /// </summary>
    private const uint INFINITE = 0xFFFFFFFF;
    /// <summary>
    /// View size of 64 MiB plus 512 bytes, holding the 8-byte type and length header followed by
    /// the payload.
    /// </summary>
    private const long ScanBufferSize = 67109376L;
    /// <summary>
    /// Block type tags: this client writes 1 for a request; the receive thread acts on 2, the final
    /// result, and 4, intermediate data, and ignores any other value.
    /// </summary>
    private const int MsgTypeBufferScan = 1;
    private const int MsgTypeCallBack = 2;
    private const int MsgTypeBufferNotify = 4;

    /// <summary>
    /// Invoked on the receive thread, not the caller's thread, with the code parsed from a type 2
    /// block.
    /// </summary>
    public Action<int> ScanResultReceived;

    private int m_Port;
    private double m_Progress;
    private double m_Speed;
    private MemoryMappedFile m_ScanMemoryMap;
    private MemoryMappedViewStream m_ScanReadStream;
    private volatile IntPtr m_DataReadyEvent = IntPtr.Zero;
    private volatile IntPtr m_DataReadEvent = IntPtr.Zero;
    /// <summary>
    /// Serializes the token source and the two event handles between Dispose and the receive
    /// thread's cleanup.
    /// </summary>
    private readonly object m_SyncForCancellationTokenSource = new object();
    private CancellationTokenSource m_CancellationTokenSource;

    #endregion

    #region Property
    public override string Name => DecodeBase64(RuntimeGuard.Decrypt(2051073522));

    /// <summary>
    /// InstanceId is appended so concurrent app instances use separate pipes; the mapped buffer and
    /// its events are named the same way.
    /// </summary>
    public override string InPipeName() => DecodeBase64(RuntimeGuard.Decrypt(2051073503)) + RuntimeGuard.Decrypt(2051021783) + NativeMethods2.InstanceId;

    public override string OutPipeName() => DecodeBase64(RuntimeGuard.Decrypt(2051073464)) + RuntimeGuard.Decrypt(2051021783) + NativeMethods2.InstanceId;

    public override string ProcessArguments() => NativeMethods2.InstanceId ?? string.Empty;

    public override uint GetBufferSize() => 1048576u;

    public int GetRetryCount()
    {
        return this.m_Port;
    }

    public void SetRetryCount(int value)
    {
        this.m_Port = value;
    }

    public double GetTimeoutSeconds()
    {
        return this.m_Progress;
    }

    public void SetTimeoutSeconds(double value)
    {
        this.m_Progress = value;
    }

    public double GetDelaySeconds()
    {
        return this.m_Speed;
    }

    public void SetDelaySeconds(double value)
    {
        this.m_Speed = value;
    }

    #endregion

    #region Instance

    private ScanPipeClient2() { }

    private static readonly object sync = new object();

    private static ScanPipeClient2 m_Instance = null;

    public static ScanPipeClient2 GetInstance()
    {
        if (m_Instance == null)
        {
            lock (sync)
            {
                if (m_Instance == null)
                    m_Instance = new ScanPipeClient2();
            }
        }

        return m_Instance;
    }

    #endregion

    #region Event

    /// <summary>
    /// Every Action&lt;int&gt; in the invocation list is unsubscribed, so no handler remains
    /// afterwards; exceptions during removal are ignored.
    /// </summary>
    public void RemoveFaultedHandlers()
    {
        try
        {
            if (ScanResultReceived != null)
            {
                foreach (Delegate handler in ScanResultReceived.GetInvocationList())
                {
                    var callBack = handler as Action<int>;
                    if (callBack != null)
                    {
                        ScanResultReceived -= callBack;
                    }
                }
            }
        }
        catch { }
    }

    #endregion

    #region Connection

    [HandleProcessCorruptedStateExceptions]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public void SendRequest(byte[] data)
    {
        try
        {
            // On a false Connect, a pipe not connecting within GetTimeout, or an event that cannot
            // be opened, the method returns without sending anything.
            if (!Connect())
            {
                return;
            }

            this.inPipe = new NamedPipeClientStream(RuntimeGuard.Decrypt(2051038082), InPipeName(),
                PipeDirection.InOut);

            this.outPipe = new NamedPipeClientStream(RuntimeGuard.Decrypt(2051038082), OutPipeName(),
                PipeDirection.InOut);

            if (!WaitForConnection(inPipe, GetTimeout()) || !WaitForConnection(outPipe, GetTimeout()))
            {
                return;
            }

            // OpenExisting throws when no mapping of that name exists, and the catch below logs
            // the error and disposes the client.
            this.m_ScanMemoryMap = MemoryMappedFile.OpenExisting(RuntimeGuard.Decrypt(2051073433) + NativeMethods2.InstanceId, MemoryMappedFileRights.ReadWrite);

            this.m_ScanReadStream = this.m_ScanMemoryMap.CreateViewStream(0, ScanBufferSize, MemoryMappedFileAccess.ReadWrite);

            this.m_DataReadyEvent = NativeMethods2.OpenEvent(EVENT_ALL_ACCESS, 0, RuntimeGuard.Decrypt(2051073433) + NativeMethods2.InstanceId + RuntimeGuard.Decrypt(2051072667));

            this.m_DataReadEvent = NativeMethods2.OpenEvent(EVENT_ALL_ACCESS, 0, RuntimeGuard.Decrypt(2051073433) + NativeMethods2.InstanceId + RuntimeGuard.Decrypt(2051072616));

            if (this.m_DataReadyEvent == IntPtr.Zero || this.m_DataReadEvent == IntPtr.Zero)
            {
                return;
            }

            this.m_CancellationTokenSource = new CancellationTokenSource();

            // The receive loop starts before the request is written and announced, so it is
            // already waiting when the peer responds.
            _ = Task.Factory.StartNew(this.OnReceiveScanResultThread, this.m_CancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            // Frame layout shared with the receive thread: bytes 0-3 hold the type and bytes 4-7
            // the payload length, both Int32 in machine byte order, then the payload. A 100-byte
            // request starts with 1, then 100, then its bytes.
            this.m_ScanReadStream.Seek(0, SeekOrigin.Begin);

            var bLen = BitConverter.GetBytes(MsgTypeBufferScan);
            this.m_ScanReadStream.Write(bLen, 0, bLen.Length);

            bLen = BitConverter.GetBytes(data.Length);
            this.m_ScanReadStream.Write(bLen, 0, bLen.Length);

            this.m_ScanReadStream.Write(data, 0, data.Length);
            PipeMsg<string> cmdpkg;
            var jsonMonitor = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>()
            {
                Cmd = (int)EnumMsg4DDiG.Read
            });
            this.SendRequestAndReadResult(jsonMonitor, out cmdpkg);

            return;
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, RuntimeGuard.Decrypt(2051073403));
            Dispose();
        }
    }

    /// <summary>
    /// Returns true only when the process handle from GetPtr is valid, logging it in hex; the
    /// client is disposed afterwards in every case, even when process is null or something throws.
    /// </summary>
    public bool TryOpenDevice()
    {
        bool ret = false;
        try
        {
            if (process != null)
            {
                process.Refresh();
                if (process != null)
                {
                    var msg = string.Format("Scan mMemoryMapFile.GetPtr = {0:X8}", process.GetPtr());
                    ProcessHelper.LogInfo(msg);
                    if (!NativeMethods2.IsInvalidHandle(process.GetPtr()))
                    {
                        ret = true;
                    }
                }
            }
        }
        catch { }

        Dispose();

        return ret;
    }

    public void RequestStop()
    {
        // Nothing is sent when the scan process is not running, and the reply is discarded.
        if (!IsProcessActive())
        {
            return;
        }

        var wxMessageJson = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>()
        {
            Cmd = (int)EnumMsg4DDiG.StopNow
        });
        this.SendRequestAndReadResult<string>(wxMessageJson, out _);

        ProcessHelper.LogInfo("使用 Pipe-WM_COPYDATA-EnumMsg4DDiG_StopNow");
    }

    public void RequestRestart()
    {
        if (!IsProcessActive())
        {
            return;
        }

        var wxMessageJson = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>()
        {
            Cmd = (int)EnumMsg4DDiG.ScanStart
        });
        this.SendRequestAndReadResult<string>(wxMessageJson, out _);

        ProcessHelper.LogInfo("使用 Pipe-WM_COPYDATA-EnumMsg4DDiG_ScanStart");
    }

    public void CloseConnections()
    {
        // Each close is tried separately so one failure does not skip the others; the buffer,
        // events and receive thread are left to Dispose.
        try
        {
            inPipe?.Close();
        }
        catch { }

        try
        {
            outPipe?.Close();
        }
        catch { }

        try
        {
            process?.Close();
        }
        catch { }

        ProcessHelper.LogInfo("扫描结束");
    }
    #endregion

    #region 接收数据
    [HandleProcessCorruptedStateExceptions]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    private void OnReceiveScanResultThread()
    {
        try
        {
            // The loop ends on cancellation, on any wait result other than success, after a type 2
            // block, or once Dispose has cleared the buffer or the ready event.
            while (!this.m_CancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    var wait_ret = NativeMethods2.WaitForSingleObject(this.m_DataReadyEvent, INFINITE);
                    if (wait_ret != 0 || this.m_ScanMemoryMap == null || this.m_ScanReadStream == null || this.m_DataReadyEvent == IntPtr.Zero)
                    {
                        return;
                    }

                    this.m_ScanReadStream.Seek(0, SeekOrigin.Begin);

                    // Two 4-byte reads give the type and length; the loop then repeats Read until
                    // the whole payload is copied, since one Read may return fewer bytes. For type
                    // 4 with length 1000, 1000 bytes go to ParseBufferAsync.
                    var bLen = new byte[4];
                    this.m_ScanReadStream.Read(bLen, 0, bLen.Length);
                    int _type = BitConverter.ToInt32(bLen, 0);

                    this.m_ScanReadStream.Read(bLen, 0, bLen.Length);

                    int NamedPipedServerLen = BitConverter.ToInt32(bLen, 0);

                    var bDataProcBuffer = new byte[NamedPipedServerLen];
                    int _currentBufferPos = 0;
                    while (_currentBufferPos < NamedPipedServerLen)
                    {
                        var bytesRead = this.m_ScanReadStream.Read(bDataProcBuffer, _currentBufferPos, NamedPipedServerLen - _currentBufferPos);
                        _currentBufferPos += bytesRead;
                    }

                    switch (_type)
                    {
                        // A type 2 block ends the scan: handlers receive its code, the process is
                        // closed and the thread returns, with the finally still signaling the read
                        // event.
                        case MsgTypeCallBack:
                            int code = DataParser.ParseScanResult(bDataProcBuffer).Code;

                            ScanResultReceived?.Invoke(code);

                            process?.Close();

                            return;
                        case MsgTypeBufferNotify:
                            // Parsing is not awaited, so the buffer goes back to the peer at once;
                            // bDataProcBuffer is a fresh array, so the next block cannot overwrite
                            // it.
                            _ = DataParser.ParseBufferAsync(bDataProcBuffer);
                            break;
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    try
                    {
                        // After every block, including failed ones and the type 2 return, the
                        // ready event is reset and the read event set, handing the buffer back to
                        // the writer.
                        lock (this.m_SyncForCancellationTokenSource)
                        {
                            if (this.m_DataReadyEvent != IntPtr.Zero)
                            {
                                NativeMethods2.ResetEvent(this.m_DataReadyEvent);
                            }
                            if (this.m_DataReadEvent != IntPtr.Zero)
                            {
                                NativeMethods2.SetEvent(this.m_DataReadEvent);
                            }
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
            try
            {
                // The token source is disposed and cleared here, so a later Dispose finds it null
                // and skips cancelling.
                lock (this.m_SyncForCancellationTokenSource)
                {
                    if (this.m_CancellationTokenSource != null)
                    {
                        this.m_CancellationTokenSource.Dispose();
                        this.m_CancellationTokenSource = null;
                    }
                }
            }
            catch { }
        }
    }

    #endregion

    #region 统一命令通道
    private void SendRequestAndReadResult<T>(string xmlMsg, out PipeMsg<T> ret)
    {
        ret = null;
        // requestLock keeps each write and its matching read together, so replies to concurrent
        // commands cannot be swapped.
        lock (this.requestLock)
        {
            try
            {
                if (this.inPipe != null && this.inPipe.IsConnected && this.outPipe != null && this.outPipe.IsConnected)
                {
                    // The JSON is sent as UTF-8 bytes of its Base64 form: "{}" becomes the 4 bytes
                    // of "e30=".
                    var jsonSender = System.Text.Encoding.UTF8.GetBytes(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xmlMsg)));
                    this.inPipe.Write(jsonSender, 0, jsonSender.Length);
                    this.inPipe.Flush();
                    this.inPipe.WaitForPipeDrain();

                    // The reply is taken from a single Read of at most GetBufferSize bytes, 1 MiB.
                    jsonSender = new byte[(int)GetBufferSize()];
                    var cbRead = this.outPipe.Read(jsonSender, 0, jsonSender.Length);

                    var resStr = System.Text.Encoding.UTF8.GetString(jsonSender, 0, cbRead);
                    ret = resStr != null ? resStr.JsonDerialize<PipeMsg<T>>() : null;
                }
                // When either pipe is missing or disconnected nothing is sent and ret stays null,
                // as after a logged exception.
                return;
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, $"{Name}:SendRequestAndReadResult");
                return;
            }
        }
    }
    #endregion

    #region Dispose

    [HandleProcessCorruptedStateExceptions]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public override void Dispose()
    {
        try
        {
            // Cancelling first lets the receive loop stop at its next check; that thread disposes
            // the token source itself.
            lock (this.m_SyncForCancellationTokenSource)
            {
                if (this.m_CancellationTokenSource != null)
                {
                    if (!this.m_CancellationTokenSource.IsCancellationRequested)
                        this.m_CancellationTokenSource.Cancel();
                }
            }
        }
        catch { }

        try
        {
            base.Dispose();
            this.m_ScanReadStream?.Dispose();
            this.m_ScanMemoryMap?.Dispose();
            lock (this.m_SyncForCancellationTokenSource)
            {
                if (this.m_DataReadEvent != IntPtr.Zero)
                {
                    NativeMethods2.CloseHandle(this.m_DataReadEvent);
                    this.m_DataReadEvent = IntPtr.Zero;
                }
                if (this.m_DataReadyEvent != IntPtr.Zero)
                {
                    // Setting the ready event before closing it wakes the receive thread from its
                    // infinite wait so it can see the cancellation or cleared handle and exit.
                    NativeMethods2.SetEvent(this.m_DataReadyEvent);
                    NativeMethods2.CloseHandle(this.m_DataReadyEvent);
                    this.m_DataReadyEvent = IntPtr.Zero;
                }
            }
        }
        catch { }

        // These resets run even if a close above threw, so later calls treat the resources as
        // gone.
        this.m_DataReadEvent = IntPtr.Zero;
        this.m_DataReadyEvent = IntPtr.Zero;
        this.m_ScanMemoryMap = null;
        this.m_ScanReadStream = null;
    }

    #endregion
}

/// <summary>
/// Commands of the older scan client, numbered as ScanPipeClient sends them.
/// </summary>
public enum EnumMsg4DDiG
{
    Read = 1,
    StopNow = 2,
    ScanStart = 3
}
