/*
 * Takes the files whose screen result is checkout and sorts them into four buckets: by media type,
 * by known folder, by End status, and everything else. The known-folder list holds the desktop, an
 * empty slot, a registry value with environment variables expanded, and Personal. Their positions
 * are the folder indexes. AnyFileMatches answers whether any file would fall in one of the first
 * three buckets.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System;
using System.Linq;

#nullable enable
internal static class FileScanner {
	/// <summary>
	/// Returns a new list in the dictionary's enumeration order. An empty dictionary gives an empty
	/// list.
	/// </summary>
	internal static List<SytaRel.Models.DiskFile> GetScannableFiles() => SytaRel.Helper.DataParseHelper.FileDic.Values.Where(static file => file.FileScreenResult == SytaRel.Models.DeviceDiscSearchViewResultType.checkout).ToList();
	/// <summary>
	/// Returns on the first file that matches. Known folders are read from the registry at most
	/// once per call, and only when a file fails the type and status tests, so an empty list
	/// returns false without touching the registry.
	/// </summary>
	internal static bool AnyFileMatches(List<SytaRel.Models.DiskFile> files) {
		SytaRel.Models.DiskFile? current = null;
		string[]? folders = null;
		foreach (SytaRel.Models.DiskFile file in files) {
			current = file;
			if (current == null) {
				continue;
			}
			if (GetTypeIndex(SytaRel.Helper.Filter.FilterConverter.GetFilterFileType(current)) >= 0 || SytaRel.Helper.Filter.FilterConverter.GetFilterFileStatus(current) == SytaRel.Models.Filter.FilterFileStatusType.End) {
				return true;
			}
			folders ??= GetKnownFolders();
			if (GetFolderIndex(current, folders) >= 0) {
				return true;
			}
		}
		return false;
	}



	internal static DiskFileBuckets BuildDefaultSet() => BuildFileSet(GetScannableFiles());
	internal static DiskFileBuckets BuildFileSet(List<SytaRel.Models.DiskFile> files) {
		// The fourth bucket takes only files that fall in no type, no folder and no deleted
		// status group, and a file can land in several of the first three.
		DiskFileBuckets buckets = new(files);
		string[] folders = GetKnownFolders();

		foreach (SytaRel.Models.DiskFile file in files) {
			// A non-negative result selects the slot: 0 photo, 1 video, 2 document, 3 audio.
			int typeIndex = GetTypeIndex(SytaRel.Helper.Filter.FilterConverter.GetFilterFileType(file));
			if (typeIndex >= 0) {
				buckets.GetFirstBucket().AddFile(file, typeIndex);
			}

			int folderIndex = GetFolderIndex(file, folders);
			if (folderIndex >= 0) {
				buckets.GetSecondBucket().AddFile(file, folderIndex);
			}

			if (SytaRel.Helper.Filter.FilterConverter.GetFilterFileStatus(file) == SytaRel.Models.Filter.FilterFileStatusType.End) {
				// -1 is passed because this bucket has no slots.
				buckets.GetThirdBucket().AddFile(file, -1);
			}

			if (typeIndex < 0 && folderIndex < 0 && SytaRel.Helper.Filter.FilterConverter.GetFilterFileStatus(file) != SytaRel.Models.Filter.FilterFileStatusType.End) {
				buckets.GetFourthBucket().AddFile(file, -1);
			}
		}
		return buckets;
	}

	/// <summary>
	/// Document and DocumentEx share slot 2. Every other type gives -1.
	/// </summary>
	private static int GetTypeIndex(SytaRel.Models.Filter.FilterFileType fileType) {
		return fileType switch {
			SytaRel.Models.Filter.FilterFileType.Photo => 0,
			SytaRel.Models.Filter.FilterFileType.Video => 1,
			SytaRel.Models.Filter.FilterFileType.Document or SytaRel.Models.Filter.FilterFileType.DocumentEx => 2,
			SytaRel.Models.Filter.FilterFileType.Audio => 3,
			_ => -1,
		};
	}

	private static int GetFolderIndex(SytaRel.Models.DiskFile file, string[] folders) {
		// Files with these scan types never get a folder index, even when their path lies under a
		// known folder.
		if (file.ScanType == SytaRel.Models.FileScanType.StandardCopy || file.ScanType == SytaRel.Models.FileScanType.Text || file.ScanType == SytaRel.Models.FileScanType.FastCopy || file.ScanType == SytaRel.Models.FileScanType.Pdf) {
			return -1;
		}
		string fullPath = file.FullPath;
		if (string.IsNullOrWhiteSpace(fullPath)) {
			return -1;
		}
		// The longest matching folder wins. If a path sits under both a folder and a subfolder of
		// it, the subfolder's index is returned. On equal lengths the earlier index is kept
		// because the comparison is strict.
		int index = -1;
		int length = 0;
		for (int i = 0; i < folders.Length; i++) {
			if (IsUnderFolder(fullPath, folders[i]) && folders[i].Length > length) {
				index = i;
				length = folders[i].Length;
			}
		}
		if (index >= 0) {
			return index;
		}
		// Index 1 holds an empty string that IsUnderFolder never matches, so a path gets 1 only
		// through this substring fallback.
		if (fullPath.IndexOf(RuntimeGuard.dpy(2051022430), StringComparison.OrdinalIgnoreCase) < 0 && fullPath.IndexOf(RuntimeGuard.dpy(2051022389), StringComparison.OrdinalIgnoreCase) < 0) {
			return -1;
		}
		return 1;
	}
	private static bool IsUnderFolder(string fullPath, string folder) {
		if (string.IsNullOrWhiteSpace(folder)) {
			return false;
		}
		// Appending a backslash stops "C:\Data" from matching "C:\Database\x". It also means a
		// path equal to the folder itself, or one written with forward slashes, does not match.
		string path = folder.TrimEnd('\\', '/') + '\\';
		return fullPath.StartsWith(path, StringComparison.OrdinalIgnoreCase);
	}

	private static string[] GetKnownFolders() {
		RegistryKey? registryKey = null;
		string text = string.Empty;
		try {
			// If this fails, the error is logged and the third folder stays empty, so it matches
			// no path.
			registryKey = Registry.CurrentUser.OpenSubKey(RuntimeGuard.dpy(2051022340));
			text = Environment.ExpandEnvironmentVariables(registryKey?.GetValue(RuntimeGuard.dpy(2051022792))?.ToString() ?? string.Empty);
		} catch (Exception exception) {
			ProcessHelper.LogError(exception, RuntimeGuard.dpy(2051022783));
		} finally {
			registryKey?.Dispose();
		}
		return new string[] {
			Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
			string.Empty,
			text,
			Environment.GetFolderPath(Environment.SpecialFolder.Personal)
		};
	}
}
#nullable restore
