/*
 * Gathers facts about the Windows host and offers small helpers built on them: OS platform and
 * version strings, drive enumeration and free-space lookup, working-set size, special folder
 * paths, hex digests, and parallelism settings. The platform is detected once in the static
 * constructor and cached in a field that GetPlatformName and GetPlatformCode read. ListDrives is
 * the single drive scanner, and both space-finding methods rank its results by free space. The
 * fixed-drive list is filled only by the first FindDriveForSpace call, so GetFixedDrives returns
 * null until then. The processor count is cached on the first GetProcessorCount call and reused by
 * CreateParallelOptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Win32;


public static partial class SystemInfo
{
	#region 操作系统
	/// <summary>
	/// 系统类型
	/// </summary>
	private static PlatformVersion platform = PlatformVersion.Win10;

	/// <summary>
	/// Runs once before any static member is used, so GetPlatform always sees the detected value,
	/// or the Win10 default if detection threw.
	/// </summary>
	[SecurityCritical]
	static SystemInfo()
	{
		DetectPlatform();
	}

	/// <summary>
	/// 获取系统类型
	/// </summary>
	/// <returns></returns>
	public static PlatformVersion GetPlatform()
	{
		return platform;
	}

	/// <summary>
	/// 设置系统类型
	/// </summary>
	/// <param name="value"></param>
	private static void SetPlatform(PlatformVersion value)
	{
		SystemInfo.platform = value;
	}

	/// <summary>
	/// 检查系统类型
	/// </summary>
	private static void DetectPlatform()
	{
		try
		{
			var version = Environment.OSVersion.Version;
			// Major 6 and below maps by minor version: 6.1 and lower is Win7, 6.2 is Win8, and any
			// other minor is Win8_1.
			if (version.Major <= 6)
			{
				if (version.Minor <= 1)
				{
					SetPlatform(PlatformVersion.Win7);
				}
				else if (version.Minor == 2)
				{
					SetPlatform(PlatformVersion.Win8);
				}
				else
				{
					SetPlatform(PlatformVersion.Win8_1);
				}
			}
			else
			{
				// Any major above 6 is split by build number: 10.0.19045 gives Win10 and
				// 10.0.22631 gives Win11.
				SetPlatform(version.Build < 22000 ? PlatformVersion.Win10 : PlatformVersion.Win11);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// 获取系统安装路径
	/// </summary>
	/// <returns></returns>
	public static string ReadMachineValue()
	{
		try
		{
			// Returns the registry value as a string. A missing key or value throws inside the
			// try, and the method then returns an empty string.
			using (var localMachine = Registry.LocalMachine)
			{
				using (var registryKey = localMachine.OpenSubKey(RuntimeGuard.dpy(2051015719), false))
				{
					return registryKey.GetValue(RuntimeGuard.dpy(2051015693)).ToString();
				}
			}
		}
		catch
		{
		}
		return string.Empty;
	}

	/// <summary>
	/// 获取当前进程工作内存
	/// </summary>
	/// <returns></returns>
	public static long GetWorkingSetBytes()
	{
		try
		{
			// Reports the working set, not private bytes. Returns 0 if the process query fails.
			var privateBytes = Process.GetCurrentProcess().WorkingSet64;
			return privateBytes;
		}
		catch
		{
		}
		return 0;
	}

	/// <summary>
	/// 本地磁盘
	/// </summary>
	private static List<DriveInfoModel> fixedDrives = null;

	/// <summary>
	/// 获取本地磁盘
	/// </summary>
	/// <returns></returns>
	public static List<DriveInfoModel> GetFixedDrives()
	{
		return fixedDrives;
	}
	#endregion

	#region 获取磁盘指定空间信息
	/// <summary>
	/// 获取磁盘指定空间信息
	/// </summary>
	/// <param name="requiredSize"></param>
	/// <param name="missingSize"></param>
	/// <param name="excludedPath"></param>
	/// <returns></returns>
	public static string FindDriveForSpace(ulong requiredSize, out ulong missingSize, string excludedPath)
	{
		missingSize = 0u;
		try
		{
			// Builds the fixed-drive list once and caches it in the shared field. Later calls
			// reuse the cached free-space figures rather than measuring again.
			if (SystemInfo.fixedDrives == null)
			{
				SystemInfo.fixedDrives = ListDrives(VolumeInfoMode.Space, new List<DriveType>
				{
					DriveType.Fixed
				});
			}
			if (SystemInfo.fixedDrives.Count == 0)
			{
				return string.Empty;
			}
			// With one drive, excludedPath is ignored and that drive is returned even when it is
			// short of space. Only missingSize signals the shortfall.
			if (SystemInfo.fixedDrives.Count == 1)
			{
				if (SystemInfo.fixedDrives[0].GetFreeSpace() < requiredSize)
				{
					missingSize = requiredSize - SystemInfo.fixedDrives[0].GetFreeSpace();
				}
				return SystemInfo.fixedDrives[0].GetRootPath();
			}
			// Tries drives from most to least free space and skips any drive whose letter starts
			// excludedPath, compared case-insensitively. The first drive that passes the write
			// probe wins. If that drive is short, every later drive is short too.
			foreach (var driveInfo in SystemInfo.fixedDrives.OrderByDescending((DriveInfoModel item) => item.GetFreeSpace()))
			{
				if (excludedPath == null || !excludedPath.StartsWith(driveInfo.Letter, StringComparison.OrdinalIgnoreCase))
				{
					try
					{
						// Creating and deleting a directory with a fresh GUID name proves the root
						// is writable. If this fails, the catch moves on to the next drive.
						var path = Path.Combine(driveInfo.GetRootPath(), Guid.NewGuid().ToString(RuntimeGuard.dpy(2051041836)));
						Directory.CreateDirectory(path);
						Directory.Delete(path, true);
						// The shortfall is the gap between need and free space: 10 GB required
						// with 4 GB free gives a missingSize of 6 GB, and the drive is still
						// returned.
						if (driveInfo.GetFreeSpace() < requiredSize)
						{
							missingSize = requiredSize - driveInfo.GetFreeSpace();
						}
						return driveInfo.GetRootPath();
					}
					catch
					{
					}
				}
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051015711));
		}
		return string.Empty;
	}
	#endregion

	#region 获取磁盘空间信息
	/// <summary>
	/// 获取磁盘空间信息
	/// </summary>
	/// <param name="requiredSize"></param>
	/// <param name="missingSize"></param>
	/// <param name="excludedPath"></param>
	/// <returns></returns>
	public static string FindDriveForSpaceFallback(ulong requiredSize, out ulong missingSize, string excludedPath)
	{
		missingSize = 0u;
		try
		{
			// Unlike FindDriveForSpace, this scans every ready drive type on each call and never
			// touches the cached fixed-drive list.
			var list = SystemInfo.ListDrives(VolumeInfoMode.Space, null);
			if (list.Count == 0)
			{
				return string.Empty;
			}
			if (list.Count == 1)
			{
				if (list[0].GetFreeSpace() < requiredSize)
				{
					missingSize = requiredSize - list[0].GetFreeSpace();
				}
				return list[0].GetRootPath();
			}
			foreach (var driveInfo in from item in list
				orderby item.GetFreeSpace() descending
				select item)
			{
				if (excludedPath == null || !excludedPath.StartsWith(driveInfo.Letter, StringComparison.OrdinalIgnoreCase))
				{
					try
					{
						var path = Path.Combine(driveInfo.GetRootPath(), Guid.NewGuid().ToString(RuntimeGuard.dpy(2051041836)));
						Directory.CreateDirectory(path);
						Directory.Delete(path, true);
						if (driveInfo.GetFreeSpace() < requiredSize)
						{
							missingSize = requiredSize - driveInfo.GetFreeSpace();
						}
						return driveInfo.GetRootPath();
					}
					catch
					{
					}
				}
			}
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051015711));
		}
		return string.Empty;
	}
	#endregion

	#region 获取硬盘信息
	/// <summary>
	/// 获取硬盘信息
	/// </summary>
	/// <param name="mode"></param>
	/// <param name="driveTypes"></param>
	/// <returns></returns>
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	public static List<DriveInfoModel> ListDrives(VolumeInfoMode mode, List<DriveType> driveTypes)
	{
		var list = new List<DriveInfoModel>();
		try
		{
			// Walks single ASCII bytes from the first byte of one RuntimeGuard.dpy string to the
			// first byte of another, inclusive, and treats each byte as a drive letter.
			for (var b = Encoding.ASCII.GetBytes(RuntimeGuard.dpy(2051016176))[0]; b <= Encoding.ASCII.GetBytes(RuntimeGuard.dpy(2051016131))[0]; b += 1)
			{
				var letter = Encoding.ASCII.GetString(new byte[]
				{
					b
				});
				// Each letter has its own catch, so one failing drive does not end the scan.
				try
				{
					var path = letter + RuntimeGuard.dpy(2051016184);
					if (Directory.Exists(path))
					{
						var driveInfo = new DriveInfo(path);
						if (driveInfo.IsReady)
						{
							var driveType = driveInfo.DriveType;
							if (driveInfo.DriveType != DriveType.NoRootDirectory)
							{
								// Types are filtered only when a non-empty list is given. A null
								// or empty list keeps every ready drive with a root directory and
								// skips the USB check.
								if (driveTypes != null && driveTypes.Count > 0)
								{
									if (!driveTypes.Contains(driveType))
									{
										continue;
									}
									if (driveType == DriveType.Fixed)
									{
										try
										{
											// A fixed drive that DiskDevice reports as USB is
											// reclassified as Removable. It is then kept only if
											// Removable is also requested. If the device check
											// throws, the drive stays Fixed.
											using (var diskDevice = new TS.Common.Helper.DiskDrive.DiskDevice(RuntimeGuard.dpy(2051040642) + letter + RuntimeGuard.dpy(2051040663), true))
											{
												if (diskDevice.IsUSB())
												{
													driveType = DriveType.Removable;
													if (!driveTypes.Contains(driveType))
													{
														continue;
													}
												}
											}
										}
										catch
										{
										}
									}
								}
								var value = new DriveInfoModel
								{
									Letter = letter
								};
								value.SetDriveType(driveType);
								var item = value;
								// Format mode fills the label and drive format, Space mode fills
								// the sizes, and All mode fills both. Any other mode adds the item
								// with only its letter and type.
								if (mode == VolumeInfoMode.Format)
								{
									item.VolumeName = driveInfo.VolumeLabel;
									item.SetFolderPath(driveInfo.DriveFormat);
								}
								else if (mode == VolumeInfoMode.Space)
								{
									ulong freeBytes;
									ulong totalNumberOfBytes;
									ulong totalNumberOfFreeBytes;
									// If GetDiskFreeSpaceEx returns false, the size fields stay
									// unset and the drive is still added.
									if (NativeMethods2.GetDiskFreeSpaceEx(path, out freeBytes, out totalNumberOfBytes, out totalNumberOfFreeBytes))
									{
										item.SetFreeSpace(freeBytes);
										item.SetUsedSpace(totalNumberOfFreeBytes);
										item.TotalSize = totalNumberOfBytes;
									}
								}
								else if (mode == VolumeInfoMode.All)
								{
									item.VolumeName = driveInfo.VolumeLabel;
									item.SetFolderPath(driveInfo.DriveFormat);
									ulong free;
									ulong total;
									ulong totalFree;
									if (NativeMethods2.GetDiskFreeSpaceEx(path, out free, out total, out totalFree))
									{
										item.SetFreeSpace(free);
										item.SetUsedSpace(totalFree);
										item.TotalSize = total;
									}
								}
								list.Add(item);
							}
						}
					}
				}
				catch
				{
				}
			}
		}
		catch
		{
		}
		return list;
	}
	#endregion

	#region 后台执行
	/// <summary>
	/// Runs the command line through a hidden cmd.exe and waits for it.
	/// </summary>
	private static void RunCommand(string command, out int exitCode)
	{
		// cmd.exe /C runs the command line and exits. The call blocks until the process ends.
		using (var process = Process.Start(new ProcessStartInfo("cmd.exe", "/C " + command) { CreateNoWindow = true, UseShellExecute = false }))
		{
			process.WaitForExit();
			exitCode = process.ExitCode;
		}
	}

	public static void RunInBackground(string command)
	{
		if (string.IsNullOrWhiteSpace(command))
		{
			return;
		}
		// Fire-and-forget: the caller never sees the exit code. Start or wait failures are only
		// logged with an empty message.
		Task.Factory.StartNew(delegate()
		{
			var exitCode = -1;
			try
			{
				SystemInfo.RunCommand(command, out exitCode);
			}
			catch (Exception exception)
			{
				ProcessHelper.LogError(exception, string.Empty);
			}
		});
	}
	#endregion

	#region 计算文件MD5值(小写)
	/// <summary>
	/// 计算文件MD5值(小写)
	/// </summary>
	/// <param name="filePath"></param>
	/// <returns></returns>
	public static string HashFileMd5(string filePath)
	{
		// Returns an empty string for a missing file or on any read or hash error, which is
		// logged.
		if (!File.Exists(filePath))
		{
			return string.Empty;
		}
		try
		{
			var stringBuilder = new StringBuilder();
			using (FileStream fileStream = File.OpenRead(filePath))
			{
				using (var md5 = MD5.Create())
				{
					var hash = md5.ComputeHash(fileStream);
					for (var i = 0; i < hash.Length; i++)
					{
						// Each hash byte is formatted with the same format string, and the final
						// ToLowerInvariant makes the digest lowercase whatever case that format
						// produces.
						stringBuilder.Append(hash[i].ToString(RuntimeGuard.dpy(2051016139), NumberFormatInfo.InvariantInfo));
					}
				}
			}
			return stringBuilder.ToString().ToLowerInvariant();
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex);
		}
		return string.Empty;
	}
	#endregion

	#region 计算字符串MD5值(小写)
	/// <summary>
	/// 计算字符串MD5值(小写)
	/// </summary>
	/// <param name="str"></param>
	/// <returns></returns>
	public static string HashStringMd5(string str)
	{
		// A null or empty input returns an empty string. On a hashing error the input itself is
		// returned, not an empty string.
		if (string.IsNullOrEmpty(str))
		{
			return string.Empty;
		}
		try
		{
			var stringBuilder = new StringBuilder();
			using (var md5 = MD5.Create())
			{
				var bytes = Encoding.UTF8.GetBytes(str);
				var hash = md5.ComputeHash(bytes, 0, bytes.Length);
				for (var i = 0; i < hash.Length; i++)
				{
					stringBuilder.Append(hash[i].ToString(RuntimeGuard.dpy(2051016139), NumberFormatInfo.InvariantInfo));
				}
			}
			return stringBuilder.ToString().ToLowerInvariant();
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051016146));
		}
		return str;
	}
	#endregion

	#region 计算字符串SHA256值(小写)
	/// <summary>
	/// 计算字符串SHA256值(小写)
	/// </summary>
	/// <param name="str"></param>
	/// <returns></returns>
	public static string HashStringSha256(string str)
	{
		try
		{
			var stringBuilder = new StringBuilder();
			// A null str makes GetBytes throw. The catch logs it and the method returns an empty
			// string.
			var bytes = Encoding.UTF8.GetBytes(str);
			using (var sHA256Managed = SHA256.Create())
			{
				foreach (var b in sHA256Managed.ComputeHash(bytes))
				{
					stringBuilder.Append(b.ToString(RuntimeGuard.dpy(2051016139), NumberFormatInfo.InvariantInfo));
				}
			}
			return stringBuilder.ToString().ToLowerInvariant();
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051016119));
		}
		return string.Empty;
	}
	#endregion

	#region HMACSHA256加密
	/// <summary>
	/// HMACSHA256加密
	/// </summary>
	/// <param name="src">需要加密的文本</param>
	/// <param name="key">密钥</param>
	/// <returns></returns>
	public static string ComputeHmacSha256(string src, string key)
	{
		try
		{
			var stringBuilder = new StringBuilder();
			// The key and message are both UTF-8 encoded. A null key or src throws, and the method
			// returns an empty string.
			var bytes = Encoding.UTF8.GetBytes(key);
			var bytes2 = Encoding.UTF8.GetBytes(src);
			using (var hMACSHA = new HMACSHA256(bytes))
			{
				foreach (var b in hMACSHA.ComputeHash(bytes2))
				{
					stringBuilder.Append(b.ToString(RuntimeGuard.dpy(2051016139), NumberFormatInfo.InvariantInfo));
				}
			}
			return stringBuilder.ToString().ToLowerInvariant();
		}
		catch (Exception ex)
		{
			ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051016119));
		}
		return string.Empty;
	}
	#endregion

	#region 获取客户端操作系统信息
	/// <summary>
	/// 获取客户端操作系统信息
	/// </summary>
	/// <returns></returns>
	public static string GetPlatformDescription()
	{
		var version = SystemInfo.GetOsVersionString();
		// A blank version string is replaced by a fixed RuntimeGuard.dpy string. The 64-bit suffix
		// is added only on a 64-bit OS, and the 32-bit case adds nothing.
		version = ((string.IsNullOrWhiteSpace(version) ? RuntimeGuard.dpy(2051016066) : version));
		var bitness = (Environment.Is64BitOperatingSystem ? RuntimeGuard.dpy(2051016087) : string.Empty);
		return RuntimeGuard.dpy(2051016032) + version + bitness + RuntimeGuard.dpy(2051016001);
	}

	public static string GetOsVersionString()
	{
		try
		{
			var registryKey = Registry.LocalMachine.OpenSubKey(RuntimeGuard.dpy(2051015952), false);
			if (registryKey == null)
			{
				return Environment.OSVersion.Version.ToString(2);
			}
			// Parses the registry value as a Version and keeps two parts, so "10.0.1" becomes
			// "10.0". A missing value or parse error falls through to the Environment version
			// below.
			return Version.Parse(registryKey.GetValue(RuntimeGuard.dpy(2051017421)).ToString()).ToString(2);
		}
		catch (Exception)
		{
		}
		try
		{
			return Environment.OSVersion.Version.ToString(2);
		}
		catch (Exception)
		{
		}
		return string.Empty;
	}
	#endregion

	#region 获取管理对象实例数量
	public static int CountManagementInstances()
	{
		try
		{
			// Counts the instances of the named management class. Any failure returns 1, while a
			// successful query can still return 0.
			return new ManagementClass(RuntimeGuard.dpy(2051017432)).GetInstances().Count;
		}
		catch
		{
		}
		return 1;
	}
	#endregion

	#region 获取系统线程数量
	/// <summary>
	/// 线程数
	/// </summary>
	private static int processorCount = 0;

	/// <summary>
	/// 获取系统线程数量
	/// </summary>
	/// <param name="threadPriority">线程优先级</param>
	/// <returns></returns>
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	public static int GetProcessorCount(int threadPriority)
	{
		// The count is computed once, and later calls return it whatever threadPriority they pass.
		if (SystemInfo.processorCount > 0)
		{
			return SystemInfo.processorCount;
		}
		try
		{
			// The processor count is divided by threadPriority: 8 processors and a threadPriority
			// of 2 give 4. A threadPriority of 0 throws and is caught, leaving 0.
			var count = Environment.ProcessorCount / threadPriority;
			SystemInfo.processorCount = count;
		}
		catch
		{
		}
		// Any result below 2 is raised to 1 and cached: 8 / -2 = -4 becomes 1. The cache is
		// therefore always at least 1 after the first call.
		var result = (SystemInfo.processorCount > 1) ? SystemInfo.processorCount : 1;
		SystemInfo.processorCount = result;
		return result;
	}
	#endregion

	#region 获取线程并行选项
	/// <summary>
	/// 获取线程并行选项
	/// </summary>
	/// <param name="threadPriority">线程优先级</param>
	/// <returns></returns>
	public static ParallelOptions CreateParallelOptions(int threadPriority)
	{
		var parallelOptions = new ParallelOptions
		{
			CancellationToken = CancellationToken.None
		};
		// The parallel limit comes from the cached processor count, so only the first
		// threadPriority seen by GetProcessorCount counts. The token never cancels.
		parallelOptions.MaxDegreeOfParallelism = SystemInfo.GetProcessorCount(threadPriority);
		parallelOptions.TaskScheduler = TaskScheduler.Default;
		return parallelOptions;
	}
	#endregion


	#region 获取特殊路径
	/// <summary>
	/// 获取特殊路径
	/// </summary>
	/// <param name="folder"></param>
	/// <returns></returns>
	public static string GetSpecialFolderPath(Environment.SpecialFolder folder)
	{
		try
		{
			var path = Environment.GetFolderPath(folder);
			// The registry is read only when Environment.GetFolderPath returns a blank path.
			if (!string.IsNullOrWhiteSpace(path))
			{
				return path;
			}
			// Only the five folders listed below have a registry fallback. Any other folder
			// returns the blank path from GetFolderPath. A missing key or value yields null, not
			// an empty string.
			using (var registryKey = Registry.CurrentUser.OpenSubKey(RuntimeGuard.dpy(2051017404), false))
			{
				switch (folder)
				{
				case Environment.SpecialFolder.LocalApplicationData:
					path = (registryKey?.GetValue(RuntimeGuard.dpy(2051017285))?.ToString());
					break;
				case Environment.SpecialFolder.Desktop:
					path = (registryKey?.GetValue(RuntimeGuard.dpy(2051017297))?.ToString());
					break;
				case Environment.SpecialFolder.Personal:
					path = (registryKey?.GetValue(RuntimeGuard.dpy(2051017255))?.ToString());
					break;
				case Environment.SpecialFolder.Fonts:
					path = (registryKey?.GetValue(RuntimeGuard.dpy(2051017268))?.ToString());
					break;
				case Environment.SpecialFolder.ApplicationData:
					path = (registryKey?.GetValue(RuntimeGuard.dpy(2051017272))?.ToString());
					break;
				}
			}
			return path;
		}
		catch
		{
		}
		return string.Empty;
	}
	#endregion

	#region 获取系统名称
	/// <summary>
	/// 获取系统名称
	/// </summary>
	/// <returns></returns>
	public static string GetPlatformName()
	{
		var name = string.Empty;
		// Maps the cached platform to its display string. An unlisted enum value returns an empty
		// string.
		switch (SystemInfo.GetPlatform())
		{
		case PlatformVersion.Win7:
			name = RuntimeGuard.dpy(2051017230);
			break;
		case PlatformVersion.Win8:
			name = RuntimeGuard.dpy(2051017696);
			break;
		case PlatformVersion.Win8_1:
			name = RuntimeGuard.dpy(2051017722);
			break;
		case PlatformVersion.Win10:
			name = RuntimeGuard.dpy(2051017694);
			break;
		case PlatformVersion.Win11:
			name = RuntimeGuard.dpy(2051017651);
			break;
		}
		return name;
	}
	#endregion

	#region 获取系统名称(前缀)
	/// <summary>
	/// 获取系统名称(前缀)
	/// </summary>
	/// <returns></returns>
	public static string GetPlatformCode()
	{
		var code = string.Empty;
		// Same mapping as GetPlatformName but to a shorter code string per platform. An unlisted
		// value returns an empty string.
		switch (SystemInfo.GetPlatform())
		{
		case PlatformVersion.Win7:
			code = RuntimeGuard.dpy(2051017620);
			break;
		case PlatformVersion.Win8:
			code = RuntimeGuard.dpy(2051017572);
			break;
		case PlatformVersion.Win8_1:
			code = RuntimeGuard.dpy(2051017588);
			break;
		case PlatformVersion.Win10:
			code = RuntimeGuard.dpy(2051017542);
			break;
		case PlatformVersion.Win11:
			code = RuntimeGuard.dpy(2051017553);
			break;
		}
		return code;
	}
	#endregion
}
