/*
 * Declares enums and plain data types for usage-tracking event codes and categories, scan modes
 * and outcomes, failure reasons, dialog and popup kinds, view actions and device broadcast codes.
 * The only code with a body is IsRunningInstance, which polls the mutex stored in
 * App.App2.instanceMutex without blocking. The other classes, structs and the byte-channel
 * interface only declare fields or members. Nine of the twelve enums take implicit values counted
 * from their first member, so their numbers depend on declaration order. Only AnalyticsEvent,
 * DeviceBroadcastType and ScanDataFilter give every value explicitly.
 */
using System;
using System.Linq;

/// <summary>
/// Numeric codes of the usage-tracking events. Values are explicit and run from 0 to 464 with no
/// gaps, so a new member takes the next free number and existing ones keep theirs even when a name
/// looks misspelt, since the number is what identifies an event.
/// </summary>
public enum AnalyticsEvent
{
    /// <summary>
    /// The two IsItTheFirstTime_ members take 0 and 1 and share their prefix with
    /// EventCategory.IsItTheFirstTime. Many prefixes here equal an EventCategory member name, but
    /// the numbers of the two enums are unrelated, since EventCategory counts implicitly from
    /// CrashRate = 0.
    /// </summary>
    IsItTheFirstTime_StartupSituation = 0,
    IsItTheFirstTime_ScanSituation = 1,
    /// <summary>
    /// CorePublicModule_SysOS = 2 is one of three runs for its prefix (2, 135 to 141, 411 to 412).
    /// Other prefixes are split the same way: Scan_, Preview_ (162 to 173, 363, 366, 367, 462, 463)
    /// and iCloud_ (282 to 293, 426 to 434). A group can therefore be picked out by name, not by a
    /// single numeric range.
    /// </summary>
    CorePublicModule_SysOS = 2,
    PC_UseTime = 3,
    PC_LibraryVer = 4,
    PC_DynDiskCheck = 5,
    PC_Address = 6,
    PC_Address1 = 7,
    PC_MemCount = 8,
    PC_MemSetCount = 9,
    PC_MemSetCheck = 10,
    PC_DiskSize = 11,
    PC_HardDiskSize = 12,
    PC_PartitionExternalSize = 13,
    PC_MemorySize = 14,
    PC_PartitionSize = 15,
    PC_HardDiskNumber = 16,
    PC_PartitionNumberLocal = 17,
    PC_PartitionNumberExternal = 18,
    PC_BitlockerExplorerCheck = 19,
    PC_ScreenDpi = 20,
    PC_FileSystemType = 21,
    PC_LostPartitionLocal = 22,
    PC_LostPartitionExternal = 23,
    PC_DriveName = 24,
    PC_DiskCountCheck = 25,
    Scan_ScanDiskAndProgramDisk = 26,
    Scan_BSectorsCheck = 27,
    Scan_FileSysPartition = 28,
    Scan_ScanCrash = 29,
    Scan_PreviewCrash = 30,
    Scan_PreviewTimeOut = 31,
    Scan_RecoveryCrash = 32,
    Scan_UsedSpace = 33,
    Scan_ThumbParse = 34,
    ChurnRate_ScanHistoryPop = 35,
    ChurnRate_ScanHistoryPopResult = 36,
    ChurnRate_ScanHistoryStart = 37,
    ChurnRate_ScanHistoryFinish = 38,
    Scan_ScanFilter = 39,
    Scan_RecoveryClick = 40,
    Scan_AutoDeepRecoveryClick = 41,
    Scan_ApartDeepRecoveryClick = 42,
    Scan_SingleDeepRecoveryClick = 43,
    Scan_StartRecovery = 44,
    Scan_AutoDeepRecoveryStart = 45,
    Scan_ApartDeepRecoveryStart = 46,
    Scan_SingleDeepRecoveryStart = 47,
    Scan_FinishRecover = 48,
    Scan_AutoDeepRecoverFinish = 49,
    Scan_ApartDeepRecoverFinish = 50,
    Scan_SingleDeepRecoverFinish = 51,
    Scan_DiskDisconnect = 52,
    ScanHistory_Click_UserDeep = 53,
    Recover_ResultRecover = 54,
    Recover_Info_Recover = 55,
    Recover_InfoLeftPage_Recover = 56,
    Recover_Info_Recover_iCloud = 57,
    Recover_InfoNotSaved_Recover = 58,
    DataScan_Trigger_ScanBegin = 59,
    DataScan_Trigger_ScanEnd = 60,
    DataRecover_Click_Recover = 61,
    AllPurchase_Show_Buy = 62,
    AllPurchase_Click_Buy = 63,
    ChurnRate_FileRecoverClick = 64,
    ChurnRate_FileRecoverFinish = 65,
    AlertDeepScan_Close = 66,
    AlertDeepScan_AlertDeepScan = 67,
    AlertDeepScan_KillAllplication = 68,
    DeepScan_StartPosition = 69,
    DeepScan_LastScanResult = 70,
    DeepScan_ScanStatus = 71,
    /// <summary>
    /// DataFromScanCompleted_DeepScanFiles1 = 74 is its own event next to
    /// DataFromScanCompleted_DeepScanFiles = 73, as PC_Address1 = 7 is next to PC_Address = 6. Each
    /// trailing-digit name carries its own code, so sending one in place of the other records a
    /// different event.
    /// </summary>
    DataFromScanCompleted_ScanFiles = 72,
    DataFromScanCompleted_DeepScanFiles = 73,
    DataFromScanCompleted_DeepScanFiles1 = 74,
    DataFromRecovery_RecoveryAssociationInformation = 75,
    DataFromRecovery_RecoveryWay = 76,
    DataFromRecovery_RecoverOutputError = 77,
    UserOperation_DeepScanAlert = 78,
    UserOperation_DiscountPopResult = 79,
    UserOperation_StartTime = 80,
    UserOperation_RefreshLink = 81,
    UserOperation_FilterFormat = 82,
    UserOperation_PauseScan = 83,
    UserOperation_ResumeScan = 84,
    UserOperation_StopScanClick = 85,
    UserOperation_SearchClick = 86,
    UserOperation_SearchFinish = 87,
    UserOperation_FileView = 88,
    UserOperation_ViewScanResult = 89,
    UserOperation_ViewPane = 90,
    UserOperation_ScanPageReturnHomeAlert = 91,
    UserOperation_PFExitAppAlert = 92,
    UserOperation_DeepScanPageExitAppAlert = 93,
    UserOperation_ImgRepairSize = 94,
    UserOperation_ImgRepairResult = 95,
    UserOperation_ScanStautsViewHelp = 96,
    UserOperation_HomeHelp = 97,
    UserOperation_ScanHelp = 98,
    UserOperation_FIlterClick = 99,
    UserOperation_FIlterReset = 100,
    UserOperation_FilterOn = 101,
    UserOperation_FilterResult = 102,
    UserOperation_UpgradeClick = 103,
    UserOperation_FlieListSort = 104,
    UserOperation_FliterKeepTest = 105,
    UserOperation_LowMemGuide = 106,
    UserOperation_LowMemHelp = 107,
    UserOperation_LowMemPop = 108,
    UserOperation_TreeViewHelp = 109,
    UserOperation_UserFeedbackPop = 110,
    UserOperation_SocialShareClick = 111,
    UserOperation_SocialShareResult = 112,
    UserOperation_RegisterClickBuyNow = 113,
    UserOperation_ViewFiles = 114,
    UserOperation_LoadScan = 115,
    Register_DiscountPop = 116,
    Register_DiscountClick = 117,
    Register_DiscountBuyClick = 118,
    Register_DiscountGetCheck = 119,
    Register_BuyClick = 120,
    Register_Trigger_RegisterSuccess = 121,
    FilesType_ViewMatchCheck = 122,
    FilesType_DocView = 123,
    FilesType_RepairToRecover = 124,
    FilesType_PreviewFileFormat = 125,
    FilesType_RecoveryFlies = 126,
    FilesType_DocRepair = 127,
    PECreate_StartPE = 128,
    PECreate_PEHelp = 129,
    PECreate_SelectDrive = 130,
    PECreate_StartBurn = 131,
    PECreate_DownloadStatus = 132,
    PECreate_BurnStatus = 133,
    PECreate_ErrorType = 134,
    CorePublicModule_Install = 135,
    CorePublicModule_Update = 136,
    CorePublicModule_Uninstall = 137,
    CorePublicModule_Start = 138,
    CorePublicModule_Close = 139,
    CorePublicModule_BuyJump = 140,
    CorePublicModule_Register = 141,
    CrashComputerRecovery_PESelectDrive = 142,
    CrashComputerRecovery_PEBurnStart = 143,
    CrashComputerRecovery_PEDownloadFinish = 144,
    CrashComputerRecovery_PEBurnFinish = 145,
    CrashRate_Start = 146,
    CrashRate_Close = 147,
    PFind_ClickPF = 148,
    PFind_PFFilter = 149,
    ErrorCatch_ProcessOverTime = 150,
    ErrorCatch_ProcessFailed = 151,
    PCInfo_LostPartitionInfo = 152,
    AppAction_DownloadConfig = 153,
    AppAction_UpdateAvailable = 154,
    AppAction_DownloadPackage = 155,
    AppAction_ResultUpdate = 156,
    AppAction_ResultEnum = 157,
    AppAction_InfoDisk = 158,
    AppAction_InfoPartition = 159,
    AppAction_Info_Config = 160,

    /// <summary>
    /// FAT32_End is the only member with the FAT32_ prefix, matching EventCategory.FAT32. It sits
    /// between the AppAction_ run (153 to 160) and the Preview_ run starting at 162.
    /// </summary>
    FAT32_End = 161,    //FAT32

    Preview_Click_Preview = 162,
    Preview_Result_Preview = 163,
    Preview_Result_PreviewRepair = 164,
    Preview_ResultPreview = 165,
    Preview_ResultRepair = 166,
    Preview_Trigger_Previous = 167,
    Preview_Trigger_Next = 168,
    Preview_Trigger_RotateRight = 169,
    Preview_Trigger_RotateLeft = 170,
    Preview_Trigger_ZoomIn = 171,
    Preview_Trigger_ZoomOut = 172,
    Preview_Click_PreviewRecover = 173,

    RightClick_Click_RightClick = 174,

    Exit_ClickExit = 175,

    Function_ClickDrive = 176,
    Function_ClickSD = 177,
    Function_ClickCrashed = 178,
    Function_ClickEnhanced = 179,
    Function_ClickFileRepair = 180,
    Function_ClickDiscover = 181,
    Function_CloudDrive = 182,
    Function_ClickNAS = 183,

    Drive_ClickScanDisk = 184,

    Enhance_ClickMore = 185,
    Enhance_ClickStart = 186,
    Enhance_ClickScan = 187,
    Enhance_ClickConfirm = 188,
    Enhance_EnhanceStart = 189,
    Enhance_EnhanceEnd = 190,


    /// <summary>
    /// PE_ (191 to 198) and PECreate_ (128 to 134, 401 to 406) match EventCategory.PE and
    /// EventCategory.PECreate. A starts-with test on PE matches names from both groups, so compare
    /// the whole prefix.
    /// </summary>
    PE_ClickWhat = 191,
    PE_ClickStart = 192,
    PE_ClickCreate = 193,
    PE_TriggerCreating = 194,
    PE_ResultCreate = 195,
    PE_ClickBIOS = 196,
    PE_ClickSolution = 197,
    PE_ClickRetry = 198,

    Share_Click_Share = 199,

    Discover_Click_Mac = 200,
    Discover_Click_Partition = 201,
    Discover_Click_UltDataiOS = 202,
    Discover_Click_UltDataAndriod = 203,
    Discover_Click_WhatsApp = 204,
    Discover_Click_Line = 205,
    Discover_Click_Duplicate = 206,
    Discover_Click_VideoEnhancer = 207,
    Discover_Click_PhotoEnhancer = 208,

    Repair_Click_Repair = 209,
    Repair_Click_Recover = 210,
    Repair_Show_Repair = 211,

    Upgrade_Show_Upgrade = 212,
    Upgrade_Click_Continue = 213,
    Upgrade_Cilck_Cancel = 214,

    SaveComplete_Show_SaveComplete = 215,
    SaveComplete_Click_Unlock = 216,

    Titlebar_Click_Coupon = 217,
    Titlebar_Click_Buy = 218,
    Titlebar_Click_Activate = 219,
    Titlebar_Click_Feedback = 220,
    Titlebar_Click_Share = 221,
    Titlebar_Click_LoadSession = 222,
    Titlebar_Click_SaveSession = 223,
    Titlebar_Click_Menu = 224,

    Service_Trigger_Download = 225,
    Service_Result_Download = 226,
    Service_Trigger_Install = 227,

    Filter_Click_Filter = 228,
    Filter_Click_Confirm = 229,
    Filter_Click_Reset = 230,
    Filter_Result_Filter = 231,

    Assistant_Click_Assistant = 232,
    Assistant_Click_Question = 233,

    Search_Click_Picks = 234,
    Search_Click_Prompt = 235,
    Search_Result_Search = 236,
    Search_Click_SearchResults = 237,

    Recover_Show_Save = 238,
    Recover_Click_Save = 239,
    Recover_Click_Cancel = 240,

    Cloud_Trigger_Login = 241,
    Cloud_Result_Login = 242,
    Cloud_Show_Failed = 243,
    Cloud_Click_Reauthorize = 244,
    Cloud_Click_Change = 245,

    ForYou_Cilck_GetPro = 246,
    ForYou_Click_Close = 247,
    ForYou_Click_Recover = 248,

    Similar_Cilck_GetPro = 249,
    Similar_Click_Close = 250,
    Similar_Click_Recover = 251,

    ABTest_ResultABTest = 252,

    /// <summary>
    /// These members carry underscores inside their prefix, matching
    /// EventCategory.Renewal_Update_Popup, so cutting the name at its first underscore yields
    /// Renewal, which is no category. Repair_Preview_ at 314 and 315 likewise cuts to Repair, which
    /// is a different category.
    /// </summary>
    Renewal_Update_Popup_Trigger_Renewal_Update_Popup = 253,
    Renewal_Update_Popup_Click_Claim_Now = 254,
    Renewal_Update_Popup_Close_Renewal_Update_Popup = 255,


    WinBackup_Info_WinBackup = 256,

    InAppActive_Show_Active = 257,
    InAppActive_Click_Buy = 258,

    Tray_Click_Main = 259,
    Tray_Click_Buy = 260,
    Tray_Click_Activate = 261,
    Tray_Click_Feedback = 262,
    Tray_Click_Update = 263,
    Tray_ClickExit = 264,

    Menu_Click_Buy = 265,
    Menu_Click_Activate = 266,
    Menu_Click_Feedback = 267,
    Menu_Click_Update = 268,

    AIScan_Click_AIScan = 269,
    AIScan_Result_OpenAIScan = 270,
    AIScan_Result_CloseAIScan = 271,
    AIScan_Show_AIScan = 272,

    ScanReminder_Show_ScanReminder = 273,
    ScanReminder_Click_RestoreNow = 274,

    Abnormality_ScanThumbnails = 275,

    /// <summary>
    /// CloudDrive_ (276 to 281, 424, 425) and Cloud_ (241 to 245) both begin with Cloud. They share
    /// their prefixes with two separate EventCategory members, CloudDrive and Cloud.
    /// </summary>
    CloudDrive_Click_Dropbox = 276,
    CloudDrive_Click_iCloud = 277,
    CloudDrive_Click_OneDrive = 278,
    CloudDrive_Click_GoogleDrive = 279,

    CloudDrive_Trigger_Login = 280,
    CloudDrive_Result_Login = 281,


    iCloud_Click_LogIn = 282,

    iCloud_Result_ClickLogIn = 283,

    iCloud_Result_LogIn = 284,
    iCloud_Result_PreLoad = 285,

    iCloud_Click_Refresh = 286,
    iCloud_Click_ScanBegin = 287,
    iCloud_Click_LogOut = 288,
    iCloud_Click_Delete = 289,
    iCloud_Click_History = 290,
    iCloud_Click_Import = 291,
    iCloud_Click_Forget = 292,
    iCloud_Click_Account = 293,

    WinBackup_Click_WinBackup = 294,

    RecoverNull_Show_RecoverNull = 295,
    RecoverNull_Click_AllinOne = 296,

    DataSaving_Show_Save = 297,
    DataSaving_Click_Save = 298,

    DataSaving_Trigger_RecoverBegin = 299,
    DataSaving_Trigger_RecoverEnd = 300,

    FileRepair_Click_RepairFunc = 301,

    FileRepair_Result_SucceeAdd = 302,
    FileRepair_Trigger_Delete = 303,

    FileRepair_Click_Repair = 304,
    FileRepair_Trigger_Repair = 305,

    FileRepair_Result_Repair = 306,

    FileRepair_Click_Save = 307,

    FileRepair_Click_Reselect = 308,
    FileRepair_Click_Home = 309,

    FileRepair_Click_AdvRepair = 310,
    FileRepair_Click_RepairAudio = 311,
    FileRepair_Click_EnhancedVideo = 312,
    FileRepair_Click_EnhancedPhoto = 313,

    Repair_Preview_Show_BefPreview = 314,

    Repair_Preview_Show_AftPreview = 315,

    ImageRecovery_Click_ImageRecovery = 316,

    ImageRecovery_Click_MakeImage = 317,

    ImageRecovery_Click_AddImage = 318,

    ImageRecovery_Trigger_MakeImageBegin = 319,
    ImageRecovery_Trigger_MakeImageEnd = 320,

    ImageRecovery_Click_Save = 321,
    ImageRecovery_Click_Add = 322,
    ImageRecovery_Click_FileLocation = 323,

    BitLocker_Show_Unlock = 324,

    BitLocker_Result_Verify = 325,
    BitLocker_Click_AutoUnlock = 326,

    BitLocker_Trigger_UnlockBegin = 327,
    BitLocker_Trigger_UnlockEnd = 328,

    BitLocker_Click_DirectScan = 329,
    BitLocker_Click_Microsoft = 330,
    BitLocker_Click_SkipUnlock = 331,

    UserResearch_Show_UserResearch = 332,
    UserResearch_Close_UserResearch = 333,

    AICustomer_Click_AICustomerOpen = 334,
    AICustomer_Click_AICustomerClose = 335,

    AICustomer_Result_Intent = 336,
    AICustomer_Click_Intent = 337,

    AICustomer_Click_ContactOpen = 338,

    MultiPC_Show_MultiPCFirst = 339,

    MultiPC_Trigger_MultiPCFirst = 340,

    History_Click_History = 341,

    History_Click_Delete = 342,
    History_Trigger_Import = 343,

    NAS_Click_NAS = 344,
    NAS_Click_Manual = 345,
    NAS_Click_ManualConnect = 346,

    NAS_Result_ManualConnect = 347,

    NAS_Info_NASPartition = 348,

    SubApp_Trigger_Download = 349,
    SubApp_Result_Download = 350,

    SubApp_Trigger_Start = 351,
    SubApp_Result_Start = 352,

    /// <summary>
    /// NASandRAID_ (353, 354), NAS_ (344 to 348) and RAID_ (355, 356) are three prefixes, each also
    /// an EventCategory member, and the first begins with the text of the second.
    /// </summary>
    NASandRAID_Click_NASEntry = 353,

    NASandRAID_Click_RAIDEntry = 354,

    RAID_Click_RAIDRefresh = 355,
    RAID_Click_DetectFailed = 356,

    DataScan_Click_DataScan = 357,

    AIAssisted_Click_SmartCard = 358,
    AIAssisted_Show_SmartCard = 359,
    AIAssisted_Click_ScanBegin_AI = 360,
    AIAssisted_Show_AIReport = 361,
    AIAssisted_Click_AIReportRecover = 362,
    Preview_Click_AIRepair = 363,
    FileRepair_Click_FlieRepair = 364,
    Recover_InfoCurrentScanDataPage_Scan = 365,
    Preview_Result_MT_Preview = 366,
    Preview_Result_MT_SimilarFile = 367,
    ScanStart_DeepScanFromAutoOpen = 368,
    ScanStart_QuickScanFromAutoOpen = 369,
    ItemClick_DeepScanFromAutoOpen = 370,
    ItemClick_QuickScanFromAutoOpen = 371,
    ScanFinish_DeepScanFromAutoOpen = 372,
    ScanFinish_QuickScanFromAutoOpen = 373,
    /// <summary>
    /// ScanSuccess and ScanFail (374, 375) have no underscore, and neither do later names such as
    /// ActivityPurchase, BuyNow and OpenMirrorFolder. So not every name splits into a prefix and an
    /// action.
    /// </summary>
    ScanSuccess = 374,
    ScanFail = 375,
    Scan_Complete = 376,
    Scan_UsedTime = 377,
    Feature_Switch = 378,
    Upgrade_ClickYes = 379,
    Upgrade_ClickNo = 380,
    Upgrade_ClickNone = 381,
    Upgrade_ResultYes = 382,
    Upgrade_ResultNo = 383,
    Upgrade_ResultNone = 384,
    Recover_SizeYes = 385,
    Recover_SizeNo = 386,
    Disk_Select = 387,
    Disk_SelectDetail = 388,
    Disk_Scan = 389,
    Disk_ScanResult = 390,
    Mode_Switch = 391,
    /// <summary>
    /// DataFromScanCompleted = 392 has the same name as EventCategory.DataFromScanCompleted, whose
    /// implicit value is 7 (CrashRate 0 through DataFromScanCompleted 7). They are different types
    /// and convert to different integers.
    /// </summary>
    DataFromScanCompleted = 392,
    DataFromScanCrashCompleted = 393,
    DataFromScanMergeCrashCompleted = 394,
    Scan_Option = 395,
    Scan_FileTypeFilter = 396,
    Scan_KeySearch = 397,
    Filter_Click_Result = 398,
    Result_Click_SearchClose = 399,
    ForYou_Click_Pro = 400,
    PECreate_Croller_DragFile = 401,
    PECreate_Croller_DragFolder = 402,
    PECreate_QuickBurn_DiskType = 403,
    PECreate_Target_DiskCurrentPath = 404,
    PECreate_Target_UserClick_SaveType = 405,
    PECreate_Target_RealityCount = 406,
    Creation_UserClick_NextButton = 407,
    Creation_Result_Fail = 408,
    Creation_Result_Message = 409,
    Result_ShowRecoveryFile_UserClick = 410,
    CorePublicModule_Recover = 411,
    CorePublicModule_ScanCutOff_UserCutOff = 412,
    RFFileFilter_FilterByExtensionName = 413,
    RFFileFilter_FilterByContionKey = 414,
    RFBPcFile_UserClick_RecoverButton = 415,
    RFFileFilter_FilterByCloudType = 416,
    RFFileFilter_FilterByCloudTypeForMS = 417,
    RFFileFilter_FilterByFileSize = 418,
    Retention_ListPrice_Bubble = 419,
    Retention_OriginalPrice_Bubble = 420,
    FeedBack_OpenMode = 421,
    FeedBack_SwitchOnOff = 422,
    FeedBack_OpenMode_Switch = 423,
    CloudDrive_Croller_VideoOnly = 424,
    CloudDrive_Result = 425,
    iCloud_Show_Login = 426,
    iCloud_Result_Verify = 427,
    iCloud_Show_Scan = 428,
    iCloud_Click_StopScan = 429,
    iCloud_Show_ScanComplete = 430,
    iCloud_Result_ScanCount = 431,
    iCloud_Click_Recover = 432,
    iCloud_Result_Recover = 433,
    iCloud_Click_Cancel = 434,
    Scan_Click_Mode = 435,
    FileRepair_Show = 436,
    FileRepair_Click_Preview = 437,
    FileRepair_Click_Remove = 438,
    FileRepair_Click_Add = 439,
    FileRepair_Click_Back = 440,
    FileRepair_Click_Exit = 441,
    FileRepair_Click_Upgrade = 442,
    FileRepairPreview_Result_Added = 443,
    FileRepairPreview_Result_Repaired = 444,
    Partition_Click_Select = 445,
    Partition_Result_Detail = 446,
    /// <summary>
    /// Count_Disk = 447 shares its prefix with EventCategory.Count, which has nothing to do with
    /// EventLevel.Count (value 5, one level among nine rather than a total).
    /// </summary>
    Count_Disk = 447,
    PC_ExternalDriveCount = 448,
    GlobalOp_ScanTarget = 449,
    StatusBar_Show_Status = 450,
    AICustomer_Close_Duration = 451,
    ActivityPurchase = 452,
    ApplicationClose1 = 453,
    BuyNow = 454,
    Discover_Click_Unknown = 455,
    FileRepair_Click = 456,
    HistoryDetail_Show = 457,
    History_Click_Export = 458,
    History_Click_Import = 459,
    OpenMirrorFolder = 460,
    PCUpgrade_Trigger_Fail = 461,
    Preview_Trigger_PreviousSource = 462,
    Preview_Trigger_NextSource = 463,
    ResearchSubmit = 464,
}

/// <summary>
/// Values count up from DownloadFail = 0, so OutofSpace is 1, FormatError 5 and Succeed 6. Success
/// is the last member rather than zero, so default(FailureReason) is DownloadFail.
/// </summary>
public enum FailureReason
{
    DownloadFail = 0,
    OutofSpace,
    NetWorkError,
    FirmwareError,
    UnzipError,
    FormatError,
    Succeed
}

/// <summary>
/// Values run FAST_SCAN 0, FORMAT_SCAN 1, DEEP_SCAN 2 and COMBINE_SCAN 3, and MAX_SCAN_TYPE 4
/// equals the number of modes before it. A mode inserted before MAX_SCAN_TYPE raises it to 5 and
/// keeps that equality; one added after it does not.
/// </summary>
public enum EngineScanMode
{
    FAST_SCAN = 0,
    FORMAT_SCAN,
    DEEP_SCAN,
    COMBINE_SCAN,
    MAX_SCAN_TYPE
}

/// <summary>
/// Values are implicit from CrashRate = 0, so inserting a member anywhere but after Purchase
/// renumbers every member that follows. MaxFileType is 17 and many members follow it, so unlike
/// EngineScanMode.MAX_SCAN_TYPE it is not the member count.
/// </summary>
public enum EventCategory 
{
    CrashRate, /* Title:crash rate */
    IsItTheFirstTime,
    PC,
    Time, /*Title: start time*/
    Scan, /*Title:scanning*/
    ChurnRate, /*Title: churn rate*/
    DataFromScanning, /*Title: data from scanning*/
    DataFromScanCompleted,
    UserOperation, /*Title: user operation*/
    OtherCases, /*Title:other cases*/
    Register, /*Title: DiscountPop result*/
    FilesType, /*Title:found file formats*/
    RD, /*Title:R&D*/
    AlertDeepScan,
    DeepScan,
    Files,
    RecoveryAndRegisterAndBuyStatus,
    MaxFileType,
    DataFromRecovery,  /*Title:data from deepscan*/
    PECreate,   /*PEBurn*/
    CorePublicModule,
    NAS,        /* NAS */
    PFind,      /* Portable Find2 */
    ErrorCatch,
    PCInfo,
    AppAction,
    FAT32,      /* FAT32 */
    Recover,     /* Recover */
    Preview,    /* Preview */
    RightClick, /* Right Click Popup */
    Exit,       /* Exit */
    Drive,      /* Drive */
    Enhance,    /* Enhancement Photo/Video */
    Function,   /* Function */
    PE,         /* PE */
    Share,      /* Share */
    Discover,   /* Discover */
    Repair,     /* Repair */
    Upgrade,    /* Upgrade */
    SaveComplete, /* save complete */
    Titlebar,   /* Titlebar */
    Service,    /* Service */
    Filter,     /* Filter */
    Assistant,  /* UltAssistant */
    Search,     /* Search */
    Cloud,      /* Cloud */
    ForYou,     /* For You */
    Similar,     /* Similar File */
    ABTest,     /* AB Test */
    Renewal_Update_Popup,   // Upgrade
    WinBackup,  /* WinBackup */
    InAppActive,   /* happen active */ 
    Tray,          /* Tray */
    Menu,          /* Menu */
    AIScan,        /* AI */
    ScanReminder,  /* ScanReminder */
    Abnormality,   /* Abnormality */
    DataScan,      /* DataScan */
    DataRecover,      /* DataRecover */
    ScanHistory,   /* ScanHistory */
    AllPurchase,   /* AllPurchase */
    CloudDrive,    /* CloudDrive */
    iCloud,        /* iCloud */
    RecoverNull,   /* RecoverNull */
    DataSaving,    /* DataSaving */
    FileRepair,    /* FileRepair */
    Repair_Preview, /* Repair_Preview */
    ImageRecovery, /* ImageRecovery */
    BitLocker,      /* BitLocker */
    UserResearch,   /* UserResearch */
    AICustomer,     /* AICustomer */
    MultiPC,        /* MultiPC */
    History,        /* History */
    SubApp,
    NASandRAID,
    RAID,            /* RAID */
    AIAssisted,
    ScanResult,
    ScanTime,
    Feature,
    UpgradeClick,
    RecoverSize,
    Disk,
    Mode,
    Result,
    ForYouUpgrade,
    PECroller,
    Creation,
    RFFileFilter,
    RFBPcFile,
    RFFileFilterCondition,
    RFFileFilterMS,
    Retention,
    Mini_Home,
    FileRepairPreview,
    Partition,
    Count,
    GlobalOp,
    StatusBar,
    Activity,
    Application,
    HistoryDetail,
    MirrorScan,
    PCUpgrade,
    Purchase
}

/// <summary>
/// Values follow the Win32 device-broadcast type codes carried in the dbch_devicetype field of
/// DEV_BROADCAST_HDR (DBT_DEVTYP_OEM 0, VOLUME 2, PORT 3, DEVICEINTERFACE 5, HANDLE 6), and the
/// uint base matches that DWORD field. Codes 1 and 4 have no member here, so casting such a code
/// yields an unnamed value rather than failing.
/// </summary>
public enum DeviceBroadcastType : uint
{
    OEM = 0,
    Volume = 2,
    Port = 3,
    DeviceInterface = 5,
    Handle = 6
}

/// <summary>
/// Values are implicit from Null = 0 to Default as the last. Similar-sounding members are distinct
/// values: DiskScan is 9 while ScanDisk is 33, and PhotoRepair is 6 while RepairPhoto is 38, so the
/// two spellings are not interchangeable.
/// </summary>
public enum OperationKind
{
    Null, /* Null */
    Other,
    CombineScan, /* Combine Scan */
    OnlyQuickScan, /* Quick Scan */
    OnlyDeepScan, /* Deep Scan */
    PEBurn, /* PE burn */
    PhotoRepair, /* Repair Photo*/
    VideoRepair,    /* Repair Video */
    TrashScan,      /* Scan TrashBin */
    DiskScan,       /* Scan Disk */
    FolderScan,     /* Scan Folder */
    DesktopScan,    /* Scan Desktop */
    PreciseScan,    /* Precise Scan */
    TrashScanHistory,   /* Scan TrashBin History */
    DiskScanHistory,   /* Scan History */
    FolderScanHistory,  /* Scan Folder History */
    DesktopScanHistory,  /* Scan Desktop History */
    Coupon,   /* Coupon */
    Resgister,    /* Register  */
    Upgrade,    /* Upgrade    */
    ScanSession,    /* Scan Session */
    HotUpdate,  /* Hot Update */
    Config,   /* Config  */
    PartiEnum,   /* Partition Enum */
    HighCluster,    /* HighCluster  */
    Titlebar,   /* Titlebar */
    Menu,   /* Menu */  
    ScanHistory,    /* Scan History */
    ScanPartition,  /* Partition Scan */
    ScanDesktop,    /* Desktop Scan */
    ScanWinBackup,  /* Win Backup Scan */
    ScanTrash,  /* Trash Scan */       
    ScanFolder,   /* Folder Scan */
    ScanDisk, /* Disk Scan */
    ScanSD,   /* SD Scan */
    ScanVideo,/* Video Scan */
    ScanImage,    /* Photo Scan */     
    ScanNAS,    /* NAS Scan */    
    RepairPhoto,
    RepairVideo,
    RepairAudio, /* Repair Audio*/
    RepairDocument, /* Repair Document Format*/
    PE,         /* PE */
    Tray,       /* Tray */   
    SCloudGoogle,   /* Local Source */
    SCloudDropbox,   /* Local Source */
    SCloudOneDrive,     /* Local Source */
    SCloudiCloud,     /* Local Source */
    GoogleDrive,        /* Source */
    Dropbox,            /* Source */
    OneDrive,           /* Source */
    UltDataiOS,         /* Promote */
    UltDataAndroid,     /* Promote */
    FlieRepair,       /*Repair*/
    EnhancementVideo,    /*Scan*/
    EnhancementImage,    /*Scan*/
    Creation,
    RecoveryFile,
    CloudTypeFilter,
    CloudTypeFilterMS,
    FileSizeFilter,
    Win64,
    Click,
    Default
}

/// <summary>
/// The byte base holds the 15 values, Info 0 through Normal 14. Members mix message levels, button
/// sets and cloud providers in one list, and OkCancel (9) and CancelOK (10) are separate values.
/// </summary>
public enum NoticeType : byte
{
    Info = 0,
    Warn,
    Question,
    Error,
    Ok,
    OneDrive,
    Google,
    Dropbox,
    PEWarn,
    OkCancel,
    CancelOK,
    RetryCancel,
    YesNo,
    Scan,
    Normal
}

/// <summary>
/// Values run 0 to 3, and Show_Auto = 0 is also what default(PopupAction) gives.
/// </summary>
public enum PopupAction
{
    Show_Auto = 0,
    Show_NoPurchase,
    Show_Close,
    Click_Countdown
}

/// <summary>
/// Levels count from Keypoint = 0 to Normal = 8, and Count (5) is one level among them, not the
/// number of levels.
/// </summary>
public enum EventLevel
{
    Keypoint = 0,
    CoreFuncEvent,
    Event,
    StatisticsEvent,
    Exposure,
    Count,
    Error,
    Info,
    Normal
}

/// <summary>
/// Implicit values run from ProcessTimeOut = 0 to CollectFileFormat = 7. default(ScanOutcome) is
/// ProcessTimeOut, so an unset field reads as a time-out rather than as no outcome.
/// </summary>
public enum ScanOutcome
{
    ProcessTimeOut,
    ProcessFail,
    ProcessCrash,
    ScanComplete,
    ScanStop,
    ScanError,
    CollectUpload,
    CollectFileFormat
}

/// <summary>
/// SCAN_ALL_DATA 3 equals SCAN_DELETE_DATA 1 | SCAN_EXIST_DATA 2. The enum has no Flags attribute
/// and no zero member, so default(ScanDataFilter) is 0, a value with no name, while ToString of 3
/// gives SCAN_ALL_DATA.
/// </summary>
public enum ScanDataFilter
{
    SCAN_DELETE_DATA = 1,
    SCAN_EXIST_DATA = 2,
    SCAN_ALL_DATA = 3
}

/// <summary>
/// None = 0 is also the default, and the rest count up in declaration order to FreeBuy = 37.
/// ScanStop and ScanComplete here are 20 and 21, unlike the members of the same names in
/// ScanOutcome (4 and 3).
/// </summary>
public enum ViewAction
{
    None = 0,
    ScanFileType,
    ScanBackup,
    SelectMirror,
    EnableMain,
    EnableHistory,
    CoverMenu,
    CancelTipsType,
    CancelSecondTipsType,
    CancelTopTipsType,
    CancelGuideTipsType,
    RefreshPart,
    RefreshNAS,
    RefreshRaid,
    PERefresh,
    PEGuideBack,
    DeviceChanged,
    DiscountCodeExit,
    StartScan,
    ScanPause,
    ScanStop,
    ScanComplete,
    BackScan,
    ClearSearch,
    OpenBitLock,
    ScanBitLock,
    OpenLastScan,
    PreviewRepairFile,
    PreviewRepairExport,
    AdvancedRepair,
    CloudLogin,
    iCloudExpired,
    ICloudCode,
    RepairProgress,
    HistoryProgress,
    ScanHistory,
    AIChecked,
    FreeBuy
}

internal sealed class RecoveryState
{
    private byte _stage;
    private int _offset;
    private ByteSource _source;
}

internal static class ThreadHelpers
{
    /// <summary>
    /// Whether this process is the running instance: App2's static constructor asks for the
    /// named instance mutex, which only the first instance gets; one left by an instance that
    /// ended without releasing it is taken over.
    /// </summary>
    internal static bool IsRunningInstance()
    {
        try
        {
            // A null instanceMutex counts as the running instance. Otherwise WaitOne(0) polls
            // without blocking: true means this thread acquired the mutex and now owns it, and
            // false means another holder has it. Ownership belongs to the calling thread and is
            // recursive, so a second call on the same thread returns true again and adds one more
            // acquisition to release.
            return App.App2.instanceMutex == null || App.App2.instanceMutex.WaitOne(0);
        }
        catch (System.Threading.AbandonedMutexException)
        {
            // The exception means the wait did complete and this thread now owns the mutex, so it
            // is reported exactly like a successful WaitOne.
            return true;
        }
    }

    private sealed class BoolHolder
    {
        /// <summary>
        /// Nullable lets Value start as null, a state distinct from true and false.
        /// </summary>
        public Nullable<bool> Value;
    }
    private sealed class ThreadErrorHolder
    {
        public System.Threading.ThreadStart Start;
        public Exception Error;
    }
}

/// <summary>
/// ReadByte hands the byte back through out, while UpdateByte takes it by ref, so an implementation
/// sees the caller's current value and may overwrite it in place. Inheriting IDisposable means each
/// channel is disposed by whoever uses it.
/// </summary>
internal interface IByteChannel : IDisposable
{
    void ReadByte(int index, out byte value);

    void UpdateByte(int index, ref byte value);
}

public struct Range
{
    public int Start;
    public int End;
}

public struct HardwareRecord
{
    public IntPtr Handle;
    public int Flags;
    public IntPtr Context;
    public IntPtr Data;
    public int Count;
    public int Index;
    public int Status;
}
