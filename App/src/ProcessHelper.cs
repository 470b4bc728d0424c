/*
 * Runs two helper executables that sit beside the entry assembly, plus routines for logging and
 * file housekeeping. ScheduleOnce queues a TaskContext on a long-running task. Its Run takes
 * syncRoot, calls EnsureHelperRunning to reuse or start the report process, and writes the context
 * as one JSON line to that process's standard input. RunAIScan calls StopHelper to end any
 * previous scan process and limiter, then writes input.json under syncRoot, starts AIScanUI.exe
 * and puts it under a job-object memory limit. The Log* wrappers do nothing when no logger exists
 * and swallow any logging failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Models.PipeMsg;

public static partial class ProcessHelper
{
	/// <summary>
	/// Stays null if GetCurrentClassLogger throws in the static constructor; the Log* wrappers then
	/// log nothing.
	/// </summary>
	private static readonly ILogger logger;

	/// <summary>
	/// Records keys already passed to ScheduleOnce so a repeated non-blank key is not queued again;
	/// the stored byte is always 0.
	/// </summary>
	private static readonly Dictionary<string, byte> scheduledKeys;

	private static readonly string reportLogName;

	private static readonly string globalExePath;

	private static readonly string aiScanExePath;

	/// <summary>
	/// Guards the report process's standard input and the start and stop of the AI scan process and
	/// its limiter.
	/// </summary>
	private static readonly object syncRoot;

	private static Process reportProcess;

	private static ManagedProcess aiScanProcess;

	private static JobObjectLimiter jobLimiter;

	/// <summary>
	/// Both executable paths are built from the entry assembly's folder. A failure to create the
	/// logger is swallowed so the type still initializes.
	/// </summary>
	static ProcessHelper()
	{
		logger = null;
		scheduledKeys = new Dictionary<string, byte>();
		reportLogName = "ReportLog";
		globalExePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "global.exe");
		aiScanExePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "AIScanUI.exe");
		syncRoot = new object();
		reportProcess = null;
		aiScanProcess = null;
		jobLimiter = null;
		try
		{
			logger = LogManager.GetCurrentClassLogger();
		}
		catch
		{
		}
	}

	/// <summary>
	/// Each Log* overload forwards to the matching NLog level through a null-conditional call
	/// inside try/catch, so logging can never throw into the caller.
	/// </summary>
	public static void LogDebug(Exception exception)
	{
		try
		{
			logger?.Debug(exception);
		}
		catch
		{
		}
	}

	public static void LogDebug(string message)
	{
		try
		{
			logger?.Debug(message);
		}
		catch
		{
		}
	}

	public static void LogDebug(Exception exception, string message)
	{
		try
		{
			logger?.Debug(exception, message);
		}
		catch
		{
		}
	}

	public static void LogInfo(Exception exception)
	{
		try
		{
			logger?.Info(exception);
		}
		catch
		{
		}
	}

	public static void LogInfo(string message)
	{
		try
		{
			logger?.Info(message);
		}
		catch
		{
		}
	}

	public static void LogInfo(Exception exception, string message)
	{
		try
		{
			logger?.Info(exception, message);
		}
		catch
		{
		}
	}

	public static void LogWarn(Exception exception)
	{
		try
		{
			logger?.Warn(exception);
		}
		catch
		{
		}
	}

	public static void LogWarn(string message)
	{
		try
		{
			logger?.Warn(message);
		}
		catch
		{
		}
	}

	public static void LogWarn(Exception exception, string message)
	{
		try
		{
			logger?.Warn(exception, message);
		}
		catch
		{
		}
	}

	public static void LogError(Exception exception)
	{
		try
		{
			logger?.Error(exception);
		}
		catch
		{
		}
	}

	public static void LogError(string message)
	{
		try
		{
			logger?.Error(message);
		}
		catch
		{
		}
	}

	public static void LogError(Exception exception, string message)
	{
		try
		{
			logger?.Error(exception, message);
		}
		catch
		{
		}
	}

	public static void LogFatal(Exception exception)
	{
		try
		{
			logger?.Fatal(exception);
		}
		catch
		{
		}
	}

	public static void LogFatal(string message)
	{
		try
		{
			logger?.Fatal(message);
		}
		catch
		{
		}
	}

	public static void LogFatal(Exception exception, string message)
	{
		try
		{
			logger?.Fatal(exception, message);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Returns false when no report process was started, when no process has global.exe's name, or
	/// on any exception.
	/// </summary>
	private static bool IsReportLogRunning()
	{
		try
		{
			if (reportProcess == null)
			{
				return false;
			}
			Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(globalExePath));
			if (processes != null && processes.Length != 0)
			{
				// Matching by Id means a different global.exe instance does not count as the
				// report process.
				return processes.Any((Process q) => q.Id == reportProcess?.Id);
			}
		}
		catch
		{
		}
		return false;
	}

	private static bool StartReportLog()
	{
		try
		{
			if (!File.Exists(globalExePath))
			{
				logger.Error("" + reportLogName + ".exe is not exists.");
				return false;
			}
			// Upload is turned off, the working directory comes from StoragePaths and the upload
			// type list is empty.
			LogStartInfo startInfo = new LogStartInfo
			{
				UploadEn = 0,
				TempPath = StoragePaths.GetWorkingDirectory(),
				UploadType = new List<string>()
			};
			string json = SerializableHelper.JsonSerialize(startInfo);
			// Releases the handle of any earlier report process before the field is replaced.
			reportProcess?.Dispose();
			reportProcess = new Process
			{
				StartInfo = 
				{
					FileName = globalExePath,
					WorkingDirectory = Path.GetDirectoryName(globalExePath),
					CreateNoWindow = true,
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardInput = true,
					Arguments = (Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) ?? ""),
					Verb = "runas",
					StandardOutputEncoding = Encoding.UTF8
				}
			};
			reportProcess.Start();
			return true;
		}
		catch (Exception ex)
		{
			logger.Error(ex);
		}
		return false;
	}

	/// <summary>
	/// Reuses a live report process, otherwise starts one and checks it again. It returns false if
	/// the start throws or the new process is not found running.
	/// </summary>
	public static bool EnsureHelperRunning()
	{
		if (reportProcess != null && IsReportLogRunning())
		{
			return true;
		}
		if (!StartReportLog())
		{
			reportProcess = null;
			LogError("" + reportLogName + ".exe 启动失败");
			return false;
		}
		// Catches a helper that started but has already exited; reportProcess stays assigned in
		// this case.
		if (!IsReportLogRunning())
		{
			LogError("" + reportLogName + ".exe 启动失败。");
			return false;
		}
		LogInfo("" + reportLogName + ".exe 启动成功。 ");
		return true;
	}

	/// <summary>
	/// A null or blank key is always scheduled. A key seen before returns early. An exception while
	/// checking keys is swallowed and the task is still queued.
	/// </summary>
	public static void ScheduleOnce(ScanOutcome outcome, string key)
	{
		TaskContext context = new TaskContext();
		context.Context = outcome;
		context.Key = key;
		try
		{
			if (!string.IsNullOrWhiteSpace(context.Key))
			{
				if (scheduledKeys.ContainsKey(context.Key))
				{
					return;
				}
				scheduledKeys.Add(context.Key, 0);
			}
		}
		catch
		{
		}
		// LongRunning is used because Run can block on syncRoot and on starting the helper.
		Task.Factory.StartNew(new Action(context.Run), TaskCreationOptions.LongRunning);
	}

	public static void CleanupOldFiles()
	{
		try
		{
			// Deletes every *.eps file in the application folder; each delete has its own try so
			// one locked file does not stop the rest.
			string[] epsFiles = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "*.eps");
			if (epsFiles != null && epsFiles.Length != 0)
			{
				foreach (string item in epsFiles.Where((string q) => File.Exists(q)))
				{
					try
					{
						File.Delete(item);
					}
					catch
					{
					}
				}
			}
		}
		catch
		{
		}
		// A separate try block, so a failure in the .eps step does not skip this one.
		try
		{
			string directoryName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			Regex pattern = new Regex("^stat\\.txt$");
			// GetFiles throws if the agent folder is missing, and the outer catch swallows that.
			if (Directory.GetFiles(Path.Combine(directoryName, "agent")) is { } agentFiles)
			{
				if (agentFiles.Where((string q) => pattern.IsMatch(Path.GetFileName(q))).ToList() is { } statFiles && statFiles.Count > 2)
				{
					// Sorts matches by last write time, oldest first, and takes all but two. For
					// example, 5 matches delete the 3 oldest.
					string[] oldFiles = statFiles.OrderBy((string q) => new FileInfo(q).LastWriteTime).Take(statFiles.Count - 2).ToArray();
					foreach (string oldFile in oldFiles)
					{
						try
						{
							File.Delete(oldFile);
						}
						catch
						{
						}
					}
				}
			}
		}
		catch
		{
		}
	}

	public static void DeleteTempFiles()
	{
		// Ends processes by the three names given, through NativeMethods2.KillProcess.
		NativeMethods2.KillProcess(reportLogName);
		NativeMethods2.KillProcess("ldecrypt.exe");
		NativeMethods2.KillProcess("" + reportLogName + ".e");
	}

	public static void LogSystemInfo()
	{
		try
		{
			// Builds one tab-separated line: the working set, then four GetProcessStats counters,
			// each formatted by SizeFormatter.
			StringBuilder stringBuilder = new StringBuilder();
			ProcessStats val = NativeMethods2.GetProcessStats();
			stringBuilder.Append("基本信息：v" + SizeFormatter.FormatSize(SystemInfo.GetWorkingSetBytes(), 0, SizeUnit.AUTO, true));
			stringBuilder.Append("\t模式：" + SizeFormatter.FormatSize(val.ReadBytes, 0, SizeUnit.AUTO, true));
			stringBuilder.Append("\t阶段：" + SizeFormatter.FormatSize(val.WriteBytes, 0, SizeUnit.AUTO, true));
			stringBuilder.Append("\tstatus=" + SizeFormatter.FormatSize(val.OtherBytes, 0, SizeUnit.AUTO, true));
			stringBuilder.Append("\tresult=" + SizeFormatter.FormatSize(val.ReadOps, 0, SizeUnit.AUTO, true));
			logger.Info(stringBuilder.ToString());
		}
		catch
		{
		}
	}

	/// <summary>
	/// FileMode.Create truncates any existing file. If the Run\_Log folder is missing, the
	/// exception is swallowed and nothing is written.
	/// </summary>
	public static void WriteConfigFile(bool forceRepair)
	{
		try
		{
			using FileStream fileStream = new FileStream(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Run\\_Log\\_Recover.ini"), FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
			using StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.ASCII);
			// WriteLine after the embedded \r\n leaves a blank line between the two entries.
			streamWriter.WriteLine(string.Format("force_repair_bad_flag={0}\r\n", forceRepair ? 1 : 0));
			streamWriter.Write(string.Format("EnableSmallMemory={0}\r\n", (App.AppConfig.Instance.EnableSmallMemory ? 1 : 0).ToString()));
			streamWriter.Flush();
		}
		catch
		{
		}
	}

	public static void RunAIScan(DiskPartition partition)
	{
		try
		{
			// Runs only when both the view-model switch and ReInfo's flag are on.
			if (!App.MainViewModel.Instance.EnableAIScan || !ReInfo.Instance.IsOpenAIScan)
			{
				return;
			}
			// A null partition, or a scan of a folder, the recycle bin, a backup, a cloud account or
			// a NAS (no disk offset to read), is skipped silently.
			if (partition == null || partition.ScanPartitionType == DiskPartitionType.Desktop || partition.ScanPartitionType == DiskPartitionType.ReycleBin || partition.ScanPartitionType == DiskPartitionType.Document || partition.ScanPartitionType == DiskPartitionType.Backup || partition.ScanPartitionType == DiskPartitionType.Cloud || partition.ScanPartitionType == DiskPartitionType.NAS)
			{
				return;
			}
			if (!File.Exists(aiScanExePath))
			{
				LogError(Path.GetFileName(aiScanExePath) + " is not exists.");
				return;
			}
			// Ends any previous scan process and limiter first; StopHelper takes syncRoot itself.
			StopHelper();
			lock (syncRoot)
			{
				try
				{
					LogInfo("开始扫描分区");
					string inputPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "F4DDiG\\AIScan\\input.json");
					SerializableHelper.JsonSerializeCaseNameToFile(new AIScanInfo
					{
						Task_id = 0,
						Log_folder = "F4DDiG\\AIScan",
						Disk_index = partition.DiskIndex,
						Disk_offset = partition.DiskOffset,
						Total_size = partition.TotalSize,
						Device_type = partition.EnumDiskType,
						File_system = partition.EnumSystemType,
						Interface_type = partition.IsExternal
					}, inputPath);
					// The field is set before Start, so even a process that fails to start is
					// disposed by the next StopHelper.
					aiScanProcess = new ManagedProcess();
					if (aiScanProcess.Start(new ProcessStartInfo
					{
						FileName = aiScanExePath,
						WorkingDirectory = Path.GetDirectoryName(aiScanExePath),
						CreateNoWindow = true,
						Arguments = "-f \"" + inputPath + "\""
					}, CreationFlags.NormalPriorityClass))
					{
						// A limiter is created only when a process id is available; the process is
						// then assigned to the new job object.
						if (aiScanProcess.GetProcessId() is { } processId)
						{
							jobLimiter = new JobObjectLimiter();
							jobLimiter.ApplyMemoryLimit(null);
							jobLimiter.AssignProcess(processId);
						}
					}
				}
				catch (Exception ex)
				{
					LogError(ex);
				}
			}
		}
		catch (Exception ex2)
		{
			LogError(ex2);
		}
	}

	/// <summary>
	/// Monitor.Enter with lockTaken makes the finally block release the lock only if it was
	/// acquired.
	/// </summary>
	public static void StopHelper()
	{
		object obj = syncRoot;
		bool lockTaken = false;
		try
		{
			Monitor.Enter(obj, ref lockTaken);
			try
			{
				if (aiScanProcess != null)
				{
					LogInfo("AIScanUI退出。");
					// If Kill or Dispose throws, the exception is swallowed, aiScanProcess stays
					// set, and the limiter below is still disposed.
					aiScanProcess.Kill();
					aiScanProcess.Dispose();
					aiScanProcess = null;
				}
			}
			catch
			{
			}
			jobLimiter?.Dispose();
			jobLimiter = null;
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(obj);
			}
		}
	}

	private sealed partial class TaskContext
	{
		/// <summary>
		/// Both fields go into the JSON line, since Run serializes the whole TaskContext.
		/// </summary>
		public ScanOutcome Context;

		public string Key;

		/// <summary>
		/// Hands the outcome to the log-report helper (started if needed) as one JSON line on its
		/// standard input.
		/// </summary>
		public void Run()
		{
			try
			{
				// Holding syncRoot across the start check and the write keeps concurrent tasks
				// from starting two helpers or interleaving lines.
				lock (syncRoot)
				{
					if (EnsureHelperRunning())
					{
						reportProcess.StandardInput.WriteLine(SerializableHelper.JsonSerialize(this));
						// Flushing sends the line to the helper at once instead of leaving it in
						// the stream buffer.
						reportProcess.StandardInput.Flush();
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
		}
	}
}
