/*
 * Implements a WPF multi-value converter that turns a root folder string (values[0]) and a scanned
 * DiskBase item (values[1]) into display path text. BuildPathText chooses BuildTypeFolderPath for
 * type folders and BuildFilePath for files. Both join segments with the same RuntimeGuard string
 * and take localized category names from GetFolderTypeName. A missing item, an empty result or any
 * failure leaves the binding target untouched.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using SytaRel.Helper;
using SytaRel.Models;

public sealed class DiskPathConverter : IMultiValueConverter
{
    public  object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        DiskBase diskBase = null;
        // With fewer than two values, or a non-DiskBase at index 1, Binding.DoNothing keeps the
        // target's current value instead of clearing it.
        if (values != null && values.Length >= 2)
        {
            var dataItem = values[1] as DiskBase;
            diskBase = dataItem;
        }
        if (diskBase == null)
        {
            return Binding.DoNothing;
        }
        // A non-string values[0] becomes null, BuildPathText returns empty, and the converter
        // again does nothing.
        var folder = BuildPathText(diskBase, values[0] as string);
        if (!string.IsNullOrEmpty(folder))
        {
            return folder;
        }
        return Binding.DoNothing;
    }

    /// <summary>
    /// Returns empty for a null item, an empty folder, or any exception thrown while building the
    /// path.
    /// </summary>
    public static string BuildPathText(DiskBase file, string folder)
    {
        if (file == null || string.IsNullOrEmpty(folder))
        {
            return string.Empty;
        }
        try
        {
            var path = file.IsTypeFolder ? BuildTypeFolderPath(file, folder) : BuildFilePath(file, folder);
            return path;
        }
        catch
        {
            // ignored
        }
        return string.Empty;
    }

    private static string BuildTypeFolderPath(DiskBase file, string folder)
    {
        var pathsb = new StringBuilder();
        pathsb.Append(folder + RuntimeGuard.DecodeString(2051046531));
        // Plain folders nest under their parent's category: root, parent category, name when
        // ParentId is in TypeFolderDic, else root then name. Any other type folder is a category
        // itself: root then its localized name.
        if (file.FolderType == FolderType.普通文件夹)
        {
            // Checking ContainsKey first avoids the indexer's missing-key exception; a null entry
            // also skips the category segment.
            var typeFoloder = DataParseHelper.TypeFolderDic.ContainsKey(file.ParentId) ? DataParseHelper.TypeFolderDic[file.ParentId] : null;
            if (typeFoloder != null)
            {
                pathsb.Append(GetFolderTypeName(typeFoloder.FolderType) + RuntimeGuard.DecodeString(2051046531));
            }
            pathsb.Append(file.FileName);
        }
        else
        {
            pathsb.Append(GetFolderTypeName(file.FolderType));
        }
        return pathsb.ToString();
    }

    private static string BuildFilePath(DiskBase file, string folder)
    {
        var pathsb = new StringBuilder();
        // Every file path starts with root and category; a type with no case in GetFolderTypeName
        // gives an empty category, leaving two joining strings side by side.
        pathsb.Append(folder + RuntimeGuard.DecodeString(2051046531)
            + GetFolderTypeName(file.FolderType) + RuntimeGuard.DecodeString(2051046531));
        // APK files sit directly under their category; documents that are DiskFile items get an
        // extra document-type segment from ScanType; all others are grouped by Extension.
        if (file.FolderType == FolderType.APK文件夹)
        {
            pathsb.Append(file.FileName);
        }
        else if (file.FolderType == FolderType.Document && file is DiskFile diskfile)
        {
            pathsb.Append(DataParseHelper.GetDocType(diskfile.ScanType) + RuntimeGuard.DecodeString(2051046531) + file.FileName);
        }
        else
        {
            pathsb.Append(file.Extension + RuntimeGuard.DecodeString(2051046531) + file.FileName);
        }
        return pathsb.ToString();
    }

    /// <summary>
    /// Returns localized text for the ten listed types and an empty string for any other, including
    /// 普通文件夹.
    /// </summary>
    public static string GetFolderTypeName(FolderType folderType)
    {
        var folder = string.Empty;
        switch (folderType)
        {
            case FolderType.CVideo:
                folder = App.LanguageSettings.GetLocalizedString(RuntimeGuard.DecodeString(2051039776));
                break;
            case FolderType.BPhoto:
                folder = App.LanguageSettings.GetLocalizedString(RuntimeGuard.DecodeString(2051039749));
                break;
            case FolderType.Document:
                folder = App.LanguageSettings.GetLocalizedString(RuntimeGuard.DecodeString(2051039771));
                break;

            case FolderType.EAudio:
                folder = App.LanguageSettings.GetLocalizedString(RuntimeGuard.DecodeString(2051040251));
                break;
            case FolderType.微信:
                folder = App.LanguageSettings.GetLocalizedString(RuntimeGuard.DecodeString(2051040220));
                break;
            case FolderType.QQ文件夹:
                folder = App.LanguageSettings.GetLocalizedString(RuntimeGuard.DecodeString(2051040177));
                break;
            case FolderType.抖音文件夹:
                folder = App.LanguageSettings.GetLocalizedString(RuntimeGuard.DecodeString(2051040148));
                break;
            case FolderType.FArchive:
                folder = App.LanguageSettings.GetLocalizedString(RuntimeGuard.DecodeString(2051040110));
                break;
            case FolderType.Exe:
                folder = App.LanguageSettings.GetLocalizedString(RuntimeGuard.DecodeString(2051040077));
                break;
            case FolderType.APK文件夹:
                folder = App.LanguageSettings.GetLocalizedString(RuntimeGuard.DecodeString(2051040033));
                break;
            default:
                break;
        }
        return folder;
    }

    // 无反向转换
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        return null;
    }
}
