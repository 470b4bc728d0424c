using System.Collections.Generic;
using System.Linq;
using SytaRel.Models;
using TS.MsgSupport;
using Xunit;

namespace App.Tests
{
    public class AnalyticsTests
    {
        private static List<GAPipeMsg> ReportsAfter(int count)
        {
            return NamedPipeGA.Instance.Reports.Skip(count).ToList();
        }

        /// <summary>
        /// The file list's sort report reaches the channel with the category, the action cut from
        /// the event name and the sort column; the same column is reported once only. (The key's
        /// format is a hidden string, so different columns are not told apart here.)
        /// </summary>
        [Fact]
        public void ListSortReachesTheChannelOnce()
        {
            int before = NamedPipeGA.Instance.Reports.Count;
            AnalyticsReporter2.AddGPUUsageEventWithOnce(EventCategory.UserOperation, AnalyticsEvent.UserOperation_FlieListSort, "Size");
            AnalyticsReporter2.AddGPUUsageEventWithOnce(EventCategory.UserOperation, AnalyticsEvent.UserOperation_FlieListSort, "Size");

            GAPipeMsg sent = Assert.Single(ReportsAfter(before));
            Assert.Equal(GAType.GAEvent, sent.GAType);
            Assert.Equal("UserOperation", sent.Info.Category);
            Assert.Equal("FlieListSort", sent.Info.Action);
            Assert.Equal("Size", sent.Info.Label);
        }

        /// <summary>
        /// A recover click from the "for you" list whose result holds no file fails while the
        /// report is built: nothing is sent and the caller goes on.
        /// </summary>
        [Fact]
        public void FailedReportSendsNothingAndDoesNotStopTheCaller()
        {
            int before = NamedPipeGA.Instance.Reports.Count;
            var result = new DiskScanResult();
            result.SetFiles(new List<DiskFile>());

            AnalyticsReporter2.ClickRecoverOnForYouRecover(SuggestionKind.Suggest, 1, null, result);

            Assert.Empty(ReportsAfter(before));
        }
    }
}
