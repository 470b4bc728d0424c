using System;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Runtime.ExceptionServices;
using System.Security;
using App;
using SytaRel;

public sealed class PipeClientBase : PipeClientBase2
{
	private MemoryMappedFile mappedFile;

	private MemoryMappedViewStream viewStream;

	private static PipeClientBase instance;

	private static readonly object syncRoot = new object();

	public override string Name
	{
		get
		{
		    return PipeClientBase2.DecodeBase64(RuntimeGuard.dpy(2051072040));
		}
	}

	public override string InPipeName()
	{
		// Both pipe names end with the instance id, so this client only pairs with the helper
		// started for the same instance.
		return PipeClientBase2.DecodeBase64(RuntimeGuard.dpy(2051072021)) + RuntimeGuard.dpy(2051021783) + NativeMethods2.InstanceId;
	}

	public override string OutPipeName()
	{
		return PipeClientBase2.DecodeBase64(RuntimeGuard.dpy(2051072506)) + RuntimeGuard.dpy(2051021783) + NativeMethods2.InstanceId;
	}

	public override string ProcessArguments()
	{
		// A null instance id becomes an empty argument string rather than null.
		string text = NativeMethods2.InstanceId;
		if (text == null)
		{
		    return string.Empty;
		}
		return text;
	}

	public override uint GetBufferSize()
	{
		// 1048576 bytes is 1 MiB per pipe buffer.
		return 1048576u;
	}

	/// <summary>
	/// Double-checked lock: the outer test skips locking once the instance exists, and the inner
	/// test stops two threads that both saw null from each creating a client.
	/// </summary>
	public static PipeClientBase Instance()
	{
		if (instance == null)
		{
		    lock (syncRoot)
		    {
		        if (instance == null)
		        {
		            instance = new PipeClientBase();
		        }
		    }
		}
		return instance;
	}

	private bool EnsureConnected()
	{
	    if (!Connect())
	    {
	        return false;
	    }
	    if (base.inPipe == null)
	    {
	        base.inPipe = new NamedPipeClientStream(RuntimeGuard.dpy(2051038082), InPipeName(), PipeDirection.InOut);
	        base.outPipe = new NamedPipeClientStream(RuntimeGuard.dpy(2051038082), OutPipeName(), PipeDirection.InOut);
	        // Both pipes must connect within the timeout; if either fails, everything is torn down
	        // so the next call starts from scratch.
	        if (!WaitForConnection(base.inPipe, GetTimeout()) || !WaitForConnection(base.outPipe, GetTimeout()))
	        {
	            Dispose();
	            return false;
	        }
	    }
	    if (mappedFile == null)
	    {
	        mappedFile = MemoryMappedFile.OpenExisting(RuntimeGuard.dpy(2051072427) + NativeMethods2.InstanceId, MemoryMappedFileRights.ReadWrite);
	        // Maps the first 33554432 bytes (32 MiB) of the shared area for reading and writing.
	        viewStream = mappedFile.CreateViewStream(0L, 33554432L, MemoryMappedFileAccess.ReadWrite);
	        if (mappedFile == null || viewStream == null)
	        {
	            return false;
	        }
	    }
	    return true;
	}


	/// <summary>
	/// Saves one found file: the request from DataParser.FileToProtoBuf goes through the shared
	/// view as frame 1 with command 1; a positive limitSize caps the bytes written. -99 when the
	/// helper is not reached.
	/// </summary>
	public int SaveTestFile(byte[] request, int limitSize = 0)
	{
		lock (requestLock)
		{
			try
			{
				if (!EnsureConnected())
				{
					return -99;
				}
				return SendSharedRequest(viewStream, 1, request, 1, limitSize > 0 ? limitSize.ToString() : null);
			}
			catch (Exception ex)
			{
				ProcessHelper.LogError(ex, Name);
				Dispose();
			}
		}
		return -99;
	}

	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	public override void Dispose()
	{
		try
		{
		    // The view is disposed before the mapping it was created from.
		    base.Dispose();
		    viewStream?.Dispose();
		    mappedFile?.Dispose();
		}
		catch
		{
		}
		// Nulling the fields makes EnsureConnected reopen the mapping on its next call.
		viewStream = null;
		mappedFile = null;
	}
}
