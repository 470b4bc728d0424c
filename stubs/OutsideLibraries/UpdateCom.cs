// Stand-in for the maker's UpdateCom library (the update check against the maker's update
// service and its update window). Written from the app's callers only. That service is not known
// here, so each check finds no update and shows nothing.
using System.Globalization;
using System.Windows;

namespace UpdateCom.Model
{
    internal static class NamespaceMarker
    {
    }
}

namespace UpdateCom.Helpers
{
    public static class UpdaterHelper
    {
        /// <summary>The check made at start: no update, so nothing is shown.</summary>
        public static void CheckUpdateWithAutoCheck(CultureInfo culture, int pid, Window owner)
        {
        }

        /// <summary>The check asked for from the menu: no update, so nothing is shown.</summary>
        public static void CheckUpdateWithMenu(CultureInfo culture, int pid, Window owner)
        {
        }
    }
}
