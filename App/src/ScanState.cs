/*
 * Holds the settings, flags and counters of a scan as process-wide static state that any code can
 * read or write through getters and setters. Only scannedBytes uses Interlocked reads and writes;
 * the other fields are plain static fields with no locking. ResetState zeroes the counters and
 * clears the partition, folder and path selections before another use. It leaves the flags and
 * modes unchanged, including isScanning, isCancelled, scan target, list and scan type, scan
 * status, deep scan, file system, start time and last update time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SytaRel.Models;
using App;

public static class ScanState
{
    /// <summary>
    /// ResetState does not clear this, so callers set it afresh for each scan.
    /// </summary>
    private static DateTime startTime;
    /// <summary>
    /// Neither flag is cleared by ResetState; callers must reset them themselves.
    /// </summary>
    private static bool isScanning, isCancelled;
    private static NodeKind scanTarget;
    /// <summary>
    /// Nullable, so that "no folder type chosen" stays distinct from every enum value; ResetState
    /// sets it back to null.
    /// </summary>
    private static FolderType? selectedFolderType;
    private static string selectedPath;
    private static ListLayout listType;
    private static TaskState scanStatus;
    private static ScanMode scanType;
    private static DiskPartitionType partitionType;
    private static bool isEnhancedVideoScan;
    private static bool isDiskLoaded;
    /// <summary>
    /// GetPartitions hands out this same list reference, so callers share and can change one list.
    /// ResetState sets it to null, so readers must allow for null.
    /// </summary>
    private static List<DiskPartition> partitions;
    private static FileSystemType fileSystem;
    /// <summary>
    /// Neither flag is cleared by ResetState.
    /// </summary>
    private static bool isLostPartition, isDeepScan;
    private static DateTime lastUpdateTime;
    /// <summary>
    /// Unlike scannedBytes, these are plain fields, so a Get followed by a Set is not atomic; code
    /// that updates them from several threads needs its own locking.
    /// </summary>
    private static int fileCount, directoryCount, errorCount, skippedCount, progressValue, progressMax, scanDepth, retryCount, passCount, chunkSize, itemCount, failedCount;
    private static bool isPaused;
    private static int readCount, writeCount, changeCount;
    /// <summary>
    /// Accessed through Interlocked so that readers never see a torn 64-bit value, even in a 32-bit
    /// process.
    /// </summary>
    private static long scannedBytes;
    public static DateTime StartTime { get { return startTime; } set { startTime = value; } }
    public static bool GetIsScanning() { return isScanning; }
    public static void SetIsScanning(bool value) { isScanning = value; }
    public static bool GetIsCancelled() { return isCancelled; }
    public static void SetIsCancelled(bool value) { isCancelled = value; }
    public static NodeKind GetScanTarget() { return scanTarget; }
    public static void SetScanTarget(NodeKind value) { scanTarget = value; }
    public static FolderType? GetSelectedFolderType() { return selectedFolderType; }
    public static void SetSelectedFolderType(FolderType? value) { selectedFolderType = value; }
    public static string GetSelectedPath() { return selectedPath; }
    public static void SetSelectedPath(string value) { selectedPath = value; }
    public static ListLayout ListType { get { return listType; } set { listType = value; } }
    public static TaskState ScanStatus { get { return scanStatus; } set { scanStatus = value; } }
    public static ScanMode ScanType { get { return scanType; } set { scanType = value; } }
    public static DiskPartitionType GetPartitionType() { return partitionType; }
    public static void SetPartitionType(DiskPartitionType value) { partitionType = value; }
    public static bool IsEnhancedVideoScan { get { return isEnhancedVideoScan; } set { isEnhancedVideoScan = value; } }
    public static bool GetIsDiskLoaded() { return isDiskLoaded; }
    public static void SetIsDiskLoaded(bool value) { isDiskLoaded = value; }
    public static List<DiskPartition> GetPartitions() { return partitions; }
    public static void SetPartitions(List<DiskPartition> value) { partitions = value; }
    public static FileSystemType GetFileSystem() { return fileSystem; }
    public static void SetFileSystem(FileSystemType value) { fileSystem = value; }
    public static bool IsLostPartition { get { return isLostPartition; } set { isLostPartition = value; } }
    public static bool GetIsDeepScan() { return isDeepScan; }
    public static void SetIsDeepScan(bool value) { isDeepScan = value; }
    public static DateTime GetLastUpdateTime() { return lastUpdateTime; }
    public static void SetLastUpdateTime(DateTime value) { lastUpdateTime = value; }
    public static int GetFileCount() { return fileCount; }
    public static void SetFileCount(int value) { fileCount = value; }
    public static int GetDirectoryCount() { return directoryCount; }
    public static void SetDirectoryCount(int value) { directoryCount = value; }
    public static int GetErrorCount() { return errorCount; }
    public static void SetErrorCount(int value) { errorCount = value; }
    public static int GetSkippedCount() { return skippedCount; }
    public static void SetSkippedCount(int value) { skippedCount = value; }
    public static int GetProgressValue() { return progressValue; }
    public static void SetProgressValue(int value) { progressValue = value; }
    public static int GetProgressMax() { return progressMax; }
    public static void SetProgressMax(int value) { progressMax = value; }
    public static int GetScanDepth() { return scanDepth; }
    public static void SetScanDepth(int value) { scanDepth = value; }
    public static int GetRetryCount() { return retryCount; }
    public static void SetRetryCount(int value) { retryCount = value; }
    public static int GetPassCount() { return passCount; }
    public static void SetPassCount(int value) { passCount = value; }
    public static int GetChunkSize() { return chunkSize; }
    public static void SetChunkSize(int value) { chunkSize = value; }
    public static int GetItemCount() { return itemCount; }
    public static void SetItemCount(int value) { itemCount = value; }
    public static int GetFailedCount() { return failedCount; }
    public static void SetFailedCount(int value) { failedCount = value; }
    public static bool GetIsPaused() { return isPaused; }
    public static void SetIsPaused(bool value) { isPaused = value; }
    public static int GetReadCount() { return readCount; }
    public static void SetReadCount(int value) { readCount = value; }
    public static int GetWriteCount() { return writeCount; }
    public static void SetWriteCount(int value) { writeCount = value; }
    public static int GetChangeCount() { return changeCount; }
    public static void SetChangeCount(int value) { changeCount = value; }
    /// <summary>
    /// Interlocked.Read returns all 64 bits in one atomic read.
    /// </summary>
    public static long GetScannedBytes() { return Interlocked.Read(ref scannedBytes); }
    public static void SetScannedBytes(long value) { Interlocked.Exchange(ref scannedBytes, value); }
    /// <summary>
    /// 清空各种静态参数，防止供其他地方调用时的乱象
    /// </summary>
    public static void ResetState()
    {
        // Any exception is swallowed, so a failure partway leaves the remaining fields unchanged
        // with no sign of it.
        try
        {
            // The counters are zeroed directly on their fields. The later resets go through
            // setters, which have the same effect because the setters only assign.
            scannedBytes = 0;
            passCount = 0;
            chunkSize = 0;
            itemCount = 0;
            directoryCount = 0;
            errorCount = 0;
            skippedCount = 0;
            progressValue = 0;
            progressMax = 0;
            scanDepth = 0;
            retryCount = 0;
            failedCount = 0;
            isPaused = false;
            readCount = 0;
            writeCount = 0;
            changeCount = 0;
            // default(DiskPartitionType) is the enum's zero value.
            SetPartitionType(default(DiskPartitionType));
            SetPartitions(null);
            SetFileCount(0);
            // Null here means that no folder type is selected.
            SetSelectedFolderType(null);
            // Readers of GetSelectedPath must allow for null after a reset.
            SetSelectedPath(null);
        }
        catch
        {
        }
    }
}
