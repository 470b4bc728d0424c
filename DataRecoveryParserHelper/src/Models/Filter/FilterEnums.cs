using System;

namespace SytaRel.Models.Filter
{
    // A file's filter key ORs one bit of each of the five masks below, so no bit is shared
    // between them.

    [Flags]
    public enum FilterFileStatusType
    {
        None = 0,
        ExistingFiles = 1 << 0,
        End = 1 << 1,
        All = ExistingFiles | End
    }

    [Flags]
    public enum FilterFileType
    {
        None = 0,
        Photo = 1 << 2,
        Video = 1 << 3,
        Document = 1 << 4,
        DocumentEx = 1 << 5,
        Audio = 1 << 6,
        Archive = 1 << 7,
        Email = 1 << 8,
        WebFile = 1 << 9,
        Others = 1 << 10,
        NoExt = 1 << 11,
        All = Photo | Video | Document | DocumentEx | Audio | Archive | Email | WebFile | Others | NoExt
    }

    [Flags]
    public enum FilterFileSizeType
    {
        None = 0,
        Size0_1M = 1 << 12,
        Size1M_10M = 1 << 13,
        Size10M_100M = 1 << 14,
        Size100M_500M = 1 << 15,
        Size500MMore = 1 << 16,
        All = Size0_1M | Size1M_10M | Size10M_100M | Size100M_500M | Size500MMore
    }

    [Flags]
    public enum FilterModifyTimeType
    {
        None = 0,
        Today = 1 << 17,
        Yesterday = 1 << 18,
        Day1_7 = 1 << 19,
        Day7_30 = 1 << 20,
        Day30More = 1 << 21,
        DayNull = 1 << 22,
        All = Today | Yesterday | Day1_7 | Day7_30 | Day30More | DayNull
    }

    [Flags]
    public enum FilterTagsType
    {
        None = 0,
        NoneTag = 1 << 23,
        LastEditor = 1 << 24,
        Camera = 1 << 25,
        Artists = 1 << 26,
        All = NoneTag | LastEditor | Camera | Artists
    }

    public enum FileStatusType
    {
        All,
        LostFile,
        ExistingFiles,
        Healthy,
        ReadyToRecover
    }

    public enum FileSizeType
    {
        All,
        Size0_1M,
        Size1M_10M,
        Size10M_100M,
        Size100M_500M,
        Size500MMore,
        LessThan10MB,
        MB10to100,
        MB100to1GB,
        GB1to10,
        GreaterThan10GB
    }

    public enum DateTimeType
    {
        AllDate,
        Today,
        Yesterday,
        Recent7Days,
        Recent30Days,
        Customized,
        AllTime,
        ThisWeek,
        ThisMonth,
        ThisYear
    }

    public enum FileTagsType
    {
        All,
        LastEditor,
        Camera,
        Artists,
        NoneTag,
        AllItems,
        Favorite,
        Flag,
        Red,
        Blue
    }
}
