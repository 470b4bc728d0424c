namespace ValbeRia
{
    /// <summary>
    /// The UI library's localized texts. Its string tables are not in the repository, so each text
    /// is its own key, as with the language stand-ins.
    /// </summary>
    internal static class Resources
    {
        public static string lproj_17_OpenUSB => nameof(lproj_17_OpenUSB);
    }
}
