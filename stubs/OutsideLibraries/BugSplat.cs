// Stand-in for the crash reporter library (BugSplat), which no registry serves. It keeps the
// settings the program gives it and reports nothing anywhere; the program's own exception
// handlers log the errors.
using System;
using System.Collections.Generic;

namespace BugSplat
{
    public static class CrashReporter
    {
        public static event Action<Exception> exceptionHandled;

        public static string Database { get; private set; }
        public static string Application { get; private set; }
        public static string Version { get; private set; }
        public static bool QuietMode { get; set; }
        public static bool ExitOnError { get; set; }
        public static string UserDescription { get; set; }
        public static List<string> AdditionalFiles { get; set; } = new List<string>();

        public static void Init(string application, string database, string version)
        {
            Application = application;
            Database = database;
            Version = version;
        }
    }
}
