namespace SytaRel.Helper
{
    /// <summary>
    /// Path parts of the scan engine's paths. They may hold characters that System.IO refuses, so
    /// they are split by hand at the last '\' or '/'.
    /// </summary>
    public static class PathHelper
    {
        private static readonly char[] _separators = new char[] { '\\', '/' };

        public static string GetDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            int index = path.LastIndexOfAny(_separators);
            return index < 0 ? string.Empty : path.Substring(0, index);
        }

        public static string GetFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            return path.Substring(path.LastIndexOfAny(_separators) + 1);
        }

        /// <summary>
        /// The extension with its dot, or empty.
        /// </summary>
        public static string GetExtension(string path)
        {
            string name = GetFileName(path);
            int index = name.LastIndexOf('.');
            return index < 0 ? string.Empty : name.Substring(index);
        }
    }
}
