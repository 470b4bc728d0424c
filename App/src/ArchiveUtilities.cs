/*
 * Wraps SharpCompress archive reading and writing, an external packaging command and recursive
 * directory copies as static methods that report success as a bool instead of throwing.
 * ExtractArchive, CreateArchive and both copy methods pass a caught exception to
 * ProcessHelper.LogError before returning false, while BuildLaunchCommand discards it without
 * logging. The methods share no state, so they can be called in any order. Missing output folders
 * are created before anything is written.
 */
using SharpCompress.Common;
using SharpCompress.Readers;
using SharpCompress.Writers;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SytaRel.Utils;

public static class ArchiveUtilities
{
    /// <summary>
    /// 解压文件
    /// </summary>
    /// <param name="unZipFile"></param>
    /// <param name="fullPath"></param>
    /// <returns></returns>
    public static bool ExtractArchive(string unZipFile, string fullPath)
    {

        // A missing source file returns false before any stream is opened, so nothing is logged
        // for that case.
        if (!File.Exists(unZipFile))
            return false;

        try
        {
            using (Stream stream = new FileStream(unZipFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                //文件名编码问题
                //https://github.com/adamhathcock/sharpcompress/wiki/FAQ#what-about-filename-encodings-inside-archives
                //zip文件亮了，要设置文件名编码
                var readerOptions = new ReaderOptions();
                readerOptions.ArchiveEncoding.Default = Encoding.UTF8;
                // ReaderFactory.Open picks the archive format from the stream contents.
                // ExtractFullPath keeps each entry's folder structure under fullPath, and
                // Overwrite replaces files that are already there.
                using (IReader reader = ReaderFactory.Open(stream, readerOptions))
                {
                    //提取文件到文件夹，若文件存在则替换

                    reader.WriteAllToDirectory(fullPath, new ExtractionOptions() { ExtractFullPath = true, Overwrite = true });
                }
            }
            // True only means the whole read finished without an exception. If extraction throws
            // partway, the files already written stay in place and false is returned.
            return true;
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
        return false;
    }

    /// <summary>
    /// Packs every file under SourceDic, including subfolders, into one archive at fullPath. The
    /// filter expression is compiled once, and the resulting delegate decides for each file path
    /// whether that file is included.
    /// </summary>
    public static bool CreateArchive(string SourceDic, string fullPath, CompressionType cmpType, ArchiveType arType, System.Linq.Expressions.Expression<Func<string, bool>> filter)
    {
        try
        {
            //获取文件所在目录
            string destinationDir = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(destinationDir))
            {
                // CreateDirectory also creates any missing parent folders. FileMode.Create below
                // truncates an existing archive at fullPath.
                Directory.CreateDirectory(destinationDir);
            }
            //创建压缩文件
            using (Stream stream = new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                WriterOptions writerOption = new WriterOptions(cmpType);//创建压缩格式
                // Leaving the stream open keeps the writer from closing the FileStream itself; the
                // outer using closes it only after the writer has been disposed and has finished
                // the archive.
                writerOption.LeaveStreamOpen = true;
                writerOption.ArchiveEncoding.Default = Encoding.UTF8;
                using (IWriter writer = WriterFactory.Open(stream, arType, writerOption))
                {
                    // The "*" pattern matches every file name, so only the compiled filter narrows
                    // the set.
                    writer.WriteAll(SourceDic, "*", filter.Compile(), SearchOption.AllDirectories);
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
        return false;
    }
    /// <summary>
    /// 生成并执行打包命令，没有错误输出时返回true
    /// </summary>
    /// <param name="fileXmlStr"></param>
    /// <param name="saveFile"></param>
    /// <param name="watermarkString"></param>
    /// <returns></returns>
    public static bool BuildLaunchCommand(string fileXmlStr, string saveFile, string watermarkString)
    {
        try
        {
            string dirName = Path.GetDirectoryName(saveFile);
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }
            // The command path is the entry assembly's folder joined with a name produced by
            // RuntimeGuard.dpy, so it depends on where the running executable lives.
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), RuntimeGuard.dpy(2051016246));
            string parameter;
            // A non-blank watermark adds one more argument between the XML string and the closing
            // piece. Without one, a different closing piece is appended straight after the XML
            // string.
            if (!String.IsNullOrWhiteSpace(watermarkString))
            {
                parameter = RuntimeGuard.dpy(2051016338) + path + RuntimeGuard.dpy(2051016478) + saveFile + RuntimeGuard.dpy(2051015912) + fileXmlStr + RuntimeGuard.dpy(2051015922) + watermarkString + RuntimeGuard.dpy(2051015873);
            }
            else
            {
                parameter = RuntimeGuard.dpy(2051016338) + path + RuntimeGuard.dpy(2051016478) + saveFile + RuntimeGuard.dpy(2051015912) + fileXmlStr + RuntimeGuard.dpy(2051015882);
            }
            string error;
            // Only the error text returned through the out parameter decides the result: null,
            // empty or whitespace-only text counts as success.
            FileSystemTools.ReadErrorOutput(parameter, out error);
            return string.IsNullOrWhiteSpace(error);
        }
        catch { }
        // Any exception, such as a null saveFile, ends here with false and no log entry.
        return false;
    }

    /// <summary>
    /// Mirrors the files under srcDirectory that match a pattern from RuntimeGuard.dpy into
    /// destDirectory, keeping the relative folder layout and overwriting existing files. Grouping
    /// by folder means each destination folder is checked and created once.
    /// </summary>
    public static bool CopyAllFiles(string srcDirectory, string destDirectory)
    {

        try
        {
            string[] files = Directory.GetFiles(srcDirectory, RuntimeGuard.dpy(2051032816), SearchOption.AllDirectories);
            // A source with no matching files returns false even though no error occurred.
            if (files == null || files.Length == 0)
                return false;
            foreach (var item in files.GroupBy(Path.GetDirectoryName))
            {
                // The target folder comes from text replacement; for example, "C:\src\a" with
                // source "C:\src" and destination "D:\out" becomes "D:\out\a".
                string directoryName = item.Key.Replace(srcDirectory, destDirectory);
                // 要复制的文件目录不存在则创建
                if (!Directory.Exists(directoryName)) Directory.CreateDirectory(directoryName);
                foreach (string file in item)
                {
                    // A failed copy of one file is swallowed and the loop goes on, so true can
                    // come back even when some files were not copied.
                    try
                    {
                        File.Copy(file, file.Replace(srcDirectory, destDirectory), true);
                    }
                    catch { }
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
            return false;
        }


    }
    /// <summary>
    /// Works like CopyAllFiles but keeps only files whose last write time is strictly later than
    /// modifyTime. For example, a file written exactly at modifyTime is skipped.
    /// </summary>
    public static bool CopyFilesModifiedSince(string srcDirectory, string destDirectory, DateTime modifyTime)
    {
        try
        {
            var files = Directory.GetFiles(srcDirectory, RuntimeGuard.dpy(2051032816), SearchOption.AllDirectories).Where(path => File.GetLastWriteTime(path) > modifyTime).ToList();
            // False here means no file was newer than modifyTime, not necessarily an error.
            if (files == null || files.Count == 0)
                return false;
            foreach (var item in files.GroupBy(Path.GetDirectoryName))
            {
                string directoryName = item.Key.Replace(srcDirectory, destDirectory);
                // 要复制的文件目录不存在则创建
                if (!Directory.Exists(directoryName)) Directory.CreateDirectory(directoryName);
                foreach (string file in item)
                {
                    try
                    {
                        File.Copy(file, file.Replace(srcDirectory, destDirectory), true);
                    }
                    catch { }
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
        return false;
    }
}
