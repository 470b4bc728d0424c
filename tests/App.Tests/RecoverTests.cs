using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SharpCompress.Common;
using SharpCompress.Writers.Zip;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Models.Cloud;
using Xunit;

namespace App.Tests
{
    [Collection("ScanState")]
    public class RecoverTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "recover-" + Guid.NewGuid().ToString("N"));

        public RecoverTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void NoteTableHasOneEncodedRowPerNote()
        {
            string path = Path.Combine(dir, "notes.html");
            int code = ContactExporter.ExportCards(path, "Notes", "sub", new List<string> { "Name", "Text" },
                new List<List<string>> { new List<string> { "a<b", "first" }, new List<string> { "c", "second" } });

            Assert.Equal(0, code);
            string html = File.ReadAllText(path);
            Assert.Contains("a&lt;b", html);
            Assert.Contains("second", html);
        }

        /// <summary>
        /// Repeated-field columns are numbered by hidden format strings, so one phone and one IM here.
        /// </summary>
        [Fact]
        public void ContactCsvRowHoldsNamesLowercasedLabelsAndIm()
        {
            string path = Path.Combine(dir, "contacts.csv");
            var contact = new ContactBase
            {
                FirstName = "Ann",
                Phones = new List<LabelField> { new LabelField { Label = "HOME", Field = "111" } },
                IMs = new List<LabelField<List<InstantMessageItem>>> { new LabelField<List<InstantMessageItem>> { Label = "Skype", Field = new List<InstantMessageItem> { new InstantMessageItem { UserName = "ann.s" } } } }
            };

            int code = ContactExporter.ExportContactsToCsv(path, new List<string> { "Ann A" }, new[] { 1, 0, 0, 0, 0, 0, 1 }, new List<ContactBase> { contact });

            Assert.Equal(0, code);
            string row = File.ReadAllLines(path)[1];
            Assert.StartsWith("Ann A,Ann,", row);
            Assert.Contains(",home,111,", row);
            Assert.Contains(",skype,skype,ann.s,", row);
        }

        /// <summary>
        /// Recovered photos are named through GetUniqueFilePath (the photo path itself needs WPF):
        /// a second file of the same name does not overwrite the first.
        /// </summary>
        [Fact]
        public void SameNameGetsANumberedPath()
        {
            string first = StoragePaths.GetUniqueFilePath(dir, "same.jpg");
            File.WriteAllText(first, "one");

            string second = StoragePaths.GetUniqueFilePath(dir, "same.jpg");

            Assert.EndsWith("same (1).jpg", second);
            Assert.False(File.Exists(second));
        }

        [Fact]
        public void SavedScanBatchesLoadBackIntoTheParser()
        {
            string archive = WriteScanArchive();
            DataParseHelper.ClearAllDic();
            var part = new DiskPartition { Uuid = "u1", Name = "Local", MountPoint = "C:", ScanPartitionType = DiskPartitionType.Partition };
            DataParseHelper.InitRootFolder(new List<DiskPartition> { part }, new Disk { Name = "Disk 0" }, null);
            bool finished = false;

            ScanHistoryStore.GetInstance().LoadArchive(archive, false, done => finished |= done, null);

            Assert.True(finished);
            Assert.Equal("a.jpg", DataParseHelper.FileDic.Values.Single().FileName);
        }

        [Fact]
        public void SavedScanOpensInTheResultsInsteadOfScanning()
        {
            string archive = WriteScanArchive();
            DataParseHelper.ClearAllDic();
            var part = new DiskPartition { Uuid = "u1", Name = "Local", MountPoint = "C:", ScanPartitionType = DiskPartitionType.Partition, History = new ScanHistory { SaveFilePath = archive } };
            DiskScanner.Instance.SetScanPartitions(new List<DiskPartition> { part });
            try
            {
                // The results page's Loaded: the saved scan is read instead of scanning again.
                var vm = new DiskScanViewModel2();
                vm.Activate();
                Assert.True(SpinWait.SpinUntil(() => vm.EnableLoadResult, 5000));
                Assert.Equal("a.jpg", DataParseHelper.FileDic.Values.Single().FileName);
                Assert.Same(DataParseHelper.FolderRoot, vm.RootFolder);
                Assert.Equal(TaskState.Stop, vm.ScanStatus);
            }
            finally
            {
                DiskScanner.Instance.SetScanPartitions(null);
            }
        }

        [Fact]
        public void ExportedHistoryImportsBackWithItsArchive()
        {
            string archive = WriteScanArchive();
            var history = new ScanHistory { SaveFilePath = archive, FileCount = 1, ScanPartitionType = DiskPartitionType.Folder };
            ScanHistoryStore.GetInstance().StartArchive(new DiskPartition { History = history, ScanPartitionType = DiskPartitionType.Folder, HisUuid = "h" }, false, false);
            string exported = Path.Combine(dir, "export.zip");

            var export = new ImportViewModel { FilePath = exported, HistoryStatus = TransferStatus.Exporting };
            export.ExecuteLoaded.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => export.HistoryStatus != TransferStatus.Exporting, 10000));
            Assert.Equal(TransferStatus.ExportSuccess, export.HistoryStatus);

            ScanHistory imported = null;
            var import = new ImportViewModel { FilePath = exported, HistoryStatus = TransferStatus.Importing, ImportCompleted = h => imported = h };
            import.ExecuteLoaded.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => imported != null, 10000));
            Assert.Equal(TransferStatus.ImportSuccess, import.HistoryStatus);
            Assert.Equal(File.ReadAllBytes(archive), File.ReadAllBytes(imported.SaveFilePath));
            Assert.Equal(1, imported.FileCount);
        }

        [Fact]
        public void DamagedHistoryArchiveFailsTheImport()
        {
            string damaged = Path.Combine(dir, "damaged.zip");
            File.WriteAllText(damaged, "not a zip");

            var import = new ImportViewModel { FilePath = damaged, HistoryStatus = TransferStatus.Importing };
            import.ExecuteLoaded.Execute(null);

            Assert.True(SpinWait.SpinUntil(() => import.HistoryStatus != TransferStatus.Importing, 10000));
            Assert.Equal(TransferStatus.ImportFailed, import.HistoryStatus);
        }

        /// <summary>
        /// An archive as AppendEntry writes it: one entry per engine batch, named d1, d2...
        /// </summary>
        private string WriteScanArchive()
        {
            string path = Path.Combine(dir, "scan.temp");
            var batch = new DiskDataWrapper { Uuid = "u1", File_list = new List<DiskFile> { new DiskFile { TempFullPath = @"Users\a.jpg", Size = 100, IsExist = true } } };
            using (var stream = new FileStream(path, FileMode.Create))
            using (var writer = new ZipWriter(stream, new ZipWriterOptions(CompressionType.Deflate)))
            using (var entry = new MemoryStream(SerializableHelper.ProtoBufSerialize(batch)))
            {
                writer.Write("d1", entry, DateTime.Now);
            }
            return path;
        }
    }
}
