/*
 * Backs a guide page whose commands toggle two info panels, open help links and open file-repair
 * entries, reporting an analytics event for most clicks. Every command takes an object parameter
 * and pattern-matches it against SourceKind, RepairType or MediaCategory, so a parameter of any
 * other type does nothing. The file-repair path branches on
 * AppInfo.Instance.HasFileRepairSubProduct: when it is set, the click is reported and navigation
 * goes through UpdateViewModel; otherwise a RepairType opens the in-app repair page and a
 * MediaCategory opens a FAQ link. The two bool properties notify bindings only on real changes.
 */
using System;
using System.Collections.Generic;
using App;
using ValbeRia.Models;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TSCommon;

/// <summary>
/// 死机电脑页面的vm
/// </summary>
public sealed class MenuGuideViewModel : ViewModelBase
{
    /// <summary>
    /// Backing flags for the two panel toggles; both are false until the first toggle.
    /// </summary>
    private bool _displayEnVideo;
    private bool _displayCrashPC;
    /// <summary>
    /// Created once with this view model and exposed read-only through FileRepairLauncher, so
    /// bindings always see the same instance.
    /// </summary>
    private readonly UpdateViewModel _fileRepairLauncher = new UpdateViewModel();

    public MenuGuideViewModel()
    {
    }

    /// <summary>
    /// 显示死机电脑说明页面的命令
    /// </summary>
    public DelegateCommand<object> ExecuteGetStart => new DelegateCommand<object>(AbortOrShowStep);

    /// <summary>
    /// Expression-bodied command properties build a new DelegateCommand on every read, so two reads
    /// return distinct instances.
    /// </summary>
    public DelegateCommand<object> ExecuteOnlineGuide => new DelegateCommand<object>(ShowMoreSpecFileRepair);

    public UpdateViewModel FileRepairLauncher => _fileRepairLauncher;

    public DelegateCommand<object> ExecuteFileRepairCard => new DelegateCommand<object>(OpenFileRepairCard);

    public bool DisplayEnVideo
    {
        get => _displayEnVideo;
        set
        {
            // The equality guard means assigning the current value raises no PropertyChanged
            // event.
            if (_displayEnVideo != value)
            {
                _displayEnVideo = value;
                RaisePropertyChanged(RuntimeGuard.dpy(2051051222));
            }
        }
    }

    public bool DisplayCrashPC
    {
        get => _displayCrashPC;
        set
        {
            if (_displayCrashPC != value)
            {
                _displayCrashPC = value;
                RaisePropertyChanged(RuntimeGuard.dpy(2051051181));
            }
        }
    }

    private void AbortOrShowStep(object para)
    {
        // A parameter that is not a SourceKind becomes null here and matches neither branch, so
        // nothing is toggled or reported.
        var command = para as SourceKind?;

        if (command == SourceKind.CrashedPC)
        {
            // Toggling rather than setting true lets repeated clicks flip the flag back and forth.
            DisplayCrashPC = !DisplayCrashPC;

            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.PE, AnalyticsEvent.PE_ClickStart, null);
        }

        else if (command == SourceKind.EnhancedVideo)
        {
            DisplayEnVideo = !DisplayEnVideo;

            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Enhance, AnalyticsEvent.Enhance_ClickStart, null);
        }
    }

    private void OpenFileRepairCard(object para)
    {
        if (AppInfo.Instance.HasFileRepairSubProduct)
        {
            ReportFileRepairClick(para);
            // The returned task is not awaited, so this method returns before navigation takes
            // place.
            FileRepairLauncher.RefreshOnOpenAsync();
            return;
        }

        // Without the sub-product, any parameter that is not a RepairType falls through to
        // OpenEnhancement, which ignores it unless it is a MediaCategory.
        if (para is RepairType)
        {
            OpenRepair(para);
            return;
        }

        OpenEnhancement(para);
    }

    /// <summary>
    /// Maps the clicked card to an OperationKind and reports it, e.g. MediaCategory.Audio reports
    /// RepairAudio; unmapped values such as MediaCategory.VideoColor or ImageColor, and parameters
    /// of other types, return early with no report.
    /// </summary>
    private static void ReportFileRepairClick(object para)
    {
        OperationKind kind;

        if (para is RepairType repairType)
        {
            switch (repairType)
            {
                case RepairType.Photo:
                    kind = OperationKind.RepairPhoto;
                    break;
                case RepairType.Video:
                    kind = OperationKind.RepairVideo;
                    break;
                case RepairType.Document:
                    kind = OperationKind.RepairDocument;
                    break;
                default:
                    return;
            }
        }
        else if (para is MediaCategory category)
        {
            switch (category)
            {
                case MediaCategory.Audio:
                    kind = OperationKind.RepairAudio;
                    break;
                case MediaCategory.AlVideo:
                    kind = OperationKind.EnhancementVideo;
                    break;
                case MediaCategory.AIImage:
                    kind = OperationKind.EnhancementImage;
                    break;
                default:
                    return;
            }
        }
        else
        {
            return;
        }

        AnalyticsReporter.ReportCoreEvent(kind, EventLevel.Event, 0, EventCategory.FileRepair, AnalyticsEvent.FileRepair_Click_FlieRepair, null);
    }

    private void OpenRepair(object para)
    {
        if (para is RepairType repairType)
        {
            // Repair state and type are assigned through static members of RepairViewModel2 before
            // NavigateTo runs.
            RepairViewModel2.SetState(RepairOptionKind.None);
            RepairViewModel2.Type = repairType;
            App.MainViewModel.Instance.NavigateTo(ScanTask.RepairFile);
            AnalyticsReporter2.ReportFileRepairShow();
        }
    }

    private void OpenEnhancement(object para)
    {
        if (!(para is MediaCategory category))
            return;

        // Any exception from opening the link or reporting is swallowed, so a failure shows no
        // error.
        try
        {
            // For a category not listed in the switch, clickEvent keeps FileRepair_Click and url
            // stays empty, and both are still passed to the calls below.
            var clickEvent = AnalyticsEvent.FileRepair_Click;
            var url = string.Empty;

            switch (category)
            {
                case MediaCategory.Audio:
                    url = RuntimeGuard.dpy(2051049705);
                    clickEvent = AnalyticsEvent.FileRepair_Click_RepairAudio;
                    break;
                // VideoColor shares AlVideo's link and event, as ImageColor shares AIImage's
                // below.
                case MediaCategory.AlVideo:
                case MediaCategory.VideoColor:
                    url = RuntimeGuard.dpy(2051049730);
                    clickEvent = AnalyticsEvent.FileRepair_Click_EnhancedVideo;
                    break;
                case MediaCategory.AIImage:
                case MediaCategory.ImageColor:
                    url = RuntimeGuard.dpy(2051049744);
                    clickEvent = AnalyticsEvent.FileRepair_Click_EnhancedPhoto;
                    break;
            }

            PurchaseFlow.OpenProductLink(ProductLinkType.FAQ, url);
            AnalyticsReporter2.ReportFileRepairEvent(OperationKind.Null, EventCategory.FileRepair, clickEvent, null);
        }
        catch
        {
        }
    }

    private void ShowMoreSpecFileRepair(object para)
    {
        if (!(para is SourceKind command))
            return;

        // Exceptions here are swallowed as in OpenEnhancement.
        try
        {
            var url = string.Empty;

            if (command == SourceKind.EnhancedVideo)
            {
                url = RuntimeGuard.dpy(2051051144);
                // The extra property's value is one of two strings chosen by
                // Environment.Is64BitOperatingSystem.
                AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.Enhance, AnalyticsEvent.Enhance_ClickMore, new Dictionary<string, string> { { RuntimeGuard.dpy(2051041992), Environment.Is64BitOperatingSystem ? RuntimeGuard.dpy(2051069460) : RuntimeGuard.dpy(2051051166) } });

            }
            else if (command == SourceKind.CrashedPC)
            {
                url = RuntimeGuard.dpy(2051051192);

                AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.PE, AnalyticsEvent.PE_ClickWhat, null);
            }

            // Only EnhancedVideo and CrashedPC set a url, so other SourceKind values report
            // nothing and open nothing.
            if (!string.IsNullOrWhiteSpace(url))
                PurchaseFlow.OpenProductLink(ProductLinkType.FAQ, url);
        }
        catch
        {
        }
    }
}

/// <summary>
/// Opens the file repair page when a repair card is clicked in an edition that offers file repair.
/// </summary>
public sealed class UpdateViewModel : ViewModelBase
{
    /// <summary>
    /// Starts a thread-pool task that hands navigation to the RepairFile page to the dispatcher
    /// helper for the UI thread.
    /// </summary>
    public System.Threading.Tasks.Task RefreshOnOpenAsync()
    {
        return System.Threading.Tasks.Task.Run(() =>
            TS.MvvmLight.Threading.DispatcherHelper.AsyncRunOnUI(() => App.MainViewModel.Instance.NavigateTo(ScanTask.RepairFile)));
    }
}
