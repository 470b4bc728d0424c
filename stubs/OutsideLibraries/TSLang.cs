// Stand-in for the maker's string-table library (TSLang), which no registry serves. Its tables
// are not in this repository: each text returns its own key; the number formats are the neutral
// ones their callers format with.
namespace TSLang
{
    public static class LangDefString
    {
        public static string PrecisionStringFormat => "F{0}";
        public static string SF_FileSize_DecimalSeparator => ".";
        public static string SF_Generic_Int_Default => "{0}";
        public static string SF_Time_NaV => nameof(SF_Time_NaV);
        public static string Suff_Byte => nameof(Suff_Byte);
        public static string Suff_Kilo => nameof(Suff_Kilo);
        public static string Suff_Mega => nameof(Suff_Mega);
        public static string Suff_Giga => nameof(Suff_Giga);
        public static string Suff_Tera => nameof(Suff_Tera);
    }

    public static class LangDefIUI
    {
        public static string DirSets__Name => nameof(DirSets__Name);
    }

    public static class LangRtIUI
    {
        public static string RunHelperApp_Filename => nameof(RunHelperApp_Filename);
        public static string RunHelperCode => nameof(RunHelperCode);
        public static string RunHelperError => nameof(RunHelperError);
        public static string WaitHelperFail => nameof(WaitHelperFail);
    }
}
