using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using App;
using SytaRel.Helper;
using SytaRel.Models;
using ValbeRia.Models;

/// <summary>
/// The dialogs behind DialogHelper's calls.
/// </summary>
public static partial class DialogHelper
{
    private static bool RefreshStateCore()
    {
        return AboutDialog.ShowAbout();
    }

    private static bool IsFeatureEnabledCore()
    {
        return ConfirmDialog.ShowConfirm();
    }

    private static bool MarkUserResearchCore()
    {
        return ShowSurvey();
    }

    private static bool IsSubscribedCore()
    {
        return PurchaseFlow.HasEntitlement();
    }

    private static void RunOnUiCore()
    {
        Application.Current?.MainWindow?.Activate();
    }

    /// <summary>
    /// The window the user works in owns a new dialog.
    /// </summary>
    private static bool IsPreferredOwner(Window window)
    {
        return window.IsActive;
    }

    /// <summary>
    /// Shown on the notice thread while the main window is minimized; its button brings the main
    /// window back.
    /// </summary>
    private static void OnPostedWhileMinimized(object state)
    {
        NotificationWindow.ShowNotification(AppInfo.Instance.Title, string.Empty, AppInfo.Instance.Title, () =>
            TS.MvvmLight.Threading.DispatcherHelper.AsyncRunOnUI(() =>
            {
                Application.Current.MainWindow.WindowState = WindowState.Normal;
                Application.Current.MainWindow.Activate();
            }));
    }

    private static List<DiskFile> LoadScanFiles()
    {
        return DataParseHelper.FileDic.Values.ToList();
    }

    private static ImageSource GetNoticeImage(NoticeType kind)
    {
        return Application.Current.Resources[RuntimeGuard.dpy(2051016860) + kind.ToString()] as ImageSource;
    }

    private sealed partial class FlagHolder
    {
        /// <summary>
        /// The flag says stop unless the user confirms going on with every file.
        /// </summary>
        internal void ReadFlag()
        {
            Flag = !ConfirmDialog3.ShowModal();
        }
    }

    private sealed partial class RepairParams
    {
        internal bool Confirm()
        {
            return MessageDialog2.Show(FolderPath, FileName, Suffix, Location, GetRepairImage(Kind, default(NoticeType)));
        }
    }

    private sealed partial class RepairParamsWithPath
    {
        internal bool Confirm()
        {
            return MessageDialog2.Show(FolderPath, FileName, Suffix, Location, GetRepairImage(Kind, Option));
        }
    }

    private sealed partial class RepairOptions
    {
        internal bool Confirm()
        {
            return MessageDialog2.Show(FolderPath, FileName, Suffix, null, GetRepairImage(Kind, Option));
        }
    }

    private sealed partial class MessageParams
    {
        internal void Show()
        {
            if (Predicate != null && !Predicate())
            {
                return;
            }
            Succeeded = RunWithBackdrop(() => MessageDialog2.Show(Title, Body, Caption, null, GetNoticeImage(Kind)));
        }
    }

    private sealed partial class ConfirmParams
    {
        internal void Show()
        {
            if (Predicate != null && !Predicate())
            {
                return;
            }
            Result = RunWithBackdrop(() => MessageDialog.ShowMessage(Title, Body, Caption, GetNoticeImage(Kind)));
        }
    }
}

/// <summary>
/// Checks that a partition's disk can be read before the partition opens; StateChanged tells the
/// check is done.
/// </summary>
public sealed class DiskDiagnosisViewModel
{
    private EventHandler stateChanged;

    public DiskDiagnosisViewModel(DiskPartition partition)
    {
        Partition = partition;
    }

    public DiskPartition Partition { get; }

    public bool IsReadable { get; private set; }

    public void AddStateChangedHandler(EventHandler handler) => stateChanged += handler;

    public void RemoveStateChangedHandler(EventHandler handler) => stateChanged -= handler;

    public void BeginLoad()
    {
        System.Threading.Tasks.Task.Run(() =>
        {
            IsReadable = DiskScanner.Instance.FindDiskByIndex(Partition.DiskIndex) != null;
            TS.MvvmLight.Threading.DispatcherHelper.AsyncRunOnUI(() => stateChanged?.Invoke(this, EventArgs.Empty));
        });
    }
}

/// <summary>
/// The upgrade offer: confirmed, it opens the purchase page for the offer's place.
/// </summary>
public static class UpgradePromptWindow
{
    public static void Show(PromoCategory category, PromoPlacement origin, ulong id, ulong timestamp, Action onComplete)
    {
        if (ConfirmDialog.ShowConfirm())
        {
            AnalyticsReporter2.ReportBuyClick(category, origin);
            PurchaseFlow.OpenPurchaseLink(origin, NavigationAction.None);
        }
        onComplete?.Invoke();
    }
}

public static partial class DialogHelper
{
    /// <summary>
    /// The repair parameter a large file gets, so the engine repairs it in its release mode.
    /// </summary>
    public const string Release = "Release";
}
