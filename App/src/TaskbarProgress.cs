/*
 * Drives the tray progress panel and the main window's taskbar button, and launches a helper
 * executable from the entry assembly's folder for side jobs. StartLongRunning must run first: its
 * continuation calls ShowPanel on the UI thread, which captures the dispatcher's synchronization
 * context and the TaskbarItemInfo. Until then, the update methods drop their work, because they
 * read those static fields and do nothing while they are null. Each helper launch passes a mode
 * number from 1 to 5 as the first format argument; modes 1 to 4 base64-encode their text
 * arguments, while mode 5 passes them as given.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using App;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Utils;

/// <summary>
/// 进度条
/// </summary>
public static class TaskbarProgress
{
	/// <summary>
	/// The main window's taskbar button, set when the panel is shown; null before that, when the
	/// taskbar updates below do nothing.
	/// </summary>
	private static TaskbarItemInfo _taskbarItemInfo;

	/// <summary>
	/// UI context used to marshal tray and taskbar updates, set when the panel is shown; before
	/// that, updates are dropped.
	/// </summary>
	private static SynchronizationContext _syncContext;

	/// <summary>
	/// Tray panel shown in the main window's layout grid; replaced on each ShowPanel call.
	/// </summary>
	private static TrayIconPanel processBar;

	/// <summary>
	/// Last values handed to the setters, kept so that unchanged values are not posted again.
	/// </summary>
	private static TaskbarItemProgressState _taskbarItemProgressState;

	private static double _taskbarItemProgressValue;

	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	public static void StartLongRunning()
	{
		Task<bool> task = null;
		// The task does no work; it only provides a continuation that then dispatches ShowPanel
		// onto the UI thread.
		task = Task.Factory.StartNew(() =>
		{
			return true;
		}, TaskCreationOptions.LongRunning);
		task.ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
		{
			try
			{
				var taskState = task?.Result;
				// The result is always true here, so the panel is shown unless the main window is
				// not a MainWindow or has no LayoutGrid.
				if (taskState.HasValue && taskState.Value)
				{
					Application.Current.Dispatcher.Invoke(() =>
					{
						var grid = (Application.Current.MainWindow as MainWindow)?.LayoutGrid;
						if (grid != null)
						{
							ShowPanel(grid);
						}
					});
				}
			}
			catch (Exception ex)
			{
				ProcessHelper.LogError(ex);
			}
		});
	}

	public static void RestartApp(int state)
	{
		string msg = null, currentExe = null;
		try
		{
			// Mode 1 passes the restart state and the base64 of the app title. This process exits
			// with code 0 only when the launch succeeded, and any error is ignored, so the app
			// keeps running.
			var msgEnCode = Convert.ToBase64String(Encoding.UTF8.GetBytes(AppInfo.Instance.Title));
			var exeEnCode = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), RuntimeGuard.dpy(2051078355));
			msg = msgEnCode;
			currentExe = exeEnCode;
			using (var process = new ManagedProcess())
			{
				if (process.Start(new ProcessStartInfo
				{
					FileName = currentExe,
					WorkingDirectory = Path.GetDirectoryName(currentExe),
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden,
					Arguments = string.Format(RuntimeGuard.dpy(2051078315), 1, state, msg)
				}, CreationFlags.NormalPriorityClass))
				{
					Environment.Exit(0);
				}
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// 功能：获取设备信息
	/// </summary>
	/// <returns></returns>
	public static List<DeviceInfo> LoadDevices()
	{
		var tempFileName = string.Empty;
		try
		{
			// The helper in mode 2 receives the temp file path as base64, and this method waits
			// without limit for it to finish before reading the file.
			tempFileName = Path.GetTempFileName();
			var fileEnCode = Convert.ToBase64String(Encoding.UTF8.GetBytes(tempFileName));
			var exeDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			var exeEnCode = Path.Combine(exeDir, RuntimeGuard.dpy(2051078355));
			using (var process = new ManagedProcess())
			{
				if (process.Start(new ProcessStartInfo
				{
					FileName = exeEnCode,
					WorkingDirectory = Path.GetDirectoryName(exeEnCode),
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden,
					Arguments = string.Format(RuntimeGuard.dpy(2051037461), 2, fileEnCode)
				}, CreationFlags.NormalPriorityClass))
				{
					process.WaitForever();
				}
			}
			using (var filStream = new FileStream(tempFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (var streamReader = new StreamReader(filStream, Encoding.UTF8))
			{
				// A null or empty list from the parser is returned as it is; any exception returns
				// an empty list instead.
				var deviceList = streamReader.ReadToEnd().JsonDerialize<List<DeviceInfo>>();
				if (deviceList != null && deviceList.Count > 0)
				{
					foreach (var device in deviceList)
					{
						// Name is appended to DisplayName and the ends are trimmed: " USB " and
						// "Disk " give "USB Disk".
						device.DisplayName = (device.DisplayName + device.Name).Trim();
					}
				}
				return deviceList;
			}
		}
		catch (Exception)
		{
			return new List<DeviceInfo>();
		}
		finally
		{
			// The temp file is shredded on every path, whether the call succeeds or fails.
			FileSystemTools.ShredFile(tempFileName);
		}
	}

	/// <param name="oVer">旧版本号</param>
	/// <param name="nVer">新版本号</param>
	/// <returns></returns>
	public static int RunCommandString(string oVer, string nVer)
	{
		string currentExe = null;
		try
		{
			// Mode 3 passes both version strings base64-encoded.
			var oVerEnCode = Convert.ToBase64String(Encoding.UTF8.GetBytes(oVer));
			var nVerEnCode = Convert.ToBase64String(Encoding.UTF8.GetBytes(nVer));
			var currentExeEnCode = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), RuntimeGuard.dpy(2051078355));
			currentExe = currentExeEnCode;
			using (var limiter = new JobObjectLimiter())
			using (var process = new ManagedProcess())
			{
				if (process.Start(new ProcessStartInfo
				{
					FileName = currentExe,
					WorkingDirectory = Path.GetDirectoryName(currentExe),
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden,
					Arguments = string.Format(RuntimeGuard.dpy(2051078315), 3, oVerEnCode, nVerEnCode)
				}, CreationFlags.NormalPriorityClass))
				{
					// The memory cap is applied only after the start, then the process joins the
					// job. Its exit code becomes the result, and -1 means the start failed or an
					// exception was logged.
					limiter.ApplyMemoryLimit(RuntimeGuard.dpy(2051078277));
					limiter.AssignProcess(process.GetProcessId().Value);
					process.WaitForever();
					return (int)process.GetExitCode();
				}
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex);
		}
		return -1;
	}

	/// <param name="compressType"></param>
	/// <param name="content"></param>
	/// <returns></returns>
	public static int RunCommandWithId(int compressType, string content)
	{
		string currentExe = null;
		try
		{
			// compressType travels as its four raw bytes in base64: on a little-endian machine, 1
			// becomes 01 00 00 00, which encodes as AQAAAA==.
			var msgEnCode = Convert.ToBase64String(BitConverter.GetBytes(compressType));
			var contentEnCode = Convert.ToBase64String(Encoding.UTF8.GetBytes(content));
			var currentExeEnCode = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), RuntimeGuard.dpy(2051078355));
			currentExe = currentExeEnCode;
			using (var limiter = new JobObjectLimiter())
			using (var process = new ManagedProcess())
			{
				if (process.Start(new ProcessStartInfo
				{
					FileName = currentExe,
					WorkingDirectory = Path.GetDirectoryName(currentExe),
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden,
					Arguments = string.Format(RuntimeGuard.dpy(2051078315), 4, msgEnCode, contentEnCode)
				}, CreationFlags.NormalPriorityClass))
				{
					limiter.ApplyMemoryLimit(RuntimeGuard.dpy(2051078277));
					limiter.AssignProcess(process.GetProcessId().Value);
					process.WaitForever();
					return (int)process.GetExitCode();
				}
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex);
		}
		return -1;
	}

	/// <param name="productName"></param>
	/// <param name="content"></param>
	/// <returns></returns>
	public static int RunTool(string productName, string content)
	{
		string currentExe = null;
		try
		{
			// Mode 5 passes productName and content as given, without base64.
			var currentExeEnCode = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), RuntimeGuard.dpy(2051078355));
			currentExe = currentExeEnCode;
			using (var limiter = new JobObjectLimiter())
			using (var process = new ManagedProcess())
			{
				if (process.Start(new ProcessStartInfo
				{
					FileName = currentExe,
					WorkingDirectory = Path.GetDirectoryName(currentExe),
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden,
					Arguments = string.Format(RuntimeGuard.dpy(2051078315), 5, productName, content)
				}, CreationFlags.NormalPriorityClass))
				{
					limiter.ApplyMemoryLimit(RuntimeGuard.dpy(2051078277));
					limiter.AssignProcess(process.GetProcessId().Value);
					process.WaitForever();
					return (int)process.GetExitCode();
				}
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex);
		}
		return -1;
	}

	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	public static void InvokeUpdate()
	{
		try
		{
			if (processBar == null)
			{
				return;
			}
			var context = _syncContext;
			// Send runs the update synchronously on the UI thread, unlike the Post in the methods
			// below; it applies a default TrayStateMessage.
			context?.Send(state =>
			{
				processBar.ApplyState(new TrayStateMessage());
			}, null);
		}
		catch
		{
		}
	}

	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	public static void PostUpdate()
	{
		try
		{
			if (processBar == null)
			{
				return;
			}
			var context = _syncContext;
			context?.Post(state =>
			{
				// Posted asynchronously; Ret 2 is passed to the panel.
				processBar.ApplyState(new TrayStateMessage
				{
					Ret = 2
				});
			}, null);
		}
		catch
		{
		}
	}

	private static void ShowPanel(Grid grid)
	{
		// A previous panel is removed and its tray icon disposed before the new panel is made.
		if (processBar != null)
		{
			grid.Children.Remove(processBar);
			processBar.trayIcon.Dispose();
		}
		// Captured here, so all later tray and taskbar updates run on this grid's dispatcher.
		_syncContext = new System.Windows.Threading.DispatcherSynchronizationContext(grid.Dispatcher);
		// Reuses the window's TaskbarItemInfo, or creates one if the window has none.
		_taskbarItemInfo = Application.Current.MainWindow.TaskbarItemInfo ?? (Application.Current.MainWindow.TaskbarItemInfo = new TaskbarItemInfo());
		processBar = new TrayIconPanel();
		// Shares the main window's DataContext so that bindings see the same data.
		processBar.DataContext = Application.Current.MainWindow.DataContext;
		processBar.trayIcon.Text = GetTitle();
		grid.Children.Add(processBar);
		Panel.SetZIndex(processBar, 0);
	}

	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	public static void PostRefresh()
	{
		try
		{
			if (processBar == null)
			{
				return;
			}
			var context = _syncContext;
			context?.Post(state =>
			{
				// Ret carries ComponentInfo's Try_again value to the panel.
				processBar.ApplyState(new TrayStateMessage
				{
					Ret = ComponentInfo.Instance.Try_again
				});
			}, null);
		}
		catch
		{
		}
	}

	/// <summary>
	/// 功能：进度条标题
	/// </summary>
	/// <returns></returns>
	internal static string GetTitle()
	{
		// Three branding cases, each choosing its text by whether DiskScanner is scanning; the
		// last two cases look up localized strings.
		if (AppInfo.Instance.IsNXZ)
		{
			if (!DiskScanner.Instance.IsScaning)
			{
				return AppInfo.Instance.Title;
			}
			return AppInfo.Instance.Title + RuntimeGuard.dpy(2051078289);
		}
		else if (AppInfo.Instance.IsUltFone)
		{
			if (!DiskScanner.Instance.IsScaning)
			{
				return LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051078250));
			}
			return LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051078223));
		}
		else 
		{
			if (!DiskScanner.Instance.IsScaning)
			{
				return LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051078178));
			}
			return LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051078202));
		}
	}

	/// <summary>
	/// 获取或设置指定taskbar按钮类型
	/// </summary>
	public static TaskbarItemProgressState GetProgressState()
	{
		return _taskbarItemProgressState;
	}

	public static void SetProgressState(TaskbarItemProgressState value)
	{
		// Only a changed value is cached and forwarded. A value set before ShowPanel is cached but
		// not shown, and setting that same value again later posts nothing.
		if (_taskbarItemProgressState != value)
		{
			_taskbarItemProgressState = value;
			UpdateProgressState(value);
		}
	}

	/// <summary>
	/// 获取或设置任务条进度
	/// </summary>
	public static double GetProgressValue()
	{
		return _taskbarItemProgressValue;
	}

	public static void SetProgressValue(double value)
	{
		// Same rule as SetProgressState: equal values are ignored.
		if (_taskbarItemProgressValue != value)
		{
			_taskbarItemProgressValue = value;
			UpdateProgressValue(value);
		}
	}

	/// <summary>
	/// 设置任务条按钮类型.
	/// </summary>
	/// <param name="value"></param>
	private static void UpdateProgressState(TaskbarItemProgressState value)
	{
		try
		{
			var context = _syncContext;
			// The context is read before this check; without a TaskbarItemInfo nothing happens,
			// and without a context the Post is skipped.
			if (_taskbarItemInfo == null)
			{
				return;
			}
			context?.Post(state =>
			{
				_taskbarItemInfo.ProgressState = value;
			}, null);
		}
		catch
		{
		}
	}

	/// <summary>
	/// 设置任务条进度.
	/// </summary>
	/// <param name="value"></param>
	private static void UpdateProgressValue(double value)
	{
		try
		{
			var context = _syncContext;
			if (_taskbarItemInfo == null)
			{
				return;
			}
			// Posted so that the assignment runs on the UI thread, whatever thread called the
			// setter.
			context?.Post(state =>
			{
				_taskbarItemInfo.ProgressValue = value;
			}, null);
		}
		catch
		{
		}
	}
}
