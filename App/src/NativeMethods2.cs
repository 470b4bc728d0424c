using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// kernel32/user32/shell32 calls of the program. The calls that take a
/// <see cref="NativeBlock"/> (NativeMethods.cs) are in NativeMethods2.Process.cs.
/// </summary>
public static partial class NativeMethods2
{
    /// <summary>
    /// Names the events, pipes and shared memory this instance shares with the engine processes;
    /// handed to them on their command line.
    /// </summary>
    public static readonly string InstanceId = Guid.NewGuid().ToString("N");

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr OpenEvent(uint dwDesiredAccess, int bInheritHandle, string lpName);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool SetEvent(IntPtr hEvent);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool ResetEvent(IntPtr hEvent);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool CloseHandle(IntPtr hObject);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool GetExitCodeProcess(IntPtr hProcess, out int lpExitCode);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool TerminateProcess(IntPtr hProcess, int uExitCode);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool SetInformationJobObject(IntPtr hJob, JobInfoClass infoClass, IntPtr lpJobObjectInfo, uint cbJobObjectInfoLength);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool AssignProcessToJobObject(IntPtr hJob, IntPtr hProcess);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool TerminateJobObject(IntPtr hJob, int uExitCode);

    [DllImport("kernel32.dll", EntryPoint = "GetDiskFreeSpaceExW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr hWnd);

    [DllImport("shell32.dll", EntryPoint = "SHGetPathFromIDListW", CharSet = CharSet.Unicode)]
    public static extern bool SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);

    [DllImport("kernel32.dll")]
    private static extern uint SetThreadExecutionState(uint esFlags);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GlobalMemoryStatusEx(ref MemoryStatus lpBuffer);

    [DllImport("kernel32.dll")]
    private static extern IntPtr GetCurrentProcess();

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetProcessIoCounters(IntPtr hProcess, out ProcessStats lpIoCounters);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetProcessWorkingSetSize(IntPtr hProcess, IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize);

    [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
    private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref TrustData pWVTData);

    [StructLayout(LayoutKind.Sequential)]
    private struct MemoryStatus
    {
        public uint Length;
        public uint MemoryLoad;
        public ulong TotalPhys;
        public ulong AvailPhys;
        public ulong TotalPageFile;
        public ulong AvailPageFile;
        public ulong TotalVirtual;
        public ulong AvailVirtual;
        public ulong AvailExtendedVirtual;
    }

    /// <summary>WINTRUST_FILE_INFO.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct TrustFileInfo
    {
        public uint Size;
        public string FilePath;
        public IntPtr File;
        public IntPtr KnownSubject;
    }

    /// <summary>WINTRUST_DATA.</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct TrustData
    {
        public uint Size;
        public IntPtr PolicyCallbackData;
        public IntPtr SIPClientData;
        public uint UIChoice;
        public uint RevocationChecks;
        public uint UnionChoice;
        public IntPtr FileInfo;
        public uint StateAction;
        public IntPtr StateData;
        public IntPtr URLReference;
        public uint ProvFlags;
        public uint UIContext;
        public IntPtr SignatureSettings;
    }

    public static bool IsInvalidHandle(IntPtr handle)
    {
        return handle == IntPtr.Zero || handle == new IntPtr(-1);
    }

    /// <summary>
    /// Whether a child's exit code is a crash: an NTSTATUS error (0xC0000000 and up, e.g. an access
    /// violation), not the -1 that Kill records.
    /// </summary>
    public static bool IsCrashExitCode(long exitCode)
    {
        uint code = unchecked((uint)exitCode);
        return code != uint.MaxValue && code >= 0xC0000000u;
    }

    /// <summary>
    /// SetThreadExecutionState: keepAwake keeps the machine (and, with keepDisplay, the screen)
    /// awake while work runs; keepAwake false hands sleep back to the system.
    /// </summary>
    public static void SetKeepAwake(bool keepAwake, bool keepDisplay)
    {
        const uint esContinuous = 0x80000000u, esSystemRequired = 0x1u, esDisplayRequired = 0x2u;
        uint flags = esContinuous;
        if (keepAwake)
            flags |= keepDisplay ? esSystemRequired | esDisplayRequired : esSystemRequired;
        SetThreadExecutionState(flags);
    }

    /// <summary>Brings the main window of a running process to the front (ShowWindow, SetForegroundWindow).</summary>
    public static void ShowProcessWindow(Process process)
    {
        IntPtr handle = process.MainWindowHandle;
        if (handle == IntPtr.Zero)
            return;
        if (IsIconic(handle))
            ShowWindow(handle, 9); // SW_RESTORE
        SetForegroundWindow(handle);
    }

    /// <summary>Available physical memory in bytes (GlobalMemoryStatusEx).</summary>
    public static ulong GetAvailableMemory()
    {
        return GetMemoryStatus().AvailPhys;
    }

    /// <summary>Total physical memory in bytes (GlobalMemoryStatusEx).</summary>
    public static ulong GetTotalMemory()
    {
        return GetMemoryStatus().TotalPhys;
    }

    private static MemoryStatus GetMemoryStatus()
    {
        var status = new MemoryStatus { Length = (uint)Marshal.SizeOf(typeof(MemoryStatus)) };
        GlobalMemoryStatusEx(ref status);
        return status;
    }

    /// <summary>I/O counters of this process (GetProcessIoCounters).</summary>
    public static ProcessStats GetProcessStats()
    {
        ProcessStats stats;
        GetProcessIoCounters(GetCurrentProcess(), out stats);
        return stats;
    }

    /// <summary>Trims this process's working set after a heavy job (SetProcessWorkingSetSize -1, -1).</summary>
    public static void TrimWorkingSet()
    {
        SetProcessWorkingSetSize(GetCurrentProcess(), new IntPtr(-1), new IntPtr(-1));
    }

    /// <summary>Same as <see cref="TrimWorkingSet"/>.</summary>
    public static void Cleanup()
    {
        TrimWorkingSet();
    }

    /// <summary>Whether a downloaded file carries a valid Authenticode signature (WinVerifyTrust).</summary>
    public static bool HasValidSignature(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            return false;
        var fileInfo = new TrustFileInfo { Size = (uint)Marshal.SizeOf(typeof(TrustFileInfo)), FilePath = filePath };
        IntPtr fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TrustFileInfo)));
        try
        {
            Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
            // WTD_UI_NONE, WTD_REVOKE_NONE, WTD_CHOICE_FILE.
            var data = new TrustData { Size = (uint)Marshal.SizeOf(typeof(TrustData)), UIChoice = 2, RevocationChecks = 0, UnionChoice = 1, FileInfo = fileInfoPtr };
            // WINTRUST_ACTION_GENERIC_VERIFY_V2.
            return WinVerifyTrust(IntPtr.Zero, new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"), ref data) == 0;
        }
        finally
        {
            Marshal.DestroyStructure(fileInfoPtr, typeof(TrustFileInfo));
            Marshal.FreeHGlobal(fileInfoPtr);
        }
    }

    /// <summary>
    /// Ends every process of this name (".exe" optional).
    /// </summary>
    public static void KillProcess(string processName)
    {
        if (string.IsNullOrWhiteSpace(processName))
            return;
        if (processName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            processName = processName.Substring(0, processName.Length - 4);
        foreach (Process process in Process.GetProcessesByName(processName))
        {
            try
            {
                process.Kill();
            }
            catch
            {
            }
            finally
            {
                process.Dispose();
            }
        }
    }

    /// <summary>Same as <see cref="KillProcess"/>.</summary>
    public static void CloseByName(string processName) => KillProcess(processName);

    /// <summary>Same as <see cref="KillProcess"/>.</summary>
    public static void ReleaseByName(string processName) => KillProcess(processName);

    /// <summary>Same as <see cref="KillProcess"/>.</summary>
    public static void StopProcess(string processName) => KillProcess(processName);
}

/// <summary>dwCreationFlags of CreateProcess.</summary>
[Flags]
public enum CreationFlags : uint
{
    NormalPriorityClass = 0x00000020,
    CREATE_DEFAULT_ERROR_MODE = 0x04000000,
    CREATE_NO_WINDOW = 0x08000000
}

/// <summary>JOBOBJECTINFOCLASS.</summary>
public enum JobInfoClass
{
    ExtendedLimitInformation = 9
}

/// <summary>LimitFlags of JOBOBJECT_BASIC_LIMIT_INFORMATION.</summary>
[Flags]
public enum JobLimitFlags : uint
{
    JOB_OBJECT_LIMIT_PROCESS_MEMORY = 0x00000100,
    JOB_OBJECT_LIMIT_JOB_MEMORY = 0x00000200,
    JOB_OBJECT_LIMIT_KILL_ON_JOB_CLOSE = 0x00002000
}

/// <summary>JOBOBJECT_BASIC_LIMIT_INFORMATION.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct JobObjectBasicLimitInfomation
{
    public long PerProcessUserTimeLimit;
    public long PerJobUserTimeLimit;
    public JobLimitFlags LimitFlags;
    public UIntPtr MinimumWorkingSetSize;
    public UIntPtr MaximumWorkingSetSize;
    public uint ActiveProcessLimit;
    public UIntPtr Affinity;
    public uint PriorityClass;
    public uint SchedulingClass;
}

/// <summary>JOBOBJECT_EXTENDED_LIMIT_INFORMATION.</summary>
[StructLayout(LayoutKind.Sequential)]
public sealed class JobObjectExtendedLimitInfomation
{
    public JobObjectBasicLimitInfomation BasicLimitInformation;
    public ProcessStats IoInfo;
    public UIntPtr ProcessMemoryLimit;
    public UIntPtr JobMemoryLimit;
    public UIntPtr PeakProcessMemoryUsed;
    public UIntPtr PeakJobMemoryUsed;
}

/// <summary>IO_COUNTERS.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct ProcessStats
{
    public ulong ReadOps;
    public ulong WriteOps;
    public ulong OtherOps;
    public ulong ReadBytes;
    public ulong WriteBytes;
    public ulong OtherBytes;
}
