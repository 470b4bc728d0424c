// Stand-in for Microsoft.WindowsAPICodePack (Dialogs, Shell), which no registry serves: the
// common open/save/folder dialogs the program shows, handed on to the Windows Forms dialogs
// (which show the same Vista-style shell dialogs).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellContainer
    {
        internal ShellContainer(string path)
        {
            Path = path;
        }

        internal string Path { get; }
    }

    public static class KnownFolders
    {
        public static ShellContainer Desktop => new ShellContainer(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
    }
}

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    using Microsoft.WindowsAPICodePack.Shell;

    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonFileDialogFilter
    {
        /// <summary>extensionList: extensions separated by ';' or ',', with or without "*.".</summary>
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            Extensions = new Collection<string>(extensionList.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim().TrimStart('*').TrimStart('.')).ToList());
        }

        public string DisplayName { get; }

        public Collection<string> Extensions { get; }

        internal string ToFormsFilter()
        {
            string patterns = string.Join(";", Extensions.Select(e => "*." + e));
            return DisplayName + "|" + patterns;
        }
    }

    public abstract class CommonFileDialog : IDisposable
    {
        /// <summary>The shell dialogs exist from Windows Vista (6.0) on.</summary>
        public static bool IsPlatformSupported => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;

        public string Title { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public bool AddToMostRecentlyUsedList { get; set; } = true;
        public string InitialDirectory { get; set; }
        public ShellContainer InitialDirectoryShellContainer { get; set; }
        public List<CommonFileDialogFilter> Filters { get; } = new List<CommonFileDialogFilter>();
        public string FileName { get; protected set; }

        protected string StartFolder => InitialDirectoryShellContainer?.Path ?? InitialDirectory;

        public CommonFileDialogResult ShowDialog()
        {
            return Show(null);
        }

        public CommonFileDialogResult ShowDialog(Window window)
        {
            return Show(window == null ? null : new OwnerHandle(new WindowInteropHelper(window).Handle));
        }

        protected abstract CommonFileDialogResult Show(Forms.IWin32Window owner);

        protected static CommonFileDialogResult ToResult(Forms.DialogResult result)
        {
            return result == Forms.DialogResult.OK ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }

        public void Dispose()
        {
        }

        private sealed class OwnerHandle : Forms.IWin32Window
        {
            public OwnerHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }
        public IEnumerable<string> FileNames { get; private set; } = new string[0];

        protected override CommonFileDialogResult Show(Forms.IWin32Window owner)
        {
            if (IsFolderPicker)
            {
                using (var dialog = new Forms.FolderBrowserDialog { Description = Title, UseDescriptionForTitle = true, InitialDirectory = StartFolder ?? string.Empty, ShowNewFolderButton = !EnsureReadOnly })
                {
                    CommonFileDialogResult result = ToResult(dialog.ShowDialog(owner));
                    FileName = dialog.SelectedPath;
                    FileNames = new[] { dialog.SelectedPath };
                    return result;
                }
            }
            using (var dialog = new Forms.OpenFileDialog { Title = Title, Multiselect = Multiselect, CheckFileExists = EnsureFileExists, CheckPathExists = EnsurePathExists, ReadOnlyChecked = EnsureReadOnly, AddToRecent = AddToMostRecentlyUsedList, InitialDirectory = StartFolder ?? string.Empty, Filter = string.Join("|", Filters.Select(f => f.ToFormsFilter())) })
            {
                CommonFileDialogResult result = ToResult(dialog.ShowDialog(owner));
                FileName = dialog.FileName;
                FileNames = dialog.FileNames;
                return result;
            }
        }
    }

    public class CommonSaveFileDialog : CommonFileDialog
    {
        public string DefaultExtension { get; set; }
        public string DefaultFileName { get; set; }

        /// <summary>1-based, like the shell dialog's.</summary>
        public int SelectedFileTypeIndex { get; private set; } = 1;

        protected override CommonFileDialogResult Show(Forms.IWin32Window owner)
        {
            using (var dialog = new Forms.SaveFileDialog { Title = Title, DefaultExt = DefaultExtension ?? string.Empty, FileName = DefaultFileName ?? string.Empty, CheckPathExists = EnsurePathExists, InitialDirectory = StartFolder ?? string.Empty, Filter = string.Join("|", Filters.Select(f => f.ToFormsFilter())) })
            {
                CommonFileDialogResult result = ToResult(dialog.ShowDialog(owner));
                FileName = dialog.FileName;
                SelectedFileTypeIndex = dialog.FilterIndex;
                return result;
            }
        }
    }
}
