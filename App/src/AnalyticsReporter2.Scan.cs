/*
 * Builds scan and recovery analytics events and hands them to AnalyticsReporter as either a keyed
 * dictionary or one delimited text line. The public Report methods read live state from ScanState,
 * the disk scanner singleton, the NAS and pipe clients and the path helpers, turn it into labels
 * and formatted sizes, and send the event. The shared helpers pick the values those methods use:
 * BuildFileFlags summarizes a result's files as a letter code, ResolvePartitionLabel and
 * GetDiskTypeName pick labels, and GetScanCategory or GetPartitionScanCategory map the current
 * target to an OperationKind. Each report method wraps its work in an empty catch, so a failure
 * while gathering data drops the event and the caller carries on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static partial class AnalyticsReporter2 {
    /// <summary>
    /// Reports the start of a recovery for the given result. The event and its node number depend
    /// on the path taken: an enabled result status gives 4, a merge-capable scanner gives 7, and
    /// otherwise a deep scan gives 7 and a quick scan gives 4.
    /// </summary>
    public static void ReportDeepRecoveryStart(DiskScanResult familyData) {
        int nodeType;
        AnalyticsEvent eventId;
        try {
            // The scan-state text is UTF-8 decoded from one of two Base64 strings. The first is
            // used while the disk scanner is scanning or the NAS client is idle or paused.
            var eventName = App.DiskScanner.Instance.IsScaning || NasScanClient.GetInstance().IsIdleOrPaused() ? System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(RuntimeGuard.dpy(2051026545))) : System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(RuntimeGuard.dpy(2051026588)));
            if (familyData.Status.IsEnabled()) {
                eventId = AnalyticsEvent.Scan_StartRecovery;
                nodeType = 4;
            } else if (App.DiskScanner.Instance.IsSupportMergeScan) {
                eventId = AnalyticsEvent.Scan_AutoDeepRecoveryStart;
                nodeType = 7;
            } else {
                // ScanState.GetIsDeepScan is read once for the event and again for the node
                // number, so both choices follow the same deep or quick flag.
                eventId = ScanState.GetIsDeepScan() ? AnalyticsEvent.ScanStart_DeepScanFromAutoOpen : AnalyticsEvent.ScanStart_QuickScanFromAutoOpen;
                nodeType = ScanState.GetIsDeepScan() ? 7 : 4;
            }
            // The ReportDeepRecoveryClick and ReportDeepRecoveryFinish dictionaries use the same
            // five keys in the same order, so the three events can be lined up by key.
            // BuildFileFlags reads every file of familyData here.
            var dict = new Dictionary<string, string> {
                { RuntimeGuard.dpy(2051041992), GetDiskTypeName() },
                { RuntimeGuard.dpy(2051020861), GetPrimaryDiskType() },
                { RuntimeGuard.dpy(2051020800), GetPrimaryPartitionLabel() },
                { RuntimeGuard.dpy(2051023494), eventName },
                { RuntimeGuard.dpy(2051023509), BuildFileFlags(familyData) }
            };
            // Sent through the synced core-event path with the category from GetScanCategory. Both
            // trailing flags are false.
            AnalyticsReporter.ReportCoreEventSynced(GetScanCategory(), EventLevel.CoreFuncEvent, nodeType, EventCategory.Scan, eventId, dict, false, false);
        }
        catch { }
    }

    /// <summary>
    /// Works like ReportDeepRecoveryStart but reports the click. Its node numbers are 3 and 6 in
    /// place of 4 and 7, chosen by the same status, merge and deep-scan tests.
    /// </summary>
    public static void ReportDeepRecoveryClick(DiskScanResult familyData) {
        int nodeType;
        AnalyticsEvent eventId;
        try {
            var eventName = App.DiskScanner.Instance.IsScaning || NasScanClient.GetInstance().IsIdleOrPaused() ? System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(RuntimeGuard.dpy(2051026545))) : System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(RuntimeGuard.dpy(2051026588)));
            // The enabled-status test comes first, so an enabled result is reported this way even
            // when the scanner supports merge scan.
            if (familyData.Status.IsEnabled()) {
                eventId = AnalyticsEvent.Scan_RecoveryClick;
                nodeType = 3;
            } else if (App.DiskScanner.Instance.IsSupportMergeScan) {
                eventId = AnalyticsEvent.Scan_AutoDeepRecoveryClick;
                nodeType = 6;
            } else {
                eventId = ScanState.GetIsDeepScan() ? AnalyticsEvent.ItemClick_DeepScanFromAutoOpen : AnalyticsEvent.ItemClick_QuickScanFromAutoOpen;
                nodeType = ScanState.GetIsDeepScan() ? 6 : 3;
            }
            var dict = new Dictionary<string, string> {
                { RuntimeGuard.dpy(2051041992), GetDiskTypeName() },
                { RuntimeGuard.dpy(2051020861), GetPrimaryDiskType() },
                { RuntimeGuard.dpy(2051020800), GetPrimaryPartitionLabel() },
                { RuntimeGuard.dpy(2051023494), eventName },
                { RuntimeGuard.dpy(2051023509), BuildFileFlags(familyData) }
            };
            AnalyticsReporter.ReportCoreEventSynced(GetScanCategory(), EventLevel.CoreFuncEvent, nodeType, EventCategory.Scan, eventId, dict, false, false);
        }
        catch { }
    }

    /// <summary>
    /// Returns one letter for each kind of file found in the result, always in the order A, B, C,
    /// D, E, whatever order the files come in. For example, one existing file followed by one
    /// untagged default-scan-type file gives "AD". An empty file list gives an empty string.
    /// </summary>
    private static string BuildFileFlags(DiskScanResult familyData) {
        var hasExisingFiles = false;
        var hasMissingFiles = false;
        var hasLostLocationFiles = false;
        var hasBackupFile = false;
        var hasReportedFile = false;
        foreach (var file in familyData.GetFiles()) {
            // Files with the default scan type are split by tag alone. A non-default tag sets E
            // and no tag sets D. Their existence and location flags are not read.
            if (file.ScanType == default(SytaRel.Models.FileScanType)) {
                if (file.TagType != default(SytaRel.Models.TagsType)) {
                    hasReportedFile = true;
                } else {
                    hasBackupFile = true;
                }
            } else {
                // For other scan types a lost-location file counts as C even if it exists. Only
                // files with a known location are split into existing (A) and missing (B).
                if (file.IsLostLocation) {
                    hasLostLocationFiles = true;
                } else if (file.IsExist) {
                    hasExisingFiles = true;
                } else {
                    hasMissingFiles = true;
                }
            }
        }
        var fileType = new System.Text.StringBuilder();
        if (hasExisingFiles) {
            fileType.Append('A');
        }
        if (hasMissingFiles) {
            fileType.Append('B');
        }
        if (hasLostLocationFiles) {
            fileType.Append('C');
        }
        if (hasBackupFile) {
            fileType.Append('D');
        }
        if (hasReportedFile) {
            fileType.Append('E');
        }
        return fileType.ToString();
    }

    /// <summary>
    /// Reports the end of a recovery. Node numbers are 5 and 8, chosen by the same status, merge
    /// and deep-scan tests as the start and click reports. The completed argument is not used in
    /// building the event.
    /// </summary>
    public static void ReportDeepRecoveryFinish(DiskScanResult familyData, bool completed) {
        int nodeType;
        AnalyticsEvent eventId;
        try {
            var eventName = App.DiskScanner.Instance.IsScaning || NasScanClient.GetInstance().IsIdleOrPaused() ? System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(RuntimeGuard.dpy(2051026545))) : System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(RuntimeGuard.dpy(2051026588)));
            if (familyData.Status.IsEnabled()) {
                eventId = AnalyticsEvent.Scan_FinishRecover;
                nodeType = 5;
            } else if (App.DiskScanner.Instance.IsSupportMergeScan) {
                eventId = AnalyticsEvent.Scan_AutoDeepRecoverFinish;
                nodeType = 8;
            } else {
                eventId = ScanState.GetIsDeepScan() ? AnalyticsEvent.ScanFinish_DeepScanFromAutoOpen : AnalyticsEvent.ScanFinish_QuickScanFromAutoOpen;
                nodeType = ScanState.GetIsDeepScan() ? 8 : 5;
            }
            var dict = new Dictionary<string, string> {
                { RuntimeGuard.dpy(2051041992), GetDiskTypeName() },
                { RuntimeGuard.dpy(2051020861), GetPrimaryDiskType() },
                { RuntimeGuard.dpy(2051020800), GetPrimaryPartitionLabel() },
                { RuntimeGuard.dpy(2051023494), eventName },
                { RuntimeGuard.dpy(2051023509), BuildFileFlags(familyData) }
            };
            AnalyticsReporter.ReportCoreEventSynced(GetScanCategory(), EventLevel.CoreFuncEvent, nodeType, EventCategory.Scan, eventId, dict, false, false);
        }
        catch { }
    }

    /// <summary>
    /// Packs scan counters, sizes and several state flags into one formatted line and sends it as
    /// the recovery-way event.
    /// </summary>
    public static void ReportRecoveryDiskInfo(double totalSize, double freeSize, double needSpace, double recoverySize) {
        string eventSource;
        int nodeType;
        int progressMax;
        int scanDepth;
        try {
            // With merge scan, each of the three counter slots holds the sum of two ScanState
            // counters. Otherwise the deep-scan flag picks one counter of each pair, and for a
            // quick scan the source label also depends on whether a multi-partition scan is
            // needed.
            if (App.DiskScanner.Instance.IsSupportMergeScan) {
                eventSource = RuntimeGuard.dpy(2051026506);
                nodeType = ScanState.GetProgressValue() + ScanState.GetDirectoryCount();
                progressMax = ScanState.GetProgressMax() + ScanState.GetErrorCount();
                scanDepth = ScanState.GetScanDepth() + ScanState.GetSkippedCount();
            } else {
                var isDeepScan = App.DiskScanner.Instance.IsDeepScan;
                eventSource = isDeepScan ? RuntimeGuard.dpy(2051026437) : App.DiskScanner.Instance.NeedsMultiPartitionScan() ? RuntimeGuard.dpy(2051026481) : RuntimeGuard.dpy(2051026468);
                nodeType = isDeepScan ? ScanState.GetProgressValue() : ScanState.GetDirectoryCount();
                progressMax = isDeepScan ? ScanState.GetProgressMax() : ScanState.GetErrorCount();
                scanDepth = isDeepScan ? ScanState.GetScanDepth() : ScanState.GetSkippedCount();
            }
            var platform = ScanContext.GetInstance().IsRunning() ? RuntimeGuard.dpy(2051030786) : RuntimeGuard.dpy(2051041965);
            var deviceType = ScanState.GetFailedCount();
            // Total and needed space are formatted with no decimals. Free and recovery space below
            // use six decimals in the giga unit, so the same byte count reads differently in the
            // two groups.
            var total = SizeFormatter.FormatPlain(totalSize, 0);
            var needSpaceString = SizeFormatter.FormatPlain(needSpace, 0);
            var freeSpace = SizeFormatter.FormatSize(freeSize, 6, SizeUnit.GIGA, false);
            var recoverySpace = SizeFormatter.FormatSize(recoverySize, 6, SizeUnit.GIGA, false);
            var scanType = PathManager.IsPathTruncated() ? RuntimeGuard.dpy(2051026456) : RuntimeGuard.dpy(2051026446);
            var scanTime = PathManager.IsFileNameTruncated() ? RuntimeGuard.dpy(2051026881) : RuntimeGuard.dpy(2051026935);
            var isWin7or10or11 = ScanState.GetIsPaused() ? RuntimeGuard.dpy(2051026908)
                                          : RuntimeGuard.dpy(2051030225);
            // Only the low byte of the scan target is compared with zero. Any target whose low
            // byte is zero gets the first label.
            var driveType = (byte)ScanState.GetScanTarget() == 0 ? RuntimeGuard.dpy(2051026867)
                                                : RuntimeGuard.dpy(2051026862);
            // The format string receives fourteen arguments in a fixed order. The order of values
            // in the logged line depends on this argument list, so adding or moving one shifts
            // every later field.
            var scanParamlog = string.Format(RuntimeGuard.dpy(2051026820), eventSource, nodeType, platform, progressMax, scanDepth, total, freeSpace, needSpaceString, recoverySpace, scanType, scanTime, deviceType, isWin7or10or11, driveType);
            AnalyticsReporter.ReportActionWithExit(EventCategory.DataFromRecovery, AnalyticsEvent.DataFromRecovery_RecoveryWay, scanParamlog, false);
        }
        catch { }
    }

    /// <summary>
    /// Reports scan success or failure with disk, file-system, partition and cancel details. When
    /// scanType is given, it adds a coarse label for 0, 7 or any other value, plus the raw number.
    /// </summary>
    public static void ReportScanBegin(bool success, int? scanType) {
        try {
            // The category is computed once and used both for the ScanImage test further down and
            // as the event category.
            var nodeType = GetScanCategory();
            var dict = new Dictionary<string, string>();
            dict.Add(RuntimeGuard.dpy(2051041992), GetMergeScanText());
            dict.Add(RuntimeGuard.dpy(2051020861), GetFileSystemName());
            dict.Add(RuntimeGuard.dpy(2051020800), GetDiskTypeText());
            dict.Add(RuntimeGuard.dpy(2051023494), GetPartitionKindText());
            dict.Add(RuntimeGuard.dpy(2051023509), ResolvePartitionLabel());
            dict.Add(RuntimeGuard.dpy(2051023471), ScanState.GetIsCancelled() ? RuntimeGuard.dpy(2051023413) : RuntimeGuard.dpy(2051023448));
            if (scanType.HasValue) {
                if (scanType.Value == 0) {
                    dict.Add(RuntimeGuard.dpy(2051023367), RuntimeGuard.dpy(2051026758));
                } else if (scanType.Value == 7) {
                    dict.Add(RuntimeGuard.dpy(2051023367), RuntimeGuard.dpy(2051026773));
                } else {
                    dict.Add(RuntimeGuard.dpy(2051023367), RuntimeGuard.dpy(2051035873));
                }
                // For example, scanType 7 adds the second label and then the number 7 run through
                // the shared format string.
                dict.Add(RuntimeGuard.dpy(2051023385), string.Format(RuntimeGuard.dpy(2051039829), scanType.Value));
            }
            // The last entry depends on whether the pipe client is running only when the category
            // is ScanImage. Every other category gets the default label.
            dict.Add(RuntimeGuard.dpy(2051023370), nodeType == OperationKind.ScanImage ? ScanPipeClient.GetInstance().IsRunning() ? RuntimeGuard.dpy(2051023809) : RuntimeGuard.dpy(2051023858) : RuntimeGuard.dpy(2051019523));

            AnalyticsReporter.ReportCoreEvent(nodeType, EventLevel.CoreFuncEvent, 0, EventCategory.Scan, success ? AnalyticsEvent.ScanSuccess : AnalyticsEvent.ScanFail, dict);
        }
        catch { }
    }

    /// <summary>
    /// Sends the Scan_Complete result event only when ScanState reports the scan as cancelled. The
    /// cancel check sits outside the try, so an exception from it is not caught here.
    /// </summary>
    public static void ReportScanInit() {
        if (!ScanState.GetIsCancelled()) {
            return;
        }
        try {
            var dict = new Dictionary<string, string>();
            dict.Add(RuntimeGuard.dpy(2051041992), RuntimeGuard.dpy(2051026782));
            dict.Add(RuntimeGuard.dpy(2051020861), GetFileSystemName());
            dict.Add(RuntimeGuard.dpy(2051020800), GetDiskTypeText());
            dict.Add(RuntimeGuard.dpy(2051023494), GetPartitionKindText());
            AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.ScanResult, AnalyticsEvent.Scan_Complete, dict);
        }
        catch { }
    }

    /// <summary>
    /// Reports how long a scan took and whether it succeeded. The time is formatted with no
    /// decimals and sent under the default OperationKind as a statistics event.
    /// </summary>
    public static void ReportScanStatusDetail(bool success, double time) {
        try {
            var dict = new Dictionary<string, string>();
            dict.Add(RuntimeGuard.dpy(2051025322), success ? RuntimeGuard.dpy(2051026736) : RuntimeGuard.dpy(2051026735));
            dict.Add(RuntimeGuard.dpy(2051025237), SizeFormatter.FormatPlain(time, 0));
            AnalyticsReporter.ReportCoreEvent(default(OperationKind), EventLevel.StatisticsEvent, 0, EventCategory.ScanTime, AnalyticsEvent.Scan_UsedTime, dict);
        }
        catch { }
    }

    /// <summary>
    /// Returns a label for the mix of partitions being scanned. Disk groups, cloud drives, iCloud
    /// and NAS return the default label without reading the partitions. Any exception also falls
    /// back to the default label.
    /// </summary>
    private static string ResolvePartitionLabel() {
        try {
            var partitionType = ScanState.GetPartitionType();
            if (partitionType == SytaRel.Models.DiskPartitionType.DiskGroup || partitionType == SytaRel.Models.DiskPartitionType.CloudDrive || partitionType == SytaRel.Models.DiskPartitionType.iCloud || partitionType == SytaRel.Models.DiskPartitionType.NAS) {
                return RuntimeGuard.dpy(2051019523);
            }
            var scanPartitions = App.DiskScanner.Instance.ScanPartitions;
            // The all-match tests come first. An empty partition list passes All, so it returns
            // this first label.
            if (scanPartitions.All(DelegateCache.Shared.IsWorldProDriveForAllCheck)) {
                return RuntimeGuard.dpy(2051025813);
            }
            if (scanPartitions.All(DelegateCache.Shared.IsTsRaidForAllCheck)) {
                return RuntimeGuard.dpy(2051025799);
            }
            // The combined label is returned only when at least one partition passes each of the
            // two mixed checks. Otherwise the any-match checks below pick a single label.
            if (scanPartitions.Exists(DelegateCache.Shared.IsWorldProDriveForMixedCheck)) {
                if (scanPartitions.Exists(DelegateCache.Shared.IsTsRaidForMixedCheck)) {
                    return RuntimeGuard.dpy(2051025833);
                }
            }
            if (scanPartitions.Exists(DelegateCache.Shared.IsWorldProDriveForAnyCheck)) {
                return RuntimeGuard.dpy(2051025813);
            }
            if (scanPartitions.Exists(DelegateCache.Shared.IsTsRaidForAnyCheck)) {
                return RuntimeGuard.dpy(2051025799);
            }
        }
        catch { }
        return RuntimeGuard.dpy(2051019523);
    }

    /// <summary>
    /// Sends up to three action events for each partition in the scan list: used space, file system
    /// with size, and a marker when the partition also holds the program. Each partition runs in
    /// its own try, so one failing partition does not stop the rest.
    /// </summary>
    public static void ReportPartitionDetails() {
        try {
            var scanPartitions = App.DiskScanner.Instance.ScanPartitions;
            var count = scanPartitions.Count;
            // The loop walks a copy of the list made by ToList, so the scanner list itself is not
            // enumerated during the reports. The count read just above is not used.
            foreach (var partition in scanPartitions.ToList()) {
                try {
                    var isExternal = partition.IsExternal;
                    var isLostLocation = partition.IsLostPartition;
                    var driveType = isExternal ? RuntimeGuard.dpy(2051024106) : RuntimeGuard.dpy(2051024102);
                    // A system partition replaces the external/internal and lost-marker text
                    // entirely. The lost marker only shows on non-system partitions.
                    driveType = driveType + (isLostLocation ? RuntimeGuard.dpy(2051024645) : string.Empty);
                    driveType = partition.IsSystemPartition ? RuntimeGuard.dpy(2051024657) : driveType;
                    double totalSize = partition.TotalSize;
                    var freeSize = partition.FreeSize;
                    string totalText = RuntimeGuard.dpy(2051023922),
                           usedText = RuntimeGuard.dpy(2051023922);
                    // Total and used text stay as the placeholder unless the size is finite and
                    // non-negative. Used space also needs a valid free size on a partition that is
                    // not lost. For example, total 1000 and free 400 give used 600, formatted in
                    // mega with two decimals.
                    if (!double.IsInfinity(totalSize) && !double.IsNaN(totalSize) && totalSize >= 0) {
                        totalText = SizeFormatter.FormatSize(totalSize, 2, SizeUnit.MEGA, false);
                        if (!isLostLocation && !double.IsInfinity(freeSize) && !double.IsNaN(freeSize) && freeSize >= 0) {
                            usedText = SizeFormatter.FormatSize(totalSize - freeSize, 2, SizeUnit.MEGA, false);
                        }
                    }
                    var usedLog = driveType + RuntimeGuard.dpy(2051021783) + totalText + RuntimeGuard.dpy(2051021783) + usedText;
                    AnalyticsReporter.ReportActionWithExit(EventCategory.Scan, AnalyticsEvent.Scan_UsedSpace, usedLog, false);
                    var fileSystem = GetPartitionFileType(partition);
                    var disk = App.DiskScanner.Instance.FindDiskByIndex(partition.DiskIndex);
                    // A null disk returns from the whole method rather than skipping this
                    // partition, so partitions later in the list send no events.
                    if (disk == null) return;
                    var diskType = DiskTypeName(disk.DiskType);
                    var totalLog = double.IsInfinity(partition.TotalSize) || double.IsNaN(partition.TotalSize) || partition.TotalSize <= 0 ? RuntimeGuard.dpy(2051023922) : SizeFormatter.FormatSize(partition.TotalSize, 2, SizeUnit.MEGA, false);
                    AnalyticsReporter.ReportActionWithExit(EventCategory.Scan, AnalyticsEvent.Scan_FileSysPartition, driveType + RuntimeGuard.dpy(2051021783) + diskType + RuntimeGuard.dpy(2051021783) + fileSystem + RuntimeGuard.dpy(2051021783) + totalLog, false);
                    var programPath = SytaRel.Helper.PathHelper.GetPathRoot(AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
                    // Keeps the root only up to and including the first colon, so "C:\" becomes
                    // "C:". A root with no colon gives IndexOf -1, plus 1 is 0, which yields an
                    // empty string.
                    programPath = programPath.Substring(0, programPath.IndexOf(':') + 1);
                    var sysPartition = App.DiskScanner.Instance.FindPartitionByPath(programPath);
                    if (partition.Equals(sysPartition)) {
                        AnalyticsReporter.ReportActionWithExit(EventCategory.Scan, AnalyticsEvent.Scan_ScanDiskAndProgramDisk, RuntimeGuard.dpy(2051019523), false);
                    }
                }
                catch { }
            }
        }
        catch { }
    }

    /// <summary>
    /// Sends one crash line for the partition being scanned. The line holds drive kind, disk type,
    /// file system, total size, scanned file count and available memory, separated by the shared
    /// separator. A null disk ends the method without sending anything.
    /// </summary>
    public static void ReportCrashScan() {
        try {
            var partition = App.DiskScanner.Instance.CurrentScanPartition;
            var driveType = partition.IsExternal ? RuntimeGuard.dpy(2051024106) : RuntimeGuard.dpy(2051024102);
            driveType = driveType + (partition.IsLostPartition ? RuntimeGuard.dpy(2051024645) : string.Empty);
            driveType = partition.IsSystemPartition ? RuntimeGuard.dpy(2051024657) : driveType;
            var fileSystem = GetPartitionFileType(partition);
            var disk = App.DiskScanner.Instance.FindDiskByIndex(partition.DiskIndex);
            if (disk == null) return;
            var diskType = DiskTypeName(disk.DiskType);
            // Only a size of zero or less gets the placeholder here. The partition loop in
            // ReportPartitionDetails also tests for infinity and NaN.
            var totalLog = partition.TotalSize <= 0 ? RuntimeGuard.dpy(2051023922) : SizeFormatter.FormatSize(partition.TotalSize, 2, SizeUnit.MEGA, false);
            var crashLog = driveType + RuntimeGuard.dpy(2051021783) + diskType + RuntimeGuard.dpy(2051021783) + fileSystem + RuntimeGuard.dpy(2051021783) + totalLog + RuntimeGuard.dpy(2051021783) + SizeFormatter.FormatPlain(SytaRel.Helper.DataParseHelper.ScanTotalFileCount, 0) + RuntimeGuard.dpy(2051021783)
                + SizeFormatter.FormatSize(NativeMethods2.GetAvailableMemory(), 2, SizeUnit.GIGA, false);
            AnalyticsReporter.ReportActionWithExit(EventCategory.Scan, AnalyticsEvent.Scan_ScanCrash, crashLog, false);
        }
        catch { }
    }

    /// <summary>
    /// Picks a label from the current partition type. Disk groups and errors give the default
    /// label. Recycle bin, raw disk and SD card share one label. A lost partition gets the lost
    /// marker that also appears in drive-type text. Any other type uses the file-system enum name
    /// with a fixed substring removed.
    /// </summary>
    public static string GetDiskTypeName() {
        try {
            if (ScanState.GetPartitionType() == SytaRel.Models.DiskPartitionType.DiskGroup) {
                return RuntimeGuard.dpy(2051019523);
            }
            if (ScanState.GetPartitionType() == SytaRel.Models.DiskPartitionType.ReycleBin || ScanState.GetPartitionType() == SytaRel.Models.DiskPartitionType.RawDisk || ScanState.GetPartitionType() == SytaRel.Models.DiskPartitionType.SDCard) {
                return RuntimeGuard.dpy(2051026694);
            }
            if (ScanState.IsLostPartition) {
                return RuntimeGuard.dpy(2051024645);
            }
            return ScanState.GetFileSystem().ToString().Replace(RuntimeGuard.dpy(2051026708), string.Empty);
        }
        catch { }
        return RuntimeGuard.dpy(2051019523);
    }

    /// <summary>
    /// Maps the current scan target and navigation to an OperationKind. Disk groups go by the
    /// repair type or crash-PC menu state. Other targets return Other unless the navigation is
    /// iCloud, Scan or ScanNAS, and enhanced video scans take priority over the partition-type
    /// switch.
    /// </summary>
    public static OperationKind GetScanCategory() {
        var scanType = OperationKind.Other;
        if (ScanState.GetPartitionType() == SytaRel.Models.DiskPartitionType.DiskGroup) {
            // A repair type outside the four listed cases leaves the category as Other.
            if (App.MainViewModel.Instance.NavigateToken == App.ScanTask.RepairFile) {
                switch (RepairViewModel2.Type) {
                case ValbeRia.Models.RepairType.Photo:
                    scanType = OperationKind.RepairPhoto;
                    break;
                case ValbeRia.Models.RepairType.Video:
                    scanType = OperationKind.RepairVideo;
                    break;
                case ValbeRia.Models.RepairType.Audio:
                    scanType = OperationKind.RepairAudio;
                    break;
                case ValbeRia.Models.RepairType.Document:
                    scanType = OperationKind.RepairDocument;
                    break;
                }
                return scanType;
            }
            // A disk group outside repair becomes PE only when the crashed-PC menu is selected and
            // DisplayCrashPC is set. Otherwise it stays Other.
            if (App.MainViewModel.GetShellContext().Main.MenuType == App.SourceKind.CrashedPC && App.MainViewModel.GetShellContext().MenuGuide.DisplayCrashPC) {
                scanType = OperationKind.PE;
            }
            return scanType;
        }
        if (App.MainViewModel.Instance.NavigateToken == App.ScanTask.ScaniCloud)
            return OperationKind.SCloudiCloud;
        // Any navigation other than Scan or ScanNAS, which the iCloud test above has not already
        // handled, returns Other without looking at the partition type.
        if (App.MainViewModel.Instance.NavigateToken != App.ScanTask.Scan && App.MainViewModel.Instance.NavigateToken != App.ScanTask.ScanNAS)
            return scanType;
        if (ScanState.IsEnhancedVideoScan)
            return OperationKind.ScanVideo;
        switch (ScanState.GetPartitionType()) {
        case SytaRel.Models.DiskPartitionType.Desktop:
            scanType = OperationKind.ScanDesktop;
            break;
        case SytaRel.Models.DiskPartitionType.Backup:
            scanType = OperationKind.ScanWinBackup;
            break;
        case SytaRel.Models.DiskPartitionType.Folder:
            scanType = OperationKind.ScanFolder;
            break;
        case SytaRel.Models.DiskPartitionType.ReycleBin:
            scanType = OperationKind.ScanTrash;
            break;
        case SytaRel.Models.DiskPartitionType.LocalPartition:
        case SytaRel.Models.DiskPartitionType.LostPartition:
        case SytaRel.Models.DiskPartitionType.ExternalDeviceOneKeyRecoveryVHD:
        case SytaRel.Models.DiskPartitionType.BHDPartition:
        case SytaRel.Models.DiskPartitionType.KnownPartition:
        case SytaRel.Models.DiskPartitionType.WPartition:
        case SytaRel.Models.DiskPartitionType.RecoveryPartition:
        case SytaRel.Models.DiskPartitionType.EFISystemPartition:
        case SytaRel.Models.DiskPartitionType.CvSPartition:
            scanType = OperationKind.ScanPartition;
            break;
        case SytaRel.Models.DiskPartitionType.RawDisk:
            scanType = OperationKind.ScanDisk;
            break;
        case SytaRel.Models.DiskPartitionType.SDCard:
            scanType = OperationKind.ScanSD;
            break;
        case SytaRel.Models.DiskPartitionType.CloudDrive:
            scanType = GetCloudCategory();
            break;
        case SytaRel.Models.DiskPartitionType.iCloud:
            scanType = OperationKind.SCloudiCloud;
            break;
        case SytaRel.Models.DiskPartitionType.Custom:
            scanType = OperationKind.ScanImage;
            break;
        case SytaRel.Models.DiskPartitionType.NAS:
            scanType = OperationKind.ScanNAS;
            break;
        }
        return scanType;
    }

    /// <summary>
    /// Maps the cloud pipe client's numeric cloud type: 0 to Google, 1 to Dropbox, 2 to OneDrive.
    /// Any other number gives Other.
    /// </summary>
    private static OperationKind GetCloudCategory() {
        var recoverScanType = OperationKind.Other;
        switch (CloudPipeClient.GetInstance().CloudType) {
        case 0:
            recoverScanType = OperationKind.SCloudGoogle;
            break;
        case 1:
            recoverScanType = OperationKind.SCloudDropbox;
            break;
        case 2:
            recoverScanType = OperationKind.SCloudOneDrive;
            break;
        }
        return recoverScanType;
    }

    /// <summary>
    /// Uses the same partition-type mapping as GetScanCategory but skips the disk-group and
    /// navigation checks, so it answers from ScanState and the enhanced-video flag alone. Disk
    /// groups fall through to Other.
    /// </summary>
    public static OperationKind GetPartitionScanCategory() {
        if (ScanState.IsEnhancedVideoScan)
            return OperationKind.ScanVideo;
        var scanType = OperationKind.Other;
        switch (ScanState.GetPartitionType()) {
        case SytaRel.Models.DiskPartitionType.Desktop:
            scanType = OperationKind.ScanDesktop;
            break;
        case SytaRel.Models.DiskPartitionType.Backup:
            scanType = OperationKind.ScanWinBackup;
            break;
        case SytaRel.Models.DiskPartitionType.Folder:
            scanType = OperationKind.ScanFolder;
            break;
        case SytaRel.Models.DiskPartitionType.ReycleBin:
            scanType = OperationKind.ScanTrash;
            break;
        case SytaRel.Models.DiskPartitionType.LocalPartition:
        case SytaRel.Models.DiskPartitionType.LostPartition:
        case SytaRel.Models.DiskPartitionType.ExternalDeviceOneKeyRecoveryVHD:
        case SytaRel.Models.DiskPartitionType.BHDPartition:
        case SytaRel.Models.DiskPartitionType.KnownPartition:
        case SytaRel.Models.DiskPartitionType.WPartition:
        case SytaRel.Models.DiskPartitionType.RecoveryPartition:
        case SytaRel.Models.DiskPartitionType.EFISystemPartition:
        case SytaRel.Models.DiskPartitionType.CvSPartition:
            scanType = OperationKind.ScanPartition;
            break;
        case SytaRel.Models.DiskPartitionType.RawDisk:
            scanType = OperationKind.ScanDisk;
            break;
        case SytaRel.Models.DiskPartitionType.SDCard:
            scanType = OperationKind.ScanSD;
            break;
        case SytaRel.Models.DiskPartitionType.CloudDrive:
            scanType = GetCloudCategory();
            break;
        case SytaRel.Models.DiskPartitionType.iCloud:
            scanType = OperationKind.SCloudiCloud;
            break;
        case SytaRel.Models.DiskPartitionType.Custom:
            scanType = OperationKind.ScanImage;
            break;
        case SytaRel.Models.DiskPartitionType.NAS:
            scanType = OperationKind.ScanNAS;
            break;
        // These two types are listed only to state that they keep the Other category.
        case SytaRel.Models.DiskPartitionType.FolderEachFile:
            break;
        case SytaRel.Models.DiskPartitionType.FileDataBase:
            break;
        }
        return scanType;
    }
}
