/*
 * Backs the scan page: keeps six file-type entries, five checked at start, counts the checked
 * ones, and on start turns the checked set into the shared file-type filter before messaging the
 * view to begin. The type-changed command must run after checkbox edits to keep ScanTypeCount and
 * SelectedType in step with the list.
 */
using System.Collections.Generic;
using System.Linq;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using SytaRel.Helper;
using SytaRel.Models;

public sealed class ScanPageViewModel : ViewModelBase
{
    private FileTypeFilterEx selectedType;

    private readonly List<FileTypeFilterEx> scanTypes = new List<FileTypeFilterEx>
    {
        new FileTypeFilterEx { Name = FolderType.CVideo, IsSelected = true },
        new FileTypeFilterEx { Name = FolderType.BPhoto, IsSelected = true },
        new FileTypeFilterEx { Name = FolderType.EAudio, IsSelected = true },
        new FileTypeFilterEx { Name = FolderType.Document, IsSelected = true },
        new FileTypeFilterEx { Name = FolderType.FArchive, IsSelected = true },
        new FileTypeFilterEx { Name = FolderType.IOther, IsSelected = false },
    };
    /// <summary>
    /// Starts at 5 to match the five entries checked in scanTypes, so the two must change together.
    /// </summary>
    private int scanTypeCount = 5;

    /// <summary>选择扫描文件类型命令</summary>
    public DelegateCommand ExecuteFileTypeChanged =>
        new DelegateCommand(() =>
        {
            // SelectedType is the checked entry only when exactly one is checked; with just BPhoto
            // checked it is that entry, with zero or two checked it is null.
            ScanTypeCount = ScanTypes.Count(m => m.IsSelected);
            SelectedType = ScanTypeCount == 1 ? ScanTypes.FirstOrDefault(m => m.IsSelected) : null;
        });

    /// <summary>点击开始扫描命令</summary>
    public DelegateCommand ExecuteStartScan =>
        new DelegateCommand(() =>
        {
            ProcessHelper.LogInfo("ExecuteStartScan");
            try
            {
                // The filter dictionary is static and shared, so it is cleared first; when every
                // type is checked it stays empty after this block.
                DataParseHelper.FileTypeFilterDic.Clear();
                AnalyticsReporter2.GetFileFilterExplanation(ScanTypes, false);
                if (!ScanTypes.All(m => m.IsSelected))
                {
                    foreach (FileTypeFilterEx curModel in ScanTypes.Where(m => m.IsSelected))
                    {
                        // Archive also pulls in Zip, Exe and Info; with CVideo and FArchive
                        // checked the keys end up CVideo, Zip, Exe, Info, FArchive in that order.
                        if (curModel.Name == FolderType.FArchive)
                        {
                            DataParseHelper.FileTypeFilterDic.Add(FolderType.Zip, 0);
                            DataParseHelper.FileTypeFilterDic.Add(FolderType.Exe, 0);
                            DataParseHelper.FileTypeFilterDic.Add(FolderType.Info, 0);
                        }
                        if (!DataParseHelper.FileTypeFilterDic.ContainsKey(curModel.Name))
                        {
                            DataParseHelper.FileTypeFilterDic.Add(curModel.Name, 0);
                        }
                    }
                }
            }
            catch
            {
            }
            // Sent even when building the filter threw, because the catch above swallows the
            // error; the message and the token are the same ViewAction value.
            Messenger.Default.Send(ViewAction.StartScan, ViewAction.StartScan);
        });

    /// <summary>点击开始扫描后终止的命令(打开tips)</summary>
    public DelegateCommand ExecuteCancelStartScan =>
        new DelegateCommand(() =>
        {
            // Clears the cancel flag, partition type and enhanced video scan in the shared
            // ScanState, then reports the selection with true where the start command passes
            // false.
            ScanState.SetIsCancelled(false);
            ScanState.SetPartitionType(DiskPartitionType.None);
            ScanState.IsEnhancedVideoScan = false;
            AnalyticsReporter2.GetFileFilterExplanation(ScanTypes, true);
            Messenger.Default.Send(ViewAction.CancelTipsType, ViewAction.CancelTipsType);
        });

    /// <summary> 打开小内存弹窗 </summary>
    public DelegateCommand ExecuteOpenSmallMemory => new DelegateCommand(() => AnalyticsReporter.RefreshAccount());

    /// <summary> 小内存指南 </summary>
    public DelegateCommand ExecuteSmallMemoryGuide =>
        new DelegateCommand(() => AnalyticsReporter2.GPUUsageEvent(EventCategory.UserOperation, AnalyticsEvent.UserOperation_LowMemGuide, "LowMemoryGuideDocument.html"));

    /// <summary>所有文件类型</summary>
    public List<FileTypeFilterEx> ScanTypes => scanTypes;

    /// <summary>选中的文件类型数量，不为1时，SelectedType 为null</summary>
    public int ScanTypeCount
    {
        get => scanTypeCount;
        set
        {
            if (scanTypeCount != value)
            {
                scanTypeCount = value;
                RaisePropertyChanged(nameof(ScanTypeCount));
            }
        }
    }

    /// <summary>  如果只选中了某一个，不为null，否则为null </summary>
    public FileTypeFilterEx SelectedType
    {
        get => selectedType;
        set
        {
            if (selectedType != value)
            {
                selectedType = value;
                RaisePropertyChanged(nameof(SelectedType));
            }
        }
    }
}

/// <summary>
/// One file type of the scan page: its category and whether it is checked.
/// </summary>
public sealed class FileTypeFilterEx : SelectedBindBase
{
    /// <summary>
    /// Hides the inherited Name with one typed as FolderType, which the start command compares and
    /// uses as the dictionary key.
    /// </summary>
    public new FolderType Name { get; set; }
}
