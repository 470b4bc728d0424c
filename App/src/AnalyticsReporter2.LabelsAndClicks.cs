/*
 * Turns the current scan context into short text labels and sends click, purchase, upgrade, disk
 * and mode events through AnalyticsReporter. The Get…Text methods read shared state from
 * ScanState, DiskScanner and NasScanClient on each call, so their result depends on what that
 * state holds at that moment. Each one catches any exception and returns a fallback label instead
 * of throwing. The Report… methods build a dictionary of string fields, mostly keyed by the same
 * few RuntimeGuard lookups, and pass it with an event id to ReportCoreEvent. They swallow
 * exceptions, so a failed report never reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using App;
using SytaRel.Helper;
using SytaRel.Models;

public static partial class AnalyticsReporter2
{
    /// <summary>
    /// Named casts of the numeric partition kinds that the methods below compare against. The
    /// comparisons and the switch cases use these names instead of raw numbers.
    /// </summary>
    private const DiskPartitionType PartitionTypeNone = (DiskPartitionType)0;
    private const DiskPartitionType PartitionTypeLocation = (DiskPartitionType)11;
    private const DiskPartitionType PartitionTypeMultiple = (DiskPartitionType)12;
    private const DiskPartitionType PartitionTypeWholeDisk = (DiskPartitionType)14;
    private const DiskPartitionType PartitionTypeDiskScan = (DiskPartitionType)15;
    private const DiskPartitionType PartitionTypeVirtual = (DiskPartitionType)16;
    private const DiskPartitionType PartitionTypeNas = (DiskPartitionType)18;
    private const DiskPartitionType PartitionTypeTool = (DiskPartitionType)21;

    /// <summary>
    /// Named casts of the numeric disk kinds. They are used as case labels in GetDiskTypeText,
    /// which is allowed because they are compile-time constants.
    /// </summary>
    private const DiskType DiskTypeHdd = (DiskType)0;
    private const DiskType DiskTypeSsd = (DiskType)1;
    private const DiskType DiskTypeUsb = (DiskType)2;
    private const DiskType DiskTypeSdCard = (DiskType)3;
    private const DiskType DiskTypeVirtual = (DiskType)10;

    /// <summary>
    /// Builds the file-system label. None, Virtual and Tool return the general fallback string.
    /// Location, WholeDisk and DiskScan return a separate fixed string. Every other kind uses the
    /// enum name of ScanState.GetFileSystem().
    /// </summary>
    public static string GetFileSystemName()
    {
        try
        {
            // GetPartitionType() is called again for each comparison, so all comparisons read the
            // current state rather than one saved value.
            if (ScanState.GetPartitionType() == PartitionTypeNone || ScanState.GetPartitionType() == PartitionTypeVirtual || ScanState.GetPartitionType() == PartitionTypeTool)
            {
                return RuntimeGuard.GetString(2051019523);
            }
            if (ScanState.GetPartitionType() == PartitionTypeLocation || ScanState.GetPartitionType() == PartitionTypeWholeDisk || ScanState.GetPartitionType() == PartitionTypeDiskScan)
            {
                return RuntimeGuard.GetString(2051025450);
            }
            FileSystemType fileSystem = ScanState.GetFileSystem();
            // Takes the enum's name and removes every occurrence of one looked-up substring, so
            // the label is the name without that part.
            return fileSystem.ToString().Replace(RuntimeGuard.GetString(2051026708), string.Empty);
        }
        catch
        {
        }
        // Reached only when an exception was thrown and swallowed above, for example by the
        // ScanState getters. It returns the same fallback as the None/Virtual/Tool case.
        return RuntimeGuard.GetString(2051019523);
    }

    /// <summary>
    /// Labels the scan target as NAS, external or internal. Only the first entry of GetPartitions()
    /// decides between external and internal.
    /// </summary>
    public static string GetPartitionKindText()
    {
        try
        {
            if (ScanState.GetPartitionType() == PartitionTypeNone || ScanState.GetPartitionType() == PartitionTypeVirtual || ScanState.GetPartitionType() == PartitionTypeTool)
            {
                return RuntimeGuard.GetString(2051019523);
            }
            if (ScanState.GetPartitionType() == PartitionTypeNas)
            {
                return RuntimeGuard.GetString(2051041784);
            }
            // If GetPartitions() is empty, indexing [0] throws, and the catch turns this into the
            // fallback string below.
            return ScanState.GetPartitions()[0].IsExternal ? RuntimeGuard.GetString(2051024106) : RuntimeGuard.GetString(2051024249);
        }
        catch
        {
        }
        return RuntimeGuard.GetString(2051019523);
    }

    /// <summary>
    /// Maps the first partition's DiskType to a label. Unlike GetFileSystemName, only Location is
    /// special-cased here, so WholeDisk and DiskScan targets still read DiskType from
    /// GetPartitions()[0].
    /// </summary>
    public static string GetDiskTypeText()
    {
        try
        {
            if (ScanState.GetPartitionType() == PartitionTypeNone || ScanState.GetPartitionType() == PartitionTypeVirtual || ScanState.GetPartitionType() == PartitionTypeTool)
            {
                return RuntimeGuard.GetString(2051019523);
            }
            if (ScanState.GetPartitionType() == PartitionTypeLocation)
            {
                // Location uses the same string as the default branch of the switch below, so a
                // location scan and an unknown disk type report the same text.
                return RuntimeGuard.GetString(2051025450);
            }
            string text;
            switch (ScanState.GetPartitions()[0].DiskType)
            {
                case DiskTypeHdd:
                    text = RuntimeGuard.GetString(2051025905);
                    break;
                case DiskTypeSsd:
                    text = RuntimeGuard.GetString(2051025903);
                    break;
                case DiskTypeUsb:
                    text = RuntimeGuard.GetString(2051026150);
                    break;
                case DiskTypeSdCard:
                    text = RuntimeGuard.GetString(2051025893);
                    break;
                case DiskTypeVirtual:
                    text = RuntimeGuard.GetString(2051025915);
                    break;
                // Any DiskType value outside the five named constants, for example a cast of 5,
                // falls here.
                default:
                    text = RuntimeGuard.GetString(2051025450);
                    break;
            }
            return text;
        }
        catch
        {
            // An empty partition list or a failing ScanState call ends here with the general
            // fallback string.
            return RuntimeGuard.GetString(2051019523);
        }
    }

    /// <summary>
    /// Reports whether the first partition is a lost partition. Here None and the exception path
    /// return the 2051025450 string rather than the fallback used by the other getters. Virtual and
    /// Tool are not special-cased.
    /// </summary>
    public static string GetLostPartitionText()
    {
        try
        {
            if (ScanState.GetPartitionType() == PartitionTypeNone)
            {
                return RuntimeGuard.GetString(2051025450);
            }
            if (ScanState.GetPartitionType() == PartitionTypeLocation)
            {
                // Location gives the same text as a partition whose IsLostPartition is false.
                return RuntimeGuard.GetString(2051026152);
            }
            return ScanState.GetPartitions()[0].IsLostPartition ? RuntimeGuard.GetString(2051026169) : RuntimeGuard.GetString(2051026152);
        }
        catch
        {
        }
        return RuntimeGuard.GetString(2051025450);
    }

    /// <summary>
    /// Picks the merge-scan label. The order of checks decides the result: invalid or cancelled
    /// state comes first, then deep scan, then the Multiple kind, then DiskScanner's
    /// multi-partition and combine tests, and finally merge support.
    /// </summary>
    public static string GetMergeScanText()
    {
        try
        {
            if (ScanState.GetPartitionType() == PartitionTypeNone || ScanState.GetPartitionType() == PartitionTypeVirtual || ScanState.GetPartitionType() == PartitionTypeTool || ScanState.GetIsCancelled())
            {
                return RuntimeGuard.GetString(2051019523);
            }
            // A deep scan returns its own label even when merge scan is supported. For example,
            // GetIsDeepScan() true with IsSupportMergeScan true still returns 2051026782.
            if (ScanState.GetIsDeepScan())
            {
                return RuntimeGuard.GetString(2051026782);
            }
            // The Multiple kind skips NeedsMultiPartitionScan and CanUseCombineScan. Its answer
            // depends only on IsSupportMergeScan.
            if (ScanState.GetPartitionType() == PartitionTypeMultiple)
            {
                return DiskScanner.Instance.IsSupportMergeScan ? RuntimeGuard.GetString(2051026135) : RuntimeGuard.GetString(2051026114);
            }
            // The multi-partition test runs before the combine test, so when both hold, the
            // 2051026114 string wins over 2051026084.
            if (DiskScanner.Instance.NeedsMultiPartitionScan())
            {
                return RuntimeGuard.GetString(2051026114);
            }
            if (DiskScanner.Instance.CanUseCombineScan())
            {
                return RuntimeGuard.GetString(2051026084);
            }
            return DiskScanner.Instance.IsSupportMergeScan ? RuntimeGuard.GetString(2051026135) : RuntimeGuard.GetString(2051026114);
        }
        catch
        {
            return RuntimeGuard.GetString(2051019523);
        }
    }

    /// <summary>
    /// Describes the scan progress. Cancellation is checked before the NAS branch, so a cancelled
    /// NAS scan reports the cancelled text. NAS progress comes from NasScanClient, and every other
    /// kind uses DiskScanner.
    /// </summary>
    public static string GetScanStatusText()
    {
        try
        {
            if (ScanState.GetPartitionType() == PartitionTypeNone)
            {
                return RuntimeGuard.GetString(2051019523);
            }
            if (ScanState.GetIsCancelled())
            {
                return RuntimeGuard.GetString(2051026090);
            }
            if (ScanState.GetPartitionType() == PartitionTypeNas)
            {
                // Idle or paused on the NAS client returns the same string as an active
                // DiskScanner scan below.
                if (NasScanClient.GetInstance().IsIdleOrPaused())
                {
                    return RuntimeGuard.GetString(2051026105);
                }
                // A ScanStatus of Stop gets one label, and every other TaskState value gets the
                // other one.
                return NasScanClient.GetInstance().ScanStatus == TaskState.Stop ? RuntimeGuard.GetString(2051025337) : RuntimeGuard.GetString(2051041712);
            }
            if (DiskScanner.Instance.IsScaning)
            {
                return RuntimeGuard.GetString(2051026105);
            }
            return DiskScanner.Instance.ScanStatus == TaskState.Stop ? RuntimeGuard.GetString(2051025337) : RuntimeGuard.GetString(2051041712);
        }
        catch
        {
            return RuntimeGuard.GetString(2051019523);
        }
    }

    /// <summary>
    /// Labels the current list layout. The Tool check sits outside the try, so an exception from
    /// GetPartitionType() here reaches the caller.
    /// </summary>
    public static string GetListTypeText()
    {
        if (ScanState.GetPartitionType() == PartitionTypeTool)
        {
            return RuntimeGuard.GetString(2051019523);
        }
        // Starts empty, so a ListLayout value other than the three cases returns an empty string
        // rather than the fallback.
        string text = string.Empty;
        try
        {
            switch (ScanState.ListType)
            {
                case ListLayout.List:
                    text = RuntimeGuard.GetString(2051025241);
                    break;
                case ListLayout.ListDetail:
                    text = RuntimeGuard.GetString(2051030225);
                    break;
                case ListLayout.Thumb:
                    text = RuntimeGuard.GetString(2051025186);
                    break;
            }
            return text;
        }
        catch
        {
            return RuntimeGuard.GetString(2051019523);
        }
    }

    /// <summary>
    /// Without an entitlement, sends an AllPurchase show event with the category, the placement and
    /// a fixed third field. With one, it instead runs handler.ShowBuyPrompt on a background task
    /// and sends no event from here.
    /// </summary>
    public static void ReportBuyShow(PromoCategory category, PromoPlacement placement)
    {
        AllPurchaseShowHandler handler = new AllPurchaseShowHandler();
        handler.Licensed = category;
        handler.Quota = placement;
        // The handler always receives the category and placement, but only the else branch hands
        // it to a task. In the report branch it is used only for the two ToString() values.
        if (!PurchaseFlow.HasEntitlement())
        {
            try
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add(RuntimeGuard.GetString(2051041992), handler.Licensed.ToString());
                data.Add(RuntimeGuard.GetString(2051020861), handler.Quota.ToString());
                data.Add(RuntimeGuard.GetString(2051020800), RuntimeGuard.GetString(2051030458));
                AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.AllPurchase, AnalyticsEvent.AllPurchase_Show_Buy, data);
            }
            catch
            {
            }
        }
        else
        {
            // StartNew does not wait, so the method returns before ShowBuyPrompt runs. Exceptions
            // inside that task are not caught by this method.
            Task.Factory.StartNew(new Action(handler.ShowBuyPrompt), TaskCreationOptions.PreferFairness);
        }
    }

    /// <summary>
    /// Same flow as ReportBuyShow, but it reports the Click_Buy event or starts
    /// handler.HandleBuyClick.
    /// </summary>
    public static void ReportBuyClick(PromoCategory category, PromoPlacement placement)
    {
        AllPurchaseClickHandler handler = new AllPurchaseClickHandler();
        handler.Licensed = category;
        handler.Quota = placement;
        if (!PurchaseFlow.HasEntitlement())
        {
            try
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add(RuntimeGuard.GetString(2051041992), handler.Licensed.ToString());
                data.Add(RuntimeGuard.GetString(2051020861), handler.Quota.ToString());
                data.Add(RuntimeGuard.GetString(2051020800), RuntimeGuard.GetString(2051030458));
                AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.CoreFuncEvent, 0, EventCategory.AllPurchase, AnalyticsEvent.AllPurchase_Click_Buy, data);
            }
            catch
            {
            }
        }
        else
        {
            Task.Factory.StartNew(new Action(handler.HandleBuyClick), TaskCreationOptions.PreferFairness);
        }
    }

    /// <summary>
    /// Sends an exit-click event with the caller's source and a running sequence number.
    /// </summary>
    public static void ReportExitClick(string source)
    {
        try
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add(RuntimeGuard.GetString(2051041992), source);
            // The shared eventSequence counter is pre-incremented, so the first call sends 1. The
            // counter advances even if ReportCoreEvent then throws.
            int sequence = ++eventSequence;
            data.Add(RuntimeGuard.GetString(2051025237), sequence.ToString());
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Exit, AnalyticsEvent.Exit_ClickExit, data);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Maps the clicked SourceKind to a Function event and sends it with no data.
    /// </summary>
    public static void ReportFunctionClick(SourceKind source)
    {
        try
        {
            // Initialised to the drive event, so any SourceKind not listed in the switch is
            // reported as Function_ClickDrive.
            AnalyticsEvent functionEvent = AnalyticsEvent.Function_ClickDrive;
            switch (source)
            {
                case SourceKind.HardDrive:
                    functionEvent = AnalyticsEvent.Function_ClickDrive;
                    break;
                case SourceKind.SDCard:
                    functionEvent = AnalyticsEvent.Function_ClickSD;
                    break;
                case SourceKind.EnhancedVideo:
                    functionEvent = AnalyticsEvent.Function_ClickEnhanced;
                    break;
                case SourceKind.Cloud:
                    functionEvent = AnalyticsEvent.Function_CloudDrive;
                    break;
                case SourceKind.CrashedPC:
                    functionEvent = AnalyticsEvent.Function_ClickCrashed;
                    break;
                case SourceKind.FileRepair:
                    functionEvent = AnalyticsEvent.Function_ClickFileRepair;
                    break;
                case SourceKind.ToolBox:
                    functionEvent = AnalyticsEvent.Function_ClickDiscover;
                    break;
                case SourceKind.NAS:
                    functionEvent = AnalyticsEvent.Function_ClickNAS;
                    break;
            }
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Function, functionEvent, null);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Sends a Feature_Switch event whose single field is one of two strings chosen by enabled. It
    /// sends nothing when shouldReport is false.
    /// </summary>
    public static void ReportFeatureEvent(bool shouldReport, bool enabled)
    {
        if (!shouldReport)
        {
            return;
        }
        try
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add(RuntimeGuard.GetString(2051041992), enabled ? RuntimeGuard.GetString(2051026066) : RuntimeGuard.GetString(2051026062));
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Feature, AnalyticsEvent.Feature_Switch, data);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Maps the three states of accepted to Upgrade_ClickYes (true), Upgrade_ClickNo (false) or
    /// Upgrade_ClickNone (null).
    /// </summary>
    public static void ReportUpgradeClick(bool? accepted)
    {
        try
        {
            AnalyticsEvent upgradeEvent;
            if (accepted.HasValue)
            {
                upgradeEvent = accepted.Value ? AnalyticsEvent.Upgrade_ClickYes : AnalyticsEvent.Upgrade_ClickNo;
            }
            else
            {
                upgradeEvent = AnalyticsEvent.Upgrade_ClickNone;
            }
            AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.Event, 0, EventCategory.UpgradeClick, upgradeEvent, null);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Sends an upgrade result event. The first field is the total of both counts, and the next two
    /// fields are the counts themselves. For example, firstCount 3 and secondCount 5 give fields
    /// built from 8, 3 and 5.
    /// </summary>
    public static void ReportUpgradeEvent(bool? accepted, int firstCount, int secondCount)
    {
        try
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            // The ?? string.Empty guards keep a null result from FormatPlain from being stored as
            // a field value.
            data.Add(RuntimeGuard.GetString(2051041992), SizeFormatter.FormatPlain(firstCount + secondCount, 0) ?? string.Empty);
            data.Add(RuntimeGuard.GetString(2051020861), SizeFormatter.FormatPlain(firstCount, 0) ?? string.Empty);
            data.Add(RuntimeGuard.GetString(2051020800), SizeFormatter.FormatPlain(secondCount, 0) ?? string.Empty);
            AnalyticsEvent upgradeEvent;
            if (accepted.HasValue)
            {
                upgradeEvent = accepted.Value ? AnalyticsEvent.Upgrade_ResultYes : AnalyticsEvent.Upgrade_ResultNo;
            }
            else
            {
                upgradeEvent = AnalyticsEvent.Upgrade_ResultNone;
            }
            AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.Event, 0, EventCategory.Upgrade, upgradeEvent, data);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Packs the count, a looked-up separator and the size, formatted with 2 decimals and
    /// SizeUnit.AUTO, into one field. It then reports Recover_SizeYes or Recover_SizeNo depending
    /// on success.
    /// </summary>
    public static void ReportSizeEvent(bool success, int count, double size)
    {
        try
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add(RuntimeGuard.GetString(2051041992), SizeFormatter.FormatPlain(count, 0) + RuntimeGuard.GetString(2051021783) + SizeFormatter.FormatSize(size, 2, SizeUnit.AUTO, true));
            AnalyticsEvent sizeEvent = success ? AnalyticsEvent.Recover_SizeYes : AnalyticsEvent.Recover_SizeNo;
            AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.Event, 0, EventCategory.RecoverSize, sizeEvent, data);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Describes the selected target. A non-null disk wins: it is reported with a fixed kind
    /// string, external or internal, a fixed third value and its total size. Otherwise the
    /// partition's fields are used.
    /// </summary>
    public static void ReportDiskSelected(Disk disk, DiskPartition partition)
    {
        try
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (disk != null)
            {
                data.Add(RuntimeGuard.GetString(2051041992), RuntimeGuard.GetString(2051026016));
                data.Add(RuntimeGuard.GetString(2051020861), disk.IsExternal ? RuntimeGuard.GetString(2051024106) : RuntimeGuard.GetString(2051024249));
                data.Add(RuntimeGuard.GetString(2051020800), RuntimeGuard.GetString(2051025450));
                data.Add(RuntimeGuard.GetString(2051023494), SizeFormatter.FormatSize(disk.TotalSize, 2, SizeUnit.AUTO, true) ?? string.Empty);
            }
            else
            {
                // This branch dereferences partition, so when both arguments are null it throws
                // and the catch drops the event.
                data.Add(RuntimeGuard.GetString(2051041992), RuntimeGuard.GetString(2051026062));
                data.Add(RuntimeGuard.GetString(2051020861), partition.IsExternal ? RuntimeGuard.GetString(2051024106) : RuntimeGuard.GetString(2051024249));
                // PartitionFileType is stored as given; a null value is accepted by Dictionary as
                // a value.
                data.Add(RuntimeGuard.GetString(2051020800), partition.PartitionFileType);
                data.Add(RuntimeGuard.GetString(2051023494), SizeFormatter.FormatSize(partition.TotalSize, 2, SizeUnit.AUTO, true) ?? string.Empty);
            }
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Disk, AnalyticsEvent.Disk_Select, data);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Like ReportDiskSelected, but it picks disk or partition fields by ScanPartitionType and then
    /// appends the caller's detail and extra strings.
    /// </summary>
    public static void ReportPartitionDetail(DiskPartition partition, string detail, string extra)
    {
        try
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (partition.ScanPartitionType == PartitionTypeWholeDisk)
            {
                // The disk is looked up by the partition's DiskIndex. If the lookup yields null,
                // disk.IsExternal throws and no event is sent.
                Disk disk = DiskScanner.Instance.FindDiskByIndex(partition.DiskIndex);
                data.Add(RuntimeGuard.GetString(2051041992), RuntimeGuard.GetString(2051026016));
                data.Add(RuntimeGuard.GetString(2051020861), disk.IsExternal ? RuntimeGuard.GetString(2051024106) : RuntimeGuard.GetString(2051024249));
                data.Add(RuntimeGuard.GetString(2051020800), RuntimeGuard.GetString(2051025450));
                data.Add(RuntimeGuard.GetString(2051023494), SizeFormatter.FormatSize(disk.TotalSize, 2, SizeUnit.AUTO, true) ?? string.Empty);
            }
            else
            {
                data.Add(RuntimeGuard.GetString(2051041992), RuntimeGuard.GetString(2051026062));
                data.Add(RuntimeGuard.GetString(2051020861), partition.IsExternal ? RuntimeGuard.GetString(2051024106) : RuntimeGuard.GetString(2051024249));
                data.Add(RuntimeGuard.GetString(2051020800), partition.PartitionFileType);
                data.Add(RuntimeGuard.GetString(2051023494), SizeFormatter.FormatSize(partition.TotalSize, 2, SizeUnit.AUTO, true) ?? string.Empty);
            }
            // Dictionary.Add would throw on a repeated key. These two keys differ from the four
            // added above, so each key appears once.
            data.Add(RuntimeGuard.GetString(2051023509), detail);
            data.Add(RuntimeGuard.GetString(2051023471), extra);
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Disk, AnalyticsEvent.Disk_SelectDetail, data);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Reports the start of a scan. Both WholeDisk and DiskScan targets are described by their
    /// disk, but only DiskScan is tagged OperationKind.DiskScan.
    /// </summary>
    public static void ReportPartitionScan(DiskPartition partition)
    {
        try
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (partition.ScanPartitionType == PartitionTypeWholeDisk || partition.ScanPartitionType == PartitionTypeDiskScan)
            {
                Disk disk = DiskScanner.Instance.FindDiskByIndex(partition.DiskIndex);
                data.Add(RuntimeGuard.GetString(2051041992), RuntimeGuard.GetString(2051026016));
                data.Add(RuntimeGuard.GetString(2051020861), disk.IsExternal ? RuntimeGuard.GetString(2051024106) : RuntimeGuard.GetString(2051024249));
                data.Add(RuntimeGuard.GetString(2051020800), RuntimeGuard.GetString(2051025450));
                data.Add(RuntimeGuard.GetString(2051023494), SizeFormatter.FormatSize(disk.TotalSize, 2, SizeUnit.AUTO, true) ?? string.Empty);
            }
            else
            {
                data.Add(RuntimeGuard.GetString(2051041992), RuntimeGuard.GetString(2051026062));
                data.Add(RuntimeGuard.GetString(2051020861), partition.IsExternal ? RuntimeGuard.GetString(2051024106) : RuntimeGuard.GetString(2051024249));
                data.Add(RuntimeGuard.GetString(2051020800), partition.PartitionFileType);
                data.Add(RuntimeGuard.GetString(2051023494), SizeFormatter.FormatSize(partition.TotalSize, 2, SizeUnit.AUTO, true) ?? string.Empty);
            }
            // A WholeDisk partition takes the disk branch above yet is reported as
            // OperationKind.ScanPartition.
            OperationKind operation = partition.ScanPartitionType == PartitionTypeDiskScan ? OperationKind.DiskScan : OperationKind.ScanPartition;
            AnalyticsReporter.ReportCoreEvent(operation, EventLevel.Event, 0, EventCategory.Disk, AnalyticsEvent.Disk_Scan, data);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Reports a scan result with the same target fields as ReportPartitionScan. It adds whether
    /// count is zero, the count formatted through a looked-up pattern, value formatted with 0
    /// decimals, and the global DataParseHelper.EnhancedVideoCount.
    /// </summary>
    public static void ReportPartitionUsage(DiskPartition partition, int count, double value)
    {
        try
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (partition.ScanPartitionType == PartitionTypeWholeDisk || partition.ScanPartitionType == PartitionTypeDiskScan)
            {
                Disk disk = DiskScanner.Instance.FindDiskByIndex(partition.DiskIndex);
                data.Add(RuntimeGuard.GetString(2051041992), RuntimeGuard.GetString(2051026016));
                data.Add(RuntimeGuard.GetString(2051020861), disk.IsExternal ? RuntimeGuard.GetString(2051024106) : RuntimeGuard.GetString(2051024249));
                data.Add(RuntimeGuard.GetString(2051020800), RuntimeGuard.GetString(2051025450));
                data.Add(RuntimeGuard.GetString(2051023494), SizeFormatter.FormatSize(disk.TotalSize, 2, SizeUnit.AUTO, true) ?? string.Empty);
            }
            else
            {
                data.Add(RuntimeGuard.GetString(2051041992), RuntimeGuard.GetString(2051026062));
                data.Add(RuntimeGuard.GetString(2051020861), partition.IsExternal ? RuntimeGuard.GetString(2051024106) : RuntimeGuard.GetString(2051024249));
                data.Add(RuntimeGuard.GetString(2051020800), partition.PartitionFileType);
                data.Add(RuntimeGuard.GetString(2051023494), SizeFormatter.FormatSize(partition.TotalSize, 2, SizeUnit.AUTO, true) ?? string.Empty);
            }
            // For example, count 0 selects the 2051026037 string, and any other count, including a
            // negative one, selects 2051035873.
            data.Add(RuntimeGuard.GetString(2051023509), count == 0 ? RuntimeGuard.GetString(2051026037) : RuntimeGuard.GetString(2051035873));
            // string.Format inserts count into the looked-up pattern. If the pattern were
            // malformed, the FormatException would be caught and no event sent.
            data.Add(RuntimeGuard.GetString(2051023471), string.Format(RuntimeGuard.GetString(2051039829), count));
            data.Add(RuntimeGuard.GetString(2051023367), SizeFormatter.FormatPlain(value, 0) ?? string.Empty);
            data.Add(RuntimeGuard.GetString(2051023370), SizeFormatter.FormatPlain(DataParseHelper.EnhancedVideoCount, 0) ?? string.Empty);
            OperationKind operation = partition.ScanPartitionType == PartitionTypeDiskScan ? OperationKind.DiskScan : OperationKind.ScanPartition;
            AnalyticsReporter.ReportCoreEvent(operation, EventLevel.Event, 0, EventCategory.Disk, AnalyticsEvent.Disk_ScanResult, data);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Classes total memory into two levels around 4294967296 (2^32), in whatever unit
    /// NativeMethods2.GetTotalMemory reports. A value exactly equal to the boundary counts as the
    /// lower level.
    /// </summary>
    public static string GetMemoryLevelText()
    {
        try
        {
            return NativeMethods2.GetTotalMemory() <= 4294967296UL ? RuntimeGuard.GetString(2051025994) : RuntimeGuard.GetString(2051026040);
        }
        catch
        {
        }
        return RuntimeGuard.GetString(2051019523);
    }

    /// <summary>
    /// Builds a label from ScanState.GetScannedBytes(). The values 0 and 7 give fixed strings. The
    /// values 3, 4, 6, 11 and 18 share one prefix, and 1, 2, 8 and 9 share another. Everything else
    /// uses a third prefix. The prefixed cases append the number, so for example 9 gives the
    /// 2051025975 string followed by "9".
    /// </summary>
    private static string GetPartitionTypeLabel()
    {
        string label;
        switch (ScanState.GetScannedBytes())
        {
            case 0:
                label = RuntimeGuard.GetString(2051026758);
                break;
            case 7:
                label = RuntimeGuard.GetString(2051026773);
                break;
            case 3:
            case 4:
            case 6:
            case 11:
            case 18:
                // GetScannedBytes() is called a second time here, so the appended number is read
                // again rather than reused from the switch.
                label = RuntimeGuard.GetString(2051025956) + ScanState.GetScannedBytes();
                break;
            case 1:
            case 2:
            case 8:
            case 9:
                label = RuntimeGuard.GetString(2051025975) + ScanState.GetScannedBytes();
                break;
            default:
                label = RuntimeGuard.GetString(2051041784) + ScanState.GetScannedBytes();
                break;
        }
        return label;
    }

    /// <summary>
    /// Reports an app-mode switch through ReportActionWithExit, passing one of two mode strings
    /// chosen by enabled and false as the last argument. The two strings are the same ids used for
    /// the 7 and 0 cases in GetPartitionTypeLabel.
    /// </summary>
    public static void ReportAppModeEvent(bool enabled)
    {
        try
        {
            string mode = enabled ? RuntimeGuard.GetString(2051026773) : RuntimeGuard.GetString(2051026758);
            AnalyticsReporter.ReportActionWithExit(EventCategory.Mode, AnalyticsEvent.Mode_Switch, mode, false);
        }
        catch
        {
        }
    }
}
