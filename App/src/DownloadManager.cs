/*
 * Controls a media engine reached through the MediaPlayerClient singleton: the Post and Queue
 * methods wrap their arguments in small request objects whose methods are handed to the base
 * class's Post, and StartReadPump also starts a long-running task that pulls frames and raises the
 * listener fields. Listener fields are changed with compare-and-swap loops, and duration and frame
 * size live in long fields accessed through Interlocked, so other threads can add listeners and
 * read values while the loop and posted work run. Duration and frame size stay zero until a posted
 * open request has run.
 */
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

    /// <summary>
    /// Multicast delegates where null means no listener; ReadFrameLoop and OpenRequest.Execute read
    /// them directly, so a listener added meanwhile takes effect from the next read.
    /// </summary>
    private Action<byte[]> _frameListeners;
    private Action<bool> _openedListeners;
    private Action<ulong> _positionListeners;
    private Action _completedListeners;
    /// <summary>
    /// Kept as long, even the frame size, so Interlocked.Read and Exchange handle them as one unit
    /// on any platform; width and height are only set from int, so the casts back to int lose
    /// nothing.
    /// </summary>
    private long _duration;
    private long _frameWidth;
    private long _frameHeight;
    private static readonly object Locker = new object();

    #endregion

    #region Public Methods

    /// <summary>
    /// 绑定数据事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void AddFrameListener(Action<byte[]> step)
    {
        // Listeners are added without a lock: the combined delegate is published only if _frameListeners
        // still holds the value it was built from, otherwise the loop rebuilds it from the newer
        // value, so concurrent adds are never lost.
        Action<byte[]> @base = _frameListeners;
        Action<byte[]> current;
        do
        {
            current = @base;
            Action<byte[]> comparand = (Action<byte[]>)Delegate.Combine(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _frameListeners, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 解绑数据事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void RemoveFrameListener(Action<byte[]> step)
    {
        // Same loop as AddFrameListener but with Delegate.Remove, which drops the last matching
        // entry; removing a delegate not in the list leaves the value unchanged, and removing the
        // only one leaves null.
        Action<byte[]> @base = _frameListeners;
        Action<byte[]> current;
        do
        {
            current = @base;
            Action<byte[]> comparand = (Action<byte[]>)Delegate.Remove(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _frameListeners, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 绑定状态事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void AddOpenedListener(Action<bool> step)
    {
        Action<bool> @base = _openedListeners;
        Action<bool> current;
        do
        {
            current = @base;
            Action<bool> comparand = (Action<bool>)Delegate.Combine(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _openedListeners, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 解绑状态事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void RemoveOpenedListener(Action<bool> step)
    {
        Action<bool> @base = _openedListeners;
        Action<bool> current;
        do
        {
            current = @base;
            Action<bool> comparand = (Action<bool>)Delegate.Remove(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _openedListeners, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 绑定进度事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void AddPositionListener(Action<ulong> step)
    {
        Action<ulong> @base = _positionListeners;
        Action<ulong> current;
        do
        {
            current = @base;
            Action<ulong> comparand = (Action<ulong>)Delegate.Combine(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _positionListeners, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 解绑进度事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void RemovePositionListener(Action<ulong> step)
    {
        Action<ulong> @base = _positionListeners;
        Action<ulong> current;
        do
        {
            current = @base;
            Action<ulong> comparand = (Action<ulong>)Delegate.Remove(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _positionListeners, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 绑定结束事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void AddCompletedListener(Action step)
    {
        // Delegate.Combine with a null current value simply returns step, so the first add needs
        // no special case.
        Action @base = _completedListeners;
        Action current;
        do
        {
            current = @base;
            Action comparand = (Action)Delegate.Combine(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _completedListeners, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 解绑结束事件
    /// </summary>
    /// <param name="step">代理事件</param>
    public void RemoveCompletedListener(Action step)
    {
        Action @base = _completedListeners;
        Action current;
        do
        {
            current = @base;
            Action comparand = (Action)Delegate.Remove(current, step);
            @base = System.Threading.Interlocked.CompareExchange(ref _completedListeners, comparand, current);
        } while (@base != current);
    }
    /// <summary>
    /// 获取时长(毫秒)
    /// </summary>
    /// <returns>时长(毫秒)</returns>
    public long GetDuration()
    {
        // Milliseconds as set by the last open request, for example 90000 for a 90-second file; 0
        // before any open has run.
        return System.Threading.Interlocked.Read(ref _duration);
    }
    /// <summary>
    /// 设置时长(毫秒)
    /// </summary>
    /// <param name="duration">时长(毫秒)</param>
    private void SetDuration(long duration)
    {
        System.Threading.Interlocked.Exchange(ref _duration, duration);
    }
    /// <summary>
    /// 获取帧宽
    /// </summary>
    /// <returns>帧宽</returns>
    public int GetFrameWidth()
    {
        return (Int32)System.Threading.Interlocked.Read(ref _frameWidth);
    }
    /// <summary>
    /// 设置帧宽
    /// </summary>
    /// <param name="width">帧宽</param>
    private void SetFrameWidth(int width)
    {
        System.Threading.Interlocked.Exchange(ref _frameWidth, width);
    }
    /// <summary>
    /// 获取帧高
    /// </summary>
    /// <returns>帧高</returns>
    public int GetFrameHeight()
    {
        return (Int32)System.Threading.Interlocked.Read(ref _frameHeight);
    }
    /// <summary>
    /// 设置帧高
    /// </summary>
    /// <param name="height">帧高</param>
    private void SetFrameHeight(int height)
    {
        System.Threading.Interlocked.Exchange(ref _frameHeight, height);
    }
    /// <summary>
    /// 投递打开请求
    /// </summary>
    /// <param name="deviceId">设备标识</param>
    /// <param name="storageInfos">存储信息</param>
    /// <param name="sourcePath">源文件路径</param>
    /// <param name="mediaType">媒体类型</param>
    public void QueueOpen(string deviceId, List<StorageInfo> storageInfos, string sourcePath, MediaType mediaType)
    {
        // The request captures the arguments and its owner so that Execute, run later from the
        // posted queue, can call this instance's private setters and raise its opened listeners;
        // QueueOpen returns before the open happens.
        OpenRequest request = new OpenRequest();
        request.DeviceId = deviceId;
        request.Storages = storageInfos;
        request.SourcePath = sourcePath;
        request.MediaKind = mediaType;
        request.Owner = this;
        Post(new Action(request.Execute));
    }
    /// <summary>
    /// 启动读取循环
    /// </summary>
    public void StartReadPump()
    {
        // The start delegate is built once and kept in a static field; check and store are not
        // locked, so two first callers may each build one, and both target HandleStart on the same
        // shared Instance.
        Action step = CallbackCache.cachedStartHandler;
        if (step == null)
        {
            step = new Action(CallbackCache.Instance.HandleStart);
            CallbackCache.cachedStartHandler = step;
        }
        // Post only queues the Play command, so the read loop can begin before it is sent;
        // LongRunning asks for a dedicated thread because the loop blocks while the shared handle
        // stays non-zero.
        Post(step);
        Task.Factory.StartNew(new Action(RunReadFrameLoop), TaskCreationOptions.LongRunning);
    }
    /// <summary>
    /// 暂停/继续
    /// </summary>
    /// <param name="pause">true 暂停, false 继续</param>
    public void PostPause(bool pause)
    {
        // A new box per call keeps each value apart, so PostPause(true) then PostPause(false)
        // posts Pause then Play.
        PauseRequest box = new PauseRequest();
        box.Value = pause;
        Post(new Action(box.Apply));
    }
    /// <summary>
    /// 通知停止
    /// </summary>
    public void PostStop()
    {
        // Cached the same way as the start delegate in StartReadPump.
        Action step = CallbackCache.cachedStopHandler;
        if (step == null)
        {
            step = new Action(CallbackCache.Instance.HandleStop);
            CallbackCache.cachedStopHandler = step;
        }
        Post(step);
    }
    /// <summary>
    /// 设置音量
    /// </summary>
    /// <param name="volume">音量</param>
    public void PostVolume(uint volume)
    {
        VolumeRequest box = new VolumeRequest();
        box.Value = volume;
        Post(new Action(box.Apply));
    }
    /// <summary>
    /// 设置进度
    /// </summary>
    /// <param name="position">进度</param>
    /// <param name="callback">代理事件</param>
    public void PostSeek(ulong position, Action callback)
    {
        // The callback runs only after SendSeek returns, on whichever thread runs the posted work.
        SeekRequest box = new SeekRequest();
        box.Value = position;
        box.Callback = callback;
        Post(new Action(box.Apply));
    }
    #endregion

    #region Protected Methods

    /// <summary>
    /// 释放资源
    /// </summary>
    public override void Dispose()
    {
        // The base dispatcher is disposed before the MediaPlayerClient singleton, which every
        // GetInstance caller in the process shares.
        base.Dispose();
        MediaPlayerClient.GetInstance().Dispose();
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// 读取循环
    /// </summary>
    private void ReadFrameLoop()
    {
        try
        {
            // A last frame raises the completed listeners but does not end the loop; reading goes
            // on until the handle becomes IntPtr.Zero or an exception escapes the inner catch.
            while (MediaPlayerClient.GetInstance().GetSharedHandle() != IntPtr.Zero)
            {
                try
                {
                    ulong position;
                    bool last;
                    // A null frame skips the frame listeners, but the position is still reported
                    // on every successful read.
                    byte[] frame = MediaPlayerClient.GetInstance().ReadFrame(out position, out last);
                    if (null != frame)
                        _frameListeners?.Invoke(frame);
                    _positionListeners?.Invoke(position);
                    if (last)
                        _completedListeners?.Invoke();
                }
                catch (Exception e)
                {
                    // A failed read is logged and followed by a 100 ms pause, so a repeating
                    // failure retries about ten times a second instead of spinning; an exception
                    // from GetSharedHandle ends the loop without logging.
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
    private void RunReadFrameLoop()
    {
        ReadFrameLoop();
    }
    #endregion

    #region Nested Types

    [Serializable]
    private sealed partial class CallbackCache
    {
        /// <summary>
        /// Static, so the cached delegates are shared by every DownloadManager instance.
        /// </summary>
        public static Action cachedStartHandler;
        public static Action cachedStopHandler;
        public static readonly CallbackCache Instance = new CallbackCache();

        /// <summary>Starts playback in the media engine.</summary>
        internal void HandleStart()
        {
            MediaPlayerClient.GetInstance().SendControl(SytaRel.Models.PipeMsg.ControlCommand.Play);
        }

        internal void HandleStop()
        {
            MediaPlayerClient.GetInstance().SendControl(SytaRel.Models.PipeMsg.ControlCommand.Stop);
        }
    }

    private sealed partial class VolumeRequest
    {
        public uint Value;

        /// <summary>Sets the engine's volume.</summary>
        internal void Apply()
        {
            MediaPlayerClient.GetInstance().SetVolume(Value);
        }
    }

    private sealed partial class PauseRequest
    {
        public bool Value;

        /// <summary>True pauses, false plays on.</summary>
        internal void Apply()
        {
            MediaPlayerClient.GetInstance().SendControl(Value ? SytaRel.Models.PipeMsg.ControlCommand.Pause : SytaRel.Models.PipeMsg.ControlCommand.Play);
        }
    }

    private sealed partial class SeekRequest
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

    private sealed partial class OpenRequest
    {
        public string DeviceId;
        public List<StorageInfo> Storages;
        public string SourcePath;
        public MediaType MediaKind;
        public DownloadManager Owner;

        /// <summary>
        /// Opens the file in the media engine, keeps the length (ms) and the frame width and height
        /// it reports, then tells the status listeners whether it opened.
        /// </summary>
        internal void Execute()
        {
            // Duration and size are stored even when opened is false, so after a failed open they
            // hold whatever TryOpenMedia wrote to its out values; listeners hear the outcome only
            // after these setters have run.
            bool opened = MediaPlayerClient.GetInstance().TryOpenMedia(DeviceId, Storages, SourcePath, MediaKind, out ulong total, out int width, out int height);
            Owner.SetDuration((long)total);
            Owner.SetFrameWidth(width);
            Owner.SetFrameHeight(height);
            Owner._openedListeners?.Invoke(opened);
        }
    }
    #endregion
}
