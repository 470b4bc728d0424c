namespace SytaRel.Models
{
    /// <summary>
    /// File category. The names are written into the type tree's paths. The categories run without
    /// a gap from BPhoto to JNoExtension; AllType and DDatabase lie outside that range.
    /// </summary>
    public enum FolderType
    {
        AllType,
        BPhoto,
        CVideo,
        Document,
        DocumentEx,
        EAudio,
        FArchive,
        GEmail,
        HWeb,
        IOther,
        JNoExtension,
        DDatabase,
        Executable,
        Data,
        Disk,
        Font
    }

    public enum DiskPartitionType
    {
        None,
        Partition,
        Disk,
        SDCard,
        AllLocal,
        External,
        Desktop,
        Document,
        ReycleBin,
        Backup,
        Cloud,
        ICloudDisk,
        ICloudPhoto,
        ICloudVideo,
        ICloudNoteAttach,
        ICloudCalendarAttach,
        ClearRecycle,
        ROOT,
        Default,
        Latest
    }

    /// <summary>
    /// How the scan engine found a file.
    /// </summary>
    public enum FileScanType
    {
        FILE_INFO_JSON_SCAN,
        FILE_INFO_SIG_SCAN,
        FILE_INFO_THUMB_SCAN,
        FILE_INFO_BACKUP_SCAN,
        FILE_INFO_MP4_SCAN,
        ICLOUD_PHOTO_SCAN,
        ICLOUD_VIDEO_SCAN,
        DeepScan,
        MergeScan,
        GoogleCloud,
        OneDriveCloud,
        Diff,
        StandardCopy,
        Text,
        FastCopy,
        Pdf
    }

    public enum TagsType
    {
        None,
        LastEditor,
        Camera,
        Artists
    }
}
