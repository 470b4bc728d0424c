// Stand-in for the maker's TS.MsgSupport library (the named-pipe channel to its analytics
// process). Written from the app's callers only: it keeps every report it is given in memory and
// writes it to the program's log; it sends nothing anywhere.
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace TS.MsgSupport
{
    public enum GAType
    {
        GAEvent,
        GAEventWithLabels,
        GAGeneral,
        GAReportDirectly,
        GAReportLoginStatus,
        GAReportCrackProduct
    }

    public sealed class GAInfo
    {
        public int Pid { get; set; }
        public string GA4Id { get; set; }
        public string Category { get; set; }
        public string Action { get; set; }
        public string Label { get; set; }
        public Dictionary<string, string> Labels { get; set; }
        public int StepNum { get; set; }
        public string EventType { get; set; }
        public string CoreFuncName { get; set; }
        public string Dimension { get; set; }
        public Dictionary<string, string> CommonFields { get; set; }
        public string Account { get; set; }
    }

    public sealed class GAPipeMsg
    {
        public GAType GAType { get; set; }
        public bool IsSync { get; set; }
        public bool IsExit { get; set; }
        public bool IsLogin { get; set; }
        public bool IsCracked { get; set; }
        public GAInfo Info { get; set; }
    }

    public sealed class NamedPipeGA
    {
        private static readonly Logger logger = LogManager.GetLogger("TS.MsgSupport");

        private readonly List<GAPipeMsg> reports = new List<GAPipeMsg>();

        public static NamedPipeGA Instance { get; } = new NamedPipeGA();

        public string ProductId { get; private set; }

        public Version ProductVersion { get; private set; }

        /// <summary>The reports given so far, oldest first.</summary>
        public IReadOnlyList<GAPipeMsg> Reports
        {
            get { lock (reports) return reports.ToList(); }
        }

        public void InitPipe(string productId, Version currentVersion)
        {
            ProductId = productId;
            ProductVersion = currentVersion;
        }

        public void GAReport(GAPipeMsg msg)
        {
            lock (reports)
                reports.Add(msg);
            logger.Info("GA {0}: {1} / {2} / {3}", msg.GAType, msg.Info?.Category, msg.Info?.Action,
                msg.Info?.Label ?? (msg.Info?.Labels == null ? null : string.Join(";", msg.Info.Labels.Select(l => l.Key + "=" + l.Value))));
        }
    }
}
