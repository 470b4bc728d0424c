/*
 * Sends analytics events for the iCloud login and scan flow, Windows backup mounting, AI scan and
 * scan-mode choices, file repair and its preview, partition choice and the preview page. Each
 * method builds an optional label dictionary and passes it to AnalyticsReporter.ReportCoreEvent
 * along with an operation kind, category and event. The label keys and fixed values come from
 * RuntimeGuard.GetString. Most methods wrap their work in a try with an empty catch, so a failure
 * while building labels or sending drops that one event and is never seen by the caller.
 * File-repair events all pass through ReportFileRepairEvent, which can hold them back, and
 * account-view clicks pass through ReportICloudClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ValbeRia.Models;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Models.Cloud;

public static partial class AnalyticsReporter2
{
    /// <summary>
    /// Sends no labels and uses OperationKind.Null, unlike the account-view clicks, which go
    /// through ReportICloudClick with OperationKind.SCloudiCloud.
    /// </summary>
    public static void ReportICloudLoginShow()
    {
        try
        {
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.iCloud, AnalyticsEvent.iCloud_Show_Login, null);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Turns a login result code into a single label value: -3 and three specific large codes each
    /// get their own value, while any other code, including 0, falls into the shared default value.
    /// </summary>
    public static void ReportICloudLoginResult(int code)
    {
        try
        {
            string result;
            switch (code)
            {
                case -3:
                    result = RuntimeGuard.GetString(2051068745);
                    break;
                case 32509954:
                    result = RuntimeGuard.GetString(2051068767);
                    break;
                case 33492993:
                    result = RuntimeGuard.GetString(2051068718);
                    break;
                case 33492994:
                    result = RuntimeGuard.GetString(2051068730);
                    break;
                default:
                    result = RuntimeGuard.GetString(2051068681);
                    break;
            }
            // The value goes under the first label key, the same key every method here uses for
            // its main value.
            Dictionary<string, string> labels = new Dictionary<string, string>();
            labels.Add(RuntimeGuard.GetString(2051041992), result);
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.iCloud, AnalyticsEvent.iCloud_Result_ClickLogIn, labels);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Sends two labels. A mode of 0 selects one value and every other mode selects the second. The
    /// success flag chooses between a second pair of values under the next key.
    /// </summary>
    public static void ReportICloudVerifyResult(bool success, int mode)
    {
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            // These two mode values are the same pair that ReportBackupMount uses for mounted and
            // not mounted.
            labels.Add(RuntimeGuard.GetString(2051041992), mode == 0 ? RuntimeGuard.GetString(2051024191) : RuntimeGuard.GetString(2051024168));
            labels.Add(RuntimeGuard.GetString(2051020861), success ? RuntimeGuard.GetString(2051068149) : RuntimeGuard.GetString(2051068698));
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.iCloud, AnalyticsEvent.iCloud_Result_Verify, labels);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Sends the count for each of six cloud type numbers, plus the time the preload took. The
    /// SafeDictionary is indexed in the order 0, 1, 3, 2, 5, 4, so the third label holds type 3 and
    /// the fourth holds type 2. Keep this pairing when you add or move a line.
    /// </summary>
    public static void ReportICloudPreload(SafeDictionary<ICloudTypeNumber, ICloudType> types, DateTime startTime)
    {
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            // When a type's Number is null, the ?. operator stores null as the label value rather
            // than throwing.
            labels.Add(RuntimeGuard.GetString(2051041992), types[(ICloudTypeNumber)0].Number?.ToString());
            labels.Add(RuntimeGuard.GetString(2051020861), types[(ICloudTypeNumber)1].Number?.ToString());
            labels.Add(RuntimeGuard.GetString(2051020800), types[(ICloudTypeNumber)3].Number?.ToString());
            labels.Add(RuntimeGuard.GetString(2051023494), types[(ICloudTypeNumber)2].Number?.ToString());
            labels.Add(RuntimeGuard.GetString(2051023509), types[(ICloudTypeNumber)5].Number?.ToString());
            labels.Add(RuntimeGuard.GetString(2051023471), types[(ICloudTypeNumber)4].Number?.ToString());
            // Elapsed time runs from startTime to DateTime.Now in milliseconds and is passed to
            // FormatThousands with 1. For example, a start 2.5 seconds ago gives 2500 before
            // formatting. A startTime in the future gives a negative value.
            labels.Add(RuntimeGuard.GetString(2051023367), SizeFormatter.FormatThousands((DateTime.Now - startTime).TotalMilliseconds, 1));
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.iCloud, AnalyticsEvent.iCloud_Result_PreLoad, labels);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Scan shown, scan stopped and scan complete each send a bare event with no labels under the
    /// iCloud category.
    /// </summary>
    public static void ReportICloudScanShow()
    {
        try
        {
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.iCloud, AnalyticsEvent.iCloud_Show_Scan, null);
        }
        catch
        {
        }
    }

    public static void ReportICloudScanStop()
    {
        try
        {
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.iCloud, AnalyticsEvent.iCloud_Click_StopScan, null);
        }
        catch
        {
        }
    }

    public static void ReportICloudScanComplete()
    {
        try
        {
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.iCloud, AnalyticsEvent.iCloud_Show_ScanComplete, null);
        }
        catch
        {
        }
    }

    /// <summary>
    /// The count is passed through string.Format with a format string from GetString, so that
    /// string decides how the number looks in the label.
    /// </summary>
    public static void ReportICloudScanCount(long value)
    {
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            labels.Add(RuntimeGuard.GetString(2051041992), string.Format(RuntimeGuard.GetString(2051039829), value));
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.iCloud, AnalyticsEvent.iCloud_Result_ScanCount, labels);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Recover click, recover result and cancel are label-free events with OperationKind.Null, like
    /// the scan events above.
    /// </summary>
    public static void ReportICloudRecoverClick()
    {
        try
        {
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.iCloud, AnalyticsEvent.iCloud_Click_Recover, null);
        }
        catch
        {
        }
    }

    public static void ReportICloudRecoverResult()
    {
        try
        {
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.iCloud, AnalyticsEvent.iCloud_Result_Recover, null);
        }
        catch
        {
        }
    }

    public static void ReportICloudCancel()
    {
        try
        {
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.iCloud, AnalyticsEvent.iCloud_Click_Cancel, null);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Builds one ';'-joined label that names every type key in CloudPipeClient2's TypeCounts.
    /// </summary>
    public static void ReportICloudScanBegin()
    {
        try
        {
            StringBuilder builder = new StringBuilder();
            // The keys are sorted by their numeric value, so the label order does not depend on
            // the dictionary's order. For example, keys {3, 0} give the name for 0, then the name
            // for 3.
            foreach (ICloudTypeNumber type in CloudPipeClient2.GetInstance().TypeCounts.Keys.OrderBy(t => (int)t))
            {
                switch (type)
                {
                    case (ICloudTypeNumber)0:
                        builder.Append(RuntimeGuard.GetString(2051068155));
                        break;
                    case (ICloudTypeNumber)1:
                        builder.Append(RuntimeGuard.GetString(2051025207));
                        break;
                    case (ICloudTypeNumber)2:
                        builder.Append(RuntimeGuard.GetString(2051068117));
                        break;
                    case (ICloudTypeNumber)3:
                        builder.Append(RuntimeGuard.GetString(2051068126));
                        break;
                    case (ICloudTypeNumber)4:
                        builder.Append(RuntimeGuard.GetString(2051068076));
                        break;
                    case (ICloudTypeNumber)5:
                        builder.Append(RuntimeGuard.GetString(2051068093));
                        break;
                }
                // The separator is added even for a key that matches no case, which leaves an
                // empty segment such as "a;;b" in the middle.
                builder.Append(';');
            }
            Dictionary<string, string> labels = new Dictionary<string, string>();
            // TrimEnd strips every trailing ';', so it also removes empty segments from unmatched
            // keys at the end. An empty TypeCounts gives an empty label.
            labels.Add(RuntimeGuard.GetString(2051041992), builder.ToString().TrimEnd(';'));
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.iCloud, AnalyticsEvent.iCloud_Click_ScanBegin, labels);
        }
        catch
        {
        }
    }

    /// <summary>
    /// These account-view reporters differ only in the event they pass, and none of them carries
    /// labels.
    /// </summary>
    public static void ReportUserSelected()
    {
        ReportICloudClick(AnalyticsEvent.iCloud_Click_Account, null);
    }

    public static void ReportForgotPassword()
    {
        ReportICloudClick(AnalyticsEvent.iCloud_Click_Forget, null);
    }

    public static void ReportLogout()
    {
        ReportICloudClick(AnalyticsEvent.iCloud_Click_LogOut, null);
    }

    public static void ReportRefreshAll()
    {
        ReportICloudClick(AnalyticsEvent.iCloud_Click_Refresh, null);
    }

    public static void ReportHistoryShown()
    {
        ReportICloudClick(AnalyticsEvent.iCloud_Click_History, null);
    }

    public static void ReportHistoryImport(long fileCount)
    {
        // The labels are built here, before ReportICloudClick's try. Only the ReportCoreEvent call
        // itself is guarded there.
        Dictionary<string, string> labels = new Dictionary<string, string>();
        // fileCount is formatted with FormatPlain and 0.
        labels.Add(RuntimeGuard.GetString(2051041992), SizeFormatter.FormatPlain(fileCount, 0));
        ReportICloudClick(AnalyticsEvent.iCloud_Click_Import, labels);
    }

    public static void ReportHistoryDeleted()
    {
        ReportICloudClick(AnalyticsEvent.iCloud_Click_Delete, null);
    }

    /// <summary>
    /// This is the shared path for account-view clicks. It uses OperationKind.SCloudiCloud, while
    /// the other iCloud-category events here use OperationKind.Null. Any exception from reporting
    /// is swallowed.
    /// </summary>
    private static void ReportICloudClick(AnalyticsEvent analyticsEvent, Dictionary<string, string> labels)
    {
        try
        {
            AnalyticsReporter.ReportCoreEvent(OperationKind.SCloudiCloud, EventLevel.Event, 0, EventCategory.iCloud, analyticsEvent, labels);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Reports whether mounting a Windows backup for scanning succeeded.
    /// </summary>
    public static void ReportBackupMount(bool mounted)
    {
        // Sent under the WinBackup category with OperationKind.ScanWinBackup. It reuses the two
        // values that ReportICloudVerifyResult sends for its mode.
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            labels.Add(RuntimeGuard.GetString(2051041992), mounted ? RuntimeGuard.GetString(2051024191) : RuntimeGuard.GetString(2051024168));
            AnalyticsReporter.ReportCoreEvent(OperationKind.ScanWinBackup, EventLevel.Event, 0, EventCategory.WinBackup, AnalyticsEvent.WinBackup_Info_WinBackup, labels);
        }
        catch
        {
        }
    }

    /// <summary>
    /// The event is sent only when both the caller's flag and the main view model's EnableAIScan
    /// are true. Otherwise nothing is reported. The operation kind comes from GetScanCategory.
    /// </summary>
    public static void ReportAIScanShow(bool enabled)
    {
        try
        {
            if (enabled && App.MainViewModel.Instance.EnableAIScan)
            {
                AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.Event, 0, EventCategory.AIScan, AnalyticsEvent.AIScan_Show_AIScan, null);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// The selected flag chooses between two label values under the Scan category, with
    /// OperationKind.Null.
    /// </summary>
    public static void ReportScanModeClick(bool selected)
    {
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            labels.Add(RuntimeGuard.GetString(2051041992), selected ? RuntimeGuard.GetString(2051068051) : RuntimeGuard.GetString(2051068034));
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Scan, AnalyticsEvent.Scan_Click_Mode, labels);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Maps a storage provider to an operation kind. GoogleDrive, Dropbox and OneDrive each get
    /// their own kind, and every other provider returns OperationKind.Other.
    /// </summary>
    private static OperationKind GetCloudOperationKind(App.StorageProvider provider)
    {
        OperationKind kind = OperationKind.Other;
        switch (provider)
        {
            case App.StorageProvider.GoogleDrive:
                kind = OperationKind.GoogleDrive;
                break;
            case App.StorageProvider.Dropbox:
                kind = OperationKind.Dropbox;
                break;
            case App.StorageProvider.OneDrive:
                kind = OperationKind.OneDrive;
                break;
        }
        return kind;
    }

    /// <summary>
    /// Every file-repair and repair-preview method here calls this gate. When AppInfo reports
    /// HasFileRepairSubProduct, it returns without sending anything. It has no try of its own, so
    /// an exception from ReportCoreEvent goes back to the caller, and each caller's empty catch
    /// absorbs it.
    /// </summary>
    internal static void ReportFileRepairEvent(OperationKind kind, EventCategory category, AnalyticsEvent analyticsEvent, Dictionary<string, string> labels)
    {
        if (App.AppInfo.Instance.HasFileRepairSubProduct)
        {
            return;
        }
        AnalyticsReporter.ReportCoreEvent(kind, EventLevel.Event, 0, category, analyticsEvent, labels);
    }

    public static void ReportFileRepairShow()
    {
        try
        {
            // The operation kind for every file-repair event is GetScanCategory's result at the
            // moment of the call.
            ReportFileRepairEvent(GetScanCategory(), EventCategory.FileRepair, AnalyticsEvent.FileRepair_Show, null);
        }
        catch
        {
        }
    }

    public static void ReportFileRepairClick(int count)
    {
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            // The number of files the repair click applies to is sent as text through FormatInt.
            labels.Add(RuntimeGuard.GetString(2051041992), SizeFormatter.FormatInt(count));
            ReportFileRepairEvent(GetScanCategory(), EventCategory.FileRepair, AnalyticsEvent.FileRepair_Click_Repair, labels);
        }
        catch
        {
        }
    }

    public static void ReportFileRepairPreview(FileRepair file)
    {
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            // The size goes through FormatSize with two decimals and an automatic unit. The
            // extension is lowercased, so ".JPG" and ".jpg" report the same way. A null Extension
            // throws here, and the catch drops the event.
            labels.Add(RuntimeGuard.GetString(2051041992), SizeFormatter.FormatSize(file.FileSize, 2, SizeUnit.AUTO, false));
            labels.Add(RuntimeGuard.GetString(2051020861), file.Extension.ToLowerInvariant());
            ReportFileRepairEvent(GetScanCategory(), EventCategory.FileRepair, AnalyticsEvent.FileRepair_Click_Preview, labels);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Sends six labels in a fixed key order: size, extension, elapsed, status, resultCode and
    /// repairCount.
    /// </summary>
    public static void ReportFileRepairResult(FileRepair file, int repairCount, RepairStatus status, double elapsed, int resultCode)
    {
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            labels.Add(RuntimeGuard.GetString(2051041992), SizeFormatter.FormatSize(file.FileSize, 2, SizeUnit.AUTO, false));
            labels.Add(RuntimeGuard.GetString(2051020861), file.Extension.ToLowerInvariant());
            // Elapsed is formatted with FormatPlain and 0.
            labels.Add(RuntimeGuard.GetString(2051020800), SizeFormatter.FormatPlain(elapsed, 0));
            // Only RepairStatus.Success reports the success value. Every other status reports the
            // failure value.
            labels.Add(RuntimeGuard.GetString(2051023494), status == RepairStatus.Success ? RuntimeGuard.GetString(2051026736) : RuntimeGuard.GetString(2051026735));
            labels.Add(RuntimeGuard.GetString(2051023509), SizeFormatter.FormatInt(resultCode));
            labels.Add(RuntimeGuard.GetString(2051023471), SizeFormatter.FormatInt(repairCount));
            ReportFileRepairEvent(GetScanCategory(), EventCategory.FileRepair, AnalyticsEvent.FileRepair_Result_Repair, labels);
        }
        catch
        {
        }
    }

    public static void ReportFileRepairRemove(FileRepair file, string source)
    {
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            labels.Add(RuntimeGuard.GetString(2051041992), SizeFormatter.FormatSize(file.FileSize, 2, SizeUnit.AUTO, false));
            labels.Add(RuntimeGuard.GetString(2051020861), file.Extension.ToLowerInvariant());
            // source is passed through unchanged as the third label.
            labels.Add(RuntimeGuard.GetString(2051020800), source);
            ReportFileRepairEvent(GetScanCategory(), EventCategory.FileRepair, AnalyticsEvent.FileRepair_Click_Remove, labels);
        }
        catch
        {
        }
    }

    public static void ReportFileRepairAdd(int count, string source)
    {
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            // Like the repair click, the count is sent through FormatInt, with source unchanged as
            // the second label.
            labels.Add(RuntimeGuard.GetString(2051041992), SizeFormatter.FormatInt(count));
            labels.Add(RuntimeGuard.GetString(2051020861), source);
            ReportFileRepairEvent(GetScanCategory(), EventCategory.FileRepair, AnalyticsEvent.FileRepair_Click_Add, labels);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Reports how many files were saved and which extensions they have.
    /// </summary>
    public static void ReportFileRepairSave(List<FileRepair> files, string source)
    {
        try
        {
            StringBuilder builder = new StringBuilder();
            // Grouping uses the raw extension and is case-sensitive. So ".JPG" and ".jpg" form two
            // groups, and after lowercasing the list can show the same extension twice.
            foreach (IGrouping<string, FileRepair> group in files.GroupBy(file => file.Extension))
            {
                // Each lowercased key is followed by a fixed string from GetString.
                builder.Append(group.Key.ToLowerInvariant() + RuntimeGuard.GetString(2051030963));
            }
            Dictionary<string, string> labels = new Dictionary<string, string>();
            // The count is of all files, not of groups. For example, three files with two
            // extensions give a count of 3 and a list of two entries.
            labels.Add(RuntimeGuard.GetString(2051041992), SizeFormatter.FormatInt(files.Count));
            // TrimEnd removes only trailing ';' characters from the joined text.
            labels.Add(RuntimeGuard.GetString(2051020861), builder.ToString().TrimEnd(';'));
            labels.Add(RuntimeGuard.GetString(2051020800), source);
            ReportFileRepairEvent(GetScanCategory(), EventCategory.FileRepair, AnalyticsEvent.FileRepair_Click_Save, labels);
        }
        catch
        {
        }
    }

    public static void ReportFileRepairLeave(bool exit)
    {
        try
        {
            // No event is sent while the repair option state is None.
            if (RepairViewModel2.GetState() == RepairOptionKind.None)
            {
                return;
            }
            // A state that matches none of the three cases below leaves option as an empty string,
            // and that empty value is still sent.
            string option = string.Empty;
            switch (RepairViewModel2.GetState())
            {
                case RepairOptionKind.Standard:
                    option = RuntimeGuard.GetString(2051068006);
                    break;
                case RepairOptionKind.Advanced:
                    option = RuntimeGuard.GetString(2051068031);
                    break;
                case RepairOptionKind.AI:
                    option = RuntimeGuard.GetString(2051067988);
                    break;
            }
            Dictionary<string, string> labels = new Dictionary<string, string>();
            labels.Add(RuntimeGuard.GetString(2051041992), option);
            // exit chooses the Exit event when true and Back when false. The labels are the same
            // either way.
            ReportFileRepairEvent(GetScanCategory(), EventCategory.FileRepair, exit ? AnalyticsEvent.FileRepair_Click_Exit : AnalyticsEvent.FileRepair_Click_Back, labels);
        }
        catch
        {
        }
    }

    public static void ReportFileRepairUpgrade(string source)
    {
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            labels.Add(RuntimeGuard.GetString(2051041992), source);
            ReportFileRepairEvent(GetScanCategory(), EventCategory.FileRepair, AnalyticsEvent.FileRepair_Click_Upgrade, labels);
        }
        catch
        {
        }
    }

    /// <summary>
    /// The Added action sends three labels to FileRepairPreview_Result_Added. Every other action
    /// sends five labels to FileRepairPreview_Result_Repaired.
    /// </summary>
    public static void ReportPreviewRepairFile(App.ItemAction action, PreviewRepairFile preview, string source, int count)
    {
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            if (action == App.ItemAction.Added)
            {
                labels.Add(RuntimeGuard.GetString(2051041992), preview.File.Extension.ToLowerInvariant());
                labels.Add(RuntimeGuard.GetString(2051020861), source);
                // The preview counts as successful only when its status is PreviewCompleted. Any
                // other preview status sends the failure value.
                labels.Add(RuntimeGuard.GetString(2051020800), preview.PreviewStatus == PreviewStatus.PreviewCompleted ? RuntimeGuard.GetString(2051026736) : RuntimeGuard.GetString(2051026735));
                ReportFileRepairEvent(GetScanCategory(), EventCategory.FileRepairPreview, AnalyticsEvent.FileRepairPreview_Result_Added, labels);
            }
            else
            {
                labels.Add(RuntimeGuard.GetString(2051041992), preview.File.Extension.ToLowerInvariant());
                labels.Add(RuntimeGuard.GetString(2051020861), source);
                labels.Add(RuntimeGuard.GetString(2051020800), preview.PreviewStatus == PreviewStatus.PreviewCompleted ? RuntimeGuard.GetString(2051026736) : RuntimeGuard.GetString(2051026735));
                // In the repaired branch, the repair outcome comes from the file's own Status, and
                // count follows under the fifth key.
                labels.Add(RuntimeGuard.GetString(2051023494), preview.File.Status == RepairStatus.Success ? RuntimeGuard.GetString(2051026736) : RuntimeGuard.GetString(2051026735));
                labels.Add(RuntimeGuard.GetString(2051023509), SizeFormatter.FormatInt(count));
                ReportFileRepairEvent(GetScanCategory(), EventCategory.FileRepairPreview, AnalyticsEvent.FileRepairPreview_Result_Repaired, labels);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// The partition's file type is sent as it is, the disk type goes through DiskTypeName, and
    /// IsExternal chooses between two values.
    /// </summary>
    public static void ReportPartitionSelect(DiskPartition partition)
    {
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            labels.Add(RuntimeGuard.GetString(2051041992), partition.PartitionFileType);
            labels.Add(RuntimeGuard.GetString(2051020861), DiskTypeName(partition.DiskType));
            labels.Add(RuntimeGuard.GetString(2051020800), partition.IsExternal ? RuntimeGuard.GetString(2051024106) : RuntimeGuard.GetString(2051024249));
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Partition, AnalyticsEvent.Partition_Click_Select, labels);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Sends the same three labels as ReportPartitionSelect, plus detail under a fourth key, so the
    /// two events can be matched by partition.
    /// </summary>
    public static void ReportPartitionResult(DiskPartition partition, string detail)
    {
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            labels.Add(RuntimeGuard.GetString(2051041992), partition.PartitionFileType);
            labels.Add(RuntimeGuard.GetString(2051020861), DiskTypeName(partition.DiskType));
            labels.Add(RuntimeGuard.GetString(2051020800), partition.IsExternal ? RuntimeGuard.GetString(2051024106) : RuntimeGuard.GetString(2051024249));
            labels.Add(RuntimeGuard.GetString(2051023494), detail);
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Partition, AnalyticsEvent.Partition_Result_Detail, labels);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// first and second are passed through unchanged, and isSimilar chooses between two values
    /// under the third key.
    /// </summary>
    public static void ReportRecoverEvent(AnalyticsEvent analyticsEvent, string first, string second, bool isSimilar)
    {
        try
        {
            Dictionary<string, string> labels = new Dictionary<string, string>();
            labels.Add(RuntimeGuard.GetString(2051041992), first);
            labels.Add(RuntimeGuard.GetString(2051020861), second);
            labels.Add(RuntimeGuard.GetString(2051020800), isSimilar ? RuntimeGuard.GetString(2051030186) : RuntimeGuard.GetString(2051032361));
            // Its callers send the preview page's steps (previous, next, zoom, rotate), so the
            // category is Preview, the prefix of those event names; unlike the partition and iCloud
            // events they carry the current scan category as their operation kind.
            AnalyticsReporter.ReportCoreEvent(GetScanCategory(), EventLevel.Event, 0, EventCategory.Preview, analyticsEvent, labels);
        }
        catch (Exception)
        {
        }
    }
}
