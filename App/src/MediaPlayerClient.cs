using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using System.Threading;
using SytaRel.Helper;
using SytaRel.Models.PipeMsg;
using MediaType = ValbeRia.Manages.MediaType;

/// <summary>
/// Singleton client for the preview helper; frames arrive through a shared memory view guarded by a
/// named event that this class opens once and closes in Dispose.
/// </summary>
public sealed class MediaPlayerClient : PipeClientBase2
{
  private volatile nint eventHandle = IntPtr.Zero;
  private static MediaPlayerClient instance;
  private static readonly object syncRoot = new();
  private MemoryMappedFile mappedFile;
  private MemoryMappedViewStream viewStream;
  private readonly byte[] header = new byte[24];

  public override string Name => PipeClientBase2.DecodeBase64((string) RuntimeGuard.DecryptString(2051079336));

  public override string InPipeName() => PipeClientBase2.DecodeBase64((string) RuntimeGuard.DecryptString(2051079305));

  public override string OutPipeName() => PipeClientBase2.DecodeBase64((string) RuntimeGuard.DecryptString(2051079274));

  private MediaPlayerClient()
  {
  }

  /// <summary>
  /// Double-checked lock: the outer null test skips locking once the instance exists, the inner
  /// test stops two racing callers from each creating one.
  /// </summary>
  public static MediaPlayerClient GetInstance()
  {
    if (MediaPlayerClient.instance == null)
    {
      object obj = MediaPlayerClient.syncRoot;
      bool lockTaken = false;
      try
      {
        Monitor.Enter(obj, ref lockTaken);
        if (MediaPlayerClient.instance == null)
          MediaPlayerClient.instance = new MediaPlayerClient();
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(obj);
      }
    }
    return MediaPlayerClient.instance;
  }

  public nint GetSharedHandle() => eventHandle;

  /// <summary>
  /// Returns true only when the helper reports code 0 and a nonzero total timestamp; a zero width
  /// or height also gives false, though the out values keep what was reported.
  /// </summary>
  public bool TryOpenMedia(
    string Uuid,
    List<SytaRel.Models.StorageInfo> Storage,
    string File_fullpath,
    MediaType Type,
    out ulong Total_timestamp,
    out int VideoWidth,
    out int VideoHeight)
  {
    bool opened;
    Total_timestamp = 0UL;
    VideoWidth = 0;
    VideoHeight = 0;
    try
    {
      if (!Connect())
        return false;
      // The requested 960x540 is sent as the preview size; the reply's width and height are the
      // ones returned to the caller.
      string Request = SerializableHelper.JsonSerializeCaseName(new AVFlle()
      {
        Cmd = 0,
        File_fullpath = File_fullpath,
        Client_id = 1,
        Device_id = Uuid,
        Storage = Storage,
        Width = 960,
        Height = 540,
        Type = (byte) Type
      });
      SendRequest(Request, out string reply);
      PipeMsg<MediaInfo> pipeMsg = reply == null ? null : SerializableHelper.JsonDerialize<PipeMsg<MediaInfo>>(reply);
      bool succeeded = pipeMsg != null && pipeMsg.Code == 0;
      if (succeeded && pipeMsg.Data != null && pipeMsg.Data.Total_timestamp > 0UL)
      {
        Total_timestamp = pipeMsg.Data.Total_timestamp;
        VideoWidth = pipeMsg.Data.Video_width;
        VideoHeight = pipeMsg.Data.Video_height;
        if (VideoWidth <= 0 || VideoHeight <= 0)
          return false;
        // Shared memory and the event are opened only on the first successful open, so later files
        // reuse them until Dispose clears the handle.
        if (eventHandle == IntPtr.Zero)
        {
          mappedFile = MemoryMappedFile.OpenExisting((string) RuntimeGuard.DecryptString(2051079255), MemoryMappedFileRights.ReadWrite);
          // The view covers a 24-byte header plus frame data; ReadFrame never reads past this
          // view.
          viewStream = mappedFile.CreateViewStream(0L, 3686424L, MemoryMappedFileAccess.ReadWrite);
          eventHandle = NativeMethods2.OpenEvent(2031619U, 0, (string) RuntimeGuard.DecryptString(2051079222));
        }
      }
      // Any exception in connecting, parsing or opening the shared objects makes the method return
      // false.
      opened = succeeded && Total_timestamp != 0UL;
    }
    catch
    {
      return false;
    }
    return opened;
  }

  /// <summary>
  /// Control, seek and volume commands ignore the reply and swallow errors, so a dead helper never
  /// throws into the UI.
  /// </summary>
  public void SendControl(ControlCommand c)
  {
    try
    {
      string Request = SerializableHelper.JsonSerializeCaseName(new AVControl()
      {
        Cmd = (sbyte) c
      });
      SendRequest(Request, out string _);
    }
    catch
    {
    }
  }

  public void SendSeek(ulong timestamp)
  {
    try
    {
      string Request = SerializableHelper.JsonSerializeCaseName(new AVProgress()
      {
        Cmd = 4,
        Timestamp = timestamp
      });
      SendRequest(Request, out string _);
    }
    catch
    {
    }
  }

  public void SetVolume(uint volume)
  {
    try
    {
      string Request = SerializableHelper.JsonSerializeCaseName(new AVVolume()
      {
        Cmd = 7,
        Volume = volume
      });
      SendRequest(Request, out string _);
    }
    catch
    {
    }
  }

  /// <summary>
  /// Response stays null when the helper process is gone, the pipe is down or an error occurs; in
  /// each case the client is disposed.
  /// </summary>
  private void SendRequest(string Request, out string Response)
  {
    Response = null;
    lock (requestLock)
    {
      if (!IsProcessActive())
      {
        Dispose();
      }
      else
      {
        try
        {
          if (!ConnectPipes())
          {
            Dispose();
          }
          else
          {
            // The JSON is UTF-8 encoded, turned into Base64 text, and that text is sent as UTF-8
            // bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(Request)));
            inPipe.Write(bytes, 0, bytes.Length);
            inPipe.Flush();
            inPipe.WaitForPipeDrain();
            byte[] buffer = new byte[1024];
            // Only one read of up to 1024 bytes is taken, so a longer reply arrives truncated.
            int count = outPipe.Read(buffer, 0, buffer.Length);
            Response = Encoding.UTF8.GetString(buffer, 0, count);
          }
        }
        catch (Exception ex)
        {
          ProcessHelper.LogError(ex, (string) RuntimeGuard.DecryptString(2051079199));
          Dispose();
        }
      }
    }
  }

  /// <summary>
  /// Waits with no timeout for the helper to signal a frame, then always sets the event in finally
  /// so the helper may write the next one.
  /// </summary>
  [SecurityCritical]
  [SuppressUnmanagedCodeSecurity]
  [HandleProcessCorruptedStateExceptions]
  public byte[] ReadFrame(out ulong timestamp, out bool isError)
  {
    isError = false;
    timestamp = 0UL;
    if (mappedFile == null || eventHandle == IntPtr.Zero)
      return null;
    try
    {
      // The fields are checked again after the wait because Dispose may run on another thread
      // while this one is blocked.
      if (NativeMethods2.WaitForSingleObject(eventHandle, uint.MaxValue) != 0U || mappedFile == null || eventHandle == IntPtr.Zero)
        return null;
      viewStream.Seek(0L, SeekOrigin.Begin);
      // Header layout: byte 0 nonzero means error, bytes 8-15 are the frame timestamp, bytes 16-23 the
      // payload length.
      viewStream.Read(header, 0, header.Length);
      timestamp = BitConverter.ToUInt64(header, 8);
      if (header[0] != 0)
      {
        isError = true;
        return null;
      }
      int length = (int) BitConverter.ToUInt64(header, 16);
      if (length <= 0)
        return null;
      byte[] frame = new byte[length];
      int read;
      // Reads in a loop because Read may return fewer bytes than asked.
      for (int index = 0; index < length; index += read)
      {
        if (viewStream == null)
          return null;
        read = viewStream.Read(frame, index, length - index);
      }
      return frame;
    }
    catch (Exception)
    {
      return null;
    }
    finally
    {
      try
      {
        if (mappedFile != null && eventHandle != IntPtr.Zero)
          NativeMethods2.SetEvent(eventHandle);
      }
      catch
      {
      }
    }
  }

  /// <summary>
  /// Closes the pipes first, then the view and the mapping, then resets and closes the event; every
  /// field is cleared even if a step throws.
  /// </summary>
  [SecurityCritical]
  [SuppressUnmanagedCodeSecurity]
  [HandleProcessCorruptedStateExceptions]
  public override void Dispose()
  {
    base.Dispose();
    try
    {
      viewStream?.Dispose();
      mappedFile?.Dispose();
      mappedFile = null;
      viewStream = null;
    }
    catch
    {
    }
    try
    {
      if (eventHandle != IntPtr.Zero)
      {
        NativeMethods2.ResetEvent(eventHandle);
        NativeMethods2.CloseHandle(eventHandle);
      }
      eventHandle = IntPtr.Zero;
    }
    catch
    {
    }
    mappedFile = null;
    viewStream = null;
    eventHandle = IntPtr.Zero;
  }
}
