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
        History,
        Desktop,
        Downloads,
        Photos,
        Music,
        Videos,
        Checklist,
        Mail,
        Archive,
        VoiceMessage,
        Picture,
        Mp4,
        Movie,
        Mp3,
        OtherMedia,
        Doc,
        Xls,
        Ppt,
        Txt,
        Shooting,
        NotePhone,
        VxNote,
        QQNote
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
        UNKNOWN,
        LostFoundPartition,
        EXFAT,
        HFS,
        NTFS,
        NTFS_BAK,
        LostPartition,
        CDVD,
        FAT,
        HFS_BAK,
        ReFS,
        SystemPartition,
        GPTReserved,
        LFS,
        XFS,
        FSOther,
        UnFormat,
        RAW,
        General,
        DynamicLogic,
        DiskGroup,
        CloudDrive,
        iCloud,
        NAS,
        RawDisk,
        Folder,
        LocalPartition,
        ExternalDeviceOneKeyRecoveryVHD,
        BHDPartition,
        KnownPartition,
        WPartition,
        RecoveryPartition,
        EFISystemPartition,
        CvSPartition,
        Custom,
        FolderEachFile,
        FileDataBase,
        UnknownLostPartition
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
        DiskFile,
        SpecificFile,
        MultiScan,
        Deep_FileType,
        Raw_Mp3,
        Raw_M4A,
        Raw_WAV,
        Thumbnail,
        ThumbnailVideo,
        ThumbnailAudio,
        ImageThumbnail,
        MusicFileTag,
        ImageFeature,
        ImageFeatureFloat,
        AttributeInference,
        Nima,
        EnhancedVideo,
        ScanType_0x21 = 0x21,
        ScanType_0x24 = 0x24,
        ScanType_0x27 = 0x27,
        ScanType_0x6E = 0x6E
    }

    public enum TagsType
    {
        None,
        LastEditor,
        Camera,
        Artists,
        Picture,
        Video,
        Music
    }
}
