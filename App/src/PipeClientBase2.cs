/*
 * Runs a helper executable as a child process and talks to it over two named pipes: requests go
 * out on the in-pipe and replies come back on the out-pipe. SendRequest is the guarded entry
 * point. Under requestLock it calls Connect, which starts the process through StartProcess when
 * none is active, then ConnectPipes, which waits for both pipes, then writes a base64-wrapped
 * message and reads one JSON reply. SendMessage and SendSharedRequest skip that setup and expect
 * the pipes to be connected already. Dispose kills the process, records its exit code, and closes
 * both pipes and the job limiter; a failed request or start calls it, so the next request starts
 * afresh.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using SytaRel.Helper;
using SytaRel.Models.PipeMsg;

/// <summary>
///  基类
/// </summary>
public abstract class PipeClientBase2 : IDisposable
{
	/// <summary>
	/// 应用程序名称
	/// </summary>
	public virtual string Name { get; private set; }

	private string inPipeName;

	private string outPipeName;

	private string processArguments;

	/// <summary>
	/// Total time in milliseconds that WaitForConnection may spend per pipe; the default 20000
	/// allows up to four 5-second connect attempts.
	/// </summary>
	private int waitTimeOut = 20000;

	/// <summary>
	/// Null once StartProcess clears it, until Dispose records how the process ended; -1 when
	/// killing or disposing the process threw.
	/// </summary>
	private long? exitCode;

	protected readonly object requestLock = new object();

	protected readonly object disposeLock = new object();

	/// <summary>
	/// Child process; null before the first start and after Dispose.
	/// </summary>
	protected ManagedProcess process;

	/// <summary>
	/// Job that caps the child's memory; replaced on each start and disposed with the client.
	/// </summary>
	protected JobObjectLimiter jobLimiter;

	protected NamedPipeClientStream inPipe;

	protected NamedPipeClientStream outPipe;

	/// <summary>
	/// 发送消息的管道名
	/// </summary>
	/// <returns></returns>
	public virtual string InPipeName()
	{
		return inPipeName;
	}

	private void SetInPipeName(string v)
	{
		inPipeName = v;
	}

	/// <summary>
	/// 接收回传消息的管道名
	/// </summary>
	/// <returns></returns>
	public virtual string OutPipeName()
	{
		return outPipeName;
	}

	private void SetOutPipeName(string v)
	{
		outPipeName = v;
	}

	/// <summary>
	/// 子进程的启动参数
	/// </summary>
	/// <returns></returns>
	public virtual string ProcessArguments()
	{
		return processArguments;
	}

	private void SetProcessArguments(string v)
	{
		processArguments = v;
	}

	/// <summary>
	/// Size of the reply buffer: SendRequest and SendMessage take at most this many bytes in one
	/// Read, 1024 unless overridden.
	/// </summary>
	public virtual uint GetBufferSize()
	{
		return 1024;
	}

	/// <summary>
	/// 功能：进程的路径
	/// </summary>
	/// <returns></returns>
	public string GetExecutablePath()
	{
		// The executable lies beside the entry assembly and is named Name plus a fixed suffix.
		var directoryName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
		return Path.Combine(directoryName, Name + RuntimeGuard.dpy(2051074814));
	}

	/// <summary>
	/// 功能：等待进程连接的超时时常
	/// </summary>
	/// <returns></returns>
	public int GetTimeout()
	{
		return waitTimeOut;
	}

	/// <summary>
	/// 功能：等待进程连接的超时时常
	/// </summary>
	/// <returns></returns>
	public void SetTimeout(int v)
	{
		waitTimeOut = v;
	}

	/// <summary>
	/// 功能：获取进程退出状态码
	/// </summary>
	/// <returns></returns>
	public long? GetExitCode()
	{
		return exitCode;
	}

	/// <summary>
	/// 功能：设置进程退出状态码
	/// </summary>
	/// <returns></returns>
	protected void SetExitCode(long? v)
	{
		exitCode = v;
	}

	/// <summary>
	/// 功能：开启命名管道
	/// </summary>
	/// <returns></returns>
	protected virtual bool ConnectPipes()
	{
		// Existing streams are reused only when both are still connected; otherwise both are
		// recreated.
		if (inPipe != null && inPipe.IsConnected && outPipe != null && outPipe.IsConnected)
		{
			return true;
		}
		inPipe = new NamedPipeClientStream(RuntimeGuard.dpy(2051038082), InPipeName(), PipeDirection.InOut);
		outPipe = new NamedPipeClientStream(RuntimeGuard.dpy(2051038082), OutPipeName(), PipeDirection.InOut);
		// Short-circuits: if the in-pipe does not connect within the timeout, the out-pipe is
		// never tried and false is returned.
		return WaitForConnection(inPipe, GetTimeout()) && WaitForConnection(outPipe, GetTimeout());
	}

	/// <summary>
	/// 功能： 与子程序进行通讯
	/// </summary>
	/// <param name="msg">向子程序发送的消息</param>
	/// <returns>子程序返回的消息</returns>
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	protected T SendRequest<T>(string msg) where T : class
	{
		// Serializes whole request/reply exchanges so replies from different threads cannot
		// interleave.
		lock (requestLock)
		{
			// Starts the child if it is not running; with no process there is no reply, so null is
			// returned.
			if (!Connect())
			{
				return null;
			}
			try
			{
				if (!ConnectPipes())
				{
					// Tears down the process and pipes so the next call restarts from scratch.
					Dispose();
					return null;
				}
				if (inPipe == null || outPipe == null)
				{
					return null;
				}
				// The message is encoded as UTF-8, then base64, then UTF-8 again: "hi" becomes
				// bytes 68 69, then the text aGk=, then 4 bytes on the wire.
				var buffer = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(msg)));
				inPipe.Write(buffer, 0, buffer.Length);
				inPipe.Flush();
				// Blocks until the server has read everything before this side waits on the reply
				// pipe.
				inPipe.WaitForPipeDrain();
				buffer = new byte[(int)GetBufferSize()];
				// One Read of up to GetBufferSize bytes is taken as the whole reply, which is
				// plain UTF-8 JSON, not base64.
				var bytesRead = outPipe.Read(buffer, 0, buffer.Length);
				var resultMsg = Encoding.UTF8.GetString(buffer, 0, bytesRead);
				if (resultMsg == null)
				{
					return null;
				}
				var entry = resultMsg.JsonDerialize<T>();
				return entry;
			}
			catch (Exception ex)
			{
				ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051074755));
				// Any I/O or parse failure drops the process and pipes; the caller only sees null.
				Dispose();
				return null;
			}
		}
	}

	/// <summary>
	/// 功能： 与子程序进行通讯
	/// </summary>
	/// <param name="msg">向子程序发送的消息</param>
	/// <returns>子程序返回的消息</returns>
	protected PipeMsg<T> SendMessage<T>(string msg)
	{
		// Unlike SendRequest, this takes no lock and starts nothing: it returns null when the
		// pipes are not connected, and exceptions from the write, read or parse reach the caller.
		if (inPipe != null && inPipe.IsConnected && outPipe != null && outPipe.IsConnected)
		{
			//将字符换编码转化为byte  
			var buffer = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(msg)));
			inPipe.Write(buffer, 0, buffer.Length);
			inPipe.Flush();
			inPipe.WaitForPipeDrain();  //等待管道传输完毕

			buffer = new byte[(int)GetBufferSize()];  //获取回传的消息
			var bytesRead = outPipe.Read(buffer, 0, buffer.Length);
			var resultMsg = Encoding.UTF8.GetString(buffer, 0, bytesRead);
			if (resultMsg == null)
			{
				return null;
			}
			// The reply is parsed as a PipeMsg envelope, whose Code SendSharedRequest returns.
			var entry = resultMsg.JsonDerialize<PipeMsg<T>>();
			return entry;
		}
		return null;
	}

	/// <summary>
	/// Writes a request into the helper's shared view as kind, length and data, then announces it
	/// with the command; arg travels in the message's Data. The reply's code, -99 without reply.
	/// </summary>
	protected int SendSharedRequest(Stream view, int kind, byte[] data, int cmd, string arg)
	{
		// Layout from offset 0 is a 4-byte kind, a 4-byte length, then the bytes, with both
		// integers in the machine's byte order; 10 bytes of data fill 18 bytes of the view.
		view.Seek(0L, SeekOrigin.Begin);
		byte[] head = BitConverter.GetBytes(kind);
		view.Write(head, 0, head.Length);
		head = BitConverter.GetBytes(data.Length);
		view.Write(head, 0, head.Length);
		view.Write(data, 0, data.Length);
		// The view is fully written before this message is sent.
		PipeMsg<string> reply = SendMessage<string>(SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>
		{
			Cmd = cmd,
			Data = arg
		}));
		return reply == null ? -99 : reply.Code;
	}

	protected bool IsPipeConnected()
	{
		return inPipe != null && inPipe.IsConnected && outPipe != null && outPipe.IsConnected;
	}

	/// <summary>
	/// 功能：判断进程是否已启动
	/// </summary>
	/// <returns></returns>
	protected bool IsProcessActive()
	{
		// Active means a process object exists and RefreshExitStatus reports false; after Dispose,
		// process is null, so this returns false.
		return process != null && !process.RefreshExitStatus();
	}

	/// <summary>
	/// 功能：启动子进程
	/// </summary>
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	protected virtual bool StartProcess()
	{
		try
		{
			// A missing executable is logged and reported as a failure without starting anything.
			if (!File.Exists(GetExecutablePath()))
			{
				var message = Name + RuntimeGuard.dpy(2051064248);
				ProcessHelper.LogError(message);
				return false;
			}
			// Clears the previous exit code so that GetExitCode reads null while the new child
			// runs.
			SetExitCode((long?)null);
			process = new ManagedProcess();
			if (process.Start(new ProcessStartInfo
			{
				FileName = GetExecutablePath(),
				WorkingDirectory = Path.GetDirectoryName(GetExecutablePath()),
				CreateNoWindow = true,
				Arguments = ProcessArguments()
			}, CreationFlags.NormalPriorityClass))
			{
				//添加子进程到job里
				if (process.GetProcessId().HasValue)
				{
					// Any old job is disposed before a new one caps memory under Name and takes in
					// the new process; without a process id, the child runs outside a job.
					jobLimiter?.Dispose();
					jobLimiter = new JobObjectLimiter();
					jobLimiter.ApplyMemoryLimit(Name);
					jobLimiter.AssignProcess(process.GetProcessId().Value);
				}
				return true;
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex);
		}
		return false;
	}

	/// <summary>
	/// 功能： 启动进程（如果已经启动了则不工作）
	/// </summary>
	protected bool Connect()
	{
		try
		{
			//进程已启动
			if (IsProcessActive())
			{
				return true;
			}
			// Clears any exited process and stale pipes before starting a new one.
			Dispose();
			//启动进程
			if (!StartProcess())
			{
				Dispose();
				AnalyticsReporter2.ReportFailureEvent(Name);
				ProcessHelper.LogError(Name + RuntimeGuard.dpy(2051064214));
				return false;
			}

			// A process that started but has already exited counts as a failure, and is reported
			// and logged like a failed start.
			if (!IsProcessActive())
			{
				Dispose();
				AnalyticsReporter2.ReportFailureEvent(Name);
				ProcessHelper.LogError(Name + RuntimeGuard.dpy(2051074770));
				return false;
			}
			ProcessHelper.LogInfo(Name + RuntimeGuard.dpy(2051064138));
			return true;
		}
		catch
		{
			// Any exception counts as not connected.
			return false;
		}
	}

	/// <summary>
	/// 功能： 与子程序连接
	/// </summary>
	/// <param name="processPipe"></param>
	/// <param name="timeout">超时时间（单位：毫秒)</param>
	/// <returns></returns>
	protected bool WaitForConnection(NamedPipeClientStream processPipe, int timeout)
	{
		Exception ex = null;
		var connected = false;
		try
		{
			// Each pass tries a 5-second connect and subtracts 5000 from the budget, stopping
			// early if the child exits. With the default 20000 that is at most four tries, and a
			// budget under 5000 still gets one try.
			while (timeout > 0 && IsProcessActive() && processPipe != null)
			{
				try
				{
					if (processPipe.IsConnected)
					{
						connected = true;
						break;
					}
					processPipe.Connect(5000);
					connected = true;
					break;
				}
				catch (Exception e)
				{
					// A failed try is remembered, and the loop retries while time remains.
					ex = e;
				}
				timeout -= 5000;
			}
		}
		catch (Exception e)
		{
			ex = e;
		}
		// Only a final timeout raises a warning event; other errors do not.
		if (!connected && ex != null && ex is TimeoutException)
		{
			AnalyticsReporter2.ReportWarningEvent(Name);
		}
		return connected;
	}

	/// <summary>
	/// 功能：base64解码为utf8字符串
	/// </summary>
	/// <param name="msg"></param>
	/// <returns></returns>
	protected static string DecodeBase64(string msg)
	{
		// Inverse of the request encoding: turns base64 text back into the UTF-8 string.
		return Encoding.UTF8.GetString(Convert.FromBase64String(msg));
	}

	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	public virtual void Dispose()
	{
		// Guards teardown against concurrent Dispose calls; each step has its own try, so one
		// failure does not stop the rest.
		lock (disposeLock)
		{
			try
			{
				if (process != null)
				{
					process.Kill();
					process.Dispose();
					// The exit code is read after Kill; if any step here throws, -1 is stored
					// instead.
					SetExitCode(process.GetExitCode());
					process = null;
				}
			}
			catch
			{
				SetExitCode(-1);
			}
			try
			{
				if (GetExitCode().HasValue)
				{
					// A crash exit code schedules a one-off ProcessCrash job for this Name.
					if (NativeMethods2.IsCrashExitCode(GetExitCode().Value))
					{
						ProcessHelper.ScheduleOnce(ScanOutcome.ProcessCrash, Name);
					}
				}
			}
			catch
			{
			}
			try
			{
				inPipe?.Dispose();
				outPipe?.Dispose();
			}
			catch
			{
			}
			try
			{
				inPipe = null;
				outPipe = null;
				process = null;
				// The job is disposed last, after the process reference is dropped.
				if (jobLimiter != null)
				{
					jobLimiter.Dispose();
					jobLimiter = null;
				}
			}
			catch
			{
			}
		}
	}
}
