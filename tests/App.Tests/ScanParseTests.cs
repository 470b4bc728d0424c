using System;
using System.Collections.Generic;
using System.Linq;
using SytaRel.Helper;
using SytaRel.Helper.Filter;
using SytaRel.Models;
using SytaRel.Models.Filter;
using Xunit;

// The parser, the settings and the analytics channel keep static state, so tests run one at a
// time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>
    /// DataParseHelper keeps one scan in static state, so these tests share a collection and
    /// each starts from ClearAllDic.
    /// </summary>
    [Collection("ScanState")]
    public class ScanParseTests
    {
        private static readonly long? Now = DataParseHelper.DataTimeToTimestamp(DateTime.Now);
        private static readonly long? LastYear = DataParseHelper.DataTimeToTimestamp(DateTime.Now.AddDays(-365));

        private static DiskFile File(string path, ulong size, bool exist, long? modified, TagsType tag = TagsType.None, string tagName = null)
        {
            return new DiskFile { TempFullPath = path, Size = size, IsExist = exist, Modify_time = modified, TagType = tag, TagName = tagName };
        }

        /// <summary>
        /// A scan of partition C: with one batch, sent as the engine sends it.
        /// </summary>
        private static void ScanBatch()
        {
            ParseBatch(
                File(@"Users\a.jpg", 100, true, Now, TagsType.Camera, "Canon"),
                File(@"Users\docs\b.docx", 5 * 1024 * 1024, false, LastYear),
                File(@"c.mp3", 200 * 1024 * 1024, true, LastYear, TagsType.Artists, "Band"),
                File(@"Users\noext", 10, false, null),
                File(@"$RECYCLE.BIN\d.JPG", 50, true, Now));
        }

        /// <summary>
        /// Fresh trees for partition C: ("u1"), then one engine batch of these files.
        /// </summary>
        internal static void ParseBatch(params DiskFile[] files)
        {
            DataParseHelper.ClearAllDic();
            var part = new DiskPartition { Uuid = "u1", Name = "Local", MountPoint = "C:", ScanPartitionType = DiskPartitionType.Partition };
            DataParseHelper.InitRootFolder(new List<DiskPartition> { part }, new Disk { Name = "Disk 0" }, null);
            var batch = new DiskDataWrapper { Uuid = "u1", File_list = new List<DiskFile>(files) };
            DataParseHelper.ParseBuffer(SerializableHelper.ProtoBufSerialize(batch));
        }

        private static DiskFolder Child(DiskFolder folder, string name)
        {
            return folder.ChildFolderDic.Values.Single(p => p.FileName == name);
        }

        [Fact]
        public void ScanBatchBecomesPathAndTypeTrees()
        {
            ScanBatch();

            Assert.Equal(5, DataParseHelper.FileDic.Count);
            Assert.Equal(5, DataParseHelper.FileDic.Keys.Distinct().Count());
            var paths = DataParseHelper.FileDic.Values.Select(p => p.FullPath).OrderBy(p => p).ToList();
            Assert.Equal(new[] { @"C:\--!\c.mp3", @"C:\--!\Users\a.jpg", @"C:\-!\---!\d.JPG", @"C:\-!\Users\docs\b.docx", @"C:\-!\Users\noext" }, paths);

            // Path tree: status level, then the folders.
            var root = DataParseHelper.FolderRoot;
            Assert.Equal(5u, root.Count);
            var existing = Child(root, DataParseHelper.ExistFiles);
            var deleted = Child(root, DataParseHelper.DeletedFiles);
            Assert.Equal(2u, existing.Count);
            Assert.Equal(3u, deleted.Count);
            var docs = Child(Child(deleted, "Users"), "docs");
            Assert.Equal(3, docs.Level);
            Assert.Equal("b.docx", DataParseHelper.FileDic[docs.ChildFileIds.Single()].FileName);
            Assert.Equal(@"C:\", DataParseHelper.UnCompressPath(root.Id));

            // Type tree: category, then extension.
            var types = DataParseHelper.TypeFolderRoot;
            Assert.Equal(5u, types.Count);
            var photo = Child(types, nameof(FolderType.BPhoto));
            Assert.Equal(FolderType.BPhoto, photo.FolderType);
            Assert.Equal(2u, photo.Count);
            Assert.Equal(2u, photo.ChildFolderDic.Values.Single().ChildFileCount);
            Assert.Equal(1u, Child(Child(types, nameof(FolderType.Document)), "docx").Count);
            Assert.Equal(1u, Child(types, nameof(FolderType.JNoExtension)).ChildFileCount);
            Assert.Equal((long)(100 + 5 * 1024 * 1024 + 200 * 1024 * 1024 + 10 + 50), DataParseHelper.ScanTotalFileSize);
        }

        [Fact]
        public void FilterNarrowsTreesAndCountsEachChoice()
        {
            ScanBatch();

            var status = FilterConverter.GetFileStatusFilter();
            Assert.Equal(3, status.Single(p => p.Name == FileStatusType.LostFile).Count);
            Assert.Equal(2, status.Single(p => p.Name == FileStatusType.ExistingFiles).Count);
            var types = FilterConverter.GetFileTypeFilter();
            Assert.Equal(FolderType.BPhoto, types[0].Name);
            Assert.Equal(2, types[0].Count);
            Assert.Equal(new[] { "JPG", "jpg" }, types[0].Children.Select(p => p.Name).OrderBy(p => p, StringComparer.Ordinal));
            var sizes = FilterConverter.GetFileSizeFilter();
            Assert.Equal(3, sizes.Single(p => p.Name == FileSizeType.Size0_1M).Count);
            Assert.Equal(1, sizes.Single(p => p.Name == FileSizeType.Size100M_500M).Count);
            Assert.Equal(2, FilterConverter.GetDateTimeFilter().Single(p => p.Name == DateTimeType.Today).Count);
            var tags = FilterConverter.GetFileTagsFilter();
            Assert.Equal("Canon", tags.Single(p => p.Name == FileTagsType.Camera).Children.Single().Name);
            Assert.Equal(3, tags.Single(p => p.Name == FileTagsType.NoneTag).Count);

            // Deleted photos only: d.JPG.
            var trees = DataParseHelper.InitFilter(new FilterCondition { FileStatusType = FilterFileStatusType.End, FileType = FilterFileType.Photo });
            Assert.Equal(1u, trees.Item1.Count);
            Assert.Equal("d.JPG", DataParseHelper.FilterFileDic.Values.Single().FileName);
            Assert.Equal(5u, DataParseHelper.FolderRoot.Count);
            // The filtered trees show the folders that hold it, below each root and further down.
            foreach (var filterRoot in new[] { trees.Item1, trees.Item2 })
            {
                Assert.Equal(filterRoot.ChildFolderDic.Values, filterRoot.Children);
                var below = filterRoot.Children.Single();
                Assert.Equal(below.ChildFolderDic.Values.Single(), below.Children.Single());
            }

            // A photo extension list narrows within the type; a tag name list within the tag.
            DataParseHelper.ResetFilter(null);
            var byExtension = new FilterCondition { FileTypeDic = new Dictionary<FolderType, Dictionary<string, string>> { { FolderType.BPhoto, new Dictionary<string, string> { { "jpg", "" } } }, { FolderType.EAudio, null } } };
            Assert.Equal(2u, DataParseHelper.InitFilter(byExtension).Item2.Count);
            DataParseHelper.ResetFilter(null);
            var byTag = new FilterCondition { TagDic = new Dictionary<TagsType, Dictionary<string, string>> { { TagsType.Artists, null } } };
            DataParseHelper.InitFilter(byTag);
            Assert.Equal("c.mp3", DataParseHelper.FilterFileDic.Values.Single().FileName);

            // Size and date: over 1 MB, modified today or in the chosen range; a file matched by
            // both the date bucket and the range is listed once.
            DataParseHelper.ResetFilter(null);
            var range = new FilterCondition
            {
                FileSizeType = FilterFileSizeType.Size0_1M,
                ModifyTimeType = FilterModifyTimeType.Today,
                ModifyStartTime = DateTime.Now.AddDays(-1),
                ModifyEndTime = DateTime.Now.AddDays(1)
            };
            var ranged = DataParseHelper.InitFilter(range);
            Assert.Equal(2u, ranged.Item1.Count);
            Assert.Equal(2u, ranged.Item2.Count);
        }

        [Fact]
        public void EmptyOrBrokenBatchAddsNothing()
        {
            ScanBatch();
            var errors = new List<Exception>();
            DataParseHelper.ErrorAction = errors.Add;
            try
            {
                DataParseHelper.ParseBuffer(SerializableHelper.ProtoBufSerialize(new DiskDataWrapper { Uuid = "u1" }));
                Assert.Empty(errors);
                DataParseHelper.ParseBuffer(new byte[] { 0x0A, 0xFF, 0xFF, 0xFF, 0x0F, 0x01 });
                Assert.Single(errors);
                Assert.Equal(5, DataParseHelper.FileDic.Count);
                Assert.Equal(5u, DataParseHelper.FolderRoot.Count);
            }
            finally
            {
                DataParseHelper.ErrorAction = null;
            }
        }
    }
}
