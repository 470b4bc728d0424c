using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App;
using SytaRel.Enumerations;
using SytaRel.Helper;
using SytaRel.Models;
using Xunit;

namespace App.Tests
{
    [Collection("ScanState")]
    public class NasCloudTests
    {
        /// <summary>
        /// An SSDP reply from this machine names a description served here (its path as written,
        /// capitals kept); the device it describes is kept unless its maker is one of the skipped
        /// ones (TVs, cameras). A long reply is read whole; a location that is a local file is not
        /// opened.
        /// </summary>
        [Theory]
        [InlineData("Synology Inc.", 0, false, true)]
        [InlineData("Hisense", 0, false, false)]
        [InlineData("Synology Inc.", 600, false, true)]
        [InlineData("Synology Inc.", 0, true, false)]
        public void DiscoveryKeepsNasDevicesAndSkipsTvs(string maker, int serverLength, bool fileLocation, bool kept)
        {
            string descFile = Path.Combine(Path.GetTempPath(), "desc-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(descFile, $"<root><device><friendlyName>DS220</friendlyName><manufacturer>{maker}</manufacturer></device></root>");
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int httpPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{httpPort}/");
            http.Start();
            Task.Run(() =>
            {
                var ctx = http.GetContext();
                // The description is served only under the path as the reply wrote it.
                if (ctx.Request.Url.AbsolutePath != "/ssdp/desc-DSM-eth0.xml")
                {
                    ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                    return;
                }
                var xml = Encoding.UTF8.GetBytes($"<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device><friendlyName>DS220</friendlyName><manufacturer>{maker}</manufacturer><modelName>DS220+</modelName></device></root>");
                ctx.Response.OutputStream.Write(xml, 0, xml.Length);
                ctx.Response.Close();
            });
            using var responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            Task.Run(() =>
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                responder.Receive(ref from);
                string location = fileLocation ? descFile : $"http://127.0.0.1:{httpPort}/ssdp/desc-DSM-eth0.xml";
                var reply = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nST: upnp:rootdevice\r\nSERVER: {new string('x', serverLength)}\r\nUSN: uuid:1::upnp:rootdevice\r\nLOCATION: {location}\r\n\r\n");
                responder.Send(reply, reply.Length, from);
            });
            UpnpDevice.SearchEndPoint = (IPEndPoint)responder.Client.LocalEndPoint;

            var devices = UpnpDevice.DiscoverDevices();
            File.Delete(descFile);

            Assert.Equal(kept, devices.TryGetValue("127.0.0.1", out var device));
            if (kept)
            {
                Assert.Equal("DS220", device.FriendlyName);
                Assert.Equal("DS220+", device.ModelName);
            }
        }

        /// <summary>
        /// With no NAS engine to start, a connection is refused with the start error, which names
        /// no connection reason; the engine's own failures keep their names.
        /// </summary>
        [Fact]
        public void RefusedConnectionGivesItsErrorCode()
        {
            var code = NasScanClient.GetInstance().Connection("127.0.0.1", "22", "user", "pwd", false, out Reason err);

            Assert.Equal(ErrorCode.ERROR_START_SERVER, code);
            Assert.False(Enum.IsDefined(typeof(Reason), err));
            Assert.Equal(Reason.ERROR_SSH_LOGIN_FAIL, NasScanClient.ToReason(ErrorCode.ERROR_SSH_LOGIN_FAIL));
            Assert.Equal(Reason.ERROR_NO, NasScanClient.ToReason(ErrorCode.ERROR_NO));
        }

        /// <summary>
        /// A phone-cloud batch lands in the type folder of its partition, its file named by its
        /// path and mounted under its scan type; a batch naming no partition is dropped.
        /// </summary>
        [Fact]
        public void PhoneCloudBatchFillsTheTypeTree()
        {
            DataParseHelper.ClearAllDic();
            var photos = new DiskPartition { Uuid = "5", MountPoint = "ST5", PartitionType = DiskPartitionType.ICloudPhoto, ScanPartitionType = DiskPartitionType.Cloud };
            DataParseHelper.InitiCloudFolder(new List<DiskPartition> { photos }, null);
            var file = new DiskFile { TempFullPath = "IMG_1.jpg", Size = 10, ScanType = FileScanType.ICLOUD_PHOTO_SCAN, IsExist = true };

            DataParseHelper.ParseiCloudBuffer(SerializableHelper.ProtoBufSerialize(new DiskDataWrapper { Uuid = "9", File_list = new List<DiskFile> { file } }));
            Assert.Empty(DataParseHelper.FileDic.Values);
            DataParseHelper.ParseiCloudBuffer(SerializableHelper.ProtoBufSerialize(new DiskDataWrapper { Uuid = "5", File_list = new List<DiskFile> { file } }));

            var parsed = Assert.Single(DataParseHelper.FileDic.Values);
            Assert.Equal("IMG_1.jpg", parsed.FileName);
            Assert.Equal($"{(int)FileScanType.ICLOUD_PHOTO_SCAN}:", parsed.MountPoint);
            Assert.Contains(DataParseHelper.TypeFolderDic.Values, f => f.ChildFileIds.Contains(parsed.Id));
        }

        /// <summary>
        /// The NAS results page starts the scan of the chosen volumes only; a file the engine finds
        /// on the second volume is recovered from that volume.
        /// </summary>
        [Fact]
        public void NasScanStartsAndItsFileFindsItsVolume()
        {
            var client = NasScanClient.GetInstance();
            var volumes = SytaRel.DataParser.ParseNASVoume(SerializableHelper.ProtoBufSerialize(new NASVoumeList { Volumes = new List<NASVoume>
            {
                new NASVoume { Uuid = "vol1", VolumeName = "Volume 1" },
                new NASVoume { Uuid = "vol2", VolumeName = "Volume 2" },
                new NASVoume { Uuid = "vol3", VolumeName = "Volume 3" },
            } }));
            volumes[0].IsSelected = volumes[1].IsSelected = true;
            typeof(NasScanClient).GetMethod("SetNasVolumes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(client, new object[] { volumes });
            var scanned = (List<string>)typeof(NasScanClient).GetField("_scanedFileList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(client);
            scanned.Clear();
            DataParseHelper.ClearAllDic();
            try
            {
                var page = new DiskExplorerViewModel();
                Assert.True(SpinWait.SpinUntil(() => scanned.Count == 2, 5000));
                Assert.Equal(new[] { "vol1", "vol2" }, scanned);

                var file = new DiskFile { TempFullPath = "photos\\a.jpg", Size = 10, ScanType = FileScanType.NAS_SMB, IsExist = true };
                DataParseHelper.ParseNASBuffer(SerializableHelper.ProtoBufSerialize(new NASCommon { Buffer = SerializableHelper.ProtoBufSerialize(new DiskDataWrapper { Uuid = "vol2", File_list = new List<DiskFile> { file } }) }));
                Assert.True(SpinWait.SpinUntil(() => DataParseHelper.FileDic.Values.Any(), 5000));
                DiskFile found = DataParseHelper.FileDic.Values.Single();

                Assert.Equal("vol2", DiskScanner.Instance.FindPartitionByFile(found).Uuid);
                Assert.Equal("vol2", client.GetVolumeUuid(found));
            }
            finally
            {
                typeof(NasScanClient).GetMethod("SetNasVolumes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(client, new object[] { null });
                DiskScanner.Instance.ResetScanPartitions();
            }
        }

        /// <summary>
        /// The phone-cloud page's progress handler is fed by the scan engine's client, which runs
        /// the phone-cloud scan (the page's own handler and its end of scan use WPF's taskbar types,
        /// which do not load here).
        /// </summary>
        [Fact]
        public void PhoneCloudProgressComesFromTheScanEngine()
        {
            var seen = new List<double>();
            Action<double> progress = seen.Add;
            CloudPipeClient2.GetInstance().AddScanProgressHandler(progress);
            try
            {
                ScanPipeClient.GetInstance().ReportProgress(45);
            }
            finally
            {
                CloudPipeClient2.GetInstance().RemoveScanProgressHandler(progress);
            }
            ScanPipeClient.GetInstance().ReportProgress(50);

            Assert.Equal(new[] { 45.0 }, seen);
        }

        /// <summary>
        /// A disk image's copy is one step: after a scan of three partitions, the engine's 50%
        /// reads 50%, not (2 + 0.5) / 3.
        /// </summary>
        [Fact]
        public void ImageCopyProgressIsItsOwnStep()
        {
            var scan = ScanPipeClient.GetInstance();
            scan.SetCompletedSteps(2);
            scan.SetTotalSteps(3);
            var page = (MirrorScanViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MirrorScanViewModel));
            page.MirrorPartition = new DiskPartition { Name = "D:", TotalSize = 100 };
            page.MirrorPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".img");

            typeof(MirrorScanViewModel).GetMethod("StartMirror", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, null);

            Assert.Equal(50, (scan.GetCompletedSteps() + 0.5) / scan.GetTotalSteps() * 100);
        }

        /// <summary>
        /// With no phone-cloud engine to answer, the sign-in is refused.
        /// </summary>
        [Fact]
        public void FailedSignInIsRefused()
        {
            Assert.Equal(0, CloudLogin.Login("user@example.com", "pwd"));
            Assert.Null(CloudPipeClient2.GetInstance().UserName);
        }
    }
}
