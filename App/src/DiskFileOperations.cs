/*
 * Static helpers behind a file-recovery UI. They load thumbnails and previews, save one recovered
 * file through the channel that matches its scan type, and gather chosen files and folders into a
 * result that goes through the save dialog and repair settings. Picking files fills a
 * DiskScanResult via BackupScanBaseResult, which also updates the shared ScanContext and ScanState
 * counters, and OpenRecoverWindow stores the chosen folder that the save methods later read from
 * PathManager. A busy flag and a multicast callback list are kept in static fields that can be
 * changed from several threads without locks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using App;
using SytaRel;
using SytaRel.Helper;
using SytaRel.Models;

public static partial class DiskFileOperations
{
    #region Events

    /// <summary>
    /// Holds 1 for busy and 0 for idle; a long so that Interlocked.Read and Exchange can give
    /// atomic access on 32-bit processes as well.
    /// </summary>
    private static long _isMenuOpen;

    /// <summary>
    /// True only when the stored value is exactly 1, which is the only non-zero value SetBusyFlag
    /// writes.
    /// </summary>
    public static bool GetBusyFlag()
    {
        var value = Interlocked.Read(ref _isMenuOpen) == 1;

        return value;
    }

    /// <summary>
    /// Atomically swaps in 1 or 0; the previous value is read but not used.
    /// </summary>
    public static void SetBusyFlag(bool value)
    {
        // ReSharper disable once RedundantAssignment
        var oldValue = Interlocked.Exchange(
            ref _isMenuOpen, value ? 1L : 0L);
    }

    /// <summary>
    /// Multicast delegate that holds every registered completion callback, or null when none are
    /// registered.
    /// </summary>
    static Action _menuClosed;

    /// <summary>
    /// Lock-free add: builds the combined delegate from a snapshot and retries until no other
    /// thread has replaced the field in between. Adding the same action twice registers it twice.
    /// </summary>
    public static void AddCompletionCallback(Action action)
    {
        var handler = _menuClosed;

        Action currentValue;
        do
        {
            currentValue = handler;
            var newValue = (Action)Delegate.Combine(currentValue, action);
            // CompareExchange returns the field's actual value; if that differs from the snapshot,
            // the loop repeats with that value as the new snapshot.
            handler = Interlocked.CompareExchange(ref _menuClosed, newValue, currentValue);
        } while (handler != currentValue);
    }

    /// <summary>
    /// Same compare-and-retry scheme as AddCompletionCallback. Delegate.Remove drops the last
    /// matching registration, so an action added twice stays registered once; removing an action
    /// that is not registered leaves the field as it was.
    /// </summary>
    public static void RemoveCompletionCallback(Action action)
    {
        var handler = _menuClosed;

        Action currentValue;
        do
        {
            currentValue = handler;
            var newValue = (Action)Delegate.Remove(currentValue, action);
            handler = Interlocked.CompareExchange(ref _menuClosed, newValue, currentValue);
        } while (handler != currentValue);
    }

    /// <summary>
    /// The field is read once by the null-conditional call, so a concurrent removal cannot cause a
    /// null call. Callbacks run in the order they were added, and an exception in one stops the
    /// rest and reaches the caller.
    /// </summary>
    public static void InvokeCompletionCallbacks()
    {
        _menuClosed?.Invoke();
    }

    /// <summary>
    /// Removes each entry of a snapshot of the invocation list one at a time through the CAS loop,
    /// so a callback added while this runs can remain. Any exception is swallowed.
    /// </summary>
    public static void RemoveAllCompletionCallbacks()
    {
        try
        {
            if (_menuClosed != null)
            {
                var invocationList = _menuClosed.GetInvocationList();

                for (var index = 0; index < invocationList.Length; index++)
                {
                    var invocation = invocationList[index];

                    if (invocation is Action action)
                    {
                        RemoveCompletionCallback(action);
                    }
                }
            }
        }
        catch
        {
            // ignored
        }
    }

    #endregion

    /// <summary>
    /// Returns null when the file is null, its size is null or zero, no bytes can be fetched, or
    /// decoding fails or throws. The attribute lets the catch on .NET Framework also trap
    /// corrupted-state exceptions such as access violations raised in native code.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static BitmapSource LoadThumbnail(DiskFile file, int maxSize)
    {
        if (file?.Size == null || file.Size == 0)
        {
            return null;
        }

        try
        {
            byte[] bytes = null;

            // Picks the byte source by scan type: iOS goes through the cloud preview channel, the
            // three NAS kinds ask the NAS client, and every other type is read from its disk
            // partition.
            if (file.ScanType == FileScanType.IOS)
            {
                // The status code PreviewIOS returns is ignored here; on timeout or failure it
                // leaves bytes null, which the empty check below turns into a null result.
                PreviewIOS(file, out bytes);
            }
            else if (file.ScanType == FileScanType.NAS_SMB || file.ScanType == FileScanType.NAS_NFS || file.ScanType == FileScanType.NAS_AFP)
            {
                NasScanClient.GetInstance().RequestFileContent(file, out bytes);
            }
            else
            {
                DiskPartition currentPartition = DiskScanner.Instance.FindPartitionByFile(file);

                if (currentPartition == null)
                {
                    return null;
                }

                // An empty output path asks only for the serialized file description, with no save
                // target.
                bytes = DataParser.FileToProtoBuf(file, currentPartition, string.Empty);
            }

            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            // Decoding runs on a worker so the wait below can be bounded at 20 seconds.
            Task<BitmapSource> task = Task.Factory.StartNew(
                () => ImageExtensions.ProtoBufToImage(bytes, maxSize),
                TaskCreationOptions.PreferFairness);

            // On timeout the shared-memory storage is disposed, but task.Result still blocks until
            // the task ends. If the task faults, the AggregateException lands in the catch and
            // null is returned.
            if (!task.Wait(TimeSpan.FromSeconds(20)))
            {
                SharedMemoryStorage.GetInstance().Dispose();
            }

            return task.Result;
        }
        catch
        {
            // ignored
        }

        return null;
    }

    /// <summary>
    /// Same 20-second bounded decode as LoadThumbnail, but it reads the image from an existing path
    /// and disposes the local shared-memory channel on timeout.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static BitmapSource LoadPreview(DiskFile file, string path, int maxSize)
    {
        try
        {
            Task<BitmapSource> task = Task.Factory.StartNew(
                () => ImageExtensions.ProtoBufToImage(path, maxSize),
                TaskCreationOptions.PreferFairness);

            if (!task.Wait(TimeSpan.FromSeconds(20)))
            {
                LocalSharedMemoryChannel.GetInstance().Dispose();
            }

            return task.Result;
        }
        catch
        {
            // ignored
        }

        return null;
    }

    /// <summary>
    /// Returns -1 for an empty file or a timeout, otherwise the channel's own status code. bytes
    /// stays null unless the call finished in time.
    /// </summary>
    private static int PreviewIOS(DiskFile file, out byte[] bytes)
    {
        bytes = null;

        if (file.Size == null || file.Size == 0)
        {
            return -1;
        }

        byte[] bData = null;
        byte[] callBackData = DataParser.CloudFileToProtoBuf(file, null);
        // The lambda cannot write to an out parameter of this method, so the preview goes into the
        // captured local bData and is copied to bytes only after a successful wait.
        var task = Task.Factory.StartNew(
            () => CloudSharedMemoryChannel.GetInstance().GetFilePreview(callBackData, out bData),
            TaskCreationOptions.PreferFairness);

        // The timeout comes from configuration and is read in seconds.
        if (
            !task.Wait(
                TimeSpan.FromSeconds(
                    ConfigManager.GetInstance().GetImagePreviewTimeout())))
        {
            CloudSharedMemoryChannel.GetInstance().Dispose();
            return -1;
        }

        // task.Result here does not block, because the wait above already succeeded.
        bytes = bData;
        return task.Result;
    }

    /// <summary>
    /// When isOneSave is set, TempFullPath is recorded for video or audio files whose target
    /// extension passes either ConversionHost check, and for document script files whose size is
    /// from 1024 bytes to 104,857,600 bytes (100 * 1024 * 1024), both ends included. The save
    /// itself always goes through SubmitFileScan with no size limit.
    /// </summary>
    private static int SaveTestFileMitSingle(DiskFile file, string path, bool isOneSave)
    {
        if (isOneSave)
        {
            if ((file.FolderType == FolderType.CVideo || file.FolderType == FolderType.EAudio) && (ConversionHost.IsTertiaryExtension(path) || ConversionHost.IsBinaryExtension(path)))
            {
                file.TempFullPath = path;
            }
            else if (file.FolderType == FolderType.Document && (file.Size >= 1024 && file.Size <= 100 * 1024 * 1024) && FileTypeRegistry.IsScriptFile(path))
            {
                file.TempFullPath = path;
            }
        }

        return SubmitFileScan(file, path, null);
    }

    /// <summary>
    /// Sends one file to the back end that matches its scan type and returns that back end's result
    /// code, or -1 when no partition is found for the file. limitSize chooses the overload of the
    /// pipe clients.
    /// </summary>
    public static int SubmitFileScan(DiskFile file, string path, int? limitSize)
    {
        if (file.ScanType == FileScanType.DiskImage)
        {
            DiskPartition imagePartition = DiskScanner.Instance.FindPartitionByFile(file);
            if (imagePartition == null)
            {
                return -1;
            }

            byte[] imageBytes = DataParser.FileToProtoBuf(file, imagePartition, path);
            // Disk images go through the shared-memory pipe client; other partition-based types
            // use PipeClientBase further down.
            if (!limitSize.HasValue)
            {
                return SharedMemoryPipeClient.GetInstance().SaveTestFile(imageBytes);
            }

            return SharedMemoryPipeClient.GetInstance().SaveTestFile(imageBytes, limitSize.Value);
        }

        if (file.ScanType == FileScanType.IOS)
        {
            // iOS files are recovered only when there is no size limit. With a limit, 0 is
            // returned and nothing is sent.
            if (!limitSize.HasValue)
            {
                byte[] cloudBytes = DataParser.CloudFileToProtoBuf(file, path);
                return CloudSharedMemoryChannel.GetInstance().HandleIOSRecovery(cloudBytes);
            }

            return 0;
        }

        if (file.ScanType == FileScanType.NAS_SMB || file.ScanType == FileScanType.NAS_NFS || file.ScanType == FileScanType.NAS_AFP)
        {
            // The partition is looked up only as a gate; the NAS request itself receives just the
            // file and the path.
            if (DiskScanner.Instance.FindPartitionByFile(file) == null)
            {
                return -1;
            }

            return NasScanClient.GetInstance().RequestFileRecovery(file, path);
        }

        DiskPartition currentPartition = DiskScanner.Instance.FindPartitionByFile(file);
        if (currentPartition == null)
        {
            return -1;
        }

        byte[] bytes = DataParser.FileToProtoBuf(file, currentPartition, path);
        if (!limitSize.HasValue)
        {
            return PipeClientBase.Instance().SaveTestFile(bytes);
        }

        return PipeClientBase.Instance().SaveTestFile(bytes, limitSize.Value);
    }

    /// <summary>
    /// Copies the files that StoragePaths finds for this file next to the saved one. This applies
    /// only to photos whose repair succeeded, and only while no cancel has been requested.
    /// </summary>
    private static void CopySimilarPhotoFile(DiskFile file, string outDir, ExportMode saveType)
    {
        if (file.FolderType != FolderType.BPhoto || !file.IsRepairSuccessed || DiskFileRecovery.IsCancelRequested())
        {
            return;
        }

        foreach (string sourcePath in StoragePaths.FindFilesById(file))
        {
            try
            {
                // The target name is outDir's own name, then a StringTable entry, then the source
                // file's extension, all in outDir's folder. ResolveOutputPath gets true for every
                // mode except OneSave.
                var targetPath = PathManager.ResolveOutputPath(
                    Path.Combine(Path.GetDirectoryName(outDir), $"{Path.GetFileNameWithoutExtension(outDir)}{StringTable.Get(2051021812)}{Path.GetExtension(sourcePath)}"),
                    saveType != ExportMode.OneSave);
                if (!string.IsNullOrWhiteSpace(targetPath))
                {
                    // File.Copy without overwrite throws if the target exists. That exception is
                    // logged like any other, and the loop goes on to the next file.
                    File.Copy(sourcePath, targetPath);
                }
            }
            catch (Exception e)
            {
                ProcessHelper.LogError(e, "Copy similar photo file:" + outDir);
            }
        }
    }

    /// <summary>
    /// Returns -1 for a null file, an unresolved path or any unexpected exception, and -3 for a
    /// path that is too long. Otherwise it returns the code from the save path, which ends in
    /// SubmitFileScan.
    /// </summary>
    public static int SaveFile(DiskFile file, ExportMode saveType, bool isgeneratedPath)
    {
        if (file == null)
        {
            return -1;
        }

        int result = 0;
        string sourcePath = null;
        string outDir = string.Empty;
        try
        {
            // OneSave places the bare file name in the folder chosen in OpenRecoverWindow.
            // TypeSave builds a path grouped by type under a localized label, and PathSave uses
            // the file's display path.
            switch (saveType)
            {
                case ExportMode.OneSave:
                    string tempFullPath = PathHelper.Combine(new[] { PathManager.GetTargetFolder(), file.FileName });
                    outDir = tempFullPath;

                    break;
                case ExportMode.TypeSave:
                    outDir = DiskPathConverter.BuildPathText(file, LanguageSettings.GetLocalizedString("TSF4DDIG2040"));
                    break;
                case ExportMode.PathSave:
                    outDir = MountPathConverter.GetDisplayPath(file);
                    break;
            }

            // The path before resolution is kept, because CopySimilarPhotoFile derives its own
            // names from it and resolves them separately.
            sourcePath = outDir; 
            outDir = PathManager.ResolveOutputPath(outDir, saveType != ExportMode.OneSave);

            if (string.IsNullOrWhiteSpace(outDir))
            {
                return -1;
            }

            // The parent folder is created first so that the back end can write straight into it.
            var path = Path.GetDirectoryName(outDir);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // isgeneratedPath is passed through as SaveTestFileMitSingle's isOneSave flag.
            result = SaveTestFileMitSingle(file, outDir, isgeneratedPath);
            CopySimilarPhotoFile(file, sourcePath, saveType);
        }
        catch (PathTooLongException e)
        {
            // This catch must come before the general one, since PathTooLongException derives from
            // Exception and C# rejects a specific catch placed after a general one.
            ProcessHelper.LogError(e, "save test file error:" + outDir);
            result = -3;
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, "save test file error:" + outDir);
            return -1;
        }

        return result;
    }

    /// <summary>
    /// Works like SaveFile but keeps the size limit, does not resolve the output path or create
    /// folders, and does not copy similar photos.
    /// </summary>
    public static int SaveFileByMode(DiskFile file, ExportMode saveType, int limitSize)
    {
        string outDir = null;

        if (file == null)
        {
            return -1;
        }

        int result = 0;

        try
        {
            switch (saveType)
            {
                case ExportMode.OneSave:
                    outDir = PathHelper.Combine(new[] { PathManager.GetTargetFolder(), file.FileName });
                    break;
                case ExportMode.TypeSave:
                    string p = DiskPathConverter.BuildPathText(file, LanguageSettings.GetLocalizedString("TSF4DDIG2040"));
                    // Takes only the last character of MountPoint. An empty MountPoint makes
                    // Substring throw, and the general catch turns that into -1.
                    string mountLetter = file.MountPoint != null ? file.MountPoint.Substring(file.MountPoint.Length - 1) : string.Empty;

                    if (mountLetter == null)
                    {
                        mountLetter = string.Empty;
                    }
                    // String.Replace removes every occurrence of that character in the path, not
                    // just a leading one.
                    outDir = p.Replace(mountLetter, string.Empty);

                    // The stripped path is placed under the target folder stored by
                    // OpenRecoverWindow.
                    outDir = Path.Combine(PathManager.GetTargetFolder(), outDir);
                    break;
                case ExportMode.PathSave:
                    string tempString = MountPathConverter.GetDisplayPath(file);
                    string pathMountLetter = file.MountPoint != null ? file.MountPoint.Substring(file.MountPoint.Length - 1) : string.Empty;

                    if (pathMountLetter == null)
                    {
                        pathMountLetter = string.Empty;
                    }
                    outDir = tempString.Replace(pathMountLetter, string.Empty);
                    outDir = Path.Combine(PathManager.GetTargetFolder(), outDir);
                    break;
            }

            if (string.IsNullOrWhiteSpace(outDir))
            {
                return -1;
            }
            // The non-null limit makes SubmitFileScan pick the size-limited overloads.
            result = SubmitFileScan(file, outDir, limitSize);
        }
        catch (PathTooLongException e)
        {
            ProcessHelper.LogError(e, "save test file error:" + outDir);
            result = -3;
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, "save test file error:" + outDir);
            return -1;
        }

        return result;
    }

    #region common method

    /// <summary>
    /// Gathers the ticked files. If there are none, it may run the given action and gather again
    /// before opening the save flow.
    /// </summary>
    public static void ProcessSearchResults(Action action)
    {
        ScanContext.GetInstance().SetSelected(false);
        ScanContext.GetInstance().SetChecked(false);
        ScanContext.GetInstance().SetHidden(false);
        try
        {
            DiskScanResult scanResult = null;
            ScanState.SetIsScanning(true);
            // The lambda writes to the captured scanResult, so invoking it again below replaces
            // the result with a fresh collection.
            Action collect = () => { scanResult = CollectSearchResult(); };
            collect.Invoke();

            if (scanResult.GetFiles() == null || scanResult.GetFiles().Count == 0)
            {
                AnalyticsReporter2.ReportStartupEvent();
                // A true flag from the UI ends the flow here, without running the action or
                // opening any window.
                if (DialogHelper.ReadFlagOnUi())
                {
                    return;
                }

                AnalyticsReporter2.ReportShutdownEvent();
                action?.Invoke();
                // The second collection is used even if it is still empty.
                collect.Invoke();
            }

            AnalyticsReporter2.RunInBackground(scanResult, MainViewModel.Instance.IsOpenSearch ? "" : "", AnalyticsReporter2.AnyFileProcessed(scanResult.GetFiles()));
            OpenRecoverWindow(scanResult, false);
        }
        catch (Exception e)
        {
            ProcessHelper.LogError(e);
        }
    }

    /// <summary>
    /// Accepts a folder, a file or an IList mixing both. Any other node yields an empty list and
    /// the warning below.
    /// </summary>
    public static void CollectFilesFromNodes(object node)
    {
        try
        {
            ScanContext.GetInstance().SetSelected(false);
            ScanContext.GetInstance().SetChecked(false);
            // Hidden is set for this entry point, matching the right-click placement used below.
            ScanContext.GetInstance().SetHidden(true);
            var files = new List<DiskFile>();

            // Breadth-first walk: each folder's direct file ids are added, then its subfolders are
            // queued. Files come out level by level rather than depth-first.
            if (node is DiskFolder folder)
            {
                var queue = new Queue<DiskFolder>();
                queue.Enqueue(folder);
                while (queue.Count > 0)
                {
                    DiskFolder current = queue.Dequeue();
                    List<int> childFileIds = current.ChildFileIds;
                    if (childFileIds.Count > 0)
                    {
                        // Ids are looked up in the full file dictionary, and an id missing from it
                        // adds a null entry.
                        files.AddRange(childFileIds.Select(GetFileById));
                    }

                    foreach (DiskFolder child in current.ChildFolderDic.Values)
                    {
                        queue.Enqueue(child);
                    }
                }
            }
            else if (node is DiskFile diskFile)
            {
                files.Add(diskFile);
            }
            else if (node is IList list)
            {
                // Each folder in the list is walked with its own queue in the same way as a single
                // folder node.
                foreach (object item in list)
                {
                    if (item is DiskFile itemFile)
                    {
                        files.Add(itemFile);
                    }
                    else if (item is DiskFolder itemFolder)
                    {
                        var queue = new Queue<DiskFolder>();
                        queue.Enqueue(itemFolder);
                        while (queue.Count > 0)
                        {
                            DiskFolder current = queue.Dequeue();
                            List<int> childFileIds = current.ChildFileIds;
                            if (childFileIds.Count > 0)
                            {
                                files.AddRange(childFileIds.Select(GetFileById));
                            }

                            foreach (DiskFolder child in current.ChildFolderDic.Values)
                            {
                                queue.Enqueue(child);
                            }
                        }
                    }
                }
            }

            // With nothing gathered, a warning is shown and no result is built.
            if (files == null || files.Count == 0)
            {
                DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(Encoding.UTF8.GetString(Convert.FromBase64String(""))), LanguageSettings.GetLocalizedString("TSF4DDIG8014"), null, NoticeType.Warn);
                return;
            }

            AnalyticsReporter2.GetFileStatusExplanation(files, false);
            ScanState.SetIsScanning(true);
            DiskScanResult result = BackupScanBaseResult(files, PromoCategory.Upgrade, PromoPlacement.Upgrade_Recover_RightClick);
            AnalyticsReporter2.RunInBackground(result, "", AnalyticsReporter2.AnyFileProcessed(result.GetFiles()));
            OpenRecoverWindow(result, false);
        }
        catch (Exception e)
        {
            ProcessHelper.LogError(e);
        }
    }

    /// <summary>
    /// Uses the given list as it is, with no folder expansion, and opens the save flow with repair
    /// enabled. The placement follows kind: ForYou for Suggest, Similar for Similar, and Preview
    /// for anything else.
    /// </summary>
    public static void ShowFileResults(List<DiskFile> files, DiskFile file, SuggestionKind kind, int index, bool isSelected)
    {
        ScanContext.GetInstance().SetSelected(true);
        ScanContext.GetInstance().SetChecked(true);
        ScanContext.GetInstance().SetHidden(false);
        try
        {
            string source = "";
            PromoPlacement placement = PromoPlacement.Upgrade_Recover_Preview;

            if (kind == SuggestionKind.Suggest)
            {
                source = "";
                placement = PromoPlacement.Upgrade_Recover_ForYou;
            }
            else if (kind == SuggestionKind.Similar)
            {
                source = "";
                placement = PromoPlacement.Upgrade_Recover_Similar;
            }

            DiskScanResult result = BackupScanBaseResult(files, PromoCategory.Upgrade, placement);
            AnalyticsReporter2.ClickRecoverOnForYouRecover(kind, index, file, result);
            AnalyticsReporter2.RunInBackground(result, source, isSelected);
            AnalyticsReporter2.GetFileStatusExplanation(files, false);
            // Unlike the other entry points, this one does not set the scanning flag.
            OpenRecoverWindow(result, true);
        }
        catch (Exception e)
        {
            ProcessHelper.LogError(e);
        }
    }

    /// <summary>
    /// Same as RecoverFilesWithTitle with an empty source and the button placement.
    /// </summary>
    public static void RecoverFiles(List<DiskBase> items)
    {
        try
        {
            RecoverFilesWithTitle(items, "", PromoPlacement.Upgrade_Recover_Button);
        }
        catch (Exception e)
        {
            ProcessHelper.LogError(e);
        }
    }

    /// <summary>
    /// Expands folders through the search results dictionary rather than the full tree, and opens
    /// the save flow with repair enabled.
    /// </summary>
    public static void RecoverFilesWithTitle(List<DiskBase> items, string source, PromoPlacement placement)
    {
        try
        {
            ScanContext.GetInstance().SetSelected(false);
            ScanContext.GetInstance().SetChecked(false);
            // Hidden is true only for the right-click placement.
            ScanContext.GetInstance().SetHidden(placement == PromoPlacement.Upgrade_Recover_RightClick);
            var files = new List<DiskFile>();

            foreach (DiskBase item in items)
            {
                if (item is DiskFolder folder)
                {
                    var queue = new Queue<DiskFolder>();
                    queue.Enqueue(folder);
                    while (queue.Count > 0)
                    {
                        DiskFolder current = queue.Dequeue();
                        List<int> childFileIds = current.ChildFileIds;
                        if (childFileIds.Count > 0)
                        {
                            // Ids not present in the search results add null entries.
                            files.AddRange(childFileIds.Select(GetSearchFileById));
                        }

                        foreach (DiskFolder child in current.ChildFolderDic.Values)
                        {
                            queue.Enqueue(child);
                        }
                    }

                    continue;
                }

                // Items that are neither a folder nor a file are skipped.
                if (item is DiskFile diskFile)
                {
                    files.Add(diskFile);
                }
            }

            if (files == null || files.Count == 0)
            {
                DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(Encoding.UTF8.GetString(Convert.FromBase64String(""))), LanguageSettings.GetLocalizedString("TSF4DDIG8014"), null, NoticeType.Warn);
                return;
            }

            AnalyticsReporter2.GetFileStatusExplanation(files, false);
            ScanState.SetIsScanning(true);
            DiskScanResult result = BackupScanBaseResult(files, PromoCategory.Upgrade, placement);
            AnalyticsReporter2.RunInBackground(result, source, AnalyticsReporter2.AnyFileProcessed(result.GetFiles()));
            OpenRecoverWindow(result, true);
        }
        catch (Exception e)
        {
            ProcessHelper.LogError(e);
        }
    }

    /// <summary>
    /// Copies the current scan state into the ScanContext instance and bumps the counters before it
    /// wraps the files. Each call increments the item count once, plus either the directory count
    /// (normal scan) or the progress value (deep scan).
    /// </summary>
    private static DiskScanResult BackupScanBaseResult(List<DiskFile> files, PromoCategory recoverType, PromoPlacement reocverTypeFnd)
    {
        // Visible only when the scan target is a folder, enabled only for a fast scan, and running
        // only while search is open.
        ScanContext.GetInstance().SetVisible(ScanState.GetScanTarget() == NodeKind.Folder);
        ScanContext.GetInstance().ScanStatus = ScanState.ScanStatus;
        ScanContext.GetInstance().SetEnabled(ScanState.ScanType == ScanMode.FastScan);
        ScanContext.GetInstance().SetRunning(MainViewModel.Instance.IsOpenSearch);
        ScanState.SetItemCount(ScanState.GetItemCount() + 1);

        if (!DiskScanner.Instance.IsDeepScan)
        {
            ScanState.SetDirectoryCount(ScanState.GetDirectoryCount() + 1);
        }
        else
        {
            ScanState.SetProgressValue(ScanState.GetProgressValue() + 1);
        }

        var backupData = new DiskScanResult();
        backupData.SetFiles(files);
        // Status is assigned after the flags above, so it carries them.
        backupData.Status = ScanContext.GetInstance();
        backupData.FileCount = (ulong)files.Count;
        // FileCount counts every file, but FileSize adds up only the deleted ones. Example: sizes
        // 10, 20 and 30 with only the 30 deleted give FileCount 3 and FileSize 30.
        backupData.FileSize = (ulong)files.Where(x => x.IsDeletedState).Sum(x => (long)x.Size);
        backupData.Type = recoverType;
        backupData.Source = reocverTypeFnd;

        return backupData;
    }

    /// <summary>
    /// The ticked files of the list the user is looking at: the search results while search is
    /// open, else the whole tree.
    /// </summary>
    private static DiskScanResult CollectSearchResult()
    {
        var source = MainViewModel.Instance.IsOpenSearch ? DataParseHelper.FilterFileDic : DataParseHelper.FileDic;
        List<DiskFile> files = source.Values.Where(f => f.IsChecked == true).ToList();
        return BackupScanBaseResult(files, PromoCategory.Upgrade, PromoPlacement.Upgrade_Recover_Button);
    }

    /// <summary>
    /// Returns null for an id that is not in the full file dictionary.
    /// </summary>
    private static DiskFile GetFileById(int id)
    {
        return DataParseHelper.FileDic.TryGetValue(id, out DiskFile file) ? file : null;
    }

    /// <summary>
    /// Returns null for an id that is not in the filtered search dictionary.
    /// </summary>
    private static DiskFile GetSearchFileById(int id)
    {
        return DataParseHelper.FilterFileDic.TryGetValue(id, out DiskFile file) ? file : null;
    }

    /// <summary>
    /// Asks where to save (the save dialog checks the licence or free quota and the space), then
    /// runs the recovery with its progress window.
    /// </summary>
    private static void OpenRecoverWindow(DiskScanResult result, bool enableRepair)
    {
        // Returns silently when the dialog is cancelled or the chosen folder cannot be created.
        if (!DialogHelper.ShowSaveDialog(result, out string savePath, out ExportMode saveType, out int cloudType) || !IsPath(savePath))
        {
            return;
        }
        // Stores the folder first, because SaveFile and SaveFileByMode read it back through
        // PathManager.GetTargetFolder during the recovery.
        PathManager.SetTargetFolder(savePath);
        DialogHelper.ShowRepairSettings(result, saveType, savePath, enableRepair, cloudType);
    }

    /// <summary>
    /// Creates the folder if it is missing. Any failure, including a null path, is logged, shows a
    /// warning and returns false.
    /// </summary>
    private static bool IsPath(string path)
    {
        bool result;
        try
        {
            // Directory.CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            result = true;
        }
        catch (Exception e)
        {
            ProcessHelper.LogError(e);
            DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString("TSF400018"), LanguageSettings.GetLocalizedString("TSF4DDIG8014"), null, NoticeType.Warn);
            return false;
        }
        return result;
    }

    /// <summary>
    /// Returns false, after a warning, when the free-space query fails or size is greater than the
    /// space available. A size exactly equal to the available space passes.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static bool CheckDiskSpace(string path, ulong size)
    {
        try
        {
            ulong freeBytesAvailable, totalSize, freeSpace;
            // freeBytesAvailable is the space this caller may use, which a disk quota can make
            // smaller than the total free space.
            bool result = NativeMethods2.GetDiskFreeSpaceEx(path, out freeBytesAvailable, out totalSize, out freeSpace);
            if (result == false)
            {
                DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString("TSF40003040"), LanguageSettings.GetLocalizedString("TSF4DDIG8014"), null, NoticeType.Warn);
                return false;
            }
            if (size > freeBytesAvailable)
            {
                // The amount reported is the shortfall, size minus the free space available to
                // this user. Example: 5 GB requested against 3 GB free gives 2 GB.
                DialogHelper.ShowImageMessage(string.Format(LanguageSettings.GetLocalizedString("TSF4DDIG6021"), SizeFormatter.FormatSize((object)(size - freeBytesAvailable), (byte)2, SizeUnit.AUTO, true)), LanguageSettings.GetLocalizedString("TSF4DDIG8014"), null, NoticeType.Warn);
                return false;
            }
        }
        catch
        {
            // An exception skips the check and lets the save go ahead.
            return true;
        }
        return true;
    }

    #endregion
}
