using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Sequential layout so the managed field order matches the native structure this is passed to.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public sealed class ProcessInfo
{
	public int Size;

	public IntPtr Reserved1;

	public IntPtr Reserved2;

	public IntPtr Reserved3;

	public int Reserved4;

	public int Reserved5;

	public int Reserved6;

	public int Reserved7;

	public int Reserved8;

	public int Reserved9;

	public int Reserved10;

	public int Reserved11;

	public short Reserved12;

	public short Reserved13;

	public IntPtr Reserved14 = IntPtr.Zero;

	public IntPtr ProcessHandle;

	public IntPtr ThreadHandle;

	public IntPtr ReadHandle;

	public ProcessInfo()
	{
		// The struct records its own marshalled size, as native code expects a size-prefixed
		// structure.
		this.Size = Marshal.SizeOf(this);
	}

	/// <summary>
	/// Each handle is zeroed after closing, so a second call does not close it again. Exceptions
	/// are swallowed.
	/// </summary>
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	public void CloseHandles()
	{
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
			if (this.ReadHandle != IntPtr.Zero)
			{
				NativeMethods2.CloseHandle(this.ReadHandle);
				this.ReadHandle = IntPtr.Zero;
			}
		}
		catch
		{
		}
	}
}
