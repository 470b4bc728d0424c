using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

/// <summary>
/// Wraps one child process started through CreateProcess. Exit state lives in two longs touched
/// only through Interlocked, so the getters can be read without taking the lock.
/// </summary>
public sealed class ManagedProcess : IDisposable
{
    private readonly object _readLocker = new object();

    public ManagedProcess()
    {
    }

    /// <summary>
    /// Gets the exit code of the process
    /// </summary>
    public long GetExitCode()
    {
        long res = Interlocked.Read(ref _burningProcessResult);
        return res;
    }

    /// <summary>
    /// internal method for setting result
    /// </summary>
    /// <param name="value"></param>
    private void SetBurningProcessResult(long value)
    {
        Interlocked.Exchange(ref _burningProcessResult, value);
    }
    /// <summary>
    /// Holds the exit code once the process is seen to finish, or -1 after Kill.
    /// </summary>
    long _burningProcessResult = 0;

    /// <summary>
    /// Gets indication whether the process completed
    /// </summary>
    public bool HasExited()
    {
        long res = Interlocked.Read(ref _writeCompleted);
        return res == 1;
    }

    /// <summary>
    /// internal method to set completed
    /// </summary>
    /// <param name="value"></param>
    private void SetWriteCompleted(bool value)
    {
        Interlocked.Exchange(ref _writeCompleted, value ? 1 : 0);
    }
    /// <summary>
    /// Holds 1 once the process is known to have ended and 0 otherwise. It is a long so
    /// Interlocked.Read can be used on it.
    /// </summary>
    long _writeCompleted = 0;

    public IntPtr? GetProcessId()
    {
        // Copies the field into a local first so a concurrent Kill or Dispose that nulls it cannot
        // cause a null dereference between the check and the read.
        var writing = _cancellationProcessInfo;
        return writing == null ? (IntPtr?)null : writing.firstHandle;
    }

    [System.Security.SecurityCritical]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    public bool Start(ProcessStartInfo burningBatFile, CreationFlags createProcessDwCreationFlags)
    {
        lock (_readLocker)
        {

            ProcessInfo newBurningBatFile = null;
            // Clears the completed flag before the new launch so HasExited never reports the
            // previous run.
            SetWriteCompleted(false);



            try
            {
                // Releases the handles of any earlier run before replacing the pair, so a second
                // Start does not leak them.
                if (_cancellationProcessInfo != null)
                    _cancellationProcessInfo.ReleaseHandles();

                _cancellationProcessInfo = new NativeHandlePair();

                newBurningBatFile = new ProcessInfo();

                StringBuilder batBuilder = new StringBuilder();
                // Quotes the program path so a path with spaces is parsed as a single token on the
                // command line.
                batBuilder.Append("\"" + burningBatFile.FileName.Trim() + "\"");
                if (!string.IsNullOrWhiteSpace(burningBatFile.Arguments))
                {
                    batBuilder.Append(' ');
                    batBuilder.Append(burningBatFile.Arguments);
                }

                CreationFlags dwCreationFlags = createProcessDwCreationFlags | CreationFlags.CREATE_DEFAULT_ERROR_MODE;
                if (burningBatFile.CreateNoWindow)
                    dwCreationFlags |= CreationFlags.CREATE_NO_WINDOW;
                // An empty working directory falls back to the current directory. Note that this
                // writes back into the caller's ProcessStartInfo.
                if (string.IsNullOrWhiteSpace(burningBatFile.WorkingDirectory))
                    burningBatFile.WorkingDirectory=Environment.CurrentDirectory;
                return NativeMethods2.CreateProcess(null, batBuilder, null, null
                , false,
                     dwCreationFlags,
                    IntPtr.Zero,
                    burningBatFile.WorkingDirectory, newBurningBatFile, _cancellationProcessInfo);
            }
            catch (Exception ex)
            {

                ProcessHelper.LogError(ex, RuntimeGuard.DecodeString(2051017504));
                return false;
            }
            finally
            {
                // The per-call process info is always closed here, whether or not the launch
                // succeeded. Only _cancellationProcessInfo keeps a handle alive for later waits
                // and kills.
                if (newBurningBatFile != null)
                    newBurningBatFile.CloseHandles();
            }
        }
    }

    [System.Security.SecurityCritical]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    public bool RefreshExitStatus()
    {
        lock (_readLocker)
        {
            try
            {
                // Returns true, meaning nothing is left running, when no process was started, its
                // exit is already recorded or its handle is zero.
                if
                (_cancellationProcessInfo == null
                || HasExited()
                || _cancellationProcessInfo.firstHandle == IntPtr.Zero)
                    return true;

                int processResult;
                if (NativeMethods2.GetExitCodeProcess(_cancellationProcessInfo.firstHandle, out processResult))
                {
                    // 259 is the value GetExitCodeProcess reports while the process is still
                    // running, so any other value is taken as a real exit code.
                    if (processResult != 259)
                    {
                        SetBurningProcessResult((long)processResult);
                        SetWriteCompleted(true);
                        return true;
                    }
                }
            }
            catch
            { }
            // Returns false when the process is still running, when the query failed, or when an
            // exception was swallowed.
            return false;
        }

    }

    [System.Security.SecurityCritical]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    public bool WaitForExit(uint waitMilliseconds)
    {
        try
        {
            lock (_readLocker)
            {
                if (_cancellationProcessInfo == null || HasExited())
                    return false;
            }

            // The wait runs outside the lock so other callers, including Kill, are not blocked for
            // the whole timeout.
            uint waitResult = NativeMethods2.WaitForSingleObject(_cancellationProcessInfo.firstHandle, waitMilliseconds);
            lock (_readLocker)
            {
                // Zero means the handle became signalled. The field is checked again because Kill
                // may have released and cleared it during the wait.
                if (waitResult == 0 && _cancellationProcessInfo != null)
                {
                    int processResult;
                    NativeMethods2.GetExitCodeProcess(_cancellationProcessInfo.firstHandle, out processResult);
                    SetBurningProcessResult(processResult);
                    SetWriteCompleted(true);
                    return true;
                }
            }
        }
        catch
        { }



        return false;


    }

    public void WaitForever()
    {
        // uint.MaxValue is passed as the timeout, which is the infinite wait value for
        // WaitForSingleObject.
        bool result = this.WaitForExit(uint.MaxValue);
    }


    /// <summary>
    /// Shut down current process
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    public void Kill()
    {
        try
        {
            lock (_readLocker)
            {
                if (_cancellationProcessInfo == null || HasExited() || _cancellationProcessInfo.firstHandle == IntPtr.Zero)
                    return;

                int processResult;
                // If the process has already ended, the real exit code is kept and the process is
                // not terminated.
                if (NativeMethods2.GetExitCodeProcess(_cancellationProcessInfo.firstHandle, out processResult) && processResult != 259)
                {
                    SetBurningProcessResult((long)processResult);
                    SetWriteCompleted(true);
                    return;
                }
                // Terminates the process with exit code -1.
                NativeMethods2.TerminateProcess(_cancellationProcessInfo.firstHandle, -1);
            }
        }
        catch
        { }
        finally
        {
            // Handles are released even when terminating throws, and the field is nulled so later
            // calls see no process.
            lock (_readLocker)
            {
                if (_cancellationProcessInfo != null)
                {
                    _cancellationProcessInfo.ReleaseHandles();
                    _cancellationProcessInfo = null;
                }
            }
        }

        // Runs even on the early return at the already-exited check, so a real exit code recorded
        // there is overwritten with -1.
        this.SetBurningProcessResult(-1);
        //Always set anyway
        SetWriteCompleted(true);

    }

    NativeHandlePair _cancellationProcessInfo = null;

    public void Close() => Kill();

    public bool Refresh() => RefreshExitStatus();

    public IntPtr GetPtr() => GetProcessId() ?? IntPtr.Zero;

    public void Dispose()
    {
        lock (_readLocker)
        {
            if (_cancellationProcessInfo != null)
            {
                _cancellationProcessInfo.ReleaseHandles();
                _cancellationProcessInfo = null;
            }
        }
    }




}
