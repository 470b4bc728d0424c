/*
 * Reports true only for a disk folder at Level 0 whose Count is zero and whose Id is not the root
 * folder id. Any other value, or any exception, yields false.
 */
namespace App;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TS.Language;
using SytaRel.Helper;
using SytaRel.Models;

public sealed class EmptySubfolderConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		try
		{
			SytaRel.Models.DiskFolder diskFolder = value as SytaRel.Models.DiskFolder;
			// The root folder is excluded even when it is empty and top-level.
			if (diskFolder != null && diskFolder.Level == 0 && diskFolder.Count == 0 && diskFolder.Id != SytaRel.Helper.DataParseHelper.FolderRootId)
			{
				return true;
			}
		}
		catch
		{
		}
		return false;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		return System.Windows.Data.Binding.DoNothing;
	}
}
