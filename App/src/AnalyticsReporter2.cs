/*
 * Gathers disk, partition and scan details and sends them as analytics events through
 * AnalyticsReporter, and also keeps track of which files have been marked as processed. A
 * concurrent dictionary keyed by file Id is shared by the mark, query and clear methods. Some
 * methods hand their work to a background STA thread or to Task.Factory tasks; each gets a small
 * worker object whose fields are filled in before it starts. The reporting methods build string
 * dictionaries from DiskScanner and ScanState data and pass them to ReportCoreEvent. Most methods
 * catch exceptions and either log them through ProcessHelper.LogError or drop them, so they do not
 * throw. DiskHealthProbe turns a finished ModelInfo into the findings that ReportAIAssisted sends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using App;
using SytaRel.Helper;
using SytaRel.Models;

public static partial class AnalyticsReporter2
{
 /// <summary>
 /// Used as a set of file Ids. Only the keys matter: MarkFileProcessed always stores true, and the
 /// lookups use ContainsKey.
 /// </summary>
 private static readonly ConcurrentDictionary<int, bool> processedFileIds = new ConcurrentDictionary<int, bool>();
 private static readonly List<AnalyticsEvent> queuedActions = new List<AnalyticsEvent>();
 private static readonly List<string> onceTexts = new List<string>();
 private static readonly List<AnalyticsEvent> completedItems = new List<AnalyticsEvent>();
 /// <summary>
 /// Holds the formatted keys of disk-size reports that LogDiskSizes has already sent. A second call
 /// with the same description finds its key here and sends nothing. It is a plain List, not a
 /// concurrent collection.
 /// </summary>
 private static readonly List<string> loggedMessages = new List<string>();
 private static int pendingReports = 3;
 private static int errorCount;
 private static int repairCounter;
 private static int eventSequence;
 private static readonly Dictionary<string, string> placeholderKeys = new Dictionary<string, string> { { RuntimeGuard.GetString(2051024637), string.Empty }, { RuntimeGuard.GetString(2051024583), string.Empty }, { RuntimeGuard.GetString(2051024585), string.Empty }, { RuntimeGuard.GetString(2051024595), string.Empty }, { RuntimeGuard.GetString(2051024549), string.Empty }, { RuntimeGuard.GetString(2051024558), string.Empty }, { RuntimeGuard.GetString(2051024560), string.Empty }, { RuntimeGuard.GetString(2051024570), string.Empty }, { RuntimeGuard.GetString(2051024524), string.Empty }, { RuntimeGuard.GetString(2051024534), string.Empty }, { RuntimeGuard.GetString(2051024539), string.Empty }, { RuntimeGuard.GetString(2051024493), string.Empty }, { RuntimeGuard.GetString(2051024503), string.Empty }, { RuntimeGuard.GetString(2051024504), string.Empty }, { RuntimeGuard.GetString(2051024450), string.Empty }, { RuntimeGuard.GetString(2051024471), string.Empty }, { RuntimeGuard.GetString(2051024473), string.Empty }, { RuntimeGuard.GetString(2051024418), string.Empty }, { RuntimeGuard.GetString(2051024436), string.Empty }, { RuntimeGuard.GetString(2051024441), string.Empty }, { RuntimeGuard.GetString(2051024387), string.Empty }, { RuntimeGuard.GetString(2051024404), string.Empty }, { RuntimeGuard.GetString(2051024414), string.Empty } };
 private static string filterKeyword = string.Empty;
 private static string filterOption = string.Empty;

 /// <summary>
 /// A null file is ignored. Marking the same Id twice just overwrites the value through the
 /// indexer, so a duplicate neither throws nor adds a second entry.
 /// </summary>
 public static void MarkFileProcessed(DiskFile file)
 {
  try
  {
   if (file == null)
   {
    return;
   }
   processedFileIds[file.Id] = true;
  }
  catch (Exception ex)
  {
   var text = RuntimeGuard.GetString(2051024864);
   ProcessHelper.LogError(ex, text);
  }
 }

 /// <summary>
 /// Returns false for a null file, and also when the lookup throws, after logging the error.
 /// </summary>
 public static bool IsFileProcessed(DiskFile file)
 {
  bool result;
  try
  {
   result = (file != null && processedFileIds.ContainsKey(file.Id));
  }
  catch (Exception ex)
  {
   var text = RuntimeGuard.GetString(2051024845);
   ProcessHelper.LogError(ex, text);
   result = false;
  }
  return result;
 }

 /// <summary>
 /// A null or empty list gives false. Any stops at the first processed file, and a null entry
 /// counts as not processed because IsFileProcessed returns false for null.
 /// </summary>
 public static bool AnyFileProcessed(List<DiskFile> files)
 {
  bool result;
  try
  {
   result = (files != null && files.Count > 0 && files.Any(IsFileProcessed));
  }
  catch (Exception ex)
  {
   var text = RuntimeGuard.GetString(2051024814);
   ProcessHelper.LogError(ex, text);
   result = false;
  }
  return result;
 }

 public static void ClearProcessedFiles()
 {
  try
  {
   processedFileIds.Clear();
  }
  catch (Exception ex)
  {
   var text = RuntimeGuard.GetString(2051024797);
   ProcessHelper.LogError(ex, text);
  }
 }

 /// <summary>
 /// The flag is copied into the context before the thread starts, so Run reads a fixed value.
 /// SetApartmentState must be called before Start, otherwise the thread throws. Marking the thread
 /// as background means it does not keep the process alive when the app exits.
 /// </summary>
 public static void StartBackgroundScan(bool ignoreTimeLimit)
 {
  var context = new EnabledFlagContext();
  context.IsEnabled = ignoreTimeLimit;
  var thread = new Thread(context.Run) { IsBackground = true };
  thread.SetApartmentState(ApartmentState.STA);
  thread.Start();
 }

 /// <summary>
 /// The Partitions and Disks references are read on the calling thread and given to the worker. If
 /// the partition list is null, no task is started. Disks is not checked for null.
 /// </summary>
 public static void StartPartitionLoad(bool isCompact)
 {
  var worker = new DiskCollectionWorker();
  worker.IsCompact = isCompact;
  worker.Partitions = DiskScanner.Instance.AllPartitons;
  worker.Disks = DiskScanner.Instance.AllDisks;
  if (worker.Partitions == null)
  {
   return;
  }
  Task.Factory.StartNew(worker.BuildSummary, TaskCreationOptions.PreferFairness);
 }

 /// <summary>
 /// Sends one event with the count of external partitions that pass the cached predicate, then one
 /// drive-name event for each non-null disk in AllDisks, internal disks included. If there are no
 /// external partitions, nothing is sent at all. Exceptions are dropped without logging.
 /// </summary>
 public static void LogExternalDisks()
 {
  try
  {
   if (DiskScanner.Instance.ExternalPartitons == null || DiskScanner.Instance.ExternalPartitons.Count == 0)
   {
    return;
   }
   // The predicate delegate is created on first use and stored in DelegateCache, so later calls
   // reuse the same delegate instead of allocating a new one.
   var notLostCount = DiskScanner.Instance.ExternalPartitons.Count(DelegateCache.ExternalCountPredicate ?? (DelegateCache.ExternalCountPredicate = DelegateCache.Shared.IsNotLostForExternalCount));
   AnalyticsReporter.ReportActionWithExit(EventCategory.PC, AnalyticsEvent.PC_ExternalDriveCount, notLostCount.ToString(), false);
   foreach (var data in DiskScanner.Instance.AllDisks)
   {
    if (data != null)
    {
     AnalyticsReporter.ReportActionWithExit(EventCategory.PC, AnalyticsEvent.PC_DriveName, data.Name ?? string.Empty, false);
    }
   }
  }
  catch
  {
  }
 }

 /// <summary>
 /// The duplicate key is built from the format string, the event and the description. It is stored
 /// before the disk loop runs, so if the loop throws partway through, a later call with the same
 /// description is still skipped.
 /// </summary>
 public static void LogDiskSizes(string totalSizeDescription)
 {
  try
  {
   var empty = string.Format(RuntimeGuard.GetString(2051020397), AnalyticsEvent.PC_DiskSize, totalSizeDescription);
   if (loggedMessages.Contains(empty))
   {
    return;
   }
   loggedMessages.Add(empty);
   foreach (var disk in DiskScanner.Instance.AllDisks)
   {
    // A fresh matcher is made for each disk so that its IsOnTargetDisk predicate filters
    // partitions against that disk alone.
    var matcher = new DiskIndexMatcher();
    matcher.TargetDisk = disk;
    long sum = DiskScanner.Instance.AllPartitons.Where(matcher.IsOnTargetDisk).Sum(DelegateCache.PartitionSizeSelector ?? (DelegateCache.PartitionSizeSelector = DelegateCache.Shared.SelectPartitionSize));
    // The reported text joins four parts with the same separator: the description, the disk type
    // name, the disk total in GB, and the sum of its matched partition sizes in GB. Both sizes use
    // two decimal places.
    AnalyticsReporter.ReportActionWithExit(EventCategory.PC, AnalyticsEvent.PC_DiskSize, totalSizeDescription + RuntimeGuard.GetString(2051021783) + matcher.TargetDisk.DiskType.DiskTypeName() + RuntimeGuard.GetString(2051021783) + SizeFormatter.FormatSize(matcher.TargetDisk.TotalSize, 2, SizeUnit.GIGA, false) + RuntimeGuard.GetString(2051021783) + SizeFormatter.FormatSize(sum, 2, SizeUnit.GIGA, false), false);
   }
  }
  catch
  {
  }
 }

 /// <summary>
 /// Maps only HDD, SATA, SAS and NVMe to their own strings. Every other value, UEFI included, takes
 /// the default string.
 /// </summary>
 public static string DiskTypeName(this DiskType diskType)
 {
  var result = string.Empty;
  switch (diskType)
  {
  case DiskType.HDD:
   result = RuntimeGuard.GetString(2051024760);
   break;
  case DiskType.SATA:
   result = RuntimeGuard.GetString(2051024706);
   break;
  case DiskType.SAS:
   result = RuntimeGuard.GetString(2051024724);
   break;
  case DiskType.NVMe:
   result = RuntimeGuard.GetString(2051024734);
   break;
  default:
   result = RuntimeGuard.GetString(2051043692);
   break;
  }
  return result;
 }

 /// <summary>
 /// For an UNKNOWN scan type, and for any exception, returns the same fallback string. An exception
 /// can come from index 0 of an empty list, for example.
 /// </summary>
 public static string GetPrimaryDiskType()
 {
  string result;
  try
  {
   if (ScanState.GetPartitionType() == DiskPartitionType.UNKNOWN)
   {
    result = RuntimeGuard.GetString(2051019523);
   }
   else if (ScanState.GetPartitionType() == DiskPartitionType.LostFoundPartition)
   {
    // Groups internal disks by type. For example, one HDD and one NVMe make two groups, so the
    // count is over one and the fixed mixed label is returned. Two NVMe disks make one group, and
    // the name comes from AllDisks[0], which is the first disk in the list whether internal or
    // not.
    result = DiskScanner.Instance.AllDisks
      .Where(DelegateCache.InternalDiskPredicate ?? (DelegateCache.InternalDiskPredicate = DelegateCache.Shared.IsInternalDisk))
      .GroupBy(DelegateCache.DiskTypeSelector ?? (DelegateCache.DiskTypeSelector = DelegateCache.Shared.SelectDiskType))
      .Select(DelegateCache.DiskTypeGroupSelector ?? (DelegateCache.DiskTypeGroupSelector = DelegateCache.Shared.SelectDiskTypeKey))
      .Count() > 1 ? RuntimeGuard.GetString(2051024672) : DiskTypeName(DiskScanner.Instance.AllDisks[0].DiskType);
   }
   else
   {
    // Takes the type of the first scanned partition. An empty or null list throws, and the catch
    // below returns the fallback.
    result = DiskTypeName(ScanState.GetPartitions()[0].DiskType);
   }
  }
  catch
  {
   return RuntimeGuard.GetString(2051019523);
  }
  return result;
 }

 public static string GetPrimaryPartitionLabel()
 {
  string result;
  try
  {
   if (ScanState.GetPartitionType() == DiskPartitionType.UNKNOWN)
   {
    result = RuntimeGuard.GetString(2051019523);
   }
   else
   {
    // GetPartitionTypeName does not check for null. A null first partition, or an empty list, ends
    // in the catch block and returns the fallback.
    result = GetPartitionTypeName(ScanState.GetPartitions()[0]);
   }
  }
  catch
  {
   return RuntimeGuard.GetString(2051019523);
  }
  return result;
 }

 /// <summary>
 /// The null check comes first, then the lost-partition check. Only a partition that is neither
 /// returns its own PartitionFileType, which may itself be null.
 /// </summary>
 public static string GetPartitionFileType(DiskPartition partition)
 {
  if (partition == null)
  {
   return RuntimeGuard.GetString(2051024694);
  }
  if (partition.IsLostPartition)
  {
   return RuntimeGuard.GetString(2051024645);
  }
  return partition.PartitionFileType;
 }

 /// <summary>
 /// The partition must not be null, because ScanPartitionType is read without a check. NTFS and
 /// NTFS_BAK share one label, while HFS and HFS_BAK each have their own. SystemPartition is the
 /// only case that also looks at IsExternal.
 /// </summary>
 public static string GetPartitionTypeName(DiskPartition partition)
 {
  var result = string.Empty;
  switch (partition.ScanPartitionType)
  {
  case DiskPartitionType.EXFAT:
   result = RuntimeGuard.GetString(2051024657);
   break;
  case DiskPartitionType.HFS:
   result = RuntimeGuard.GetString(2051024102);
   break;
  case DiskPartitionType.NTFS:
  case DiskPartitionType.NTFS_BAK:
   result = RuntimeGuard.GetString(2051024106);
   break;
  case DiskPartitionType.LostPartition:
   result = RuntimeGuard.GetString(2051024123);
   break;
  case DiskPartitionType.CDVD:
   result = RuntimeGuard.GetString(2051024082);
   break;
  case DiskPartitionType.FAT:
   result = RuntimeGuard.GetString(2051024055);
   break;
  case DiskPartitionType.HFS_BAK:
   result = RuntimeGuard.GetString(2051024011);
   break;
  case DiskPartitionType.ReFS:
   result = RuntimeGuard.GetString(2051017297);
   break;
  case DiskPartitionType.SystemPartition:
   result = (partition.IsExternal ? RuntimeGuard.GetString(2051023940) : RuntimeGuard.GetString(2051023977));
   break;
  case DiskPartitionType.GPTReserved:
   result = RuntimeGuard.GetString(2051023964);
   break;
  case DiskPartitionType.LostFoundPartition:
   result = RuntimeGuard.GetString(2051023907);
   break;
  case DiskPartitionType.UNKNOWN:
  case DiskPartitionType.LFS:
  case DiskPartitionType.XFS:
  case DiskPartitionType.FSOther:
  case DiskPartitionType.UnFormat:
  default:
   result = RuntimeGuard.GetString(2051023922);
   break;
  }
  return result;
 }

 /// <summary>
 /// Runs the worker as a fire-and-forget task. The caller does not wait for it and does not see its
 /// exceptions.
 /// </summary>
 public static void ReportDataScan(bool isPending)
 {
  var worker = new DataScanWorker();
  worker.IsPending = isPending;
  Task.Factory.StartNew(worker.Run);
 }

 /// <summary>
 /// Sends one event per disk, with the text made of the type name, the separator and the total size
 /// in GB. IsExternal decides whether the external-size event or the hard-disk-size event is used.
 /// A null AllDisks list sends nothing.
 /// </summary>
 private static void LogHardDiskSizes()
 {
  if (DiskScanner.Instance.AllDisks == null)
  {
   return;
  }
  foreach (var diskPartition in DiskScanner.Instance.AllDisks)
  {
   string description = diskPartition.DiskType.DiskTypeName() + RuntimeGuard.GetString(2051021783) + SizeFormatter.FormatSize(diskPartition.TotalSize, 2, SizeUnit.GIGA, false);
   if (diskPartition.IsExternal)
   {
    AnalyticsReporter.ReportActionWithExit(EventCategory.PC, AnalyticsEvent.PC_PartitionExternalSize, description, false);
   }
   else
   {
    AnalyticsReporter.ReportActionWithExit(EventCategory.PC, AnalyticsEvent.PC_HardDiskSize, description, false);
   }
  }
 }

 /// <summary>
 /// Reads disks through a WMI query. ReturnImmediately and the five-second timeout limit how long
 /// the enumeration waits. Any failure, whether in the scope, the query or a conversion, is dropped
 /// without logging.
 /// </summary>
 private static void LogWmiDiskSizes()
 {
  try
  {
   var scope = new ManagementScope(RuntimeGuard.GetString(2051023879));
   var query = new ObjectQuery(RuntimeGuard.GetString(2051024366));
   var options = new EnumerationOptions
   {
    ReturnImmediately = true,
    Timeout = TimeSpan.FromSeconds(5.0)
   };
   using (var managementObjectSearcher = new ManagementObjectSearcher(scope, query, options))
   {
    foreach (ManagementObject managementObject in managementObjectSearcher.Get())
    {
     string description = string.Empty;
     // Convert.ToUInt64 turns a null property value into 0, so a missing size is reported as zero.
     var size = Convert.ToUInt64(managementObject[RuntimeGuard.GetString(2051024340)]);
     // Codes 3, 4 and 5 reuse the strings that DiskTypeName gives for HDD, SATA and SAS. Code 1
     // and any code not listed share the same label.
     switch (Convert.ToInt16(managementObject[RuntimeGuard.GetString(2051034457)]))
     {
     case 1:
      description = RuntimeGuard.GetString(2051024345);
      break;
     case 3:
      description = RuntimeGuard.GetString(2051024760);
      break;
     case 4:
      description = RuntimeGuard.GetString(2051024706);
      break;
     case 5:
      description = RuntimeGuard.GetString(2051024724);
      break;
     default:
      description = RuntimeGuard.GetString(2051024345);
      break;
     }
     description = description + RuntimeGuard.GetString(2051021783) + SizeFormatter.FormatSize(size, 2, SizeUnit.GIGA, false);
     var typeCode = Convert.ToUInt16(managementObject[RuntimeGuard.GetString(2051024299)]);
     // Only type code 7 is reported as external. Every other code goes to the hard-disk-size
     // event.
     if (typeCode == 7)
     {
      AnalyticsReporter.ReportActionWithExit(EventCategory.PC, AnalyticsEvent.PC_PartitionExternalSize, description, false);
     }
     else
     {
      AnalyticsReporter.ReportActionWithExit(EventCategory.PC, AnalyticsEvent.PC_HardDiskSize, description, false);
     }
    }
   }
  }
  catch
  {
  }
 }

 /// <summary>
 /// Returns an empty string when anything throws, for example when filePaths is null.
 /// </summary>
 public static string BuildTopExtensions(List<string> filePaths, int limitCount, string fileExtensionSplit)
 {
  var joiner = new ExtensionJoiner();
  joiner.LabelText = fileExtensionSplit;
  string result;
  try
  {
   var dictionary = new Dictionary<string, int>();
   // Paths with a blank extension are skipped. Extensions are lower-cased, so ".JPG" and ".jpg"
   // are counted under one key.
   foreach (var extension in from path in filePaths
    select PathHelper.GetExtension(path)
    into ext
    where !string.IsNullOrWhiteSpace(ext)
    select ext.ToLower())
   {
    if (!dictionary.ContainsKey(extension))
    {
     dictionary.Add(extension, 1);
    }
    else
    {
     dictionary[extension] = dictionary[extension] + 1;
    }
   }
   var counts = (from entry in dictionary
    select new FileExtensionCount(entry.Key)
    {
     FileCount = entry.Value
    }).ToList();
   // Sorts with FileExtensionCount's own comparison. The code then keeps the last limitCount
   // entries of that order and reverses them. For example, with a limit of 2, the sorted list
   // [a,b,c] has an excess of 1, which leaves [b,c] and then [c,b]. A limit of zero or less skips
   // every entry, so the result is an empty string.
   counts.Sort();
   var excess = counts.Count - limitCount;
   if (excess > 0)
   {
    counts = counts.Skip(excess).ToList();
   }
   counts.Reverse();
   var text = counts.Aggregate(string.Empty, new Func<string, FileExtensionCount, string>(joiner.Join));
   // When the joined text ends with the separator, only its final single character is removed.
   if (text.EndsWith(joiner.LabelText))
   {
    text = text.Substring(0, text.Length - 1);
   }
   result = text;
  }
  catch
  {
   result = string.Empty;
  }
  return result;
 }

 /// <summary>
 /// Wraps one partition in an array so it goes through the same path as ReportPartitions. A null
 /// partition sends nothing.
 /// </summary>
 public static void ReportPartition(DiskPartition partition, bool isSystemScanOperation)
 {
  try
  {
   if (partition == null)
   {
    return;
   }
   ReportPartitions(new DiskPartition[]
   {
    partition
   }, isSystemScanOperation);
  }
  catch (Exception ex)
  {
   var text = RuntimeGuard.GetString(2051024313);
   ProcessHelper.LogError(ex, text);
  }
 }

 public static void ReportPartitions(IEnumerable<DiskPartition> ps, bool isSystemScanOperation)
 {
  try
  {
   // Null entries are filtered out. A null sequence, or one with only nulls, returns early and no
   // event is sent.
   var list = ps?.Where(DelegateCache.NonNullPartitionPredicate ?? (DelegateCache.NonNullPartitionPredicate = DelegateCache.Shared.IsNotNull)).ToList();
   if (list == null || list.Count == 0)
   {
    return;
   }
   // Only the first partition supplies the file type, the disk type and the location, while the
   // whole list goes to BuildPartitionWarning.
   var diskPartition = list[0];
   var key = RuntimeGuard.GetString(2051041992);
   string value;
   if (isSystemScanOperation)
   {
    value = RuntimeGuard.GetString(2051024239);
   }
   else
   {
    value = RuntimeGuard.GetString(2051024285);
   }
   var dictionary = new Dictionary<string, string>
   {
    {
     key,
     value
    },
    {
     RuntimeGuard.GetString(2051020861),
     DescribePartitionFileType(diskPartition)
    },
    {
     RuntimeGuard.GetString(2051020800),
     DescribeDiskType(diskPartition)
    },
    {
     RuntimeGuard.GetString(2051023494),
     diskPartition.IsExternal ? RuntimeGuard.GetString(2051024106) : RuntimeGuard.GetString(2051024249)
    },
    {
     RuntimeGuard.GetString(2051023509),
     BuildPartitionWarning(list)
    }
   };
   AnalyticsReporter.ReportCoreEvent(GetPartitionScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.DataScan, AnalyticsEvent.DataScan_Click_DataScan, dictionary);
  }
  catch (Exception ex)
  {
   ProcessHelper.LogError(ex, RuntimeGuard.GetString(2051024313));
  }
 }

 /// <summary>
 /// Each null argument is replaced with the shared fallback string. The last entry always holds the
 /// fallback.
 /// </summary>
 public static void ReportDiskSummary(string partitionFileType, string diskType, string diskLocation)
 {
  try
  {
   var dictionary = new Dictionary<string, string>
   {
    {
     RuntimeGuard.GetString(2051041992),
     RuntimeGuard.GetString(2051024285)
    },
    {
     RuntimeGuard.GetString(2051020861),
     partitionFileType ?? RuntimeGuard.GetString(2051019523)
    },
    {
     RuntimeGuard.GetString(2051020800),
     diskType ?? RuntimeGuard.GetString(2051019523)
    },
    {
     RuntimeGuard.GetString(2051023494),
     diskLocation ?? RuntimeGuard.GetString(2051019523)
    },
    {
     RuntimeGuard.GetString(2051023509),
     RuntimeGuard.GetString(2051019523)
    }
   };
   AnalyticsReporter.ReportCoreEvent(GetPartitionScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.GlobalOp, AnalyticsEvent.GlobalOp_ScanTarget, dictionary);
  }
  catch (Exception ex)
  {
   var text = RuntimeGuard.GetString(2051024313);
   ProcessHelper.LogError(ex, text);
  }
 }

 /// <summary>
 /// Passes the fallback string for all three arguments, so the summary event carries that value in
 /// every field.
 /// </summary>
 public static void ReportSystemInfo()
 {
  try
  {
   var partitionFileType = RuntimeGuard.GetString(2051019523);
   var diskType = RuntimeGuard.GetString(2051019523);
   var diskLocation = RuntimeGuard.GetString(2051019523);
   ReportDiskSummary(partitionFileType, diskType, diskLocation);
  }
  catch (Exception ex)
  {
   var text = RuntimeGuard.GetString(2051024206);
   ProcessHelper.LogError(ex, text);
  }
 }

 /// <summary>
 /// A null partition sends nothing. The three base entries and the location entry are always added.
 /// The result, status and findings entries are added only when the event is not the smart-card
 /// click.
 /// </summary>
 public static void ReportAIAssisted(AnalyticsEvent reportEvent, DiskPartition partition, ModelInfo soFinishedInfo)
 {
  try
  {
   if (partition == null)
   {
    return;
   }
   var dictionary = new Dictionary<string, string>
   {
    {
     RuntimeGuard.GetString(2051041992),
     DescribePartitionStatus(partition)
    },
    {
     RuntimeGuard.GetString(2051020861),
     DescribePartitionFileType(partition)
    },
    {
     RuntimeGuard.GetString(2051023509),
     DescribeDiskType(partition)
    }
   };
   // UEFI is checked before IsExternal, so a UEFI disk gets its own label even when it is
   // external.
   dictionary.Add(RuntimeGuard.GetString(2051023471), (partition.DiskType == DiskType.UEFI ? RuntimeGuard.GetString(2051041784) : partition.IsExternal ? RuntimeGuard.GetString(2051024106) : RuntimeGuard.GetString(2051024249)));
   if (reportEvent != AnalyticsEvent.AIAssisted_Click_SmartCard)
   {
    // A run counts as succeeded only when the info is present and its status is Success or
    // Partial. For example, a Partial status leads to the success texts and to findings built from
    // the model's items.
    var succeeded = soFinishedInfo != null && (soFinishedInfo.Status == OperationResult.Success || soFinishedInfo.Status == OperationResult.Partial);
    var resultKey = RuntimeGuard.GetString(2051020800);
    string resultText;
    if (succeeded)
    {
     resultText = RuntimeGuard.GetString(2051024191);
    }
    else
    {
     resultText = RuntimeGuard.GetString(2051024168);
    }
    dictionary.Add(resultKey, resultText);
    var statusKey = RuntimeGuard.GetString(2051023494);
    string statusText;
    if (!succeeded)
    {
     if (soFinishedInfo != null)
     {
      var status = soFinishedInfo.Status;
      statusText = status.ToString();
     }
     else
     {
      statusText = null;
     }
     // statusText is null only when soFinishedInfo is null, because the enum's ToString gives the
     // value's name. In that case the failure text is used.
     if (statusText == null)
     {
      statusText = RuntimeGuard.GetString(2051024168);
     }
    }
    else
    {
     statusText = RuntimeGuard.GetString(2051024142);
    }
    dictionary.Add(statusKey, statusText);
    var findingsKey = RuntimeGuard.GetString(2051023367);
    string findingsText;
    if (!succeeded)
    {
     findingsText = string.Empty;
    }
    else
    {
     var separator = RuntimeGuard.GetString(2051023308);
     // This runs only on success, so soFinishedInfo is not null here. The pair texts are joined
     // with the separator in the order GetFindings returns them.
     var list = DiskHealthProbe.GetFindings(soFinishedInfo);
     findingsText = string.Join(separator, list.Select(DelegateCache.FileItemKeySelector ?? (DelegateCache.FileItemKeySelector = DelegateCache.Shared.SelectPairText)));
    }
    dictionary.Add(findingsKey, findingsText);
   }
   AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.AIAssisted, reportEvent, dictionary);
  }
  catch (Exception ex)
  {
   ProcessHelper.LogError(ex, RuntimeGuard.GetString(2051024156));
  }
 }

 public static void ReportStatus(FileSelectionViewModel systemInfos, bool isShowError)
 {
  try
  {
   if (systemInfos == null)
   {
    return;
   }
   // If BuildDiskStatistics returns null, no event is sent. Otherwise one entry is added to record
   // whether an error is shown.
   var dictionary = BuildDiskStatistics(systemInfos, false);
   if (dictionary == null)
   {
    return;
   }
   dictionary.Add(RuntimeGuard.GetString(2051023370), isShowError ? RuntimeGuard.GetString(2051025615) : RuntimeGuard.GetString(2051025662));
   AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.Event, 0, EventCategory.StatusBar, AnalyticsEvent.StatusBar_Show_Status, dictionary);
  }
  catch (Exception ex)
  {
   var text = RuntimeGuard.GetString(2051025627);
   ProcessHelper.LogError(ex, text);
  }
 }
}

/// <summary>
/// Turns the items of a finished AI model run into code/text findings for the report.
/// </summary>
internal static class DiskHealthProbe
{
 /// <summary>
 /// The info must not be null. The pairs follow the order of Items(), with the code taken from
 /// GetLevel and the text from the item's Name. No items gives an empty list.
 /// </summary>
 public static List<CodeTextPair> GetFindings(ModelInfo info)
 {
  var list = new List<CodeTextPair>();
  foreach (var item in info.Items())
  {
   var pair = new CodeTextPair();
   pair.SetCode(item.GetLevel());
   pair.SetText(item.Name);
   list.Add(pair);
  }
  return list;
 }
}
