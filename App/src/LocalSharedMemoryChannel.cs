/*
 * Gives the process one channel to an engine over named pipes. The pipe names end in
 * NativeMethods2.InstanceId and the buffer size is 1048576 bytes. The private constructor leaves
 * GetInstance, which creates the single instance under a lock, as the only way to obtain it.
 * Dispose releases the base pipes and any mapping and view.
 */
using System.IO.MemoryMappedFiles;
using System.Runtime.CompilerServices;
using System.Threading;

public sealed class LocalSharedMemoryChannel : PipeClientBase2
{
  private MemoryMappedFile mappedFile;
  private MemoryMappedViewStream viewStream;
  private static LocalSharedMemoryChannel instance;
  private readonly object syncRoot = new object();

  private LocalSharedMemoryChannel()
  {
  }

  private static readonly object instanceLock = new object();

  public override string Name
  {
    get
    {
      return PipeClientBase2.DecodeBase64(RuntimeGuard.dpy(2051073989));
    }
  }

  [SpecialName]
  public override string InPipeName()
  {
    return PipeClientBase2.DecodeBase64(RuntimeGuard.dpy(2051073958)) + RuntimeGuard.dpy(2051021783) + NativeMethods2.InstanceId;
  }

  [SpecialName]
  public override string OutPipeName()
  {
    return PipeClientBase2.DecodeBase64(RuntimeGuard.dpy(2051073939)) + RuntimeGuard.dpy(2051021783) + NativeMethods2.InstanceId;
  }

  [SpecialName]
  public override string ProcessArguments()
  {
    // Puts a fixed value before the instance id; if InstanceId is null, only that value remains.
    return RuntimeGuard.dpy(2051072848) + NativeMethods2.InstanceId;
  }

  [SpecialName]
  public override uint GetBufferSize()
  {
    return 1048576;
  }

  /// <summary>
  /// The outer null check skips the lock once the instance exists. The inner check stops two
  /// threads that both passed the first check from creating two instances.
  /// </summary>
  public static LocalSharedMemoryChannel GetInstance()
  {
    if (LocalSharedMemoryChannel.instance == null)
    {
      object instanceLock = LocalSharedMemoryChannel.instanceLock;
      bool lockTaken = false;
      try
      {
        Monitor.Enter(instanceLock, ref lockTaken);
        if (LocalSharedMemoryChannel.instance == null)
          LocalSharedMemoryChannel.instance = new LocalSharedMemoryChannel();
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(instanceLock);
      }
    }
    return LocalSharedMemoryChannel.instance;
  }

  public override void Dispose()
  {
    // Errors while disposing are swallowed. The finally clears the mapping and view fields whether
    // or not disposing them succeeded.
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
      this.mappedFile = (MemoryMappedFile) null;
      this.viewStream = (MemoryMappedViewStream) null;
    }
  }
}
