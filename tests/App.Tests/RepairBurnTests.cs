using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TS.Downloader;
using ValbeRia.Models;
using Xunit;

namespace App.Tests
{
    public class RepairBurnTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "repairburn-" + Guid.NewGuid().ToString("N"));

        public RepairBurnTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static byte[] BigEndian(long value, int count)
        {
            byte[] bytes = new byte[count];
            for (int i = count - 1; i >= 0; i--, value >>= 8)
                bytes[i] = (byte)value;
            return bytes;
        }

        private static byte[] Box(string type, params byte[][] parts)
        {
            byte[] content = parts.SelectMany(p => p).ToArray();
            return BigEndian(content.Length + 8, 4).Concat(Encoding.ASCII.GetBytes(type)).Concat(content).ToArray();
        }

        private static byte[] TrackHeader(int width, int height)
        {
            byte[] content = new byte[84];
            BigEndian((long)width << 16, 4).CopyTo(content, 76);
            BigEndian((long)height << 16, 4).CopyTo(content, 80);
            return Box("tkhd", content);
        }

        private static byte[] SampleDescription(string codec)
        {
            return Box("stsd", new byte[4], BigEndian(1, 4), BigEndian(16, 4), Encoding.ASCII.GetBytes(codec), new byte[8]);
        }

        /// <summary>
        /// A file added twice (in another letter case) is one entry; its kind comes from the page.
        /// </summary>
        [Fact]
        public void AddedFile_SamePathInOtherCase_IsOneEntry()
        {
            string path = Path.Combine(folder, "Clip.MP4");
            File.WriteAllBytes(path, new byte[10]);
            var list = new List<FileRepair> { new FileRepair(path, RepairType.Video) };

            var again = new FileRepair(path.ToLowerInvariant(), RepairType.Video);

            Assert.Contains(again, list);
            Assert.Equal(RepairType.Video, list[0].RepairType);
            Assert.Equal(10, list[0].FileSize);
        }

        [Fact]
        public void FileImage_ReadsPngAndJpegHeaders()
        {
            byte[] png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }
                .Concat(BigEndian(13, 4)).Concat(Encoding.ASCII.GetBytes("IHDR")).Concat(BigEndian(640, 4)).Concat(BigEndian(480, 4)).Concat(new byte[5]).ToArray();
            byte[] jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }.Concat(BigEndian(16, 2)).Concat(Encoding.ASCII.GetBytes("JFIF\0")).Concat(new byte[] { 1, 2, 0, 0, 1, 0, 1, 0, 0 })
                .Concat(new byte[] { 0xFF, 0xC0 }).Concat(BigEndian(17, 2)).Concat(new byte[] { 8 }).Concat(BigEndian(200, 2)).Concat(BigEndian(300, 2)).Concat(new byte[10]).ToArray();

            using (var image = new FileImage(new MemoryStream(png)))
            {
                Assert.Equal(("PNG", 640, 480, true), (image.extraParams, image.ImageWidth, image.ImageHeight, image.IsRepaired));
            }
            using (var image = new FileImage(new MemoryStream(jpeg)))
            {
                Assert.Equal(("JPEG", 300, 200, "1.02", true), (image.extraParams, image.ImageWidth, image.ImageHeight, image.Revision, image.IsRepaired));
            }
        }

        /// <summary>
        /// Unsupported or damaged: a file with no known header, a JPEG cut before its frame header.
        /// </summary>
        [Fact]
        public void FileImage_UnknownOrCutHeader_IsNotWhole()
        {
            using (var image = new FileImage(new MemoryStream(Encoding.ASCII.GetBytes("not an image at all"))))
            {
                Assert.Equal(string.Empty, image.extraParams);
                Assert.False(image.IsRepaired);
            }
            using (var image = new FileImage(new MemoryStream(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 0x4A })))
            {
                Assert.Equal("JPEG", image.extraParams);
                Assert.False(image.IsRepaired);
            }
        }

        [Fact]
        public void DataCache_ReadsMp4TrackHeaderAndCodecs_AndMissingMovieBox()
        {
            byte[] ftyp = Box("ftyp", Encoding.ASCII.GetBytes("isom"), BigEndian(512, 4), Encoding.ASCII.GetBytes("isom"));
            byte[] moov = Box("moov",
                Box("trak", TrackHeader(1920, 1080), Box("mdia", Box("minf", Box("stbl", SampleDescription("avc1"))))),
                Box("trak", TrackHeader(0, 0), Box("mdia", Box("minf", Box("stbl", SampleDescription("mp4a"))))));
            string whole = Path.Combine(folder, "whole.mp4");
            string cut = Path.Combine(folder, "cut.mp4");
            File.WriteAllBytes(whole, ftyp.Concat(Box("mdat", new byte[100])).Concat(moov).ToArray());
            File.WriteAllBytes(cut, ftyp.Concat(Box("mdat", new byte[100])).ToArray());

            var video = new DataCache(whole);
            var damaged = new DataCache(cut);

            Assert.Equal(("isom", "512", 1920, 1080, "avc1", "mp4a", true), (video.extraParams, video.Revision, video.ImageWidth, video.ImageHeight, video.VideoCodec, video.AudioCodec, video.IsRepaired));
            Assert.Equal("isom", damaged.extraParams);
            Assert.False(damaged.IsRepaired);
        }

        /// <summary>
        /// Exported names that clash get " 1", " 2"... after the same base name.
        /// </summary>
        [Fact]
        public void Export_NameClash_AddsNumberSuffix()
        {
            string repairFolder = Directory.CreateDirectory(Path.Combine(folder, "work")).FullName;
            string exportFolder = Directory.CreateDirectory(Path.Combine(folder, "export")).FullName;
            File.WriteAllText(Path.Combine(repairFolder, "1.jpg"), "repaired");
            File.WriteAllText(Path.Combine(exportFolder, "photo_1.jpg"), "older");
            File.WriteAllText(Path.Combine(exportFolder, "photo_1 1.jpg"), "older");
            var export = new RepairViewModel { RepairType = RepairType.Photo, ExportDir = exportFolder };
            var queue = new List<FileRepair> { new FileRepair(Path.Combine(folder, "photo.jpg"), RepairType.Photo) { RepairPath = Path.Combine(repairFolder, "1.jpg") } };

            // The export worker that ExecuteLoaded starts, without its completion handler (it closes a WPF loader).
            typeof(RepairViewModel).GetField("_waitRepairFiles", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(export, new System.Collections.Concurrent.ConcurrentQueue<FileRepair>(queue));
            typeof(RepairViewModel).GetMethod("ExportFiles", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(export, null);

            Assert.Equal(1, export.ExportCount);
            Assert.Equal("repaired", File.ReadAllText(Path.Combine(exportFolder, "photo_1 2.jpg")));
            Assert.Equal("older", File.ReadAllText(Path.Combine(exportFolder, "photo_1 1.jpg")));
        }

        private sealed class SilentEngine : ComponentBase
        {
            public override int Priority => 1;

            protected override bool StartProcess()
            {
                Thread.Sleep(5000);
                return false;
            }
        }

        /// <summary>
        /// An engine that does not answer within Priority seconds is given up: -100.
        /// </summary>
        [Fact]
        public void RunWithTimeout_EngineSilent_ReturnsMinus100()
        {
            var started = DateTime.Now;

            int result = new SilentEngine().RunWithTimeout(Path.Combine(folder, "a.jpg"), Path.Combine(folder, "b.jpg"));

            Assert.Equal(-100, result);
            Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(4));
        }

        /// <summary>
        /// The rescue page's shared client downloads from a local server (the setting's URL
        /// pointed at 127.0.0.1), reports progress and completes with the file in its folder.
        /// </summary>
        [Fact]
        public void SingleDownloadClient_DownloadsWithProgressAndCompletion()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            byte[] payload = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                Task.Run(async () =>
                {
                    var context = await server.GetContextAsync();
                    context.Response.ContentLength64 = payload.Length;
                    await context.Response.OutputStream.WriteAsync(payload, 0, payload.Length);
                    context.Response.Close();
                });
                var progress = new List<int>();
                var done = new ManualResetEventSlim();
                Exception error = null;
                SingleDownloadClient client = SingleDownloadClient.Instance;
                client.DownloadProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
                client.DownloadFileCompleted += (s, e) => { error = e.Error; done.Set(); };

                client.DownloadFileAsync(url + "iso/config.json", folder, "config.json");

                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                Assert.Null(error);
                Assert.Equal(100, progress.Last());
                Assert.Equal(Path.Combine(folder, "config.json"), client.FilePath);
                Assert.Equal(payload, File.ReadAllBytes(client.FilePath));
                Assert.Equal(url + "iso/config.json", client.Url);
            }
        }

        /// <summary>
        /// A downloaded tool package is unpacked into the tool's folder under the product folder,
        /// and the package removed.
        /// </summary>
        [Fact]
        public void ToolPackage_IsUnpackedIntoToolFolder()
        {
            string package = Path.Combine(folder, "tool.zip");
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("bin/Tool.exe").Open()))
                    writer.Write("tool");
            }
            var tool = new ToolDetail { Name = SytaRel.Models.ToolType.UltDataiOS, ProductName = "Tool", ProductProcess = "bin/Tool.exe" };
            Type jobType = typeof(ToolsViewModel).GetNestedType("DownloadJob", BindingFlags.NonPublic);
            object job = Activator.CreateInstance(jobType, tool, "key", OperationKind.UltDataiOS);
            MethodInfo extract = typeof(ToolsViewModel).GetMethod("ExtractPackage", BindingFlags.NonPublic | BindingFlags.Static);

            int exitCode = (int)extract.Invoke(null, new object[] { job, package, folder });

            Assert.Equal(0, exitCode);
            Assert.Equal("tool", File.ReadAllText(Path.Combine(folder, "Tool", "bin", "Tool.exe")));
            Assert.False(File.Exists(package));
        }
    }
}
