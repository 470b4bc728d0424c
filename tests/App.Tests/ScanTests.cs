using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using SytaRel;
using SytaRel.Helper;
using SytaRel.Models;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The scanner's choice of scan and request, and the engine's batches as the client hands
    /// them on. DataParseHelper and DiskScanner are static, so this shares the scan collection.
    /// </summary>
    [Collection("ScanState")]
    public class ScanTests
    {
        private static DiskPartition Part(string mount, FileSystemType fs, DiskPartitionType type = DiskPartitionType.Partition)
        {
            return new DiskPartition { Uuid = mount, MountPoint = mount, SystemType = fs, ScanPartitionType = type };
        }

        [Fact]
        public void ScanModeFollowsFileSystemAndLocation()
        {
            DiskScanner scanner = DiskScanner.Instance;
            scanner.SetScanPartitions(new List<DiskPartition> { Part(@"C:\", FileSystemType.NTFS) });
            Assert.True(scanner.IsSupportMergeScan);
            Assert.Equal(ScanMode.FastScan, scanner.GetRecommendedScanMode());

            scanner.SetScanPartitions(new List<DiskPartition> { Part(@"E:\", FileSystemType.Unknown) });
            Assert.True(scanner.CanUseCombineScan());
            Assert.Equal(ScanMode.CombineScan, scanner.GetRecommendedScanMode());

            scanner.SetScanPartitions(new List<DiskPartition> { Part(@"C:\", FileSystemType.NTFS, DiskPartitionType.ReycleBin), Part(@"D:\", FileSystemType.Unknown, DiskPartitionType.ReycleBin) });
            Assert.True(scanner.NeedsMultiPartitionScan());
            Assert.Equal(ScanMode.FastScan, scanner.GetRecommendedScanMode());
            scanner.ResetScanPartitions();
        }

        [Fact]
        public void RequestCarriesModeChosenTypesAndPartitions()
        {
            DataParseHelper.FileTypeFilterDic.Clear();
            Assert.Equal(0, DiskScanner.GetFileTypeFilterFlags());
            DataParseHelper.FileTypeFilterDic.Add(FolderType.BPhoto, 0);
            DataParseHelper.FileTypeFilterDic.Add(FolderType.CVideo, 0);

            byte[] request = DiskScanner.BuildScanRequest(new List<DiskPartition> { Part(@"C:\", FileSystemType.NTFS) }, ScanMode.CombineScan);
            JObject json = JObject.Parse(Encoding.UTF8.GetString(request));
            DataParseHelper.FileTypeFilterDic.Clear();

            Assert.Equal((int)ScanMode.CombineScan, (int)json.Properties().Single(p => p.Name.ToLowerInvariant() == "mode").Value);
            Assert.Equal((1 << (int)FolderType.BPhoto) | (1 << (int)FolderType.CVideo), (int)json.Properties().Single(p => p.Name.ToLowerInvariant() == "filtertype").Value);
            Assert.Single((JArray)json.Properties().Single(p => p.Name.ToLowerInvariant() == "partitions").Value);
        }

        [Fact]
        public void EngineBatchReachesTheTreesOfTheChosenPartition()
        {
            DataParseHelper.ClearAllDic();
            DiskScanner scanner = DiskScanner.Instance;
            scanner.SetScanPartitions(new List<DiskPartition> { Part(@"C:", FileSystemType.NTFS) });
            DiskFolder typeRoot = scanner.InitCloudFolder(null);
            DataParseHelper.InitThread();

            var batch = new DiskDataWrapper { Uuid = @"C:", File_list = new List<DiskFile> { new DiskFile { TempFullPath = @"Users\a.jpg", Size = 100, IsExist = true } } };
            Assert.True(DataParser.ParseBufferAsync(SerializableHelper.ProtoBufSerialize(batch)));
            Assert.False(DataParser.ParseBufferAsync(new byte[0]));
            DataParseHelper.WaitQueueCompleted();

            Assert.NotNull(typeRoot);
            Assert.Single(DataParseHelper.FileDic.Values);
            scanner.ResetScanPartitions();
        }

        [Fact]
        public void NoEngineGivesTheFailureCode()
        {
            Assert.Equal(-99, ScanPipeClient.GetInstance().RunScanWithTimeout());
            Assert.False(DiskScanner.Instance.IsScaning);
        }

        /// <summary>
        /// The backup page's refresh, on a list without this software's entry: it ends, so a
        /// later refresh runs, and nothing is thrown on the UI thread.
        /// </summary>
        [Fact]
        public void BackupRefreshEndsWithoutTheSoftwaresEntry()
        {
            SynchronizationContext old = SynchronizationContext.Current;
            var ui = new CatchingContext();
            SynchronizationContext.SetSynchronizationContext(ui);
            try
            {
                var vm = new ScanViewModel();
                vm.ExecuteRefresh.Execute(null);
                Assert.True(SpinWait.SpinUntil(() => !vm.IsRefreshing, 5000));
                Assert.Null(ui.Thrown);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }

        /// <summary>
        /// Runs posted work at once and keeps what it throws, as the UI thread would meet it.
        /// </summary>
        private sealed class CatchingContext : SynchronizationContext
        {
            public Exception Thrown;

            public override void Post(SendOrPostCallback d, object state)
            {
                try { d(state); } catch (Exception ex) { Thrown = ex; }
            }
        }
    }
}
