using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValbeRia.Manages;
using SytaRel.Models;

/// <summary>
/// 下载管理类
/// </summary>
public sealed partial class DownloadManager : StaDispatcher
{
    #region Private Fields

    private Action<byte[]> _step1;
    private Action<bool> _step2;
    private Action<ulong> _step3;
    private Action _step4;
    private long _totalBytes;
    private long _failureCount;
    private long _retryCount;
    private static readonly object Locker = new object();

    #endregion

    #region Public Methods

    /// <summary>
    /// 绑定数据事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void AddCompletedListener(Action<byte[]> step)
    {
        // Listeners are added without a lock: the combined delegate is published only if _step1
        // still holds the value it was built from, otherwise the loop rebuilds it from the newer
        // value, so concurrent adds are never lost.
        Action<byte[]> @base = _step1;
        Action<byte[]> current;
        do
        {
            current = @base;
            // Delegate.Combine with a null current yields step itself, so the first listener needs
            // no special case.
            Action<byte[]> comparand = (Action<byte[]>)Delegate.Combine(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _step1, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 解绑数据事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void RemoveCompletedListener(Action<byte[]> step)
    {
        Action<byte[]> @base = _step1;
        Action<byte[]> current;
        do
        {
            current = @base;
            // Delegate.Remove drops the last matching occurrence only; removing a listener that
            // was never added leaves the list unchanged, and removing the last one leaves the
            // field null.
            Action<byte[]> comparand = (Action<byte[]>)Delegate.Remove(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _step1, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 绑定状态事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void AddCompletedListener(Action<bool> step)
    {
        // Same compare-and-swap loop as the byte[] listeners, applied to the status field.
        Action<bool> @base = _step2;
        Action<bool> current;
        do
        {
            current = @base;
            Action<bool> comparand = (Action<bool>)Delegate.Combine(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _step2, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 解绑状态事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void RemoveCompletedListener(Action<bool> step)
    {
        Action<bool> @base = _step2;
        Action<bool> current;
        do
        {
            current = @base;
            Action<bool> comparand = (Action<bool>)Delegate.Remove(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _step2, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 绑定进度事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void AddCompletedListener(Action<ulong> step)
    {
        // Same compare-and-swap loop, applied to the progress field.
        Action<ulong> @base = _step3;
        Action<ulong> current;
        do
        {
            current = @base;
            Action<ulong> comparand = (Action<ulong>)Delegate.Combine(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _step3, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 解绑进度事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void RemoveCompletedListener(Action<ulong> step)
    {
        Action<ulong> @base = _step3;
        Action<ulong> current;
        do
        {
            current = @base;
            Action<ulong> comparand = (Action<ulong>)Delegate.Remove(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _step3, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 绑定结束事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void AddCompletedListener(Action step)
    {
        // Same compare-and-swap loop, applied to the end field.
        Action @base = _step4;
        Action current;
        do
        {
            current = @base;
            Action comparand = (Action)Delegate.Combine(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _step4, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 解绑结束事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void RemoveCompletedListener(Action step)
    {
        Action @base = _step4;
        Action current;
        do
        {
            current = @base;
            Action comparand = (Action)Delegate.Remove(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _step4, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 获取总字节数
    /// </summary>
    /// <returns>总字节数</returns>
    public long GetTotalBytes()
    {
        // Interlocked.Read keeps the 64-bit read whole, even on a 32-bit process where a plain
        // long read can tear.
        return System.Threading.Interlocked.Read(ref _totalBytes);
    }
    /// <summary>
    /// 设置总字节数
    /// </summary>
    /// <param name="totalBytes">总字节数</param>
    private void SetTotalBytes(long totalBytes)
    {
        System.Threading.Interlocked.Exchange(ref _totalBytes, totalBytes);
    }
    /// <summary>
    /// 获取失败次数
    /// </summary>
    /// <returns>失败次数</returns>
    public int GetFailureCount()
    {
        // The counter is stored as a long so Interlocked can act on it; values beyond int range
        // are truncated by this cast.
        return (Int32)System.Threading.Interlocked.Read(ref _failureCount);
    }
    /// <summary>
    /// 设置失败次数
    /// </summary>
    /// <param name="count">失败次数</param>
    private void SetFailureCount(int count)
    {
        System.Threading.Interlocked.Exchange(ref _failureCount, count);
    }
    /// <summary>
    /// 获取重试次数
    /// </summary>
    /// <returns>重试次数</returns>
    public int GetRetryCount()
    {
        return (Int32)System.Threading.Interlocked.Read(ref _retryCount);
    }
    /// <summary>
    /// 设置重试次数
    /// </summary>
    /// <param name="count">重试次数</param>
    private void SetRetryCount(int count)
    {
        System.Threading.Interlocked.Exchange(ref _retryCount, count);
    }
    /// <summary>
    /// 投递下载请求
    /// </summary>
    /// <param name="path">根目录</param>
    /// <param name="storageInfos">存储信息</param>
    /// <param name="url">url</param>
    /// <param name="mediaType">媒体类型</param>
    public void QueueDownload(string path, List<StorageInfo> storageInfos, string url, MediaType mediaType)
    {
        // All inputs are captured in one object so the posted action carries them to the
        // dispatcher thread.
        DownloadRequest request = new DownloadRequest();
        request.Location = path;
        request.Storages = storageInfos;
        request.Token = url;
        request.MediaKind = mediaType;
        request.Owner = this;
        Post(new Action(request.Execute));
    }
    /// <summary>
    /// 启动读取循环
    /// </summary>
    public void StartReadPump()
    {
        // The start delegate is built once and reused, so repeated calls do not allocate; a race
        // can only build it twice, which is harmless.
        Action step = CallbackCache.cachedStartHandler;
        if (step == null)
        {
            step = new Action(CallbackCache.Instance.HandleStart);
            CallbackCache.cachedStartHandler = step;
        }
        // The start action is queued before the read loop begins, so it reaches the dispatcher
        // ahead of anything the loop triggers through Post.
        Post(step);
        // LongRunning gives the blocking read loop its own thread rather than holding a pool
        // thread.
        Task.Factory.StartNew(new Action(SerializeAndCallbackImpl), TaskCreationOptions.LongRunning);
    }
    /// <summary>
    /// 设置状态
    /// </summary>
    /// <param name="bline">状态</param>
    public void PostFlag(bool bline)
    {
        // The flag is boxed so the posted action carries its value to the dispatcher thread.
        BoolBox box = new BoolBox();
        box.Value = bline;
        Post(new Action(box.Apply));
    }
    /// <summary>
    /// 通知结束
    /// </summary>
    public void PostCompleted()
    {
        Action step = CallbackCache.cachedCompletedHandler;
        if (step == null)
        {
            step = new Action(CallbackCache.Instance.HandleCompleted);
            CallbackCache.cachedCompletedHandler = step;
        }
        Post(step);
    }
    /// <summary>
    /// 设置计数
    /// </summary>
    /// <param name="bytesRecvd">计数</param>
    public void PostCount(uint bytesRecvd)
    {
        // The count is boxed for the same reason as the flag.
        UintBox box = new UintBox();
        box.Value = bytesRecvd;
        Post(new Action(box.Apply));
    }
    /// <summary>
    /// 设置进度
    /// </summary>
    /// <param name="value">进度</param>
    /// <param name="step">代理事件</param>
    public void PostProgress(ulong value, Action step)
    {
        ProgressBox box = new ProgressBox();
        box.Value = value;
        box.Callback = step;
        Post(new Action(box.Apply));
    }
    #endregion

    #region Protected Methods

    /// <summary>
    /// 释放资源
    /// </summary>
    public override void Dispose()
    {
        // The dispatcher is shut down first, then the shared client that the read loop polls.
        base.Dispose();
        MediaPlayerClient.GetInstance().Dispose();
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// 读取循环
    /// </summary>
    private void PopoutQueueCfg()
    {
        try
        {
            byte[] value = null;
            // The loop runs until the shared handle becomes zero, so it ends only once the client
            // releases that handle.
            while (MediaPlayerClient.GetInstance().GetSharedHandle() != IntPtr.Zero)
            {
                try
                {
                    ulong position;
                    bool last;
                    // position is reported on every pass even when frame is null; last fires the
                    // end listeners after the data and progress listeners for that frame.
                    byte[] frame = MediaPlayerClient.GetInstance().ReadFrame(out position, out last);
                    value = frame;
                    if (null != value)
                        _step1?.Invoke(value);
                    _step3?.Invoke(position);
                    if (last)
                        _step4?.Invoke();
                }
                catch (Exception e)
                {
                    ProcessHelper.LogError(e);
                    System.Threading.Thread.Sleep(100);
                }
            }
        }
        catch (Exception e)
        {
        }
    }
    /// <summary>
    /// 读取循环入口
    /// </summary>
    private void SerializeAndCallbackImpl()
    {
        PopoutQueueCfg();
    }
    #endregion

    #region Nested Types

    [Serializable]
    private sealed partial class CallbackCache
    {
        /// <summary>
        /// Shared by all instances: both handlers bind the single Instance, so every manager posts
        /// the same cached actions.
        /// </summary>
        public static Action cachedStartHandler;
        public static Action cachedCompletedHandler;
        public static readonly CallbackCache Instance = new CallbackCache();

        /// <summary>Starts playback in the media engine.</summary>
        internal void HandleStart()
        {
            MediaPlayerClient.GetInstance().SendControl(SytaRel.Models.PipeMsg.ControlCommand.Play);
        }

        internal void HandleCompleted()
        {
            MediaPlayerClient.GetInstance().SendControl(SytaRel.Models.PipeMsg.ControlCommand.Stop);
        }
    }

    private sealed partial class UintBox
    {
        public uint Value;

        /// <summary>Sets the engine's volume.</summary>
        internal void Apply()
        {
            MediaPlayerClient.GetInstance().SetVolume(Value);
        }
    }

    private sealed partial class BoolBox
    {
        public bool Value;

        /// <summary>True pauses, false plays on.</summary>
        internal void Apply()
        {
            MediaPlayerClient.GetInstance().SendControl(Value ? SytaRel.Models.PipeMsg.ControlCommand.Pause : SytaRel.Models.PipeMsg.ControlCommand.Play);
        }
    }

    private sealed partial class ProgressBox
    {
        public ulong Value;
        public Action Callback;

        /// <summary>Seeks the engine, then tells the caller.</summary>
        internal void Apply()
        {
            MediaPlayerClient.GetInstance().SendSeek(Value);
            Callback?.Invoke();
        }
    }

    private sealed partial class DownloadRequest
    {
        public string Location;
        public List<StorageInfo> Storages;
        public string Token;
        public MediaType MediaKind;
        public DownloadManager Owner;

        /// <summary>
        /// Opens the file in the media engine, keeps the length (ms) and the frame width and height
        /// it reports, then tells the status listeners whether it opened.
        /// </summary>
        internal void Execute()
        {
            bool opened = MediaPlayerClient.GetInstance().TryOpenMedia(Location, Storages, Token, MediaKind, out ulong total, out int width, out int height);
            Owner.SetTotalBytes((long)total);
            Owner.SetFailureCount(width);
            Owner.SetRetryCount(height);
            Owner._step2?.Invoke(opened);
        }
    }
    #endregion
}
