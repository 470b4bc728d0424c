using SytaRel.Helper.Filter;
using SytaRel.Models;
using SytaRel.Models.Filter;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace SytaRel.Helper
{
    /// <summary>
    /// All members are static, so the trees, id counters and queue are shared by the whole process;
    /// one scan's data gives way to the next only through ClearAllDic and the Init methods.
    /// </summary>
    public static class DataParseHelper
    {
        #region 变量声明
        /// <summary>
        /// Guards _pathDic and _pathIndexDic in AddPathToDic so that the lookup and the insertion
        /// of a new id happen as one step; without it two threads could give the same directory two
        /// ids.
        /// </summary>
        private static readonly object _pathlock = new object();//源目地路径锁
        /// <summary>
        /// Guards the source-path pair the same way in SaveSourcePathToDic; it is separate from
        /// _pathlock, so source paths and scan paths never wait on each other.
        /// </summary>
        private static readonly object _sourcePathlock = new object();//源目地路径锁

        /// <summary>
        /// Upper bound on an accepted file size: the parse methods store 0 for any size that is
        /// null, negative or above it, which also keeps the later size sums from reading a null
        /// value.
        /// </summary>
        private const ulong _maxFileSize = 184467440737095ul;
        /// <summary>
        /// 存储路径int类型,无路径表示在根目录上
        /// </summary>
        private static readonly SafeDictionary<string, int> _pathDic = new SafeDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// int类型对应路径
        /// </summary>
        private static readonly SafeDictionary<int, string> _pathIndexDic = new SafeDictionary<int, string>();
        /// <summary>
        /// Source directory text to id, filled only by SaveSourcePathToDic from _sourcePathIndex;
        /// unlike _pathDic, keys are stored without trimming trailing separators, and lookups
        /// ignore case.
        /// </summary>
        private static readonly SafeDictionary<string, int> _sourcePathDic = new SafeDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Reverse of _sourcePathDic, read by UnCompressSourcePath to rebuild a source path from a
        /// folder id and a file name.
        /// </summary>
        private static readonly SafeDictionary<int, string> _sourceIndexDic = new SafeDictionary<int, string>();
        /// <summary>
        /// Category-tree paths such as "AllType\BPhoto\jpg", built from FolderType names and
        /// extensions, mapped to node ids; case is ignored, so "JPG" and "jpg" reach the same node.
        /// There is no reverse map, because category nodes carry their own names.
        /// </summary>
        private static readonly SafeDictionary<string, int> _typePathDic = new SafeDictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Parsed files by id; the filter pass and ParseFiles turn ids back into files through it.
        /// </summary>
        private static readonly SafeDictionary<int, DiskFile> _fileDic = new SafeDictionary<int, DiskFile>();        
        /// <summary>
        /// Path-tree folders by id, seeded with the root by InitRootFolder; mount-point and
        /// directory folders are added as batches arrive.
        /// </summary>
        private static readonly SafeDictionary<int, DiskFolder> _folderDic = new SafeDictionary<int, DiskFolder>();
        /// <summary>
        /// Category-tree folders by id, keyed by the ids AddTypePathToDic hands out; the root is
        /// created up front and, for iCloud, so are the partition and category nodes.
        /// </summary>
        private static readonly SafeDictionary<int, DiskFolder> _typeFolderDic = new SafeDictionary<int, DiskFolder>();

        /*文件过滤*/
        /// <summary>
        /// 文件过滤Key和文件对应的集合
        /// </summary>
        private static readonly SafeDictionary<int, ConcurrentBag<int>> _filterKeyFileDic = new SafeDictionary<int, ConcurrentBag<int>>();
        /// <summary>
        /// Files that passed the active filter, by id; OnFilterFolderChecked reads their check
        /// states from here, so each file id held by a filtered folder has to be present.
        /// </summary>
        private static readonly SafeDictionary<int, DiskFile> _filterFileDic = new SafeDictionary<int, DiskFile>();
        /// <summary>
        /// Filtered path-tree folders: copies of _folderDic entries made when first needed, holding
        /// only the ids of matching files. AddFilesToFilterKeyFileDic treats a non-empty map as an
        /// active filter.
        /// </summary>
        private static readonly SafeDictionary<int, DiskFolder> _filterFolderDic = new SafeDictionary<int, DiskFolder>();
        /// <summary>
        /// Filtered category-tree folders, built the same way from _typeFolderDic.
        /// </summary>
        private static readonly SafeDictionary<int, DiskFolder> _filterTypeFolderDic = new SafeDictionary<int, DiskFolder>();
       
        /// <summary>
        /// Returns the live dictionary object rather than a snapshot, so callers see files added
        /// while the scan is still running.
        /// </summary>
        public static SafeDictionary<int, DiskFile> FileDic { get { return _fileDic; } }
        public static SafeDictionary<int, DiskFolder> FolderDic { get { return _folderDic; } }
        public static SafeDictionary<int, DiskFolder> TypeFolderDic { get { return _typeFolderDic; } }
        public static SafeDictionary<int, ConcurrentBag<int>> FilterKeyFileDic { get { return _filterKeyFileDic; } }
        public static SafeDictionary<int, DiskFile> FilterFileDic { get { return _filterFileDic; } }
        public static SafeDictionary<int, DiskFolder> FilterFolderDic { get { return _filterFolderDic; } }

        

        /// <summary>
        /// 扫描文件总大小
        /// </summary>
        private static long _scanTotalFileSize = 0;

        /// <summary>
        /// Number of files whose scan type is FILE_INFO_MP4_SCAN, counted only in the
        /// enhanced-video branch of ParseBuffer and reset by ClearAllDic.
        /// </summary>
        private static long _enhancedVideoCount = 0;
        public static SafeDictionary<int, DiskFolder> FilterTypeFolderDic { get { return _filterTypeFolderDic; } }

        /// <summary>
        /// 扫描文件总大小
        /// </summary>
        public static long ScanTotalFileSize
        {
            // Interlocked keeps the 64-bit read and write whole even in a 32-bit process.
            get { return Interlocked.Read(ref _scanTotalFileSize); }
            set { Interlocked.Exchange(ref _scanTotalFileSize, value); }
        }

        /// <summary>
        /// Reads and writes go through Interlocked; the ++ in ParseBuffer is still a read followed
        /// by a separate write, not one atomic step.
        /// </summary>
        public static long EnhancedVideoCount
        {
            get => Interlocked.Read(ref _enhancedVideoCount);
            set => Interlocked.Exchange(ref _enhancedVideoCount, value);
        }
        /// <summary>
        /// 统计总条数,不含回收站
        /// </summary>
        public static long ScanTotalFileCount { get { return _typeRootFolder == null ? 0 : _typeRootFolder.Count; } }
        /// <summary>
        /// 是否暂停添加目录
        /// </summary>
        private static long _isPauseScan = 0;
        /// <summary>
        /// Stored as a long because Interlocked has no bool overload; any non-zero value reads as
        /// true. The setter is private: callers pause through PauseParseJson, and
        /// WaitQueueCompleted and ClearAllDic clear it.
        /// </summary>
        public static bool IsPauseScan { get { return Interlocked.Read(ref _isPauseScan) == 0 ? false : true; } private set { Interlocked.Exchange(ref _isPauseScan, value ? 1 : 0); } }
        /// <summary>
        /// 是否正在勾选
        /// </summary>
        private static long _isCheckeding = 0;
        /// <summary>
        /// While true, the folder count passes leave IsChecked untouched; otherwise they turn a
        /// fully checked folder (true) into the indeterminate null state once files have been added
        /// to it.
        /// </summary>
        public static bool IsCheckeding { get { return Interlocked.Read(ref _isCheckeding) == 0 ? false : true; } set { Interlocked.Exchange(ref _isCheckeding, value ? 1 : 0); } }
        /// <summary>
        /// 是否正在刷新数据,此时Exception不响应
        /// </summary>
        private static long _isUpdateDataing = 0;
        public static bool IsUpdateDataing { get { return Interlocked.Read(ref _isUpdateDataing) == 1; } set { Interlocked.Exchange(ref _isUpdateDataing, value ? 1 : 0); } }
        /// <summary>
        /// 是否正在刷新数据,此时Exception不响应
        /// </summary>
        private static long _isRefreshDataing = 0;
        public static bool IsRefreshDataing { get { return Interlocked.Read(ref _isRefreshDataing) == 1; } set { Interlocked.Exchange(ref _isRefreshDataing, value ? 1 : 0); } }
        /// <summary>
        /// 是否取消刷新数据,此时Exception不响应
        /// </summary>
        private static long _isCancelUpdated = 0;
        public static bool IsCancelUpdated { get { return Interlocked.Read(ref _isCancelUpdated) == 1; } set { Interlocked.Exchange(ref _isCancelUpdated, value ? 1 : 0); } }

        /// <summary>
        /// 左侧所有类型勾选字典
        /// </summary>
        private static readonly Dictionary<FolderType, Byte> _fileTypeFilterDic = new Dictionary<FolderType, Byte>();
        /// <summary>
        /// 文件夹勾选AFolderPicture,BFolderVideo,CFolderMusic,DFolderDocument,EOther
        /// </summary>
        public static Dictionary<FolderType, Byte> FileTypeFilterDic { get { return _fileTypeFilterDic; } }

        /// <summary>
        /// Epoch start shifted by the local UTC offset read at type load, so converted stamps come
        /// out in local time; at UTC+8 this is 1970-01-01 08:00. The offset is read once, so a
        /// later daylight-saving change does not move it.
        /// </summary>
        private static readonly DateTime _startTime = new DateTime(1970, 1, 1, 0, 0, 0).AddTicks(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Ticks);
        /// <summary>
        /// 左侧根路径
        /// </summary>
        private static DiskFolder _rootFolder = null;
        /// <summary>
        /// The context the trees were built on, the page's: the folders found later are added to
        /// their parent's Children there.
        /// </summary>
        private static SynchronizationContext _treeContext;
        /// <summary>
        /// Null until InitRootFolder runs and again after ClearAllDic; InitiCloudFolder does not
        /// set it.
        /// </summary>
        public static DiskFolder FolderRoot { get { return _rootFolder; } }
        /// <summary>
        /// Also -1 when the root keeps its default id, as for Disk, SDCard, AllLocal, ReycleBin,
        /// Backup and Cloud scans, so -1 alone does not mean there is no root.
        /// </summary>
        public static int FolderRootId { get { return _rootFolder == null ? -1 : _rootFolder.Id; } }
        /// <summary>
        /// The roots the path tree shows: the scan's root folder, or null before a scan.
        /// </summary>
        public static List<DiskFolder> FolderRoots { get { return _rootFolder == null ? null : new List<DiskFolder> { _rootFolder }; } }
        /// <summary>
        /// iCloud note attachments by their key, which a note's label field names.
        /// </summary>
        public static SafeDictionary<string, DiskFile> NoteFileDic { get; } = new SafeDictionary<string, DiskFile>();
        /// <summary>
        /// 右侧根路径
        /// </summary>
        private static DiskFolder _typeRootFolder = null;
        /// <summary>
        /// Root of the category tree; its Count, rolled up from its children, feeds
        /// ScanTotalFileCount and the GC threshold in the parse methods.
        /// </summary>
        public static DiskFolder TypeFolderRoot { get { return _typeRootFolder; } }

        /// <summary>
        /// 左侧根路径
        /// </summary>
        private static DiskFolder _filterRootFolder = null;
        /// <summary>
        /// Copy of FolderRoot made by InitFilter; null while no filter is active.
        /// </summary>
        public static DiskFolder FilterFolderRoot { get { return _filterRootFolder; } }
        /// <summary>
        /// 右侧根路径
        /// </summary>
        private static DiskFolder _filterTypeRootFolder = null;
        /// <summary>
        /// Copy of TypeFolderRoot made by InitFilter; null while no filter is active.
        /// </summary>
        public static DiskFolder FilterTypeFolderRoot { get { return _filterTypeRootFolder; } }

        /// <summary>
        /// Filter keys from FilterHelper.GetFilterKeys for the whole condition, including its
        /// modify-time choice; ids under these keys are taken without any further time check.
        /// </summary>
        private static List<int> _wholeKeys = null;
        /// <summary>
        /// Keys for the same condition with the modify time set to All, built only when both a
        /// custom start and a custom end time are given; ids under them are kept only if their
        /// modify time falls in that range.
        /// </summary>
        private static List<int> _partKeys = null;
        /// <summary>
        /// The active condition, read by AddFilterFiles for the time range and for the type and tag
        /// dictionaries; null while no filter is active.
        /// </summary>
        private static FilterCondition _filterCondition = null;
        /// <summary>
        /// Serializes InitFilter, ResetFilter and AddFilesToFilterKeyFileDic, so a batch is never
        /// run through a filter that is half built or half cleared.
        /// </summary>
        private static readonly object _filterLock = new object();
        /// <summary>
        /// Wakes the consumer: set after each enqueue, on resume, on abort and by the wait loops.
        /// As an auto-reset event, each Set releases one WaitOne and then resets.
        /// </summary>
        private static readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Serialized file batches waiting for OnFileParse; a buffer stays at the head while it is
        /// parsed and is dequeued afterwards, so IsEmpty turns true only after the last one is
        /// finished.
        /// </summary>
        private static readonly ConcurrentQueue<byte[]> _jsonQueue = new ConcurrentQueue<byte[]>();
        /// <summary>
        /// Multiplier for the GC threshold; the parse methods raise it by one each time GCAction
        /// fires, and ClearAllDic and the Init methods put it back to 1.
        /// </summary>
        private static int _GCCount = 1;
        /// <summary>
        /// Partitions of the current scan keyed by Uuid, case ignored; null before Init and after
        /// WaitQueueCompleted or ClearAllDic, which makes both parse methods return without doing
        /// anything.
        /// </summary>
        private static Dictionary<string, DiskPartition> _partDic = null;

        /// <summary>
        /// 是否深度扫描
        /// </summary>
        public static bool IsDeepScan { get; set; }

        /// <summary>
        /// 是否做大内存回收
        /// </summary>
        public static Action<bool, bool> GCAction { get; set; }

        /// <summary>
        /// 是否抛出异常
        /// </summary>
        public static Action<Exception> ErrorAction { get; set; }

        /// <summary>
        /// Same text as the segment that ParseBuffer and SetFormatScanPath place after the mount
        /// point, outside recycle-bin scans, for missing files, lost-location files, recycle-bin
        /// files and thumbnail and signature results.
        /// </summary>
        public const string DeletedFiles = "-!";
        /// <summary>
        /// Same text as the segment under which SetFormatScanPath places files still present at
        /// their location in normal scans.
        /// </summary>
        public const string ExistFiles = "--!";
        /// <summary>
        /// Same text as the segment placed under "-!" for files found under $RECYCLE.BIN in normal
        /// scans, with that prefix removed from their path.
        /// </summary>
        public const string RecycleEx = "---!";
        /// <summary>
        /// Same text as the segment SetFormatScanPath uses for files marked IsLostLocation.
        /// </summary>
        public const string LostPath = "ｰ";
        /// <summary>
        /// Same text as the segment used for thumbnail and signature results, which carry no
        /// original location.
        /// </summary>
        public const string LostFileName = "ｰ!";
        /// <summary>
        /// Relative prefix compared with TempFullPath, case ignored; its length is cut from the
        /// path of recycle-bin files, so "$RECYCLE.BIN\x\a.txt" leaves "x\a.txt".
        /// </summary>
        private const string _recycle = "$RECYCLE.BIN\\";
        /// <summary>
        /// Both separators; AddPathToDic trims them from the end of a path, and InitRootFolder
        /// splits the scan folder on them.
        /// </summary>
        private static readonly char[] _splitString = new char[] { '\\', '/' };
        /// <summary>
        /// Last file id handed out; Interlocked.Increment gives the next one, so ids start at 1
        /// after ClearAllDic.
        /// </summary>
        private static int _no = 0;
        /// <summary>
        /// Last path-folder id, advanced only under _pathlock; the first id after a reset is 1.
        /// </summary>
        private static int _pathIndex = 0;
        /// <summary>
        /// Last category-node id; the AllType root takes 1 when Init follows ClearAllDic.
        /// </summary>
        private static int _typePathIndex = 0;
        /// <summary>
        /// Last source-path id, advanced only under _sourcePathlock.
        /// </summary>
        private static int _sourcePathIndex = 0;
        /// <summary>
        /// True when the first partition is a recycle-bin scan; files then sit directly under the
        /// mount point instead of under the "-!" segment.
        /// </summary>
        private static bool _isRecyclyData = false;
        /// <summary>
        /// When true, the consumer skips parsing and only hands raw buffers to _zipFileAction, so
        /// no trees are built.
        /// </summary>
        private static bool _enableSmallMemory = false;
        /// <summary>
        /// Set by InitiCloudFolder and cleared by InitRootFolder; it makes the consumer call
        /// ParseiCloudBuffer.
        /// </summary>
        private static bool _enableiCloudScan = false;
        /// <summary>
        /// Enhanced-video scans skip the layout segments and the office checks, building each path
        /// as mount point plus relative path; the root is then created collapsed.
        /// </summary>
        private static bool _enableEnhancedVideo = false;
        /// <summary>
        /// Token of the running consumer; InitThread replaces it, and the consumer clears it on
        /// exit only if the field still holds its own token.
        /// </summary>
        private static CancellationTokenSource _cancelToken = null;
        /// <summary>
        /// Shared by the Parallel.ForEach calls here and by the PLINQ time filter, which caps them
        /// at half the processors.
        /// </summary>
        private static readonly ParallelOptions _options = new ParallelOptions
        {
            CancellationToken = CancellationToken.None,
            MaxDegreeOfParallelism = GetProcessorCount(),
            TaskScheduler = TaskScheduler.Default
        };
        /// <summary>
        /// 扩展名对应的文件类型
        /// </summary>
        private static readonly Dictionary<string, FolderType> _extensionTypeDic = new Dictionary<string, FolderType>(StringComparer.OrdinalIgnoreCase)
        {
            { ".PNG", FolderType.BPhoto }, { ".GIF", FolderType.BPhoto }, { ".BMP", FolderType.BPhoto }, { ".JPG", FolderType.BPhoto }, { ".ICO", FolderType.BPhoto },
            { ".EMF", FolderType.BPhoto }, { ".RAW", FolderType.BPhoto }, { ".JPEG", FolderType.BPhoto }, { ".JFIF", FolderType.BPhoto }, { ".EXIF", FolderType.BPhoto },
            { ".PSD", FolderType.BPhoto }, { ".3FR", FolderType.BPhoto }, { ".ABR", FolderType.BPhoto }, { ".ARW", FolderType.BPhoto }, { ".CDR", FolderType.BPhoto },
            { ".CDT", FolderType.BPhoto }, { ".CPL", FolderType.BPhoto }, { ".CPT", FolderType.BPhoto }, { ".CR2", FolderType.BPhoto }, { ".CR3", FolderType.BPhoto },
            { ".CRW", FolderType.BPhoto }, { ".DCR", FolderType.BPhoto }, { ".DDS", FolderType.BPhoto }, { ".DIB", FolderType.BPhoto }, { ".DNG", FolderType.BPhoto },
            { ".DRW", FolderType.BPhoto }, { ".EPS", FolderType.BPhoto }, { ".ERF", FolderType.BPhoto }, { ".EXR", FolderType.BPhoto }, { ".FBX", FolderType.BPhoto },
            { ".FH11", FolderType.BPhoto }, { ".FLM", FolderType.BPhoto }, { ".HDR", FolderType.BPhoto }, { ".IMG", FolderType.BPhoto }, { ".ITC2", FolderType.BPhoto },
            { ".ITHMB", FolderType.BPhoto }, { ".JPG2", FolderType.BPhoto }, { ".MDI", FolderType.BPhoto }, { ".MEF", FolderType.BPhoto }, { ".MPF", FolderType.BPhoto },
            { ".MRW", FolderType.BPhoto }, { ".NEF", FolderType.BPhoto }, { ".NRW", FolderType.BPhoto }, { ".ORF", FolderType.BPhoto }, { ".PCD", FolderType.BPhoto },
            { ".PCT", FolderType.BPhoto }, { ".PEF", FolderType.BPhoto }, { ".PS", FolderType.BPhoto }, { ".PSB", FolderType.BPhoto }, { ".PSPIMAGE", FolderType.BPhoto },
            { ".PSQ", FolderType.BPhoto }, { ".QXD", FolderType.BPhoto }, { ".RAF", FolderType.BPhoto }, { ".RW2", FolderType.BPhoto }, { ".SDK", FolderType.BPhoto },
            { ".SR2", FolderType.BPhoto }, { ".SRF", FolderType.BPhoto }, { ".SRW", FolderType.BPhoto }, { ".SVG", FolderType.BPhoto }, { ".SVGZ", FolderType.BPhoto },
            { ".TARGA", FolderType.BPhoto }, { ".TGA", FolderType.BPhoto }, { ".TIF", FolderType.BPhoto }, { ".TIFF", FolderType.BPhoto }, { ".WMF", FolderType.BPhoto },
            { ".X3F", FolderType.BPhoto }, { ".HEIC", FolderType.BPhoto }, { ".HEIF", FolderType.BPhoto }, { ".WEBP", FolderType.BPhoto }, { ".MOS", FolderType.BPhoto },
            { ".KDC", FolderType.BPhoto }, { ".WDP", FolderType.BPhoto },
            { ".ASF", FolderType.CVideo }, { ".AVI", FolderType.CVideo }, { ".FLV", FolderType.CVideo }, { ".MOV", FolderType.CVideo }, { ".MP4", FolderType.CVideo },
            { ".3G2", FolderType.CVideo }, { ".3GP", FolderType.CVideo }, { ".3GP2", FolderType.CVideo }, { ".3GPP", FolderType.CVideo }, { ".AAF", FolderType.CVideo },
            { ".AEP", FolderType.CVideo }, { ".AEPX", FolderType.CVideo }, { ".ASX", FolderType.CVideo }, { ".AVP", FolderType.CVideo }, { ".AVS", FolderType.CVideo },
            { ".BUP", FolderType.CVideo }, { ".DIVX", FolderType.CVideo }, { ".DV", FolderType.CVideo }, { ".EDL", FolderType.CVideo }, { ".ENC", FolderType.CVideo },
            { ".FCP", FolderType.CVideo }, { ".FCPROJECT", FolderType.CVideo }, { ".HDMOV", FolderType.CVideo }, { ".IFO", FolderType.CVideo }, { ".IMOVIEPROJ", FolderType.CVideo },
            { ".M2P", FolderType.CVideo }, { ".M2T", FolderType.CVideo }, { ".M2TS", FolderType.CVideo }, { ".M4V", FolderType.CVideo }, { ".MKV", FolderType.CVideo },
            { ".MPEG", FolderType.CVideo }, { ".MPE", FolderType.CVideo }, { ".MPG", FolderType.CVideo }, { ".MPG2", FolderType.CVideo }, { ".MTS", FolderType.CVideo },
            { ".MTV", FolderType.CVideo }, { ".MXF", FolderType.CVideo }, { ".NSV", FolderType.CVideo }, { ".OGV", FolderType.CVideo }, { ".PLB", FolderType.CVideo },
            { ".PMF", FolderType.CVideo }, { ".PPJ", FolderType.CVideo }, { ".PRPROJ", FolderType.CVideo }, { ".QT", FolderType.CVideo }, { ".QTL", FolderType.CVideo },
            { ".RM", FolderType.CVideo }, { ".RMVB", FolderType.CVideo }, { ".SUB", FolderType.CVideo }, { ".SWF", FolderType.CVideo }, { ".TS", FolderType.CVideo },
            { ".VOB", FolderType.CVideo }, { ".VSP", FolderType.CVideo }, { ".WEBM", FolderType.CVideo }, { ".WLMP", FolderType.CVideo }, { ".WMV", FolderType.CVideo },
            { ".WTV", FolderType.CVideo }, { ".F4V", FolderType.CVideo }, { ".INSV", FolderType.CVideo }, { ".RSV", FolderType.CVideo },
            { ".AAC", FolderType.EAudio }, { ".M4A", FolderType.EAudio }, { ".MP3", FolderType.EAudio }, { ".OGG", FolderType.EAudio }, { ".APE", FolderType.EAudio },
            { ".WMA", FolderType.EAudio }, { ".WAV", FolderType.EAudio }, { ".AA", FolderType.EAudio }, { ".AA3", FolderType.EAudio }, { ".AC3", FolderType.EAudio },
            { ".AIF", FolderType.EAudio }, { ".AIFF", FolderType.EAudio }, { ".AMR", FolderType.EAudio }, { ".AMZ", FolderType.EAudio }, { ".CAF", FolderType.EAudio },
            { ".CDA", FolderType.EAudio }, { ".CFA", FolderType.EAudio }, { ".DAC", FolderType.EAudio }, { ".DCF", FolderType.EAudio }, { ".DCM", FolderType.EAudio },
            { ".DIG", FolderType.EAudio }, { ".DSS", FolderType.EAudio }, { ".DTS", FolderType.EAudio }, { ".EMX", FolderType.EAudio }, { ".FLAC", FolderType.EAudio },
            { ".GPX", FolderType.EAudio }, { ".HMA", FolderType.EAudio }, { ".IFF", FolderType.EAudio }, { ".IMY", FolderType.EAudio }, { ".M3U", FolderType.EAudio },
            { ".M3U8", FolderType.EAudio }, { ".M4R", FolderType.EAudio }, { ".MID", FolderType.EAudio }, { ".MIDI", FolderType.EAudio }, { ".MP2", FolderType.EAudio },
            { ".MPA", FolderType.EAudio }, { ".MSV", FolderType.EAudio }, { ".MUP", FolderType.EAudio }, { ".MXP4", FolderType.EAudio }, { ".NCOR", FolderType.EAudio },
            { ".NKI", FolderType.EAudio }, { ".OMA", FolderType.EAudio }, { ".PCAST", FolderType.EAudio }, { ".PEK", FolderType.EAudio }, { ".PLS", FolderType.EAudio },
            { ".RA", FolderType.EAudio }, { ".RNS", FolderType.EAudio }, { ".SFA", FolderType.EAudio }, { ".SMF", FolderType.EAudio }, { ".SND", FolderType.EAudio },
            { ".VQF", FolderType.EAudio }, { ".OGA", FolderType.EAudio },
            { ".NUMBERS", FolderType.Document }, { ".CWK", FolderType.Document }, { ".EPUB", FolderType.Document }, { ".INDD", FolderType.Document }, { ".MAT", FolderType.Document },
            { ".ODF", FolderType.Document }, { ".ODG", FolderType.Document }, { ".ODP", FolderType.Document }, { ".ODS", FolderType.Document }, { ".ODT", FolderType.Document },
            { ".PLIST", FolderType.Document }, { ".PAGES", FolderType.Document }, { ".TAX", FolderType.Document }, { ".VCF", FolderType.Document }, { ".VSD", FolderType.Document },
            { ".AI", FolderType.Document }, { ".PDF", FolderType.Document }, { ".PPT", FolderType.Document }, { ".PPTX", FolderType.Document }, { ".POTM", FolderType.Document },
            { ".PPTM", FolderType.Document }, { ".XLS", FolderType.Document }, { ".XLSX", FolderType.Document }, { ".XLSB", FolderType.Document }, { ".XLSM", FolderType.Document },
            { ".XLTM", FolderType.Document }, { ".DOC", FolderType.Document }, { ".DOCX", FolderType.Document }, { ".DOCM", FolderType.Document }, { ".DOTM", FolderType.Document },
            { ".TXT", FolderType.Document }, { ".CSV", FolderType.Document }, { ".KEY", FolderType.Document }, { ".RTF", FolderType.Document }, { ".XML", FolderType.Document },
            { ".XAML", FolderType.Document }, { ".H", FolderType.Document }, { ".C", FolderType.Document }, { ".CPP", FolderType.Document }, { ".DSP", FolderType.Document },
            { ".DSW", FolderType.Document }, { ".JAVA", FolderType.Document }, { ".CS", FolderType.Document }, { ".BAT", FolderType.Document }, { ".BAS", FolderType.Document },
            { ".COM", FolderType.Document }, { ".LRC", FolderType.Document }, { ".CMD", FolderType.Document }, { ".JSON", FolderType.Document }, { ".PY", FolderType.Document },
            { ".LOG", FolderType.Document }, { ".REG", FolderType.Document }, { ".INI", FolderType.Document }, { ".INF", FolderType.Document }, { ".CONFIG", FolderType.Document },
            { ".HWP", FolderType.Document }, { ".HWPX", FolderType.Document }, { ".CELL", FolderType.Document }, { ".SHOW", FolderType.Document },
            { ".ASP", FolderType.HWeb }, { ".ATT", FolderType.HWeb }, { ".CSS", FolderType.HWeb }, { ".HTM", FolderType.HWeb }, { ".HTML", FolderType.HWeb },
            { ".JS", FolderType.HWeb }, { ".ASPX", FolderType.HWeb }, { ".DOWNLOAD", FolderType.HWeb }, { ".ECE", FolderType.HWeb }, { ".JSP", FolderType.HWeb },
            { ".PHP", FolderType.HWeb }, { ".RSS", FolderType.HWeb }, { ".WEBLOC", FolderType.HWeb }, { ".XHTML", FolderType.HWeb },
            { ".OLM", FolderType.GEmail }, { ".PST", FolderType.GEmail }, { ".DBX", FolderType.GEmail }, { ".MBOX", FolderType.GEmail }, { ".EML", FolderType.GEmail },
            { ".EDB", FolderType.GEmail }, { ".EMAIL", FolderType.GEmail }, { ".EMLX", FolderType.GEmail }, { ".FOL", FolderType.GEmail }, { ".MAI", FolderType.GEmail },
            { ".MIM", FolderType.GEmail }, { ".MSF", FolderType.GEmail }, { ".MSG", FolderType.GEmail }, { ".NSF", FolderType.GEmail }, { ".OAB", FolderType.GEmail },
            { ".WAB", FolderType.GEmail },
            { ".SIT", FolderType.FArchive }, { ".SITX", FolderType.FArchive }, { ".PKG", FolderType.FArchive }, { ".DIST", FolderType.FArchive }, { ".BUNDLE", FolderType.FArchive },
            { ".APK", FolderType.FArchive }, { ".CHM", FolderType.FArchive }, { ".7Z", FolderType.FArchive }, { ".ZIP", FolderType.FArchive }, { ".RAR", FolderType.FArchive },
            { ".7ZIP", FolderType.FArchive }, { ".BZ2", FolderType.FArchive }, { ".BZIP", FolderType.FArchive }, { ".BZIP2", FolderType.FArchive }, { ".DMG", FolderType.FArchive },
            { ".GZ", FolderType.FArchive }, { ".GZIP", FolderType.FArchive }, { ".ISO", FolderType.FArchive }, { ".TAR", FolderType.FArchive }, { ".TGZ", FolderType.FArchive },
            { ".ZIPX", FolderType.FArchive }, { ".WIM", FolderType.FArchive }, { ".JAR", FolderType.FArchive }, { ".XZ", FolderType.FArchive }, { ".AR", FolderType.FArchive },
            { ".ARJ", FolderType.FArchive }, { ".XAR", FolderType.FArchive }, { ".CAB", FolderType.FArchive }, { ".IHEX", FolderType.FArchive }, { ".LZH", FolderType.FArchive },
            { ".LZMA", FolderType.FArchive }, { ".MSI", FolderType.FArchive }, { ".RPM", FolderType.FArchive }, { ".Z", FolderType.FArchive }
        };
        private static readonly List<FolderType> _gaExtFolderTypes = new List<FolderType>() { FolderType.BPhoto, FolderType.CVideo, FolderType.EAudio, FolderType.Document, FolderType.DDatabase, FolderType.FArchive };
        /// <summary>
        /// Office临时文档扩展名
        /// </summary>
        private static readonly Dictionary<string, string> _tempOfficeDoc = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".doc", string.Empty },
            { ".docx", string.Empty },
            { ".ppt", string.Empty },
            { ".pptx", string.Empty },
            { ".xls", string.Empty },
            { ".xlsx", string.Empty },
            { ".xlsb", string.Empty }
        };
        #endregion

        #region 后台线程
        /// <summary>
        /// These attributes let the catch below handle corrupted-state exceptions on .NET
        /// Framework; any failure falls back to 1.
        /// </summary>
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        private static int GetProcessorCount()
        {
            try
            {
                // Half the cores, at least 1: 8 gives 4, while 3 gives 1 by integer division and
                // then passes the "at least 1" test as 1.
                int processCount = Environment.ProcessorCount / 2;
                return processCount > 1 ? processCount : 1;
            }
            catch
            {
            }
            return 1;
        }
        /// <summary>
        /// 文件准备分类完成
        /// </summary>
        public static void InitThread()
        {
            // Cancels any earlier consumer first; each loop watches only its own token, so the old
            // one exits at its next check while the new one starts.
            AbortThread();
            var cancelToken = new CancellationTokenSource();
            _cancelToken = cancelToken;
            // LongRunning asks the default scheduler for a dedicated thread, since the loop blocks
            // on the event for the whole scan instead of handing its thread back to the pool.
            Task.Factory.StartNew(() =>
            {
                OnFileParse(cancelToken);
            }, cancelToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
        public static void AbortThread()
        {
            try
            {
                // Cancel throws ObjectDisposedException once the consumer has disposed the source;
                // the empty catch absorbs that.
                if (_cancelToken != null && !_cancelToken.IsCancellationRequested)
                    _cancelToken.Cancel();
            }
            catch
            {
            }
            // Set even when there is no token, so a consumer blocked in WaitOne wakes and sees its
            // cancelled token.
            _autoResetEvent.Set();
        }

        /// <summary>
        /// Clears the three callbacks; every call site uses ?.Invoke, so a null callback just skips
        /// the call.
        /// </summary>
        public static void RemoveAllEvent()
        {
            try
            {
                GCAction = null;
                ErrorAction = null;
                ScanFileAction = null;
            }
            catch
            {
            }
        }
        /// <summary>
        /// 毫秒时间戳转时间
        /// </summary>
        /// <param name="timestamp">A time stamp.</param>
        /// <returns></returns>
        public static DateTime? TimestampToDataTime(this long? timestamp)
        {
            // Divides by 100 and adds the result as ticks; a tick is 100 ns, so 1,000,000,000
            // becomes 10,000,000 ticks, one second after _startTime. Null and 0 both give null.
            return timestamp == null || timestamp == 0 ? (DateTime?)null : _startTime.AddTicks((long)(timestamp.Value / 100d));
        }
        /// <summary>
        /// 时间转毫秒时间戳（精度略有下降）
        /// </summary>
        /// <param name="value">A time stamp.</param>
        /// <returns></returns>
        public static long? DataTimeToTimestamp(this DateTime? value)
        {
            // Inverse of TimestampToDataTime: ticks since _startTime times 100, so one second
            // later gives 1,000,000,000.
            return value == null ? (long?)null : (long)((value.Value - _startTime).Ticks * 100L);
        }
        /// <summary>
        /// 将路径大量重合的文件夹进行压缩
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="file"></param>
        /// <param name="fileName"></param>
        internal static void SavePathToDic(this string fullPath, DiskFile file, out string fileName)
        {
            var dir = PathHelper.GetDirectoryName(fullPath);
            if (string.IsNullOrWhiteSpace(dir))
            {
                // A path with no directory part is treated as its own folder.
                dir = fullPath;
            }

            fileName = PathHelper.GetFileName(fullPath);
            // Each call draws a fresh id from the shared counter, so saving the same path twice
            // yields two file ids.
            file.Id = Interlocked.Increment(ref _no);
            file.ParentId = AddPathToDic(dir);
            // The mount point runs up to and including the first colon: "C:\a\b.txt" gives "C:".
            // With no colon, IndexOf returns -1 and the mount point is empty.
            file.MountPoint = dir.Substring(0, dir.IndexOf(':') + 1);
        }
        /// <summary>
        /// 路径转换
        /// </summary>
        /// <param name="file"></param>
        /// <param name="fileName"></param>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public static string UnCompressPath(DiskFile file, string fileName, int folderId)
        {
            // Joins the stored folder and the name, adding a backslash only when the folder lacks
            // one: folder "C:\a" and "b.txt" give "C:\a\b.txt".
            if (_pathIndexDic.TryGetValue(folderId, out string dir))
            {
                if (string.IsNullOrWhiteSpace(dir))
                {
                    // A blank folder entry yields the bare name.
                    return fileName;
                }
                if (!dir.EndsWith("\\") && !dir.EndsWith("/"))
                {
                    return dir + "\\" + fileName;
                }
                return dir + fileName;
            }
            else
            {
                // An unknown folder id falls back to the file's mount point, as in "C:\b.txt".
                return file.MountPoint + "\\" + fileName;
            }
        }
        public static string UnCompressPath(int folderId)
        {
            if (!_pathIndexDic.TryGetValue(folderId, out string dir))
            {
                return string.Empty;
            }

            // A drive root ("C:", its trailing backslash trimmed when stored) gets it back.
            if (dir.EndsWith(":"))
            {
                return dir + "\\";
            }

            return dir;
        }

        /// <summary>
        /// 源路径转换
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public static string UnCompressSourcePath(string fileName, int folderId)
        {
            // An unknown id gives an empty string rather than a path without a folder.
            if (!_sourceIndexDic.TryGetValue(folderId, out string dir))
            {
                return string.Empty;
            }

            // Path.Combine adds a separator when needed and returns fileName alone if fileName is
            // rooted.
            return Path.Combine(dir, fileName);
        }
        /// <summary>
        /// 将路径大量重合的文件夹进行压缩
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="fileName"></param>
        internal static int SaveSourcePathToDic(this string fullPath, out string fileName)
        {
            // Assigned first so the out value is set on every path through the method.
            fileName = string.Empty;
            var dir = PathHelper.GetDirectoryName(fullPath);
            if (string.IsNullOrWhiteSpace(dir))
            {
                dir = fullPath;
            }

            fileName = PathHelper.GetFileName(fullPath);

            // Check and add run under one lock, so a directory seen by two threads gets one id; a
            // known directory reuses its id.
            lock (_sourcePathlock)
            {
                if (!_sourcePathDic.TryGetValue(dir, out int dirId))
                {
                    // The field is read again after the increment; the lock keeps that read equal
                    // to the value just taken.
                    Interlocked.Increment(ref _sourcePathIndex);
                    _sourceIndexDic.TryAdd(_sourcePathIndex, dir);
                    _sourcePathDic.TryAdd(dir, _sourcePathIndex);
                    dirId = _sourcePathIndex;
                }

                return dirId;
            }
        }
        /// <summary>
        /// 将目录添加在字典中
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static int AddPathToDic(string path)
        {
            lock (_pathlock)
            {
                // Trailing separators are removed before the lookup, so "C:\a\" and "C:\a" share
                // one id and a drive root is stored as "C:"; UnCompressPath(int) puts the
                // backslash back.
                path = path.TrimEnd(_splitString);
                // Keys ignore case, so "C:\A" and "c:\a" are one folder.
                if (!_pathDic.TryGetValue(path, out int dirId))
                {
                    // The first id after a reset is 1.
                    Interlocked.Increment(ref _pathIndex);
                    _pathIndexDic.TryAdd(_pathIndex, path);
                    _pathDic.TryAdd(path, _pathIndex);
                    dirId = _pathIndex;
                }
                return dirId;
            }

        }
        private static int AddTypePathToDic(string path)
        {
            // Only backslashes are trimmed, the separator every category path here is formatted
            // with.
            path = path.TrimEnd(new char[] { '\\' });
            if (!_typePathDic.TryGetValue(path, out int dirId))
            {
                // With no lock here, a concurrent caller may have stored the path first; its id
                // is the one returned.
                dirId = _typePathDic.GetOrAdd(path, Interlocked.Increment(ref _typePathIndex));
            }

            return dirId;
        }
        public static bool TryGetFolderId(string path, out int folderId)
        {
            folderId = -1;
            // The match ignores case only; trailing separators are not trimmed, so "C:\" misses
            // the stored "C:".
            if (_pathDic.ContainsKey(path))
            {
                folderId = _pathDic[path];
                return true;
            }
            return false;
        }
        public static bool TryGetTypeFolderId(string path, out int folderId)
        {
            folderId = -1;
            // The path must be in the same "AllType\..." form it was stored in.
            if (_typePathDic.ContainsKey(path))
            {
                folderId = _typePathDic[path];
                return true;
            }
            return false;
        }
        public static Tuple<DiskFolder, DiskFolder> InitRootFolder(List<DiskPartition> parts, Disk disk, Action<byte[]> zipFileAction)
        {
            // With no partitions nothing is reset, and null is returned.
            if (parts == null || parts.Count == 0)
            {
                return null;
            }

            _zipFileAction = zipFileAction;
            _GCCount = 1;
            // Scan-wide modes come from the first partition only, even when several are passed.
            var part = parts[0];
            _enableiCloudScan = false;
            _enableSmallMemory = part.EnableSmallMemory;
            _isRecyclyData = part.ScanPartitionType == DiskPartitionType.ReycleBin;
            _enableEnhancedVideo = part.IsEnhancedVideoScan;
            // Partitions are keyed by Uuid; entries with a null Uuid or a repeated one are left
            // out.
            _partDic = new Dictionary<string, DiskPartition>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in parts)
            {
                if (item.Uuid != null && !_partDic.ContainsKey(item.Uuid))
                {
                    _partDic.Add(item.Uuid, item);
                }
            }

            if (_partDic.Count == 0)
            {
                // With no Uuid at all, the first partition is stored under "1" so ParseBuffer
                // still finds a mount point; isSystem is then false unless a batch's Uuid is "1".
                _partDic.Add("1", parts[0]);
            }

            // The id -1 stays for partition types that do not replace it below; the root starts
            // collapsed in enhanced-video scans.
            _rootFolder = new DiskFolder
            {
                Id = -1,
                PartitionType = part.ScanPartitionType,
                Level = 0,
                IsExpanded = !_enableEnhancedVideo,
                IsSelected = true
            };
            _rootFolder.CreateChilds();
            // Captured here, so Init has to run on the page's thread for later folders to be
            // posted there; on a thread with no context this is null and LinkChildFolder adds
            // children directly.
            _treeContext = SynchronizationContext.Current;
            switch (part.ScanPartitionType)
            {
                case DiskPartitionType.Desktop:
                case DiskPartitionType.Document:
                    // For folder scans the root is the scan folder itself; its path id is the one
                    // AddFilesToFolderDic reaches while walking file paths, so the walk attaches
                    // below it.
                    _rootFolder.Id = AddPathToDic(part.ScanFolder);
                    _rootFolder.FileName = part.ScanFolder.Split(_splitString, StringSplitOptions.RemoveEmptyEntries)
                     ?.LastOrDefault()?.Trim();
                    _rootFolder.MountPoint = parts[0].MountPoint;
                    break;
                case DiskPartitionType.AllLocal:
                case DiskPartitionType.Disk:
                case DiskPartitionType.SDCard:
                    // Whole-disk scans name the root after the disk; AddFilesToFolderDic later
                    // makes one mount-point folder per partition under it.
                    _rootFolder.FileName = disk.Name;
                    break;
                case DiskPartitionType.ReycleBin:
                    break;
                case DiskPartitionType.Backup:
                    break;
                case DiskPartitionType.Cloud:
                    _rootFolder.FileName = parts[0].Name;
                    break;
                default:
                    // Other types use the mount point as the root, so its path id equals the one
                    // AddFilesToFolderDic looks up, and files join it directly.
                    _rootFolder.Id = AddPathToDic(part.MountPoint);
                    _rootFolder.FileName = parts[0].Name;
                    _rootFolder.MountPoint = part.MountPoint;
                    break;
            }

            // For disk-type scans this stores the root under -1, the ParentId that mount-point
            // folders later get.
            _folderDic.TryAdd(_rootFolder.Id, _rootFolder);

            // The category root is keyed by the path "AllType"; each category path built in this
            // class starts with it, so the node walks hang off this root.
            _typeRootFolder = new DiskFolder()
            {
                Id = AddTypePathToDic(string.Format("{0}", FolderType.AllType)),
                Level = 0,
                MountPoint = part.MountPoint,
                FileName = _rootFolder.FileName,
                PartitionType = _rootFolder.PartitionType,
                IsSelected = true,
                IsExpanded = true,
                IsTypeFolder = true
            };
            _typeRootFolder.CreateChilds();

            _typeFolderDic.TryAdd(_typeRootFolder.Id, _typeRootFolder);
            return Tuple.Create(_rootFolder, _typeRootFolder);
        }

        public static DiskFolder InitiCloudFolder(List<DiskPartition> parts, Action<byte[]> zipFileAction)
        {
            if (parts == null || parts.Count == 0)
            {
                return null;
            }

            _zipFileAction = zipFileAction;
            _GCCount = 1;
            // iCloud mode turns off small-memory, recycle-bin and enhanced-video handling, so the
            // consumer sends buffers to ParseiCloudBuffer.
            _enableiCloudScan = true;
            _enableSmallMemory = false;
            _isRecyclyData = false;
            _enableEnhancedVideo = false;
            // Only the category tree is built for iCloud; the path root is left as it was.
            _typeRootFolder = new DiskFolder
            {
                // 该分区整条路径为：所有类型\\分区类型
                Id = AddTypePathToDic(string.Format("{0}", FolderType.AllType)),
                Level = 0
            };
            _typeRootFolder.CreateChilds();
            _treeContext = SynchronizationContext.Current;
            _typeFolderDic.TryAdd(_typeRootFolder.Id, _typeRootFolder);
            // The five category nodes made under file-holding partitions; GetiCloudTypePath maps
            // extensions onto exactly these.
            var extFolderTypes = new List<FolderType>() { FolderType.BPhoto, FolderType.CVideo, FolderType.EAudio, FolderType.Document, FolderType.IOther };
            _partDic = new Dictionary<string, DiskPartition>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in parts)
            {
                // Partitions with no Uuid get no node, and ParseiCloudBuffer drops their batches
                // because it finds no partition for them.
                if (item.Uuid != null)
                {
                    if (!_partDic.ContainsKey(item.Uuid))
                    {
                        _partDic.Add(item.Uuid, item);
                    }

                    // Partition node under the root, keyed "AllType\<partition type>", the path
                    // AddiCloudFileToTypeFolderDic looks up.
                    var parentFolder = new DiskFolder
                    {
                        Id = AddTypePathToDic(
                            string.Format(
                                "{0}\\{1}",
                                FolderType.AllType,
                                item.PartitionType)),
                        ParentId = _typeRootFolder.Id,
                        Level = (ushort)(_typeRootFolder.Level + 1),
                        PartitionType = item.PartitionType,
                        FolderType = FolderType.Document,
                        IsTypeFolder = true
                    };
                    //如果是iCloud Disk
                    parentFolder.CreateChilds();
                    // The folder type defaults to Document; iCloud Drive nodes use AllType, and
                    // photo or video library nodes use BPhoto.
                    if (item.PartitionType == DiskPartitionType.ICloudDisk)
                    {
                        parentFolder.FolderType = FolderType.AllType;
                    }
                    //照片
                    else if (item.PartitionType == DiskPartitionType.ICloudPhoto || item.PartitionType == DiskPartitionType.ICloudVideo)
                    {
                        parentFolder.FolderType = FolderType.BPhoto;
                    }
                    // Drive, note-attachment and calendar-attachment partitions hold files of any
                    // kind and get the five category children; photo and other partitions keep
                    // their files directly on the partition node.
                    if (item.PartitionType == DiskPartitionType.ICloudDisk || item.PartitionType == DiskPartitionType.ICloudNoteAttach || item.PartitionType == DiskPartitionType.ICloudCalendarAttach)
                    {
                        foreach (var tempType in extFolderTypes)
                        {
                            // 该节点整条路径为：所有类型\分区类型\文件类型
                            var exsfolder = new DiskFolder
                            {
                                Id = AddTypePathToDic(
                                    string.Format(
                                        "{0}\\{1}\\{2}",
                                        FolderType.AllType,
                                        item.PartitionType,
                                        tempType)),
                                ParentId = parentFolder.Id,
                                Level = (ushort)(parentFolder.Level + 1),
                                FolderType = tempType,
                                IsTypeFolder = true
                            };

                            // Added to both the lookup map and the visible children directly,
                            // since this setup runs on the calling thread.
                            parentFolder.ChildFolderDic.TryAdd(exsfolder.Id, exsfolder);
                            parentFolder.AddChild(exsfolder);
                            _typeFolderDic.TryAdd(exsfolder.Id, exsfolder);
                        }
                    }
                    // Registered in the root's maps and in _typeFolderDic so later lookups by path
                    // id find it.
                    _typeRootFolder.ChildFolderDic.TryAdd(parentFolder.Id, parentFolder);
                    _typeRootFolder.AddChild(parentFolder);
                    _typeFolderDic.TryAdd(parentFolder.Id, parentFolder);
                }
            }

            return _typeRootFolder;
        }
        public static Tuple<DiskFolder, DiskFolder> InitFilter(FilterCondition condition)
        {
            lock (_filterLock)
            {
                _filterCondition = condition;
                // Copies of the master roots; this needs InitRootFolder to have run, and it
                // happens before the try, so a null root throws to the caller.
                _filterRootFolder = _rootFolder.Copy();
                _filterTypeRootFolder = _typeRootFolder.Copy();
                _filterRootFolder.IsExpanded = true;
                _filterRootFolder.IsSelected = true;
                _filterTypeRootFolder.IsExpanded = true;
                _filterTypeRootFolder.IsSelected = true;
                try
                {
                    // Old filtered folders and files are dropped before the new keys are computed.
                    _filterFileDic.Clear();
                    _filterFolderDic.Clear();
                    _filterTypeFolderDic.Clear();

                    // Keys for the full condition, including its modify-time choice.
                    _wholeKeys = FilterHelper.GetFilterKeys(condition.FileStatusType, condition.FileType, condition.FileSizeType, condition.ModifyTimeType, condition.TagsType);
                    _partKeys = null;
                    // A custom range adds a second key set that ignores time; AddFilterFiles
                    // checks the times of those files one by one.
                    if (condition.ModifyStartTime != null && condition.ModifyEndTime != null)
                    {
                        _partKeys = FilterHelper.GetFilterKeys(condition.FileStatusType, condition.FileType, condition.FileSizeType, FilterModifyTimeType.All, condition.TagsType);
                    }

                    // The roots are registered first so that filtered folders climbing upward link
                    // into these copies; this also marks the filter as active for
                    // AddFilesToFilterKeyFileDic.
                    _filterFolderDic.TryAdd(_filterRootFolder.Id, _filterRootFolder);
                    _filterTypeFolderDic.TryAdd(_filterTypeRootFolder.Id, _filterTypeRootFolder);

                    // Runs every file indexed so far through the filter, with isInitFilter true so
                    // check states are recomputed from the children.
                    AddFilterFiles(_filterKeyFileDic, true);
                }
                catch
                {
                }

                // Returned even if filling failed, leaving a partly filled filtered tree.
                return Tuple.Create(_filterRootFolder, _filterTypeRootFolder);
            }
        }
        public static void ResetFilter(Action<DiskFolder> removeAction)
        {
            lock (_filterLock)
            {
                try
                {
                    // removeAction is called from several threads at once, one call per expanded
                    // folder, so it must cope with concurrent calls; collapsed folders are
                    // skipped.
                    if (_filterFolderDic.Count > 0)
                        Parallel.ForEach(_filterFolderDic.Values, _options, item =>
                        {
                            if (item.IsExpanded)
                            {
                                removeAction?.Invoke(item);
                            }
                        });
                    if (_filterTypeFolderDic.Count > 0)
                        Parallel.ForEach(_filterTypeFolderDic.Values, _options, item =>
                        {
                            if (item.IsExpanded)
                            {
                                removeAction?.Invoke(item);
                            }
                        });
                }
                catch
                {
                }

                // Clearing happens even if a callback threw, so afterwards no filter is active.
                _filterFileDic.Clear();
                _filterFolderDic.Clear();
                _filterTypeFolderDic.Clear();

                // With these null and the filtered-folder map empty, AddFilesToFilterKeyFileDic
                // stops filtering new batches.
                _filterCondition = null;
                _filterRootFolder = null;
                _filterTypeRootFolder = null;
                _wholeKeys = null;
                _partKeys = null;
            }
        }
        #endregion

        #region 文件解析
        private static string _appDataDir = string.Empty;
        private static string _tempDir = string.Empty;
        private static Action<byte[]> _zipFileAction = null;
        internal static void AddBufferToQueue(byte[] buffer)
        {
            // Enqueue comes before Set, so a consumer waiting on an empty queue wakes to find this
            // buffer.
            _jsonQueue.Enqueue(buffer);
            _autoResetEvent.Set();
        }
        /// <summary>
        /// 扫描界面数据刷新
        /// </summary>
        public static Action<bool> ScanFileAction;
        /// <summary>
        /// 线程结束时调用
        /// </summary>
        /// <param name="completeAction"></param>
        public static void WaitQueueCompleted(Action completeAction = null)
        {
            try
            {
                // Resumes first, because a paused consumer never drains the queue and the loop
                // below would not end.
                IsPauseScan = false;
                _autoResetEvent.Set();
                // Polls every 300 ms and sets the event each time in case a signal was missed;
                // buffers leave the queue only after parsing, so an empty queue means the last
                // batch is done.
                while (!_jsonQueue.IsEmpty)
                {
                    Thread.Sleep(300);
                    _autoResetEvent.Set();
                }

                Thread.Sleep(200);

                // true marks the final refresh; the parse methods pass false.
                ScanFileAction?.Invoke(true);
                RemoveZipFileAction();
            }
            catch
            {
            }

            // Stops the consumer after draining; the callback is removed again outside the try in
            // case an exception skipped the first removal.
            AbortThread();
            RemoveZipFileAction();

            if (completeAction != null)
            {
                completeAction();
            }

            // Dropping the partition table makes any buffer parsed after this return at once.
            _partDic = null;
            // The arguments differ from the periodic call in the parse methods, which passes
            // (false, true).
            GCAction?.Invoke(true, false);
        }

        /// <summary>
        /// Unsubscribes each delegate in _zipFileAction's invocation list and then clears the
        /// field; nothing happens when it is already null.
        /// </summary>
        private static void RemoveZipFileAction()
        {
            if (_zipFileAction == null)
            {
                return;
            }
            try
            {
                var temp = _zipFileAction.GetInvocationList();
                if (temp == null || temp.Length == 0)
                {
                    return;
                }
                for (int i = 0; i < temp.Length; i++)
                {
                    if (temp[i] is Action<byte[]> act)
                    {
                        _zipFileAction -= act;
                    }
                }
            }
            catch { }
            _zipFileAction = null;
        }

        /// <summary>
        /// Blocks until the consumer has drained the queue, without stopping it or sending the
        /// final refresh; it does not resume a paused consumer, so while paused it keeps waiting.
        /// </summary>
        public static void WaitFormatCompleted()
        {
            _autoResetEvent.Set();
            while (!_jsonQueue.IsEmpty)
            {
                Thread.Sleep(300);
                _autoResetEvent.Set();
            }
        }

        private static void OnFileParse(CancellationTokenSource cancelToken)
        {
            try
            {
                // A single long-running consumer handles buffers in order. AbortThread cancels the
                // token and sets the event, so a blocked WaitOne returns and the loop exits. Each
                // loop reads its own token, not the field that a new scan replaces.
                while (!cancelToken.IsCancellationRequested)
                {
                    // With nothing queued, the loop waits for a Set from a producer, a resume or
                    // an abort.
                    if (_jsonQueue.IsEmpty)
                    {
                        _autoResetEvent.WaitOne();
                        continue;
                    }

                    while (!_jsonQueue.IsEmpty)
                    {
                        // While paused the loop waits here instead of parsing; each Set wakes it
                        // to check the flag again.
                        if (IsPauseScan)
                        {
                            _autoResetEvent.WaitOne();
                        }
                        else
                        {
                            // Peek rather than dequeue: the buffer stays queued until it is
                            // handled, which lets the wait loops treat an empty queue as finished
                            // work.
                            if (_jsonQueue.TryPeek(out var buffer))
                            {
                                try
                                {
                                    // Small-memory mode only forwards raw buffers and builds
                                    // nothing.
                                    if (_enableSmallMemory)
                                    {
                                        _zipFileAction?.Invoke(buffer);
                                    }
                                    else if (_enableiCloudScan)
                                    {
                                        ParseiCloudBuffer(buffer);
                                    }
                                    else
                                    {
                                        ParseBuffer(buffer);
                                    }
                                }
                                catch
                                { }
                                // Dequeued whether parsing succeeded or threw, so a bad buffer is
                                // dropped rather than retried.
                                _jsonQueue.TryDequeue(out _);
                            }
                        }
                    }
                }

                // Clears the shared field only if it still holds this loop's token, so a token set
                // since by InitThread is kept; then this token's source is disposed.
                Interlocked.CompareExchange(ref _cancelToken, null, cancelToken);
                cancelToken.Dispose();
            }
            catch
            { }
        }

        public static void ParseBuffer(byte[] buffer)
        {
            try
            {
                // Buffers that arrive before Init, or after WaitQueueCompleted or ClearAllDic, are
                // ignored.
                if (_partDic == null)
                {
                    return;
                }

                //反序列化对象
                DiskDataWrapper data = SerializableHelper.ProtoBufDerialize<DiskDataWrapper>(buffer);
                // A batch with no files is dropped as a failed decode.
                if (data == null || data.File_list == null || data.File_list.Count == 0)
                {
                    // data.File_list为空视为数据反序列化出错
                    return;
                }

                // With several partitions and no backup, the batch's Uuid chooses the mount point
                // and an unknown Uuid leaves it empty; otherwise every batch uses the first
                // partition's mount point.
                var mountPoint = string.Empty;
                var firstPart = _partDic.Values.FirstOrDefault();
                if (firstPart != null)
                {
                    if (_partDic.Count > 1 && firstPart.ScanPartitionType != DiskPartitionType.Backup)
                    {
                        if (!string.IsNullOrWhiteSpace(data.Uuid) && _partDic.ContainsKey(data.Uuid))
                            mountPoint = _partDic[data.Uuid].MountPoint;
                    }
                    else
                    {
                        mountPoint = firstPart.MountPoint;
                    }
                }
                List<DiskFile> tempFiles = data.File_list; // 存储该批数据的所有文件
                // System-partition status comes only from a known Uuid; it turns on the office
                // checks and the DocumentEx split of the category tree.
                bool isSystem = data.Uuid != null && _partDic.ContainsKey(data.Uuid) ? _partDic[data.Uuid].IsSystemPartition : false;
                // Enhanced-video mode joins mount point and relative path with no layout segment:
                // "D:" and "v\a.mp4" give "D:\v\a.mp4".
                if (_enableEnhancedVideo)
                {
                    foreach (DiskFile file in tempFiles)
                    {
                        if (file.ScanType == FileScanType.FILE_INFO_MP4_SCAN)
                        {
                            EnhancedVideoCount++;
                        }

                        file.FullPath = mountPoint + "\\" + file.TempFullPath;
                        // The relative path is dropped once FullPath has been built.
                        file.TempFullPath = null;
                        // A size of -1, or one above _maxFileSize, is stored as 0 here, before the
                        // size total below reads Size.Value.
                        if (file.Size == null || (file.Size.Value < 0 || file.Size.Value > _maxFileSize))
                        {
                            file.Size = 0;
                        }
                        _fileDic.TryAdd(file.Id, file);
                    }
                }
                else
                {
                    foreach (DiskFile file in tempFiles)
                    {
                        switch (file.ScanType)
                        {
                            // Thumbnail results: "D:" and "a.jpg" give "D:\ｰ!\a.jpg" in
                            // recycle-bin scans and "D:\-!\ｰ!\a.jpg" otherwise; they are marked
                            // missing and of lost location.
                            case FileScanType.FILE_INFO_THUMB_SCAN:
                                if (_isRecyclyData)
                                {
                                    file.FullPath = mountPoint + "\\ｰ!\\" + file.TempFullPath;
                                }
                                else
                                {
                                    file.FullPath = mountPoint + "\\-!\\ｰ!\\" + file.TempFullPath;
                                }

                                file.IsExist = false;
                                file.IsLostLocation = true;
                                break;
                            // Signature results go under the same segments but keep their IsExist
                            // and IsLostLocation values.
                            case FileScanType.FILE_INFO_SIG_SCAN:
                                file.FullPath = mountPoint + "\\-!\\ｰ!\\" + file.TempFullPath;
                                break;
                            case FileScanType.FILE_INFO_BACKUP_SCAN:
                                // Backup results already carry a full path, which is used as it
                                // stands.
                                file.FullPath = file.TempFullPath;
                                break;
                            case FileScanType.FILE_INFO_JSON_SCAN:
                            default:
                                // The office checks run first because they may rename
                                // TempFullPath, which SetFormatScanPath then reads.
                                if (isSystem)
                                {
                                    // 使用特征码匹配的wps文件（后缀名：asd）不准确，Microsoft office操作临时文件会误报
                                    CheckOfficeDocumentFormat(file);
                                    CheckHancomOfficeDocumentFormat(file);
                                }
                                SetFormatScanPath(file, mountPoint);
                                break;
                        }
                        file.TempFullPath = null;
                        if (file.Size == null || (file.Size.Value < 0 || file.Size.Value > _maxFileSize))
                        {
                            file.Size = 0;
                        }
                        _fileDic.TryAdd(file.Id, file);
                    }
                }

                // The path tree and the category tree are built at the same time from the same
                // list; each side swallows its own errors, so one failing tree does not stop the
                // other.
                Parallel.Invoke(() =>
                {
                    try
                    {
                        AddFilesToFolderDic(tempFiles);
                    }
                    catch
                    {
                    }
                }, () =>
                {
                    try
                    {
                        AddFilesToTypeFolderDic(tempFiles, isSystem);
                    }
                    catch
                    {
                    }
                });

                // Has to follow the category pass, which stamps the FilterKey this step groups on.
                AddFilesToFilterKeyFileDic(tempFiles);
                // The raw buffer is handed on after parsing in normal mode too.
                _zipFileAction?.Invoke(buffer);
                // Every Size was made non-null above, so Size.Value can be read here.
                ScanTotalFileSize += tempFiles.Sum(p => (long)p.Size.Value);
                // With _GCCount at 1 the GC callback fires once the category root reaches 200000
                // files; the next one waits for 400000, then 600000.
                if (TypeFolderRoot.Count >= (200000 * _GCCount))
                {
                    _GCCount += 1;
                    GCAction?.Invoke(false, true);
                }
                // false marks an in-progress refresh.
                ScanFileAction?.Invoke(false);
            }
            catch (Exception err)
            {
                // Any error, a failed decode included, goes to ErrorAction; files of this batch
                // already stored stay where they are.
                ErrorAction?.Invoke(err);
            }
        }

        public static void ParseiCloudBuffer(byte[] buffer)
        {
            try
            {
                if (_partDic == null)
                {
                    return;
                }
                //反序列化对象
                DiskDataWrapper data = SerializableHelper.ProtoBufDerialize<DiskDataWrapper>(buffer);
                if (data == null || data.File_list == null || data.File_list.Count == 0)
                {
                    // data.File_list为空视为数据反序列化出错
                    return;
                }

                // Batches whose Uuid names no known partition are dropped, because iCloud nodes
                // are keyed by partition type.
                var part = !string.IsNullOrWhiteSpace(data.Uuid) && _partDic.ContainsKey(data.Uuid) ? _partDic[data.Uuid] : null;
                if (part == null)
                {
                    return;
                }

                List<DiskFile> tempFiles = data.File_list; // 存储该批数据的所有文件
                foreach (var file in tempFiles)
                {
                    // Ids come from the same counter that SavePathToDic uses.
                    file.Id = Interlocked.Increment(ref _no);
                    // The relative path becomes the file's name; no folder tree is built from it.
                    file.FileName = file.TempFullPath;
                    // The mount point is the scan type's numeric value and a colon, such as "3:"
                    // for a value of 3.
                    file.MountPoint = string.Format("{0}:", (int)file.ScanType);
                    file.TempFullPath = null;
                    if (file.Size == null || (file.Size.Value < 0 || file.Size.Value > _maxFileSize))
                    {
                        file.Size = 0;
                    }
                    _fileDic.TryAdd(file.Id, file);
                    // Note attachments with a key are indexed for notes to find; a later file with
                    // the same key replaces the earlier one.
                    if (part.PartitionType == DiskPartitionType.ICloudNoteAttach && !string.IsNullOrEmpty(file.Key))
                    {
                        NoteFileDic[file.Key] = file;
                    }
                }

                // File partitions are sorted by extension into their category nodes; other
                // partitions put all their files on the partition node.
                switch (part.PartitionType)
                {
                    case DiskPartitionType.ICloudDisk:
                    case DiskPartitionType.ICloudNoteAttach:
                    case DiskPartitionType.ICloudCalendarAttach:
                        AddiCloudFilesToTypeFolderDic(tempFiles, part.PartitionType, true);
                        break;
                    default:
                        AddiCloudFilesToTypeFolderDic(tempFiles, part.PartitionType, false);
                        break;
                }

                // Same size total and GC threshold as ParseBuffer; iCloud files are not indexed by
                // filter key.
                _zipFileAction?.Invoke(buffer);
                ScanTotalFileSize += tempFiles.Sum(p => (long)p.Size.Value);
                if (TypeFolderRoot.Count >= (200000 * _GCCount))
                {
                    _GCCount += 1;
                    GCAction?.Invoke(false, true);
                }
                ScanFileAction?.Invoke(false);
            }
            catch (Exception err)
            {
                ErrorAction?.Invoke(err);
            }
        }

        private static void CheckOfficeDocumentFormat(DiskFile file)
        {
            try
            {
                // Null means the AppData folder could not be resolved earlier; the check is then
                // skipped until ClearAllDic resets it.
                if (_appDataDir == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(_appDataDir))
                {
                    try
                    {
                        _appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        _appDataDir = _appDataDir.Replace(Path.GetPathRoot(_appDataDir), string.Empty).Trim().Trim(_splitString);
                    }
                    catch { }
                    if (string.IsNullOrWhiteSpace(_appDataDir))
                    {
                        _appDataDir = null;
                        return;
                    }
                }

                // Under Word's folder, ".asd" files are renamed to ".doc" and files with the
                // listed office extensions are only marked; both become DocumentEx.
                if (file.TempFullPath.StartsWith(_appDataDir + @"\Microsoft\Word", StringComparison.OrdinalIgnoreCase))
                {
                    //word中WPS的文件  后缀名为".asd"，替换后缀名会左侧文件树会出现WPS文件夹分类
                    string extension = PathHelper.GetExtension(file.TempFullPath);
                    if (extension.Equals(".asd", StringComparison.OrdinalIgnoreCase))
                    {
                        file.FolderType = FolderType.DocumentEx;
                        file.TempFullPath = file.TempFullPath.Replace(extension, ".doc");
                    }
                    else if (_tempOfficeDoc.ContainsKey(extension))
                    {
                        file.FolderType = FolderType.DocumentEx;
                    }
                }
                else if (file.TempFullPath.StartsWith(_appDataDir + @"\Microsoft\PowerPoint", StringComparison.OrdinalIgnoreCase))
                {
                    //PowerPoint临时文件  后缀名为".tmp"
                    string extension = PathHelper.GetExtension(file.TempFullPath);
                    // Under PowerPoint's folder, ".tmp" files are renamed to ".ppt"; listed office
                    // extensions are only marked.
                    if (extension.Equals(".tmp", StringComparison.OrdinalIgnoreCase))
                    {
                        file.FolderType = FolderType.DocumentEx;
                        file.TempFullPath = file.TempFullPath.Replace(extension, ".ppt");
                    }
                    else if (_tempOfficeDoc.ContainsKey(extension))
                    {
                        file.FolderType = FolderType.DocumentEx;
                    }
                }
                else if (file.TempFullPath.StartsWith(_appDataDir + @"\Microsoft\Excel", StringComparison.OrdinalIgnoreCase))
                {
                    // Under Excel's folder, files are only marked, never renamed.
                    string extension = PathHelper.GetExtension(file.TempFullPath);
                    if (_tempOfficeDoc.ContainsKey(extension))
                    {
                        file.FolderType = FolderType.DocumentEx;
                    }
                }
                else if (file.TempFullPath.StartsWith(_appDataDir + @"\kingsoft\office6\backup", StringComparison.OrdinalIgnoreCase))
                {
                    string extension = PathHelper.GetExtension(file.TempFullPath);
                    // These backup names carry the document's extension inside them: a name
                    // containing ".xlsx." has its final extension replaced with ".xlsx", and
                    // likewise for ".xls.", ".docx." and ".doc.".
                    if (file.TempFullPath.IndexOf(".xlsx.", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        file.FolderType = FolderType.DocumentEx;
                        file.TempFullPath = file.TempFullPath.Replace(extension, ".xlsx");
                    }
                    else if (file.TempFullPath.IndexOf(".xls.", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        file.FolderType = FolderType.DocumentEx;
                        file.TempFullPath = file.TempFullPath.Replace(extension, ".xls");
                    }
                    else if (file.TempFullPath.IndexOf(".docx.", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        file.FolderType = FolderType.DocumentEx;
                        file.TempFullPath = file.TempFullPath.Replace(extension, ".docx");
                    }
                    else if (file.TempFullPath.IndexOf(".doc.", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        file.FolderType = FolderType.DocumentEx;
                        file.TempFullPath = file.TempFullPath.Replace(extension, ".doc");
                    }
                    else if (_tempOfficeDoc.ContainsKey(extension))
                    {
                        file.FolderType = FolderType.DocumentEx;
                    }
                }
            }
            catch
            {
            }
        }
        private static void CheckHancomOfficeDocumentFormat(DiskFile file)
        {
            try
            {
                // Null means the temp folder could not be resolved; the Hancom check is then
                // skipped until ClearAllDic resets it.
                if (_tempDir == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(_tempDir))
                {
                    try
                    {
                        // Made relative to its drive like the AppData folder; the trailing
                        // separator GetTempPath returns is trimmed too.
                        _tempDir = Path.GetTempPath();
                        _tempDir = _tempDir.Replace(Path.GetPathRoot(_tempDir), string.Empty).Trim().Trim(_splitString);
                    }
                    catch { }
                    if (string.IsNullOrWhiteSpace(_tempDir))
                    {
                        _tempDir = null;
                        return;
                    }
                }

                // Under the Hwp, HCell and HShow temp folders, ".asv", ".hca" and ".hsa" are
                // renamed to ".hwp", ".cell" and ".show"; listed office extensions are only
                // marked.
                if (file.TempFullPath.StartsWith(_tempDir + @"\Hwp", StringComparison.OrdinalIgnoreCase))
                {
                    string extension = PathHelper.GetExtension(file.TempFullPath);
                    if (extension.Equals(".asv", StringComparison.OrdinalIgnoreCase))
                    {
                        file.FolderType = FolderType.DocumentEx;
                        file.TempFullPath = file.TempFullPath.Replace(extension, ".hwp");
                    }
                    else if (_tempOfficeDoc.ContainsKey(extension))
                    {
                        file.FolderType = FolderType.DocumentEx;
                    }
                }
                else if (file.TempFullPath.StartsWith(_tempDir + @"\HCell", StringComparison.OrdinalIgnoreCase))
                {
                    string extension = PathHelper.GetExtension(file.TempFullPath);
                    if (extension.Equals(".hca", StringComparison.OrdinalIgnoreCase))
                    {
                        file.FolderType = FolderType.DocumentEx;
                        file.TempFullPath = file.TempFullPath.Replace(extension, ".cell");
                    }
                    else if (_tempOfficeDoc.ContainsKey(extension))
                    {
                        file.FolderType = FolderType.DocumentEx;
                    }
                }
                else if (file.TempFullPath.StartsWith(_tempDir + @"\HShow", StringComparison.OrdinalIgnoreCase))
                {
                    string extension = PathHelper.GetExtension(file.TempFullPath);
                    if (extension.Equals(".hsa", StringComparison.OrdinalIgnoreCase))
                    {
                        file.FolderType = FolderType.DocumentEx;
                        file.TempFullPath = file.TempFullPath.Replace(extension, ".show");
                    }
                    else if (_tempOfficeDoc.ContainsKey(extension))
                    {
                        file.FolderType = FolderType.DocumentEx;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds FullPath from the mount point and relative path, inserting the layout segments
        /// according to the recycle-bin mode and the file's flags.
        /// </summary>
        private static void SetFormatScanPath(DiskFile file, string mountPoint)
        {
            // Recycle-bin scans put files directly under the mount point, with no "-!" or "--!"
            // segment.
            if (_isRecyclyData)
            {
                // "D:" and "a.txt" give "D:\ｰ\a.txt" for a file of lost location.
                if (file.IsLostLocation)
                    file.FullPath = mountPoint + "\\ｰ\\" + file.TempFullPath;
                else if (file.TempFullPath.StartsWith(_recycle, StringComparison.OrdinalIgnoreCase))
                {
                    file.IsExist = false;
                    file.IsLostLocation = true;
                    // "$RECYCLE.BIN\x\a.txt" becomes "D:\x\a.txt" and is marked missing and of
                    // lost location.
                    file.FullPath = mountPoint + "\\" + file.TempFullPath.Substring(_recycle.Length);
                }
                else
                    file.FullPath = mountPoint + "\\" + file.TempFullPath;
                return;
            }

            // A file of lost location in a normal scan becomes "D:\-!\ｰ\a.txt".
            if (file.IsLostLocation)
                file.FullPath = mountPoint + "\\-!\\ｰ\\" + file.TempFullPath;
            else if (file.TempFullPath.StartsWith(_recycle, StringComparison.OrdinalIgnoreCase))
            {
                file.IsExist = false;
                file.IsLostLocation = true;
                // "$RECYCLE.BIN\x\a.txt" becomes "D:\-!\---!\x\a.txt".
                file.FullPath = mountPoint + "\\-!\\---!\\" + file.TempFullPath
                    .Substring(_recycle.Length);
            }
            else
            {
                if (file.IsExist)
                {
                    // "a.txt" becomes "D:\--!\a.txt" for a file still present.
                    file.FullPath = mountPoint + "\\--!\\" + file.TempFullPath;
                }
                else
                {
                    // "a.txt" becomes "D:\-!\a.txt" for a missing file.
                    file.FullPath = mountPoint + "\\-!\\" + file.TempFullPath;
                }
            }
        }

        private static void AddFilesToFolderDic(List<DiskFile> files)
        {
            // Skipped before InitRootFolder or after ClearAllDic.
            if (_rootFolder == null || files == null)
            {
                return;
            }

            // GroupBy keeps the order of first appearance, so mount-point changes are met in the
            // order the batch holds them.
            var folderFiles = files.GroupBy(p => p.ParentId); // 每个文件添加所属父文件夹ID(parentId)属性，方阵字典中(key=parentId,value=List<DiskFile>)
            var mountPoint = string.Empty;
            var parentFolder = _rootFolder;
            foreach (var item in folderFiles)
            {
                var first = item.First();
                DiskFolder dirFolder, findFolder;
                // The mount-point folder is looked up again only when a group's mount point
                // differs from the previous group's.
                if (mountPoint != first.MountPoint) // 根目录(第一级目录)
                {
                    mountPoint = first.MountPoint;
                    var id = AddPathToDic(mountPoint);
                    _folderDic.TryGetValue(id, out parentFolder);
                    // Disk-type scans get one level-1 folder per mount point under the root, named
                    // after the matching partition; a mount point no partition claims is typed
                    // External. Other scans attach to the root.
                    if (parentFolder == null) // // 说明第一级目录不存在
                    {
                        if (_rootFolder.PartitionType == Models.DiskPartitionType.Disk
                            || _rootFolder.PartitionType == Models.DiskPartitionType.SDCard
                            || _rootFolder.PartitionType == Models.DiskPartitionType.AllLocal
                            || _rootFolder.PartitionType == Models.DiskPartitionType.Backup)
                        {
                            var part = _partDic.Values.FirstOrDefault(p => p.MountPoint.Equals(mountPoint, StringComparison.OrdinalIgnoreCase));
                            var disk = new DiskFolder
                            {
                                Id = AddPathToDic(mountPoint),
                                FileName = part?.Name,
                                ParentId = _rootFolder.Id,
                                MountPoint = mountPoint,
                                Level = 1,
                                PartitionType = part != null ? part.PartitionType : DiskPartitionType.External
                            };
                            disk.CreateChilds();
                            // Linked at once, since the root already exists.
                            LinkChildFolder(_rootFolder, disk);
                            _folderDic.TryAdd(disk.Id, disk);
                            parentFolder = disk;
                        }
                        else
                        {
                            parentFolder = _rootFolder;
                        }
                    }
                }
                dirFolder = parentFolder;
                // Missing directories are built one component at a time: for "C:\a\b", "C:" is the
                // mount folder chosen above, and "C:\a" and "C:\a\b" are created or reused, each
                // one level below the last.
                if (!_folderDic.TryGetValue(first.ParentId, out findFolder))
                {
                    // temp[0] is the mount point, so the loop starts at index 1.
                    var temp = UnCompressPath(first.ParentId).Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    var currentLevelDir = temp[0];
                    for (ushort i = 1; i < temp.Length; i++)
                    {
                        currentLevelDir = currentLevelDir + "\\" + temp[i];
                        var tempDirId = AddPathToDic(currentLevelDir);// 上级目录ID，(根目录的第1个父文件夹的ID=根目录ID)，(第2个文件夹的父ID=第1个父文件夹ID，递归上级)
                        if (!_folderDic.TryGetValue(tempDirId, out var tempDirFolder))
                        {
                            // New folders are only stored here; the pass below links them into
                            // their parents.
                            tempDirFolder = new DiskFolder
                            {
                                Id = tempDirId, // 文件夹ID
                                ParentId = dirFolder.Id, // 上级文件夹ID
                                FileName = temp[i],
                                MountPoint = mountPoint,
                                Level = (ushort)(dirFolder.Level + 1)
                            };
                            tempDirFolder.CreateChilds();
                            _folderDic.TryAdd(tempDirId, tempDirFolder);
                        }

                        dirFolder = tempDirFolder;
                    }
                }
                else // 文件的上级目录已经存在
                {
                    dirFolder = findFolder;
                }

                if (dirFolder != null)
                {
                    // Each file's ParentId is rewritten to the folder it was placed in.
                    dirFolder.AddFileIds(item.Select(p =>
                    {
                        p.ParentId = dirFolder.Id;
                        return p.Id;
                    })); // 绑定当前文件有父文件夹ID
                }
            }

            // 创建目录树相关依赖
            var tempDic = new Dictionary<int, DiskFolder>();
            // From each folder that received files, the pass climbs ParentId links, linking each
            // folder into its parent; tempDic stops a folder from being climbed twice, and the
            // climb ends at a parent id with no folder.
            foreach (var item in folderFiles.Where(p => _folderDic.ContainsKey(p.Key)).Select(p => _folderDic[p.Key]))
            {
                Queue<DiskFolder> tempQue = new Queue<DiskFolder>(); // 存储文件的父文件夹
                // ParentId,Id
                //9,30
                //3,9
                //查找这之间的关系
                tempQue.Enqueue(item); // 存储上级目录
                while (tempQue.Count > 0)
                {
                    var temp = tempQue.Dequeue();
                    if (!tempDic.ContainsKey(temp.Id))
                    {
                        tempDic.Add(temp.Id, temp);
                        if (_folderDic.TryGetValue(temp.ParentId, out var parentFolder2))
                        {
                            LinkChildFolder(parentFolder2, temp);
                            tempQue.Enqueue(parentFolder2);
                        }

                    }
                }
            }

            // 计算每个目录包含的目录数量
            foreach (var item in tempDic.Values.OrderByDescending(p => p.Level))
            {
                // Deepest first, so children are counted before their parent: 3 files plus child
                // folders of 5 and 2 give 10. Only folders touched by this batch are recounted.
                item.Count = item.ChildFileCount + (uint)(item.ChildFolderDic.Values.Sum(p => p.Count));
                item.IsHasChildItems = item.ChildFolderDic.Count > 0;
                if (!IsCheckeding)
                {
                    item.IsChecked = item.IsChecked == true ? null : item.IsChecked;
                }
            }
        }
        /// <summary>
        /// A folder found is linked into its parent's ChildFolderDic and, the first time, shown under
        /// it, in the path and the type trees and their filtered copies; while the tree is on the page,
        /// on the page's context.
        /// </summary>
        private static void LinkChildFolder(DiskFolder parent, DiskFolder child)
        {
            // The TryAdd fails for a child already linked, so AddChild runs once per child even
            // though each batch relinks the same ancestors.
            if (!parent.ChildFolderDic.TryAdd(child.Id, child))
            {
                return;
            }
            if (_treeContext == null || _treeContext == SynchronizationContext.Current)
            {
                parent.AddChild(child);
            }
            else
            {
                // Post is asynchronous, so a folder can be in ChildFolderDic before it shows among
                // the page's children.
                _treeContext.Post(_ => parent.AddChild(child), null);
            }
        }

        private static void AddFilesToTypeFolderDic(List<DiskFile> files, bool isSystem)
        {
            if (files == null)
            {
                return;
            }
            var tempDic = new Dictionary<int, DiskFolder>();
            // On system partitions the office-marked files go under the DocumentEx node and the
            // rest are placed by extension.
            if (isSystem)
            {
                AddDocumentToTypeFolderDic(files.Where(p => p.FolderType == FolderType.DocumentEx).GroupBy(p => p.Extension), ref tempDic);
                AddGroupToTypeFolderDic(files.Where(p => p.FolderType != FolderType.DocumentEx).GroupBy(p => p.Extension), ref tempDic);
            }
            else
            {
                AddGroupToTypeFolderDic(files.GroupBy(p => p.Extension), ref tempDic);
            }

            // The same deepest-first recount as the path tree.
            foreach (var item in tempDic.Values.OrderByDescending(p => p.Level))
            {
                item.Count = item.ChildFileCount + (uint)(item.ChildFolderDic.Values.Sum(p => p.Count));
                item.IsHasChildItems = item.ChildFolderDic.Count > 0;
                if (!IsCheckeding)
                {
                    item.IsChecked = item.IsChecked == true ? null : item.IsChecked;
                }
            }

            tempDic = null;
        }

        private static void AddDocumentToTypeFolderDic(IEnumerable<IGrouping<string, DiskFile>> group, ref Dictionary<int, DiskFolder> tempDic)
        {
            // Count() runs the grouping once only to test for emptiness; each loop below runs it
            // again over the same file objects, so values set in the first loop are seen in the
            // second.
            if (group == null || group.Count() == 0)
            {
                return;
            }

            foreach (var item in group)
            {
                // Files with no extension go to "AllType\JNoExtension"; the others go to
                // "AllType\DocumentEx\<extension>".
                var fileType = FolderType.JNoExtension;
                var parentPath = string.Empty;
                if (!string.IsNullOrWhiteSpace(item.Key))
                {
                    fileType = FolderType.DocumentEx; //文档偶尔会有大量的二进制文件(后缀名未知),需要单独整理出来
                    parentPath = string.Format(
                        "{0}\\{1}\\{2}",
                        FolderType.AllType,
                        fileType,
                        item.Key); // 所有类型\\文档类型\\扩展名
                }
                else
                {
                    parentPath = string.Format("{0}\\{1}", FolderType.AllType, fileType);
                }

                int folderId = AddTypePathToDic(parentPath);
                var parentFolder = _typeRootFolder;
                if (!_typeFolderDic.TryGetValue(folderId, out var dirFolder))
                {
                    var temp = parentPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    var currentLevelDir = temp[0];
                    for (ushort i = 1; i < temp.Length; i++)
                    {
                        currentLevelDir = currentLevelDir + "\\" + temp[i];
                        var tempId = AddTypePathToDic(currentLevelDir);
                        // For "AllType\DocumentEx\doc", the level-1 node "DocumentEx" takes
                        // fileType and the level-2 node "doc" takes AllType.
                        var currentType = parentFolder.Level == 0 ? fileType : FolderType.AllType;
                        if (!_typeFolderDic.TryGetValue(tempId, out var tempFolder))
                        {
                            tempFolder = new DiskFolder
                            {
                                Id = tempId,
                                ParentId = parentFolder.Id,
                                FileName = temp[i],
                                Level = (ushort)(parentFolder.Level + 1),
                                FolderType = currentType,
                                IsTypeFolder = true
                            };

                            tempFolder.CreateChilds();
                            _typeFolderDic.TryAdd(tempId, tempFolder);
                        }

                        parentFolder = tempFolder;
                    }
                }
                else
                {
                    parentFolder = dirFolder;
                }

                if (parentFolder != null)
                {
                    int parentId = parentFolder.Id;
                    // The selector stamps each file's category parent, type and filter key as its
                    // id is taken; AddFilesToFilterKeyFileDic later groups on that key.
                    parentFolder.AddFileIds(item.Select(p =>
                    {
                        p.ParentTypeId = parentId;
                        p.FolderType = fileType;
                        p.FilterKey = FilterConverter.GetFilterKey(p);
                        return p.Id;
                    }));
                }
            }

            // Linking pass for the category tree, starting from each group's node, found through
            // the ParentTypeId set in the first loop.
            foreach (var item in group)
            {
                var firstItem = item.First();
                var startDir = _typeFolderDic[firstItem.ParentTypeId];
                var tempQue = new Queue<DiskFolder>();
                tempQue.Enqueue(startDir);
                while (tempQue.Count > 0)
                {
                    var temp = tempQue.Dequeue();
                    if (!tempDic.ContainsKey(temp.Id))
                    {
                        tempDic.Add(temp.Id, temp);
                        if (_typeFolderDic.TryGetValue(temp.ParentId, out var parentFolder2))
                        {
                            LinkChildFolder(parentFolder2, temp);
                            tempQue.Enqueue(parentFolder2);
                        }
                    }
                }
            }
        }
        private static void AddGroupToTypeFolderDic(IEnumerable<IGrouping<string, DiskFile>> group, ref Dictionary<int, DiskFolder> tempDic)
        {
            if (group == null || group.Count() == 0)
            {
                return;
            }

            foreach (var item in group)
            {
                // The extension "jpg" gives "AllType\BPhoto\jpg" and type BPhoto; an unlisted
                // extension goes under IOther, and a missing one goes to "AllType\JNoExtension".
                string parentPath = GetTypePath(item.Key, out var fileType);
                // Group keys are case-sensitive but category paths are not, so "JPG" and "jpg"
                // groups fill the same node, named by whichever group created it.
                int folderId = AddTypePathToDic(parentPath);
                var parentFolder = _typeRootFolder;
                if (!_typeFolderDic.TryGetValue(folderId, out var dirFolder))
                {
                    var temp = parentPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    var currentLevelDir = temp[0]; // 所有类型
                    for (ushort i = 1; i < temp.Length; i++)
                    {
                        currentLevelDir = currentLevelDir + "\\" + temp[i];
                        var tempId = AddTypePathToDic(currentLevelDir);
                        var currentType = parentFolder.Level == 0 ? fileType : FolderType.AllType;
                        if (!_typeFolderDic.TryGetValue(tempId, out var tempFolder))
                        {
                            tempFolder = new DiskFolder
                            {
                                Id = tempId,
                                ParentId = parentFolder.Id,
                                FileName = temp[i],
                                Level = (ushort)(parentFolder.Level + 1),
                                FolderType = currentType,
                                IsTypeFolder = true
                            };

                            tempFolder.CreateChilds();
                            _typeFolderDic.TryAdd(tempId, tempFolder);
                        }

                        parentFolder = tempFolder;
                    }
                }
                else
                {
                    parentFolder = dirFolder;
                }

                if (parentFolder != null)
                {
                    int parentId = parentFolder.Id;
                    parentFolder.AddFileIds(item.Select(p =>
                    {
                        p.ParentTypeId = parentId;
                        p.FolderType = fileType;
                        p.FilterKey = FilterConverter.GetFilterKey(p);
                        return p.Id;
                    }));
                }
            }

            // 计算哪些文件夹是有效的
            foreach (var item in group)
            {
                var firstItem = item.First();
                var startDir = _typeFolderDic[firstItem.ParentTypeId];
                Queue<DiskFolder> tempQue = new Queue<DiskFolder>();
                tempQue.Enqueue(startDir);
                while (tempQue.Count > 0)
                {
                    var temp = tempQue.Dequeue();
                    if (!tempDic.ContainsKey(temp.Id))
                    {
                        tempDic.Add(temp.Id, temp);
                        if (_typeFolderDic.TryGetValue(temp.ParentId, out var parentFolder2))
                        {
                            LinkChildFolder(parentFolder2, temp);
                            tempQue.Enqueue(parentFolder2);
                        }
                    }
                }
            }
        }

        private static void AddiCloudFilesToTypeFolderDic(List<DiskFile> files, DiskPartitionType partType, bool isFile)
        {
            if (files == null)
            {
                return;
            }
            var tempDic = new Dictionary<int, DiskFolder>();

            // File partitions are grouped by extension; the others go to their partition node as
            // one set.
            if (isFile)
            {
                AddiCloudGroupToTypeFolderDic(files.GroupBy(p => p.Extension), ref tempDic, partType);
            }
            else
            {
                AddiCloudFileToTypeFolderDic(files, ref tempDic, partType);
            }

            foreach (var item in tempDic.Values.OrderByDescending(p => p.Level))
            {
                item.Count = item.ChildFileCount + (uint)(item.ChildFolderDic.Values.Sum(p => p.Count));
                item.IsHasChildItems = item.ChildFolderDic.Count > 0;
                if (!IsCheckeding)
                {
                    item.IsChecked = item.IsChecked == true ? null : item.IsChecked;
                }
            }
            tempDic = null;
        }
        private static void AddiCloudGroupToTypeFolderDic(IEnumerable<IGrouping<string, DiskFile>> group, ref Dictionary<int, DiskFolder> tempDic, DiskPartitionType partType)
        {
            if (group == null || group.Count() == 0)
            {
                return;
            }

            foreach (var item in group)
            {
                string parentPath = GetiCloudTypePath(item.Key, partType, out var fileType);
                int folderId = AddTypePathToDic(parentPath);
                // Nodes are only looked up here, never created, so a group whose path has no node
                // is not placed.
                if (_typeFolderDic.TryGetValue(folderId, out var dirFolder))
                {
                    int parentId = dirFolder.Id;
                    dirFolder.AddFileIds(item.Select(p =>
                    {
                        p.ParentTypeId = parentId;
                        p.FolderType = fileType;
                        return p.Id;
                    }));
                }
            }

            // 计算哪些文件夹是有效的
            foreach (var item in group)
            {
                var firstItem = item.First();
                var startDir = _typeFolderDic[firstItem.ParentTypeId];
                Queue<DiskFolder> tempQue = new Queue<DiskFolder>();
                tempQue.Enqueue(startDir);
                while (tempQue.Count > 0)
                {
                    var temp = tempQue.Dequeue();
                    if (!tempDic.ContainsKey(temp.Id))
                    {
                        tempDic.Add(temp.Id, temp);
                        if (_typeFolderDic.TryGetValue(temp.ParentId, out var parentFolder2))
                        {
                            LinkChildFolder(parentFolder2, temp);
                            tempQue.Enqueue(parentFolder2);
                        }
                    }
                }
            }
        }
        private static void AddiCloudFileToTypeFolderDic(List<DiskFile> files, ref Dictionary<int, DiskFolder> tempDic, DiskPartitionType partType)
        {
            // All files of a non-file partition go on the partition's own node, typed from their
            // scan type.
            int folderId = AddTypePathToDic(
                string.Format(
                    "{0}\\{1}",
                    FolderType.AllType,
                    partType));
            if (_typeFolderDic.TryGetValue(folderId, out var dirFolder))
            {
                int parentId = dirFolder.Id;
                dirFolder.AddFileIds(files.Select(p =>
                {
                    p.ParentTypeId = parentId;
                    if (p.ScanType == FileScanType.ICLOUD_PHOTO_SCAN)
                        p.FolderType = FolderType.BPhoto;
                    else if (p.ScanType == FileScanType.ICLOUD_VIDEO_SCAN)
                        p.FolderType = FolderType.CVideo;
                    else
                        p.FolderType = FolderType.IOther;
                    return p.Id;
                }));
            }

            // 计算哪些文件夹是有效的
            var firstItem = files.First();
            // The list is non-empty, since ParseiCloudBuffer drops empty batches.
            var startDir = _typeFolderDic[firstItem.ParentTypeId];
            Queue<DiskFolder> tempQue = new Queue<DiskFolder>();
            tempQue.Enqueue(startDir);
            while (tempQue.Count > 0)
            {
                var temp = tempQue.Dequeue();
                if (!tempDic.ContainsKey(temp.Id))
                {
                    tempDic.Add(temp.Id, temp);
                    if (_typeFolderDic.TryGetValue(temp.ParentId, out var parentFolder2))
                    {
                        LinkChildFolder(parentFolder2, temp);
                        tempQue.Enqueue(parentFolder2);
                    }
                }
            }
        }

        private static void AddFilesToFilterKeyFileDic(List<DiskFile> files)
        {
            lock (_filterLock)
            {
                try
                {
                    SafeDictionary<int, ConcurrentBag<int>> filterFileDic = null;
                    // An active filter is recognized by a non-empty filtered-folder map, where
                    // InitFilter registers the roots.
                    bool exist = _filterFolderDic.Count > 0;
                    if (exist)
                    {
                        filterFileDic = new SafeDictionary<int, ConcurrentBag<int>>();
                    }
                    // FilterKey was set during the category pass.
                    var groups = files.GroupBy(p => p.FilterKey);
                    foreach (IGrouping<int, DiskFile> group in groups)
                    {
                        var keys = group.Select(o => o.Id); // diskfile的Id
                        ConcurrentBag<int> values;
                        // An existing bag is extended in place; a new key gets a bag built from
                        // the group.
                        if (_filterKeyFileDic.TryGetValue(group.Key, out values))
                        {
                            foreach (int key in keys)
                            {
                                values.Add(key);
                            }
                        }
                        else
                        {
                            _filterKeyFileDic.TryAdd(group.Key, new ConcurrentBag<int>(keys));
                        }
                        if (exist)
                        {
                            // The batch-only map holds just this batch's ids, so only new files
                            // are run through the active filter.
                            filterFileDic.TryAdd(group.Key, new ConcurrentBag<int>(keys));
                        }
                    }
                    if (exist)
                    {
                        AddFilterFiles(filterFileDic);
                    }
                    return;
                }
                catch
                {
                    return;
                }
            }
        }
        private static void AddFilterFiles(SafeDictionary<int, ConcurrentBag<int>> filterKeyFileDic, bool isInitFilter = false)
        {
            ConcurrentBag<DiskFile> tempFiles = new ConcurrentBag<DiskFile>();
            try
            {
                // Ids under the whole-condition keys are taken as they are.
                List<int> keys = FilterHelper.GetValues(filterKeyFileDic, _wholeKeys);

                if (_partKeys != null && _partKeys.Count > 0)
                {
                    // Ids under the time-free keys are kept only if their modify time lies in the
                    // inclusive range; a missing time converts to null and fails both comparisons.
                    List<int> values = FilterHelper.GetValues(filterKeyFileDic, _partKeys);
                    // 按修改时间范围匹配数据,并行处理,通过成员变量限制线程数量
                    keys.AddRange(values.AsParallel().WithDegreeOfParallelism(_options.MaxDegreeOfParallelism).Where(p =>
                    {
                        var modifyTime = TimestampToDataTime(FileDic[p].Modify_time);
                        return modifyTime >= _filterCondition.ModifyStartTime && modifyTime <= _filterCondition.ModifyEndTime;
                    }));
                }

                if (keys == null || keys.Count == 0)
                {
                    return;
                }

                Parallel.ForEach(keys, _options, p =>
                {
                    DiskFile item = FileDic[p];

                    // A type absent from the dictionary excludes the file, a type mapped to null
                    // admits any extension, and otherwise the extension must be listed; tags
                    // follow the same rule with TagType and TagName.
                    if (_filterCondition.FileTypeDic != null)
                    {
                        if (!_filterCondition.FileTypeDic.ContainsKey(item.FolderType)
                            || (_filterCondition.FileTypeDic[item.FolderType] != null && !_filterCondition.FileTypeDic[item.FolderType].ContainsKey(item.Extension)))
                        {
                            return;
                        }
                    }
                    if (_filterCondition.TagDic != null)
                    {
                        if (!_filterCondition.TagDic.ContainsKey(item.TagType)
                            || (_filterCondition.TagDic[item.TagType] != null && !_filterCondition.TagDic[item.TagType].ContainsKey(item.TagName)))
                        {
                            return;
                        }
                    }

                    // _filterFileDic is keyed by id, so a file reached twice through overlapping
                    // keys is listed only once.
                    if (_filterFileDic.TryAdd(item.Id, item))
                    {
                        tempFiles.Add(item);
                    }
                });
            }
            catch
            {
            }

            if (tempFiles == null || tempFiles.Count == 0)
            {
                return;
            }
            // Both filtered trees are updated at the same time, each swallowing its own errors.
            Parallel.Invoke(() => { try { AddFilesToFilterFolderDic(tempFiles, isInitFilter); } catch { } }, () => { try { AddFilesToFilterTypeFolderDic(tempFiles, isInitFilter); } catch { } });
        }
        private static void AddFilesToFilterFolderDic(ConcurrentBag<DiskFile> files, bool isInitFilter)
        {
            var folderFiles = files.GroupBy(p => p.ParentId);//每个文件添加所属父文件夹ID(parentId)属性，方阵字典中(key=parentId,value=List<DiskFile>)

            // Groups have distinct parent ids, so each filtered folder is copied or extended by
            // one iteration only.
            Parallel.ForEach(folderFiles, _options, item =>
            {
                try
                {
                    if (!_filterFolderDic.TryGetValue(item.Key, out var dirFolder))
                    {
                        // A folder the filter reaches for the first time starts as a copy of the
                        // master folder and receives only matching ids.
                        dirFolder = _folderDic[item.Key].Copy();
                    }

                    dirFolder.AddFileIds(item.Select(x => x.Id));
                    _filterFolderDic.TryAdd(dirFolder.Id, dirFolder);
                }
                catch
                {
                }
            });
            var tempDic = new Dictionary<int, DiskFolder>();
            foreach (var item in folderFiles.Where(p => _filterFolderDic.ContainsKey(p.Key)).Select(p => _filterFolderDic[p.Key]))
            {
                Queue<DiskFolder> tempQue = new Queue<DiskFolder>();
                tempQue.Enqueue(item);
                while (tempQue.Count > 0)
                {
                    var temp = tempQue.Dequeue();
                    if (!tempDic.ContainsKey(temp.Id))
                    {
                        tempDic.Add(temp.Id, temp);
                        // Parents are copied into the filtered map on demand while climbing, so
                        // the filtered tree holds only ancestors of matching files.
                        if (_folderDic.ContainsKey(temp.ParentId))
                        {
                            if (!_filterFolderDic.TryGetValue(temp.ParentId, out var parentFolder2))
                            {
                                parentFolder2 = _folderDic[temp.ParentId].Copy();
                                _filterFolderDic.TryAdd(parentFolder2.Id, parentFolder2);
                            }

                            LinkChildFolder(parentFolder2, temp);
                            tempQue.Enqueue(parentFolder2);
                        }
                    }
                }
            }

            // At filter start, check states are recomputed from the children; later batches use
            // the same drop-to-indeterminate rule as the master trees.
            if (isInitFilter)
            {
                foreach (var item in tempDic.Values.OrderByDescending(p => p.Level))
                {
                    item.Count = item.ChildFileCount + (uint)(item.ChildFolderDic.Values.Sum(p => p.Count));
                    item.IsHasChildItems = item.ChildFolderDic.Count > 0;
                    OnFilterFolderChecked(item);
                }
            }
            else
            {
                foreach (var item in tempDic.Values.OrderByDescending(p => p.Level))
                {
                    item.Count = item.ChildFileCount + (uint)(item.ChildFolderDic.Values.Sum(p => p.Count));
                    item.IsHasChildItems = item.ChildFolderDic.Count > 0;
                    if (!IsCheckeding)
                    {
                        item.IsChecked = item.IsChecked == true ? null : item.IsChecked;
                    }
                }
            }
        }
        private static void AddFilesToFilterTypeFolderDic(ConcurrentBag<DiskFile> files, bool isInitFilter)
        {
            // The category-tree counterpart of AddFilesToFilterFolderDic, grouping by ParentTypeId
            // and copying from _typeFolderDic.
            var folderFiles = files.GroupBy(p => p.ParentTypeId);
            Parallel.ForEach(folderFiles, _options, item =>
            {
                try
                {
                    if (!_filterTypeFolderDic.TryGetValue(item.Key, out var dirFolder))
                    {
                        dirFolder = _typeFolderDic[item.Key].Copy();
                    }

                    dirFolder.AddFileIds(item.Select(x => x.Id));
                    _filterTypeFolderDic.TryAdd(dirFolder.Id, dirFolder);
                }
                catch
                {
                }
            });
            var tempDic = new Dictionary<int, DiskFolder>();
            foreach (var item in folderFiles.Where(p => _filterTypeFolderDic.ContainsKey(p.Key)).Select(p => _filterTypeFolderDic[p.Key]))
            {
                Queue<DiskFolder> tempQue = new Queue<DiskFolder>();
                tempQue.Enqueue(item);
                while (tempQue.Count > 0)
                {
                    var temp = tempQue.Dequeue();
                    if (!tempDic.ContainsKey(temp.Id))
                    {
                        tempDic.Add(temp.Id, temp);
                        if (_typeFolderDic.ContainsKey(temp.ParentId))
                        {
                            if (!_filterTypeFolderDic.TryGetValue(temp.ParentId, out var parentFolder2))
                            {
                                parentFolder2 = _typeFolderDic[temp.ParentId].Copy();
                                _filterTypeFolderDic.TryAdd(parentFolder2.Id, parentFolder2);
                            }

                            LinkChildFolder(parentFolder2, temp);
                            tempQue.Enqueue(parentFolder2);
                        }
                    }
                }
            }

            if (isInitFilter)
            {
                foreach (var item in tempDic.Values.OrderByDescending(p => p.Level))
                {
                    item.Count = item.ChildFileCount + (uint)(item.ChildFolderDic.Values.Sum(p => p.Count));
                    item.IsHasChildItems = item.ChildFolderDic.Count > 0;
                    OnFilterFolderChecked(item);
                }
            }
            else
            {
                foreach (var item in tempDic.Values.OrderByDescending(p => p.Level))
                {
                    item.Count = item.ChildFileCount + (uint)(item.ChildFolderDic.Values.Sum(p => p.Count));
                    item.IsHasChildItems = item.ChildFolderDic.Count > 0;
                    if (!IsCheckeding)
                    {
                        item.IsChecked = item.IsChecked == true ? null : item.IsChecked;
                    }
                }
            }
        }

        private static void OnFilterFolderChecked(DiskFolder folder)
        {
            int childFolderCount = folder.ChildFolderDic.Count;
            // Child folders alone: all true gives true, all false gives false, and any mix, or any
            // indeterminate child, gives null.
            if (childFolderCount > 0)
            {
                var folders = folder.ChildFolderDic.Values;
                if (folders.All(p => p.IsChecked == true))
                {
                    folder.IsChecked = true;
                }
                else if (folders.Any(p => p.IsChecked != false))
                {
                    folder.IsChecked = null;
                }
                else
                {
                    folder.IsChecked = false;
                }
            }

            // 处理文件情况
            if (folder.ChildFileCount > 0)
            {
                // 全勾选
                if (folder.ChildFileIds.All(p => _filterFileDic[p].IsChecked == true))
                {
                    // All files checked: true when there are no child folders; otherwise the
                    // child-folder result stands, except that false becomes null.
                    folder.IsChecked = childFolderCount <= 0 ? (bool?)true : (folder.IsChecked != false ? folder.IsChecked : null);
                }
                else if (folder.ChildFileIds.Any(p => _filterFileDic[p].IsChecked != false))
                {
                    folder.IsChecked = null;
                }
                else
                {
                    // No file checked: false when there are no child folders; otherwise a false
                    // child result stays false and anything else becomes null.
                    folder.IsChecked = childFolderCount <= 0 ? (bool?)false : (folder.IsChecked == false ? folder.IsChecked : null);
                }
            }
        }
        #endregion

        #region  常量设置
        private static string GetTypePath(string extension, out FolderType type)
        {
            type = FolderType.JNoExtension;
            if (!string.IsNullOrWhiteSpace(extension))
            {
                // Extensions come without the dot, which is added for the table lookup.
                var ext = "." + extension;
                type = _extensionTypeDic.ContainsKey(ext) ? _extensionTypeDic[ext] : FolderType.IOther;
                return string.Format("{0}\\{1}\\{2}", FolderType.AllType, type, extension);
            }
            return string.Format("{0}\\{1}", FolderType.AllType, type);
        }

        /// <summary>
        /// The files of these ids that are still known, for sorting in parallel.
        /// </summary>
        public static ParallelQuery<DiskBase> ParseFiles(IEnumerable<int> ids)
        {
            // The ids are copied to a list first and then resolved in parallel; ids no longer in
            // _fileDic are skipped, and the order of the results is not preserved.
            return ids.ToList().AsParallel().Select(id => _fileDic.TryGetValue(id, out var file) ? file : null).Where(file => file != null).Select(file => (DiskBase)file);
        }

        /// <summary>
        /// The subfolder a recovered document is put in: the way the engine found it.
        /// </summary>
        public static string GetDocType(FileScanType scanType)
        {
            // The enum member's name, such as "FILE_INFO_SIG_SCAN".
            return scanType.ToString();
        }

        /// <summary>
        /// A NAS scan buffer: its file batch is queued for parsing like a disk scan's; the status
        /// and progress are returned.
        /// </summary>
        public static NASCommon ParseNASBuffer(byte[] data)
        {
            // Returns the decoded object even when it carries no buffer, and null when decoding
            // yields null.
            var common = SerializableHelper.ProtoBufDerialize<NASCommon>(data);
            if (common?.Buffer != null && common.Buffer.Length > 0)
            {
                AddBufferToQueue(common.Buffer);
            }
            return common;
        }

        public static FolderType GetFolderType(string extension)
        {
            var type = FolderType.JNoExtension;
            if (!string.IsNullOrWhiteSpace(extension))
            {
                // "mp3" gives EAudio and "xyz" gives IOther, while an empty extension gives
                // JNoExtension; ".mp3" with its dot becomes "..mp3" and is IOther.
                var ext = "." + extension;
                type = _extensionTypeDic.ContainsKey(ext) ? _extensionTypeDic[ext] : FolderType.IOther;
            }
            return type;
        }
        private static string GetiCloudTypePath(string extension, DiskPartitionType partType, out FolderType type)
        {
            type = FolderType.IOther;
            if (!string.IsNullOrWhiteSpace(extension))
            {
                var ext = "." + extension;
                if (_extensionTypeDic.ContainsKey(ext))
                {
                    type = _extensionTypeDic[ext];
                    // Archive, web and mail types fold into IOther, so the path names one of the
                    // five nodes InitiCloudFolder made: "zip" in iCloud Drive gives
                    // "AllType\ICloudDisk\IOther".
                    if (type != FolderType.BPhoto && type != FolderType.CVideo && type != FolderType.EAudio && type != FolderType.Document)
                    {
                        type = FolderType.IOther;
                    }
                }
            }
            return string.Format(
                "{0}\\{1}\\{2}",
                FolderType.AllType,
                partType,
                type);
        }
        #endregion

        public static void PauseParseJson(bool isPause)
        {
            // Pausing takes effect when the consumer next checks the flag, after the buffer in
            // hand; only resuming sets the event.
            IsPauseScan = isPause;
            if (!isPause)
            {
                _autoResetEvent.Set();
            }
        }

        public static void ClearAllDic()
        {
            // Counters go back to zero so the next ids start at 1.
            Interlocked.Exchange(ref _pathIndex, 0);
            Interlocked.Exchange(ref _typePathIndex, 0);
            Interlocked.Exchange(ref _sourcePathIndex, 0);
            Interlocked.Exchange(ref _no, 0);
            NoteFileDic.Clear();
            ScanTotalFileSize = 0;
            EnhancedVideoCount = 0;
            _GCCount = 1;
            // The partition table is dropped before the maps are cleared, so a buffer parsed
            // during the reset returns early.
            _partDic = null;
            _appDataDir = string.Empty;
            _tempDir = string.Empty;

            // The consumer thread and _treeContext are left as they are; InitThread and the Init
            // methods replace them.
            _fileDic?.Clear();
            _folderDic?.Clear();
            _typeFolderDic?.Clear();
            _filterKeyFileDic?.Clear();
            _pathDic?.Clear();
            _pathIndexDic?.Clear();
            _sourcePathDic?.Clear();
            _sourceIndexDic?.Clear();
            _typePathDic?.Clear();
            _filterFileDic.Clear();
            _filterFolderDic.Clear();
            _filterTypeFolderDic.Clear();
            _filterCondition = null;
            _filterRootFolder = null;
            _filterTypeRootFolder = null;
            _wholeKeys = null;
            _partKeys = null;
            _rootFolder = null;
            _typeRootFolder = null;

            // Pending buffers are discarded, and any paused state is cleared.
            ClearJsonQueue();
            IsPauseScan = false;
            RemoveZipFileAction();
        }

        public static void ClearJsonQueue()
        {
            if (_jsonQueue != null)
            {
                // Dequeues until empty, so buffers enqueued while it runs may be removed too.
                while (!_jsonQueue.IsEmpty)
                {
                    _jsonQueue.TryDequeue(out _);
                }
            }
        }

        internal static DateTime? GetModifyDaysBeforeScan(this DiskFile diskFile)
        {
            // A null or 0 stamp gives null.
            return diskFile.Modify_time.TimestampToDataTime();
        }
    }
}
