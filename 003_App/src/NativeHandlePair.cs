using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// The fields are public and laid out in sequence, so their order fixes the memory layout;
/// reordering them changes that layout.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public sealed class NativeHandlePair
{
    [SecurityCritical]
    [HandleProcessCorruptedStateExceptions]
    [SuppressUnmanagedCodeSecurity]
    public void ReleaseHandles()
    {
        // Exceptions are swallowed, so a failure on the first handle leaves the second unreleased.
        try
        {
            // Each handle is cleared right after release, so a repeat call skips it and does not
            // release it twice.
            if (this.firstHandle != IntPtr.Zero)
            {
                NativeMethods2.CloseHandle(this.firstHandle);
                this.firstHandle = IntPtr.Zero;
            }
            if (this.secondHandle != IntPtr.Zero)
            {
                NativeMethods2.CloseHandle(this.secondHandle);
                this.secondHandle = IntPtr.Zero;
            }
        }
        catch
        {
        }
    }

    public IntPtr firstHandle;

    public IntPtr secondHandle;

    public int firstFlags;

    public int secondFlags;
}
