/*
 * Defines the application's named value sets, most of them byte-backed so a field or marshaled
 * value takes one byte. Members without an explicit value are numbered from zero in declaration
 * order. A field left at its default therefore holds the first member, and inserting or reordering
 * members shifts the numbers of every member after them. ErrorCode is the only set with explicit
 * numbers, which fall in bands: negatives, a run from 0 to 50, then 1000, 1800 and 1900 onward.
 */
namespace App
{
    /// <summary>
    /// Being byte-backed caps the set at 256 values; None is 0, so an unset field reads as None.
    /// </summary>
    public enum ErrorKind : byte
    {
        None,
        CodeError,
        NetError,
    }

    /// <summary>
    /// Int-backed, with values running 0 to 8 in declaration order; the G_, O_ and B_ prefixes each
    /// group three members.
    /// </summary>
    public enum ProductHint
    {
        G_Recovery,
        G_Easy,
        G_Price,
        O_HardtoFind,
        O_Missing,
        O_Price,
        B_CantFind,
        B_CantOpen,
        B_Price,
    }

    /// <summary>
    /// Values run from None at 0 to History at 9, so any stored or compared number depends on this
    /// order.
    /// </summary>
    public enum ScanTask : byte
    {
        None,
        Scan,
        ScanNAS,
        ScaniCloud,
        RepairFile,
        CreateMirror,
        Menu,
        FileList,
        Home,
        History,
    }

    /// <summary>
    /// There is no None member, so a default-initialized field is FastScan (0).
    /// </summary>
    public enum ScanMode : byte
    {
        FastScan,
        CombineScan,
    }

    /// <summary>
    /// FollowSystem is 0, so an unset theme field means following the system setting.
    /// </summary>
    public enum ThemeMode
    {
        FollowSystem,
        Light,
        Dark,
    }

    /// <summary>
    /// Success is 0 and is also the default. Failed (8) is last, so a specific outcome inserted
    /// before it changes Failed's number.
    /// </summary>
    public enum OperationResult
    {
        Success,
        Partial,
        DeviceNotFound,
        AccessDenied,
        OpenFailed,
        TimedOut,
        InvalidResult,
        ToolMissing,
        Failed,
    }

    public enum SuggestionKind : byte
    {
        None,
        Suggest,
        Similar,
    }

    public enum DownloadAction : byte
    {
        None,
        Download,
        Burn,
    }

    public enum TaskEvent : byte
    {
        None,
        Start,
        PartFail,
        RaidFail,
        DeviceReconnect,
        DeviceDisconnect,
        ScanComplete,
    }

    public enum SpaceIssue : byte
    {
        None,
        NoEnoughSpace,
        NoCanReadWrite,
        SourcePartition,
    }

    /// <summary>
    /// Null is the zero member, so an unset rating reads as Null rather than as any grade.
    /// </summary>
    public enum QualityRating
    {
        Null,
        Great,
        Okay,
        Bad,
    }

    public enum NodeKind : byte
    {
        Folder,
        TypeFolder,
    }

    /// <summary>
    /// The default value is CanRecovery (0), not a neutral state.
    /// </summary>
    public enum PreviewState : byte
    {
        CanRecovery,
        UnablePreview,
        NotOpen,
    }

    /// <summary>
    /// Exporting is 0, so an unset status reads as an export in progress.
    /// </summary>
    public enum TransferStatus : byte
    {
        Exporting,
        Importing,
        ExportSuccess,
        ExportFailed,
        ImportSuccess,
        ImportFailed,
    }

    public enum CopyMode : byte
    {
        None,
        Content,
        Copy,
    }

    public enum ProgressKind : byte
    {
        None,
        RepairProgress,
        HistoryProgress,
        DiscountCodeExit,
        FreeBuy,
    }

    /// <summary>
    /// Int-backed with 46 members, numbered from 0 (Register_Titlebar) to 45 (Package_Default). A
    /// member added anywhere but the end renumbers every member after it.
    /// </summary>
    public enum PromoPlacement
    {
        Register_Titlebar,
        Register_Menu,
        Register_Upgrade,
        Register_Tray,
        Register_Other,
        Register,
        Upgrade_Unlock,
        Upgrade_Recover_Scan,
        Upgrade_Recover_Preview,
        Upgrade_Recover_ForYou,
        Upgrade_Recover_Similar,
        Upgrade_Recover_Search,
        Upgrade_Recover_RightClick,
        Upgrade_Repair_BottomButton,
        Upgrade_Repair_Preview,
        Upgrade_PE,
        Upgrade_Unlock_BitLocker,
        Coupon_Titlebar,
        Coupon_UpgradeClose,
        Coupon_UpgradeAuto,
        Coupon_UpgradePassive,
        MultiPC_Titlebar,
        MultiPC_Home,
        Retention_Close,
        Direct_Titlebar,
        Direct_Menu,
        Direct_Tray,
        Direct_Preview,
        Direct_Free_ConRecover,
        Direct_Free_Unlock,
        Direct_Free_RecoverRepair,
        Coupon_Free_ConRecover,
        Coupon_Free_Unlock,
        Coupon_Free_RecoverRepair,
        Coupon_Free_Close,
        Package_UltDataiOS,
        Package_UltDataAndroid,
        Package_UltDataWhatsApp,
        Package_UltDataLine,
        Direct_BenefitCard,
        Upgrade_Recover_AIReport,
        FileAnalysis,
        Upgrade_Recover_Button,
        Upgrade_PC,
        Upgrade_PCMenu,
        Package_Default,
    }

    /// <summary>
    /// MAX_CLOUD_TYPE gets value 3, equal to the count of the three services before it. A service
    /// inserted before it raises it to 4, keeping the two equal.
    /// </summary>
    public enum CloudService
    {
        GOOGLE_DRIVE,
        DROPBOX,
        ONE_DRIVE,
        MAX_CLOUD_TYPE,
    }

    public enum ViewMode : byte
    {
        TreeView,
        Search,
        Progress,
    }

    /// <summary>
    /// Unlike the other sets, None is last (3) and Manual is 0, so a default-initialized field
    /// means Manual, not None.
    /// </summary>
    public enum RefreshMode : byte
    {
        Manual,
        Auto,
        AutoAfterManual,
        None,
    }

    public enum TemplateSource : byte
    {
        Predefined,
        Customer,
        AIHelper,
    }

    /// <summary>
    /// A member with an explicit value keeps its number if its neighbours move, while the trailing
    /// unnumbered members continue counting from the last explicit one.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// ERROR_NO is 0, so the default of an ErrorCode field means no error; the three negative
        /// codes sit below it.
        /// </summary>
        ERROR_MEMORY_OUT = -3,
        ERROR_DISKINFO_NULL = -2,
        ERROR_PARTITION_NULL = -1,
        ERROR_NO = 0,
        ERROR_INVALID_PARAMS = 1,
        ERROR_FAIL_TO_INIT = 2,
        ERROR_FAIL_TO_READ = 3,
        ERROR_DEVICE_NOT_OPEN = 4,
        ERROR_FILESYSTEM_FORMAT_INVALID = 5,
        ERROR_FAIL_TO_WRITE = 6,
        ERROR_STOP_SCAN = 7,
        ERROR_EXCUTE_COM = 8,
        ERROR_FILE_NOT_COMPLETE = 9,
        ERROR_UNKNOWN_BLOCK = 10,
        ERROR_DEVICE_NOT_FIND = 11,
        ERROR_STOP_RECOVERY = 12,
        ERROR_FAIL_TO_DECODE_BLOCK = 13,
        ERROR_FAIL_TO_DECRYPT_BLOCK = 14,
        ERROR_CANCEL_INPUT_PASSWORD = 15,
        ERROR_NO_NEED_SCAN = 16,
        ERROR_READ_TO_END = 17,
        ERROR_ENUM_DEVICE_TIMEOUT = 18,
        ERROR_READ_FROM_T2 = 19,
        ERROR_VOLUEM_NOT_EXIST = 20,
        ERROR_DEVICE_OPEN_FAIL = 21,
        ERROR_MEMORY_ALLOC_FAIL = 22,
        ERROR_WMI_EXECUTE_FAIL = 23,
        ERROR_FAIL_TO_OPEN_FILE = 24,
        ERROR_FAIL_TO_READ_LOCKED_VOLUME = 25,
        ERROR_SCAN_EXCEPTION = 26,
        ERROR_CLOUD_REFRESH_TOKEN_FAIL = 27,
        ERROR_CLOUD_LOGIN_TIMEOUT = 28,
        ERROR_CLOUD_LOGIN_FAIL = 29,
        ERROR_CLOUD_NOT_LOGIN = 30,
        ERROR_CLOUD_UPLOAD_FAIL = 31,
        ERROR_CLOUDE_SCAN_FAIL = 32,
        ERROR_CLOUD_DOWNLOAD_FAIL = 33,
        ERROR_CLOUD_GET_INFO_FAIL = 34,
        ERROR_JSON_PARSE_FAIL = 35,
        ERROR_CLOUD_NOT_AUTH = 36,
        ERROR_CLOUD_ACCOUNT_LOCKED = 37,
        ERROR_SERIAL_FAIL = 38,
        ERROR_DESERIAL_FAIL = 39,
        ERROR_CLOUD_TYPE = 40,
        ERROR_CONTROL_STATUS = 41,
        ERROR_CLOUD_ACCOUNT_PASSWORD_INCORRECT = 42,
        ERROR_CLOUD_TWO_FACTOR_AUTHENTICATION = 43,
        ERROR_CLOUD_TWO_FACTOR_VERIFICATION = 44,
        ERROR_CLOUD_VERIFICATION_CODE_INCORRECT = 45,
        ERROR_CLOUD_VERIFICATION_CODE_INCORRECT_MANY = 46,
        ERROR_CLOUD_VERIFICATION_CODE_SEND_TOO_MANY = 47,
        ERROR_CLOUD_VERIFICATION_CODE_GENERATION_COOLING = 48,
        ERROR_CLOUD_GET_THUMBNAIL_FAIL = 49,
        ERROR_CLOUD_NOT_THUMBNAIL = 50,
        /// <summary>
        /// Gaps separate the bands: after 50 the numbers jump to 1000, then 1800, then 1900.
        /// Casting an int such as 51 or 1001 therefore gives an unnamed value.
        /// </summary>
        ERROR_ICLOUD_LOGIN_EXPIRED = 1000,
        ERROR_CONNECT_TIMEOUT = 1800,
        ERROR_COMMAND = 1900,
        ERROR_PARAM = 1901,
        ERROR_START_SERVER = 1902,
        ERROR_NET_CONNECT = 1903,
        ERROR_DISK_SCAN = 1904,
        ERROR_FILE_TREE_SCAN = 1905,
        ERROR_PREVIEW_FILE = 1906,
        ERROR_RECOVERY_FILE = 1907,
        ERROR_DISK_HAS_SHIFTED = 1908,
        ERROR_SHARED_MEMORY = 1909,
        ERROR_BUFFER_TOO_LARGE = 1910,
        /// <summary>
        /// These members have no explicit value and continue from 1910: ERROR_SERVER_LOGOFF is 1911
        /// and ERROR_TIMEOUT is 1912, up to ERROR_INVALID_HOST at 1917. A member inserted among
        /// them shifts the rest.
        /// </summary>
        ERROR_SERVER_LOGOFF,
        ERROR_TIMEOUT,
        ERROR_UNKNOW,
        ERROR_SMB_LOGIN_FAIL,
        ERROR_SSH_LOGIN_FAIL,
        ERROR_CAN_NOT_REACH,
        ERROR_INVALID_HOST,
    }

    public enum ExportMode : byte
    {
        TypeSave,
        PathSave,
        OneSave,
    }

    public enum MediaCategory : byte
    {
        Audio,
        AlVideo,
        AIImage,
        VideoColor,
        ImageColor,
    }

    public enum ListLayout : byte
    {
        List,
        ListDetail,
        Thumb,
    }

    public enum LocationKind : byte
    {
        None,
        DeskTop,
        System,
        Local,
        External,
        Folder,
        Cloud,
    }

    public enum UpdateStage
    {
        Idle,
        Checking,
        Downloading,
        Verifying,
        Installing,
        Starting,
        Ready,
        PackageUnavailable,
        DownloadFailed,
        PackageInvalid,
        InsufficientSpace,
        InstallFailed,
        StartFailed,
    }

    public enum ScanGuideKind : byte
    {
        None,
        HomeGuide,
        ScanGuide,
        ScanVideoGuide,
        FreeShareGuide,
    }

    public enum ContactSource : byte
    {
        Device,
        SMS,
        Phone,
        PhoneReset,
    }

    public enum ChatStatus : byte
    {
        None,
        Thinking,
        NetError,
        Taboowords,
        Blacklist,
    }

    /// <summary>
    /// Quick states take 0 to 2 and deep states 3 to 5, each group in the same running, stopped,
    /// completed order.
    /// </summary>
    public enum ScanProgress2 : byte
    {
        QuickScaning,
        QuickStop,
        QuickCompleted,
        DeepScaning,
        DeepStop,
        DeepCompleted,
    }

    /// <summary>
    /// Start is 0, so a default TaskState reads as started.
    /// </summary>
    public enum TaskState : byte
    {
        Start,
        Pause,
        Stop,
        Complete,
    }

    /// <summary>
    /// Its first three members match CloudService's order and values (0 to 2); iCloud, WeChat and
    /// QQ have no CloudService counterpart.
    /// </summary>
    public enum StorageProvider : byte
    {
        GoogleDrive,
        Dropbox,
        OneDrive,
        iCloud,
        WeChat,
        QQ,
    }

    public enum ContactField : byte
    {
        Email,
        Phone,
        Relate,
        Url,
        Date,
        InstantMessage,
        Profile,
        Address,
    }

    public enum ItemAction : byte
    {
        None,
        Added,
        Export,
    }

    public enum HelpTopic : byte
    {
        None,
        ScanFileType,
        ScanBackup,
        SelectMirror,
        DeviceNotFind,
        OpenBitLock,
        OpenLastScan,
        LastScanProgress,
        PreviewRepairFile,
        AdvancedRepair,
        CloudLogin,
        ICloudCode,
        SSHHelp,
        NasConnected,
    }

    public enum PartitionState
    {
        Normal,
        Damaged,
        Unallocated,
        Locked,
    }

    public enum StorageLocation : byte
    {
        Local,
        Cloud,
    }

    /// <summary>
    /// Recoverying is 0, so an unset stage reads as a recovery in progress.
    /// </summary>
    public enum RecoveryStage : byte
    {
        Recoverying,
        RecoveryCompleted,
        FreeRecoveryPause,
        FreeRecoveryCompleted,
    }

    /// <summary>
    /// None is 0, and the three Cancel members follow Failed at values 4 to 6.
    /// </summary>
    public enum DecryptState : byte
    {
        None,
        Decrypting,
        Success,
        Failed,
        CancelForPassword,
        CancelForSuccess,
        CancelForFailure,
    }

    public enum FolderShortcut : byte
    {
        Text,
        Desktop,
        Recycle,
        Delete,
        Unsaved,
        ThisYear,
        Documents,
        Downloads,
        Pictures,
    }

    public enum ViewContext : byte
    {
        None,
        Single,
        Scan,
        Search,
        Preview,
        Similar,
        Note,
        BigThumb,
    }

    public enum WizardStep : byte
    {
        StepOne,
        StepTwo,
        StepThree,
    }

    public enum SourceKind : byte
    {
        HardDrive,
        SDCard,
        EnhancedVideo,
        Cloud,
        CrashedPC,
        NAS,
        FileRepair,
        ToolBox,
    }

    public enum NumericKind
    {
        Int,
        Double,
    }

    public enum PromoCategory
    {
        Register,
        Upgrade,
        Coupon,
        Retention,
        Direct,
        Package,
        Repair,
        Activity,
        Preview,
    }

    public enum DiskHealth
    {
        Healthy,
        Warning,
        Poor,
        Unknown,
    }

    /// <summary>
    /// Shares member names with LocationKind but not their numbers: DeskTop is 5 here and 1 there,
    /// and System is 1 here and 2 there. A numeric cast between the two sets therefore lands on a
    /// different member.
    /// </summary>
    public enum VolumeKind : byte
    {
        None,
        System,
        Local,
        External,
        CDRAM,
        DeskTop,
    }

    /// <summary>
    /// What the results list's context menu is opened on.
    /// </summary>
    public enum ContextMenuKind : byte
    {
        SingleFile,
        SingleFolder,
        MultiMenu,
        BlankMenu,
    }
}
