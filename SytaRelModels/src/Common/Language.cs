namespace SytaRel.Common.Language
{
    /// <summary>
    /// The library's text table. Its texts are not in this repository: each text returns its own
    /// key.
    /// </summary>
    public static class Language
    {
        public static string SytaRel_VMLocator_NTFS => nameof(SytaRel_VMLocator_NTFS);

        public static string SytaRel_VMLocator_CloudDisk => nameof(SytaRel_VMLocator_CloudDisk);
    }
}
