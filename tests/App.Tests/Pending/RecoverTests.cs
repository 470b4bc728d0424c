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

        [Fact]
        public void ContactCsvNumbersRepeatedFields()
        {
            string path = Path.Combine(dir, "contacts.csv");
            var contact = new ContactBase
            {
                FirstName = "Ann",
                Phones = new List<LabelField> { new LabelField { Label = "HOME", Field = "111" }, new LabelField { Label = "work", Field = "222" } },
                IMs = new List<LabelField<List<InstantMessageItem>>> { new LabelField<List<InstantMessageItem>> { Label = "skype", Field = new List<InstantMessageItem> { new InstantMessageItem { UserName = "ann.s" } } } }
            };

            int code = ContactExporter.ExportContactsToCsv(path, new List<string> { "Ann A" }, new[] { 2, 0, 0, 0, 0, 0, 1 }, new List<ContactBase> { contact });

            Assert.Equal(0, code);
            string row = File.ReadAllLines(path)[1];
            Assert.StartsWith("Ann A,Ann,", row);
            Assert.Contains("home,111,work,222,", row);
            Assert.Contains("ann.s", row);
        }

        [Fact]
        public void ContactWithMorePhonesThanColumnsFailsTheExport()
        {
            var contact = new ContactBase { Phones = new List<LabelField> { new LabelField { Field = "1" }, new LabelField { Field = "2" } } };

            int code = ContactExporter.ExportContactsToCsv(Path.Combine(dir, "c.csv"), new List<string> { "x" }, new[] { 1, 0, 0, 0, 0, 0, 0 }, new List<ContactBase> { contact });

            Assert.Equal(-1, code);
        }

        [Fact]
        public void PhotosWithTheSameNameAreBothKeptUnderTheDestination()
        {
            string target = Path.Combine(dir, "out");
            Directory.CreateDirectory(target);
            PathManager.SetTargetFolder(target);
            DiskFileRecovery.ResetState();
            var files = new List<DiskFile>();
            foreach (string name in new[] { "one", "two" })
            {
                string source = Path.Combine(dir, name + ".jpg");
                File.WriteAllText(source, name);
                files.Add(new DiskFile { FileName = "same.jpg", SourcePath = source, Size = 3, ScanType = FileScanType.Photo });
            }

            FrameInfo frame = DiskFileRecovery.RecoverFilesByScanType(files);

            Assert.Equal(2, frame.Count);
            string[] saved = Directory.GetFiles(target, "*", SearchOption.AllDirectories);
            Assert.Equal(2, saved.Length);
            Assert.Equal(new[] { "one", "two" }, saved.Select(File.ReadAllText).OrderBy(t => t));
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
