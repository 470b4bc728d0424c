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
        DDatabase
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
        ExternalDisk,
        Folder,
        SelectedFolder,
        LostPartition,
        LostDisk,
        MacTimemachine,
        DynamicVhd,
        DeletedRaid,
        RawRaid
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
        DiskImage,
        IOS,
        NAS_SMB,
        NAS_NFS,
        NAS_AFP,
        Mail,
        Photo,
        Video,
        EmailAttachment,
        Attachment_Archive,
        Details,
        Notes,
        CalendarCloud,
        Calendar,
        Restore
    }

    public enum TagsType
    {
        None,
        LastEditor,
        Camera,
        Artists
    }
}
