using System;
using System.Windows.Data;
using SytaRel.Helper;
using SytaRel.Models;

namespace App
{
	/// <summary>
	/// 磁盘根目录判断
	/// </summary>
	public sealed class DiskFolderRootConverter : IValueConverter
	{
		#region IValueConverter 成员

		/// <summary>
		/// 是否为根目录
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Any exception while reading the folder is swallowed and reported as not a root.
			try
			{
				if (value is DiskFolder diskFolder)
				{
					// Only top-level folders can be roots; deeper levels always return false.
					if (diskFolder.Level == 0)
					{
						// A root is recognised either by the shared root id or by a name equal to
						// its mount point.
						if (diskFolder.Id == DataParseHelper.FolderRootId || diskFolder.MountPoint == diskFolder.FileName)
						{
							return true;
						}
					}
				}
			}
			catch
			{
				// ignored
			}
			return false;
		}

		/// <summary>
		/// 不支持反向转换
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only; writes from the target are ignored.
			return Binding.DoNothing;
		}

		#endregion
	}
}
