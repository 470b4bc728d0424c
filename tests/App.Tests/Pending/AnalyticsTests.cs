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
        /// the event name and the sort column; the same column is reported once only.
        /// </summary>
        [Fact]
        public void ListSortReachesTheChannelOncePerColumn()
        {
            int before = NamedPipeGA.Instance.Reports.Count;
            AnalyticsReporter2.AddGPUUsageEventWithOnce(EventCategory.UserOperation, AnalyticsEvent.UserOperation_FlieListSort, "Size");
            AnalyticsReporter2.AddGPUUsageEventWithOnce(EventCategory.UserOperation, AnalyticsEvent.UserOperation_FlieListSort, "Size");
            AnalyticsReporter2.AddGPUUsageEventWithOnce(EventCategory.UserOperation, AnalyticsEvent.UserOperation_FlieListSort, "Name");

            List<GAPipeMsg> sent = ReportsAfter(before);
            Assert.Equal(2, sent.Count);
            Assert.Equal(GAType.GAEvent, sent[0].GAType);
            Assert.Equal("UserOperation", sent[0].Info.Category);
            Assert.Equal("FlieListSort", sent[0].Info.Action);
            Assert.Equal("Size", sent[0].Info.Label);
            Assert.Equal("Name", sent[1].Info.Label);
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
