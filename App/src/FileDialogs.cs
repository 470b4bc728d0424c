/*
 * Shows open-file, multi-open, save and folder pickers for a WPF application. Each picker uses the
 * Windows API Code Pack common dialogs when the platform supports them, otherwise the
 * Microsoft.Win32 dialogs or, for folders, the shell's SHBrowseForFolder. Common dialogs get their
 * owner through ShowDialogOnActiveWindow, while fallback file dialogs are owned by the main
 * window. Four static flags, one per picker, make only that picker's first call start in the
 * Desktop folder. Every exception is logged and turned into an empty result: an empty string, or
 * null from PickFiles.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using App;

public static class FileDialogs
{
    /// <summary>
    /// Cleared by the first PickFile call on either dialog path, so later calls leave the starting
    /// folder unset; being static, it is shared by every caller in the process.
    /// </summary>
    private static bool firstPickFile = true;

    /// <summary>
    /// Same first-call rule as firstPickFile, tracked separately for PickFiles.
    /// </summary>
    private static bool firstPickFiles = true;

    /// <summary>
    /// Consumed only when PickSaveFile gets a null initialDirectory; an explicit directory leaves
    /// it set for a later call.
    /// </summary>
    private static bool firstPickSaveFile = true;

    /// <summary>
    /// Same first-call rule for the common-dialog path of PickFolder; the shell fallback never
    /// reads it.
    /// </summary>
    private static bool firstPickFolder = true;

    /// <summary>
    /// On .NET Framework this attribute lets the catch below also receive corrupted-state
    /// exceptions, such as access violations from native dialog code, so they are logged rather
    /// than ending the process.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static string PickFile(string filter, string title)
    {
        try
        {
            if (CommonFileDialog.IsPlatformSupported)
            {
                // A filter with no '|' yields one element, so array[1] throws; the catch logs it
                // and the method returns an empty string.
                string[] array = filter.Split(new char[]
                {
                    '|'
                });
                using (CommonOpenFileDialog commonOpenFileDialog = new CommonOpenFileDialog())
                {
                    commonOpenFileDialog.Title = title;
                    commonOpenFileDialog.EnsureReadOnly = true;
                    commonOpenFileDialog.EnsureFileExists = true;
                    commonOpenFileDialog.IsFolderPicker = false;
                    commonOpenFileDialog.Multiselect = false;
                    commonOpenFileDialog.Filters.Add(new CommonFileDialogFilter(array[0], array[1]));
                    // Only the first call starts at the Desktop shell folder; later calls leave
                    // the initial folder unset.
                    if (FileDialogs.firstPickFile)
                    {
                        FileDialogs.firstPickFile = false;
                        commonOpenFileDialog.InitialDirectoryShellContainer = (KnownFolders.Desktop as ShellContainer);
                    }
                    if (FileDialogs.ShowDialogOnActiveWindow(commonOpenFileDialog) == CommonFileDialogResult.Ok)
                    {
                        return commonOpenFileDialog.FileName;
                    }
                }
            }
            else
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Title = title,
                    Filter = filter,
                    Multiselect = false,
                    CheckFileExists = true,
                    ReadOnlyChecked = true
                };
                if (FileDialogs.firstPickFile)
                {
                    FileDialogs.firstPickFile = false;
                    openFileDialog.InitialDirectory = SystemInfo.GetSpecialFolderPath(Environment.SpecialFolder.Desktop);
                }
                // ShowDialog returns bool?, so both false and null fall through to the empty
                // result.
                if (openFileDialog.ShowDialog(Application.Current.MainWindow) == true)
                {
                    return openFileDialog.FileName;
                }
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
        return string.Empty;
    }

    [HandleProcessCorruptedStateExceptions]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static string PickSaveFile(Dictionary<string, string> dictionary, string extension, string defaultName, string title, string initialDirectory)
    {
        try
        {
            if (CommonFileDialog.IsPlatformSupported)
            {
                using (CommonSaveFileDialog commonSaveFileDialog = new CommonSaveFileDialog())
                {
                    commonSaveFileDialog.Title = title;
                    commonSaveFileDialog.EnsureReadOnly = true;
                    commonSaveFileDialog.EnsurePathExists = true;
                    commonSaveFileDialog.EnsureValidNames = true;
                    commonSaveFileDialog.DefaultExtension = extension;
                    commonSaveFileDialog.DefaultFileName = defaultName;
                    // Filters are added in sorted key order, which SelectedFileTypeIndex below
                    // relies on to find the chosen filter.
                    foreach (string text in from key in dictionary.Keys
                                            orderby key
                                            select key)
                    {
                        commonSaveFileDialog.Filters.Add(new CommonFileDialogFilter(text, dictionary[text]));
                    }
                    if (initialDirectory != null)
                    {
                        commonSaveFileDialog.InitialDirectory = initialDirectory;
                    }
                    else if (FileDialogs.firstPickSaveFile)
                    {
                        FileDialogs.firstPickSaveFile = false;
                        commonSaveFileDialog.InitialDirectory = SystemInfo.GetSpecialFolderPath(Environment.SpecialFolder.Desktop);
                    }
                    if (FileDialogs.ShowDialogOnActiveWindow(commonSaveFileDialog) == CommonFileDialogResult.Ok)
                    {
                        // SelectedFileTypeIndex is 1-based, hence the -1. E.g. keys CSV and Text
                        // sort as CSV (1), Text (2); choosing Text and typing report.csv returns
                        // report.txt when Text's list starts with txt, because the chosen filter's
                        // first extension replaces the typed one.
                        CommonFileDialogFilter commonFileDialogFilter = commonSaveFileDialog.Filters[commonSaveFileDialog.SelectedFileTypeIndex - 1];
                        return System.IO.Path.ChangeExtension(commonSaveFileDialog.FileName, commonFileDialogFilter.Extensions[0]);
                    }
                }
            }
            else
            {
                StringBuilder stringBuilder = new StringBuilder();
                // Builds one Win32 filter entry per key in the same sorted order; each wraps the
                // dictionary value twice in strings from RuntimeGuard.dpy, so keys never appear in
                // this dialog.
                using (IEnumerator<string> sortedKeys = (from key in dictionary.Keys
                                                          orderby key
                                                          select key).GetEnumerator())
                {
                    string filterKey;
                    while (sortedKeys.MoveNext())
                    {
                        filterKey = sortedKeys.Current;
                        stringBuilder.Append(RuntimeGuard.dpy(2051038090) + dictionary[filterKey] + RuntimeGuard.dpy(2051030509) + dictionary[filterKey] + RuntimeGuard.dpy(2051030971));
                    }
                }
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Title = title;
                saveFileDialog.Filter = stringBuilder.ToString().TrimEnd(new char[]
                {
                    '|'
                });
                saveFileDialog.CheckPathExists = true;
                saveFileDialog.DefaultExt = extension;
                saveFileDialog.FileName = defaultName;
                if (initialDirectory != null)
                {
                    saveFileDialog.InitialDirectory = initialDirectory;
                }
                else if (FileDialogs.firstPickSaveFile)
                {
                    FileDialogs.firstPickSaveFile = false;
                    saveFileDialog.InitialDirectory = SystemInfo.GetSpecialFolderPath(Environment.SpecialFolder.Desktop);
                }
                // Unlike the common-dialog path, the returned name keeps the extension the user
                // typed or the one DefaultExt supplied.
                if (saveFileDialog.ShowDialog(Application.Current.MainWindow) == true)
                {
                    return saveFileDialog.FileName;
                }
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
        return string.Empty;
    }

    [HandleProcessCorruptedStateExceptions]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static string[] PickFiles(string filter, string title)
    {
        try
        {
            if (CommonFileDialog.IsPlatformSupported)
            {
                string[] array = filter.Split(new char[]
                {
                    '|'
                });
                using (CommonOpenFileDialog commonOpenFileDialog = new CommonOpenFileDialog())
                {
                    commonOpenFileDialog.Title = title;
                    commonOpenFileDialog.EnsureReadOnly = true;
                    commonOpenFileDialog.EnsureFileExists = true;
                    commonOpenFileDialog.IsFolderPicker = false;
                    commonOpenFileDialog.Multiselect = true;
                    commonOpenFileDialog.Filters.Add(new CommonFileDialogFilter(array[0], array[1]));
                    if (FileDialogs.firstPickFiles)
                    {
                        FileDialogs.firstPickFiles = false;
                        commonOpenFileDialog.InitialDirectoryShellContainer = (KnownFolders.Desktop as ShellContainer);
                    }
                    if (FileDialogs.ShowDialogOnActiveWindow(commonOpenFileDialog) == CommonFileDialogResult.Ok)
                    {
                        // FileNames is copied into a new array so the result outlives the disposed
                        // dialog object.
                        return commonOpenFileDialog.FileNames.ToArray<string>();
                    }
                }
            }
            else
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Title = title,
                    Filter = filter,
                    Multiselect = true,
                    CheckFileExists = true,
                    ReadOnlyChecked = true
                };
                if (FileDialogs.firstPickFiles)
                {
                    FileDialogs.firstPickFiles = false;
                    openFileDialog.InitialDirectory = SystemInfo.GetSpecialFolderPath(Environment.SpecialFolder.Desktop);
                }
                if (openFileDialog.ShowDialog(Application.Current.MainWindow) == true)
                {
                    return openFileDialog.FileNames;
                }
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
        return null;
    }

    [HandleProcessCorruptedStateExceptions]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static string PickFolder()
    {
        // startIn first holds the dialog title, then the timestamp that names the probe folder.
        string startIn;
        try
        {
            if (CommonFileDialog.IsPlatformSupported)
            {
                using (CommonOpenFileDialog commonOpenFileDialog = new CommonOpenFileDialog())
                {
                    string @string = LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051030516));
                    startIn = @string;
                    commonOpenFileDialog.Title = startIn;
                    commonOpenFileDialog.IsFolderPicker = true;
                    commonOpenFileDialog.EnsurePathExists = true;
                    commonOpenFileDialog.EnsureValidNames = true;
                    commonOpenFileDialog.EnsureReadOnly = true;
                    // Restricts the picker to file-system folders and keeps the pick out of the
                    // recent-items list.
                    commonOpenFileDialog.AllowNonFileSystemItems = false;
                    commonOpenFileDialog.AddToMostRecentlyUsedList = false;
                    commonOpenFileDialog.Multiselect = false;
                    if (FileDialogs.firstPickFolder)
                    {
                        FileDialogs.firstPickFolder = false;
                        commonOpenFileDialog.InitialDirectoryShellContainer = (KnownFolders.Desktop as ShellContainer);
                    }
                    if (FileDialogs.ShowDialogOnActiveWindow(commonOpenFileDialog) != CommonFileDialogResult.Ok)
                    {
                        return string.Empty;
                    }
                    try
                    {
                        // A path that is not rooted, or that starts with the prefix from
                        // RuntimeGuard.dpy, gets a warning whose message depends on whether
                        // NavigateToken is the default ScanTask.
                        if (System.IO.Path.IsPathRooted(commonOpenFileDialog.FileName) && !commonOpenFileDialog.FileName.StartsWith(RuntimeGuard.dpy(2051046531)))
                        {
                            // The length check applies only while NavigateToken is ScanTask.Scan;
                            // in other modes a long path goes on to the write probe, where a
                            // PathTooLongException shows the same warning.
                            if (MainViewModel.Instance.NavigateToken == ScanTask.Scan && PathManager.IsPathTooLong(commonOpenFileDialog.FileName))
                            {
                                DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051042713)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032720)), null, NoticeType.Warn);
                            }
                            else
                            {
                                string folder = commonOpenFileDialog.FileName;
                                // Creates and removes a subfolder named by the current time, using
                                // a format from RuntimeGuard.dpy, to confirm new directories can
                                // be made here; if creation fails, for example for lack of access,
                                // the generic catch warns and the folder is not returned.
                                DateTime now = DateTime.Now;
                                string timeFormat = RuntimeGuard.dpy(2051042881);
                                startIn = now.ToString(timeFormat);
                                string probeFolder = System.IO.Path.Combine(folder, startIn);
                                System.IO.Directory.CreateDirectory(probeFolder);
                                // Directory.Delete without recursion removes only an empty folder;
                                // if a non-empty folder with the timestamp name already existed,
                                // it throws and the pick is rejected with the generic warning.
                                System.IO.Directory.Delete(probeFolder);
                                return commonOpenFileDialog.FileName;
                            }
                        }
                        else
                        {
                            DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString((MainViewModel.Instance.NavigateToken == default(ScanTask) ? RuntimeGuard.dpy(2051030486) : RuntimeGuard.dpy(2051042790))), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032720)), null, NoticeType.Warn);
                        }
                    }
                    catch (System.IO.PathTooLongException)
                    {
                        // Same message as the ScanTask.Scan length check, so both ways of
                        // detecting an overlong path read alike.
                        DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051042713)), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032720)), null, NoticeType.Warn);
                    }
                    catch (Exception)
                    {
                        // Any other failure, including the probe, shows the same warning as a path
                        // that is not rooted or has the rejected prefix.
                        DialogHelper.ShowImageMessage(LanguageSettings.GetLocalizedString((MainViewModel.Instance.NavigateToken == default(ScanTask) ? RuntimeGuard.dpy(2051030486) : RuntimeGuard.dpy(2051042790))), LanguageSettings.GetLocalizedString(RuntimeGuard.dpy(2051032720)), null, NoticeType.Warn);
                    }
                }
            }
            else
            {
                // The shell fallback has no owner window (IntPtr.Zero) and skips the rooted,
                // length and write checks of the common-dialog path.
                BufferDescriptor browseInfo = default(BufferDescriptor);
                browseInfo.Handle = IntPtr.Zero;
                browseInfo.Flags = 1u;
                // A zero pointer means the user cancelled, which falls through to the empty
                // result.
                IntPtr lpItemIDList = NativeMethods2.SHBrowseForFolder(ref browseInfo);
                if (lpItemIDList != IntPtr.Zero)
                {
                    // The buffer holds MAX_PATH (260) wide characters and is freed right after it
                    // is read. The ID list comes from COM memory, so it is released with
                    // FreeCoTaskMem.
                    IntPtr pathBuffer = Marshal.AllocHGlobal(260 * 2);
                    NativeMethods2.SHGetPathFromIDList(lpItemIDList, pathBuffer);
                    string selectedPath = Marshal.PtrToStringAuto(pathBuffer);
                    Marshal.FreeHGlobal(pathBuffer);
                    Marshal.FreeCoTaskMem(lpItemIDList);
                    return selectedPath;
                }
            }
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex);
        }
        // Reached on cancel, after any rejected folder and after a logged exception.
        return string.Empty;
    }

    /// <summary>
    /// Owns the dialog by the application's first active window, so it opens modal to the window
    /// the user is in; with no active window, such as while the app is in the background, it is
    /// shown without an owner.
    /// </summary>
    private static CommonFileDialogResult ShowDialogOnActiveWindow(CommonFileDialog dialog)
    {
        Window window = (from candidate in Application.Current.Windows.OfType<Window>()
                         where candidate.IsActive
                         select candidate).FirstOrDefault<Window>();
        if (window == null)
        {
            return dialog.ShowDialog();
        }
        return dialog.ShowDialog(window);
    }
}

public static partial class NativeMethods2
{
    /// <summary>
    /// Binds the Unicode export SHBrowseForFolderW, which returns a pointer to an item ID list, or
    /// zero when the user cancels.
    /// </summary>
    [DllImport("shell32.dll", EntryPoint = "SHBrowseForFolderW", CharSet = CharSet.Unicode)]
    public static extern IntPtr SHBrowseForFolder(ref BufferDescriptor lpbi);
}
