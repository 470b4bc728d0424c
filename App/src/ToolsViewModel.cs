/*
 * Drives a tools page that lists companion tools and reacts when one is clicked. A click is routed
 * by tool type. The two types that have a download job are either started from disk or downloaded,
 * signature-checked, unpacked and launched. Every other tool opens a product link or raises a
 * free-trial message. One MultiDownloadClient per tool type is kept in a shared dictionary, and
 * each client carries its DownloadJob as UserState, which the progress and completion handlers
 * read back; download and start outcomes go to analytics, with the download result sent at most
 * once per job.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using App;
using TS.Common.Helper.TSConfig;
using TS.Downloader;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;
using TSCommon;
using SytaRel.Models;

public sealed partial class ToolsViewModel : ViewModelBase
{
    /// <summary>
    /// Tools in the first list, which NeedShowFreeTrial also checks for membership. Only the first
    /// two entries carry a product name, executable and URL, each picked by an AppInfo flag, so
    /// only they can pass BuyTool's checks. The last two hold just a Name.
    /// </summary>
    private readonly List<ToolDetail> otherTools = new List<ToolDetail>
    {
        new ToolDetail()
        {
            Name = ToolType.UltDataiOS, IsNew = true, ProductName = AppInfo.Instance.IsUltFone ? RuntimeGuard.dpy(2051065715) : RuntimeGuard.dpy(2051050260), ProductProcess = AppInfo.Instance.IsUltFone ? RuntimeGuard.dpy(2051056691) : RuntimeGuard.dpy(2051056673), ProductUrl = AppInfo.Instance.IsUltFone ? RuntimeGuard.dpy(2051057068) : RuntimeGuard.dpy(2051056671)
        },
        new ToolDetail()
        {
            Name = ToolType.UltDataAndroid, IsNew = true, ProductName = AppInfo.Instance.IsUltFone ? RuntimeGuard.dpy(2051056970) : RuntimeGuard.dpy(2051057008), ProductProcess = AppInfo.Instance.IsUltFone ? RuntimeGuard.dpy(2051056908) : RuntimeGuard.dpy(2051056942), ProductUrl = AppInfo.Instance.IsUltFone ? RuntimeGuard.dpy(2051058355) : RuntimeGuard.dpy(2051058412)
        },
        new ToolDetail()
        {
            Name = ToolType.UltDataWhatsApp,
        },
        new ToolDetail()
        {
            Name = ToolType.UltDataLine,
        }
    };
    /// <summary>
    /// Tools that hold only a Name. A click on one never reaches BuyTool, and since it is not in
    /// otherTools it always ends in the product link.
    /// </summary>
    private readonly List<ToolDetail> moreTools = new List<ToolDetail>
    {
        new ToolDetail()
        {
            Name = ToolType.WorMac,
        },
        new ToolDetail()
        {
            Name = ToolType.WorPartition,
        },
        new ToolDetail()
        {
            Name = ToolType.Duplicate,
        }
    };
    /// <summary>
    /// Maps a tool type to its running download client. TryAdd in BuyTool lets only one download
    /// per tool type be registered, and ReleaseToolResource removes the entry once that client is
    /// done.
    /// </summary>
    private readonly ConcurrentDictionary<ToolType, MultiDownloadClient> concurrentDictionary = new ConcurrentDictionary<ToolType, MultiDownloadClient>();
    /// <summary>
    /// Builds a new command on every get, each one bound to ClickToolItem(object).
    /// </summary>
    public DelegateCommand<object> ExecuteToolClick
    {
        get
        {
            return new DelegateCommand<object>(this.ClickToolItem);
        }
    }
    public List<ToolDetail> OtherTools
    {
        get { return this.otherTools; }
    }
    public List<ToolDetail> MoreTools
    {
        get { return this.moreTools; }
    }
    /// <summary>
    /// Entry point for a tile click, and anything that is not a ToolDetail is ignored. Types for
    /// which IsPackageToolSupportFreeTrial is true go straight to the download-or-start path. All
    /// others go to the free-trial or product-link path, which uses the name from ClickToolBuyInfo.
    /// </summary>
    private void ClickToolItem(object obj)
    {
        var tool = obj as ToolDetail;
        if (tool == null)
        {
            return;
        }
        string toolName;
        AnalyticsEvent feature;
        ClickToolBuyInfo(tool.Name, out toolName, out feature);
        if (IsPackageToolSupportFreeTrial(tool.Name))
        {
            this.ClickToolItem(tool, feature);
            return;
        }
        this.ClickToolItem(tool, toolName, feature);
    }
    /// <summary>
    /// Maps a tool type to the name passed to the product link and to its click event. A type not
    /// in the switch keeps the defaults: an empty name and the Discover_Click_Mac event.
    /// </summary>
    private static void ClickToolBuyInfo(ToolType toolType, out string productName, out AnalyticsEvent feature)
    { feature = AnalyticsEvent.Discover_Click_Mac;
        productName = string.Empty;
        switch (toolType)
        {
            case ToolType.WorMac: productName = RuntimeGuard.dpy(2051049863);
                feature = AnalyticsEvent.Discover_Click_Mac;
                break;
            case ToolType.WorPartition: productName = RuntimeGuard.dpy(2051049873);
                feature = AnalyticsEvent.Discover_Click_Partition;
                break;
            case ToolType.UltDataiOS: productName = RuntimeGuard.dpy(2051049826);
                feature = AnalyticsEvent.Discover_Click_UltDataiOS;
                break;
            case ToolType.UltDataAndroid: productName = RuntimeGuard.dpy(2051049853);
                feature = AnalyticsEvent.Discover_Click_UltDataAndriod;
                break;
            case ToolType.UltDataWhatsApp: productName = RuntimeGuard.dpy(2051049800);
                feature = AnalyticsEvent.Discover_Click_WhatsApp;
                break;
            case ToolType.UltDataLine: productName = RuntimeGuard.dpy(2051049766);
                feature = AnalyticsEvent.Discover_Click_Line;
                break;
            case ToolType.Duplicate: productName = RuntimeGuard.dpy(2051049776);
                feature = AnalyticsEvent.Discover_Click_Duplicate;
                break;
            case ToolType.VideoEnhancer: productName = RuntimeGuard.dpy(2051049730);
                feature = AnalyticsEvent.Discover_Click_VideoEnhancer;
                break;
            case ToolType.PhotoEnhancer: productName = RuntimeGuard.dpy(2051049744);
                feature = AnalyticsEvent.Discover_Click_PhotoEnhancer;
                break;
        }
    }
    /// <summary>
    /// True only for the two types that TryCreateDownloadJob handles, and only when neither
    /// AppInfo.Instance.IsNXZ nor IsMicroStore is set. With either flag set, those two tools take
    /// the product-link path instead.
    /// </summary>
    private static bool IsPackageToolSupportFreeTrial(ToolType toolType)
    {
        return (toolType == ToolType.UltDataiOS || toolType == ToolType.UltDataAndroid) && !AppInfo.Instance.IsNXZ && !AppInfo.Instance.IsMicroStore;
    }
    /// <summary>
    /// The free-trial message is shown only when there is no entitlement, one of the two AppInfo
    /// flags checked here is set, and the tool is in otherTools. A tool in moreTools never gets it.
    /// </summary>
    private bool NeedShowFreeTrial(ToolType toolType)
    {
        if (!PurchaseFlow.HasEntitlement())
        {
            if (AppInfo.Instance.Is4DDiG || AppInfo.Instance.Is4DDiGFree)
            {
                return otherTools.Exists(c => c.Name == toolType);
            }
        }
        return false;
    }
    /// <summary>
    /// Any type not listed, including all moreTools types, falls to the default placement. Only
    /// otherTools members reach this, through NeedShowFreeTrial.
    /// </summary>
    private static PromoPlacement GetToolResourceType(ToolType toolType)
    {
        switch (toolType)
        {
            case ToolType.UltDataAndroid: return PromoPlacement.Package_UltDataAndroid;
            case ToolType.UltDataWhatsApp: return PromoPlacement.Package_UltDataWhatsApp;
            case ToolType.UltDataLine: return PromoPlacement.Package_UltDataLine;
            default: return PromoPlacement.Package_UltDataiOS;
        }
    }
    /// <summary>
    /// Sends a Discover-category event with no extra data.
    /// </summary>
    private static void UploadMsg(AnalyticsEvent feature)
    {
        AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Discover, feature, null);
    }
    /// <summary>
    /// Reports the click first, then starts BuyTool without waiting for it. BuyTool is async void
    /// and handles its own errors in its catch.
    /// </summary>
    private void ClickToolItem(ToolDetail toolDetail, AnalyticsEvent feature)
    {
        UploadMsg(feature);
        this.BuyTool(toolDetail);
    }
    /// <summary>
    /// Either records that a purchase prompt was shown and sends the tool type under the
    /// ViewAction.FreeBuy token for a listener, or opens the product link with the name from
    /// ClickToolBuyInfo. The click is reported after either branch.
    /// </summary>
    private void ClickToolItem(ToolDetail toolDetail, string toolName, AnalyticsEvent feature)
    {
        if (this.NeedShowFreeTrial(toolDetail.Name))
        {
            AnalyticsReporter2.ReportBuyShow(PromoCategory.Package, GetToolResourceType(toolDetail.Name));
            Messenger.Default.Send<object>(toolDetail.Name, ViewAction.FreeBuy);
        }
        else
        {
            PurchaseFlow.OpenProductLink(ProductLinkType.Default, toolName);
        }
        UploadMsg(feature);
    }
    /// <summary>
    /// Starts the tool if its executable already sits in its folder beside the entry assembly.
    /// Otherwise it checks disk space and starts a download, whose end is handled by
    /// OnDownloadFileCompleted.
    /// </summary>
    private async void BuyTool(ToolDetail toolDetail)
    {
        // Ignores the click while a download or launch is already running for this tool, and when
        // the tool lacks a product name, executable or URL. Only tools that TryCreateDownloadJob knows
        // about get a download job, so any other tool stops here.
        if (toolDetail.Status == ToolStatus.Locked || toolDetail.Status == ToolStatus.Installing
            || string.IsNullOrWhiteSpace(toolDetail.ProductName)
            || string.IsNullOrWhiteSpace(toolDetail.ProductProcess)
            || string.IsNullOrWhiteSpace(toolDetail.ProductUrl)
            || !TryCreateDownloadJob(toolDetail, out DownloadJob toolResult))
        {
            return;
        }
        // Clears any earlier failed state and progress before a new attempt.
        toolDetail.Status = ToolStatus.Normal;
        toolDetail.Progress = 0d;
        MultiDownloadClient client = null;
        try
        {
            string localPath = SystemHelper.GetTempFolder();
            string productRootPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // The tool lives in a subfolder named after ProductName under the entry assembly's
            // folder, with ProductProcess as its file name. ExtractPackage unpacks into this same
            // subfolder.
            string toolFilePath = Path.Combine(SystemHelper.GetSubFolder(productRootPath, toolDetail.ProductName), toolDetail.ProductProcess);
            if (File.Exists(toolFilePath))
            {
                // If an instance of this executable under the product folder is running and its
                // window can be brought to the front, that window is shown and nothing new starts.
                // Otherwise a new instance is launched.
                if (TryCloseProcess(toolResult.GetProcessName(), productRootPath, out Process toolProcess))
                {
                    NativeMethods2.ShowProcessWindow(toolProcess);
                    return;
                }
                // The timer moves Progress while the launch waits for a main window, and
                // Installing blocks further clicks until the launch ends.
                var toolTimerCTS = CreateTimerCTS(toolDetail);
                toolDetail.Status = ToolStatus.Installing;
                int exitCode = await this.LaunchToolAsync(toolResult, toolFilePath);
                // LaunchToolAsync returns 0 only when the main window appeared.
                toolDetail.Status = exitCode == 0 ? ToolStatus.Normal : ToolStatus.InstallFailed;
                ProcessHelper.LogInfo(string.Format(RuntimeGuard.dpy(2051056716), toolDetail.Status));
                toolTimerCTS.Cancel();
                toolTimerCTS = null;
                return;
            }
            // This is the start point for the elapsed seconds that UploadToolResult later reports.
            toolResult.SetAttemptTime(DateTime.Now);
            AnalyticsReporter.ReportCoreEvent(toolResult.GetProductType(), EventLevel.CoreFuncEvent, 0, EventCategory.SubApp, AnalyticsEvent.SubApp_Trigger_Download, null);
            // Locked blocks further clicks while the download is set up and runs.
            toolDetail.Status = ToolStatus.Locked;
            long contentLength = await SystemHelper.GetContentLengthAsync(toolDetail.ProductUrl);
            ulong freeBytes;
            ulong totalBytes;
            ulong totalFreeBytes;
            NativeMethods2.GetDiskFreeSpaceEx(Path.GetPathRoot(productRootPath), out freeBytes, out totalBytes, out totalFreeBytes);
            // Requires more than five times the package size free on the product folder's drive.
            // For a 200 MB package, 1000 MB or less free ends the attempt as DownloadFailed.
            if (freeBytes <= (ulong)(contentLength * 5L))
            {
                UploadToolResult(toolResult, false, RuntimeGuard.dpy(2051056753));
                toolDetail.Status = ToolStatus.DownloadFailed;
                return;
            }
            client = new MultiDownloadClient();
            client.AutoReconnectTimes = -1;
            client.DownloadProgressChanged += this.OnDownloadProgressChanged;
            client.DownloadFileCompleted += this.OnDownloadFileCompleted;
            // The job rides on the client so both event handlers can find the tool it belongs to.
            client.UserState = toolResult;
            // If a client for this tool type is already registered, the new one is unhooked and
            // disposed, and the registered download is left alone.
            if (!this.concurrentDictionary.TryAdd(toolDetail.Name, client))
            {
                client.DownloadProgressChanged -= this.OnDownloadProgressChanged;
                client.DownloadFileCompleted -= this.OnDownloadFileCompleted;
                client.Dispose();
                return;
            }
            // A file already in the temp folder under the URL's file name is deleted first, so the
            // new package does not meet a file left by an earlier attempt.
            string installerFile = Path.Combine(localPath, Path.GetFileName(new Uri(toolDetail.ProductUrl).LocalPath));
            if (File.Exists(installerFile))
            {
                File.Delete(installerFile);
            }
            // Returns at once; OnDownloadProgressChanged and OnDownloadFileCompleted handle the
            // rest.
            client.DownloadFileAsync(toolDetail.ProductUrl, localPath, null);
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
            // Only a failure while the status is still Locked, during download setup, becomes
            // DownloadFailed. Any other status is left as it is.
            if (toolDetail.Status == ToolStatus.Locked)
            {
                toolDetail.Status = ToolStatus.DownloadFailed;
            }
            if (client != null)
            {
                // Once a client exists, the job is reported as failed and the client is unhooked,
                // removed from the dictionary and disposed.
                this.ReleaseToolResource(toolResult, client);
            }
        }
    }
    /// <summary>
    /// Only the two types listed get a job, each with its own product key and operation kind. Any
    /// other type returns false, which ends BuyTool.
    /// </summary>
    private static bool TryCreateDownloadJob(ToolDetail toolDetail, out DownloadJob toolResult)
    {
        toolResult = null;
        var name = toolDetail.Name;
        switch (name)
        {
            case ToolType.UltDataiOS:
                toolResult = new DownloadJob(toolDetail, RuntimeGuard.dpy(2051048843), OperationKind.UltDataiOS);
                return true;
            case ToolType.UltDataAndroid:
                toolResult = new DownloadJob(toolDetail, RuntimeGuard.dpy(2051048857), OperationKind.UltDataAndroid);
                return true;
            default: return false;
        }
    }
    /// <summary>
    /// Returns a source whose Cancel stops a background loop. Every 2 seconds the loop adds 1 to
    /// Progress on the UI thread until Progress reaches 99. From 60, where a complete download
    /// leaves it, 99 is reached after 39 ticks, about 78 seconds. Cancel is only seen after the
    /// current sleep, so one more tick can land.
    /// </summary>
    private static CancellationTokenSource CreateTimerCTS(ToolDetail toolDetail)
    {
        CancellationTokenSource cts = new CancellationTokenSource();
        Task.Factory.StartNew(
            () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    Thread.Sleep(2000);
                    DispatcherHelper.AsyncRunOnUI(() =>
                    {
                        if (toolDetail.Progress < 99)
                        {
                            toolDetail.Progress++;
                        }
                    });
                }
            }, TaskCreationOptions.LongRunning);
        return cts;
    }
    /// <summary>
    /// Maps download progress onto the first 60 percent of the bar, rounded to one decimal away
    /// from zero: 37 percent shows 22.2 and 100 percent shows 60. Events from a client without a
    /// DownloadJob are ignored.
    /// </summary>
    private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
        var client = sender as MultiDownloadClient;
        DownloadJob userState = client?.UserState as DownloadJob;
        if (userState != null)
        {
            userState.GetTool().Progress = Math.Round(e.ProgressPercentage * 0.60d, 1, MidpointRounding.AwayFromZero);
        }
    }
    /// <summary>
    /// Runs when a download ends. On success the package must carry a valid signature; it is then
    /// unpacked on a worker thread while the timer moves the bar, and the tool is launched. The
    /// download result sent here covers the unpack too. An error or exception marks the tool
    /// failed, and the finally block releases the client, which is why the failure calls here pass
    /// no client.
    /// </summary>
    private async void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
        var client = sender as MultiDownloadClient;
        DownloadJob toolResult = client?.UserState as DownloadJob;
        try
        {
            if (toolResult == null)
            {
                return;
            }
            ToolDetail toolDetail = toolResult.GetTool();
            string updateToolFile = client.FilePath;
            string productRootPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            if (e.Error == null)
            {
                // A package without a valid signature is deleted and counts as a failed download,
                // with no unpack or launch.
                if (!NativeMethods2.HasValidSignature(updateToolFile))
                {
                    UploadToolResult(toolResult, false, RuntimeGuard.dpy(2051056774));
                    DispatcherHelper.AsyncRunOnUI(() =>
                    {
                        toolDetail.IsShowNew = false;
                        toolDetail.Status = ToolStatus.DownloadFailed;
                    });
                    File.Delete(updateToolFile);
                    return;
                }
                var toolTimerCTS = CreateTimerCTS(toolDetail);
                // Task.Run keeps the unpack off the calling thread.
                int exitCode = await Task.Run(() => ExtractPackage(toolResult, updateToolFile, productRootPath));
                toolTimerCTS.Cancel();
                // The download result is sent here. Later failure reports for this job are skipped
                // by its reported flag.
                UploadToolResult(toolResult, exitCode == 0, exitCode == 0 ? RuntimeGuard.dpy(2051019523) : RuntimeGuard.dpy(2051056774));
                DispatcherHelper.AsyncRunOnUI(() =>
                {
                    toolDetail.IsShowNew = exitCode == 0;
                    // Installing with the new badge marks a good unpack while the launch runs. A
                    // failed unpack ends as InstallFailed.
                    toolDetail.Status = exitCode == 0 ? ToolStatus.Installing : ToolStatus.InstallFailed;
                });
                if (exitCode != 0)
                {
                    return;
                }
                string toolFilePath = Path.Combine(SystemHelper.GetSubFolder(productRootPath, toolDetail.ProductName), toolDetail.ProductProcess);
                int launchCode = await this.LaunchToolAsync(toolResult, toolFilePath);
                DispatcherHelper.AsyncRunOnUI(() =>
                {
                    toolDetail.IsShowNew = false;
                    toolDetail.Status = launchCode == 0 ? ToolStatus.Normal : ToolStatus.InstallFailed;
                });
            }
            else
            {
                // A download error reports failure and marks the tool; the client itself is left
                // to the finally block.
                this.ReleaseToolResource(toolResult, null);
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051056787));
            this.ReleaseToolResource(toolResult, null);
        }
        finally
        {
            // Runs on every path, success included, so the dictionary entry for this tool type is
            // freed for the next click.
            this.ReleaseToolResource(client, toolResult);
        }
    }
    /// <summary>
    /// Reports the job as failed (at most once), hides the "new" badge and marks the tool's
    /// download failed, so it can be clicked again. It then disposes the client if one is given.
    /// </summary>
    private void ReleaseToolResource(DownloadJob toolResult, MultiDownloadClient client)
    {
        // A null job, as when UserState held no DownloadJob, leaves nothing to report or mark.
        if (toolResult == null)
        {
            return;
        }
        UploadToolResult(toolResult, false, RuntimeGuard.dpy(2051056774));
        DispatcherHelper.AsyncRunOnUI(() =>
        {
            toolResult.GetTool().IsShowNew = false;
            toolResult.GetTool().Status = ToolStatus.DownloadFailed;
        });
        if (client != null)
        {
            this.ReleaseToolResource(client, toolResult);
        }
    }
    /// <summary>
    /// Unhooks both handlers before disposing, so events from this client no longer reach the view
    /// model.
    /// </summary>
    private void ReleaseToolResource(MultiDownloadClient client, DownloadJob toolResult)
    {
        if (client == null)
        {
            return;
        }
        client.DownloadProgressChanged -= this.OnDownloadProgressChanged;
        client.DownloadFileCompleted -= this.OnDownloadFileCompleted;
        if (toolResult != null)
        {
            MultiDownloadClient registeredClient;
            if (concurrentDictionary.TryGetValue(toolResult.GetTool().Name, out registeredClient))
            {
                // The entry is removed only if it holds this same client instance, so a different
                // client registered under the type stays.
                if (registeredClient == client)
                {
                    MultiDownloadClient outClient;
                    this.concurrentDictionary.TryRemove(toolResult.GetTool().Name, out outClient);
                }
            }
        }
        client.Dispose();
    }
    /// <summary>
    /// Ends no process. It looks for a running instance by name whose main module lies under
    /// toolPath, and tries to bring its window to the front. Returns true only when a main window
    /// exists and SetForegroundWindow succeeds. The out process can be set even when false is
    /// returned.
    /// </summary>
    private static bool TryCloseProcess(string processName, string toolPath, out Process process)
    {
        process = null;
        if (string.IsNullOrWhiteSpace(processName))
        {
            return false;
        }
        try
        {
            var processesByName = Process.GetProcessesByName(processName);
            // Reading HasExited or MainModule can throw for processes this one cannot open, and
            // the catch turns that into false.
            var processesList = processesByName?.Where(p => p.HasExited.Equals(false) && p.MainModule.FileName.StartsWith(toolPath, StringComparison.OrdinalIgnoreCase));
            if (processesList != null && processesList.Any())
            {
                process = processesList.FirstOrDefault();
                // Refresh reloads cached process data so that MainWindowHandle is current.
                process.Refresh();
                if (process.MainWindowHandle == IntPtr.Zero || !NativeMethods2.SetForegroundWindow(process.MainWindowHandle))
                {
                    return false;
                }
                return true;
            }
        }
        catch
        {
            return false;
        }
        return false;
    }
    /// <summary>
    /// Runs on a task. It writes the sub-product settings beside the tool, starts its executable
    /// with the tool's folder as working directory, and waits for its main window. Returns 0 on
    /// success. On any failure it returns -1 after killing processes by the tool's name. Each path
    /// reports the start result with seconds since StartTime.
    /// </summary>
    private async Task<int> LaunchToolAsync(DownloadJob toolResult, string localFile)
    {
        return await Task.Factory.StartNew(() =>
        {
            try
            {
                toolResult.StartTime = DateTime.Now;
                AnalyticsReporter.ReportCoreEvent(toolResult.GetProductType(), EventLevel.CoreFuncEvent, 0, EventCategory.SubApp, AnalyticsEvent.SubApp_Trigger_Start, null);
                string toolFolder = Path.GetDirectoryName(localFile);
                string agentSupportExe = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), RuntimeGuard.dpy(2051054963));
                string toolTargetPath = Path.Combine(toolFolder, RuntimeGuard.dpy(2051054963));
                var settingInfo = new TsConfigSubProductService();
                // Settings are read by the job's product key from a file of that name beside the
                // entry assembly. They are applied to the same-named file in the tool's folder.
                var subProductConfig = settingInfo.ReadSubProductConfigByKey(agentSupportExe, toolResult.GetProductKey());
                settingInfo.ApplyToAgentSupport(toolTargetPath, subProductConfig);
                string folderPath = Path.GetDirectoryName(localFile);
                using (Process process = Process.Start(new ProcessStartInfo { FileName = localFile, Arguments = string.Empty, UseShellExecute = false, WorkingDirectory = folderPath }))
                {
                    if (process == null)
                    {
                        UploadInstallResult(toolResult, false, RuntimeGuard.dpy(2051026735));
                        return -1;
                    }
                    // No main window counts as a failed start: it is logged and processes with the
                    // tool's name are killed.
                    if (!SystemHelper.WaitForMainWindow(process))
                    {
                        ProcessHelper.LogInfo(RuntimeGuard.dpy(2051056838) + localFile);
                        UploadInstallResult(toolResult, false, RuntimeGuard.dpy(2051026735));
                        NativeMethods2.KillProcess(toolResult.GetProcessName());
                        return -1;
                    }
                }
                UploadInstallResult(toolResult, true, RuntimeGuard.dpy(2051019523));
                return 0;
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, string.Format(RuntimeGuard.dpy(2051056811), ex));
                UploadInstallResult(toolResult, false, RuntimeGuard.dpy(2051026735));
                NativeMethods2.KillProcess(toolResult.GetProcessName());
                return -1;
            }
        }, TaskCreationOptions.PreferFairness);
    }
    /// <summary>
    /// Unpacks the downloaded package into the tool's folder under the product folder, then
    /// deletes the package. 0 means unpacked; the exit code of the launch step follows the same
    /// rule.
    /// </summary>
    private static int ExtractPackage(DownloadJob toolResult, string packageFile, string productRootPath)
    {
        string toolFolder = SystemHelper.GetSubFolder(productRootPath, toolResult.GetTool().ProductName);
        // The package is deleted whether or not unpacking worked. A delete error is only logged
        // and does not change the result.
        bool extracted = ArchiveUtilities.ExtractArchive(packageFile, toolFolder);
        try
        {
            File.Delete(packageFile);
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
        return extracted ? 0 : -1;
    }
    private sealed partial class DownloadJob
    {
        /// <summary>
        /// The tile this job updates, which the handlers reach through GetTool.
        /// </summary>
        private ToolDetail toolDetail;
        private string productKey;
        private OperationKind productType;
        private string displayName;
        /// <summary>
        /// Start of the download timing, set in BuyTool once the executable is found missing.
        /// </summary>
        private DateTime attemptTime;
        /// <summary>
        /// Start of the launch timing, set by LaunchToolAsync.
        /// </summary>
        private DateTime startTime;
        /// <summary>
        /// Set by UploadToolResult so the download result goes out once per job.
        /// </summary>
        private bool reported;
        public DownloadJob(ToolDetail toolDetail, string productKey, OperationKind productType)
        {
            this.SetTool(toolDetail);
            this.SetProductKey(productKey);
            this.SetProductType(productType);
            // The display name is copied from ProductName when the job is made.
            this.SetDisplayName(toolDetail.ProductName);
        }
        public ToolDetail GetTool() { return this.toolDetail; }
        private void SetTool(ToolDetail value) { this.toolDetail = value; }
        public string GetProductKey() { return this.productKey; }
        private void SetProductKey(string value) { this.productKey = value; }
        public OperationKind GetProductType() { return this.productType; }
        private void SetProductType(OperationKind value) { this.productType = value; }
        public string GetDisplayName() { return this.displayName; }
        private void SetDisplayName(string value) { this.displayName = value; }
        public DateTime GetAttemptTime() { return this.attemptTime; }
        public void SetAttemptTime(DateTime value) { this.attemptTime = value; }
        public DateTime StartTime { get => startTime; set => startTime = value; }
        public bool IsReported() { return this.reported; }
        public void SetReported(bool value) { this.reported = value; }
        /// <summary>
        /// The executable name without its extension, so tool.exe gives tool. Used to find or kill
        /// running instances.
        /// </summary>
        public string GetProcessName() => Path.GetFileNameWithoutExtension(this.GetTool().ProductProcess);
    }
    /// <summary>
    /// Sends the download result once per job; later calls return at once. Elapsed seconds since
    /// the attempt time are truncated, so 12.9 s is sent as 12.
    /// </summary>
    private static void UploadToolResult(DownloadJob toolResult, bool isSuccess, string resultInfo)
    {
        if (toolResult.IsReported())
        {
            return;
        }
        toolResult.SetReported(true);
        int seconds = (int)(DateTime.Now - toolResult.GetAttemptTime()).TotalSeconds;
        var dic = new Dictionary<string, string> { { RuntimeGuard.dpy(2051041992), isSuccess ? RuntimeGuard.dpy(2051024191) : RuntimeGuard.dpy(2051024168) }, { RuntimeGuard.dpy(2051020861), resultInfo }, { RuntimeGuard.dpy(2051020800), seconds.ToString() } };
        AnalyticsReporter.ReportCoreEvent(toolResult.GetProductType(), EventLevel.CoreFuncEvent, 0, EventCategory.SubApp, AnalyticsEvent.SubApp_Result_Download, dic);
    }
    /// <summary>
    /// Unlike UploadToolResult, this has no once-only guard. It times from StartTime and uses the
    /// start-result event.
    /// </summary>
    private static void UploadInstallResult(DownloadJob toolResult, bool isSuccess, string resultInfo)
    {
        var seconds = (int)(DateTime.Now - toolResult.StartTime).TotalSeconds;
        var dic = new Dictionary<string, string> { { RuntimeGuard.dpy(2051041992), isSuccess ? RuntimeGuard.dpy(2051024191) : RuntimeGuard.dpy(2051024168) }, { RuntimeGuard.dpy(2051020861), resultInfo }, { RuntimeGuard.dpy(2051020800), seconds.ToString() } };
        AnalyticsReporter.ReportCoreEvent(toolResult.GetProductType(), EventLevel.CoreFuncEvent, 0, EventCategory.SubApp, AnalyticsEvent.SubApp_Result_Start, dic);
    }
}

/// <summary>
/// One tile of the tools page: the companion tool, where its package comes from, what its
/// executable is called once unpacked, and the state of its download and start.
/// </summary>
public sealed class ToolDetail : TS.MvvmLight.BindBase
{
    private ToolStatus status;
    private double progress;
    private bool isShowNew;

    /// <summary>
    /// Keys the download dictionary and picks the branch in each switch of the view model.
    /// </summary>
    public ToolType Name { get; set; }

    /// <summary>
    /// Set in the list initializers; the download flow changes IsShowNew, not this.
    /// </summary>
    public bool IsNew { get; set; }

    public string ProductName { get; set; }

    public string ProductProcess { get; set; }

    public string ProductUrl { get; set; }

    /// <summary>
    /// Status, Progress and IsShowNew raise PropertyChanged on each set; the other properties do
    /// not.
    /// </summary>
    public ToolStatus Status
    {
        get => status;
        set { status = value; RaisePropertyChanged(nameof(Status)); }
    }

    public double Progress
    {
        get => progress;
        set { progress = value; RaisePropertyChanged(nameof(Progress)); }
    }

    public bool IsShowNew
    {
        get => isShowNew;
        set { isShowNew = value; RaisePropertyChanged(nameof(IsShowNew)); }
    }
}
