/*
 * Keeps a process handle and a thread handle with their ids. Sequential layout keeps the fields in
 * declared order when marshalled. ReleaseHandles closes each non-zero handle and zeroes it, so a
 * second call closes nothing.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;

[StructLayout(LayoutKind.Sequential)]
public sealed class NativeHandlePair
{
    [SecurityCritical]
    [HandleProcessCorruptedStateExceptions]
    [SuppressUnmanagedCodeSecurity]
    public void ReleaseHandles()
    {
        // Any exception from closing is caught and dropped, so callers never see one from this
        // method.
        try
        {
            if (this.ProcessHandle != IntPtr.Zero)
            {
                NativeMethods2.CloseHandle(this.ProcessHandle);
                this.ProcessHandle = IntPtr.Zero;
            }
            if (this.ThreadHandle != IntPtr.Zero)
            {
                NativeMethods2.CloseHandle(this.ThreadHandle);
                this.ThreadHandle = IntPtr.Zero;
            }
        }
        catch
        {
        }
    }

    public IntPtr ProcessHandle;

    public IntPtr ThreadHandle;

    public int ProcessId;

    public int ThreadId;
}
