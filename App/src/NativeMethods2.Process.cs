using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The rest of NativeMethods2: the calls that take a SECURITY_ATTRIBUTES (<see cref="NativeBlock"/>).
/// </summary>
public static partial class NativeMethods2
{
    /// <summary>
    /// CreateProcessW: <see cref="ProcessInfo"/> is its STARTUPINFO, <see cref="NativeHandlePair"/>
    /// its PROCESS_INFORMATION, <see cref="NativeBlock"/> its SECURITY_ATTRIBUTES.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "CreateProcessW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool CreateProcess(string lpApplicationName, StringBuilder lpCommandLine, NativeBlock lpProcessAttributes, NativeBlock lpThreadAttributes, bool bInheritHandles, CreationFlags dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ProcessInfo lpStartupInfo, [In, Out] NativeHandlePair lpProcessInformation);

    [DllImport("kernel32.dll", EntryPoint = "CreateJobObjectW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr CreateJobObject(NativeBlock lpJobAttributes, string lpName);
}
