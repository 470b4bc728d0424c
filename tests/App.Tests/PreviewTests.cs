using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using SytaRel.Models;
using ValbeRia.Models;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The preview worker's renderers and the choice of renderer, called as the worker calls them.
    /// The view model is made without its constructor: these steps use only their arguments.
    /// </summary>
    public class PreviewTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "preview-" + Guid.NewGuid().ToString("N"));
        private readonly PreviewViewModel model = (PreviewViewModel)RuntimeHelpers.GetUninitializedObject(typeof(PreviewViewModel));

        public PreviewTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private T Call<T>(string name, params object[] args)
        {
            return (T)typeof(PreviewViewModel).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model, args);
        }

        private static PreviewDiskFile Preview(string name)
        {
            return new PreviewDiskFile { DiskFile = new DiskFile { Id = 1, FileName = name } };
        }

        [Fact]
        public void TextIsDecodedInTheCharsetDetectedFromItsBytes()
        {
            // Cyrillic in windows-1251, written byte by byte: read as the UTF-8 fallback it would
            // come out as replacement characters.
            var text = string.Concat(Enumerable.Repeat("Восстановление удалённых файлов с диска. ", 6));
            var bytes = text.Select(c => c >= 'А' && c <= 'я' ? (byte)(c - 'А' + 0xC0) : c == 'ё' ? (byte)0xB8 : (byte)c).ToArray();
            var path = Path.Combine(folder, "1.txt");
            File.WriteAllBytes(path, bytes);
            var preview = Preview("notes.txt");

            Assert.Equal(PreviewStatus.PreviewCompleted, Call<PreviewStatus>("PreviewText", preview, path));
            Assert.Equal(text, preview.PreviewContent);
        }

        [Fact]
        public void OnlyTheFirst3KiBOfATextFileIsShown()
        {
            var path = Path.Combine(folder, "2.txt");
            File.WriteAllText(path, new string('a', 10000), new UTF8Encoding(false));
            var preview = Preview("long.txt");

            Assert.Equal(PreviewStatus.PreviewCompleted, Call<PreviewStatus>("PreviewText", preview, path));
            Assert.Equal(3 * 1024, preview.PreviewContent.Length);
            Assert.Equal(PreviewStatus.PreviewFailed, Call<PreviewStatus>("PreviewText", Preview("gone.txt"), Path.Combine(folder, "missing.txt")));
        }

        [Fact]
        public void ArchiveShowsItsFileEntries()
        {
            var path = Path.Combine(folder, "3.zip");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                zip.CreateEntry("docs/");
                using (var writer = new StreamWriter(zip.CreateEntry("docs/a.txt").Open()))
                    writer.Write("hello");
                using (var writer = new StreamWriter(zip.CreateEntry("b.jpg").Open()))
                    writer.Write("12345678");
            }
            var preview = Preview("photos.zip");

            Assert.Equal(PreviewStatus.PreviewCompleted, Call<PreviewStatus>("PreviewArchive", preview, path));
            Assert.Equal(2, preview.ArchiveInfo.Count);
            Assert.Equal(new[] { "docs/a.txt", "b.jpg" }, preview.ArchiveInfo.ArchiveDatas.Select(d => ((DiskFile)d).FileName));
            Assert.Equal((ulong?)8, preview.ArchiveInfo.ArchiveDatas[1].Size);
        }

        [Fact]
        public void EmptyOrUnreadableArchiveFails()
        {
            var empty = Path.Combine(folder, "4.zip");
            using (var zip = ZipFile.Open(empty, ZipArchiveMode.Create))
                zip.CreateEntry("only-a-folder/");
            var broken = Path.Combine(folder, "5.zip");
            File.WriteAllText(broken, "not an archive");

            var preview = Preview("empty.zip");
            Assert.Equal(PreviewStatus.PreviewFailed, Call<PreviewStatus>("PreviewArchive", preview, empty));
            Assert.Null(preview.ArchiveInfo);
            Assert.Equal(PreviewStatus.PreviewFailed, Call<PreviewStatus>("PreviewArchive", Preview("broken.zip"), broken));
        }

        [Fact]
        public void PreviewKindFollowsTheFileCategory()
        {
            Assert.Equal(PreviewFormat.Video, Call<PreviewFormat>("isPreviewFormat", new DiskFile { FileName = "a.mp4", FolderType = FolderType.CVideo }));
            Assert.Equal(PreviewFormat.Audio, Call<PreviewFormat>("isPreviewFormat", new DiskFile { FileName = "a.mp3", FolderType = FolderType.EAudio }));
            // Other files have no renderer: the preview fails as not supported.
            Assert.Equal(PreviewFormat.None, Call<PreviewFormat>("isPreviewFormat", new DiskFile { FileName = "a.bin", FolderType = FolderType.IOther }));
        }
    }
}
