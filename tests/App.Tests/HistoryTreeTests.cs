using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using SharpCompress.Common;
using SharpCompress.Writers.Zip;
using SytaRel;
using SytaRel.Helper;
using SytaRel.Models;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// A scan saved as it runs and read back, the path and type trees, the path tree's checks, the
    /// scan request's type flags.
    /// </summary>
    [Collection("ScanState")]
    public class HistoryTreeTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "history-" + Guid.NewGuid().ToString("N"));

        public HistoryTreeTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The writer StartArchive opens in the backup folder, which Windows' free-space call finds
        /// (it does not run here): the same writer, on a file of this test.
        /// </summary>
        private static void OpenArchive(string path)
        {
            var stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            SetField("zipFileName", path);
            SetField("zipFileStream", stream);
            SetField("zipFile", new ZipWriter(stream, new ZipWriterOptions(CompressionType.Deflate)));
            SetField("zipUserName", null);
        }

        private static void SetField(string name, object value)
        {
            typeof(ScanHistoryStore).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ScanHistoryStore.GetInstance(), value);
        }

        private static byte[] Batch(string path)
        {
            return SerializableHelper.ProtoBufSerialize(new DiskDataWrapper { Uuid = "u1", File_list = new List<DiskFile> { new DiskFile { TempFullPath = path, Size = 100, IsExist = true } } });
        }

        /// <summary>
        /// A low-memory scan (the file-type tip's choice, on the partition): the batches only go to
        /// the archive, and Reload results reads it at the end.
        /// </summary>
        [Fact]
        public void LowMemoryScanFedThroughTheClientIsSavedAndReloadsWithItsFiles()
        {
            string archive = Path.Combine(dir, "scan.temp");
            DataParseHelper.ClearAllDic();
            var part = new DiskPartition { Uuid = "u1", HisUuid = "u1", Name = "Local", MountPoint = "C:", ScanPartitionType = DiskPartitionType.Partition, SystemType = FileSystemType.NTFS, EnableSmallMemory = true };
            DiskScanner.Instance.SetScanPartitions(new List<DiskPartition> { part });
            var vm = new DiskScanViewModel2();
            try
            {
                OpenArchive(archive);
                // The results page's Loaded: the trees are built and the scan starts.
                vm.Activate();
                Assert.True(DiskScanner.Instance.IsScaning);
                // The scan started its archive: the source's key is taken.
                Assert.NotNull(typeof(ScanHistoryStore).GetField("zipUserName", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ScanHistoryStore.GetInstance()));
                Assert.True(vm.EnableSmallMemory);

                // The engine's frames as the client's message loop hands them on: two batches
                // (kind 4), then the result (kind 2).
                Assert.True(DataParser.ParseBufferAsync(Batch(@"Users\a.jpg")));
                Assert.True(DataParser.ParseBufferAsync(Batch(@"b.mp3")));
                // The screens' end-of-scan handlers need WPF's Application, which is not here.
                Record.Exception(() => ScanPipeClient.GetInstance().ScanCompleted(0));
                Assert.True(SpinWait.SpinUntil(() => !DiskScanner.Instance.IsScaning, 10000));
                Assert.Empty(DataParseHelper.FileDic);

                ScanHistory saved = ScanHistoryStore.GetInstance().GetCurrentHistory();
                Assert.Equal(archive, saved.SaveFilePath);
                Assert.Equal(DiskPartitionType.Partition, saved.ScanPartitionType);

                // Reload results reads the saved archive into new trees.
                vm.ExecuteRefresh.Execute(null);
                Assert.True(SpinWait.SpinUntil(() => vm.EnableLoadResult, 10000));
                Assert.Equal(new[] { "a.jpg", "b.mp3" }, DataParseHelper.FileDic.Values.Select(f => f.FileName).OrderBy(n => n));
                Assert.Same(DataParseHelper.FolderRoot, vm.RootFolder);
            }
            finally
            {
                TS.MvvmLight.Messaging.Messenger.Default.Unregister(vm);
                DiskScanner.Instance.ResetScanPartitions();
            }
        }

        [Fact]
        public void PathTreeShowsTheFoundFolderAndAFileCheckUpdatesItsParents()
        {
            ScanParseTests.ParseBatch(
                new DiskFile { TempFullPath = @"Users\docs\a.docx", Size = 100, IsExist = true },
                new DiskFile { TempFullPath = @"Users\docs\b.txt", Size = 200, IsExist = true });
            DiskFolder existing = DataParseHelper.FolderRoot.Children.Single();
            DiskFolder users = existing.Children.Single();
            DiskFolder docs = users.Children.Single();
            Assert.Equal("docs", docs.FileName);
            Assert.Equal(2u, docs.ChildFileCount);

            var vm = new DiskScanViewModel2();
            DiskFile a = DataParseHelper.FileDic.Values.Single(f => f.FileName == "a.docx");
            a.IsChecked = true;
            vm.ExecuteAsyncItem.Execute(a);
            Assert.True(SpinWait.SpinUntil(() => vm.CheckedItemCount == 1, 5000));
            Assert.Null(docs.IsChecked);
            Assert.Null(users.IsChecked);

            // The folder's check box: its other file follows and the parents are whole.
            docs.IsChecked = true;
            vm.ExecuteAsyncItem.Execute(docs);
            Assert.True(SpinWait.SpinUntil(() => vm.CheckedItemCount == 2, 5000));
            Assert.True(users.IsChecked);
            Assert.True(existing.IsChecked);
        }

        [Fact]
        public void TypeTreeShowsTheFoundTypeFolders()
        {
            ScanParseTests.ParseBatch(
                new DiskFile { TempFullPath = @"Users\a.jpg", Size = 100, IsExist = true },
                new DiskFile { TempFullPath = @"b.mp3", Size = 200, IsExist = true });
            DiskFolder types = DataParseHelper.TypeFolderRoot;
            Assert.Equal(2, types.Children.Count);
            Assert.Equal(types.ChildFolderDic.Values.OrderBy(f => f.Id), types.Children.OrderBy(f => f.Id));
            DiskFolder photo = types.Children.Single(f => f.FolderType == FolderType.BPhoto);
            Assert.Equal("jpg", photo.Children.Single().FileName);
        }

        [Fact]
        public void VideoAndArchiveAskForNoDocumentsOrAudio()
        {
            var page = new ScanPageViewModel();
            foreach (FileTypeFilterEx type in page.ScanTypes)
            {
                type.IsSelected = type.Name == FolderType.CVideo || type.Name == FolderType.FArchive;
            }
            page.ExecuteStartScan.Execute(null);

            byte[] request = DiskScanner.BuildScanRequest(new List<DiskPartition> { new DiskPartition { Uuid = "u1", MountPoint = "C:" } }, ScanMode.FastScan);
            long flags = (long)JObject.Parse(Encoding.UTF8.GetString(request)).Properties().Single(p => p.Name.ToLowerInvariant() == "filtertype").Value;
            DataParseHelper.FileTypeFilterDic.Clear();

            long expected = 0;
            foreach (FolderType type in new[] { FolderType.CVideo, FolderType.FArchive, FolderType.Zip, FolderType.Exe, FolderType.Info })
            {
                expected |= 1L << (int)type;
            }
            Assert.Equal(expected, flags);
        }
    }
}
