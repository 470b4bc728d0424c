using System;
using System.Collections.Generic;
using System.Linq;
using SytaRel.Helper;
using SytaRel.Helper.Filter;
using SytaRel.Models;
using SytaRel.Models.Filter;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The results page's filter and search over a scan parsed from one engine batch.
    /// </summary>
    [Collection("ScanState")]
    public class ResultsTests
    {
        private static void ScanBatch()
        {
            // Existing and deleted files go to separate status trees: both Users files are deleted.
            ScanParseTests.ParseBatch(
                new DiskFile { TempFullPath = @"Users\a.jpg", Size = 100, IsExist = false },
                new DiskFile { TempFullPath = @"Users\b.png", Size = 300, IsExist = false },
                new DiskFile { TempFullPath = @"c.mp3", Size = 200, IsExist = true });
        }

        private static T Condition<T>(FileListViewModel vm, FilterType type) where T : class
        {
            return vm.FilterItems.Single(a => a.FilterType == type).Condition as T;
        }

        [Fact]
        public void CheckedTypeChoiceNarrowsTheTrees()
        {
            ScanBatch();
            var vm = new FileListViewModel();
            var types = Condition<ChildFilterCondition<FileTypeFilter>>(vm, FilterType.Type);
            types.Items = FilterConverter.GetFileTypeFilter();
            Assert.False(vm.BuildFilterCondition().HasExplicitSelection);

            // One extension of the photos: the type is partly checked, only png passes.
            NameFilter png = types.Items.Single(a => a.Name == FolderType.BPhoto).Children.Single(a => a.Name == "png");
            // What ApplyFilter does with the click (its analytics summary needs a WPF converter).
            types.Checked(png);
            Assert.Null(types.Items.Single(a => a.Name == FolderType.BPhoto).IsChecked);
            FilterCondition condition = vm.BuildFilterCondition();
            Assert.True(condition.HasExplicitSelection);
            Assert.Equal(FilterFileType.Photo, condition.FileType);
            Assert.Equal(new[] { "png" }, condition.FileTypeDic[FolderType.BPhoto].Keys);

            DataParseHelper.InitFilter(condition);
            Assert.Equal("b.png", DataParseHelper.FilterFileDic.Values.Single().FileName);

            // Clearing the group unchecks type and extension again.
            vm.ClearFilterItem(vm.FilterItems.Single(a => a.FilterType == FilterType.Type));
            Assert.False(vm.BuildFilterCondition().HasExplicitSelection);
            DataParseHelper.ResetFilter(null);
        }

        [Fact]
        public void StatusChoiceTogglesAndSetsTheMask()
        {
            ScanBatch();
            var vm = new FileListViewModel();
            var status = Condition<CommonFilterCondition<FileStatusFilter>>(vm, FilterType.Status);
            status.Items = FilterConverter.GetFileStatusFilter();
            FileStatusFilter lost = status.Items.Single(a => a.Name == FileStatusType.LostFile);
            Assert.Equal(2, lost.Count);

            status.Checked(lost);
            Assert.Equal(FilterFileStatusType.End, vm.BuildFilterCondition().FileStatusType);
            status.Checked(lost);
            Assert.False(status.HasCheckedItems);
        }

        /// <summary>
        /// A second pass during the scan adds the new file to the file block, before the folders.
        /// </summary>
        [Fact]
        public void SortedRebuildPutsFoldersThenFilesInOrder()
        {
            ScanParseTests.ParseBatch(
                new DiskFile { TempFullPath = @"Users\a.jpg", Size = 100, IsExist = false },
                new DiskFile { TempFullPath = @"Users\b.png", Size = 300, IsExist = false },
                new DiskFile { TempFullPath = @"Users\sub\d.txt", Size = 5, IsExist = false });
            var vm = new FileListViewModel();
            vm.DataSource = new ConcurrentCollection<DiskBaseWrapper>(new System.Collections.ObjectModel.ObservableCollection<DiskBaseWrapper>());
            DiskFolder users = DataParseHelper.FolderDic.Values.First(a => a.FileName == "Users");

            vm.RebuildItemsInPlace(users, nameof(DiskFile.Length), System.ComponentModel.ListSortDirection.Descending);

            Assert.Equal(new[] { "b.png", "a.jpg", "sub" }, vm.DataSource.Select(a => a.DiskData.FileName));
            Assert.Equal(0, vm.FileStartIndex);
            Assert.Equal(2, vm.FileCount);
            Assert.Equal(1, vm.FolderCount);

            DataParseHelper.ParseBuffer(SerializableHelper.ProtoBufSerialize(new DiskDataWrapper { Uuid = "u1", File_list = new List<DiskFile> { new DiskFile { TempFullPath = @"Users\e.bin", Size = 50, IsExist = false } } }));
            vm.RebuildItemsInPlace(users, nameof(DiskFile.Length), System.ComponentModel.ListSortDirection.Descending);

            Assert.Equal(new[] { "b.png", "a.jpg", "e.bin", "sub" }, vm.DataSource.Select(a => a.DiskData.FileName));
            Assert.Equal(3, vm.FileCount);
            Assert.Equal(3, vm.FolderStartIndex);
            Assert.Equal(1, vm.FolderCount);
        }

        [Fact]
        public void TypeSearchHidesExtensionsThatDoNotMatch()
        {
            ScanBatch();
            var vm = new FileListViewModel();
            var types = Condition<ChildFilterCondition<FileTypeFilter>>(vm, FilterType.Type);
            types.Items = FilterConverter.GetFileTypeFilter();
            FileTypeFilter photo = types.Items.Single(a => a.Name == FolderType.BPhoto);

            vm.TypeSearchText = "PN";
            vm.ExecuteTypeTextSearch.Execute(null);
            Assert.Equal(1, photo.VisiableCount);
            Assert.False(photo.Children.Single(a => a.Name == "jpg").IsVisiable);

            // A search that finds nothing hides the type.
            vm.TypeSearchText = "zzz";
            vm.ExecuteTypeTextSearch.Execute(null);
            Assert.False(photo.IsVisiable);
            vm.ExecuteClearTypeSearch.Execute(null);
            Assert.True(photo.IsVisiable);
        }

        [Fact]
        public void CheckingAFolderChecksItsFilesAndOneUncheckedFileLeavesItPartly()
        {
            ScanBatch();
            var vm = new DiskScanViewModel2();
            DiskFile a = DataParseHelper.FileDic.Values.Single(f => f.FileName == "a.jpg");
            DiskFolder folder = DataParseHelper.TypeFolderDic[a.ParentTypeId];
            long files = folder.ChildFileCount;

            // The page's check box: the change spreads off the UI thread, then the totals follow.
            folder.IsChecked = true;
            vm.ExecuteAsyncItem.Execute(folder);
            Assert.True(System.Threading.SpinWait.SpinUntil(() => vm.CheckedItemCount == files, 5000));
            Assert.All(folder.ChildFileIds, id => Assert.True(DataParseHelper.FileDic[id].IsChecked));

            a.IsChecked = false;
            vm.ExecuteAsyncItem.Execute(a);
            Assert.True(System.Threading.SpinWait.SpinUntil(() => vm.CheckedItemCount == files - 1, 5000));
            Assert.Equal(files > 1 ? (bool?)null : false, folder.IsChecked);
        }

        [Fact]
        public void HelpChatRecoveryOpensTheFormatFolderItNamed()
        {
            ScanBatch();
            var vm = new DiskScanViewModel2();
            vm.Activate();
            try
            {
                DiskFile b = DataParseHelper.FileDic.Values.Single(f => f.FileName == "b.png");
                TS.MvvmLight.Messaging.Messenger.Default.Send(new IntentMessage { IntentType = IntentType.Photo, HasFileFormat = true, FileFormat = "PNG" }, ViewAction.AIChecked);
                Assert.True(DataParseHelper.TypeFolderDic[b.ParentTypeId].IsSelected);
            }
            finally
            {
                TS.MvvmLight.Messaging.Messenger.Default.Unregister(vm);
            }
        }
    }
}
