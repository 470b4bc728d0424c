using System;
using System.Collections.Generic;
using SytaRel.Models;

namespace ValbeRia.Models
{
    public enum PreviewStatus
    {
        None,
        Previewing,
        PreviewCompleted,
        PreviewFailed,
        Repairing
    }

    /// <summary>Which renderer shows a file; None means it cannot be previewed.</summary>
    public enum PreviewFormat
    {
        None,
        Image,
        Video,
        Audio,
        Text,
        Pdf,
        Office,
        Archive
    }

    public enum PreviewFailReason
    {
        None,
        NotSupport,
        SizeLimit,
        NotAvailable
    }

    /// <summary>Why a suggested file was suggested, from its tag type.</summary>
    public enum SuggestReason
    {
        None,
        TagArtist,
        TagCamera,
        TagEditor
    }

    /// <summary>The entry list of a previewed archive.</summary>
    public class ArchiveInfo
    {
        public int Count { get; set; }

        public List<DiskBase> ArchiveDatas { get; set; }
    }

    /// <summary>
    /// The found file the preview window shows, with the state of its preview. PreviewContent is
    /// the text of a text file, or the path of the file the view shows or plays.
    /// </summary>
    public class PreviewDiskFile : BindBase
    {
        private DiskFile diskFile;
        private PreviewStatus previewStatus;
        private PreviewFormat previewFormat;
        private PreviewFailReason failReason;
        private SuggestReason suggestReason;
        private string previewContent;
        private string repairPath;
        private ArchiveInfo archiveInfo;
        private bool displayBuy;
        private bool hasRepaired;
        private bool isSimilar;

        public DiskFile DiskFile
        {
            get { return diskFile; }
            set { diskFile = value; RaisePropertyChanged(nameof(DiskFile)); }
        }

        public PreviewStatus PreviewStatus
        {
            get { return previewStatus; }
            set { previewStatus = value; RaisePropertyChanged(nameof(PreviewStatus)); }
        }

        public PreviewFormat PreviewFormat
        {
            get { return previewFormat; }
            set { previewFormat = value; RaisePropertyChanged(nameof(PreviewFormat)); }
        }

        public PreviewFailReason FailReason
        {
            get { return failReason; }
            set { failReason = value; RaisePropertyChanged(nameof(FailReason)); }
        }

        public SuggestReason SuggestReason
        {
            get { return suggestReason; }
            set { suggestReason = value; RaisePropertyChanged(nameof(SuggestReason)); }
        }

        public string PreviewContent
        {
            get { return previewContent; }
            set { previewContent = value; RaisePropertyChanged(nameof(PreviewContent)); }
        }

        /// <summary>The repaired copy shown instead of the found file, when there is one.</summary>
        public string RepairPath
        {
            get { return repairPath; }
            set { repairPath = value; RaisePropertyChanged(nameof(RepairPath)); }
        }

        public ArchiveInfo ArchiveInfo
        {
            get { return archiveInfo; }
            set { archiveInfo = value; RaisePropertyChanged(nameof(ArchiveInfo)); }
        }

        public bool DisplayBuy
        {
            get { return displayBuy; }
            set { displayBuy = value; RaisePropertyChanged(nameof(DisplayBuy)); }
        }

        public bool HasRepaired
        {
            get { return hasRepaired; }
            set { hasRepaired = value; RaisePropertyChanged(nameof(HasRepaired)); }
        }

        /// <summary>True when the file was chosen from the similar-files list.</summary>
        public bool IsSimilar
        {
            get { return isSimilar; }
            set { isSimilar = value; RaisePropertyChanged(nameof(IsSimilar)); }
        }

        /// <summary>Set once the selection moved on; workers drop the results of this preview.</summary>
        public bool IsCanceled { get; set; }

        /// <summary>When set, the next preview pass extracts afresh and clears earlier output.</summary>
        public bool IsRepairing { get; set; }

        public DateTime StartTime { get; set; }
    }
}
