/*
 * Groups disk files for a quick analysis: DiskFileBuckets keeps the source list and four
 * DiskFileBucket objects of kinds 0 to 3, the first two with four sub-group counters and the last
 * two with none. AddFile deduplicates files by Id and keeps a running byte total per bucket.
 */
using System.Collections.Generic;
using SytaRel.Models;

/// <summary>
/// 将磁盘文件分到四个分组中
/// </summary>
internal sealed class DiskFileBuckets
{
    private readonly List<DiskFile> files;
    private readonly DiskFileBucket firstBucket;
    private readonly DiskFileBucket secondBucket;
    private readonly DiskFileBucket thirdBucket;
    private readonly DiskFileBucket fourthBucket;

    internal DiskFileBuckets(List<DiskFile> files)
    {
        this.files = files;
        firstBucket = new DiskFileBucket(0, 4);
        secondBucket = new DiskFileBucket(1, 4);
        thirdBucket = new DiskFileBucket(2, 0);
        fourthBucket = new DiskFileBucket(3, 0);
    }

    internal List<DiskFile> GetFiles()
    {
        return files;
    }

    internal DiskFileBucket GetFirstBucket()
    {
        return firstBucket;
    }

    internal DiskFileBucket GetSecondBucket()
    {
        return secondBucket;
    }

    internal DiskFileBucket GetThirdBucket()
    {
        return thirdBucket;
    }

    internal DiskFileBucket GetFourthBucket()
    {
        return fourthBucket;
    }

    /// <summary>
    /// The fourth bucket is not consulted, so files only in it leave this false.
    /// </summary>
    internal bool HasAnyItems()
    {
        return GetFirstBucket().Count > 0 || GetSecondBucket().Count > 0 || GetThirdBucket().Count > 0;
    }
}

/// <summary>
/// One group of the quick analysis: its files (each once) and their total size; the index a file
/// is added under counts it in one of the group's sub-groups.
/// </summary>
public sealed class DiskFileBucket : TS.MvvmLight.ViewModelBase
{
    private readonly List<DiskFile> files = new List<DiskFile>();
    private readonly HashSet<int> fileIds = new HashSet<int>();
    private readonly int[] groupCounts;
    private bool isSelected;

    internal DiskFileBucket(int kind, int groupCount)
    {
        Kind = kind;
        groupCounts = new int[groupCount];
    }

    public int Kind { get; }

    public List<DiskFile> Files => files;

    public int Count => files.Count;

    public long TotalBytes { get; private set; }

    public bool HasFiles => files.Count > 0;

    public bool IsSelected
    {
        get { return isSelected; }
        set
        {
            if (isSelected != value)
            {
                isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
    }

    internal void AddFile(DiskFile file, int groupIndex)
    {
        // The sub-group is counted before the duplicate check, so re-adding a file still raises
        // its counter: adding Id 7 (100 bytes) twice under index 1 gives Count 1, TotalBytes 100
        // and a counter of 2. Out-of-range indexes, and every index in the third and fourth
        // buckets, are ignored, but the file is still added.
        if (groupIndex >= 0 && groupIndex < groupCounts.Length)
        {
            groupCounts[groupIndex]++;
        }
        if (fileIds.Add(file.Id))
        {
            files.Add(file);
            // A file with no Size adds 0; changes to Files, Count and TotalBytes raise no property
            // notification.
            TotalBytes += (long)(file.Size ?? 0);
        }
    }
}
