using System.Collections.Generic;
using SytaRel;
using SytaRel.Helper;
using SytaRel.Models;
using Xunit;

namespace App.Tests
{
    [Collection("ScanState")]
    public class LibraryTests
    {
        /// <summary>
        /// A NAS scan buffer carries a batch of found files: its status comes back and the batch
        /// reaches the path tree through the parser thread.
        /// </summary>
        [Fact]
        public void NasScanBufferIsParsedIntoTheTrees()
        {
            DataParseHelper.ClearAllDic();
            var part = new DiskPartition { Uuid = "n1", Name = "NAS", MountPoint = "N:", ScanPartitionType = DiskPartitionType.Partition };
            DataParseHelper.InitRootFolder(new List<DiskPartition> { part }, new Disk { Name = "NAS" }, null);
            DataParseHelper.InitThread();
            var batch = new DiskDataWrapper { Uuid = "n1", File_list = new List<DiskFile> { new DiskFile { TempFullPath = @"share\a.jpg", Size = 10, IsExist = true } } };
            var buffer = SerializableHelper.ProtoBufSerialize(new NASCommon { Status = 2, Progress = 50, Buffer = SerializableHelper.ProtoBufSerialize(batch) });

            var common = DataParseHelper.ParseNASBuffer(buffer);
            DataParseHelper.WaitQueueCompleted();
            DataParseHelper.AbortThread();

            Assert.Equal(2, common.Status);
            Assert.Equal(50, common.Progress);
            var file = Assert.Single(DataParseHelper.FileDic.Values);
            Assert.Equal("jpg", file.Extension);
            Assert.Equal(FolderType.BPhoto, DataParseHelper.GetFolderType(file.Extension));
        }

        /// <summary>
        /// The engine's replies become models; a volume list keeps its volumes.
        /// </summary>
        [Fact]
        public void EngineRepliesBecomeModels()
        {
            var volumes = new NASVoumeList { Volumes = new List<NASVoume> { new NASVoume { Uuid = "v1", PartitionFileType = "ext4" } } };
            Assert.Equal("ext4", Assert.Single(DataParser.ParseNASVoume(SerializableHelper.ProtoBufSerialize(volumes))).PartitionFileType);
            Assert.Equal(7, DataParser.ParseScanResult(SerializableHelper.ProtoBufSerialize(new ScanResult { Code = 7 })).Code);
            Assert.Empty(DataParser.ParseNASVoume(new byte[0]));
            Assert.False(DataParser.ParseBufferAsync(null));
        }
    }
}
