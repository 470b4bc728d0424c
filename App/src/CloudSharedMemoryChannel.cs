/*
 * Talks to a separate engine as one process-wide instance, using a pair of named pipes plus a
 * shared memory view whose names end in NativeMethods2.InstanceId. Each request first writes its
 * payload into the view. Then a pipe message that carries only the command number tells the engine
 * to read it, and for a preview the reply comes back in the same view. The connection is opened
 * lazily on each send and torn down by Dispose.
 */
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System;
using System.IO;
using SytaRel.Helper;
using SytaRel.Models.PipeMsg;

public sealed class CloudSharedMemoryChannel : PipeClientBase2
{
  private int cloudType;
  private MemoryMappedFile mappedFile;
  private MemoryMappedViewStream viewStream;
  private static CloudSharedMemoryChannel instance;
  private static readonly object instanceLock = new object();

  public override string Name
  {
    get
    {
      return PipeClientBase2.DecodeBase64(RuntimeGuard.dpy(2051079632));
    }
  }

  [SpecialName]
  public override string InPipeName()
  {
    return PipeClientBase2.DecodeBase64(RuntimeGuard.dpy(2051079613)) + RuntimeGuard.dpy(2051021783) + NativeMethods2.InstanceId;
  }

  [SpecialName]
  public override string OutPipeName()
  {
    return PipeClientBase2.DecodeBase64(RuntimeGuard.dpy(2051079522)) + RuntimeGuard.dpy(2051021783) + NativeMethods2.InstanceId;
  }

  [SpecialName]
  public override string ProcessArguments()
  {
    return NativeMethods2.InstanceId ?? string.Empty;
  }

  [SpecialName]
  public override uint GetBufferSize()
  {
    return 1048576;
  }

  public int CloudType
  {
    get
    {
      return this.cloudType;
    }
    set
    {
      this.cloudType = value;
    }
  }

  /// <summary>
  /// The outer null check skips the lock once the instance exists. The inner check keeps two
  /// threads that both saw null from creating two instances.
  /// </summary>
  public static CloudSharedMemoryChannel GetInstance()
  {
    if (CloudSharedMemoryChannel.instance == null)
    {
      object instanceLock = CloudSharedMemoryChannel.instanceLock;
      bool lockTaken = false;
      try
      {
        Monitor.Enter(instanceLock, ref lockTaken);
        if (CloudSharedMemoryChannel.instance == null)
          CloudSharedMemoryChannel.instance = new CloudSharedMemoryChannel();
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(instanceLock);
      }
    }
    return CloudSharedMemoryChannel.instance;
  }

  /// <summary>
  /// Fills in only what is still missing, so repeated sends reuse open pipes and the mapping. If
  /// either pipe fails to connect within GetTimeout, everything is disposed and false is returned,
  /// so the next call starts over.
  /// </summary>
  private bool EnsureConnected()
  {
    if (!Connect())
      return false;
    if (inPipe == null)
    {
      inPipe = new NamedPipeClientStream(RuntimeGuard.dpy(2051038082), InPipeName(), PipeDirection.InOut);
      outPipe = new NamedPipeClientStream(RuntimeGuard.dpy(2051038082), OutPipeName(), PipeDirection.InOut);
      if (!WaitForConnection(inPipe, GetTimeout()) || !WaitForConnection(outPipe, GetTimeout()))
      {
        Dispose();
        return false;
      }
    }
    if (mappedFile == null)
    {
      // OpenExisting needs the engine to have created the mapping already; otherwise it throws,
      // and SendFrame logs the error and returns -99. The view spans 33554432 bytes (32 MiB),
      // which must hold the 8 header bytes plus the payload.
      this.mappedFile = MemoryMappedFile.OpenExisting(RuntimeGuard.dpy(2051079507) + NativeMethods2.InstanceId, MemoryMappedFileRights.ReadWrite);
      this.viewStream = this.mappedFile.CreateViewStream(0L, 33554432L, MemoryMappedFileAccess.ReadWrite);
      if (this.mappedFile == null || this.viewStream == null)
        return false;
    }
    return true;
  }

  /// <summary>
  /// A found item's preview: the request (DataParser.CloudFileToProtoBuf) goes into the view,
  /// the engine writes the content back in the same frame; the engine's code, -99 without one.
  /// </summary>
  public int GetFilePreview(byte[] request, out byte[] content)
  {
    content = null;
    int code = SendFrame(1, request);
    if (code == 0)
    {
      // Offset 4 skips the mark and lands on the length the engine wrote. For example, a length of
      // 500 allocates 500 bytes, and the loop keeps reading until all 500 have arrived, because
      // one Read can return fewer.
      this.viewStream.Seek(4L, SeekOrigin.Begin);
      byte[] length = new byte[4];
      this.viewStream.Read(length, 0, length.Length);
      content = new byte[BitConverter.ToInt32(length, 0)];
      int read = 0;
      while (read < content.Length)
        read += this.viewStream.Read(content, read, content.Length - read);
    }
    return code;
  }

  /// <summary>
  /// Saves a found item to the path the request names; the engine's code.
  /// </summary>
  public int HandleIOSRecovery(byte[] request)
  {
    return SendFrame(2, request);
  }

  /// <summary>
  /// Frame in the view: a 4-byte mark, a 4-byte length, the payload; then the command tells the
  /// engine it is there.
  /// </summary>
  private int SendFrame(int cmd, byte[] payload)
  {
    try
    {
      // -99 is this class's own code for no connection, no reply or an exception, kept apart from
      // the codes the engine returns.
      if (!EnsureConnected())
        return -99;
      this.viewStream.Seek(0L, SeekOrigin.Begin);
      this.viewStream.Write(BitConverter.GetBytes(2), 0, 4);
      this.viewStream.Write(BitConverter.GetBytes(payload.Length), 0, 4);
      this.viewStream.Write(payload, 0, payload.Length);
      // The view must already hold the frame before this call, because the pipe carries only the
      // command.
      PipeMsg<string> reply = SendRequest<PipeMsg<string>>(SerializableHelper.JsonSerializeCaseName(new PipeMsg<string> { Cmd = cmd }));
      return reply == null ? -99 : reply.Code;
    }
    catch (Exception ex)
    {
      ProcessHelper.LogError(ex);
      return -99;
    }
  }

  [HandleProcessCorruptedStateExceptions]
  [SecurityCritical]
  [SuppressUnmanagedCodeSecurity]
  public override void Dispose()
  {
    // Errors while disposing are ignored. The finally always nulls the view and mapping, so
    // EnsureConnected reopens them on the next send.
    try
    {
      base.Dispose();
      if (this.viewStream != null)
        this.viewStream.Dispose();
      if (this.mappedFile != null)
        this.mappedFile.Dispose();
    }
    catch
    {
    }
    finally
    {
      this.viewStream = (MemoryMappedViewStream) null;
      this.mappedFile = (MemoryMappedFile) null;
    }
  }
}
