/*
 * Builds the names and folders used for trace output and maps source file paths to output paths
 * inside that folder. Static state links the calls: the session tag and product name make up the
 * log name, SetBaseFolder joins the root with that log name into FullTraceLog, and
 * ResolveOutputPath places files under FullTraceLog. SetSessionTag must therefore run before
 * SetBaseFolder. Over-long paths are shortened and flagged, and names shortened by BuildValidPath
 * are kept in FailureList until WriteCacheFile writes them out and clears the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SytaRel.Helper;

public static partial class PathManager
{
    /// <summary>
    /// 获取最大长度
    /// </summary>
    private static readonly int MaxFileNameLength = 250;

    /// <summary>
    /// 路径最大长度
    /// </summary>
    private static readonly int MaxPathLength = 80;

    /// <summary>
    /// 时间戳目录名长度
    /// </summary>
    private static readonly int RootDriveLenth = 22;

    /// <summary>
    /// 子目录最大长度
    /// </summary>
    private static readonly int MaxSubFolderLength = 80;

    /// <summary>
    /// 文件名最大长度
    /// </summary>
    private static readonly int MaxNameLength = 80;

    /// <summary>
    /// 失败记录文件名
    /// </summary>
    private static readonly string FailureLogName = "RecordFaliure.log";

    /// <summary>
    /// 失败文件列表
    /// </summary>
    private static readonly Dictionary<string, string> FailureList = new Dictionary<string, string>();

    /// <summary>
    /// 其他文件名
    /// </summary>
    private static readonly string OtherFileName;

    /// <summary>
    /// 日期文件夹的名字
    /// </summary>
    private static string DateString = string.Empty;

    /// <summary>
    /// 当次日志路径
    /// </summary>
    private static string CurTraceLog = string.Empty;

    /// <summary>
    /// 根目录
    /// </summary>
    private static string RootPath = string.Empty;

    /// <summary>
    /// 当此日志完整目录
    /// </summary>
    private static string FullTraceLog = string.Empty;

    /// <summary>
    /// 是否存在破坏性修改
    /// </summary>
    private static bool DestructiveModification = false;

    /// <summary>
    /// 是否需要替换录制目录
    /// </summary>
    private static bool SubFodlerModification = false;

    /// <summary>
    /// 是否等待重置
    /// </summary>
    private static bool ResetPending = false;

    /// <summary>
    /// 是否锁定
    /// </summary>
    private static bool Locked = false;

    /// <summary>
    /// 初始化
    /// </summary>
    static PathManager()
    {
        // Any failure here is swallowed. OtherFileName then stays null and RootDriveLenth keeps
        // its initial 22.
        try
        {
            OtherFileName = GetProductName();
            // The length of "<product>_<yyyyMMdd>" is the product name's length plus 9. This
            // length is what IsPathTooLong adds to a path.
            RootDriveLenth = BuildStampedName().Length;
        }
        catch
        {
        }
    }

    /// <summary>
    /// The number of names shortened by BuildValidPath since the last ClearTruncatedPaths.
    /// </summary>
    public static int CacheCount()
    {
        return FailureList.Count;
    }

    /// <summary>
    /// 获取其他文件目录
    /// </summary>
    /// <returns></returns>
    public static string GetAppName()
    {
        return OtherFileName;
    }

    /// <summary>
    /// 获取日期文件夹的名字
    /// </summary>
    /// <returns></returns>
    public static string GetSessionTag()
    {
        if (!string.IsNullOrWhiteSpace(DateString))
        {
            return DateString;
        }
        else
        {
            // Today's date is cached on the first call. The tag then stays fixed, even past
            // midnight, until SetSessionTag or ResetSession changes it.
            return DateString = DateTime.Now.ToString("yyyyMMdd");
        }
    }

    /// <summary>
    /// 修改日期文件夹 默认为当前，也可以指定 20150510
    /// </summary>
    public static void SetSessionTag(string datetime)
    {
        DateString = datetime;
        // Setting an empty or whitespace tag makes GetSessionTag fall back to today's date. For
        // example, product "X" with tag "20150510" gives the log name "X_20150510".
        CurTraceLog = GetProductName() + "_" + GetSessionTag();
    }

    /// <summary>
    /// 获得日期目录的名字
    /// </summary>
    /// <returns>日期目录</returns>
    public static string GetLogName()
    {
        return CurTraceLog;
    }

    /// <summary>
    /// 获取跟目录
    /// </summary>
    /// <returns></returns>
    public static string GetBaseFolder()
    {
        return RootPath;
    }

    /// <summary>
    /// 更新跟目录
    /// </summary>
    public static void SetBaseFolder(string path)
    {
        // FullTraceLog is rebuilt from the current log name, so SetSessionTag must have run first.
        // Otherwise the log name is empty and FullTraceLog is just the root.
        RootPath = path;
        try
        {
            // Path.Combine can throw on characters it rejects. The catch retries with
            // PathHelper.Combine.
            string traceLogPathNew = Path.Combine(RootPath, GetLogName());
            FullTraceLog = traceLogPathNew;
        }
        catch
        {
            string traceLogPathNew = PathHelper.Combine(RootPath, GetLogName());
            FullTraceLog = traceLogPathNew;
        }
    }

    /// <summary>
    /// 获取完整追踪日志路径
    /// </summary>
    /// <returns></returns>
    public static string GetTargetFolder()
    {
        return FullTraceLog;
    }

    /// <summary>
    /// 设置完整追踪日志路径
    /// </summary>
    /// <param name="path"></param>
    public static void SetTargetFolder(string path)
    {
        // Sets the trace folder directly, bypassing the root plus log name built by SetBaseFolder.
        FullTraceLog = path;
    }

    /// <summary>
    /// 存在破坏性修改
    /// </summary>
    /// <returns></returns>
    public static bool IsFileNameTruncated()
    {
        return DestructiveModification;
    }

    /// <summary>
    /// 是否记录录制目录
    /// </summary>
    /// <returns></returns>
    public static bool IsPathTruncated()
    {
        return SubFodlerModification;
    }

    /// <summary>
    /// 是否等待重置
    /// </summary>
    /// <returns></returns>
    public static bool IsResetPending()
    {
        return ResetPending;
    }

    /// <summary>
    /// 设置是否等待重置
    /// </summary>
    /// <param name="value"></param>
    public static void SetResetPending(bool value)
    {
        ResetPending = value;
    }

    /// <summary>
    /// 是否锁定
    /// </summary>
    /// <returns></returns>
    public static bool IsLockedState()
    {
        return Locked;
    }

    /// <summary>
    /// 设置是否锁定
    /// </summary>
    /// <param name="value"></param>
    public static void SetLocked(bool value)
    {
        Locked = value;
    }

    /// <summary>
    /// 文件名是否过长
    /// </summary>
    /// <param name="condir">完整路径</param>
    /// <returns></returns>
    public static bool IsLongPath(string condir)
    {
        if (string.IsNullOrWhiteSpace(condir))
        {
            return false;
        }
        // Limit is 250 characters. Null, empty or whitespace input counts as not too long.
        return condir.Length > MaxFileNameLength;
    }

    /// <summary>
    /// 加上时间戳目录后是否超过路径最大长度
    /// </summary>
    /// <param name="condir"></param>
    /// <returns></returns>
    public static bool IsPathTooLong(string condir)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(condir))
            {
                return false;
            }
            // Example: a 60-character folder plus the 22-character stamped name gives 82, which is
            // over 80, so the result is true.
            return condir.Length + RootDriveLenth > MaxPathLength;
        }
        catch
        {
        }
        return true;
    }

    /// <summary>
    /// 是否超过预设目录长度 超过则多余字符稍后替换
    /// </summary>
    /// <param name="condir"></param>
    /// <returns></returns>
    public static bool IsNameTooLong(string condir)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(condir))
            {
                return false;
            }
            // True only when the text is longer than 80 characters.
            return condir.Length > MaxSubFolderLength;
        }
        catch
        {
        }
        return true;
    }

    /// <summary>
    /// 计算目录与文件名合并后的长度
    /// </summary>
    /// <param name="condir"></param>
    /// <param name="filePath"></param>
    /// <returns></returns>
    private static int GetLockFileCharLength(string condir, string filePath)
    {
        try
        {
            // Null or empty parts count as zero length.
            int condirLen = string.IsNullOrEmpty(condir) ? 0 : condir.Length;//完整路径
            int filePathLen = string.IsNullOrEmpty(filePath) ? 0 : filePath.Length;//文件名

            int len = 0;//附加长度

            // One separator is counted only when both parts are present and the folder doesn't
            // already end in a backslash. Example: "C:\a" (4) plus "b.txt" (5) gives 4 + 1 + 5 =
            // 10.
            if (condirLen > 0)
            {
                if (filePathLen > 0 && condir != null && !condir.EndsWith("\\"))
                {
                    len += 1;
                }
            }
            return (condirLen + len + filePathLen);
        }
        catch
        {
        }
        return 0;
    }

    /// <summary>
    /// 获得安全日志录制的路径
    /// </summary>
    /// <param name="condir"> 完整路径</param>
    /// <param name="filePath"> 文件名</param>
    /// <returns></returns>
    public static string BuildValidPath(string condir, string filePath)
    {
        if (string.IsNullOrEmpty(condir))
        {
            throw new ValidValueException("filePath");
        }
        if (string.IsNullOrEmpty(filePath))
        {
            throw new ValidValueException("filePath");
        }

        string fileNameNew = filePath;

        // 是否过程过大
        if (GetLockFileCharLength(condir, filePath) > MaxFileNameLength)
        {
            // The extension is kept and the rest of the name is cut. Example: a 200-character
            // folder and a ".log" name give 250 − 200 − 4 = 46 name characters, plus ".log".
            string extion = PathHelper.GetExtension(filePath);
            int newFileNameLen = MaxFileNameLength - condir.Length - extion.Length;
            fileNameNew = filePath.Substring(0, newFileNameLen) + extion;

            // Records original name to new name. The same original name seen again overwrites its
            // earlier entry.
            FailureList[filePath] = fileNameNew;
        }

        return PathHelper.GetValidFilePath(condir, fileNameNew, false);
    }

    /// <summary>
    /// 获取可访问的磁盘文件追踪日志
    /// </summary>
    /// <param name="boolean">是否保留原目录结构</param>
    /// <param name="filepath"></param>
    /// <returns></returns>
    public static string ResolveOutputPath(this string filepath, bool boolean)
    {
        // Blank input returns an empty string without touching the disk.
        if (string.IsNullOrWhiteSpace(filepath))
        {
            return string.Empty;
        }
        return GetTrueTraceFilePath(filepath, boolean);
    }

    /// <summary>
    /// 简单检测，防止非法访问LocalDisk 和 Hds 的缓存目录
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="condir"></param>
    /// <returns></returns>
    private static string GetTrueTraceFilePath(string filePath, bool condir)
    {
        try
        {
            // Both a file name and a directory part are required; if either is missing the result
            // is an empty string.
            filePath = PathHelper.RemoveSpacePath(filePath);
            string dir = PathHelper.GetDirectoryName(filePath);
            string fname = PathHelper.GetFileName(filePath);

            //不存在文件名字时不需要处理文件夹
            if (string.IsNullOrEmpty(fname))
            {
                return string.Empty;
            }

            //如果目录不存在
            if (string.IsNullOrEmpty(dir))
            {
                return string.Empty;
            }

            //如果目录末尾存在: 则追加\
            if (dir.EndsWith(":", StringComparison.OrdinalIgnoreCase))
            {
                // A bare drive such as "C:" gets a trailing backslash, so combining gives
                // "C:\name" and not a drive-relative path.
                dir += @"\";
            }

            //修正后的文件
            string dirnew = GetSafeDirectory(PathHelper.Combine(dir, fname), false);

            // The trace folder must already exist; ResolveOutputPath never creates it.
            if (!Directory.Exists(FullTraceLog))
            {
                return string.Empty;
            }

            // Directory segments that can't be created under the trace folder get a "_" suffix.
            dirnew = GetDirectory(dirnew);

            // When the flag is true, the source directory is mirrored under FullTraceLog. When it
            // is false, every file lands directly in FullTraceLog.
            string pathnew = condir ? PathHelper.Combine(FullTraceLog, dirnew) : FullTraceLog;

            //获取真正可用的路径
            pathnew = PathHelper.GetValidFilePath(pathnew, fname, false);

            string newdir = PathHelper.GetDirectoryName(pathnew);
            string newfilename = PathHelper.GetFileName(pathnew);
            // Splitting and recombining yields a single joined path for the length check below.
            pathnew = PathHelper.Combine(newdir, newfilename);
            //超过最大长度
            if (pathnew.Length > MaxFileNameLength)
            {
                // A subfolder part over 80 characters is flattened into one folder name. Example:
                // separators become '_', then the first 30 characters, "..." and the last 30
                // characters give 63 characters. IsPathTruncated is set.
                if (dirnew.Length > MaxSubFolderLength)
                {
                    SubFodlerModification = true;//标记路径有修改
                    dirnew = dirnew.Replace('/', '_');
                    dirnew = dirnew.Replace('\\', '_');
                    dirnew = dirnew.Substring(0, 30) + "..." + dirnew.Substring(dirnew.Length - 30, 30);
                }

                string filename = PathHelper.GetFileName(fname);

                // The check uses fname but cuts filename, which is taken from fname.
                // DestructiveModification is set for IsFileNameTruncated.
                if (fname.Length > MaxNameLength)
                {
                    DestructiveModification = true;
                    // SubString Start
                    int dotIndex = filename.LastIndexOf(".");
                    string input = string.Empty;
                    if (dotIndex >= 0)
                    {
                        // The extension is everything from the last dot. With no dot, the
                        // extension is empty.
                        input = filename.Substring(dotIndex, filename.Length - dotIndex);
                    }
                    if (input.Length < MaxNameLength)
                    {
                        // Example: a 100-character name ending ".mp4" keeps its first 76
                        // characters plus ".mp4", 80 in total.
                        filename = filename.Substring(0, MaxNameLength - input.Length) + input;
                    }
                    else
                    {
                        // An extension of 80 or more characters can't be kept, so the whole name
                        // is simply cut to 80.
                        filename = filename.Substring(0, MaxNameLength);
                    }
                    // SubString END
                }


                //设置安全文件路径
                pathnew = PathHelper.GetValidFilePath(condir ? PathHelper.Combine(FullTraceLog, dirnew) : FullTraceLog, filename, true);

                //检测子目录
                newdir = PathHelper.GetDirectoryName(pathnew);
                newfilename = PathHelper.GetFileName(pathnew);
                pathnew = Path.Combine(newdir, newfilename);

                //检测过后继续检测目录是否已经创建
                CreateUserSubFolderIfducation(newdir, dirnew);

                if (!Directory.Exists(newdir))
                {
                    Directory.CreateDirectory(newdir);
                }

                if (Directory.Exists(pathnew))
                {
                    // If a directory already has the chosen file's name, a "_yyyyMMddHHmmss"
                    // timestamp is appended so the file can still be written.
                    pathnew = string.Format("{0}_{1}", pathnew, DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
                return pathnew;
            }

            // The short path takes the same steps as the long one, but with the unshortened folder
            // and name.
            CreateUserSubFolderIfducation(newdir, dirnew);

            if (!Directory.Exists(newdir))
            {
                Directory.CreateDirectory(newdir);
            }

            if (Directory.Exists(pathnew))
            {
                pathnew = string.Format("{0}_{1}", pathnew, DateTime.Now.ToString("yyyyMMddHHmmss"));
            }
            return pathnew;
        }
        catch (Exception)
        {
            /*有异常直接返回空*/
        }
        // Any exception above ends here, so callers get an empty string for every failure and must
        // check for it.
        return string.Empty;
    }

    /// <summary>
    /// 检测创建子目录是否存在，不存在创建，存在则改名
    /// </summary>
    /// <param name="newFolder">需创建的完整目录</param>
    /// <param name="condir">新目录，用于累计上级各目录是否存在</param>
    private static void CreateUserSubFolderIfducation(string newFolder, string condir)
    {
        try
        {
            // Removing the relative part from the full folder leaves the base. Example:
            // "D:\T\C\Videos" minus "C\Videos" gives "D:\T\".
            string newpath = newFolder.Replace(condir, string.Empty);

            //检测每个目录是否存在 如果存在的话 判读是否为文件
            string[] newdirArray = condir.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder sb = new StringBuilder();
            // Each pass extends the relative prefix by one segment, such as "C", then "C\Videos",
            // and checks it under the base.
            foreach (var item in newdirArray)
            {
                sb.Append(item ?? string.Empty);
                string path = Path.Combine(newpath, sb.ToString());

                /*文件和目录相同*/
                if (File.Exists(path))
                {
                    // A file blocking a needed folder is renamed in place to
                    // "<segment>_<yyyyMMddHHmmss>".
                    string newdirLikFile = Path.Combine(Path.GetDirectoryName(path),
                        string.Format("{0}_{1}", item, DateTime.Now.ToString("yyyyMMddHHmmss")));

                    /*第二次文件重名*/
                    Directory.Move(path, newdirLikFile);
                }
                // The separator is appended after the check, so the next segment builds on the
                // full prefix.
                sb.Append('\\');
            }
        }
        catch (Exception)
        {
            /*Ignored*/
        }
    }

    /// <summary>
    /// 检测各级子目录能否在追踪目录下创建，不能创建的加上后缀
    /// </summary>
    /// <param name="condir"></param>
    /// <returns></returns>
    private static string GetDirectory(string condir)
    {
        List<string> filearray = new List<string>();
        bool exceptionModifation = false;
        // Only the platform separator is split on here. Each segment is probed on its own directly
        // under FullTraceLog, not under its parent segment.
        string[] dirArray = condir.Split(Path.DirectorySeparatorChar);
        foreach (string subdir in dirArray)
        {
            string key = PathHelper.Combine(FullTraceLog, subdir);
            if (Directory.Exists(key))
            {
                filearray.Add(subdir);
            }
            else
            {
                try
                {
                    // A name is tested by creating and deleting a directory with that name. The
                    // delete removes a probe the test just made.
                    Directory.CreateDirectory(key);
                    Directory.Delete(key, true);
                    filearray.Add(subdir);
                }
                catch (DirectoryNotFoundException)
                {
                    exceptionModifation = true;
                    // Names the file system rejects get a "_" suffix. Other errors keep the name
                    // as it is.
                    filearray.Add(subdir + "_");
                }
                catch (NotSupportedException)
                {
                    exceptionModifation = true;
                    filearray.Add(subdir + "_");
                }
                catch (Exception)
                {
                    /*Ignored*/
                    filearray.Add(subdir);
                }
            }
        }

        if (!exceptionModifation)
        {
            // When no segment changed, the original string is returned as is, without recombining.
            return condir;
        }
        return PathHelper.Combine(filearray.ToArray());
    }

    /// <summary>
    /// 把改名的文件记录写入目录
    /// </summary>
    /// <param name="appendFilePath"></param>
    public static void WriteCacheFile(string appendFilePath)
    {
        try
        {
            /*捕捉故障是否存在*/
            if (CacheCount() == 0)
            {
                // Nothing is written while no names have been shortened.
                return;
            }

            string separator = "------";
            string header = RuntimeGuard.dpy(2051067626) + separator + RuntimeGuard.dpy(2051067560);

            /*获得文件新路径 */
            string path = BuildValidPath(appendFilePath, FailureLogName);

            /*验证并格式*/
            var query = from currentDictionary in FailureList
                        select currentDictionary.Key + separator + currentDictionary.Value + Environment.NewLine;

            // Each line is "original------new" followed by a newline.
            string context = query.Aggregate(String.Empty, (i, j) => i + j);

            File.WriteAllText(path, header + context);

            // The list is cleared only after a successful write. If the write fails, the entries
            // stay for a later call.
            ClearTruncatedPaths();
        }
        catch
        {
            /*Ignored*/
        }
    }

    /// <summary>
    /// 清空错误列表
    /// </summary>
    public static void ClearTruncatedPaths()
    {
        FailureList.Clear();
    }

    /// <summary>
    /// 获取产品名称
    /// </summary>
    /// <returns></returns>
    public static string GetProductName()
    {
        // The default comes from RuntimeGuard. A trademark starting with "Flv" or "HLS", in any
        // case, replaces it with "220" or "221".
        string threadid = RuntimeGuard.dpy(2051067523);
        try
        {
            string trademark = App.AppInfo.Instance.Trademark;
            if (trademark.StartsWith("Flv", StringComparison.OrdinalIgnoreCase))
            {
                threadid = "220";
            }
            else if (trademark.StartsWith("HLS", StringComparison.OrdinalIgnoreCase))
            {
                threadid = "221";
            }
        }
        catch
        {
            /*Ignored*/
        }
        return threadid;
    }

    /// <summary>
    /// 获得程序目录
    /// </summary>
    /// <returns></returns>
    public static string BuildStampedName()
    {
        string threadid = GetProductName();
        // Unlike GetLogName, this always uses today's date and ignores any tag set through
        // SetSessionTag.
        string date = DateTime.Now.ToString("yyyyMMdd");
        return threadid + "_" + date;
    }

    /// <summary>
    /// 重置日志目录
    /// </summary>
    public static void ResetSession()
    {
        // Resets the tag to today and clears both truncation flags. FailureList, ResetPending,
        // Locked and FullTraceLog are left as they are, so SetBaseFolder must run again to use the
        // new tag.
        SetSessionTag(DateTime.Now.ToString("yyyyMMdd"));
        DestructiveModification = false;
        SubFodlerModification = false;
    }

    /// <summary>
    /// 获取安全的目录名
    /// </summary>
    /// <param name="value"></param>
    /// <param name="truncate"></param>
    /// <returns></returns>
    public static string GetSafeDirectory(this string value, bool truncate)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }
        // Colons are removed before taking the directory. Example: "C:\Videos\clip.mp4" becomes
        // "C\Videos", a relative folder that can be placed under the trace folder.
        string dir = value.Replace(":", string.Empty);
        dir = PathHelper.GetDirectoryName(dir);
        if (string.IsNullOrEmpty(dir))
        {
            return string.Empty;
        }
        // Leading backslashes are removed so the result stays relative when combined.
        dir = dir.TrimStart('\\');
        if (!truncate || dir.Length <= MaxSubFolderLength)
        {
            return dir;
        }
        string safe = dir.Replace('/', '_');
        safe = safe.Replace('\\', '_');
        // Runs only when truncate is true and the folder is over 80 characters. The result is the
        // first 30 characters, "...", and the last 30 characters, 63 in total.
        return safe.Substring(0, 30) + "..." + safe.Substring(safe.Length - 30, 30);
    }
}
