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

	public IntPtr Reserved;

	public IntPtr Desktop;

	public IntPtr Title;

	public int X;

	public int Y;

	public int XSize;

	public int YSize;

	public int XCountChars;

	public int YCountChars;

	public int FillAttribute;

	public int Flags;

	public short ShowWindow;

	public short Reserved2Size;

	public IntPtr Reserved2 = IntPtr.Zero;

	public IntPtr StdInput;

	public IntPtr StdOutput;

	public IntPtr StdError;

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
			if (this.StdInput != IntPtr.Zero)
			{
				NativeMethods2.CloseHandle(this.StdInput);
				this.StdInput = IntPtr.Zero;
			}
			if (this.StdOutput != IntPtr.Zero)
			{
				NativeMethods2.CloseHandle(this.StdOutput);
				this.StdOutput = IntPtr.Zero;
			}
			if (this.StdError != IntPtr.Zero)
			{
				NativeMethods2.CloseHandle(this.StdError);
				this.StdError = IntPtr.Zero;
			}
		}
		catch
		{
		}
	}
}
