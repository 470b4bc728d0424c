/*
 * Builds the file-filter side panel counts and the integer filter keys used to bucket scanned
 * files. Each DiskFile is reduced to five category enums (status, type, size, modify time, tag),
 * which are OR-ed into one int key. The Get…Filter methods ask FilterHelper for the keys matching
 * one category and count the file ids stored under them. Counts come from
 * DataParseHelper.FilterKeyFileDic, or, after UpdateSearchFileIds, from a key dictionary rebuilt
 * lazily from the search result ids. ResetSearchFileIds returns to the full data set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SytaRel.Models;
using SytaRel.Models.Filter;

namespace SytaRel.Helper.Filter
{
    /// <summary>
    /// 过滤转换服务
    /// </summary>
    public static class FilterConverter
    {
        /// <summary>
        /// Computed as a ulong, so the later 500 * MB threshold (524,288,000) is ulong arithmetic
        /// and compares directly with DiskFile.Size.
        /// </summary>
        private static readonly ulong MB = (ulong)(1024 * 1024);

        /// <summary>
        /// 默认文件格式类型
        /// </summary>
        private static readonly FilterFileType _defFileFormatType = FilterFileType.None;
        /// <summary>
        /// 默认文件状态类型
        /// </summary>
        private static readonly FilterFileStatusType _defFileStatusType = FilterFileStatusType.None;
        /// <summary>
        /// 默认文件大小类型
        /// </summary>
        private static readonly FilterFileSizeType _defFileSizeType = FilterFileSizeType.None;
        /// <summary>
        /// 默认修改时间类型
        /// </summary>
        private static readonly FilterModifyTimeType _defModifyTimeType = FilterModifyTimeType.None;
        /// <summary>
        /// 默认标签类型
        /// </summary>
        private static readonly FilterTagsType _defFilterTagsType = FilterTagsType.None;

        /// <summary>
        /// 文件格式类型
        /// </summary>
        private static readonly Dictionary<FolderType, FilterFileType> _dictFileFormatType = new Dictionary<FolderType, FilterFileType>()
        {
            { FolderType.AllType, FilterFileType.All },
            { FolderType.BPhoto, FilterFileType.Photo },
            { FolderType.Document, FilterFileType.Document },
            { FolderType.DocumentEx, FilterFileType.DocumentEx },
            { FolderType.CVideo, FilterFileType.Video },
            { FolderType.EAudio, FilterFileType.Audio },
            { FolderType.FArchive, FilterFileType.Archive },
            { FolderType.GEmail, FilterFileType.Email },
            { FolderType.HWeb, FilterFileType.WebFile },
            { FolderType.IOther, FilterFileType.Others },
            { FolderType.JNoExtension, FilterFileType.NoExt }
        };
        /// <summary>
        /// 文件状态类型
        /// </summary>
        private static readonly Dictionary<FileStatusType, FilterFileStatusType> _dictFileStatusType = new Dictionary<FileStatusType, FilterFileStatusType>()
        {
            { FileStatusType.All, FilterFileStatusType.All },
            { FileStatusType.ExistingFiles, FilterFileStatusType.ExistingFiles },
            { FileStatusType.LostFile, FilterFileStatusType.End }
        };
        /// <summary>
        /// 文件大小类型
        /// </summary>
        private static readonly Dictionary<FileSizeType, FilterFileSizeType> _dictFileSizeType = new Dictionary<FileSizeType, FilterFileSizeType>()
        {
            { FileSizeType.All, FilterFileSizeType.All },
            { FileSizeType.Size0_1M, FilterFileSizeType.Size0_1M },
            { FileSizeType.Size1M_10M, FilterFileSizeType.Size1M_10M },
            { FileSizeType.Size10M_100M, FilterFileSizeType.Size10M_100M },
            { FileSizeType.Size100M_500M, FilterFileSizeType.Size100M_500M },
            { FileSizeType.Size500MMore, FilterFileSizeType.Size500MMore }
        };
        /// <summary>
        /// Tags类型
        /// </summary>
        private static readonly Dictionary<FileTagsType, FilterTagsType> _dictTagsType = new Dictionary<FileTagsType, FilterTagsType>()
        {
            { FileTagsType.All, FilterTagsType.All },
            { FileTagsType.Artists, FilterTagsType.Artists },
            { FileTagsType.Camera, FilterTagsType.Camera },
            { FileTagsType.LastEditor, FilterTagsType.LastEditor },
            { FileTagsType.NoneTag, FilterTagsType.NoneTag }
        };
        /// <summary>
        /// Tags类型映射
        /// </summary>
        private static readonly Dictionary<TagsType, FilterTagsType> _dictTagsTypeEx = new Dictionary<TagsType, FilterTagsType>()
        {
            { TagsType.None, FilterTagsType.NoneTag },
            { TagsType.LastEditor, FilterTagsType.LastEditor },
            { TagsType.Camera, FilterTagsType.Camera },
            { TagsType.Artists, FilterTagsType.Artists }
        };

        /// <summary>
        /// 搜索文件Id列表（为空时，返回所有文件）
        /// </summary>
        private static List<int> _searchFileIds { get; set; } = null;
        /// <summary>
        /// 搜索字典（为null时，返回实际字典；不为null时，返回根据搜索结果筛选的字典）
        /// </summary>
        private static SafeDictionary<int, ConcurrentBag<int>> _searchFilterKeyDic { get; set; } = null;

        /// <summary>
        /// 过滤组Id
        /// </summary>
        private static int _groupAutoId = 0;
        /// <summary>
        /// 获取组Id
        /// </summary>
        private static int GetGroupId()
        {
            // Wraps the counter so ids stay in 1..100000: a call when it holds 100000 resets it to
            // 0 and returns 1.
            if (_groupAutoId >= 100000) _groupAutoId = 0;
            return _groupAutoId = _groupAutoId + 1;
        }

        #region 获取过滤列表


        /// <summary>
        /// 获取文件状态过滤列表
        /// </summary>
        public static List<FileStatusFilter> GetFileStatusFilter()
        {
            // Any exception in this method is swallowed and the caller receives null instead of a
            // partial list; the other list builders have no such guard.
            try
            {
                List<FileStatusFilter> result = new List<FileStatusFilter>();
                for (FileStatusType i = FileStatusType.LostFile; i <= FileStatusType.ExistingFiles; i++)
                {
                    FileStatusFilter filter = new FileStatusFilter() { Name = i };
                    result.Add(filter);
                    // Only the status axis is narrowed; the other four axes are All, so the count
                    // covers every file in that status.
                    List<int> keys = FilterHelper.GetFilterKeys(GetFilterFileStatus(filter.Name), FilterFileType.All, FilterFileSizeType.All, FilterModifyTimeType.All, FilterTagsType.All);
                    List<int> ids;
                    // With an active search, counts come from the cached search dictionary, so
                    // they only include files in the search result.
                    if (_searchFileIds != null)
                        ids = FilterHelper.GetValues(GetSearchFilterKeyFileDic(), keys);
                    else
                        ids = FilterHelper.GetValues(DataParseHelper.FilterKeyFileDic, keys);
                    filter.Count = ids.Count;
                }
                return result;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// 获取文件格式过滤列表
        /// </summary>
        public static List<FileTypeFilter> GetFileTypeFilter()
        {
            // One group id is shared by every entry in this list, and each call to this method
            // takes a new one.
            int groupId = GetGroupId();
            List<FileTypeFilter> result = new List<FileTypeFilter>();
            // Relies on FolderType values from BPhoto to JNoExtension being contiguous;
            // FolderType.AllType is outside the range and gets no entry.
            for (FolderType i = FolderType.BPhoto; i <= FolderType.JNoExtension; i++)
            {
                FileTypeFilter filterType = new FileTypeFilter() { Name = i, GroupId = groupId };
                result.Add(filterType);
                // Only the file type axis is narrowed, with the other axes left as All.
                List<int> keys = FilterHelper.GetFilterKeys(FilterFileStatusType.All, GetFilterFileType(filterType.Name), FilterFileSizeType.All, FilterModifyTimeType.All, FilterTagsType.All);
                List<int> ids;
                if (_searchFileIds != null)
                    ids = FilterHelper.GetValues(GetSearchFilterKeyFileDic(), keys);
                else
                    ids = FilterHelper.GetValues(DataParseHelper.FilterKeyFileDic, keys);
                filterType.Count = ids.Count;
                //?如果文件类型【JNoExtension/无扩展名】只显示数量?
                if (filterType.Name != FolderType.JNoExtension)
                {
                    // Resolves each id to its DiskFile and groups by extension, giving one child
                    // per extension ordered from the most to the fewest files; for example 12 .jpg
                    // and 3 .png files give children jpg(12) then png(3).
                    filterType.Children = ids.Select(p => DataParseHelper.FileDic[p]).GroupBy(p => p.Extension)
                        .Select(p => new NameFilter() { Name = p.Key, Count = p.Count(), Parent = filterType }).OrderByDescending(p => p.Count).ToList();
                    // HasItems stays at its default when the type has no files, since Children is
                    // then an empty list.
                    filterType.HasItems = filterType.Children != null && filterType.Children.Count > 0;
                }
            }
            return result;
        }
        /// <summary>
        /// 获取文件大小过滤列表
        /// </summary>
        public static List<FileSizeFilter> GetFileSizeFilter()
        {
            List<FileSizeFilter> result = new List<FileSizeFilter>();

            // Relies on FileSizeType values from Size0_1M to Size500MMore being contiguous;
            // FileSizeType.All is not given an entry here.
            for (FileSizeType i = FileSizeType.Size0_1M; i <= FileSizeType.Size500MMore; i++)
            {
                FileSizeFilter filterSize = new FileSizeFilter() { Name = i };
                result.Add(filterSize);

                // Only the size axis is narrowed, so each entry counts the files in one size band.
                List<int> keys = FilterHelper.GetFilterKeys(FilterFileStatusType.All, FilterFileType.All, GetFilterFileSize(filterSize.Name), FilterModifyTimeType.All, FilterTagsType.All);
                List<int> ids;
                if (_searchFileIds != null)
                    ids = FilterHelper.GetValues(GetSearchFilterKeyFileDic(), keys);
                else
                    ids = FilterHelper.GetValues(DataParseHelper.FilterKeyFileDic, keys);
                filterSize.Count = ids.Count;
            }
            return result;
        }
        /// <summary>
        /// 获取修改时间过滤列表
        /// </summary>
        public static List<DateTimeFilter> GetDateTimeFilter()
        {
            List<DateTimeFilter> result = new List<DateTimeFilter>();

            // Every value from Today through Customized gets an entry, but Customized is left
            // without a count because it maps to no fixed modify time range.
            for (DateTimeType i = DateTimeType.Today; i <= DateTimeType.Customized; i++)
            {
                DateTimeFilter filterModifyTime = new DateTimeFilter() { Name = i };
                result.Add(filterModifyTime);
                if (filterModifyTime.Name != DateTimeType.Customized)
                {
                    // GetFilterModifyTime maps a range such as Recent7Days to several OR-ed
                    // buckets, so the recent ranges overlap and their counts are not additive.
                    List<int> keys = FilterHelper.GetFilterKeys(FilterFileStatusType.All, FilterFileType.All, FilterFileSizeType.All, GetFilterModifyTime(filterModifyTime.Name), FilterTagsType.All);
                    List<int> ids;
                    if (_searchFileIds != null)
                        ids = FilterHelper.GetValues(GetSearchFilterKeyFileDic(), keys);
                    else
                        ids = FilterHelper.GetValues(DataParseHelper.FilterKeyFileDic, keys);
                    filterModifyTime.Count = ids.Count;
                }
            }
            return result;
        }
        /// <summary>
        /// 获取文件标签过滤列表
        /// </summary>
        public static List<FileTagsFilter> GetFileTagsFilter()
        {
            int groupId = GetGroupId();
            List<FileTagsFilter> result = new List<FileTagsFilter>();
            // Loops over tag kinds from LastEditor through Artists; a NoneTag value inside that
            // range would be added with no count, and the real NoneTag entry is appended after the
            // loop.
            for (FileTagsType i = FileTagsType.LastEditor; i <= FileTagsType.Artists; i++)
            {
                FileTagsFilter filterTag = new FileTagsFilter() { Name = i, GroupId = groupId };
                result.Add(filterTag);
                if (filterTag.Name != FileTagsType.NoneTag)
                {
                    List<int> keys = FilterHelper.GetFilterKeys(FilterFileStatusType.All, FilterFileType.All, FilterFileSizeType.All, FilterModifyTimeType.All, GetFilterTagsType(filterTag.Name));
                    List<int> ids;
                    if (_searchFileIds != null)
                        ids = FilterHelper.GetValues(GetSearchFilterKeyFileDic(), keys);
                    else
                        ids = FilterHelper.GetValues(DataParseHelper.FilterKeyFileDic, keys);
                    filterTag.Count = ids.Count;
                    // Children group files by TagName in ascending name order, e.g. one child per
                    // camera model with its file count.
                    filterTag.Children = ids.Select(p => DataParseHelper.FileDic[p]).GroupBy(p => p.TagName).OrderBy(p => p.Key).Select(p => new NameFilter()
                    {
                        Name = p.Key,
                        Count = p.Count(),
                        Parent = filterTag
                    }).ToList();
                    filterTag.HasItems = filterTag.Children != null && filterTag.Children.Count > 0;
                }
            }

            // The total is the search result size when a search is active, otherwise the scan's
            // total file count narrowed to int.
            int totalCount = _searchFileIds != null ? _searchFileIds.Count : (int)DataParseHelper.ScanTotalFileCount;
            // The NoneTag count is derived, not looked up: with 100 files and LastEditor 20,
            // Camera 30, Artists 10, NoneTag gets 100 - 60 = 40.
            result.Add(new FileTagsFilter()
            {
                Name = FileTagsType.NoneTag,
                GroupId = groupId,
                Count = totalCount - result.Where(p => p.Name != FileTagsType.All && p.Name != FileTagsType.NoneTag).Sum(p => p.Count)
            });
            return result;
        }
        #endregion


        #region 搜索

        /// <summary>
        /// 获取搜索过滤筛选后字典（key-filterKey/value-fileIdList）
        /// </summary>
        public static SafeDictionary<int, ConcurrentBag<int>> GetSearchFilterKeyFileDic()
        {
            // Returns the cached dictionary; it is rebuilt only after UpdateSearchFileIds or
            // ResetSearchFileIds sets it back to null.
            if (_searchFilterKeyDic != null)
                return _searchFilterKeyDic;
            _searchFilterKeyDic = new SafeDictionary<int, ConcurrentBag<int>>();
            // Needs _searchFileIds to be non-null; the list builders call this only when a search
            // is active. Each search id is resolved through FileDic and grouped by that file's
            // FilterKey.
            var group = _searchFileIds.Select(p => DataParseHelper.FileDic[p]).GroupBy(p => p.FilterKey);
            foreach (var item in group)
            {
                var ids = item.Select(o => o.Id);
                // Ids are appended to an existing bag or stored in a new one, giving the same
                // key-to-id-bag shape as DataParseHelper.FilterKeyFileDic.
                if (_searchFilterKeyDic.TryGetValue(item.Key, out var arr))
                {
                    foreach (var id in ids)
                        arr.Add(id);
                }
                else _searchFilterKeyDic.TryAdd(item.Key, new ConcurrentBag<int>(ids));
            }
            return _searchFilterKeyDic;
        }

        /// <summary>
        /// 更新搜索数据
        /// </summary>
        public static void UpdateSearchFileIds(List<int> ids)
        {
            // Dropping the cached dictionary makes the next GetSearchFilterKeyFileDic call rebuild
            // it from the new ids.
            _searchFileIds = ids;
            _searchFilterKeyDic = null;
        }
        /// <summary>
        /// 重置搜索数据（清空搜索数据）
        /// </summary>
        public static void ResetSearchFileIds()
        {
            // With both fields null, the list builders fall back to
            // DataParseHelper.FilterKeyFileDic and the full scan total.
            _searchFileIds = null;
            _searchFilterKeyDic = null;
        }

        #endregion

        #region 公共
        /// <summary>
        /// 获取FilterKey
        /// </summary>
        public static int GetFilterKey(this DiskFile diskFile)
        {
            try
            {
                // A null file or any exception yields key 0, which matches no real category
                // combination.
                if (diskFile == null)
                    return 0;
                var fileStatus = diskFile.GetFilterFileStatus();
                var fileType = diskFile.GetFilterFileType();
                var fileSize = diskFile.GetFilterFileSize();
                var modifiedTime = diskFile.GetFilterModifiedTime();
                var fileTags = diskFile.GetFilterTagsType();
                // The five flag values are OR-ed into one int, so the key only tells combinations
                // apart if the five enums' values use distinct bits.
                return (int)fileStatus | (int)fileType | (int)fileSize | (int)modifiedTime | (int)fileTags;
            }
            catch (Exception) { }
            return 0;
        }
        /// <summary>
        /// 获取文件状态
        /// </summary>
        public static FilterFileStatusType GetFilterFileStatus(this DiskFile diskFile)
        {
            // Files that no longer exist, and null files, share the End bucket; the
            // FileStatusType.LostFile mapping points at the same bucket.
            if (diskFile == null || !diskFile.IsExist)
                return FilterFileStatusType.End;
            return FilterFileStatusType.ExistingFiles;
        }
        /// <summary>
        /// 获取文件类型
        /// </summary>
        public static FilterFileType GetFilterFileType(this DiskFile diskFile)
        {
            // A null file falls into Others, while a FolderType missing from the map falls into
            // NoExt.
            if (diskFile == null)
                return FilterFileType.Others;
            return GetFilterFileType(diskFile.FolderType);
        }
        /// <summary>
        /// 获取文件大小
        /// </summary>
        public static FilterFileSizeType GetFilterFileSize(this DiskFile diskFile)
        {
            if (diskFile == null)
                return FilterFileSizeType.Size0_1M;
            // A missing size counts as 0 bytes and so lands in Size0_1M.
            ulong fileSize = diskFile.Size ?? 0;
            // Checked from the largest band down, so each size hits the first lower bound it
            // reaches: 150 MB fails 500 MB, passes 100 MB, and returns Size100M_500M.
            if (fileSize >= 500 * MB)
                return FilterFileSizeType.Size500MMore;
            if (fileSize >= 100 * MB)
                return FilterFileSizeType.Size100M_500M;
            if (fileSize >= 10 * MB)
                return FilterFileSizeType.Size10M_100M;
            if (fileSize >= MB)
                return FilterFileSizeType.Size1M_10M;
            return FilterFileSizeType.Size0_1M;
        }
        /// <summary>
        /// 获取修改时间
        /// </summary>
        public static FilterModifyTimeType GetFilterModifiedTime(this DiskFile diskFile)
        {
            // Files with no modify time, or for which GetModifyDaysBeforeScan gives no value, go
            // to DayNull.
            if (diskFile == null || !diskFile.Modify_time.HasValue)
                return FilterModifyTimeType.DayNull;
            DateTime? dtModify = DataParseHelper.GetModifyDaysBeforeScan(diskFile);
            if (!dtModify.HasValue)
                return FilterModifyTimeType.DayNull;
            // Midnight today is the reference point, so any time from the start of today on counts
            // as Today.
            DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            if (dtModify.Value >= now)
                return FilterModifyTimeType.Today;
            // The age is measured from midnight today: yesterday at 10:00 is about 0.58 days and
            // gives Yesterday, three days before midnight gives Day1_7, and 10 days gives Day7_30.
            var day = (now - dtModify.Value).TotalDays;
            if (day <= 1)
                return FilterModifyTimeType.Yesterday;
            // Ages of 29 days or more count as Day30More, checked before the 6 day bound so that
            // the bands do not overlap.
            if (day >= 29)
                return FilterModifyTimeType.Day30More;
            if (day >= 6)
                return FilterModifyTimeType.Day7_30;
            return FilterModifyTimeType.Day1_7;
        }
        /// <summary>
        /// 获取文件标签类型
        /// </summary>
        public static FilterTagsType GetFilterTagsType(this DiskFile diskFile)
        {
            // A file counts as untagged when its tag kind is None or its tag name is blank, even
            // if the tag kind is set.
            if (diskFile == null || diskFile.TagType == TagsType.None || string.IsNullOrWhiteSpace(diskFile.TagName))
                return FilterTagsType.NoneTag;
            return GetFilterTagsType(diskFile.TagType);
        }

        /// <summary>
        /// The file category a help chat intent asks about; no intent is all categories.
        /// </summary>
        public static FolderType GetFolderType(IntentType intentType)
        {
            // DocumentEx and JNoExtension have no intent case; unlisted intents fall to AllType.
            switch (intentType)
            {
                case IntentType.Photo: return FolderType.BPhoto;
                case IntentType.Video: return FolderType.CVideo;
                case IntentType.Document: return FolderType.Document;
                case IntentType.Audio: return FolderType.EAudio;
                case IntentType.Archive: return FolderType.FArchive;
                case IntentType.Email: return FolderType.GEmail;
                case IntentType.Web: return FolderType.HWeb;
                case IntentType.Other: return FolderType.IOther;
                default: return FolderType.AllType;
            }
        }

        /// <summary>
        /// 获取文件类型
        /// </summary>
        public static FilterFileType GetFilterFileType(this FolderType folderType)
        {
            // FolderType values not in the map fall back to NoExt.
            if (_dictFileFormatType.ContainsKey(folderType))
                return _dictFileFormatType[folderType];
            return FilterFileType.NoExt;
        }
        /// <summary>
        /// 获取文件状态类型
        /// </summary>
        public static FilterFileStatusType GetFilterFileStatus(this FileStatusType fileStatus)
        {
            // Unmapped statuses fall back to End, the same bucket as LostFile.
            if (_dictFileStatusType.ContainsKey(fileStatus))
                return _dictFileStatusType[fileStatus];
            return FilterFileStatusType.End;
        }
        /// <summary>
        /// 获取文件大小类型
        /// </summary>
        public static FilterFileSizeType GetFilterFileSize(this FileSizeType fileSize)
        {
            // Unmapped sizes fall back to Size0_1M.
            if (_dictFileSizeType.ContainsKey(fileSize))
                return _dictFileSizeType[fileSize];
            return FilterFileSizeType.Size0_1M;
        }
        /// <summary>
        /// 获取标签类型
        /// </summary>
        public static FilterTagsType GetFilterTagsType(this FileTagsType type)
        {
            // Unmapped tag kinds fall back to NoneTag.
            if (_dictTagsType.ContainsKey(type))
                return _dictTagsType[type];
            return FilterTagsType.NoneTag;
        }
        /// <summary>
        /// 获取标签类型
        /// </summary>
        public static FilterTagsType GetFilterTagsType(this TagsType type)
        {
            // Maps the file's own TagsType; TagsType.None and unmapped values both give NoneTag.
            if (_dictTagsTypeEx.ContainsKey(type))
                return _dictTagsTypeEx[type];
            return FilterTagsType.NoneTag;
        }

        /// <summary>
        /// 获取标签类型
        /// </summary>
        public static TagsType GetTagsType(this FileTagsType type)
        {
            // Inverse of the tag mapping for the three concrete tag kinds; All, NoneTag and any
            // other value give TagsType.None.
            TagsType result = TagsType.None;
            switch (type)
            {
                case FileTagsType.LastEditor:
                    result = TagsType.LastEditor;
                    break;
                case FileTagsType.Camera:
                    result = TagsType.Camera;
                    break;
                case FileTagsType.Artists:
                    result = TagsType.Artists;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// 获取文件格式类型
        /// </summary>
        public static FilterFileType GetFilterFileType(this List<FolderType> folderTypes)
        {
            // Starts from None and ORs in one mapped flag per selected folder type, so selecting
            // Photo and Video yields Photo | Video; an empty or null list gives None.
            FilterFileType result = _defFileFormatType;
            if (folderTypes == null || folderTypes.Count == 0)
                return result;
            folderTypes.ForEach(o => { result |= GetFilterFileType(o); });
            return result;
        }
        /// <summary>
        /// 获取文件状态
        /// </summary>
        public static FilterFileStatusType GetFilterFileStatus(this List<FileStatusType> fileStatuses)
        {
            // ORs the mapped status flags; null or empty input gives None.
            FilterFileStatusType result = _defFileStatusType;
            if (fileStatuses == null || fileStatuses.Count == 0)
                return result;
            fileStatuses.ForEach(o => { result |= GetFilterFileStatus(o); });
            return result;
        }
        /// <summary>
        /// 获取文件大小类型
        /// </summary>
        public static FilterFileSizeType GetFilterFileSize(this List<FileSizeType> fileSizes)
        {
            FilterFileSizeType result = _defFileSizeType;
            // Unlike the type and status lists, an empty or null size list gives Size0_1M rather
            // than the None default.
            if (fileSizes == null || fileSizes.Count == 0)
                return FilterFileSizeType.Size0_1M;
            // Each selected band adds its flag, e.g. Size0_1M and Size500MMore together give both
            // bits.
            fileSizes.ForEach(o => { result |= GetFilterFileSize(o); });
            return result;
        }
        /// <summary>
        /// 获取修改时间类型
        /// </summary>
        public static FilterModifyTimeType GetFilterModifyTime(this List<DateTimeType> modifyTimes)
        {
            FilterModifyTimeType result = _defModifyTimeType;
            // ORs the buckets of each selected range; null or empty input gives None.
            if (modifyTimes == null || modifyTimes.Count == 0)
                return result;
            modifyTimes.ForEach(o => { result |= GetFilterModifyTime(o); });
            return result;
        }
        /// <summary>
        /// 获取修改时间类型
        /// </summary>
        public static FilterModifyTimeType GetFilterModifyTime(this DateTimeType modifyTime)
        {
            // Values matched by no case, along with Customized, keep the None default.
            FilterModifyTimeType result = _defModifyTimeType;
            switch (modifyTime)
            {
                case DateTimeType.AllDate:
                    result = FilterModifyTimeType.All;
                    break;
                case DateTimeType.Today:
                    result = FilterModifyTimeType.Today;
                    break;
                case DateTimeType.Yesterday:
                    result = FilterModifyTimeType.Yesterday;
                    break;
                case DateTimeType.Recent7Days:
                    // A seven day range is the union of the Today, Yesterday and Day1_7 buckets
                    // produced by GetFilterModifiedTime.
                    result = FilterModifyTimeType.Today | FilterModifyTimeType.Yesterday | FilterModifyTimeType.Day1_7;
                    break;
                case DateTimeType.Recent30Days:
                    // A thirty day range adds Day7_30 to the seven day buckets but leaves out
                    // Day30More and DayNull.
                    result = FilterModifyTimeType.Today | FilterModifyTimeType.Yesterday | FilterModifyTimeType.Day1_7 | FilterModifyTimeType.Day7_30;
                    break;
                case DateTimeType.Customized:
                    result = _defModifyTimeType;
                    break;
            }
            return result;
        }

        /// <summary>
        /// 获取文件标签类型
        /// </summary>
        public static FilterTagsType GetFilterTagsType(this List<FileTagsType> tagsTypes)
        {
            FilterTagsType result = _defFilterTagsType;
            // Like the size list, an empty or null tag list gives NoneTag instead of the None
            // default.
            if (tagsTypes == null || tagsTypes.Count == 0)
                return FilterTagsType.NoneTag;
            // Each selected tag kind adds its mapped flag; the All entry maps to
            // FilterTagsType.All.
            tagsTypes.ForEach(o => { result |= GetFilterTagsType(o); });
            return result;
        }
        #endregion
    }
}
