/*
 * Puts child processes into a Windows job object that caps their memory and ends them when the job
 * is closed. ApplyMemoryLimit creates and configures the job, choosing the limit by process name.
 * AssignProcess then adds a process handle to that job, and Dispose terminates every process in it
 * and closes the handle. ApplyMemoryLimit and AssignProcess return false on any exception, and
 * Dispose ignores exceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using ValbeRia.Helper;

public sealed class JobObjectLimiter : IDisposable
{
    /// <summary>
    /// Fallback limits in gigabytes for names that have no configured limit; lookups ignore case.
    /// </summary>
    private readonly Dictionary<string, ulong> defaultLimitsInGb = new Dictionary<string, ulong>(StringComparer.OrdinalIgnoreCase)
    {
        { RuntimeGuard.dpy(2051064787), 4ul },
        { RuntimeGuard.dpy(2051064744), 4ul }
    };

    /// <summary>
    /// Names listed here get no memory cap, only kill-on-close; only the keys are used.
    /// </summary>
    private readonly Dictionary<string, string> unlimitedProcesses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { RuntimeGuard.dpy(2051064706), string.Empty },
        { RuntimeGuard.dpy(2051064730), string.Empty },
        { RuntimeGuard.dpy(2051064703), string.Empty },
        { RuntimeGuard.dpy(2051064661), string.Empty },
        { RuntimeGuard.dpy(2051064623), string.Empty }
    };

    private IntPtr jobHandle = IntPtr.Zero;

    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public bool ApplyMemoryLimit(string processName)
    {
        IntPtr infoPointer = IntPtr.Zero;
        try
        {
            IntPtr handle = NativeMethods2.CreateJobObject(null, null);
            if (handle == IntPtr.Zero)
            {
                return false;
            }

            JobObjectExtendedLimitInfomation info = null;
            // The limit is in bytes; it stays 0 for listed names and for a blank name.
            ulong limit = 0ul;
            if (!string.IsNullOrWhiteSpace(processName))
            {
                if (unlimitedProcesses.ContainsKey(processName))
                {
                    info = new JobObjectExtendedLimitInfomation
                    {
                        BasicLimitInformation = new JobObjectBasicLimitInfomation
                        {
                            LimitFlags = JobLimitFlags.JOB_OBJECT_LIMIT_KILL_ON_JOB_CLOSE
                        }
                    };
                }
                else
                {
                    // A configured limit wins; otherwise the GB table value is scaled by
                    // 1073741824, e.g. 4 gives 4294967296 bytes, and any other name gets
                    // 2147483648 bytes (2 GiB).
                    ConfigManager.GetInstance().TryGetProcessMaxMemory(processName, out limit);
                    if (limit <= 0ul)
                    {
                        limit = defaultLimitsInGb.ContainsKey(processName) ? defaultLimitsInGb[processName] * 1073741824ul : 2147483648ul;
                    }
                }
            }

            if (info == null)
            {
                // info is still null for every name outside the unlimited list; a blank name
                // arrives here with limit 0 and so also gets 2 GiB.
                if (limit <= 0ul)
                {
                    limit = 2147483648ul;
                }
                info = new JobObjectExtendedLimitInfomation
                {
                    BasicLimitInformation = new JobObjectBasicLimitInfomation
                    {
                        LimitFlags = JobLimitFlags.JOB_OBJECT_LIMIT_PROCESS_MEMORY | JobLimitFlags.JOB_OBJECT_LIMIT_JOB_MEMORY | JobLimitFlags.JOB_OBJECT_LIMIT_KILL_ON_JOB_CLOSE
                    },
                    JobMemoryLimit = new UIntPtr(limit),
                    ProcessMemoryLimit = new UIntPtr(limit)
                };
            }

            // The structure is marshaled into unmanaged memory for the native call, and finally
            // frees it on success and failure alike.
            int size = Marshal.SizeOf(typeof(JobObjectExtendedLimitInfomation));
            infoPointer = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(info, infoPointer, true);
            bool result = NativeMethods2.SetInformationJobObject(handle, JobInfoClass.ExtendedLimitInformation, infoPointer, (uint)size);
            // The handle is kept even if setting the limits failed, so AssignProcess can still use
            // it.
            jobHandle = handle;
            return result;
        }
        catch
        {
            return false;
        }
        finally
        {
            if (infoPointer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(infoPointer);
                infoPointer = IntPtr.Zero;
            }
        }
    }

    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public bool AssignProcess(IntPtr processHandle)
    {
        try
        {
            // Needs a handle from an earlier ApplyMemoryLimit; without one it returns false.
            if (jobHandle == IntPtr.Zero || processHandle == IntPtr.Zero)
            {
                return false;
            }
            return NativeMethods2.AssignProcessToJobObject(jobHandle, processHandle);
        }
        catch
        {
        }
        return false;
    }

    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public void Dispose()
    {
        try
        {
            // Terminating with exit code 0 ends every process still in the job before the handle
            // is closed; resetting the field makes repeated calls do nothing.
            if (jobHandle != IntPtr.Zero)
            {
                NativeMethods2.TerminateJobObject(jobHandle, 0);
                NativeMethods2.CloseHandle(jobHandle);
                jobHandle = IntPtr.Zero;
            }
        }
        catch
        {
        }
    }
}
