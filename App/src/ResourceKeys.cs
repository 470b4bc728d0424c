/// <summary>
/// Keys of the language tables the results page's labels are looked up by.
/// </summary>
public static class StringResources
{
    public const string Lib100MBto1GB = "Lib100MBto1GB";
    public const string Lib10MBto100MB = "Lib10MBto100MB";
    public const string Lib1GBto10GB = "Lib1GBto10GB";
    public const string LibAllFileSize = "LibAllFileSize";
    public const string LibAllFileTypes = "LibAllFileTypes";
    public const string LibAllItems = "LibAllItems";
    public const string LibAllTime = "LibAllTime";
    public const string LibArchive = "LibArchive";
    public const string LibAudio = "LibAudio";
    public const string LibBlue = "LibBlue";
    public const string LibData = "LibData";
    public const string LibDisk = "LibDisk";
    public const string LibDocument = "LibDocument";
    public const string LibEmail = "LibEmail";
    public const string LibExecutable = "LibExecutable";
    public const string LibFlags = "LibFlags";
    public const string LibFont = "LibFont";
    public const string LibGreaterThan10GB = "LibGreaterThan10GB";
    public const string LibHealthy = "LibHealthy";
    public const string LibLessThan10MB = "LibLessThan10MB";
    public const string LibPerfect = "LibPerfect";
    public const string LibPicture = "LibPicture";
    public const string LibRecoverable = "LibRecoverable";
    public const string LibRed = "LibRed";
    public const string LibThisMonth = "LibThisMonth";
    public const string LibThisWeek = "LibThisWeek";
    public const string LibThisYear = "LibThisYear";
    public const string LibToday = "LibToday";
    public const string LibVideo = "LibVideo";
    public const string LibYesterday = "LibYesterday";
    public const string Libfavorites = "Libfavorites";
}

public static class GlobalConst
{
    /// <summary>
    /// Keys of the results context menu's texts (the search page looks up the same keys).
    /// </summary>
    public static class Text
    {
        public const string RecoverHighlightedHeader = "MenuRecoverHighlighted";
        public const string HighlightCheck = "MenuToggleHighlightedChecked_Check";
        public const string HighlightUnCheck = "MenuToggleHighlightedChecked_Uncheck";
        public const string SelectAllCheck = "MenuToggleAllItems_uncheck";
        public const string SelectUncheckAll = "MenuToggleAllItems_Check";
    }
}

public static class LogMessage
{
    public const string RegisterError = "RegisterError";
}
