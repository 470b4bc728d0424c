using System;
using System.IO;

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

        /// <summary>
        /// Joins the non-empty parts with '\', one separator at each join.
        /// </summary>
        public static string Combine(params string[] parts)
        {
            string result = string.Empty;
            foreach (string part in parts)
            {
                if (string.IsNullOrEmpty(part))
                {
                    continue;
                }
                result = result.Length == 0 ? part : result.TrimEnd(_separators) + "\\" + part.TrimStart(_separators);
            }
            return result;
        }

        /// <summary>
        /// "C:\" for a drive path, "\\server\share" for a network path, else empty.
        /// </summary>
        public static string GetPathRoot(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            if (path.Length >= 2 && path[1] == ':')
            {
                return path.Length >= 3 && Array.IndexOf(_separators, path[2]) >= 0 ? path.Substring(0, 3) : path.Substring(0, 2);
            }
            if (path.StartsWith("\\\\"))
            {
                string[] parts = path.Substring(2).Split(_separators);
                return parts.Length >= 2 ? "\\\\" + parts[0] + "\\" + parts[1] : path;
            }
            return string.Empty;
        }

        /// <summary>
        /// Drops the spaces at both ends of every folder and file name of the path.
        /// </summary>
        public static string RemoveSpacePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            string[] parts = path.Split('\\');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = parts[i].Trim(' ');
            }
            return string.Join("\\", parts);
        }

        /// <summary>
        /// The path of fileName in folder that no file (nor, with checkFolders, folder) holds yet:
        /// "a.txt", then "a (1).txt", "a (2).txt"...
        /// </summary>
        public static string GetValidFilePath(string folder, string fileName, bool checkFolders)
        {
            string extension = GetExtension(fileName);
            string baseName = fileName.Substring(0, fileName.Length - extension.Length);
            string path = Combine(folder, fileName);
            for (int counter = 1; File.Exists(path) || (checkFolders && Directory.Exists(path)); counter++)
            {
                path = Combine(folder, baseName + " (" + counter + ")" + extension);
            }
            return path;
        }
    }
}
