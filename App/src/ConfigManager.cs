/*
 * Holds one process-wide ConfigInfo and offers typed readers over its ConfigSettings, most
 * converting megabyte counts to bytes and falling back to built-in defaults when the config or a
 * section is missing. CheckForUpdates starts a refresh on the thread pool. RunUpdateCheck loads
 * the settings file beside the program, or writes a default one if it is absent, and then starts a
 * download. Its completion handler, OnDownloadCompleted, applies the downloaded settings through
 * ReloadConfig only when their ConfigVersion is higher. ReloadConfig then raises the changed
 * delegate, whose subscribers are added and removed without locks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TS.Downloader;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Utils;

public sealed partial class ConfigManager
{
    /// <summary>
    /// Created lazily by GetInstance; the static update code reaches the config only through this
    /// instance.
    /// </summary>
    private static ConfigManager instance;
    /// <summary>
    /// Invoked by ReloadConfig after new settings are in place; written only through the
    /// compare-exchange loops below.
    /// </summary>
    private Action changed;

    public ConfigManager()
    {
    }

    public static readonly string ConfigKey = RuntimeGuard.DecodeString(2051023699);
    private static readonly object syncRoot = new object();

    /// <summary>
    /// Double-checked locking: the outer test skips the lock once the instance exists, and the
    /// inner test stops two threads that both saw null from each building one.
    /// </summary>
    public static ConfigManager GetInstance()
    {
        if (instance == null)
        {
            var lockObject = syncRoot;
            var lockTaken = false;
            try
            {
                // lockTaken becomes true only once the lock is held, so the finally block releases
                // only a lock that was actually taken.
                Monitor.Enter(lockObject, ref lockTaken);
                if (instance == null)
                    instance = new ConfigManager();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(lockObject);
            }
        }
        return instance;
    }

    // ↑ 单例 ↑

    private ConfigInfo config = new ConfigInfo();

    #region {事件}

    /// <summary>
    /// Builds a new combined delegate from a snapshot and publishes it only if the field still
    /// holds that snapshot; if another thread swapped it meanwhile, CompareExchange returns the
    /// newer value and the loop retries on it, so no concurrent subscription is lost.
    /// </summary>
    public void AddChangedHandler(Action handler)
    {
        Action original;
        Action current = changed;
        do
        {
            original = current;
            Action combined = (Action)Delegate.Combine(original, (Delegate)handler);
            current = Interlocked
                .CompareExchange<Action>(
                    ref changed,
                    combined,
                    original);
        } while (!ReferenceEquals(current, original));
    }

    /// <summary>
    /// Same retry loop using Delegate.Remove; removing a handler that was never added leaves the
    /// list as it was, and with duplicates only the last matching entry is dropped.
    /// </summary>
    public void RemoveChangedHandler(Action handler)
    {
        Action original;
        Action current = changed;
        do
        {
            original = current;
            Action removed = (Action)Delegate.Remove(original, (Delegate)handler);
            current = Interlocked
                .CompareExchange<Action>(
                    ref changed,
                    removed,
                    original);
        } while (!ReferenceEquals(current, original));
    }

    #endregion

    /// <summary>
    /// Returns the shared object itself; ReloadConfig edits this same object in place.
    /// </summary>
    public  ConfigInfo GetConfig() => config;

    private void SetConfig(ConfigInfo configInfo) => config = configInfo;

    /// <summary>
    /// Falls back to 31457280 bytes (30 × 1048576) when the config, settings or ImgPreview section
    /// is missing; otherwise MaxSize is taken as MB, e.g. 50 gives 52428800, and 0 gives 0 rather
    /// than the fallback.
    /// </summary>
    public ulong GetImagePreviewMaxSize() => (GetConfig() == null) || (GetConfig().ConfigSettings == null) || (GetConfig().ConfigSettings.ImgPreview == null) ? 31457280 : (ulong)GetConfig().ConfigSettings.ImgPreview.MaxSize * 1048576;

    /// <summary>
    /// Falls back to 30 when the section is missing; a configured TimeOut is passed through
    /// unscaled.
    /// </summary>
    public uint GetImagePreviewTimeout() => (GetConfig() == null) || (GetConfig().ConfigSettings == null) || (GetConfig().ConfigSettings.ImgPreview == null) ? 30 : (uint)GetConfig().ConfigSettings.ImgPreview.TimeOut;

    /// <summary>
    /// Same rule as the image size: 30 MB fallback, MaxSize in MB otherwise.
    /// </summary>
    public ulong GetDocPreviewMaxSize() => (GetConfig() == null) || (GetConfig().ConfigSettings == null) || (GetConfig().ConfigSettings.DocPreview == null) ? 31457280 : (ulong)GetConfig().ConfigSettings.DocPreview.MaxSize * 1048576;

    /// <summary>
    /// Same rule as the image timeout, with 40 as the fallback.
    /// </summary>
    public uint GetDocPreviewTimeout() => (GetConfig() == null) || (GetConfig().ConfigSettings == null) || (GetConfig().ConfigSettings.DocPreview == null) ? 40 : (uint)GetConfig().ConfigSettings.DocPreview.TimeOut;

    /// <summary>
    /// Unlike the preview getters, a setting of zero or below also falls back, here to 209715200
    /// (200 MB); e.g. 256 gives 268435456.
    /// </summary>
    public ulong GetVisualMemoryMinSize() => (GetConfig() == null) || (GetConfig().ConfigSettings == null) || (GetConfig().ConfigSettings.VisualMemoryMinSize <= 0) ? 209715200 : (ulong)GetConfig().ConfigSettings.VisualMemoryMinSize * 1048576;

    /// <summary>
    /// Same rule as the visual minimum, with a 629145600 (600 MB) fallback.
    /// </summary>
    public ulong GetPhysicalMemoryMinSize() => (GetConfig() == null) || (GetConfig().ConfigSettings == null) || (GetConfig().ConfigSettings.PhysicalMemoryMinSize <= 0) ? 629145600 : (ulong)GetConfig().ConfigSettings.PhysicalMemoryMinSize * 1048576;

    /// <summary>
    /// Returns false with result 0 when any link in the chain is missing, the name is absent, or
    /// the lookup throws; a found value is MB, e.g. 1024 gives 1073741824.
    /// </summary>
    public bool TryGetProcessMaxMemory(string processName, out ulong result)
    {
        result = 0;
        try
        {
            if ((GetConfig() != null) && (GetConfig().ConfigSettings != null) && (GetConfig().ConfigSettings.ProcessMaxMemorys != null)
                && GetConfig().ConfigSettings.ProcessMaxMemorys.ContainsKey(processName))
            {
                result = GetConfig().ConfigSettings.ProcessMaxMemorys[processName] * 1048576ul;
                return true;
            }
            return false;
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Enabled by default: true when the config or settings are missing and on any exception.
    /// </summary>
    public bool GetDiskScan()
    {
        try
        {
            return (GetConfig() == null) || (GetConfig().ConfigSettings == null) || GetConfig().ConfigSettings.DiskScan;
        }
        catch
        {
        }
        return true;
    }

    /// <summary>
    /// Opposite default to the other scan flags: off unless settings exist and the flag is set.
    /// </summary>
    public bool GetEnableLocalVideoScan()
    {
        try
        {
            return (GetConfig() != null) && (GetConfig().ConfigSettings != null) && GetConfig().ConfigSettings.EnableLocalVideoScan;
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Enabled by default, like GetDiskScan.
    /// </summary>
    public bool GetVideoScan()
    {
        try
        {
            return (GetConfig() == null) || (GetConfig().ConfigSettings == null) || GetConfig().ConfigSettings.VideoScan;
        }
        catch
        {
        }
        return true;
    }

    /// <summary>
    /// Missing settings give 1073741824 (1024 MB); present settings are used as they are, so 0
    /// yields 0 rather than the fallback.
    /// </summary>
    public long GetVideoScanMinSize()
    {
        try
        {
            return ((GetConfig() == null) || (GetConfig().ConfigSettings == null) ? 1073741824L : GetConfig().ConfigSettings.VideoScanMinSize * 1048576L);
        }
        catch
        {
        }
        return 1073741824L;
    }

    /// <summary>
    /// Same rule as GetVideoScanMinSize, with the same 1024 MB fallback.
    /// </summary>
    public long GetVideoScanPreviewMinSize()
    {
        try
        {
            return ((GetConfig() == null) || (GetConfig().ConfigSettings == null) ? 1073741824L : GetConfig().ConfigSettings.VideoScanPreviewMinSize * 1048576L);
        }
        catch
        {
        }
        return 1073741824L;
    }

    /// <summary>
    /// Same rule, with a 524288000 (500 MB) fallback.
    /// </summary>
    public long GetFreeDefaultSize()
    {
        try
        {
            return ((GetConfig() == null) || (GetConfig().ConfigSettings == null) ? 524288000L : GetConfig().ConfigSettings.FreeDefaultSize * 1048576L);
        }
        catch
        {
        }
        return 524288000L;
    }

    /// <summary>
    /// Same rule, with a 1610612736 (1536 MB) fallback.
    /// </summary>
    public long GetFreeShareSize()
    {
        try
        {
            return ((GetConfig() == null) || (GetConfig().ConfigSettings == null) ? 1610612736L : GetConfig().ConfigSettings.FreeShareSize * 1048576L);
        }
        catch
        {
        }
        return 1610612736L;
    }

    /// <summary>
    /// <para>配置更新检测线程</para>
    /// </summary>
    public static void CheckForUpdates()
    {
        // The delegate is created once, cached and reused; Task.Run returns at once, so callers
        // continue before the local file or any download has been applied.
        var action = LazyTaskHolder.UpdateAction;
        if (action == null)
        {
            action = LazyTaskHolder.Instance.RunUpdateCheck;
            LazyTaskHolder.UpdateAction = action;
        }
        Task.Run(action);
    }

    private static void OnDownloadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
    {
        var downClient = sender as MultiDownloadClient;
        var downPath = downClient.FilePath;
        var beforeVersion = string.Empty;
        var tempVersion = RuntimeGuard.DecodeString(2051019523);
        var newVersion = RuntimeGuard.DecodeString(2051019523);
        try
        {
            // Read first so the report carries the prior version even if later steps throw.
            beforeVersion = GetInstance().GetConfig().ConfigVersion;
            // The client is unhooked and disposed before its file is read and is not used again.
            downClient.DownloadFileCompleted -= OnDownloadCompleted;
            downClient.Dispose();
            if (e.Error == null)
            {
                var tempInfo = SerializableHelper.JsonFileDerialize<ConfigInfo>(downPath);
                if (tempInfo != null)
                {
                    tempVersion = tempInfo.ConfigVersion;
                    // Version compares parts numerically, so "1.2.10" beats "1.2.9"; equal or
                    // older downloads are ignored. An unparsable version throws here, and the
                    // finally block still runs.
                    if (new Version(tempInfo.ConfigVersion) > new Version(GetInstance().GetConfig().ConfigVersion))
                    {
                        GetInstance().ReloadConfig(tempInfo);
                        // Changes only when a reload happened; otherwise it keeps its initial
                        // value, so the report can tell an applied update from one that was not
                        // applied.
                        newVersion = GetInstance().GetConfig().ConfigVersion;
                    }
                }
            }
        }
        finally
        {
            // These run whether the download failed, was older, or threw: report all three
            // versions, shred the downloaded file, then start deferred work.
            AnalyticsReporter2.ReportKeyedEvent(beforeVersion, tempVersion, newVersion);
            FileSystemTools.ShredFile(downPath);
            App.AppInfo.Instance.StartDeferredWork(false, null);
        }

    }

    /// <summary>
    /// <para>重新加载配置数据</para>
    /// </summary>
    /// <param name="configInfo"></param>
    private void ReloadConfig(ConfigInfo configInfo)
    {
        ProcessHelper.LogInfo(RuntimeGuard.DecodeString(2051063957) + configInfo.ConfigVersion);
        // Fields are copied onto the existing ConfigInfo rather than swapping the object, so
        // holders of GetConfig()'s result see new values; handlers run only after both fields are
        // set, on the calling thread.
        GetInstance().GetConfig().ConfigVersion = configInfo.ConfigVersion;
        GetInstance().GetConfig().ConfigSettings = configInfo.ConfigSettings;
        changed?.Invoke();
    }

    public static void SaveDefaultConfig()
    {
        // Serializes a fresh ConfigInfo, so the file holds its defaults; FileMode.Create
        // overwrites any existing file at the path RunUpdateCheck reads.
        var filestr = SerializableHelper.JsonSerialize(new ConfigInfo());
        using (var filestream = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RuntimeGuard.DecodeString(2051063985)), FileMode.Create, FileAccess.Write))
        {
            using (var streamwriter = new StreamWriter(filestream, Encoding.UTF8))
            {
                streamwriter.Write(filestr);
            }
        }
    }

    [Serializable]
    private sealed partial class LazyTaskHolder
    {
        /// <summary>
        /// Its RunUpdateCheck becomes the delegate cached in UpdateAction.
        /// </summary>
        public static readonly LazyTaskHolder Instance = new LazyTaskHolder();
        public static Action UpdateAction;

        /// <summary>
        /// Loads the settings file beside the program, then downloads the server's copy (the
        /// configured address + ConfigKey); OnDownloadCompleted applies it when newer.
        /// </summary>
        public void RunUpdateCheck()
        {
            try
            {
                var localPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RuntimeGuard.DecodeString(2051063985));
                if (File.Exists(localPath))
                {
                    // A null parse result keeps the current config; when the file is missing, a
                    // default file is written but the in-memory config stays the field-initialized
                    // ConfigInfo.
                    var localInfo = SerializableHelper.JsonFileDerialize<ConfigInfo>(localPath);
                    if (localInfo != null)
                        GetInstance().SetConfig(localInfo);
                }
                else
                {
                    SaveDefaultConfig();
                }
                var baseUrl = App.AppConfig.Instance.DownloadConfigUrl;
                // Without an address the check ends after the local load, and OnDownloadCompleted
                // never runs.
                if (string.IsNullOrWhiteSpace(baseUrl))
                    return;
                var client = new MultiDownloadClient();
                client.DownloadFileCompleted += OnDownloadCompleted;
                // Returns before the download ends; OnDownloadCompleted does the rest.
                client.DownloadFileAsync(baseUrl + ConfigKey, StoragePaths.GetWorkingDirectory(), null);
            }
            catch (Exception ex)
            {
                // Errors from loading, writing the default file or starting the download are only
                // logged; the config stays as it was.
                ProcessHelper.LogError(ex);
            }
        }
    }

}
