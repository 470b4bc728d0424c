/*
 * Recovers a batch of found files into the target folder from PathManager, reporting progress and
 * honouring pause and cancel requests from other threads. RecoverFiles and
 * RecoverFilesWithCallbacks save each item through DiskFileOperations and count progress in bytes.
 * RecoverFilesByScanType groups cloud-scan items by type: it downloads mail, copies media and
 * attachments, and writes contacts, notes and calendars as export files, counting progress in
 * items. Every entry point and helper shares the static cancel and pause flags, the progress
 * numerator and denominator, and two subscriber lists. Each loop step calls PauseOrAbort.
 * StartRecovery requests cancellation, and ResetState must clear the flags before the next batch
 * runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App;
using Common;
using Language;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Models.Cloud;
using SytaRel.Utils;
using Application = System.Windows.Application;
using DrawingImage = System.Windows.Media.DrawingImage;

/// <summary>
/// All state lives in static fields, so two batches running at once would share the same flags,
/// progress counters and subscriber lists.
/// </summary>
public static class DiskFileRecovery
{
    /// <summary>
    /// Cancel flag, stored as a long so Interlocked can read and swap it across threads: 1 means
    /// cancel requested, 0 means not. It stays 1 until ResetState, so it must be cleared before
    /// another batch, or every loop stops at its first check.
    /// </summary>
    private static long _innerLock = 0;

    /// <summary>
    /// Pause flag with the same 0/1 encoding. While it is 1 and no cancel is pending, PauseOrAbort
    /// holds the worker thread in half-second sleeps.
    /// </summary>
    private static long _innerCopyPause = 0;

    /// <summary>
    /// Progress denominator. It is the summed byte size of the batch in the two size-based entry
    /// points, or the item count in RecoverFilesByScanType. It is a double, so the percent
    /// divisions below are floating point even though the numerator is a ulong.
    /// </summary>
    static double expendPercent = 0;
    /// <summary>
    /// Progress numerator, in the same unit as expendPercent: bytes already handled, or items
    /// already handled.
    /// </summary>
    static ulong CurrentPercent = 0;
    /// <summary>
    /// Multicast per-file callback, fired with ProgressType.Recover after each file is saved. It is
    /// changed only through the compare-exchange loops below.
    /// </summary>
    static Action<ProgressType, DiskFile> UpdateMDFileAction = null;

    /// <summary>
    /// Multicast callback that receives a name and a 0 to 100 percent. It fires before each file
    /// starts, and once per exported contacts, notes or calendar file.
    /// </summary>
    static Action<string, double> UpdateFileCopyPercent = null;

    /// <summary>
    /// Readable from any thread. CopyFile also polls it between chunks, so a cancel can stop a
    /// large copy partway through a file.
    /// </summary>
    public static bool IsCancelRequested()
    {
        return Interlocked.Read(ref _innerLock) == 1;
    }

    private static void SetCancelRequested(bool value)
    {
        Interlocked.Exchange(ref _innerLock, value ? 1 : 0);
    }

    public static bool IsPaused()
    {
        return Interlocked.Read(ref _innerCopyPause) == 1;
    }

    private static void SetPaused(bool value)
    {
        Interlocked.Exchange(ref _innerCopyPause, value ? 1 : 0);
    }

    /// <summary>
    /// Adds a subscriber without a lock. It combines the list it read with the callback, and
    /// CompareExchange publishes the result only if the field still holds that list. If another
    /// thread swapped the field in between, CompareExchange returns the newer list and the loop
    /// retries on it, so no concurrent add or remove is lost.
    /// </summary>
    public static void AddFileProgress(Action<ProgressType, DiskFile> callback)
    {
        var action = UpdateMDFileAction;
        Action<ProgressType, DiskFile> comparand;
        do
        {
            comparand = action;
            var value = (Action<ProgressType, DiskFile>)Delegate.Combine(comparand, callback);

            action = System.Threading.Interlocked.CompareExchange(ref UpdateMDFileAction, value, comparand);
        } while (action != comparand);
    }

    /// <summary>
    /// Same retry loop using Delegate.Remove. Removing a callback that is not subscribed leaves the
    /// list unchanged, and removing the last one sets the field to null.
    /// </summary>
    public static void RemoveFileProgress(Action<ProgressType, DiskFile> callback)
    {
        var action = UpdateMDFileAction;
        Action<ProgressType, DiskFile> comparand;
        do
        {
            comparand = action;
            var value = (Action<ProgressType, DiskFile>)Delegate.Remove(comparand, callback);

            action = System.Threading.Interlocked.CompareExchange(ref UpdateMDFileAction, value, comparand);
        } while (action != comparand);
    }

    /// <summary>
    /// Overload for the percent callback. The delegate type alone decides which list is changed, so
    /// a lambda argument must match one of the two signatures.
    /// </summary>
    public static void AddFileProgress(Action<string, double> callback)
    {
        var action = UpdateFileCopyPercent;
        Action<string, double> comparand;
        do
        {
            comparand = action;
            var value = (Action<string, double>)Delegate.Combine(comparand, callback);

            action = System.Threading.Interlocked.CompareExchange(ref UpdateFileCopyPercent, value, comparand);
        } while (action != comparand);
    }

    public static void RemoveFileProgress(Action<string, double> callback)
    {
        var action = UpdateFileCopyPercent;
        Action<string, double> comparand;
        do
        {
            comparand = action;
            var value = (Action<string, double>)Delegate.Remove(comparand, callback);

            action = System.Threading.Interlocked.CompareExchange(ref UpdateFileCopyPercent, value, comparand);
        } while (action != comparand);
    }


    /// <summary>
    /// Unsubscribes every handler from both lists by taking a snapshot of each list and removing
    /// its entries one by one through the compare-exchange Remove methods. Exceptions are
    /// swallowed, so the caller gets no signal if this stops early.
    /// </summary>
    public static void ClearProgressHandlers()
    {
        try
        {
            if (UpdateMDFileAction != null)
            {
                // GetInvocationList returns a separate array, so the removals made inside the loop
                // do not change what the loop iterates over.
                Delegate[] subscribers = UpdateMDFileAction.GetInvocationList();
                if (subscribers?.Length > 0)
                {
                    for (int i = 0; i < subscribers.Length; i++)
                    {
                        if (subscribers[i] is Action<ProgressType, DiskFile> revoker)
                        {
                            RemoveFileProgress(revoker);
                        }
                    }
                }
            }

            if (UpdateFileCopyPercent != null)
            {
                Delegate[] subscribers = UpdateFileCopyPercent.GetInvocationList();
                if (subscribers?.Length > 0)
                {
                    for (int i = 0; i < subscribers.Length; i++)
                    {
                        if (subscribers[i] is Action<string, double> revoker)
                        {
                            RemoveFileProgress(revoker);
                        }
                    }
                }
            }
        }
        catch { }
    }


    /// <summary>
    /// Saves each file in list order and returns the last result code, the success count and the
    /// success byte total. A null list or a blank target folder returns code -1 at once. A negative
    /// buffSize calls SaveFile with isSameDisk and checks the target folder before each file; any
    /// other buffSize goes to SaveFileByMode. Codes 1903, 21 and 33 end the batch after recording
    /// the file path, and 0 and 9 count as success.
    /// </summary>
    public static FrameInfo RecoverFiles(List<DiskFile> diskFiles, int buffSize, ExportMode exportMode, bool isSameDisk)
    {
        if (diskFiles == null || String.IsNullOrWhiteSpace(PathManager.GetTargetFolder())) return new FrameInfo(-1, 0, 0);

        int result = 0;

        int successCount = 0;
        ulong successSize = 0;
        Dictionary<int, int> res = new Dictionary<int, int>();
        string failedFile = string.Empty;
        try
        {
            // Resets the progress pair for this batch. The denominator is the sum of all sizes,
            // with a null Size counting as zero: sizes 100, 300 and null give 400.
            expendPercent = 0;
            CurrentPercent = 0;

            foreach (var disk in diskFiles)
            {
                expendPercent += (ulong)(disk.Size ?? 0);
            }

            foreach (var diskFile in diskFiles)
            {
                // Blocks here while paused. A pending cancel ends the batch with -2 before this
                // file is touched.
                if (PauseOrAbort())
                {
                    result = -2;
                    break;
                }

                // This check runs only in the SaveFile branch. A target folder that disappears
                // mid-run stops the batch with -2 and logs the missing path.
                if (buffSize < 0 && !Directory.Exists(PathManager.GetTargetFolder()))
                {
                    result = -2;
                    ProcessHelper.LogInfo(OptimizeLanguage.pub_LogRecoveryPathMissing + PathManager.GetTargetFolder());
                    break;
                }

                // Subscriber exceptions are swallowed so that a throwing handler cannot abort
                // recovery.
                try
                {
                    // Percent done before this file, clamped so it never passes 100. With the
                    // sizes above, CurrentPercent is 100 before the second file, giving 100 / 400
                    // * 100 = 25. If every size is zero, 0 / 0 passes NaN to subscribers.
                    double _alreadyCopySize = CurrentPercent > expendPercent ? expendPercent : CurrentPercent;
                    UpdateFileCopyPercent?.Invoke(diskFile.FileName, _alreadyCopySize / expendPercent * 100);
                }
                catch
                { }

                // A second check right before saving, so a pause or cancel raised while the
                // percent subscribers ran still takes effect before any bytes are written.
                if (PauseOrAbort())
                {
                    result = -2;
                    break;
                }

                result = buffSize < 0 ? DiskFileOperations.SaveFile(diskFile, exportMode, isSameDisk) : DiskFileOperations.SaveFileByMode(diskFile, exportMode, buffSize);
                // The file is marked recovered and its size added to progress whatever code came
                // back, so files that failed still advance the percent.
                diskFile.IsRecovered = true;
                ulong _tempsizevar = (ulong)(diskFile.Size ?? 0);
                CurrentPercent += _tempsizevar;
                // The per-file callback fires only when the batch has a nonzero total size.
                if (expendPercent > 0)
                {
                    try
                    {
                        UpdateMDFileAction?.Invoke(ProgressType.Recover, diskFile);
                    }
                    catch
                    {
                    }
                }

                // Counts how many files returned each code, for the summary log. For example,
                // three files returning 0 and one returning 21 give counts 3 and 1.
                if (!res.ContainsKey(result)) res.Add(result, 0);
                res[result]++;

                // On this code the NasScanClient singleton raises its finished signal before the
                // loop stops. The file's path is logged after the loop.
                if (result == 1903)
                {
                    failedFile = diskFile.FullPath;
                    NasScanClient.GetInstance().RaiseFinished();
                    break;
                }

                // These codes stop the batch at this file and keep its path for the error log, but
                // unlike 1903 they raise nothing.
                if (result == 21 || result == 33)
                {
                    failedFile = diskFile.FullPath;
                    break;
                }

                // Only 0 and 9 add to the success count and bytes. Any other code that does not
                // stop the loop simply moves on to the next file.
                if (result == 0 || result == 9)
                {
                    successCount++;
                    successSize += _tempsizevar;
                }
            }
        }
        catch (Exception ex)
        {
            // An exception keeps a nonzero code from the last file but turns a 0 into -1, so a
            // batch that throws after successful saves is not reported as success.
            ProcessHelper.LogError(ex, OptimizeLanguage.Text_CopyReport + "Recover");
            result = result == 0 ? -1 : result;
        }

        if (!string.IsNullOrEmpty(failedFile))
        {
            ProcessHelper.LogInfo(OptimizeLanguage.pub_LogERROR_action + failedFile);
        }
        // Summary line with the batch size, the success count and the serialized code tally.
        ProcessHelper.LogInfo($"【SyncCopyDisk:{diskFiles.Count},{successCount},{SerializableHelper.JsonSerialize(res)}】");
        return new FrameInfo(result, successCount, successSize);
    }

    /// <summary>
    /// Runs the same loop as RecoverFiles, smallest files first (a null Size sorts first), with two
    /// caller hooks. Before each save, reporter receives the file size, the success count so far
    /// and the count not yet successful. Its return value becomes the pause flag, so returning true
    /// parks the loop in PauseOrAbort until Resume or a cancel. execFinish receives the size of
    /// each file saved successfully.
    /// </summary>
    public static FrameInfo RecoverFilesWithCallbacks(List<DiskFile> diskFiles, int buffSize, ExportMode exportMode, bool isSameDisk, Func<long, int, int, bool> reporter, Action<long> execFinish)
    {
        if (diskFiles == null || String.IsNullOrWhiteSpace(PathManager.GetTargetFolder())) return new FrameInfo(-1, 0, 0);

        int result = 0;

        int successCount = 0;
        ulong successSize = 0;
        Dictionary<int, int> res = new Dictionary<int, int>();
        string failedFile = string.Empty;
        try
        {
            expendPercent = 0;
            CurrentPercent = 0;

            foreach (var disk in diskFiles)
            {
                expendPercent += (ulong)(disk.Size ?? 0);
            }

            foreach (var diskFile in diskFiles.OrderBy(k => k.Size))
            {
                if (PauseOrAbort())
                {
                    result = -2;
                    break;
                }

                if (buffSize < 0 && !Directory.Exists(PathManager.GetTargetFolder()))
                {
                    result = -2;
                    ProcessHelper.LogInfo(OptimizeLanguage.pub_LogRecoveryPathMissing + PathManager.GetTargetFolder());
                    break;
                }

                try
                {
                    double _alreadyCopySize = CurrentPercent > expendPercent ? expendPercent : CurrentPercent;
                    UpdateFileCopyPercent?.Invoke(diskFile.FileName, _alreadyCopySize / expendPercent * 100);
                }
                catch
                { }

                // The size is read once here and reused for progress, totals and execFinish.
                // Example: with 5 files and 2 saved so far, reporter gets (size, 2, 3). The third
                // number is the list count minus successes, so it includes files that failed.
                long size = (long)(diskFile.Size ?? 0);
                // Writing the flag here also clears a pause set through Pause() whenever reporter
                // returns false.
                SetPaused(reporter(size, successCount, diskFiles.Count - successCount));
                if (PauseOrAbort())
                {
                    result = -2;
                    break;
                }

                result = buffSize < 0 ? DiskFileOperations.SaveFile(diskFile, exportMode, isSameDisk) : DiskFileOperations.SaveFileByMode(diskFile, exportMode, buffSize);
                diskFile.IsRecovered = true;
                CurrentPercent += (ulong)size;
                if (expendPercent > 0)
                {
                    try
                    {
                        UpdateMDFileAction?.Invoke(ProgressType.Recover, diskFile);
                    }
                    catch
                    {
                    }
                }

                if (!res.ContainsKey(result)) res.Add(result, 0);
                res[result]++;

                if (result == 1903)
                {
                    failedFile = diskFile.FullPath;
                    NasScanClient.GetInstance().RaiseFinished();
                    break;
                }

                if (result == 21 || result == 33)
                {
                    failedFile = diskFile.FullPath;
                    break;
                }

                if (result == 0 || result == 9)
                {
                    successCount++;
                    successSize += (ulong)size;
                    // Runs synchronously on the recovery thread, after the tally and only for
                    // codes 0 and 9.
                    execFinish(size);
                }
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, OptimizeLanguage.Text_CopyReport + "Recover");
            result = result == 0 ? -1 : result;
        }

        if (!string.IsNullOrEmpty(failedFile))
        {
            ProcessHelper.LogInfo(OptimizeLanguage.pub_LogERROR_action + failedFile);
        }
        ProcessHelper.LogInfo($"【SyncCopyDisk:{diskFiles.Count},{successCount},{SerializableHelper.JsonSerialize(res)}】");
        return new FrameInfo(result, successCount, successSize);
    }

    /// <summary>
    /// Groups cloud-scan items by ScanType, largest group first, and passes each group to its
    /// handler. Mail is downloaded, media and attachments are copied from SourcePath, and contacts,
    /// notes and calendars are written as export files. Only the download and copy handlers check
    /// pause and cancel. The returned code is the last processed group's, so an earlier group's
    /// code is overwritten. Scan types without a case are skipped and leave the code unchanged.
    /// </summary>
    public static FrameInfo RecoverFilesByScanType(List<DiskFile> diskFiles)
    {
        if (diskFiles == null || String.IsNullOrWhiteSpace(PathManager.GetTargetFolder())) return new FrameInfo(-1, 0, 0);

        int result = 0;

        ulong successCount = 0;
        ulong successSize = 0;

        try
        {
            CurrentPercent = 0;
            // Progress here counts items. With 40 items, the percent reported before the eleventh
            // item is 10 / 40 * 100 = 25.
            expendPercent = diskFiles.Count;

            foreach (var group in diskFiles.GroupBy(k => k.ScanType).OrderByDescending(g => g.Count()))
            {
                switch (group.Key)
                {
                    case FileScanType.Mail:
                        result = DownloadCloudFiles(group, ref successCount, ref successSize);
                        break;
                    case FileScanType.Photo:
                    case FileScanType.Video:
                    case FileScanType.EmailAttachment:
                    case FileScanType.Attachment_Archive:
                        result = CopyLocalFiles(group, ref successCount, ref successSize);
                        break;
                    case FileScanType.Details:
                        result = CopyContactField(group, ref successCount);
                        break;
                    case FileScanType.Notes:
                        result = CopyNoteField(group, ref successCount);
                        break;
                    case FileScanType.CalendarCloud:
                        result = CopyCalendarsField(group, ref successCount);
                        break;
                    case FileScanType.Calendar:
                        result = CopyCalenderField(group, ref successCount);
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, OptimizeLanguage.Text_CopyReport + "Recover");
            result = result == 0 ? -1 : result;
        }
        ProcessHelper.LogInfo($"【SyncCopyCloud:{diskFiles.Count},{successCount}】");
        // successCount is a ulong here and is cast down to int for FrameInfo.
        return new FrameInfo(result, (int)successCount, successSize);
    }

    /// <summary>
    /// Downloads each mail item from its ThumbnailUrl into the mail subfolder through
    /// CloudPipeClient2. Before each item it stops with -2 on cancel or a missing target folder,
    /// and with -3 when no network is available. Only code 0 adds to the shared totals. The
    /// returned code is the last item's, and per-item exceptions are swallowed so that the next
    /// item is still tried.
    /// </summary>
    private static int DownloadCloudFiles(IEnumerable<DiskFile> diskFiles, ref ulong totalCount, ref ulong totalSize)
    {
        int result = 0;
        Dictionary<int, int> res = new Dictionary<int, int>();
        foreach (var diskFile in diskFiles)
        {
            try
            {
                if (PauseOrAbort())
                {
                    result = -2;
                    break;
                }

                if (!NetworkHelper.IsNetworkAvailable())
                {
                    result = -3;
                    break;
                }

                if (!Directory.Exists(PathManager.GetTargetFolder()))
                {
                    result = -2;
                    ProcessHelper.LogInfo(OptimizeLanguage.pub_LogRecoveryPathMissing + PathManager.GetTargetFolder());
                    break;
                }

                try
                {
                    // The percent is taken before the increment, so it reflects the items finished
                    // before this one.
                    UpdateFileCopyPercent?.Invoke(diskFile.FileName, CurrentPercent / expendPercent * 100.0);
                }
                catch
                {
                }
                CurrentPercent++;

                //创建目标目录
                string resauceDir = Path.Combine(PathManager.GetTargetFolder(), CacheFileFolderHandle(diskFile.ScanType, diskFile.FolderType));
                if (!Directory.Exists(resauceDir)) Directory.CreateDirectory(resauceDir);

                string distPath = StoragePaths.GetUniqueFilePath(resauceDir, diskFile.FileName);
                result = CloudPipeClient2.GetInstance().ExchangeCredentials(diskFile.ThumbnailUrl, distPath);

                if (!res.ContainsKey(result)) res.Add(result, 0);
                res[result]++;

                if (result == 0)
                {
                    totalCount = totalCount + 1;
                    totalSize = totalSize + (ulong)(diskFile.Size ?? 0);
                }
            }
            catch
            {
            }
        }
        // totalCount is the shared running count, so this log line also includes successes from
        // groups handled earlier.
        ProcessHelper.LogInfo($"【SyncDownloadCloud:{diskFiles.Count()},{totalCount},{SerializableHelper.JsonSerialize(res)}】");
        return result;
    }

    /// <summary>
    /// Copies each media or attachment item from SourcePath into its type's subfolder. It uses the
    /// same cancel and target-folder checks as the download loop but has no network check. Per-item
    /// exceptions are swallowed, and the returned code is -2 only if a check stopped the loop.
    /// </summary>
    private static int CopyLocalFiles(IEnumerable<DiskFile> diskFiles, ref ulong totalCount, ref ulong totalSize)
    {
        int result = 0;
        foreach (var diskFile in diskFiles)
        {
            try
            {
                if (PauseOrAbort())
                {
                    result = -2;
                    break;
                }

                if (!Directory.Exists(PathManager.GetTargetFolder()))
                {
                    result = -2;
                    ProcessHelper.LogInfo(OptimizeLanguage.pub_LogRecoveryPathMissing + PathManager.GetTargetFolder());
                    break;
                }

                try
                {
                    UpdateFileCopyPercent?.Invoke(diskFile.FileName, CurrentPercent / expendPercent * 100.0);
                }
                catch
                {
                }
                CurrentPercent++;

                //创建目标目录
                string resauceDir = Path.Combine(PathManager.GetTargetFolder(), CacheFileFolderHandle(diskFile.ScanType, diskFile.FolderType));
                if (!Directory.Exists(resauceDir)) Directory.CreateDirectory(resauceDir);

                string distPath = StoragePaths.GetUniqueFilePath(resauceDir, diskFile.FileName);
                // Index 1 is the first suffix CopyFile tries when distPath is already taken.
                CopyFile(diskFile.SourcePath, distPath, Path.GetFileNameWithoutExtension(diskFile.FileName), 1);
                totalCount = totalCount + 1;
                totalSize = totalSize + (ulong)(diskFile.Size ?? 0);
            }
            catch
            {
            }
        }
        return result;
    }

    /// <summary>
    /// Writes all local calendar items as one table file, newest first. Each row's Key is parsed as
    /// CalendarContent JSON to fill location, organizer, attachments and description. Create_time
    /// and Modify_time fill the start and stop columns as "yyyy-MM-dd HH:mm", ThumbnailUrl fills
    /// the links column and TagName the calendar column, matching the title order above. Returns
    /// the code from ExportCards.
    /// </summary>
    private static int CopyCalenderField(IEnumerable<DiskFile> diskFiles, ref ulong totalCount)
    {
        CalendarContent calendarContent;
        List<string> titles = new List<string>();
        titles.Add(LanguageSettings.GetLocalizedString("Text_Name"));
        titles.Add(LanguageSettings.GetLocalizedString("Table_Duration_start"));
        titles.Add(LanguageSettings.GetLocalizedString("Table_Duration_stop"));
        titles.Add(LanguageSettings.GetLocalizedString("detail_Location"));
        titles.Add(OptimizeLanguage.Text_Urls);
        titles.Add(LanguageSettings.GetLocalizedString("pub_d_calendar"));
        titles.Add(LanguageSettings.GetLocalizedString("detail_organizer"));
        titles.Add(LanguageSettings.GetLocalizedString("Text_Attach"));
        titles.Add(LanguageSettings.GetLocalizedString("Text_Description"));

        List<List<string>> values = new List<List<string>>();

        foreach (var cloudDetail in diskFiles.OrderByDescending(k => k.Create_time))
        {
            calendarContent = SerializableHelper.JsonDerialize<CalendarContent>(cloudDetail.Key);
            List<string> value = new List<string>();
            value.Add(cloudDetail.FileName);
            value.Add((DataParseHelper.TimestampToDataTime(cloudDetail.Create_time).Value.ToString("yyyy-MM-dd HH:mm")));
            value.Add(DataParseHelper.TimestampToDataTime(cloudDetail.Modify_time).Value.ToString("yyyy-MM-dd HH:mm"));
            value.Add(calendarContent.Location);
            value.Add(cloudDetail.ThumbnailUrl);
            value.Add(cloudDetail.TagName);
            value.Add(calendarContent.Organizer);
            value.Add(calendarContent.Attachs);
            value.Add(calendarContent.Description);
            values.Add(value);
        }

        //创建目标目录
        string resauceDir = Path.Combine(PathManager.GetTargetFolder(), CacheFileFolderHandle(FileScanType.Calendar, default(FolderType)));
        if (!Directory.Exists(resauceDir)) Directory.CreateDirectory(resauceDir);

        string distPath = PathHelper.Combine(resauceDir, AvatarUtils.DIAT_SHOW_CALENDERFILE_NAME);
        try
        {
            // The whole group advances progress and the shared count at once, before the file is
            // written.
            CurrentPercent = CurrentPercent + (ulong)values.Count;
            totalCount = totalCount + (ulong)values.Count;
            UpdateFileCopyPercent?.Invoke(AvatarUtils.DIAT_SHOW_CALENDERFILE_NAME, CurrentPercent / expendPercent * 100.0);
        }
        catch
        {
        }
        return ContactExporter.ExportCards(distPath, OptimizeLanguage.Csv_Title_Name, LanguageSettings.GetLocalizedString("pub_LogFile_ChildType"), titles, values);
    }


    /// <summary>
    /// Writes notes as a three-column table, newest first: name, creation time, and text built from
    /// the Key. The Key is parsed as a JSON list of LabelField and written one label per line, so
    /// labels "a" and "b" give "a", newline, "b", newline. A null Key gives an empty cell. The
    /// progress step and single-file export match the calendar method.
    /// </summary>
    private static int CopyNoteField(IEnumerable<DiskFile> diskFiles, ref ulong totalCount)
    {
        List<string> titles = new List<string>();
        titles.Add(LanguageSettings.GetLocalizedString("Text_Name"));
        titles.Add(LanguageSettings.GetLocalizedString("Text_Date"));
        titles.Add(LanguageSettings.GetLocalizedString("Text_Description"));

        List<List<string>> values = new List<List<string>>();
        foreach (var disk in diskFiles.OrderByDescending(k => k.Create_time))
        {
            List<string> value = new List<string>();
            value.Add(disk.FileName);
            value.Add(DataParseHelper.TimestampToDataTime(disk.Create_time).Value.ToString("yyyy-MM-dd HH:mm"));
            if (disk.Key != null)
            {
                var labels = SerializableHelper.JsonDerialize<List<LabelField>>(disk.Key);
                StringBuilder sb = new StringBuilder();
                foreach (var label in labels)
                {
                    sb.AppendLine(label.Label);
                }
                value.Add(sb.ToString());
            }
            else
            {
                value.Add(string.Empty);
            }
            values.Add(value);
        }

        //创建目标目录
        string resauceDir = Path.Combine(PathManager.GetTargetFolder(), CacheFileFolderHandle(FileScanType.Notes, default(FolderType)));
        if (!Directory.Exists(resauceDir)) Directory.CreateDirectory(resauceDir);

        string distPath = PathHelper.Combine(resauceDir, AvatarUtils.DIAT_SHOW_NOTESFILE_NAME);
        try
        {
            CurrentPercent = CurrentPercent + (ulong)values.Count;
            totalCount = totalCount + (ulong)values.Count;
            UpdateFileCopyPercent?.Invoke(AvatarUtils.DIAT_SHOW_NOTESFILE_NAME, CurrentPercent / expendPercent * 100.0);
        }
        catch
        {
        }
        return ContactExporter.ExportCards(distPath, OptimizeLanguage.Csv_Title_Name, LanguageSettings.GetLocalizedString("pub_LogFile_ChildType"), titles, values);
    }

    /// <summary>
    /// Exports all contacts two ways. One is a CSV built from the parsed ContactBase records and
    /// the per-group column counts. The other is a card file pairing each contact's picture path
    /// and name with its labelled fields. Contacts are processed in FileName order, and pictures go
    /// into an extra subfolder under the contacts folder. Always returns 0.
    /// </summary>
    private static int CopyContactField(IEnumerable<DiskFile> diskFiles, ref ulong totalCount)
    {
        ContactBase cloudDetailInfo;
        // Holds the highest count seen across contacts, per field group, in this order: phones,
        // emails, urls, addresses, dates, related names, and IM plus profiles combined. The CSV
        // export makes that many numbered columns per group.
        int[] maxFieldSizes = new int[7];
        var resource = Path.Combine(PathManager.GetTargetFolder(), CacheFileFolderHandle(FileScanType.Details, default(FolderType)));
        if (!Directory.Exists(resource))
        {
            Directory.CreateDirectory(resource);
        }

        string vPath = Path.Combine(resource, OptimizeLanguage.Text_ExportFiles);
        if (!Directory.Exists(vPath))
        {
            Directory.CreateDirectory(vPath);
        }

        FieldValueConverter areaToTranslatedString = new FieldValueConverter();
        AddressTextConverter scanResultDataGrit = new AddressTextConverter();
        int fileIndex = 0;

        List<ContactBase> contactCards = new List<ContactBase>();
        List<Tuple<string, string>> vTuples = new List<Tuple<string, string>>();
        List<List<Tuple<string, string>>> vContents = new List<List<Tuple<string, string>>>();
        foreach (var item in diskFiles.OrderBy(k => k.FileName))
        {
            string vLocalPath = string.Empty;
            // A contact whose picture file exists gets a numbered jpg copy. The counter advances
            // only for such contacts: if just the second and third of three contacts have
            // pictures, they get 1.jpg and 2.jpg.
            if (!string.IsNullOrWhiteSpace(item.SourcePath) && File.Exists(item.SourcePath))
            {
                fileIndex++;
                vLocalPath = Path.Combine(vPath, $@"{fileIndex}.jpg");
                CopyFile(item.SourcePath, vLocalPath, $@"{fileIndex}", 1);
            }
            else
            {
                // Contacts without a picture share one placeholder file, rendered once as a PNG at
                // 96 DPI from the application resource Noun_Notes. If that resource is missing,
                // the path is still recorded but no file is written.
                vLocalPath = Path.Combine(vPath, OptimizeLanguage.Tip_No_head_CacheFile);
                if (!File.Exists(vLocalPath))
                {
                    DrawingImage res = Application.Current.Resources["Noun_Notes"] as DrawingImage;
                    if (res != null)
                        ImageExtensions.SaveDrawingAsPng(res, vLocalPath, 96);
                }
            }

            // vTuples and vContents grow together, one entry per contact, so their indexes line up
            // for the card export.
            vTuples.Add(Tuple.Create<string, string>(vLocalPath, item.FileName));

            var vContent = new List<Tuple<string, string>>();
            vContents.Add(vContent);

            // Key holds the contact as JSON. Each populated text field below becomes a pair of
            // localized label and value.
            cloudDetailInfo = SerializableHelper.JsonDerialize<ContactBase>(item.Key);

            contactCards.Add(cloudDetailInfo);

            if (!string.IsNullOrWhiteSpace(cloudDetailInfo.PhoneticFirstName))
            {
                vContent.Add(Tuple.Create<string, string>(LanguageSettings.GetLocalizedString("LanguageResource_FirstName_1"), cloudDetailInfo.PhoneticFirstName));
            }

            if (!string.IsNullOrWhiteSpace(cloudDetailInfo.PhoneticLastName))
            {
                vContent.Add(Tuple.Create<string, string>(LanguageSettings.GetLocalizedString("LanguageResource_LastName_1"), cloudDetailInfo.PhoneticLastName));
            }

            if (!string.IsNullOrWhiteSpace(cloudDetailInfo.NickName))
            {
                vContent.Add(Tuple.Create<string, string>(LanguageSettings.GetLocalizedString("LanguageResource_NickName_1"), cloudDetailInfo.NickName));
            }

            if (!string.IsNullOrWhiteSpace(cloudDetailInfo.CompanyName))
            {
                vContent.Add(Tuple.Create<string, string>(LanguageSettings.GetLocalizedString("LanguageResource_CompanyName_1"), cloudDetailInfo.CompanyName));
            }

            if (!string.IsNullOrWhiteSpace(cloudDetailInfo.Department))
            {
                vContent.Add(Tuple.Create<string, string>(LanguageSettings.GetLocalizedString("LanguageResource_AreaName_1"), cloudDetailInfo.Department));
            }

            if (!string.IsNullOrWhiteSpace(cloudDetailInfo.JobTitle))
            {
                vContent.Add(Tuple.Create<string, string>(LanguageSettings.GetLocalizedString("LanguageResource_JobTitle_1"), cloudDetailInfo.JobTitle));
            }

            if (cloudDetailInfo.Phones != null)
            {
                maxFieldSizes[0] = Math.Max(maxFieldSizes[0], cloudDetailInfo.Phones.Count);
                foreach (var subField in cloudDetailInfo.Phones)
                {
                    // FieldValueConverter receives an array whose second element is the field kind
                    // and third is the item's label, and returns the display label.
                    vContent.Add(Tuple.Create<string, string>(areaToTranslatedString.Convert(new object[] { null, ContactField.Phone, subField.Label }, null, null, null)?.ToString(), subField.Field));
                }
            }

            if (cloudDetailInfo.EmailAddresses != null)
            {
                maxFieldSizes[1] = Math.Max(maxFieldSizes[1], cloudDetailInfo.EmailAddresses.Count);
                foreach (var subField in cloudDetailInfo.EmailAddresses)
                {
                    vContent.Add(Tuple.Create<string, string>(areaToTranslatedString.Convert(new object[] { null, ContactField.Email, subField.Label }, null, null, null)?.ToString(), subField.Field));
                }
            }

            if (cloudDetailInfo.Urls != null)
            {
                maxFieldSizes[2] = Math.Max(maxFieldSizes[2], cloudDetailInfo.Urls.Count);
                foreach (var subField in cloudDetailInfo.Urls)
                {
                    vContent.Add(Tuple.Create<string, string>(areaToTranslatedString.Convert(new object[] { null, ContactField.Url, subField.Label }, null, null, null)?.ToString(), subField.Field));
                }
            }

            if (cloudDetailInfo.StreetAddresses != null)
            {
                maxFieldSizes[3] = Math.Max(maxFieldSizes[3], cloudDetailInfo.StreetAddresses.Count);
                foreach (var subField in cloudDetailInfo.StreetAddresses)
                {
                    // Address values are flattened to one line by AddressTextConverter, defined
                    // below.
                    vContent.Add(Tuple.Create<string, string>(areaToTranslatedString.Convert(new object[] { null, ContactField.Address, subField.Label }, null, null, null)?.ToString(), scanResultDataGrit.Convert(subField.Field, null, ContactField.Address, null)?.ToString()));
                }
            }

            if (cloudDetailInfo.Dates != null)
            {
                maxFieldSizes[4] = Math.Max(maxFieldSizes[4], cloudDetailInfo.Dates.Count);
                foreach (var subField in cloudDetailInfo.Dates)
                {
                    vContent.Add(Tuple.Create<string, string>(areaToTranslatedString.Convert(new object[] { null, ContactField.Date, subField.Label }, null, null, null)?.ToString(), subField.Field));
                }
            }

            if (cloudDetailInfo.RelatedNames != null)
            {
                maxFieldSizes[5] = Math.Max(maxFieldSizes[5], cloudDetailInfo.RelatedNames.Count);
                foreach (var subField in cloudDetailInfo.RelatedNames)
                {
                    vContent.Add(Tuple.Create<string, string>(areaToTranslatedString.Convert(new object[] { null, ContactField.Relate, subField.Label }, null, null, null)?.ToString(), subField.Field));
                }
            }

            // IM and profile counts are added per contact before taking the maximum: 2 IMs and 1
            // profile give 3 for that contact.
            int imPfCount = 0;
            if (cloudDetailInfo.IMs != null)
            {
                imPfCount += cloudDetailInfo.IMs.Count;
                foreach (var subField in cloudDetailInfo.IMs)
                {
                    vContent.Add(Tuple.Create<string, string>(areaToTranslatedString.Convert(new object[] { null, ContactField.InstantMessage, subField.Label }, null, null, null)?.ToString(), scanResultDataGrit.Convert(subField.Field, null, ContactField.InstantMessage, null)?.ToString()));
                }
            }

            if (cloudDetailInfo.Profiles != null)
            {
                imPfCount += cloudDetailInfo.Profiles.Count;
                foreach (var subField in cloudDetailInfo.Profiles)
                {
                    vContent.Add(Tuple.Create<string, string>(areaToTranslatedString.Convert(new object[] { null, ContactField.Profile, subField.Label }, null, null, null)?.ToString(), subField.User));
                }
            }

            maxFieldSizes[6] = Math.Max(maxFieldSizes[6], imPfCount);
            if (!string.IsNullOrWhiteSpace(cloudDetailInfo.Notes))
            {
                vContent.Add(Tuple.Create<string, string>(LanguageSettings.GetLocalizedString("Text_Description"), cloudDetailInfo.Notes));
            }
        }


        try
        {
            // Progress and the shared count move by the number of contacts, before either file is
            // written.
            CurrentPercent = CurrentPercent + (ulong)vContents.Count;
            totalCount = totalCount + (ulong)vContents.Count;
            UpdateFileCopyPercent?.Invoke(AvatarUtils.DIAT_SHOW_CONTACTFILE_NAME, CurrentPercent / expendPercent * 100.0);
        }
        catch
        {
        }

        // The CSV path is the contact file name with its extension replaced by .csv. It takes the
        // name list, the maximum counts and the parsed records, while the card export takes the
        // picture and name pairs with the field lists.
        ContactExporter.ExportContactsToCsv(Path.ChangeExtension(PathHelper.Combine(resource, AvatarUtils.DIAT_SHOW_CONTACTFILE_NAME), ".csv"), vTuples.Select(k => k.Item2).ToList(), maxFieldSizes, contactCards);
        ContactExporter.ExportCards(PathHelper.Combine(resource, AvatarUtils.DIAT_SHOW_CONTACTFILE_NAME), OptimizeLanguage.Csv_Tip_Title_LocalPath, LanguageSettings.GetLocalizedString("pub_LogFile_ChildType"), vTuples, vContents);

        contactCards.Clear();
        vTuples.Clear();
        vContents.Clear();
        return 0;
    }


    /// <summary>
    /// 保存到指定的路径中
    /// </summary>
    private static int CopyCalendarsField(IEnumerable<DiskFile> diskFiles, ref ulong totalCount)
    {
        // Cloud calendar export: one row per item, newest first, written to a single file in the
        // cloud calendar subfolder. The progress step matches the other table exports.
        List<string> titles = new List<string>();
        titles.Add(LanguageSettings.GetLocalizedString("Text_Name"));
        titles.Add(LanguageSettings.GetLocalizedString("pub_labels"));
        titles.Add(LanguageSettings.GetLocalizedString("Text_Status"));
        titles.Add(LanguageSettings.GetLocalizedString("Text_CreatedTime"));
        titles.Add(LanguageSettings.GetLocalizedString("pub_ImportTime"));
        titles.Add(LanguageSettings.GetLocalizedString("Text_Thumbnail"));
        titles.Add(LanguageSettings.GetLocalizedString("detail_Location"));
        titles.Add(OptimizeLanguage.Text_Urls);
        titles.Add(LanguageSettings.GetLocalizedString("Text_Description"));
        titles.Add(LanguageSettings.GetLocalizedString("pub_Text_Key"));

        List<List<string>> values = new List<List<string>>();

        // The import-time, thumbnail, location and key columns are written empty, and the
        // description column takes the raw Key text. Rows are newest first.
        foreach (var disk in diskFiles.OrderByDescending(k => k.Create_time))
        {
            List<string> value = new List<string>();
            value.Add(disk.FileName);
            value.Add(disk.TagName);
            // IsExist true gives the existing-file tip, and false gives the deleted-file tip.
            value.Add(disk.IsExist ? LanguageSettings.GetLocalizedString("Tip_ExistingFile") : LanguageSettings.GetLocalizedString("Tip_DeletedFile"));
            value.Add((DataParseHelper.TimestampToDataTime(disk.Create_time).Value.ToString("yyyy-MM-dd HH:mm")));
            value.Add(string.Empty);
            value.Add(string.Empty);
            value.Add(string.Empty);
            // ThumbnailUrl falls back to an empty string here, unlike in the local calendar
            // export.
            value.Add((disk.ThumbnailUrl ?? string.Empty));
            value.Add(disk.Key);
            value.Add(string.Empty);
            values.Add(value);
        }

        //创建目标目录
        string resauceDir = Path.Combine(PathManager.GetTargetFolder(), CacheFileFolderHandle(FileScanType.CalendarCloud, default(FolderType)));
        if (!Directory.Exists(resauceDir)) Directory.CreateDirectory(resauceDir);

        string distPath = PathHelper.Combine(resauceDir, AvatarUtils.DIAT_SHOW_CLOUDCALENDERFILE_NAME);
        try
        {
            CurrentPercent = CurrentPercent + (ulong)values.Count;
            totalCount = totalCount + (ulong)values.Count;
            UpdateFileCopyPercent?.Invoke(AvatarUtils.DIAT_SHOW_CLOUDCALENDERFILE_NAME, CurrentPercent / expendPercent * 100.0);
        }
        catch
        {
        }
        return ContactExporter.ExportCards(distPath, OptimizeLanguage.Csv_Title_Name, LanguageSettings.GetLocalizedString("pub_LogFile_ChildType"), titles, values);
    }


    /// <summary>
    /// Maps a scan type to the localized subfolder name under the target folder. Mail, mail
    /// attachments and archived attachments append an underscore and the folder type's name, so one
    /// scan type can spread across several folders. Unlisted types get an empty string, and
    /// Path.Combine with it returns the target folder itself.
    /// </summary>
    private static string CacheFileFolderHandle(FileScanType fileScanType, FolderType folderType)
    {
        string childType = string.Empty;
        switch (fileScanType)
        {
            case FileScanType.Mail:
                childType = LanguageSettings.GetLocalizedString("pub_ds_Mails") + "_" + DiskPathConverter.GetFolderTypeName(folderType);
                break;
            case FileScanType.Photo:
                childType = LanguageSettings.GetLocalizedString("pub_ds_Photos");
                break;
            case FileScanType.Video:
                childType = LanguageSettings.GetLocalizedString("pub_ds_Videos");
                break;
            case FileScanType.Details:
                childType = LanguageSettings.GetLocalizedString("pub_ds_Contacts");
                break;
            case FileScanType.Notes:
                childType = LanguageSettings.GetLocalizedString("pub_ds_Notes");
                break;
            case FileScanType.EmailAttachment:
                childType = LanguageSettings.GetLocalizedString("Text_d_MailAttachment") + "_" + DiskPathConverter.GetFolderTypeName(folderType);
                break;
            case FileScanType.CalendarCloud:
                childType = LanguageSettings.GetLocalizedString("pub_ds_ExchangeCalendar");
                break;
            case FileScanType.Calendar:
                childType = LanguageSettings.GetLocalizedString("pub_d_calendar");
                break;
            case FileScanType.Attachment_Archive:
                childType = LanguageSettings.GetLocalizedString("Cloud_DeletedAttachments") + "_" + DiskPathConverter.GetFolderTypeName(folderType);
                break;
            default:
                break;
        }

        return childType;
    }



    /// <summary>
    /// Copies source to destPath in 2 MiB chunks and returns quietly if the source is missing. If
    /// destPath already exists, it builds a new name from simpleName, index and the destination's
    /// extension using the format resource. It then recurses with index + 1, so suffixes 1, 2, 3
    /// and onward are tried until a free name is found.
    /// </summary>
    private static void CopyFile(string source, string destPath, string simpleName, int index)
    {
        if (!File.Exists(source))
        {
            return;
        }

        if (!File.Exists(destPath))
        {
            using (FileStream reader = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                long copiedSize = 0;
                using (FileStream writer = new FileStream(destPath, FileMode.Create, FileAccess.Write))
                {
                    int readSize = 0;
                    byte[] buffer = new byte[2097152];
                    // The cancel check runs after each read, so a cancel stops the loop before the
                    // next chunk is written.
                    while ((readSize = reader.Read(buffer, 0, buffer.Length)) > 0 && !IsCancelRequested())
                    {
                        copiedSize += readSize;
                        writer.Write(buffer, 0, readSize);
                    }
                }

                // A copy that was cancelled before reaching the source length is shredded, leaving
                // no partial file. A copy that finished before the cancel is kept.
                if (IsCancelRequested() && copiedSize < reader.Length)
                {
                    FileSystemTools.ShredFile(destPath);
                }
            }
        }
        else
        {
            string otherName = string.Format(VoIPWin.Language.REStrings.DIAT_EXTRA_FILAY_NAME_FORMAT, simpleName, index, PathHelper.GetExtension(destPath));
            string dest = Path.Combine(PathHelper.GetDirectoryName(destPath), otherName);
            CopyFile(source, dest, simpleName, index + 1);
        }
    }

    /// <summary>
    /// 是否暂停或取消
    /// </summary>
    private static bool PauseOrAbort()
    {
        // Parks the calling thread in 500 ms steps while paused. A cancel breaks out even while
        // paused, and the return value is simply the cancel flag.
        while (!IsCancelRequested() && IsPaused())
        {
            Thread.Sleep(500);
        }

        return IsCancelRequested();
    }

    #region export

    /// <summary>
    /// Takes effect at the worker's next PauseOrAbort check, not partway through a file.
    /// </summary>
    public static void Pause()
    {
        SetPaused(true);
    }

    public static void Resume()
    {
        SetPaused(false);
    }

    /// <summary>
    /// Requests cancellation and clears the pause, so a parked worker wakes and stops at its next
    /// check. Only if DiskFileOperations reports busy does it clear that flag and run
    /// ProcessHelper.StopHelper on a background task, so the caller does not wait for it.
    /// </summary>
    public static void StartRecovery()
    {
        SetPaused(false);
        SetCancelRequested(true);
        if (!DiskFileOperations.GetBusyFlag())
        {
            return;
        }

        DiskFileOperations.SetBusyFlag(false);
        Task.Factory.StartNew(() => ProcessHelper.StopHelper(), TaskCreationOptions.PreferFairness);
    }

    /// <summary>
    /// Must run before a new batch. A leftover cancel would end that batch at its first check.
    /// CurrentPercent is not reset here because each entry point resets it itself.
    /// </summary>
    public static void ResetState()
    {
        SetPaused(false);
        SetCancelRequested(false);
        expendPercent = 0;
    }

    #endregion
}

/// <summary>
/// The outcome of one recovery batch: the last engine code (0 or 9 success, -1 error, -2
/// stopped), how many files were saved and their total size.
/// </summary>
public sealed class FrameInfo
{
    /// <summary>
    /// The result code passed first to the constructor, returned by GetIndex.
    /// </summary>
    private readonly int index;
    /// <summary>
    /// The success byte total from the entry points, returned by GetFlags.
    /// </summary>
    private readonly ulong flags;

    public FrameInfo(int index, int count, ulong flags)
    {
        this.index = index;
        Count = count;
        this.flags = flags;
    }

    /// <summary>
    /// Number of items saved successfully.
    /// </summary>
    public int Count { get; }

    public int GetIndex()
    {
        return index;
    }

    public ulong GetFlags()
    {
        return flags;
    }
}

/// <summary>
/// Writes a contact's structured field as one line of text: an address list as its first
/// street item's parts, an instant-message list as its user names.
/// </summary>
public sealed class AddressTextConverter : System.Windows.Data.IValueConverter
{
    /// <summary>
    /// Only the first street item is used. Its parts are space-joined with blank ones skipped, so
    /// "A", "B", null, "C" and " " give "A B C". For an IM list, user names are space-joined,
    /// skipping null items and blank names. Any other input, including an empty address list, gives
    /// an empty string.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is List<StreetItem> streets && streets.Count > 0 && streets[0] != null)
        {
            StreetItem item = streets[0];
            return string.Join(" ", new[] { item.Street, item.City, item.State, item.PostalCode, item.Country }.Where(k => !string.IsNullOrWhiteSpace(k)));
        }
        if (value is List<InstantMessageItem> accounts)
        {
            return string.Join(" ", accounts.Where(k => k != null && !string.IsNullOrWhiteSpace(k.UserName)).Select(k => k.UserName));
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns Binding.DoNothing, so a two-way binding leaves its source unchanged.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return System.Windows.Data.Binding.DoNothing;
    }
}
