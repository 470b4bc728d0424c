/*
 * Builds a localized display path for a disk entry taken from the second multi-binding value. For
 * three known mount points, the mount-point prefix in the full path is swapped for localized
 * labels. Any other mount point, or an exception, leaves the full path as is. GetDisplayPath is
 * public and static, so it can also be called outside the binding.
 */
namespace App;

using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using SytaRel.Models;

public sealed class MountPathConverter : IMultiValueConverter
{
	/// <summary>
	/// This full-path prefix is checked under the third mount point; when it is present, it is
	/// replaced by two localized labels instead of one.
	/// </summary>
	private static readonly string rootPrefix = StringTable.dpy(2051046636);

	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
	{
		try
		{
			// values[0] is not read, and a whitespace-only result is returned as an empty string.
			if (values != null && values.Length >= 2)
			{
				SytaRel.Models.DiskBase diskBase = values[1] as SytaRel.Models.DiskBase;
				if (diskBase != null)
				{
					string displayPath = GetDisplayPath(diskBase);
					return string.IsNullOrWhiteSpace(displayPath) ? string.Empty : displayPath;
				}
			}
			return string.Empty;
		}
		catch
		{
			return string.Empty;
		}
	}

	public static string GetDisplayPath(SytaRel.Models.DiskBase diskBase)
	{
		if (diskBase == null || diskBase.MountPoint == null || string.IsNullOrWhiteSpace(diskBase.FullPath))
		{
			return string.Empty;
		}
		try
		{
			if (diskBase.MountPoint.Equals(StringTable.dpy(2051046605), StringComparison.OrdinalIgnoreCase))
			{
				// Removes the mount point, splits on backslashes and tests whether the first
				// segment names a FolderType. Enum.TryParse is case-sensitive here and also
				// accepts numeric text.
				string[] array = diskBase.FullPath.Replace(diskBase.MountPoint, string.Empty).Split(new char[1] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
				SytaRel.Models.FolderType item;
				if (array != null && array.Length != 0 && Enum.TryParse<SytaRel.Models.FolderType>(array[0], out item))
				{
					return diskBase.FullPath.Replace(string.Format(StringTable.dpy(2051046621), diskBase.MountPoint, item), string.Concat(LanguageSettings.GetLocalizedString(StringTable.dpy(2051046563)), StringTable.dpy(2051046531), DiskPathConverter.GetFolderTypeName(item)));
				}
				// Replace matches case-sensitively even though the mount point was compared
				// ignoring case, so different casing in FullPath leaves the path unchanged.
				return diskBase.FullPath.Replace(diskBase.MountPoint, LanguageSettings.GetLocalizedString(StringTable.dpy(2051046563)));
			}
			if (diskBase.MountPoint.Equals(StringTable.dpy(2051046539), StringComparison.OrdinalIgnoreCase))
			{
				return diskBase.FullPath.Replace(diskBase.MountPoint, LanguageSettings.GetLocalizedString(StringTable.dpy(2051046555)));
			}
			if (diskBase.MountPoint.Equals(StringTable.dpy(2051046523), StringComparison.OrdinalIgnoreCase))
			{
				if (diskBase.FullPath.StartsWith(rootPrefix))
				{
					return diskBase.FullPath.Replace(rootPrefix, string.Concat(LanguageSettings.GetLocalizedString(StringTable.dpy(2051046475)), StringTable.dpy(2051046531), LanguageSettings.GetLocalizedString(StringTable.dpy(2051046443))));
				}
				return diskBase.FullPath.Replace(diskBase.MountPoint, LanguageSettings.GetLocalizedString(StringTable.dpy(2051046475)));
			}
		}
		catch
		{
		}
		return diskBase.FullPath;
	}

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
	{
		return null;
	}
}
