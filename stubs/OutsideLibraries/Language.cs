// Stand-in for the maker's resource-string classes (OptimizeLanguage, AvatarUtils, REStrings),
// which no registry serves. Their tables are not in this repository: each text returns its own
// key; the file-name format is the neutral one its caller formats with (name, number, extension).
namespace Language
{
    public static class OptimizeLanguage
    {
        public static string pub_LogRecoveryPathMissing => nameof(pub_LogRecoveryPathMissing);
        public static string pub_LogERROR_action => nameof(pub_LogERROR_action);
        public static string Text_CopyReport => nameof(Text_CopyReport);
        public static string Text_Urls => nameof(Text_Urls);
        public static string Text_ExportFiles => nameof(Text_ExportFiles);
        public static string Csv_Title_Name => nameof(Csv_Title_Name);
        public static string Csv_Tip_Title_LocalPath => nameof(Csv_Tip_Title_LocalPath);
        public static string Tip_No_head_CacheFile => nameof(Tip_No_head_CacheFile);
    }
}

namespace Common
{
    public static class AvatarUtils
    {
        public static string DIAT_SHOW_CONTACTFILE_NAME => nameof(DIAT_SHOW_CONTACTFILE_NAME);
        public static string DIAT_SHOW_NOTESFILE_NAME => nameof(DIAT_SHOW_NOTESFILE_NAME);
        public static string DIAT_SHOW_CALENDERFILE_NAME => nameof(DIAT_SHOW_CALENDERFILE_NAME);
        public static string DIAT_SHOW_CLOUDCALENDERFILE_NAME => nameof(DIAT_SHOW_CLOUDCALENDERFILE_NAME);
    }
}

namespace VoIPWin.Language
{
    public static class REStrings
    {
        public static string DIAT_EXTRA_FILAY_NAME_FORMAT => "{0}({1}){2}";
    }
}
