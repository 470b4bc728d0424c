using System;
using System.IO.Pipes;
using System.IO.MemoryMappedFiles;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using System.Security;

/// <summary>
/// Lazily created singleton client. Pipe and shared memory names are suffixed with
/// NativeMethods2.InstanceId, so they pair only with a helper that uses the same id.
/// </summary>
public sealed class SharedMemoryPipeClient : PipeClientBase2, IDisposable
{
    MemoryMappedFile _mmf = null;
    MemoryMappedViewStream _mmvs = null;
    static SharedMemoryPipeClient _instance = null;
    static readonly object _locker = new object();
    public override string Name
    {
        get { return DecodeBase64("U2VydmVy"); }
    }

    public override string InPipeName() =>
        DecodeBase64("U2VydmVyXzE=") + "_" + NativeMethods2.InstanceId;

    public override string OutPipeName() =>
        DecodeBase64("U2VydmVyXzI=") + "_" + NativeMethods2.InstanceId;

    public override string ProcessArguments() => NativeMethods2.InstanceId ?? string.Empty;

    public override uint GetBufferSize() => 4096 * 256;

    /// <summary>
    /// Double-checked locking. Only one instance is ever created, even when several threads call
    /// this at once.
    /// </summary>
    public static SharedMemoryPipeClient GetInstance()
    {
        if (_instance == null)
        {
            lock (_locker)
            {
                if (_instance == null)
                {
                    _instance = new SharedMemoryPipeClient();
                }
            }
        }
        return _instance;
    }

    /// <summary>
    /// Pipes and the mapping are opened once and reused. Later calls only re-run Connect. Returns
    /// false if either pipe does not connect within the timeout.
    /// </summary>
    private bool CreateConnect()
    {
        if (!Connect())
        {
            return false;
        }

        if (this.inPipe == null)
        {
            this.inPipe = new NamedPipeClientStream(".", this.InPipeName(), PipeDirection.InOut);
            this.outPipe = new NamedPipeClientStream(".", this.OutPipeName(), PipeDirection.InOut);

            if (!WaitForConnection(this.inPipe, GetTimeout()) || !WaitForConnection(this.outPipe, GetTimeout()))
            {
                // Releases both pipes so a half-connected pair is not kept.
                Dispose();
                return false;
            }
        }

        if (_mmf == null)
        {
            // OpenExisting throws if the helper has not created the mapping yet. It does not
            // return null.
            _mmf = MemoryMappedFile.OpenExisting("SharedMemory_" + NativeMethods2.InstanceId, MemoryMappedFileRights.ReadWrite);
            // The view covers 32 MiB from offset 0, so the mapping must be at least that large or
            // this call throws.
            _mmvs = _mmf.CreateViewStream((long)0L, (long)(1024 * 1024 * 32), MemoryMappedFileAccess.ReadWrite);
            if (_mmf == null || _mmvs == null)
                return false;
        }
        return true;
    }


    /// <summary>
    /// Saves one found file: the request from DataParser.FileToProtoBuf goes through the shared
    /// view as frame 1 with command 1; a positive limitSize caps the bytes written. -99 when the
    /// helper is not reached.
    /// </summary>
    public int SaveTestFile(byte[] request, int limitSize = 0)
    {
        lock (requestLock)
        {
            try
            {
                if (!CreateConnect())
                {
                    return -99;
                }
                return SendSharedRequest(_mmvs, 1, request, 1, limitSize > 0 ? limitSize.ToString() : null);
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, Name);
                Dispose();
            }
        }
        return -99;
    }

    /// <summary>
    /// Dispose of the managed and unmanaged resources.
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public override void Dispose()
    {
        // Exceptions during release are swallowed. The fields are still nulled afterwards so the
        // next connect recreates the mapping.
        try
        {
            this.inPipe?.Dispose();
            this.outPipe?.Dispose();
            if (_mmvs != null)
            {
                _mmvs.Dispose();
            }
            _mmf?.Dispose();
        }
        catch { }
        _mmvs = null;
        _mmf = null;
    }
}
