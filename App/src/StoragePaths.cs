using System;
using SytaRel.Helper;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Principal;
using ValbeRia.Models;
using SytaRel.Models;
using SytaRel.Utils;

public static class StoragePaths
{
    /// <summary>
    /// 500 MiB is 500 * 1024 * 1024 = 524,288,000 bytes. This fits in Int32, so the int product
    /// does not overflow before widening to UInt64.
    /// </summary>
    static readonly UInt64 MinimumFreeSpace = 500 * 1024 * 1024;

    private static string backupFolder = string.Empty;
    private static string logFolder = string.Empty;
    private static string downloadFolder = string.Empty;
    private static string imageFolder = string.Empty;
    private static string videoFolder = string.Empty;
    private static string audioFolder = string.Empty;
    private static string workingDirectory = string.Empty;

    public static string GetWorkingDirectory()
    {
        return workingDirectory;
    }

    /// <summary>
    /// Picks the base folder and derives every sub-folder path from it. All failures are swallowed,
    /// so on error the earlier paths, which start empty, stay in effect.
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public static void SetWorkingDirectory(string drive)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(drive))
            {
                try
                {
                    // This keeps only the drive letter, so "C:\Windows\system32" gives "C". A null
                    // SystemDirectory leaves drive null.
                    var systemDrive = Environment.SystemDirectory?.Substring(0, 1);
                    drive = systemDrive;
                }
                catch
                {
                    //ignored
                }
            }
            ulong freeSpace;
            var folder = SystemInfo.FindDriveForSpace(MinimumFreeSpace, out freeSpace, drive);
            workingDirectory = folder;
            if (string.IsNullOrWhiteSpace(workingDirectory))
            {
                // A relative name, so it resolves against the process current directory rather
                // than a drive root.
                string defaultFolder = "TSDownload";
                workingDirectory = defaultFolder;
            }
            // These are paths only. Each folder is created, and made hidden and system, the first
            // time its getter calls EnsureDirectory.
            backupFolder = Path.Combine(workingDirectory, "Backup");
            logFolder = Path.Combine(workingDirectory, "Log");
            downloadFolder = Path.Combine(workingDirectory, "Downloads");
            imageFolder = Path.Combine(workingDirectory, "Image");
            videoFolder = Path.Combine(workingDirectory, "Video");
            audioFolder = Path.Combine(workingDirectory, "Audio");
            ProcessHelper.LogInfo("BaseFolder: " + workingDirectory);
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Unlike SetWorkingDirectory, this only returns the folder and changes no stored path. It
    /// falls back to the same relative "TSDownload".
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public static string GetDriveRoot(string drive)
    {
        UInt64 freeSpace;
        var folder = SystemInfo.FindDriveForSpaceFallback(MinimumFreeSpace, out freeSpace, drive);
        return string.IsNullOrWhiteSpace(folder) ? "TSDownload" : folder;
    }

    public static string GetRootFolder()
    {
        return EnsureDirectory(backupFolder);
    }

    /// <summary>
    /// 获取文件所在Backup目录
    /// </summary>
    public static string GetFilePath(DiskFile file)
    {
        string root = GetRootFolder();
        string format = @"{0}.{1}";
        // The name is the file Id plus the extension from its original name, so files with the
        // same Id but different extensions share the prefix that FindFilesById searches for.
        var path = Path.Combine(root, string.Format(format, file.Id, PathHelper.GetExtension(file.FileName)));
        return path;
    }

    /// <summary>
    /// 获取文件所在的文件夹
    /// </summary>
    public static string GetFileFolder(DiskFile file)
    {
        string root = GetRootFolder();
        string format = @"{0}";
        var path = Path.Combine(root, string.Format(format, file.Id));
        return path;
    }

    /// <summary>
    /// 查找备份目录中与文件Id匹配的文件, 失败时返回空数组
    /// </summary>
    public static string[] FindFilesById(DiskFile file)
    {
        try
        {
            // This matches "Id.*" directly in the root only; sub-folders are not searched.
            var files = Directory.GetFiles(GetRootFolder(), string.Format("{0}.*", file.Id));
            return files;
        }
        catch (Exception e)
        {
            string message = $"Error occured when getting DiskFile folders.";
            ProcessHelper.LogError(e, message);
        }
        // On failure the caller gets an empty array, never null.
        return new string[0];
    }

    /// <summary>
    /// Downloads 目录
    /// </summary>
    public static string GetSharedFolder()
    {
        return EnsureDirectory(downloadFolder);
    }

    /// <summary>
    /// 获取Video 目录
    /// </summary>
    public static string GetImageFolder()
    {
        return EnsureDirectory(videoFolder);
    }

    /// <summary>
    /// 获取Audio 目录
    /// </summary>
    public static string GetTempFolder()
    {
        return EnsureDirectory(audioFolder);
    }

    /// <summary>
    /// 清空Audio 目录
    /// </summary>
    public static void ClearTempFolder()
    {
        // This shreds the audio folder path. It does not go through EnsureDirectory, so nothing is
        // created first.
        FileSystemTools.ShredDirectory(audioFolder);
    }

    /// <summary>
    /// Returns an empty string both when free space is below the minimum and on any exception.
    /// Callers must treat empty as "do not write".
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public static string GetBackupFolder()
    {
        try
        {
            UInt64 freeBytes,
            totalBytes,
            totalFreeBytes;
            NativeMethods2.GetDiskFreeSpaceEx(workingDirectory, out freeBytes, out totalBytes, out totalFreeBytes);
            // Free bytes are the space available to the calling user, which can be less than
            // totalFreeBytes under disk quotas.
            if (freeBytes < MinimumFreeSpace)
            {
                return string.Empty;
            }

            var folder = EnsureDirectory(backupFolder);
            return folder;
        }
        catch (Exception ex)
        {
            string message = "An error occured when getting the backup folder " + backupFolder;
            ProcessHelper.LogError(ex, message);
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns false with path empty when space is short or on error. It returns true only after
    /// the folder has been ensured.
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public static bool TryGetArchivePath(out string path)
    {
        path = string.Empty;
        try
        {
            UInt64 freeBytes,
            totalBytes,
            totalFreeBytes;
            NativeMethods2.GetDiskFreeSpaceEx(workingDirectory, out freeBytes, out totalBytes, out totalFreeBytes);
            if (freeBytes < MinimumFreeSpace)
            {
                // freeBytes is logged as a raw byte count, not in megabytes.
                string message = string.Format("Not Enough free space, at leat 500M available, but just {0}", freeBytes);
                ProcessHelper.LogInfo(message);
                bool notEnough = false;
                return notEnough;
            }

            path = EnsureDirectory(imageFolder);
            bool success = true;
            return success;
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, "An error occured when backing up image cache, The image folder will be" + imageFolder);
        }
        return false;
    }

    public static string EnsureFileDirectory(DiskFile file)
    {
        // Null means the working directory was never set, or the extension folder could not be
        // created.
        if (string.IsNullOrWhiteSpace(backupFolder) == true)
        {
            return null;
        }
        try
        {
            // The extension is used exactly as stored, unlike EnsureRepairDirectory, which
            // normalises it.
            var combined = Path.Combine(backupFolder, file.Extension);
            string folder = combined;
            if (Directory.Exists(folder) == false)
            {
                // This ensures the backup root exists and is hidden before the child folder is
                // created under it.
                GetRootFolder();
                Directory.CreateDirectory(folder);
                var target = folder;
                // This replaces all other attributes on the new folder with only Hidden and
                // System.
                int attributes = (int)(FileAttributes.Hidden | FileAttributes.System);
                File.SetAttributes(target, (FileAttributes)attributes);
            }
            string format = @"{0}.tsf";
            string path = Path.Combine(folder, string.Format(format, file.Id));
            return path;
        }
        catch
        {
            // ignored
        }
        return null;
    }

    /// <summary>
    /// 获取修复文件在备份目录中的路径, 失败时返回null
    /// </summary>
    public static string EnsureRepairDirectory(ValbeRia.Models.FileRepair repair)
    {
        if (string.IsNullOrWhiteSpace(backupFolder) == true)
        {
            return null;
        }
        try
        {
            // ".jpg" and "jpg" both map to the folder "JPG", so repairs group by extension
            // regardless of case or leading dot.
            var extension = repair.Extension.TrimStart('.').ToUpperInvariant();
            string combined = Path.Combine(backupFolder, extension);
            var folder = combined;
            if (Directory.Exists(folder) == false)
            {
                GetRootFolder();
                Directory.CreateDirectory(folder);
                var target = folder;
                int attributes = (int)(FileAttributes.Hidden | FileAttributes.System);
                File.SetAttributes(target, (FileAttributes)attributes);
            }

            string format = @"{0}.tsf";
            return Path.Combine(folder, string.Format(format, repair.Id));
        }
        catch
        {
            // ignored
        }
        return null;
    }

    /// <summary>
    /// Always returns the input path, even if creation or attribute setting failed. The failure is
    /// only logged.
    /// </summary>
    public static string EnsureDirectory(string folder)
    {
        try
        {
            if (Directory.Exists(folder) == false)
            {
                Directory.CreateDirectory(folder);
                var target = folder;
                int attributes = (int)(FileAttributes.Hidden | FileAttributes.System);
                File.SetAttributes(target, (FileAttributes)attributes);
            }
            else
            {
                DirectoryInfo info = new DirectoryInfo(folder);
                // Attributes are rewritten only when Hidden is missing. A folder that is hidden
                // but not system is left as is.
                if ((info.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    var target = folder;
                    int attributes = (int)(FileAttributes.Hidden | FileAttributes.System);
                    File.SetAttributes(target, (FileAttributes)attributes);
                }
            }
        }
        catch (Exception ex)
        {
            string message = "Unable to create folder for" + folder;
            ProcessHelper.LogError(ex, message);
        }
        return folder;
    }

    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public static bool HasEnoughSpace()
    {
        try
        {
            UInt64 freeBytes,
            totalBytes,
            totalFreeBytes;
            NativeMethods2.GetDiskFreeSpaceEx(workingDirectory, out freeBytes, out totalBytes, out totalFreeBytes);
            // Any exception, including an unset working directory, yields false.
            bool enough = freeBytes >= MinimumFreeSpace;
            return enough;
        }
        catch
        {
            // ignored
        }
        return false;
    }

    /// <summary>
    /// 清理缓存
    /// </summary>
    public static void ClearAllFolders()
    {
        // The current working folders are shredded first, then the same-named folders at the root
        // of every fixed drive.
        FileSystemTools.ShredDirectory(backupFolder);
        FileSystemTools.ShredDirectory(downloadFolder);
        ClearDriveBackups();
        ClearDriveDownloads();
    }

    /// <summary>
    /// 清理下载缓存
    /// </summary>
    public static void ClearSharedFolders()
    {
        FileSystemTools.ShredDirectory(downloadFolder);
        ClearDriveDownloads();
    }

    /// <summary>
    /// 清理各磁盘的下载缓存
    /// </summary>
    private static void ClearDriveDownloads()
    {
        try
        {
            // This is queried again for the loop, so the drive list may be read twice.
            if (SystemInfo.GetFixedDrives() == null)
            {
                return;
            }

            foreach (var drive in SystemInfo.GetFixedDrives())
            {
                string folder = Path.Combine(drive.GetRootPath(), "Downloads");
                FileSystemTools.ShredDirectory(folder);
            }
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// 清理缓存文件
    /// </summary>
    public static void DeleteNamedFiles(string name)
    {
        try
        {
            // An empty name would make the path "Log" itself, so it is rejected.
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            if (SystemInfo.GetFixedDrives() == null)
            {
                return;
            }

            foreach (var drive in SystemInfo.GetFixedDrives())
            {
                string folder = Path.Combine(drive.GetRootPath(), "Log", name);
                if (Directory.Exists(folder) == false)
                {
                    continue;
                }

                var files = Directory.GetFiles(folder);
                for (int index = 0; index < files.Length; index++)
                {
                    FileSystemTools.ShredFile(files[index]);
                }
            }
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// 清理各磁盘的备份缓存
    /// </summary>
    private static void ClearDriveBackups()
    {
        try
        {
            if (SystemInfo.GetFixedDrives() == null)
            {
                return;
            }

            foreach (var drive in SystemInfo.GetFixedDrives())
            {
                string folder = Path.Combine(drive.GetRootPath(), "Backup");
                FileSystemTools.ShredDirectory(folder);
            }
        }
        catch
        {
            // ignored
        }
    }

    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [HandleProcessCorruptedStateExceptions]
    public static bool IsRunningAsAdmin()
    {
        try
        {
            bool isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            return isAdmin;
        }
        catch
        {
            // ignored
        }
        return true;
    }

    /// <summary>
    /// The destination must already exist, because only sub-directories are created here. A file
    /// that fails to copy is skipped, but directory listing errors propagate.
    /// </summary>
    public static void CopyDirectory(string source, string destination)
    {
        foreach (string file in Directory.GetFiles(source))
        {
            try
            {
                string target = Path.Combine(destination, Path.GetFileName(file));
                // Existing files at the target are overwritten.
                File.Copy(file, target, true);
            }
            catch
            {
                // ignored
            }
        }
        foreach (string directory in Directory.GetDirectories(source))
        {
            var targetDirectory = Path.Combine(destination, Path.GetFileName(directory));
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }
            CopyDirectory(directory, targetDirectory);
        }
    }

    /// <summary>
    /// Appends " (n)" before the extension until no file exists, so "report.pdf" becomes "report
    /// (1).pdf", then "report (2).pdf". Only files are checked, not folders.
    /// </summary>
    public static string GetUniqueFilePath(string folder, string fileName)
    {
        int counter = 0;
        fileName = SanitizeFileName(fileName, "Untitled");
        var extension = PathHelper.GetExtension(fileName);
        string path;

        if (string.IsNullOrWhiteSpace(extension))
        {
            path = PathHelper.Combine(folder, fileName);
            while (File.Exists(path))
            {
                counter++;
                // Without an extension the counter goes at the end: "notes (1)".
                path = PathHelper.Combine(folder, $"{fileName} ({counter})");
            }

            return path;
        }
        else
        {
            string candidate;
            string baseName = Path.GetFileNameWithoutExtension(fileName);
            candidate = PathHelper.Combine(folder, $"{baseName}{extension}");
            while (File.Exists(candidate))
            {
                counter++;
                candidate = PathHelper.Combine(folder, $"{baseName} ({counter}){extension}");
            }

            return candidate;
        }
    }

    /// <summary>
    /// The extension is appended verbatim, so it should carry its own dot: "a" plus ".txt" gives
    /// "a.txt", then "a (1).txt".
    /// </summary>
    public static string GetUniquePath(string folder, string fileName, string extension)
    {
        int counter = 0;
        fileName = SanitizeFileName(fileName, "Untitled");
        string path = PathHelper.Combine(folder, fileName + extension);
        while (File.Exists(path))
        {
            counter++;
            path = PathHelper.Combine(folder, $"{fileName} ({counter}){extension}");
        }

        return path;
    }

    /// <summary>
    /// Each invalid character is replaced by the whole fallback word, so "a:b" becomes
    /// "aUntitledb".
    /// </summary>
    private static string SanitizeFileName(string fileName, string fallback)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return fallback;
        }
        if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            foreach (char invalid in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(invalid.ToString(), fallback);
            }
        }
        // Leading and trailing spaces and dots are stripped, so "..x.." becomes "x". A name made
        // only of dots falls back to "Untitled".
        fileName = fileName.Trim().Trim('.');
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return fallback;
        }

        return fileName;
    }
}
