using System;
using System.IO;
using System.Threading.Tasks;
using ValbeRia.Manages;
using SytaRel.Helper;
using SytaRel.Models;

public sealed class MediaTypeHandler : PipeClientBase2
{
    #region MediaTypeHandler.此区创建[单实例创建区域]尽量减少耦合
    /// <summary>
    /// 懒单体
    /// </summary>
    private static MediaTypeHandler _instance;
    /// <summary>
    /// 线程锁
    /// </summary>
    private static readonly object Lock = new object();

    /// <summary>
    /// 引擎名称
    /// </summary>
    /// <returns></returns>
    public override string Name
    {
        get { return DecodeBase64("ValbeRiaEngine"); }
    }

    /// <summary>
    /// 输入管道名
    /// </summary>
    /// <returns></returns>
    public override string InPipeName()
    {
        return DecodeBase64(RuntimeGuard.dpy(2051079944)) ?? string.Empty;
    }

    /// <summary>
    /// 输出管道名
    /// </summary>
    /// <returns></returns>
    public override string OutPipeName()
    {
        return DecodeBase64("FParameter") ?? string.Empty;
    }

    /// <summary>
    /// 获得引擎单体
    /// </summary>
    /// <returns></returns>
    public static MediaTypeHandler GetInstance()
    {
        // Double-checked locking: the second test inside the lock stops two threads that both saw
        // null from each creating an instance.
        if (_instance != null) return _instance;
        lock (Lock)
        {
            if (_instance != null) return _instance;
            _instance = new MediaTypeHandler();
        }
        return _instance;
    }

    #endregion

    /// <summary>
    /// 处理磁盘文件
    /// </summary>
    /// <param name="id"></param>
    /// <param name="disk"></param>
    /// <param name="newpath"></param>
    /// <param name="info"></param>
    /// <param name="type"></param>
    /// <returns>-1表示参数无效，-99表示超时</returns>
    public int ProcessDiskFile(string id, DiskFile disk, string newpath, SourceInfo info, MediaType type)
    {
        if (string.IsNullOrWhiteSpace(id) ||
            disk.Storage == null)
        {
            return -1;
        }

        // Audio is accepted only as .mp3. Every other type skips this check.
        if (type == MediaType.Audio && !disk.Extension.Equals(".mp3", StringComparison.OrdinalIgnoreCase))
        {
            return -1;
        }

        Task<int> runner = Task.Factory.StartNew(() =>
        {
            try
            {
                // Only code 255 can pass through. It does so when the source is gone and the new
                // file exists, and becomes -5 when both are missing. Every other result becomes
                // -2.
                int code = RequestFrame(newpath, disk);
                if (code == 255)
                {
                    if (!File.Exists(disk.AbsolutePath))
                    {
                        if (File.Exists(newpath))
                        {
                            return code;
                        }
                        else
                        {
                            return -5; //文件找不到
                        }
                    }
                }
                return -2; //未知错误
            }
            catch (Exception)
            {
                return -2;
            }
        }, TaskCreationOptions.PreferFairness);

        // The wait is measured in seconds from the image preview timeout setting. If the worker is
        // still running, it is not stopped; the connection is disposed and -99 is returned. The
        // singleton keeps pointing at this disposed instance.
        if (runner.Wait(TimeSpan.FromSeconds(ConfigManager.GetInstance().GetImagePreviewTimeout())))
        {
            return runner.Result;
        }

        /*超时*/
        Dispose();
        return -99;
    }

    /// <summary>
    /// This works like ProcessDiskFile, but sourcePath is the source path to check, and SourceInfo
    /// is passed to RequestFrame. There is no null or empty check on sourcePath.
    /// </summary>
    public int ProcessPath(string sourcePath, string fileLocation, string newpath, SourceInfo info, MediaType type)
    {
        if (type == MediaType.Audio)
        {
            if (!PathHelper.GetExtension(fileLocation).Equals(".mp3", StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }
        }

        Task<int> runner = Task.Factory.StartNew(() =>
        {
            try
            {
                int code = RequestFrame(newpath, info);
                if (code == 255)
                {
                    // A source path that still exists makes the result -2 even when the code is
                    // 255.
                    if (!File.Exists(sourcePath))
                    {
                        if (File.Exists(newpath))
                        {
                            return code;
                        }
                        else
                        {
                            return -5;//文件找不到
                        }
                    }
                }
                return -2; //未知错误
            }
            catch (Exception)
            {
                /*Ignored*/
            }
            return -2;
        }, TaskCreationOptions.PreferFairness);

        if (runner.Wait(TimeSpan.FromSeconds(ConfigManager.GetInstance().GetImagePreviewTimeout())))
        {
            return runner.Result;
        }
        // 超时
        Dispose();
        return -99;
    }

    /// <summary>
    /// Asks the engine to write a frame (video) or cover (audio) of the found file, read from the
    /// device through its storage runs, to newpath. Returns the engine's code; 255 means written.
    /// </summary>
    private int RequestFrame(string newpath, DiskFile disk)
    {
        return SendFrameRequest(new FrameRequest { File_fullpath = disk.AbsolutePath, Storage = disk.Storage, Out_path = newpath });
    }

    private int RequestFrame(string newpath, SourceInfo info)
    {
        return SendFrameRequest(new FrameRequest { Out_path = newpath, Source = info });
    }

    /// <summary>No reply (engine not started, pipe down) counts as code -2.</summary>
    private int SendFrameRequest(FrameRequest request)
    {
        var reply = SendRequest<SytaRel.Models.PipeMsg.PipeMsg<object>>(SerializableHelper.JsonSerializeCaseName(request));
        return reply?.Code ?? -2;
    }

    private sealed class FrameRequest
    {
        public int Cmd { get; set; }
        public string File_fullpath { get; set; }
        public System.Collections.Generic.List<StorageInfo> Storage { get; set; }
        public string Out_path { get; set; }
        public SourceInfo Source { get; set; }
    }
}

/// <summary>
/// What the media engine's frame request reads: a video's picture, or an audio file's own tags.
/// </summary>
public enum SourceInfo
{
    OriginalCode,
    ScanPartitions
}
