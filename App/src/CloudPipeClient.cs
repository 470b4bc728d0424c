using App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SytaRel;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Models.Cloud;
using SytaRel.Models.PipeMsg;
using TS.MvvmLight.Messaging;

/// <summary>
/// Singleton client for the cloud-scanning helper; one connection, one shared-memory view and one
/// pair of events at a time.
/// </summary>
public sealed class CloudPipeClient : PipeClientBase2
{
	public Action<int> ScanCompleted;
	private MemoryMappedFile mappedFile;
	private MemoryMappedViewStream viewStream;
	private readonly object cancelLock = new object();
	private CancellationTokenSource cancellationSource;
	private volatile IntPtr dataReadyEvent = IntPtr.Zero;
	private volatile IntPtr dataReadEvent = IntPtr.Zero;
	private int cloudType;
	private static CloudPipeClient instance;

	private CloudPipeClient()
	{
	}

	public override string Name => DecodeBase64(RuntimeGuard.dpy(2051079482));

	public override string InPipeName() => DecodeBase64(RuntimeGuard.dpy(2051079451)) + RuntimeGuard.dpy(2051021783) + NativeMethods2.InstanceId;

	public override string OutPipeName() => DecodeBase64(RuntimeGuard.dpy(2051072716)) + RuntimeGuard.dpy(2051021783) + NativeMethods2.InstanceId;

	public override string ProcessArguments() => NativeMethods2.InstanceId ?? string.Empty;

	public override uint GetBufferSize() => 1048576u;

	public int CloudType
	{
		get
		{
			return cloudType;
		}
		private set
		{
			cloudType = value;
		}
	}

	private static readonly object instanceLock = new object();

	/// <summary>
	/// Double-checked lock: only the first caller creates the instance.
	/// </summary>
	public static CloudPipeClient GetInstance()
	{
		if (instance == null)
		{
			lock (instanceLock)
			{
				if (instance == null)
					instance = new CloudPipeClient();
			}
		}
		return instance;
	}

	/// <summary>
	/// Removes every ScanCompleted subscriber so handlers from an earlier scan do not fire again.
	/// </summary>
	public void PruneScanHandlers()
	{
		try
		{
			Delegate[] handlers = (ScanCompleted != null) ? ScanCompleted.GetInvocationList() : null;
			if (handlers != null)
			{
				for (int i = 0; i < handlers.Length; i++)
				{
					Action<int> action = handlers[i] as Action<int>;
					if (action != null)
						ScanCompleted -= action;
				}
			}
		}
		catch
		{
		}
	}

	[SecurityCritical, HandleProcessCorruptedStateExceptions, SuppressUnmanagedCodeSecurity]
	public Tuple<int, string> OpenCloudSession(int cloudType, string successText, PipeCommand cmdType)
	{
		try
		{
			CloudType = cloudType;
			if (!Connect())
			{
				return Tuple.Create(-1, string.Empty);
			}
			inPipe = new NamedPipeClientStream(RuntimeGuard.dpy(2051038082), InPipeName(), PipeDirection.InOut);
			outPipe = new NamedPipeClientStream(RuntimeGuard.dpy(2051038082), OutPipeName(), PipeDirection.InOut);
			if (!WaitForConnection(inPipe, GetTimeout()) || !WaitForConnection(outPipe, GetTimeout()))
			{
				return Tuple.Create(-1, string.Empty);
			}
			// The mapped file and both events are named after the instance id so they pair with
			// this client's helper. They are opened after the pipes connect, and a missing event
			// fails the session.
			mappedFile = MemoryMappedFile.OpenExisting(RuntimeGuard.dpy(2051072689) + NativeMethods2.InstanceId, MemoryMappedFileRights.ReadWrite);
			// The view is 94372352 bytes (90 MiB) from offset 0.
			viewStream = mappedFile.CreateViewStream(0L, 94372352L, MemoryMappedFileAccess.ReadWrite);
			dataReadyEvent = NativeMethods2.OpenEvent(2031619u, 0, RuntimeGuard.dpy(2051072689) + NativeMethods2.InstanceId + RuntimeGuard.dpy(2051072667));
			dataReadEvent = NativeMethods2.OpenEvent(2031619u, 0, RuntimeGuard.dpy(2051072689) + NativeMethods2.InstanceId + RuntimeGuard.dpy(2051072616));
			if (dataReadyEvent == IntPtr.Zero || dataReadEvent == IntPtr.Zero)
			{
				return Tuple.Create(-1, string.Empty);
			}
			string request = SerializableHelper.JsonSerializeCaseName(new PipeMsg<SytaRel.Models.PipeMsg.CloudLogin>
			{
				Cmd = (sbyte)cmdType,
				Data = new SytaRel.Models.PipeMsg.CloudLogin
				{
					Cloud_type = cloudType,
					Success_text = successText
				}
			});
			PipeMsg<string> pipeMsg;
			SendRequest(request, out pipeMsg);
			if (pipeMsg != null)
			{
				// Returns the helper's code and text on a reply. Every failure path yields (-1,
				// empty).
				return Tuple.Create(pipeMsg.Code, pipeMsg.Data);
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051072633));
		}
		return Tuple.Create(-1, string.Empty);
	}

	public void StartListening()
	{
		try
		{
			cancellationSource = new CancellationTokenSource();
			// The read loop starts before command 3 is sent, so data written right after the
			// helper starts is not missed.
			Task.Factory.StartNew(new Action(RunReadLoop), cancellationSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
			string request = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>
			{
				Cmd = 3
			});
			SendRequest(request, out PipeMsg<string> _);
		}
		catch (Exception exc)
		{
			ProcessHelper.LogError(exc, RuntimeGuard.dpy(2051072587));
		}
	}

	public bool TryFinishScan()
	{
		bool flag = false;
		try
		{
			// Returns true only when the process check after the helper call reports no crash. A
			// crash is reported to analytics instead. Dispose runs either way.
			if (process != null)
			{
				process.WaitForever();
				if (process != null)
				{
					ProcessHelper.LogInfo(string.Format(RuntimeGuard.dpy(2051072545), process.GetExitCode()));
					if (NativeMethods2.IsCrashExitCode(process.GetExitCode()))
					{
						AnalyticsReporter2.ReportCrashScan();
					}
					else
					{
						flag = true;
					}
				}
			}
		}
		catch
		{
		}
		Dispose();
		return flag;
	}

	public void SendStopCommand()
	{
		if (!IsProcessActive())
		{
			return;
		}
		string request = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>
		{
			Cmd = 4
		});
		SendRequest(request, out PipeMsg<string> _);
		ProcessHelper.LogInfo(RuntimeGuard.dpy(2051072568));
	}

	public void SendStartCommand()
	{
		if (!IsProcessActive())
		{
			return;
		}
		string request = SerializableHelper.JsonSerializeCaseName(new PipeMsg<string>
		{
			Cmd = 5
		});
		SendRequest(request, out PipeMsg<string> _);
		ProcessHelper.LogInfo(RuntimeGuard.dpy(2051072529));
	}

	public void ClosePipes()
	{
		try
		{
			inPipe?.Close();
		}
		catch
		{
		}
		try
		{
			outPipe?.Close();
		}
		catch
		{
		}
		try
		{
			process?.Kill();
		}
		catch
		{
		}
		ProcessHelper.LogInfo(RuntimeGuard.dpy(2051073001));
	}

	[SecurityCritical, HandleProcessCorruptedStateExceptions, SuppressUnmanagedCodeSecurity]
	private void ReadLoop()
	{
		byte[] buffer;
		try
		{
			while (!cancellationSource.IsCancellationRequested)
			{
				try
				{
					// Waits with uint.MaxValue as the timeout, so the wait never expires. Any
					// nonzero result, or state already torn down by Dispose, ends the loop.
					if (NativeMethods2.WaitForSingleObject(dataReadyEvent, uint.MaxValue) != 0u || mappedFile == null || viewStream == null || dataReadyEvent == IntPtr.Zero)
					{
						return;
					}
					viewStream.Seek(0L, SeekOrigin.Begin);
					buffer = new byte[4];
					viewStream.Read(buffer, 0, buffer.Length);
					int type = BitConverter.ToInt32(buffer, 0);
					viewStream.Read(buffer, 0, buffer.Length);
					int length = BitConverter.ToInt32(buffer, 0);
					// A negative or oversized length would read past the mapped view, so the frame
					// is skipped. The finally block still signals the event, so the writer is not
					// left waiting.
					if (length < 0 || length > viewStream.Length - viewStream.Position)
					{
						continue;
					}
					buffer = new byte[length];
					int offset = 0;
					// A single Read may return fewer bytes than asked, so this keeps reading until
					// the whole payload is in or the stream returns nothing.
					while (offset < length)
					{
						int read = viewStream.Read(buffer, offset, length - offset);
						if (read <= 0)
						{
							break;
						}
						offset += read;
					}
					// A short payload is dropped rather than parsed half-filled.
					if (offset < length)
					{
						continue;
					}
					if (type == 1)
					{
						SytaRel.DataParser.ParseBufferAsync(buffer);
					}
					else if (type == 2)
					{
						int code = SytaRel.DataParser.ParseScanResult(buffer).Code;
						ScanCompleted?.Invoke(code);
						process?.Kill();
						return;
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					// This runs after every frame, even a skipped or failed one, so the writer
					// side is handed the next turn.
					try
					{
						if (dataReadyEvent != IntPtr.Zero)
						{
							NativeMethods2.ResetEvent(dataReadyEvent);
						}
						if (dataReadEvent != IntPtr.Zero)
						{
							NativeMethods2.SetEvent(dataReadEvent);
						}
					}
					catch
					{
					}
				}
			}
		}
		finally
		{
			// The loop owns the token source once it ends. Taking cancelLock here keeps Dispose
			// from cancelling a source that is being disposed.
			try
			{
				lock (cancelLock)
				{
					if (cancellationSource != null)
					{
						cancellationSource.Dispose();
						cancellationSource = null;
					}
				}
			}
			catch
			{
			}
		}
	}

	private void SendRequest<T>(string req, out PipeMsg<T> rsp)
	{
		rsp = null;
		byte[] buffer;
		// requestLock serialises each write/read pair so replies are not swapped between callers.
		// Each request is sent as Base64 of its UTF-8 text.
		lock (requestLock)
		{
			try
			{
				if (inPipe != null && inPipe.IsConnected && outPipe != null && outPipe.IsConnected)
				{
					buffer = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(req)));
					inPipe.Write(buffer, 0, buffer.Length);
					inPipe.Flush();
					inPipe.WaitForPipeDrain();
					buffer = new byte[GetBufferSize()];
					// One Read of up to 1 MiB is taken as the whole reply.
					int count = outPipe.Read(buffer, 0, buffer.Length);
					string reply = Encoding.UTF8.GetString(buffer, 0, count);
					rsp = ((reply != null) ? SerializableHelper.JsonDerialize<PipeMsg<T>>(reply) : null);
				}
			}
			catch (Exception ex)
			{
				ProcessHelper.LogError(ex, Name + RuntimeGuard.dpy(2051072967));
			}
		}
	}

	[SecurityCritical, HandleProcessCorruptedStateExceptions, SuppressUnmanagedCodeSecurity]
	public override void Dispose()
	{
		try
		{
			// Cancels before releasing resources so the read loop sees the request on its next
			// pass.
			lock (cancelLock)
			{
				if (cancellationSource != null)
				{
					if (!cancellationSource.IsCancellationRequested)
					{
						cancellationSource.Cancel();
					}
				}
			}
		}
		catch
		{
		}
		try
		{
			base.Dispose();
			lock (disposeLock)
			{
				if (viewStream != null)
				{
					viewStream.Dispose();
				}
				if (mappedFile != null)
				{
					mappedFile.Dispose();
				}
				if (dataReadEvent != IntPtr.Zero)
				{
					NativeMethods2.CloseHandle(dataReadEvent);
				}
				if (dataReadyEvent != IntPtr.Zero)
				{
					NativeMethods2.SetEvent(dataReadyEvent);
					NativeMethods2.CloseHandle(dataReadyEvent);
				}
			}
		}
		catch
		{
		}
		// The handles are zeroed outside the try so later calls see a released state even if a
		// release threw.
		dataReadEvent = IntPtr.Zero;
		dataReadyEvent = IntPtr.Zero;
		this.mappedFile = null;
		this.viewStream = null;
	}

	private void RunReadLoop()
	{
		ReadLoop();
	}
}

/// <summary>
/// The request kinds of a cloud session (CloudPipeClient.OpenCloudSession).
/// </summary>
public enum PipeCommand : sbyte
{
	Login = 1,
	Logout = 2,
}

/// <summary>
/// Client for the phone-cloud engine: sign-in with its two-step code, the item counts per data
/// kind and the download of found items. Each request is a JSON message over the pipe pair,
/// answered by the engine's code and data; byte data comes Base64 in the reply.
/// </summary>
public sealed class CloudPipeClient2 : PipeClientBase2
{
	private const sbyte CmdLogin = 1;
	private const sbyte CmdDeviceCode = 2;
	private const sbyte CmdVerifyCode = 3;
	private const sbyte CmdSubmitCode = 4;
	private const sbyte CmdPhoneInfo = 5;
	private const sbyte CmdTypeCounts = 6;
	private const sbyte CmdDownload = 7;
	private static CloudPipeClient2 instance;
	private static readonly object instanceLock = new object();
	// Set once the two-step code is taken, or by Dispose when the code screen is cancelled.
	private readonly ManualResetEventSlim codeTaken = new ManualResetEventSlim(false);

	private CloudPipeClient2()
	{
	}

	public override string Name => "ICloudEngine";

	public override string InPipeName() => Name + "_In_" + NativeMethods2.InstanceId;

	public override string OutPipeName() => Name + "_Out_" + NativeMethods2.InstanceId;

	public override string ProcessArguments() => NativeMethods2.InstanceId ?? string.Empty;

	public override uint GetBufferSize() => 1048576u;

	public bool IsLogined { get; set; }

	public string UserName { get; private set; }

	/// <summary>
	/// The data kinds chosen for the scan with their item counts.
	/// </summary>
	public Dictionary<ICloudTypeNumber, int> TypeCounts { get; } = new Dictionary<ICloudTypeNumber, int>();

	public static CloudPipeClient2 GetInstance()
	{
		if (instance == null)
		{
			lock (instanceLock)
			{
				if (instance == null)
					instance = new CloudPipeClient2();
			}
		}
		return instance;
	}

	/// <summary>
	/// The phone-cloud scan runs in the scan engine (DiskScanner.StartScan): its progress comes
	/// from that engine's client.
	/// </summary>
	public void AddScanProgressHandler(Action<double> handler)
	{
		ScanPipeClient.GetInstance().AddProgressHandler(handler);
	}

	public void RemoveScanProgressHandler(Action<double> handler)
	{
		ScanPipeClient.GetInstance().RemoveProgressHandler(handler);
	}

	/// <summary>
	/// The engine's code for the sign-in, 0 signed in. An account that asks for its two-step code
	/// gets the code screen; the sign-in is asked again once a code is taken or the screen cancelled.
	/// </summary>
	public int Login(string userName, string pwd)
	{
		var user = new CloudUser { UserName = userName, Pwd = pwd };
		int code = Request(CmdLogin, user, out string _);
		if (code == (int)ErrorCode.ERROR_CLOUD_TWO_FACTOR_AUTHENTICATION)
		{
			codeTaken.Reset();
			Messenger.Default.Send<object>(new VerificationViewModel(codeTaken.Set), ViewAction.ICloudCode);
			codeTaken.Wait();
			code = Request(CmdLogin, user, out string _);
			Messenger.Default.Send<ViewAction>(ViewAction.CancelTipsType, ViewAction.CancelTipsType);
		}
		if (code == 0)
		{
			UserName = userName;
		}
		return code;
	}

	public int SendDeviceCode()
	{
		return Request<string>(CmdDeviceCode, null, out string _);
	}

	public int SendVerifyCode(int phoneId)
	{
		return Request(CmdVerifyCode, phoneId, out string _);
	}

	public int SubmitVerificationCode(bool isPhone, int phoneId, string code)
	{
		return Request(CmdSubmitCode, new { IsPhone = isPhone, PhoneId = phoneId, Code = code }, out string _);
	}

	/// <summary>
	/// The trusted phones as protobuf (DataParser.ParsePhoneInfo), null without a reply.
	/// </summary>
	public byte[] GetPhoneInfo()
	{
		return Request<string>(CmdPhoneInfo, null, out string data) == 0 && data != null ? Convert.FromBase64String(data) : null;
	}

	/// <summary>
	/// Asks the item count of each kind and sends each under its ICloudDataType token.
	/// </summary>
	public void LoadICloudDatas(List<ICloudTypeNumber> types)
	{
		if (Request(CmdTypeCounts, types.Select(t => (int)t).ToList(), out string data) != 0 || data == null)
		{
			return;
		}
		foreach (var count in data.JsonDerialize<Dictionary<ICloudTypeNumber, int>>())
		{
			ICloudDataType token = count.Key == ICloudTypeNumber.Computer ? ICloudDataType.DiskNumber
				: count.Key == ICloudTypeNumber.PhotoAndVideo ? ICloudDataType.PhotoNumber
				: count.Key == ICloudTypeNumber.Contact ? ICloudDataType.ContactNumber
				: count.Key == ICloudTypeNumber.Note ? ICloudDataType.NoteNumber
				: count.Key == ICloudTypeNumber.Calendar ? ICloudDataType.CalendarNumber
				: ICloudDataType.ReminderNumber;
			Messenger.Default.Send<int>(count.Value, token);
		}
	}

	/// <summary>
	/// Has the engine download the item behind url to path; its code (0 saved).
	/// </summary>
	public int ExchangeCredentials(string url, string path)
	{
		return Request(CmdDownload, new { Url = url, Dest = path }, out string _);
	}

	public override void Dispose()
	{
		IsLogined = false;
		codeTaken.Set();
		base.Dispose();
	}

	/// <summary>
	/// The engine's code, -1 without a reply.
	/// </summary>
	private int Request<T>(sbyte cmd, T data, out string reply)
	{
		var rsp = SendRequest<PipeMsg<string>>(SerializableHelper.JsonSerializeCaseName(new PipeMsg<T> { Cmd = cmd, Data = data }));
		reply = rsp?.Data;
		return rsp == null ? -1 : rsp.Code;
	}
}

/// <summary>
/// The phone-cloud sign-in: 1 signed in, 0 refused.
/// </summary>
public static class CloudLogin
{
	public static int Login(string userName, string pwd)
	{
		return CloudPipeClient2.GetInstance().Login(userName, pwd) == 0 ? 1 : 0;
	}
}
