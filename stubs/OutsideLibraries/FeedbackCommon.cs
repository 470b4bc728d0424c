// Stand-in for the maker's FeedbackCommon library (its feedback window, which sends the user's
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
    }
}
