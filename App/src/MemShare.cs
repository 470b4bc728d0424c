/*
 * Two singleton channel clients built on the pipe base class, one reading and one writing the main
 * store's shared memory. Each forms its in-pipe name from its read or write enum member and its
 * out-pipe name from the matching mutex member, both followed by "_" and the instance id. Each
 * passes the instance id as the process argument and asks for a 1 MiB buffer. Dispose releases the
 * view stream and then the mapped file, swallows any error, and nulls both fields so that repeat
 * calls do nothing.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.ExceptionServices;
using System.Security;

public sealed class SharedMemoryStorage : PipeClientBase2
{
    #region 变量

    private MemoryMappedFile mappedFile;
    private MemoryMappedViewStream stream;

    #endregion

    #region 单列模式

    private SharedMemoryStorage()
    {
    }

    private static SharedMemoryStorage m_instance = null;
    private static readonly object _lock = new object();

    /// <summary>
    /// Double-checked locking: the outer check skips the lock once the instance exists, and the
    /// inner check stops two threads that both saw null from creating two instances.
    /// </summary>
    public static SharedMemoryStorage GetInstance()
    {
        if (m_instance == null)
        {
            
            lock (_lock)
            {
                if (m_instance == null)
                {
                    m_instance = new SharedMemoryStorage();
                }
            }
        }
        return m_instance;
    }

    #endregion

    #region 父类实现

    public override string Name
    {
        get
        {
            return ShareMemAgent.MainStoreRead.ToString();
        }
    }

    public override string InPipeName()
    {
        // With instance id "7", for example, this yields "MainStoreRead_7".
        return ShareMemAgent.MainStoreRead.ToString() + "_" + NativeMethods2.InstanceId;
    }

    public override string OutPipeName()
    {
        return ShareMemAgent.RedoReadClientMutex.ToString() + "_" + NativeMethods2.InstanceId;
    }

    public override string ProcessArguments()
    {
        string memorySharingSafeName = NativeMethods2.InstanceId;
        // A null id becomes an empty string, so the process receives an empty argument rather than
        // null.
        if (memorySharingSafeName == null)
        {
            memorySharingSafeName = string.Empty;
        }
        return memorySharingSafeName;
    }

    public override uint GetBufferSize()
    {
        // 1048576 bytes is 1024 × 1024, i.e. 1 MiB.
        return 1048576u;
    }

    public override void Dispose()
    {
        try
        {
            // The view stream is disposed before the mapped file it reads from.
            if (stream != null)
            {
                stream.Dispose();
            }
            if (mappedFile != null)
            {
                mappedFile.Dispose();
            }
        }
        catch (Exception)
        {
        }
        // Nulled even when disposal failed, so later calls skip both objects.
        stream = null;
        mappedFile = null;
    }

    #endregion

}

public sealed class SharedMemoryBuffer : PipeClientBase2
{
    #region 变量

    private MemoryMappedFile mappedFile;
    private MemoryMappedViewStream stream;

    #endregion

    #region 单列模式

    private static SharedMemoryBuffer m_instance = null;
    private static readonly object _lock = new object();

    public static SharedMemoryBuffer GetInstance()
    {
        if (m_instance == null)
        {

            lock (_lock)
            {
                if (m_instance == null)
                {
                    m_instance = new SharedMemoryBuffer();
                }
            }
        }
        return m_instance;
    }

    #endregion

    #region 父类实现

    public override string Name
    {
        get
        {
            return ShareMemAgent.MainStoreWrite.ToString();
        }
    }

    public override string InPipeName()
    {
        return ShareMemAgent.MainStoreWrite.ToString() + "_" + NativeMethods2.InstanceId;
    }

    public override string OutPipeName()
    {
        return ShareMemAgent.RedoWriteClientMutex.ToString() + "_" + NativeMethods2.InstanceId;
    }

    public override string ProcessArguments()
    {
        string memorySharingSafeName = NativeMethods2.InstanceId;
        if (memorySharingSafeName == null)
        {
            memorySharingSafeName = string.Empty;
        }
        return memorySharingSafeName;
    }

    public override uint GetBufferSize()
    {
        return 1048576u;
    }

    /// <summary>
    /// HandleProcessCorruptedStateExceptions lets the catch below also take corrupted-state
    /// exceptions such as access violations on .NET Framework. Without it, those would pass through
    /// the catch.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public override void Dispose()
    {
        try
        {
            if (stream != null)
            {
                stream.Dispose();
            }
            if (mappedFile != null)
            {
                mappedFile.Dispose();
            }
        }
        catch (Exception)
        {
        }
        stream = null;
        mappedFile = null;
    }

    #endregion

}

/// <summary>
/// The main store's shared-memory channels; each name is also the channel's pipe name.
/// </summary>
public enum ShareMemAgent
{
    MainStoreRead,
    MainStoreWrite,
    RedoReadClientMutex,
    RedoWriteClientMutex
}
