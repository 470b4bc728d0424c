// Stand-in for the maker's FeedbackCommon library (its feedback window, which sends the user's
// message and the compressed log by mail,
// message to the maker's service, and the link callbacks that window raises). Written from the
// app's callers only. That service is not known here: the window is not shown and no callback is
// raised.
using System;
using System.Globalization;
using System.Windows;

namespace FeedbackCommon
{
    internal static class NamespaceMarker
    {
    }
}

namespace FeedbackCommon.Helpers
{
    public static class FeedBackHelper
    {
        public static void ShowFeedBackWin(CultureInfo culture, string osVersion, Window owner)
        {
        }
    }

    public static class CommonAction
    {
        public static event Action CustomerCenterAction;

        public static event Action SupportAction;

        public static event Action OrderFAQAction;

        /// <summary>
        /// Compresses a log file for a feedback mail and returns the compressed file's path.
        /// </summary>
        public static Func<string, string> CompressLog { get; set; }

        /// <summary>
        /// Sends a feedback mail; true when it was sent.
        /// </summary>
        public static Func<string, bool> SendMailFunc { get; set; }
    }
}

namespace FeedbackCommon
{
    public static class Log
    {
        /// <summary>
        /// Writes path + ".gz" with the file's contents gzip-compressed.
        /// </summary>
        public static string GzipLog(string path)
        {
            string target = path + ".gz";
            using (var source = System.IO.File.OpenRead(path))
            using (var output = System.IO.File.Create(target))
            using (var gzip = new System.IO.Compression.GZipStream(output, System.IO.Compression.CompressionMode.Compress))
            {
                source.CopyTo(gzip);
            }
            return target;
        }
    }

    public static class FeedbackMail
    {
        /// <summary>
        /// The maker's feedback mail service is not here: nothing is sent.
        /// </summary>
        public static bool SendFeedbackMail(string content)
        {
            return false;
        }
    }
}
