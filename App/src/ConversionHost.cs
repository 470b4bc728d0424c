/*
 * Sorts file paths into categories by extension, using four static case-insensitive tables, and
 * runs an external helper executable from the entry assembly's directory for three jobs: an
 * availability probe (mode 1), a check of one file (mode 2) and a conversion (mode 3). Each job
 * kills and disposes whatever process still sits in its slot, starts a new windowless
 * ManagedProcess with Base64-encoded arguments, waits, reads the exit code, and kills and disposes
 * the process again in a finally block. The probe and check slots are static, while the conversion
 * slot belongs to the instance that GetInstance creates once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using SytaRel.Helper;

/// <summary>
/// 通过外部辅助进程执行文件转换，并按扩展名判断支持的文件类型
/// </summary>
public sealed class ConversionHost : IDisposable
{
    /// <summary>
    /// Only the keys are read and every byte value is 0, so each of these dictionaries serves as a
    /// case-insensitive set of extensions. A duplicate key in any initializer would throw during
    /// type initialization and make every member of the class fail.
    /// </summary>
    private static readonly Dictionary<string, byte> PrimaryExtensions = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
    {
        { RuntimeGuard.GetString(2051028951), 0 },
        { RuntimeGuard.GetString(2051028952), 0 },
        { RuntimeGuard.GetString(2051039872), 0 },
        { RuntimeGuard.GetString(2051028909), 0 },
        { RuntimeGuard.GetString(2051028918), 0 },
        { RuntimeGuard.GetString(2051028922), 0 },
        { RuntimeGuard.GetString(2051028877), 0 },
        { RuntimeGuard.GetString(2051028884), 0 },
        { RuntimeGuard.GetString(2051028889), 0 },
        { RuntimeGuard.GetString(2051028834), 0 },
        { RuntimeGuard.GetString(2051028855), 0 },
        { RuntimeGuard.GetString(2051028859), 0 },
        { RuntimeGuard.GetString(2051028813), 0 },
        { RuntimeGuard.GetString(2051028822), 0 },
        { RuntimeGuard.GetString(2051028827), 0 },
        { RuntimeGuard.GetString(2051028780), 0 },
        { RuntimeGuard.GetString(2051028785), 0 },
        { RuntimeGuard.GetString(2051042113), 0 },
        { RuntimeGuard.GetString(2051028794), 0 },
        { RuntimeGuard.GetString(2051028748), 0 },
        { RuntimeGuard.GetString(2051028753), 0 },
        { RuntimeGuard.GetString(2051028762), 0 },
        { RuntimeGuard.GetString(2051028207), 0 },
        { RuntimeGuard.GetString(2051028208), 0 },
        { RuntimeGuard.GetString(2051028166), 0 },
        { RuntimeGuard.GetString(2051028168), 0 },
        { RuntimeGuard.GetString(2051028189), 0 },
        { RuntimeGuard.GetString(2051028134), 0 },
        { RuntimeGuard.GetString(2051028138), 0 },
        { RuntimeGuard.GetString(2051028159), 0 },
        { RuntimeGuard.GetString(2051028099), 0 },
        { RuntimeGuard.GetString(2051028118), 0 },
    };

    private static readonly Dictionary<string, byte> SecondaryExtensions = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
    {
        { RuntimeGuard.GetString(2051046675), 0 },
        { RuntimeGuard.GetString(2051039993), 0 },
        { RuntimeGuard.GetString(2051039949), 0 },
        { RuntimeGuard.GetString(2051039953), 0 },
        { RuntimeGuard.GetString(2051046728), 0 },
        { RuntimeGuard.GetString(2051046711), 0 },
        { RuntimeGuard.GetString(2051046671), 0 },
        { RuntimeGuard.GetString(2051046715), 0 },
        { RuntimeGuard.GetString(2051046835), 0 },
        { RuntimeGuard.GetString(2051046808), 0 },
        { RuntimeGuard.GetString(2051046764), 0 },
        { RuntimeGuard.GetString(2051046768), 0 },
        { RuntimeGuard.GetString(2051046724), 0 },
    };

    /// <summary>
    /// Its three keys use the same GetString identifiers as three entries of SecondaryExtensions,
    /// so a path that matches here also matches IsSecondaryExtension.
    /// </summary>
    private static readonly Dictionary<string, byte> TertiaryExtensions = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
    {
        { RuntimeGuard.GetString(2051039993), 0 },
        { RuntimeGuard.GetString(2051046711), 0 },
        { RuntimeGuard.GetString(2051046808), 0 },
    };

    private static readonly Dictionary<string, byte> ExcludedExtensions = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
    {
        { RuntimeGuard.GetString(2051028123), 0 },
        { RuntimeGuard.GetString(2051028076), 0 },
        { RuntimeGuard.GetString(2051028080), 0 },
        { RuntimeGuard.GetString(2051028037), 0 },
        { RuntimeGuard.GetString(2051028041), 0 },
        { RuntimeGuard.GetString(2051028063), 0 },
        { RuntimeGuard.GetString(2051028000), 0 },
        { RuntimeGuard.GetString(2051028021), 0 },
    };

    /// <summary>
    /// Null until CheckAvailability has run the probe once; afterwards it holds the result for the
    /// rest of the process.
    /// </summary>
    private static bool? cachedFlag;
    /// <summary>
    /// Resolved once during type initialization, so the helper is looked for in the directory of
    /// the program's entry assembly.
    /// </summary>
    private static readonly string HelperPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), RuntimeGuard.GetString(2051028030));
    private static readonly object SyncRoot = new object();
    private static readonly object PrimaryCheckLock = new object();
    private static ConversionHost instance;
    private ManagedProcess activeRunner;
    private static ManagedProcess primaryRunner;
    private static ManagedProcess probeRunner;

    /// <summary>
    /// 扩展名是否属于第三类
    /// </summary>
    public static bool IsTertiaryExtension(string path)
    {
        // Blank or null paths, and any exception from PathHelper.GetExtension, give false; the
        // next four checks follow the same pattern.
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        try
        {
            var extension = PathHelper.GetExtension(path);
            return TertiaryExtensions.ContainsKey(extension);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 扩展名是否属于第二类
    /// </summary>
    public static bool IsSecondaryExtension(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        try
        {
            var extension = PathHelper.GetExtension(path);
            return SecondaryExtensions.ContainsKey(extension);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 扩展名是否属于第一类
    /// </summary>
    public static bool IsPrimaryExtension(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        try
        {
            var extension = PathHelper.GetExtension(path);
            return PrimaryExtensions.ContainsKey(extension);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 扩展名是否不在排除列表中
    /// </summary>
    public static bool IsIncludedExtension(string path)
    {
        // Because of this guard, a blank path counts as not included even though it matches no
        // excluded extension; a failing extension lookup is also reported as not included.
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        try
        {
            var extension = PathHelper.GetExtension(path);
            return !ExcludedExtensions.ContainsKey(extension);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 扩展名是否为旧格式
    /// </summary>
    public static bool IsLegacyExtension(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        try
        {
            var extension = PathHelper.GetExtension(path);
            return extension.Equals(RuntimeGuard.GetString(2051028450), StringComparison.OrdinalIgnoreCase)
                || extension.Equals(RuntimeGuard.GetString(2051028471), StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 扩展名是否为二进制格式
    /// </summary>
    public static bool IsBinaryExtension(string path)
    {
        // Unlike the other checks, this one has no blank-path guard or catch, so an exception from
        // PathHelper.GetExtension or from calling Equals on its result reaches the caller.
        var extension = PathHelper.GetExtension(path);
        return extension.Equals(RuntimeGuard.GetString(2051039909), StringComparison.OrdinalIgnoreCase)
            || extension.Equals(RuntimeGuard.GetString(2051028475), StringComparison.OrdinalIgnoreCase);
    }

    public static bool? GetCachedFlag()
    {
        return cachedFlag;
    }

    private static void SetCachedFlag(bool? value)
    {
        cachedFlag = value;
    }

    /// <summary>
    /// 检查辅助进程是否可用，结果会被缓存
    /// </summary>
    public static bool CheckAvailability()
    {
        if (GetCachedFlag().HasValue)
        {
            return GetCachedFlag().Value;
        }

        try
        {
            // The probe waits without a timeout, so the first call blocks until the helper exits.
            SetCachedFlag(RunAvailabilityProbe());
        }
        catch
        {
            // An exception while probing is cached as false too, so later calls never retry in
            // this process.
            SetCachedFlag(false);
        }

        return GetCachedFlag().HasValue && GetCachedFlag().Value;
    }

    public static bool IsProgIdRegistered()
    {
        try
        {
            // Type.GetTypeFromProgID returns null when the ProgID is not registered; an exception
            // from the lookup is also reported as false.
            return Type.GetTypeFromProgID(RuntimeGuard.GetString(2051028429)) != null;
        }
        catch
        {
            return false;
        }
    }

    public static ConversionHost GetInstance()
    {
        // The outer test skips the lock once the instance exists; the inner test keeps two threads
        // that both passed it from creating two instances.
        if (instance == null)
        {
            lock (SyncRoot)
            {
                if (instance == null)
                {
                    instance = new ConversionHost();
                }
            }
        }

        return instance;
    }

    /// <summary>
    /// 启动辅助进程执行转换
    /// </summary>
    /// <returns>进程退出码；超时返回 0，启动失败返回 -99</returns>
    public int RunConversion(string source, string extension, string target, uint timeout)
    {
        try
        {
            // Kills any conversion this instance still has running before the slot is reused; the
            // finally block cleans up this call's own process as well.
            ReleaseActiveHost();
            activeRunner = new ManagedProcess();
            var runner = activeRunner;
            // Each argument is UTF-8 then Base64 encoded, so spaces and quotes in paths cannot
            // split the command line; mode 3 selects conversion. The helper takes the file and its
            // extension first, as in RunPrimaryCheck, then the output file.
            var startInfo = CreateStartInfo(ToBase64(source), ToBase64(extension), ToBase64(target), 3);
            if (!runner.Start(startInfo, CreationFlags.NormalPriorityClass))
            {
                return -99;
            }

            if (!activeRunner.WaitForExit(timeout))
            {
                return 0;
            }

            // If activeRunner was cleared during the wait, as ReleaseActiveHost or Dispose on this
            // instance would do, the call reports 1 instead of reading an exit code.
            if (activeRunner == null)
            {
                return 1;
            }

            return (int)activeRunner.GetExitCode();
        }
        finally
        {
            ReleaseActiveHost();
        }
    }

    public static bool RunPrimaryCheck(string path, uint timeout)
    {
        // The lock wraps the whole try and finally, so cleanup of primaryRunner finishes before
        // another thread can start its check.
        lock (PrimaryCheckLock)
        try
        {
            // A leftover runner is killed and disposed; errors doing so are ignored so the new
            // check can still start.
            try
            {
                if (primaryRunner != null)
                {
                    primaryRunner.Kill();
                    primaryRunner.Dispose();
                    primaryRunner = null;
                }
            }
            catch
            {
            }

            primaryRunner = new ManagedProcess();
            var runner = primaryRunner;
            // Mode 2 receives the file, its extension and, as third argument, the same encoded
            // GetString value the availability probe passes.
            var startInfo = CreateStartInfo(ToBase64(path), ToBase64(PathHelper.GetExtension(path)), ToBase64(RuntimeGuard.GetString(2051036260)), 2);
            if (!runner.Start(startInfo, CreationFlags.NormalPriorityClass))
            {
                return false;
            }

            if (!primaryRunner.WaitForExit(timeout))
            {
                return false;
            }

            if (primaryRunner == null)
            {
                return false;
            }

            // Only exit code 2 means the check passed; any other code, like a failed start or a
            // timeout, gives false.
            return primaryRunner.GetExitCode() == 2;
        }
        finally
        {
            if (primaryRunner != null)
            {
                primaryRunner.Kill();
                primaryRunner.Dispose();
                primaryRunner = null;
            }
        }
    }

    /// <summary>
    /// Runs the helper in mode 1 with all three arguments built from the same GetString value; exit
    /// code 1 signals availability.
    /// </summary>
    private static bool RunAvailabilityProbe()
    {
        try
        {
            try
            {
                if (probeRunner != null)
                {
                    probeRunner.Kill();
                    probeRunner.Dispose();
                    probeRunner = null;
                }
            }
            catch
            {
            }

            probeRunner = new ManagedProcess();
            var runner = probeRunner;
            var empty = ToBase64(RuntimeGuard.GetString(2051036260));
            var startInfo = CreateStartInfo(empty, ToBase64(RuntimeGuard.GetString(2051036260)), ToBase64(RuntimeGuard.GetString(2051036260)), 1);
            if (!runner.Start(startInfo, CreationFlags.NormalPriorityClass))
            {
                return false;
            }

            // WaitForever sets no time limit, so a helper that never exits blocks this call, and
            // with it CheckAvailability, indefinitely.
            probeRunner.WaitForever();
            return probeRunner.GetExitCode() == 1;
        }
        finally
        {
            // Runs on every exit path, including a failed start; if Kill or Dispose throw here,
            // the exception reaches CheckAvailability, which caches false.
            if (probeRunner != null)
            {
                probeRunner.Kill();
                probeRunner.Dispose();
                probeRunner = null;
            }
        }
    }

    private static string ToBase64(string value)
    {
        // For example "a b" becomes the UTF-8 bytes 61 20 62 and the text "YSBi"; a null value
        // makes Encoding.GetBytes throw ArgumentNullException.
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
    }

    private static ProcessStartInfo CreateStartInfo(string first, string second, string third, int mode)
    {
        // The helper starts with its own directory as working directory and no window; the format
        // string receives the three encoded strings and the mode as arguments 0 to 3.
        var startInfo = new ProcessStartInfo();
        startInfo.FileName = HelperPath;
        startInfo.WorkingDirectory = Path.GetDirectoryName(HelperPath);
        startInfo.CreateNoWindow = true;
        startInfo.Arguments = string.Format(RuntimeGuard.GetString(2051028388), first, second, third, mode);
        return startInfo;
    }

    public void Dispose()
    {
        // Stops this instance's conversion first, then passes four fixed names to
        // NativeMethods2.ReleaseByName; the static probe and check slots are left to their own
        // finally blocks.
        ReleaseActiveHost();
        NativeMethods2.ReleaseByName(RuntimeGuard.GetString(2051016461));
        NativeMethods2.ReleaseByName(RuntimeGuard.GetString(2051016468));
        NativeMethods2.ReleaseByName(RuntimeGuard.GetString(2051028402));
        NativeMethods2.ReleaseByName(RuntimeGuard.GetString(2051028369));
    }

    public void ReleaseActiveHost()
    {
        try
        {
            // Errors from Kill or Dispose are swallowed; if Kill throws, Dispose is skipped and
            // activeRunner stays set, so the next call tries again.
            if (activeRunner != null)
            {
                activeRunner.Kill();
                activeRunner.Dispose();
                activeRunner = null;
            }
        }
        catch
        {
        }
    }
}
