/*
 * Computes two flags once, in the static constructor: whether the OS is Windows NT 6.0 or later
 * and, only in that case, whether the process runs in an interactive session. On older systems, or
 * if detection throws, the session flag stays false.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal static class WindowsVersionCheck
{
	private static readonly bool isVistaOrLater;

	private static readonly bool isInteractiveSession;

	static WindowsVersionCheck()
	{
		OperatingSystem oSVersion = Environment.OSVersion;
		isVistaOrLater = oSVersion.Platform == PlatformID.Win32NT && oSVersion.Version >= new Version(6, 0);
		if (IsVistaOrLater())
		{
			try
			{
				isInteractiveSession = DetectInteractiveSession(oSVersion);
			}
			catch
			{
				isInteractiveSession = false;
			}
		}
	}

	public static bool IsVistaOrLater()
	{
		return isVistaOrLater;
	}

	public static bool IsInteractiveSession()
	{
		return isInteractiveSession;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool DetectInteractiveSession(OperatingSystem os)
	{
		// Only a process in session 0 on a version below 6.2.9200 counts as non-interactive;
		// session 0 on later versions returns true.
		if (os.Platform == PlatformID.Win32NT && os.Version < new Version(6, 2, 9200) && Process.GetCurrentProcess().SessionId == 0)
		{
			return false;
		}
		return true;
	}
}
