using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using SytaRel.Models;
using Xunit;

namespace App.Tests
{
    [Collection("ScanState")]
    public class RecoverPickTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "recover-pick-" + Guid.NewGuid().ToString("N"));

        public RecoverPickTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            DiskFileRecovery.ResetState();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The free edition's copy asks the quota before each file (the progress window answers from
        /// the quota left: 100 bytes here): a file over it is not copied, the copy waits for the
        /// offer's answer and ends when the window cancels.
        /// </summary>
        [Fact]
        public void UnpaidCopyOverItsFreeQuotaIsStopped()
        {
            PathManager.SetTargetFolder(dir);
            DiskFileRecovery.ResetState();
            var file = new DiskFile { Size = 500, FileName = "a.jpg" };
            long quotaLeft = 100;

            Task<FrameInfo> copy = Task.Run(() => DiskFileRecovery.RecoverFilesWithCallbacks(new List<DiskFile> { file }, -1, ExportMode.PathSave, false,
                (size, recovered, unrecovered) => quotaLeft - size <= 0, size => quotaLeft -= size));

            Assert.False(copy.Wait(1500));
            DiskFileRecovery.StartRecovery();
            Assert.True(copy.Wait(5000));
            Assert.Equal(-2, copy.Result.GetIndex());
            Assert.Equal(0, copy.Result.Count);
            Assert.False(file.IsRecovered);
            Assert.Equal(100, quotaLeft);
        }

        /// <summary>
        /// A folder picked in the save dialog is measured by the list's refresh, as the drives are:
        /// accepted with room, refused (no space) when the recovery is larger than its drive's free
        /// space. (The refresh then publishes the list through WPF's dispatcher, not here.)
        /// </summary>
        [Fact]
        public void PickedFolderIsMeasured()
        {
            foreach (ulong size in new ulong[] { 1, ulong.MaxValue })
            {
                var picked = new DiskDriveInfo { PathType = LocationKind.Folder, FolderPath = dir, PathStatus = SpaceIssue.NoEnoughSpace };
                var vm = new App.RecoveryViewModel2 { FileSize = size };
                Record.Exception(() => typeof(App.RecoveryViewModel2).GetMethod("LoadLocalPaths", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(vm, new object[] { new List<DiskDriveInfo> { picked } }));

                Assert.True(picked.CanReadWrite);
                Assert.Equal(size == 1, picked.HasEnoughSpace);
                Assert.Equal(size == 1 ? SpaceIssue.None : SpaceIssue.NoEnoughSpace, picked.PathStatus);
            }
        }
    }
}
