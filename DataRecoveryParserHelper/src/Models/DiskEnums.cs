namespace SytaRel.Models
{
    /// <summary>
    /// A partition's file system. NTFS to FAT64 (3 to 7) are the ones Windows reads itself.
    /// </summary>
    public enum FileSystemType
    {
        Unknown,
        NoPartition,
        Unallocated,
        NTFS,
        FAT12,
        FAT16,
        FAT32,
        FAT64,
        REFS,
        EXT2,
        Reiserfs,
        UFS,
        XFS,
        HFS_VHFS,
        APFS,
        APFS_CS,
        APFS_Encrypted,
        Uninitialized
    }

    public enum BitLockerStatus
    {
        None,
        Locked,
        LockedAndNoAccess,
        ProcessingEncryption,
        BITLOCKER_STATUS_LIMITEDACCESS,
        BITLOCKER_STATUS_HWENCRYPTED
    }

    public enum DiskType
    {
        DEFAULT,
        HDD,
        SATA,
        SAS,
        NVMe,
        UDISK,
        FLASH_DRIVES,
        MEMORY_CARD,
        VIRTUAL_MACHINE,
        Image,
        LIGHTING_C,
        UEFI
    }

    /// <summary>
    /// How a found file's preview can be made.
    /// </summary>
    public enum FileDecode
    {
        None,
        NativeShell,
        YesDicom,
        Failure
    }

    public enum DeviceDiscSearchViewResultType
    {
        None,
        checkout
    }

    public enum HisSource
    {
        Current,
        History
    }

    /// <summary>
    /// The intent the help chat service tags a question with.
    /// </summary>
    public enum IntentType
    {
        None,
        Photo,
        Video,
        Document,
        Audio,
        Archive,
        Email,
        Web,
        Other
    }
}
