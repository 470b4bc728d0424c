/*
 * Sends analytics events for scan completion, scan pause and stop, filtering, search, the
 * assistant and the recommendation panel. Each method turns app state or its arguments into a
 * delimited message or a key/value dictionary and passes it to AnalyticsReporter. Many of the
 * public methods wrap their work in an empty catch, so a failure drops the event instead of
 * reaching the caller. The scan-completion message is assembled from the private disk helpers:
 * GetDiskType, which may fall back to GetMergeDiskType, and GetDiskTypeCode, GetFileSystemName and
 * FormatTotalSize. Shared static state links calls: the filter keyword and option fields, and four
 * collections that make some events fire once.
 */
using App;
using ValbeRia.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SytaRel.Models;

public static partial class AnalyticsReporter2
{
  public static void ScanDataOnCompleted(
    bool isCrash,
    long fileCount,
    long totalSize,
    long spend,
    double percent)
  {
    try
    {
      // A crash is split by merge-scan support into two crash events, and a normal finish uses the
      // completed event. For example, isCrash true with IsSupportMergeScan false gives
      // DataFromScanCrashCompleted.
      AnalyticsEvent fileEvent = isCrash ? (DiskScanner.Instance.IsSupportMergeScan ? AnalyticsEvent.DataFromScanMergeCrashCompleted : AnalyticsEvent.DataFromScanCrashCompleted) : AnalyticsEvent.DataFromScanCompleted;
      string diskType = AnalyticsReporter2.GetDiskType();
      string partitionLabel = AnalyticsReporter2.GetPartitionTypeLabel();
      // Divides spend by 1000 and then by 60, so a spend of 90000 is formatted from 1.5.
      string spendString = SizeFormatter.FormatPlain(spend / 1000f / 60f, (byte) 2);
      // When ScanState reports zero scanned bytes, the percent argument is ignored and 100 is
      // reported.
      double scannedPercent = ScanState.GetScannedBytes() == 0L ? 100.0 : percent;
      string percentText = SizeFormatter.FormatPlain(scannedPercent, (byte) 2);
      string totalScanSizeString = AnalyticsReporter2.FormatTotalSize((double) totalSize, false);
      string fileCountText = SizeFormatter.FormatPlain((double) fileCount, (byte) 0);
      // All six parts are joined with the same separator resource string, and a different resource
      // string closes the message. Any exception while building the parts skips the report
      // entirely.
      AnalyticsReporter.ReportActionWithExit(EventCategory.DataFromScanCompleted, fileEvent, diskType + RuntimeGuard.ResString(2051021783) + partitionLabel + RuntimeGuard.ResString(2051021783) + spendString + RuntimeGuard.ResString(2051021783) + percentText + RuntimeGuard.ResString(2051021783) + totalScanSizeString + RuntimeGuard.ResString(2051021783) + fileCountText + RuntimeGuard.ResString(2051025927), false);
    }
    catch
    {
    }
  }

  private static string GetDiskType()
  {
    List<SytaRel.Models.DiskPartition> scanPartitions = DiskScanner.Instance.ScanPartitions;
    // With no scan partitions, a fixed resource string is returned and no disk lookup happens.
    if (scanPartitions == null || scanPartitions.Count == 0)
      return RuntimeGuard.ResString(2051025941);
    DiskPartitionType partitionType = scanPartitions[0].ScanPartitionType;
    // The summary depends only on the first scan partition's type. A lost or unknown-lost first
    // partition switches to the multi-disk summary, even when later partitions are ordinary.
    if (partitionType == DiskPartitionType.UnknownLostPartition || partitionType == DiskPartitionType.LostPartition)
      return AnalyticsReporter2.GetMergeDiskType();
    SytaRel.Models.DiskPartition scanPartition = scanPartitions[0];
    SytaRel.Models.Disk disk = DiskScanner.Instance.FindDiskByIndex(scanPartition.DiskIndex);
    return (disk != null ? AnalyticsReporter2.DiskTypeName(disk.DiskType) : RuntimeGuard.ResString(2051026412)) + "_" + AnalyticsReporter2.GetPartitionFileType(scanPartition) + "_" + AnalyticsReporter2.FormatTotalSize((double) scanPartition.TotalSize, false);
  }

  private static string GetMergeDiskType()
  {
    // Builds a resource prefix, then the disk codes, a separator, the file system names, another
    // separator and the total size in one string.
    string typeCodes = RuntimeGuard.ResString(2051026419);
    int maxDiskCodes = 6;
    int maxPartitionNames = 8;
    int diskCodeCount = 0;
    int partitionCount = 0;
    // Only disks that pass the cached HasScanPartition predicate contribute codes, in AllDisks
    // order.
    foreach (SytaRel.Models.Disk disk in Enumerable.Where<SytaRel.Models.Disk>((IEnumerable<SytaRel.Models.Disk>) DiskScanner.Instance.AllDisks, new Func<SytaRel.Models.Disk, bool>(AnalyticsReporter2.DelegateCache.Shared.HasScanPartition)))
    {
      // The count check comes before the append, so exactly maxDiskCodes codes at most are written.
      if (diskCodeCount >= maxDiskCodes)
        break;
      // Each code is one character from GetDiskTypeCode. Six disks with DiskType 0 add "111111".
      typeCodes += AnalyticsReporter2.GetDiskTypeCode(disk);
      ++diskCodeCount;
    }
    // This separator is always written, even when no disk matched.
    typeCodes += RuntimeGuard.ResString(2051026372);
    // Partitions are picked by the cached IsLostForMergeSize predicate, so only those partitions
    // count toward the names and the size total.
    List<SytaRel.Models.DiskPartition> diskPartitionList = DiskScanner.Instance.ScanPartitions.FindAll(new Predicate<SytaRel.Models.DiskPartition>(AnalyticsReporter2.DelegateCache.Shared.IsLostForMergeSize));
    double totalPartitionSize = 0.0;
    if (diskPartitionList != null && diskPartitionList.Count > 0)
    {
      foreach (SytaRel.Models.DiskPartition partition in diskPartitionList)
      {
        // Names stop after maxPartitionNames partitions, but the size loop below still covers every partition.
        // The total size therefore includes partitions whose names were cut off.
        if (partitionCount < maxPartitionNames)
          typeCodes += AnalyticsReporter2.GetFileSystemName(partition);
        // A null partition adds a name from GetFileSystemName but adds nothing to the size, and it
        // still counts toward the name limit.
        if (partition != null)
          totalPartitionSize += partition.TotalSize;
        ++partitionCount;
      }
    }
    // The total is passed to SizeFormatter with SizeUnit.MEGA and level byte 2. It does not go
    // through FormatTotalSize's size-dependent level.
    return typeCodes + RuntimeGuard.ResString(2051021783) + SizeFormatter.FormatSize((object) totalPartitionSize, (byte) 2, SizeUnit.MEGA, false);
  }

  private static string GetDiskTypeCode(SytaRel.Models.Disk disk)
  {
    // A null disk yields the same resource string that GetFileSystemName uses for a lost
    // partition.
    if (disk == null)
      return RuntimeGuard.ResString(2051026376);
    // DiskType values 0 to 3 become "1" to "4", and any other value becomes "5". For example,
    // DiskType 2 gives "3" and DiskType 7 gives "5".
    return (int) disk.DiskType >= 0 && (int) disk.DiskType <= 3 ? ((int) disk.DiskType + 1).ToString() : "5";
  }

  public static string GetFileSystemName(SytaRel.Models.DiskPartition partition)
  {
    // A null partition gets the same string as FileSystemType.NoPartition.
    if (partition == null)
      return RuntimeGuard.ResString(2051026384);
    // The lost flag is checked before the file system type, so a lost partition never reports its
    // SystemType.
    if (partition.IsLostPartition)
      return RuntimeGuard.ResString(2051026376);
    switch (partition.SystemType)
    {
      // Only NTFS, FAT64, HFS_VHFS, APFS and NoPartition have their own strings. Every other type
      // falls through to the default string.
      case FileSystemType.NTFS:
        return RuntimeGuard.ResString(2051036268);
      case FileSystemType.FAT64:
        return RuntimeGuard.ResString(2051016815);
      case FileSystemType.HFS_VHFS:
        return RuntimeGuard.ResString(2051026336);
      case FileSystemType.APFS:
        return RuntimeGuard.ResString(2051026344);
      case FileSystemType.NoPartition:
        return RuntimeGuard.ResString(2051026384);
      default:
        return RuntimeGuard.ResString(2051026392);
    }
  }

  /// <summary>
  /// Chooses the level byte for SizeFormatter from the size itself and passes toBits through
  /// unchanged.
  /// </summary>
  private static string FormatTotalSize(double totalSize, bool toBits)
  {
    // Sizes below 1024 keep this default of 2, the same level as sizes of 1073741824 and above.
    byte maxLevel = 2;
    // The thresholds are 1073741824 (1024^3), 1048576 (1024^2) and 1024, checked from largest
    // down. For example, 5000000 fails the first test and passes the second, so it gets level 3,
    // while 2000 gets level 6.
    if (totalSize >= 1073741824.0)
      maxLevel = (byte) 2;
    else if (totalSize >= 1048576.0)
      maxLevel = (byte) 3;
    else if (totalSize >= 1024.0)
      maxLevel = (byte) 6;
    return SizeFormatter.FormatSize((object) totalSize, maxLevel, SizeUnit.MEGA, toBits);
  }

  private static string GetExplanationText(DiskScanResult explanation)
  {
    // Paused is checked first, so a status that reports both paused and completed takes the paused
    // text.
    if (explanation.Status.IsPaused())
      return RuntimeGuard.ResString(2051030214);
    if (explanation.Status.IsCompleted())
    {
      // Among completed results, the Similar and ForYou sources each have their own string, and
      // any other source shares a third.
      if (explanation.Source == PromoPlacement.Upgrade_Recover_Similar)
        return RuntimeGuard.ResString(2051030186);
      return explanation.Source == PromoPlacement.Upgrade_Recover_ForYou ? RuntimeGuard.ResString(2051030183) : RuntimeGuard.ResString(2051030225);
    }
    // For a status that is neither paused nor completed, the text depends only on whether search
    // is open.
    return !MainViewModel.Instance.IsOpenSearch ? RuntimeGuard.ResString(2051041965) : RuntimeGuard.ResString(2051030786);
  }

  /// <summary>
  /// TaskState.Stop is reported as a stop and Pause as a pause. Any other state keeps the continue
  /// event and the base key with no counter.
  /// </summary>
  public static void PauseScanCount(bool canUpgrade, App.TaskState pauseScanKey)
  {
    try
    {
      // Merge-scan support overrides canUpgrade when choosing the base key.
      string key = DiskScanner.Instance.IsSupportMergeScan ? RuntimeGuard.ResString(2051026313) : (canUpgrade ? RuntimeGuard.ResString(2051026308) : RuntimeGuard.ResString(2051026352));
      AnalyticsEvent fileEvent = AnalyticsEvent.UserOperation_ResumeScan;
      if (pauseScanKey == App.TaskState.Stop)
      {
        fileEvent = AnalyticsEvent.UserOperation_StopScanClick;
        // Stop and pause keep separate counters in ScanState. Each counter is incremented before
        // formatting, so the first stop in a fresh state is reported with 1.
        ScanState.SetChangeCount(ScanState.GetChangeCount() + 1);
        // The format resource takes the base key and the counter. The same format joins the event
        // and message in the dedup keys further down.
        key = string.Format(RuntimeGuard.ResString(2051020397), (object) key, (object) ScanState.GetChangeCount());
      }
      else if (pauseScanKey == App.TaskState.Pause)
      {
        fileEvent = AnalyticsEvent.UserOperation_PauseScan;
        ScanState.SetWriteCount(ScanState.GetWriteCount() + 1);
        key = string.Format(RuntimeGuard.ResString(2051020397), (object) key, (object) ScanState.GetWriteCount());
      }
      // Resume sends UserOperation_ResumeScan with the unnumbered key, and no counter changes.
      AnalyticsReporter.ReportActionWithExit(EventCategory.UserOperation, fileEvent, key, false);
    }
    catch
    {
    }
  }

  public static void ReportScanOption(bool enabled)
  {
    try
    {
      // The flag only selects between two fixed messages under the Scan_Option event.
      string message = enabled ? RuntimeGuard.ResString(2051026294) : RuntimeGuard.ResString(2051026335);
      AnalyticsReporter.ReportActionWithExit(EventCategory.Scan, AnalyticsEvent.Scan_Option, message, false);
    }
    catch
    {
    }
  }

  public static void FileTypeFilterCount(bool hasVideoFilter)
  {
    try
    {
      // Uses the same three disk-context entries as KeySearch, DiskDisconnectOnScan and
      // ClickLogoOnPreview, plus a fourth entry for the video filter flag.
      Dictionary<string, string> paraDict1 = new Dictionary<string, string>();
      paraDict1.Add(RuntimeGuard.ResString(2051041992), AnalyticsReporter2.GetDiskTypeName());
      paraDict1.Add(RuntimeGuard.ResString(2051020861), AnalyticsReporter2.GetPrimaryDiskType());
      paraDict1.Add(RuntimeGuard.ResString(2051020800), AnalyticsReporter2.GetPrimaryPartitionLabel());
      // A true flag maps to a filter-specific string. False shares its string with KeySearch's
      // false case.
      paraDict1.Add(RuntimeGuard.ResString(2051023494), hasVideoFilter ? RuntimeGuard.ResString(2051026252) : RuntimeGuard.ResString(2051023512));
      Dictionary<string, string> paraDict2 = paraDict1;
      // Sent through ReportCoreEventSynced, whereas the filter and search click methods below use
      // ReportCoreEvent.
      AnalyticsReporter.ReportCoreEventSynced(AnalyticsReporter2.GetScanCategory(), EventLevel.Event, 0, EventCategory.Scan, AnalyticsEvent.Scan_FileTypeFilter, paraDict2, false, false);
    }
    catch
    {
    }
  }

  public static void KeySearch(bool hasKey)
  {
    try
    {
      Dictionary<string, string> paraDict1 = new Dictionary<string, string>();
      paraDict1.Add(RuntimeGuard.ResString(2051041992), AnalyticsReporter2.GetDiskTypeName());
      paraDict1.Add(RuntimeGuard.ResString(2051020861), AnalyticsReporter2.GetPrimaryDiskType());
      paraDict1.Add(RuntimeGuard.ResString(2051020800), AnalyticsReporter2.GetPrimaryPartitionLabel());
      // Same layout as FileTypeFilterCount, with a different true string under the same fourth
      // key.
      paraDict1.Add(RuntimeGuard.ResString(2051023494), hasKey ? RuntimeGuard.ResString(2051026256) : RuntimeGuard.ResString(2051023512));
      Dictionary<string, string> paraDict2 = paraDict1;
      AnalyticsReporter.ReportCoreEventSynced(AnalyticsReporter2.GetScanCategory(), EventLevel.Event, 0, EventCategory.Scan, AnalyticsEvent.Scan_KeySearch, paraDict2, false, false);
    }
    catch
    {
    }
  }

  public static void ScanIsAlreadyExistSend()
  {
  }

  public static void ThresholdEvent(EventCategory funType, AnalyticsEvent fileEvent, string message)
  {
    try
    {
      // Deduplicates by event value alone through the shared completedItems collection, so a later
      // call with a new message for the same event is dropped.
      if (AnalyticsReporter2.completedItems.Contains(fileEvent))
        return;
      // The event is recorded before the report is sent. If reporting throws, the event still
      // counts as sent and is not retried.
      AnalyticsReporter2.completedItems.Add(fileEvent);
      AnalyticsReporter.ReportActionWithExit(funType, fileEvent, message, false);
    }
    catch
    {
    }
  }

  public static void GPUUsageEvent(EventCategory funType, AnalyticsEvent fileEvent, string message)
  {
    try
    {
      // The dedup key combines event and message. Event X with message "A" and then "B" is
      // reported twice, but a repeated "A" is skipped.
      string key = string.Format(RuntimeGuard.ResString(2051020397), (object) fileEvent, (object) message);
      if (AnalyticsReporter2.loggedMessages.Contains(key))
        return;
      AnalyticsReporter2.loggedMessages.Add(key);
      AnalyticsReporter.ReportActionWithExit(funType, fileEvent, message, false);
    }
    catch
    {
    }
  }

  public static void AddEventWithOnce(EventCategory funcType, AnalyticsEvent eventType, string message)
  {
    try
    {
      // Works like ThresholdEvent but keeps its own queuedActions collection, so the same event
      // can be reported once through each method.
      if (AnalyticsReporter2.queuedActions.Contains(eventType))
        return;
      AnalyticsReporter2.queuedActions.Add(eventType);
      AnalyticsReporter.ReportActionWithExit(funcType, eventType, message, false);
    }
    catch
    {
    }
  }

  public static void DiskDisconnectOnScan()
  {
    // Has no try/catch, so an exception from the disk getters or the reporter reaches the caller.
    // The event goes out at CoreFuncEvent level, not Event.
    Dictionary<string, string> paraDict = new Dictionary<string, string>();
    paraDict.Add(RuntimeGuard.ResString(2051041992), AnalyticsReporter2.GetDiskTypeName());
    paraDict.Add(RuntimeGuard.ResString(2051020861), AnalyticsReporter2.GetPrimaryDiskType());
    paraDict.Add(RuntimeGuard.ResString(2051020800), AnalyticsReporter2.GetPrimaryPartitionLabel());
    AnalyticsReporter.ReportCoreEventSynced(AnalyticsReporter2.GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.Scan, AnalyticsEvent.Scan_DiskDisconnect, paraDict, false, false);
  }

  public static void FilterEventOnScan()
  {
    Dictionary<string, string> paraDict = new Dictionary<string, string>();
    // The only parameter tells whether search is open, using the same two strings as the no-status
    // branch of GetExplanationText.
    paraDict.Add(RuntimeGuard.ResString(2051041992), MainViewModel.Instance.IsOpenSearch ? RuntimeGuard.ResString(2051030786) : RuntimeGuard.ResString(2051041965));
    AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.Event, 0, EventCategory.Filter, AnalyticsEvent.Filter_Click_Filter, paraDict);
  }

  public static void FilterConfirmEvent(string keyword, string option)
  {
    // The keyword and option are stored in shared static fields so that FilterResultEvent can send
    // them with the result count later.
    AnalyticsReporter2.filterKeyword = keyword;
    AnalyticsReporter2.filterOption = option;
    Dictionary<string, string> paraDict = new Dictionary<string, string>();
    paraDict.Add(RuntimeGuard.ResString(2051041992), MainViewModel.Instance.IsOpenSearch ? RuntimeGuard.ResString(2051030786) : RuntimeGuard.ResString(2051041965));
    paraDict.Add(RuntimeGuard.ResString(2051020861), AnalyticsReporter2.filterKeyword);
    paraDict.Add(RuntimeGuard.ResString(2051020800), AnalyticsReporter2.filterOption);
    // No try/catch here, so a reporting failure propagates after the fields have already been
    // updated.
    AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.Event, 0, EventCategory.Filter, AnalyticsEvent.Filter_Click_Confirm, paraDict);
  }

  public static void FilterResetEvent()
  {
    // Clearing the keyword makes any following FilterResultEvent return without reporting until
    // the next confirm.
    AnalyticsReporter2.filterKeyword = string.Empty;
    AnalyticsReporter2.filterOption = string.Empty;
    // Reset is sent with a null parameter dictionary.
    AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.Event, 0, EventCategory.Filter, AnalyticsEvent.Filter_Click_Reset, (Dictionary<string, string>) null);
  }

  public static void FilterResultEvent(int resultCount)
  {
    try
    {
      // A confirm with a null, empty or whitespace keyword never produces a result event.
      if (string.IsNullOrWhiteSpace(AnalyticsReporter2.filterKeyword))
        return;
      Dictionary<string, string> paraDict = new Dictionary<string, string>();
      paraDict.Add(RuntimeGuard.ResString(2051041992), MainViewModel.Instance.IsOpenSearch ? RuntimeGuard.ResString(2051030786) : RuntimeGuard.ResString(2051041965));
      paraDict.Add(RuntimeGuard.ResString(2051020861), AnalyticsReporter2.filterKeyword);
      paraDict.Add(RuntimeGuard.ResString(2051020800), AnalyticsReporter2.filterOption);
      // The count is formatted through a resource format string, and the scan status text goes
      // under a fifth key.
      paraDict.Add(RuntimeGuard.ResString(2051023494), string.Format(RuntimeGuard.ResString(2051039829), (object) resultCount));
      paraDict.Add(RuntimeGuard.ResString(2051023509), AnalyticsReporter2.GetScanStatusText());
      // Sent under EventCategory.Assistant, while confirm and reset use EventCategory.Filter.
      AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.Event, 0, EventCategory.Assistant, AnalyticsEvent.Filter_Click_Result, paraDict);
      // The fields are cleared only after a successful report, so each confirm yields at most one
      // result event. If the report throws, they stay set for the next call.
      AnalyticsReporter2.filterKeyword = string.Empty;
      AnalyticsReporter2.filterOption = string.Empty;
    }
    catch
    {
    }
  }

  public static void ScanBtnEventOnHome()
  {
    Dictionary<string, string> paraDict = new Dictionary<string, string>();
    // When the navigation token is ScanTask.Scan, the value depends on whether search is open. Any
    // other token gets a single fixed string.
    paraDict.Add(RuntimeGuard.ResString(2051041992), MainViewModel.Instance.NavigateToken == ScanTask.Scan ? (!MainViewModel.Instance.IsOpenSearch ? RuntimeGuard.ResString(2051041965) : RuntimeGuard.ResString(2051030786)) : RuntimeGuard.ResString(2051026214));
    // Uses OperationKind.Null rather than GetScanCategory, so this event does not carry the
    // current scan category.
    AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Assistant, AnalyticsEvent.Assistant_Click_Assistant, paraDict);
  }

  public static void ClickBackgroundOnScanningQuestion(
    App.PreviewState queDetail)
  {
    try
    {
      string stateText = string.Empty;
      // Only CanRecovery, UnablePreview and NotOpen are mapped. Other states send an empty string.
      switch (queDetail)
      {
        case App.PreviewState.CanRecovery:
          stateText = RuntimeGuard.ResString(2051026219);
          break;
        case App.PreviewState.UnablePreview:
          stateText = RuntimeGuard.ResString(2051026182);
          break;
        case App.PreviewState.NotOpen:
          stateText = RuntimeGuard.ResString(2051026201);
          break;
      }
      AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Assistant, AnalyticsEvent.Assistant_Click_Question, new Dictionary<string, string>()
      {
        {
          RuntimeGuard.ResString(2051041992),
          stateText
        }
      });
    }
    catch
    {
    }
  }

  public static void ClickOnPickSearchTags(
    string functionName,
    int sumCount,
    SytaRel.Models.TagsType tagsType)
  {
    try
    {
      string tagText = string.Empty;
      // Picture, Video and Music use the same resource ids as the matching FolderType cases below.
      // Other tag types stay empty.
      switch (tagsType)
      {
        case SytaRel.Models.TagsType.Picture:
          tagText = RuntimeGuard.ResString(2051026666);
          break;
        case SytaRel.Models.TagsType.Video:
          tagText = RuntimeGuard.ResString(2051025207);
          break;
        case SytaRel.Models.TagsType.Music:
          tagText = RuntimeGuard.ResString(2051025167);
          break;
      }
      Dictionary<string, string> paraDict = new Dictionary<string, string>();
      paraDict.Add(RuntimeGuard.ResString(2051041992), functionName);
      // The count goes through the same format resource used for numbers elsewhere in this class.
      paraDict.Add(RuntimeGuard.ResString(2051020861), string.Format(RuntimeGuard.ResString(2051039829), (object) sumCount));
      // tagText is never null here; unknown tag types leave it as the empty string.
      paraDict.Add(RuntimeGuard.ResString(2051020800), tagText ?? string.Empty);
      AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.Event, 0, EventCategory.Search, AnalyticsEvent.Search_Click_Picks, paraDict);
    }
    catch
    {
    }
  }

  public static void ClickResultTopSearchAndCloseEvent(string titleName)
  {
    try
    {
      // The title is passed through as given. A null title becomes a null dictionary value.
      AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.Event, 0, EventCategory.Result, AnalyticsEvent.Result_Click_SearchClose, new Dictionary<string, string>()
      {
        {
          RuntimeGuard.ResString(2051041992),
          titleName
        }
      });
    }
    catch
    {
    }
  }

  public static void ClickResultAndSearchEvent(
    FolderType folderType,
    bool intoSearch,
    string searchKeyWord)
  {
    try
    {
      string folderTypeText;
      // Picture, Mp4 and Mp3 share resource strings with the tag-type switches. Unlisted folder
      // types send an empty string.
      switch (folderType)
      {
        case FolderType.AllType:
          folderTypeText = RuntimeGuard.ResString(2051068655);
          break;
        case FolderType.Picture:
          folderTypeText = RuntimeGuard.ResString(2051026666);
          break;
        case FolderType.Mp4:
          folderTypeText = RuntimeGuard.ResString(2051025207);
          break;
        case FolderType.Movie:
          folderTypeText = RuntimeGuard.ResString(2051025211);
          break;
        case FolderType.Mp3:
          folderTypeText = RuntimeGuard.ResString(2051025167);
          break;
        case FolderType.OtherMedia:
          folderTypeText = RuntimeGuard.ResString(2051068658);
          break;
        case FolderType.Document:
          folderTypeText = RuntimeGuard.ResString(2051026598);
          break;
        case FolderType.Doc:
          folderTypeText = RuntimeGuard.ResString(2051068608);
          break;
        case FolderType.Xls:
          folderTypeText = RuntimeGuard.ResString(2051026636);
          break;
        case FolderType.Ppt:
          folderTypeText = RuntimeGuard.ResString(2051068618);
          break;
        case FolderType.Txt:
          folderTypeText = RuntimeGuard.ResString(2051025450);
          break;
        default:
          folderTypeText = string.Empty;
          break;
      }
      Dictionary<string, string> dictionary = new Dictionary<string, string>()
      {
        {
          RuntimeGuard.ResString(2051041992),
          folderTypeText
        },
        {
          RuntimeGuard.ResString(2051020861),
          intoSearch ? RuntimeGuard.ResString(2051068632) : RuntimeGuard.ResString(2051035846)
        },
        {
          RuntimeGuard.ResString(2051023509),
          string.IsNullOrEmpty(searchKeyWord) ? RuntimeGuard.ResString(2051019523) : searchKeyWord
        }
      };
      AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.Event, 0, EventCategory.Search, AnalyticsEvent.Search_Click_SearchResults, dictionary);
    }
    catch
    {
    }
  }

  public static void ClickEvent(AnalyticsEvent fileEvent, string name)
  {
    try
    {
      Dictionary<string, string> paraDict = new Dictionary<string, string>();
      paraDict.Add(RuntimeGuard.ResString(2051041992), name);
      // The caller's event is sent under EventCategory.ForYou with the name as its only parameter.
      AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.Event, 0, EventCategory.ForYou, fileEvent, paraDict);
    }
    catch
    {
    }
  }

  public static void ClickProEvent(
    string eventName,
    int type,
    int oldCount)
  {
    try
    {
      Dictionary<string, string> paraDict = new Dictionary<string, string>();
      paraDict.Add(RuntimeGuard.ResString(2051041992), eventName);
      // The second value only marks whether oldCount is zero. The raw oldCount is also sent under
      // the fourth key, so oldCount 3 gives the non-zero string plus "3".
      paraDict.Add(RuntimeGuard.ResString(2051020861), oldCount == 0 ? RuntimeGuard.ResString(2051024191) : RuntimeGuard.ResString(2051068585));
      paraDict.Add(RuntimeGuard.ResString(2051020800), string.Format(RuntimeGuard.ResString(2051039829), (object) type));
      paraDict.Add(RuntimeGuard.ResString(2051023494), string.Format(RuntimeGuard.ResString(2051039829), (object) oldCount));
      AnalyticsReporter.ReportCoreEvent(AnalyticsReporter2.GetScanCategory(), EventLevel.Event, 0, EventCategory.ForYou, AnalyticsEvent.ForYou_Click_Pro, paraDict);
    }
    catch
    {
    }
  }

  public static void ClickFilterBtnOnForYouRecover(
    App.SuggestionKind btType,
    DiskFile file,
    SuggestReason suggestReason)
  {
    // Declared outside the try, but it is only read inside it.
    string tagText = string.Empty;
    try
    {
      // Only the Suggest kind reports. Every other kind returns silently.
      if (btType != App.SuggestionKind.Suggest)
        return;
      // A null file throws here, and the catch drops the event.
      switch (file.TagType)
      {
        case SytaRel.Models.TagsType.Picture:
          tagText = RuntimeGuard.ResString(2051026666);
          break;
        case SytaRel.Models.TagsType.Video:
          tagText = RuntimeGuard.ResString(2051025207);
          break;
        case SytaRel.Models.TagsType.Music:
          tagText = RuntimeGuard.ResString(2051025167);
          break;
      }
      AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.ForYou, AnalyticsEvent.ForYou_Cilck_GetPro, new Dictionary<string, string>()
      {
        {
          RuntimeGuard.ResString(2051041992),
          file.FileName
        },
        {
          RuntimeGuard.ResString(2051020861),
          file.Extension
        },
        {
          RuntimeGuard.ResString(2051020800),
          SizeFormatter.FormatSize((object) file.Size, (byte) 2, SizeUnit.BYTE, true)
        },
        {
          RuntimeGuard.ResString(2051023494),
          tagText
        }
      });
    }
    catch
    {
    }
  }

  public static void ClickProBtnOnForyou(App.SuggestionKind btType)
  {
    try
    {
      if (btType != App.SuggestionKind.Suggest)
        return;
      // Sends Assistant_Click_Assistant under EventCategory.ForYouUpgrade with no parameters.
      AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.ForYouUpgrade, AnalyticsEvent.Assistant_Click_Assistant, (Dictionary<string, string>) null);
    }
    catch
    {
    }
  }

  public static void ClickRecoverOnForYouRecover(
    App.SuggestionKind btType,
    int selectedCount,
    DiskFile file,
    DiskScanResult foryouState)
  {
    try
    {
      if (btType != App.SuggestionKind.Suggest)
        return;
      string s = string.Empty;
      // The tag type and tag name come from the first entry of foryouState.GetFiles(). An empty
      // list throws here, and the event is dropped.
      switch (foryouState.GetFiles()[0].TagType)
      {
        case SytaRel.Models.TagsType.Picture:
          s = RuntimeGuard.ResString(2051026666);
          break;
        case SytaRel.Models.TagsType.Video:
          s = RuntimeGuard.ResString(2051025207);
          break;
        case SytaRel.Models.TagsType.Music:
          s = RuntimeGuard.ResString(2051025167);
          break;
      }
      AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.ForYou, AnalyticsEvent.ForYou_Click_Recover, new Dictionary<string, string>()
      {
        {
          RuntimeGuard.ResString(2051041992),
          foryouState.GetFiles()[0].TagName
        },
        {
          RuntimeGuard.ResString(2051020861),
          string.Format(RuntimeGuard.ResString(2051039829), (object) selectedCount)
        },
        {
          RuntimeGuard.ResString(2051020800),
          s ?? string.Empty
        },
        {
          RuntimeGuard.ResString(2051023494),
          string.Format(RuntimeGuard.ResString(2051039829), (object) foryouState.FileCount)
        },
        {
          RuntimeGuard.ResString(2051023509),
          SizeFormatter.FormatSize((object) foryouState.FileSize, (byte) 2, SizeUnit.BYTE, true)
        }
      });
    }
    catch
    {
    }
  }

  public static void ClickLogoOnPreview(string fileName)
  {
    // Like DiskDisconnectOnScan, this has no try/catch, and the file name is sent as given.
    Dictionary<string, string> paraDict = new Dictionary<string, string>();
    paraDict.Add(RuntimeGuard.ResString(2051041992), AnalyticsReporter2.GetDiskTypeName());
    paraDict.Add(RuntimeGuard.ResString(2051020861), AnalyticsReporter2.GetPrimaryDiskType());
    paraDict.Add(RuntimeGuard.ResString(2051020800), AnalyticsReporter2.GetPrimaryPartitionLabel());
    paraDict.Add(RuntimeGuard.ResString(2051023494), fileName);
    AnalyticsReporter.ReportCoreEventSynced(AnalyticsReporter2.GetScanCategory(), EventLevel.Event, 0, EventCategory.UserOperation, AnalyticsEvent.UserOperation_FileView, paraDict, false, false);
  }

  public static void AddGPUUsageEventWithOnce(EventCategory funcType, AnalyticsEvent eventType, string message)
  {
    // Same event-plus-message key as GPUUsageEvent, but stored in the separate onceTexts
    // collection. Without a try, the key stays recorded even when the report throws.
    string key = string.Format(RuntimeGuard.ResString(2051020397), (object) eventType, (object) message);
    if (AnalyticsReporter2.onceTexts.Contains(key))
      return;
    AnalyticsReporter2.onceTexts.Add(key);
    AnalyticsReporter.ReportActionWithExit(funcType, eventType, message, false);
  }

  public static void GetFileStatusExplanation(
    List<DiskFile> filePath,
    bool resultPageDetailsIs)
  {
    // The list and flag are stored on a context object whose Run executes on a task started by the
    // factory. This method returns immediately.
    AnalyticsReporter2.ScannedFilesContext context = new AnalyticsReporter2.ScannedFilesContext();
    context.DiskFiles = filePath;
    context.IsScanComplete = resultPageDetailsIs;
    // The returned Task is not kept, so exceptions inside Run never reach the caller.
    Task.Factory.StartNew(new Action(context.Run), TaskCreationOptions.PreferFairness);
  }

  public static void GetFileFilterExplanation(List<FileTypeFilterEx> filePath, bool isTop)
  {
    AnalyticsReporter2.FileTypeFilterContext context = new AnalyticsReporter2.FileTypeFilterContext();
    context.FileTypeFilters = filePath;
    context.IncludeAll = isTop;
    // Follows the same fire-and-forget pattern as GetFileStatusExplanation, with the filter list
    // and top flag stored on a FileTypeFilterContext.
    Task.Factory.StartNew(new Action(context.Run), TaskCreationOptions.PreferFairness);
  }
}
