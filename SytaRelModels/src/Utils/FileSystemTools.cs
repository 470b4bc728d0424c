using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using SharpCompress.Readers;
using SytaRel.Models;

namespace SytaRel.Utils
{
    /// <summary>
    /// File-system chores that may hang or must leave nothing behind: shredding temporary files,
    /// probing paths and listing archives under a time limit, reading a command's error output.
    /// </summary>
    public static class FileSystemTools
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private static volatile bool enabled = true;

        /// <summary>While off, shredding only deletes, without overwriting the contents first.</summary>
        public static void SetEnabled(bool value)
        {
            enabled = value;
        }

        /// <summary>Overwrites the file with zeros (while enabled), then deletes it. Best effort.</summary>
        public static void ShredFile(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                    return;
                File.SetAttributes(path, FileAttributes.Normal);
                if (enabled)
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.None))
                    {
                        var zeros = new byte[65536];
                        for (long left = stream.Length; left > 0; left -= zeros.Length)
                            stream.Write(zeros, 0, (int)Math.Min(left, zeros.Length));
                        stream.Flush(true);
                    }
                }
                File.Delete(path);
            }
            catch
            {
            }
        }

        /// <summary>Shreds every file below the folder, then removes the folder.</summary>
        public static void ShredDirectory(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
                    return;
                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                    ShredFile(file);
                Directory.Delete(path, true);
            }
            catch
            {
            }
        }

        /// <summary>Whether the path answers within the time limit (a lost network or device path may hang).</summary>
        public static bool CheckPathWithTimeout(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;
            var probe = Task.Run(() => File.Exists(path) || Directory.Exists(path));
            return probe.Wait(Timeout) && probe.Result;
        }

        /// <summary>Lists the files of an archive as <see cref="DiskFile"/>s; false on failure or timeout.</summary>
        public static bool ListFolderWithTimeout(string path, out List<DiskBase> items)
        {
            items = null;
            var listing = Task.Run(() =>
            {
                var list = new List<DiskBase>();
                using (var stream = File.OpenRead(path))
                using (var reader = ReaderFactory.Open(stream))
                {
                    while (reader.MoveToNextEntry())
                    {
                        if (reader.Entry.IsDirectory)
                            continue;
                        list.Add(new DiskFile { Id = list.Count + 1, FileName = reader.Entry.Key, Extension = Path.GetExtension(reader.Entry.Key), Size = (ulong)Math.Max(0L, reader.Entry.Size) });
                    }
                }
                return list;
            });
            try
            {
                if (!listing.Wait(Timeout))
                    return false;
            }
            catch
            {
                return false;
            }
            items = listing.Result;
            return true;
        }

        /// <summary>Runs the command line through cmd.exe and hands back what it wrote to its error stream.</summary>
        public static void ReadErrorOutput(string commandLine, out string error)
        {
            var startInfo = new ProcessStartInfo("cmd.exe", "/S /C \"" + commandLine + "\"")
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(startInfo))
            {
                process.OutputDataReceived += (sender, e) => { };
                process.BeginOutputReadLine();
                error = process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
        }
    }
}
