using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;

public static class DiskConfigStore
{
	private static string languageKey = RuntimeGuard.dpy(2051021947);

	private static bool guidMatched = false;

	private static readonly string configFileName = RuntimeGuard.dpy(2051066695);

	public static string GetLanguageKey()
	{
		return DiskConfigStore.languageKey;
	}

	private static void SetLanguageKey(string languageKey)
	{
		DiskConfigStore.languageKey = languageKey;
	}

	public static bool IsGuidMatched()
	{
		return DiskConfigStore.guidMatched;
	}

	private static void SetGuidMatched(bool matched)
	{
		DiskConfigStore.guidMatched = matched;
	}

	/// <summary>
	/// Best effort: every failure is logged and swallowed, so callers get no signal that the file
	/// was not written.
	/// </summary>
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[HandleProcessCorruptedStateExceptions]
	public static void WriteConfig(string rootPath)
	{
		try
		{
			// The file name is stored Base64-encoded and decoded here. ScanDrivesForConfig must
			// decode it the same way.
			string peConfigFile = Path.Combine(rootPath, Encoding.UTF8.GetString(Convert.FromBase64String(DiskConfigStore.configFileName)));
			// A failed delete is ignored. WriteAllText below then overwrites the file or fails
			// into the outer catch.
			try
			{
				if (File.Exists(peConfigFile))
				{
					File.Delete(peConfigFile);
				}
			}
			catch
			{
			}
			// The device path is built from the first character of rootPath, so rootPath must
			// begin with a drive letter.
			using (TS.Common.Helper.DiskDrive.DiskDevice localMachineDiskDevice = new TS.Common.Helper.DiskDrive.DiskDevice(RuntimeGuard.dpy(2051040642) + rootPath.Substring(0, 1) + RuntimeGuard.dpy(2051040663), true))
			{
				string data = SytaRel.Helper.SerializableHelper.JsonSerialize(new SytaRel.Models.PEConfigInfo
				{
					PEGuid = localMachineDiskDevice.QueryDiskFixGuid(),
					PELanguageKey = TS.Language.LanguageService.Instance.RegLanName
				});
				// The JSON is Base64-wrapped, so the reader must strip Base64 before parsing.
				string data1 = Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
				File.WriteAllText(peConfigFile, data1, Encoding.UTF8);
			}
		}
		catch (Exception exception)
		{
			ProcessHelper.LogError(exception);
		}
	}

	/// <summary>
	/// Checks each fixed drive in turn. If several drives hold the file, the last one read decides
	/// the language key and match flag.
	/// </summary>
	public static void ScanDrivesForConfig()
	{
		try
		{
			foreach (DriveInfo driveInfo in DriveInfo.GetDrives().Where(new Func<DriveInfo, bool>(e => e.DriveType == DriveType.Fixed)))
			{
				string peConfigFile = Path.Combine(driveInfo.RootDirectory.FullName, Encoding.UTF8.GetString(Convert.FromBase64String(DiskConfigStore.configFileName)));
				if (!File.Exists(peConfigFile))
				{
					continue;
				}
				SytaRel.Models.PEConfigInfo peconfigInfo = SytaRel.Helper.SerializableHelper.JsonDerialize<SytaRel.Models.PEConfigInfo>(Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(peConfigFile, Encoding.UTF8))));
				// The language key is set before the GUID check, so it is taken even when the disk
				// does not match.
				DiskConfigStore.SetLanguageKey(peconfigInfo.PELanguageKey);
				using (TS.Common.Helper.DiskDrive.DiskDevice diskDevice = new TS.Common.Helper.DiskDrive.DiskDevice(RuntimeGuard.dpy(2051040642) + driveInfo.RootDirectory.FullName.Substring(0, 1) + RuntimeGuard.dpy(2051040663), true))
				{
					// Compared ignoring case, so the stored GUID may differ in letter case from
					// the queried one.
					DiskConfigStore.SetGuidMatched(diskDevice.QueryDiskFixGuid().Equals(peconfigInfo.PEGuid, StringComparison.OrdinalIgnoreCase));
				}
				ProcessHelper.LogInfo(RuntimeGuard.dpy(2051066656) + peconfigInfo.PEGuid + RuntimeGuard.dpy(2051066686) + DiskConfigStore.GetLanguageKey());
			}
		}
		catch (Exception exception)
		{
			ProcessHelper.LogError(exception);
		}
	}
}
