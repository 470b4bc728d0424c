/*
 * Starts one process through native CreateProcess and tracks its exit. The process handle lives in
 * _processHandles, guarded by _syncRoot. The exit code and the exited flag are longs accessed with
 * Interlocked, so their getters take no lock. Start replaces any earlier handles;
 * RefreshExitStatus polls, WaitForExit blocks, and Kill terminates the process and releases the
 * handles. After Kill or Dispose the handles are null, so waiting returns false until Start runs
 * again.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

public sealed class ManagedProcess : IDisposable
{
    private readonly object _syncRoot = new object();

    public ManagedProcess()
    {
    }

    /// <summary>
    /// Gets the exit code of the process
    /// </summary>
    public long GetExitCode()
    {
        long res = Interlocked.Read(ref _exitCode);
        return res;
    }

    /// <summary>
    /// internal method for setting result
    /// </summary>
    /// <param name="value"></param>
    private void SetExitCode(long value)
    {
        Interlocked.Exchange(ref _exitCode, value);
    }
    long _exitCode = 0;

    /// <summary>
    /// Gets indication whether the process completed
    /// </summary>
    public bool HasExited()
    {
        long res = Interlocked.Read(ref _hasExited);
        return res == 1;
    }

    /// <summary>
    /// internal method to set completed
    /// </summary>
    /// <param name="value"></param>
    private void SetHasExited(bool value)
    {
        Interlocked.Exchange(ref _hasExited, value ? 1 : 0);
    }
    long _hasExited = 0;

    public IntPtr? GetProcessId()
    {
        // Returns the stored process handle value, not a numeric id; it is null before Start and
        // after Kill or Dispose.
        var handles = _processHandles;
        return handles == null ? (IntPtr?)null : handles.ProcessHandle;
    }

    [System.Security.SecurityCritical]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    public bool Start(ProcessStartInfo startInfo, CreationFlags creationFlags)
    {
        lock (_syncRoot)
        {

            ProcessInfo startupInfo = null;
            SetHasExited(false);



            try
            {
                if (_processHandles != null)
                    _processHandles.ReleaseHandles();

                _processHandles = new NativeHandlePair();

                startupInfo = new ProcessInfo();

                StringBuilder commandLine = new StringBuilder();
                // The trimmed file name is quoted and the arguments follow after one space:
                // FileName ' tool.exe' with Arguments '-v' gives "tool.exe" -v.
                commandLine.Append("\"" + startInfo.FileName.Trim() + "\"");
                if (!string.IsNullOrWhiteSpace(startInfo.Arguments))
                {
                    commandLine.Append(' ');
                    commandLine.Append(startInfo.Arguments);
                }

                CreationFlags dwCreationFlags = creationFlags | CreationFlags.CREATE_DEFAULT_ERROR_MODE;
                if (startInfo.CreateNoWindow)
                    dwCreationFlags |= CreationFlags.CREATE_NO_WINDOW;
                // A blank working directory is replaced by the current directory, and that value
                // is written back into the caller's startInfo.
                if (string.IsNullOrWhiteSpace(startInfo.WorkingDirectory))
                    startInfo.WorkingDirectory=Environment.CurrentDirectory;
                return NativeMethods2.CreateProcess(null, commandLine, null, null
                , false,
                     dwCreationFlags,
                    IntPtr.Zero,
                    startInfo.WorkingDirectory, startupInfo, _processHandles);
            }
            catch (Exception ex)
            {

                // Any failure, including a null startInfo, is logged and reported as false rather
                // than thrown.
                ProcessHelper.LogError(ex, RuntimeGuard.DecodeString(2051017504));
                return false;
            }
            finally
            {
                // The per-call process info is always closed here, whether or not the launch
                // succeeded. Only _processHandles keeps a handle alive for later waits
                // and kills.
                if (startupInfo != null)
                    startupInfo.CloseHandles();
            }
        }
    }

    [System.Security.SecurityCritical]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    public bool RefreshExitStatus()
    {
        lock (_syncRoot)
        {
            try
            {
                // Returns true when there is nothing left to check: there are no handles, an exit
                // is already recorded, or the handle is zero.
                if
                (_processHandles == null
                || HasExited()
                || _processHandles.ProcessHandle == IntPtr.Zero)
                    return true;

                int processResult;
                if (NativeMethods2.GetExitCodeProcess(_processHandles.ProcessHandle, out processResult))
                {
                    // An exit code of 259 is not recorded and the method returns false, as it does
                    // for a failed query; any other code marks the process as exited.
                    if (processResult != 259)
                    {
                        SetExitCode((long)processResult);
                        SetHasExited(true);
                        return true;
                    }
                }
            }
            catch
            { }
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
            lock (_syncRoot)
            {
                if (_processHandles == null || HasExited())
                    return false;
            }

            // The wait runs outside the lock so that other calls can take the lock meanwhile; any
            // exception from this point on ends in false.
            uint waitResult = NativeMethods2.WaitForSingleObject(_processHandles.ProcessHandle, waitMilliseconds);
            lock (_syncRoot)
            {
                // Only a zero wait result counts as an exit. A timeout returns false, and so does
                // an exit that was recorded before this call.
                if (waitResult == 0 && _processHandles != null)
                {
                    int processResult;
                    NativeMethods2.GetExitCodeProcess(_processHandles.ProcessHandle, out processResult);
                    SetExitCode(processResult);
                    SetHasExited(true);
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
        // uint.MaxValue is the Win32 INFINITE timeout, so this call blocks until the process ends;
        // the result is discarded.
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
            lock (_syncRoot)
            {
                if (_processHandles == null || HasExited() || _processHandles.ProcessHandle == IntPtr.Zero)
                    return;

                int processResult;
                // A process that has already ended keeps its real exit code. The early return
                // skips the -1 assignment below, while finally still releases the handles.
                if (NativeMethods2.GetExitCodeProcess(_processHandles.ProcessHandle, out processResult) && processResult != 259)
                {
                    SetExitCode((long)processResult);
                    SetHasExited(true);
                    return;
                }
                NativeMethods2.TerminateProcess(_processHandles.ProcessHandle, -1);
            }
        }
        catch
        { }
        finally
        {
            // Handles are released on every path, even after an exception, so later waits and
            // refreshes find none.
            lock (_syncRoot)
            {
                if (_processHandles != null)
                {
                    _processHandles.ReleaseHandles();
                    _processHandles = null;
                }
            }
        }

        // Reached only after TerminateProcess or a caught exception, because the returns inside
        // try skip it. For example, a process that was still running ends with exit code -1.
        this.SetExitCode(-1);
        //Always set anyway
        SetHasExited(true);

    }

    NativeHandlePair _processHandles = null;

    public void Close() => Kill();

    public bool Refresh() => RefreshExitStatus();

    public IntPtr GetPtr() => GetProcessId() ?? IntPtr.Zero;

    public void Dispose()
    {
        lock (_syncRoot)
        {
            // Only releases the handles; the process is not terminated and the recorded exit state
            // is not changed.
            if (_processHandles != null)
            {
                _processHandles.ReleaseHandles();
                _processHandles = null;
            }
        }
    }




}
