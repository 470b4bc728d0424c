using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
        /// An SSDP reply from this machine names a description served here; the device it describes
        /// is kept unless its maker is one of the skipped ones (TVs, cameras).
        /// </summary>
        [Theory]
        [InlineData("Synology Inc.", true)]
        [InlineData("Hisense", false)]
        public void DiscoveryKeepsNasDevicesAndSkipsTvs(string maker, bool kept)
        {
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
                var xml = Encoding.UTF8.GetBytes($"<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device><friendlyName>DS220</friendlyName><manufacturer>{maker}</manufacturer><modelName>DS220+</modelName></device></root>");
                ctx.Response.OutputStream.Write(xml, 0, xml.Length);
                ctx.Response.Close();
            });
            using var responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            Task.Run(() =>
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                responder.Receive(ref from);
                var reply = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nST: upnp:rootdevice\r\nUSN: uuid:1::upnp:rootdevice\r\nLOCATION: http://127.0.0.1:{httpPort}/desc.xml\r\n\r\n");
                responder.Send(reply, reply.Length, from);
            });
            UpnpDevice.SearchEndPoint = (IPEndPoint)responder.Client.LocalEndPoint;

            var devices = UpnpDevice.DiscoverDevices();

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
