/*
 * Shows the application's modal dialogs and windows, and keeps at most one file-analysis scan
 * session and its window. Most entry points go through RunWithBackdrop, which turns on
 * MainViewModel.Instance.IsBackGray only when it is off, turns it back off afterwards, and turns
 * exceptions into false. Scan state is shared through activeSelection, noticeWindow, isClosingScan
 * and scanVersion. CloseScan bumps scanVersion before anything else, so a RunInBackgroundAsync
 * call that is still awaiting sees that it was superseded and leaves the newer state alone.
 * OpenScanWindow ties a session's events to a NoticeWindow and undoes every hookup when that
 * window closes.
 */
using ValbeRia.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using App;
using TS.MvvmLight.Threading;
using TS.Common.Helper;
using System.Windows.Media.Imaging;
using SytaRel.Models;
using SytaRel.Helper;
using System.Threading;
using System.Windows.Threading;

public static partial class DialogHelper
{
    /// <summary>
    /// Current scan session. StartScan and RunInBackgroundAsync set it and CloseScan clears it.
    /// ActivateScanWindow reopens it when no scan window is visible.
    /// </summary>
    private static FileSelectionViewModel activeSelection;
    /// <summary>
    /// Scan window currently open, if any. OpenScanWindow sets it. The window's Closed handler
    /// clears it, but only if it still points to that same window, so a newer window is not
    /// dropped.
    /// </summary>
    private static NoticeWindow noticeWindow;
    /// <summary>
    /// True only while CloseScan is closing the window. The Closed handler reads it and skips its
    /// disk-availability check for a close made in code.
    /// </summary>
    private static bool isClosingScan;
    /// <summary>
    /// Generation counter that every CloseScan increments. RunInBackgroundAsync saves it and
    /// compares it again after each await. A different value means a newer close or scan took over,
    /// so that run returns without changing state.
    /// </summary>
    private static int scanVersion = 0;
    /// <summary>
    /// Closed by CloseLoader. When it is null, the null-conditional call does nothing.
    /// </summary>
    private static MessageDialog2 loaderDialog;
    /// <summary>
    /// Reentrancy guard for RefreshState. A nested call made while RefreshStateCore runs returns at
    /// once.
    /// </summary>
    private static bool isRefreshing;

    /// <summary>
    /// Synchronization context of a separate STA thread that runs its own dispatcher.
    /// EnsureUiContext creates it lazily, and it is not the main application dispatcher.
    /// </summary>
    private static SynchronizationContext uiContext;

    public static bool HasActiveScan()
    {
        return activeSelection != null;
    }
    public static void CloseScan()
    {
        // The counter is bumped even when no window is open, so a pending RunInBackgroundAsync
        // still sees that it was superseded.
        scanVersion++;
        activeSelection = null;
        if (noticeWindow == null)
        {
            return;
        }
        // The flag is set around Close so that the Closed handler, if it runs during this call,
        // treats the close as made in code.
        isClosingScan = true;
        try
        {
            noticeWindow.Close();
        }
        catch (Exception ex)
        {
            // A failed close is logged and swallowed. The finally block still resets the flag.
            ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051017000));
        }
        finally
        {
            isClosingScan = false;
        }
    }
    public static void RefreshState()
    {
        if (isRefreshing) { return; }
        isRefreshing = true;
        // RunWithBackdrop catches exceptions from RefreshStateCore, so the next line always runs
        // and the guard is released.
        RunWithBackdrop(() => RefreshStateCore());
        isRefreshing = false;
    }
    public static bool ConfirmRepairWithOptions(
        RepairType type,
        string folderPath,
        string fileName,
        string suffix,
        NoticeType option)
    {
        // The arguments are packed into RepairOptions. The method returns whatever its Confirm
        // returns while the backdrop is on, or false if Confirm throws.
        var options = new RepairOptions
        {
            FolderPath = folderPath,
            FileName = fileName,
            Suffix = suffix,
            Kind = type,
            Option = option
        };
        var isSuccessful = RunWithBackdrop(() => options.Confirm());
        return isSuccessful;
    }
    public static bool ConfirmRepairWithPath(
        RepairType type,
        string folderPath,
        string fileName,
        string suffix,
        string location,
        NoticeType option)
    {
        // Same as ConfirmRepairWithOptions, but adds Location and uses RepairParamsWithPath.
        var parameters = new RepairParamsWithPath
        {
            FolderPath = folderPath,
            FileName = fileName,
            Suffix = suffix,
            Location = location,
            Kind = type,
            Option = option
        };
        var isSuccessful = RunWithBackdrop(() => parameters.Confirm());

        return isSuccessful;
    }
    public static bool ConfirmRepair(
         RepairType type,
        string folderPath,
        string fileName,
        string suffix,
        string location)
    {
        // Takes no NoticeType. It otherwise follows the same pattern through RepairParams.Confirm.
        var parameters = new RepairParams
        {
            FolderPath = folderPath,
            FileName = fileName,
            Suffix = suffix,
            Location = location,
            Kind = type
        };
        var isSuccessful = RunWithBackdrop(() => parameters.Confirm());

        return isSuccessful;
    }

    public static void CloseLoader()
    {
        loaderDialog?.Close();
    }
    private static BitmapImage GetRepairImage(RepairType type, NoticeType location)
    {
        // The key stays empty for any RepairType not listed below, so the method returns null.
        string imageKey = string.Empty;
        switch (type)
        {
            // Each case picks one of two resource keys. NoticeType.Scan takes the first and every
            // other NoticeType takes the second. For example, Video with Scan takes the first
            // video key.
            case RepairType.Photo:
                imageKey = location == NoticeType.Scan ? RuntimeGuard.dpy(2051018475) : RuntimeGuard.dpy(2051016981);
                break;
            case RepairType.Video:
                imageKey = location == NoticeType.Scan ? RuntimeGuard.dpy(2051018415) : RuntimeGuard.dpy(2051018441);
                break;
            case RepairType.Audio:
                imageKey = location == NoticeType.Scan ? RuntimeGuard.dpy(2051018339) : RuntimeGuard.dpy(2051018381);
                break;
            case RepairType.Document:
                imageKey = location == NoticeType.Scan ? RuntimeGuard.dpy(2051018277) : RuntimeGuard.dpy(2051018305);
                break;
        }
        // The `as` cast also gives null when the resource is missing or is not a BitmapImage.
        return string.IsNullOrWhiteSpace(imageKey)
            ? null
            : Application.Current.Resources[imageKey] as BitmapImage;
    }

    public static bool ShowImageMessage(string title, string body, string caption, NoticeType kind)
    {
        // Succeeded starts false, so the method returns false unless Show sets it. Unlike the
        // repair dialogs, this one does not turn on the backdrop here.
        var parameters = new MessageParams
        {
            Title = title,
            Body = body,
            Caption = caption,
            Kind = kind,
            Succeeded = false
        };
        DispatcherHelper.SyncRunOnUI(() => parameters.Show());
        return parameters.Succeeded;
    }

    public static bool ShowMessage(string title, string body, string caption, NoticeType kind)
    {
        // Result starts false and is returned as Show leaves it. The call runs through
        // DispatcherHelper.SyncRunOnUI rather than on the caller's thread.
        var parameters = new ConfirmParams
        {
            Title = title,
            Body = body,
            Caption = caption,
            Kind = kind,
            Result = false
        };
        DispatcherHelper.SyncRunOnUI(() => parameters.Show());
        return parameters.Result;
    }

    public static bool IsFeatureEnabled()
    {
        // Returns false if IsFeatureEnabledCore throws, because RunWithBackdrop swallows the
        // exception.
        return RunWithBackdrop(() => IsFeatureEnabledCore());
    }

    public static bool ReadFlagOnUi()
    {
        // Flag starts false and is read after SyncRunOnUI returns, so the caller sees whatever
        // ReadFlag wrote.
        var holder = new FlagHolder { Flag = false };
        DispatcherHelper.SyncRunOnUI(() => holder.ReadFlag());
        return holder.Flag;
    }

    public static void ShowMessageAsync(string title, string body, string caption, NoticeType kind)
    {
        // The dialog is queued to the UI and the method returns without waiting, so no result
        // comes back. The icon key is a fixed prefix plus the enum name of kind.
        DispatcherHelper.AsyncRunOnUI(() =>
        {
            RunWithBackdrop(() => MessageDialog.ShowMessage(title, body, caption,
                Application.Current.Resources[RuntimeGuard.dpy(2051016860) + kind.ToString()] as ImageSource));
        });
    }

    public static bool ShowRepairPrompt(string title, string body, string caption, string location, NoticeType kind)
    {
        // Runs on the caller's thread and returns the dialog's bool. It uses the same
        // prefix-plus-kind icon lookup as ShowMessageAsync.
        var isSuccessful = RunWithBackdrop(() => MessageDialog2.Show(title, body, caption, location,
            Application.Current.Resources[RuntimeGuard.dpy(2051016860) + kind.ToString()] as ImageSource));
        return isSuccessful;
    }

    public static void RunOnUi()
    {
        DispatcherHelper.SyncRunOnUI(() => RunOnUiCore());
    }

    /// <summary>
    /// The backdrop pattern of RunWithBackdrop is repeated inline here, because out parameters
    /// cannot be assigned from inside a lambda.
    /// </summary>
    public static bool ShowSaveDialog(DiskScanResult info, out string savePath, out ExportMode saveType, out int cloudType)
    {
        bool isBackGray = MainViewModel.Instance.IsBackGray;
        if (!isBackGray)
        {
            MainViewModel.Instance.IsBackGray = true;
        }
        // These defaults are what callers get when the method returns false through the catch.
        savePath = string.Empty;
        saveType = ExportMode.PathSave;
        cloudType = -1;
        try
        {
            var saveDialog = new SaveDialog();
            // If the DataContext is not a RecoveryViewModel2, saveModel is null. The next line
            // then throws, and the bare catch returns false.
            var saveModel = saveDialog.DataContext as RecoveryViewModel2;
            saveModel.Infos = info;
            // The save mode is preset from the scan target: target 0 gives PathSave and any other
            // value gives TypeSave. The dialog may change it, and the value is read back below.
            saveModel.PathSaveType = ScanState.GetScanTarget() == 0 ? ExportMode.PathSave : ExportMode.TypeSave;
            CenterWindow(saveDialog);
            saveDialog.ShowDialog();
            savePath = saveModel.SavePath;
            saveType = saveModel.PathSaveType;
            cloudType = saveModel.CloudType;
            return saveModel.DialogResult;
        }
        catch
        {
            return false;
        }
        finally
        {
            // Clears the backdrop only if this method turned it on, so an outer caller's backdrop
            // stays.
            if (!isBackGray)
            {
                MainViewModel.Instance.IsBackGray = false;
            }
        }
    }

    public static void ShowActivity(PopupAction info, PromoPlacement source, OperationKind? category, bool enable)
    {
        // DisplayActivity is set to true and is not reset in this method.
        ActivityManager.Instance.DisplayActivity = true;
        RunWithBackdrop(() =>
        {
            AnalyticsReporter2.ReportBestPriceEvent(info, category, enable, source);
            AnalyticsReporter2.ReportBuyShow(PromoCategory.Coupon, source);
            var purchaseWindow = new PurchaseWindow { Source = source };
            // The confirm action only reports analytics. Its catch keeps a reporting failure from
            // escaping into the purchase window.
            purchaseWindow.SetConfirmAction(() =>
            {
                try
                {
                    AnalyticsReporter2.ReportBuyClick(PromoCategory.Activity, source);
                    AnalyticsReporter2.ReportPriceEvent(info, enable, source);
                    // 86400 is the number of seconds in a day. For example, 3600 remaining seconds
                    // picks the first label and 90000 picks the second.
                    string label = ActivityManager.Instance.ActivitySeconds < 86400L
                        ? RuntimeGuard.dpy(2051016815)
                        : RuntimeGuard.dpy(2051036268);
                    AnalyticsReporter2.ThresholdEvent(EventCategory.Activity, AnalyticsEvent.ActivityPurchase, label);
                }
                catch { }
            });
            CenterWindow(purchaseWindow);
            purchaseWindow.ShowDialog();
            return true;
        });
    }

    public static void ShowCoupon(PromoCategory category, PromoPlacement origin, ulong id, ulong timestamp, Action onComplete)
    {
        DispatcherHelper.SyncRunOnUI(() =>
        {
            // The main display flag is off for as long as the prompt is shown. RunWithBackdrop
            // swallows exceptions, so the reset on the line after it always runs.
            ActivityManager.Instance.DisplayMain = false;
            RunWithBackdrop(() =>
            {
                AnalyticsReporter2.ReportBuyShow(category, origin);
                UpgradePromptWindow.Show(category, origin, id, timestamp, onComplete);
                return true;
            });
            ActivityManager.Instance.DisplayMain = true;
        });
    }

    public static bool ShowSurvey()
    {
        // Shown without the backdrop or centering. Any exception makes it return false.
        try
        {
            var surveyDialog = new ConfirmDialog2();
            surveyDialog.ShowDialog();
            return surveyDialog.IsConfirmed();
        }
        catch { }
        return false;
    }

    public static void MarkUserResearch()
    {
        if (AppConfig.Instance.HasUserResearch)
        {
            return;
        }
        // The config flag is set before the core work runs. The work therefore runs at most once
        // while the flag holds, even if it throws.
        AppConfig.Instance.HasUserResearch = true;
        RunWithBackdrop(() => MarkUserResearchCore());
    }
    public static void ShowGoodsDialog(GoodsInfo info, PromoPlacement source)
    {
        RunWithBackdrop(() =>
        {
            // The product details go into the window's ProductViewModel. A DataContext of another
            // type would throw, and RunWithBackdrop turns that into false.
            var transitionPackageWin = new ScanWindow();
            var transitionPackageWinModel = transitionPackageWin.DataContext as ProductViewModel;
            transitionPackageWinModel.Goods = info;
            transitionPackageWinModel.Source = source;
            CenterWindow(transitionPackageWin);
            transitionPackageWin.ShowDialog();
            return true;
        });
    }
    public static void ShowFileSelector(ObservableCollection<DiskFile> diskFiles,
        DiskFile scrollItem, SuggestionKind source)
    {
        RunWithBackdrop(() =>
        {
            // Passes the file list, the item to scroll to and the source to PreviewViewModel
            // before the window is shown modally.
            var window = new ItemListWindow();
            var previewModel = window.DataContext as PreviewViewModel;
            previewModel.DiskFiles = diskFiles;
            previewModel.ScrollItem = scrollItem;
            previewModel.FileSource = source;
            CenterWindow(window);
            window.ShowDialog();
            return true;
        });
    }

    public static void ShowRepairSettings(DiskScanResult info,
                ExportMode saveType, string folderPath,
                  bool enableRepair, int cloud)
    {
        RunWithBackdrop(() =>
        {
            var retrieveFilesOnline = new HostWindow();
            var recoveryModel = retrieveFilesOnline.DataContext as RecoveryViewModel;
            recoveryModel.Info = info;
            recoveryModel.SaveType = saveType;
            recoveryModel.SaveFolderPath = folderPath;
            recoveryModel.EnableRepair = enableRepair;
            recoveryModel.CloudType = cloud;
            // Lets the view model close its own host window, which ends ShowDialog.
            recoveryModel.Closed = new Action(() =>
            {
                retrieveFilesOnline.Close();
            });
            CenterWindow(retrieveFilesOnline);
            retrieveFilesOnline.ShowDialog();
            return true;
        });
    }

    private static void EnsureUiContext()
    {
        // Creates the context only on first use. Later calls find it already set and return.
        if (uiContext == null)
        {
            var threadReady = new AutoResetEvent(false);
            var thread = new Thread(() =>
            {
                try
                {
                    var dispatcherContext = new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher);
                    uiContext = dispatcherContext;
                    SynchronizationContext.SetSynchronizationContext(uiContext);
                }
                finally
                {
                    // Set sits in finally so the waiting caller is released even if creating the
                    // context throws. In that case uiContext stays null. Dispatcher.Run then
                    // blocks and processes this thread's queue for the rest of its life.
                    threadReady.Set();
                    Dispatcher.Run();
                }
            })
            {
                // Runs as a background thread so it does not keep the process alive. STA is what
                // WPF dispatcher threads need.
                IsBackground = true
            };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Waits until the thread has published uiContext, so the caller can use it right away.
            threadReady.WaitOne();
            threadReady.Dispose();
        }
    }
    public static void PostToUiIfMinimized()
    {
        var wasMin = false;
        // Reads the main window state on the main UI thread. Only a minimized window triggers the
        // post.
        DispatcherHelper.SyncRunOnUI(() =>
        {
            wasMin = Application.Current.MainWindow.WindowState == WindowState.Minimized;
        });

        if (wasMin)
        {
            EnsureUiContext();
            // Queues OnPostedWhileMinimized on the separate dispatcher thread with null state, and
            // returns without waiting.
            uiContext?.Post(state => OnPostedWhileMinimized(state), null);
        }
    }

    /// <summary>
    /// Returns true when the window opened and the analysis found items, or when a newer CloseScan
    /// took over. It returns false for a cloud partition, null files, action returning true, a
    /// window that fails to open, an empty result, or an error.
    /// </summary>
    public static async Task<bool> RunInBackgroundAsync(Func<bool> action)
    {
        CloseScan();
        var now = scanVersion;
        if (DiskScanner.Instance.IsCloudPartitionType())
        {
            return false;
        }
        try
        {
            // Example: CloseScan moved the counter to 5, so now is 5. If another CloseScan makes
            // it 6 during the load, the next check returns true without opening a window.
            List<DiskFile> files = await Task.Run(() => LoadScanFiles());

            if (now != scanVersion)
            {
                return true;
            }
            // action works as an abort check that runs after the load. If it returns true, nothing
            // is shown.
            if (files == null || (action != null && action()))
            {
                return false;
            }
            // The file set is built in the background while the window opens. The view model gets
            // the unfinished task.
            var fileChecking = Task.Run(() => FileScanner.BuildFileSet(files));
            var analyseWinModel = new FileSelectionViewModel(fileChecking);
            activeSelection = analyseWinModel;
            if (!OpenScanWindow(analyseWinModel, false))
            {
                // Clears the state only if no newer session replaced this one in the meantime.
                if (activeSelection == analyseWinModel)
                {
                    CloseScan();
                }
                return false;
            }
            try
            {
                var result = await fileChecking;
                if (now != scanVersion)
                {
                    return true;
                }

                // An empty result closes the scan rather than leaving an empty window.
                if (!result.HasAnyItems())
                {
                    if (activeSelection == analyseWinModel)
                    {
                        CloseScan();
                    }
                    return false;
                }
                if (activeSelection == analyseWinModel)
                {
                    // The finished result replaces the task-backed model as the active session.
                    // The open window keeps the first model as its DataContext, and a later
                    // ActivateScanWindow reopens with this one.
                    activeSelection = new FileSelectionViewModel(result, false);
                }
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051017071));
                if (now != scanVersion)
                {
                    return true;
                }
                if (activeSelection == analyseWinModel)
                {
                    CloseScan();
                }
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            // Covers failures in the load and in opening the window. Those are logged and return
            // false.
            ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051017045));
            return false;
        }
    }

    public static void ActivateScanWindow()
    {
        // A visible scan window is only brought forward. Otherwise the saved session is reopened
        // with isReadOnly true.
        if (noticeWindow != null && noticeWindow.IsVisible)
        {
            noticeWindow.Activate();
            return;
        }
        if (activeSelection != null)
        {
            OpenScanWindow(activeSelection, true);
        }
    }

    public static bool StartScan()
    {
        // Clears the previous session first, then builds the default set synchronously. No window
        // opens; the session waits for ActivateScanWindow.
        CloseScan();
        if (DiskScanner.Instance.IsCloudPartitionType())
        {
            return false;
        }
        try
        {
            var buckets = FileScanner.BuildDefaultSet();
            if (!buckets.HasAnyItems())
            {
                return false;
            }
            activeSelection = new FileSelectionViewModel(buckets, false);
            return true;
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051018297));
            return false;
        }
    }

    private static bool OpenScanWindow(FileSelectionViewModel session, bool isReadOnly)
    {
        // Only one scan window exists at a time. When one is visible it is activated and the
        // session passed in is ignored.
        if (noticeWindow?.IsVisible ?? false)
        {
            noticeWindow.Activate();
            return true;
        }

        var window = new NoticeWindow
        {
            DataContext = session
        };
        // isClosed marks a close caused by saving. backGround records whether this call turned on
        // the backdrop, so that only this call turns it off.
        bool isClosed = false;
        bool backGround = false;

        // isClosed is set and the selected items are read before Close, because Close runs
        // closedHandler and that calls session.Stop.
        EventHandler saveHandler = (_, __) =>
        {
            try
            {
                isClosed = true;
                var selectedItems = session.GetSelectedItems();
                window.Close();

                var msg = RuntimeGuard.dpy(2051016823);
                DiskFileOperations.RecoverFilesWithTitle(selectedItems, msg, PromoPlacement.FileAnalysis);
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051016772));
            }
        };

        // A load failure closes the window. The AnalysisFailed check in closedHandler then skips
        // the disk check.
        EventHandler closeHandler = (_, __) =>
        {
            try
            {
                window.Close();
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051016744));
            }
        };

        // Reports the session's status when the load completes. isReadOnly is passed only here.
        EventHandler analysisHandler = (_, __) =>
        {
            try
            {
                AnalyticsReporter2.ReportStatus(session, isReadOnly);
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051016733));
            }
        };

        EventHandler closedHandler = (_, __) =>
        {
            // Cleanup runs in a fixed order: backdrop, stopping the session, detaching its three
            // handlers, and clearing noticeWindow if it is still this window.
            if (backGround)
            {
                MainViewModel.Instance.IsBackGray = false;
                backGround = false;
            }
            session.Stop();
            session.RemoveRestoreCompletedHandler(saveHandler);
            session.RemoveLoadFailedHandler(closeHandler);
            session.RemoveLoadCompletedHandler(analysisHandler);

            if (noticeWindow == window)
            {
                noticeWindow = null;
            }
            // The disk check runs only for a plain close by the user: not after a save, not from
            // CloseScan, not after a failed analysis, and only while the main window is visible.
            if (!isClosed && !isClosingScan && !session.AnalysisFailed)
            {
                if (Application.Current?.MainWindow?.IsVisible == true)
                {
                    try
                    {
                        // Falls back to the first entry of DataParseHelper.FileDic when the
                        // session has no files. The result of the check is discarded.
                        var diskFile = session.AllFiles.FirstOrDefault()
                        ?? DataParseHelper.FileDic.Values.FirstOrDefault();
                        if (diskFile != null)
                        {
                            DiskScanner.Instance.IsFileOnAvailableDisk(diskFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051017158));
                    }
                }
            }
        };

        session.AddRestoreCompletedHandler(saveHandler);
        session.AddLoadFailedHandler(closeHandler);
        session.AddLoadCompletedHandler(analysisHandler);
        window.Closed += closedHandler;

        try
        {
            Window mainWin = Application.Current?.MainWindow;
            // Owned by the main window when it is visible. Otherwise the scan window centers on
            // the screen.
            if (mainWin != null && mainWin.IsVisible)
            {
                window.Owner = mainWin;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            noticeWindow = window;

            if (!MainViewModel.Instance.IsBackGray)
            {
                MainViewModel.Instance.IsBackGray = true;
                backGround = true;
            }
            window.Show();
            // The load starts only after the window is shown and its handlers are attached.
            session.RequestLoad();

            // Returns false if RequestLoad already marked the analysis as failed.
            return !session.AnalysisFailed;
        }
        catch (Exception ex)
        {
            ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051018724));

            // closedHandler is detached first so that Close below does not run it. The same
            // cleanup then runs here by hand.
            window.Closed -= closedHandler;

            if (backGround)
            {
                MainViewModel.Instance.IsBackGray = false;
                backGround = false;
            }
            try
            {
                window.Close();
            }
            catch (Exception closeError)
            {
                ProcessHelper.LogError(closeError, RuntimeGuard.dpy(2051018688));
            }

            if (noticeWindow == window)
            {
                noticeWindow = null;
            }

            session.Stop();
            session.RemoveRestoreCompletedHandler(saveHandler);
            session.RemoveLoadFailedHandler(closeHandler);
            session.RemoveLoadCompletedHandler(analysisHandler);

            return false;
        }

    }
    public static bool IsSubscribed()
    {
        // Returns false if IsSubscribedCore throws.
        return RunWithBackdrop(() => IsSubscribedCore());
    }

    public static bool CanOpenPartition(DiskPartition info)
    {
        // A null partition returns false without showing anything.
        if (info == null)
        {
            return false;
        }
        return RunWithBackdrop(() =>
        {
            var diagnosisModel = new DiskDiagnosisViewModel(info);
            EventHandler stateHandler = null;
            try
            {
                var startupWindow = new StartupWindow
                {
                    DataContext = diagnosisModel
                };
                // Returns true only when the model's state change sets DialogResult. A user close
                // makes ShowDialog return false.
                stateHandler = (_, __) => startupWindow.DialogResult = true;
                diagnosisModel.AddStateChangedHandler(stateHandler);
                // The load starts once the dialog is shown, so its state change closes it.
                startupWindow.Loaded += (_, __) => diagnosisModel.BeginLoad();
                CenterWindow(startupWindow);
                return startupWindow.ShowDialog() == true;
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051017129));
                return false;
            }
            finally
            {
                // The handler is removed once the dialog is closed, so a later state change no
                // longer sets DialogResult on the closed window.
                if (stateHandler != null)
                {
                    diagnosisModel.RemoveStateChangedHandler(stateHandler);
                }
            }
        });
    }
    public static void CheckPartitionAsync(DiskPartition info, Action<bool> action)
    {
        // A null partition calls the callback synchronously with false.
        if (info == null)
        {
            action?.Invoke(false);
            return;
        }
        // Queued at Background priority and returns at once. The callback runs on the dispatcher
        // thread and gets false if the check throws.
        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
            var result = false;
            try
            {
                result = CanOpenPartition(info);
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051017090));
            }
            action?.Invoke(result);
        }), DispatcherPriority.Background);
    }
    public static void CenterWindow(Window window)
    {
        // A null window is ignored.
        if (window == null)
        {
            return;
        }
        try
        {
            var ownerWindow = FindOwnerWindow(window);
            if (ownerWindow != null)
            {
                window.Owner = ownerWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
        catch (Exception ex)
        {
            // When finding an owner fails, the window still opens, centered on the screen.
            ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051018671));
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
    private static Window FindOwnerWindow(Window window)
    {
        var application = Application.Current;
        if (application == null)
        {
            return null;
        }
        // Candidates are the other visible windows, in Application.Windows order.
        var windows = application.Windows
                             .OfType<Window>()
                             .Where(w => w != window && w.IsVisible);
        Window mainWin = application.MainWindow;
        // The order of preference is: the first candidate IsPreferredOwner accepts, then the last
        // candidate, then the main window. null is returned only when the main window is the
        // window being placed.
        var bestHit = windows.FirstOrDefault(w => IsPreferredOwner(w));
        if (bestHit == null)
        {
            bestHit = windows.LastOrDefault();
            if (bestHit == null)
            {
                if (mainWin == window)
                {
                    return null;
                }
                bestHit = mainWin;
            }
        }
        return bestHit;
    }
    private static bool RunWithBackdrop(Func<bool> action)
    {
        // Nested calls keep the backdrop on. An inner call sees it already on and leaves it alone,
        // and only the outermost call turns it off.
        bool isBackGray = MainViewModel.Instance.IsBackGray;
        if (!isBackGray)
        {
            MainViewModel.Instance.IsBackGray = true;
        }
        try
        {
            return action();
        }
        catch (Exception)
        {
            // Every exception from action becomes false for the caller.
            return false;
        }
        finally
        {
            if (!isBackGray)
            {
                MainViewModel.Instance.IsBackGray = false;
            }
        }
    }

    private sealed partial class FlagHolder
    {
        /// <summary>
        /// Written by ReadFlag and read by ReadFlagOnUi, which sets it to false first.
        /// </summary>
        public bool Flag;
    }

    private sealed partial class RepairParams
    {
        /// <summary>
        /// Arguments of ConfirmRepair, which has no NoticeType.
        /// </summary>
        public string FolderPath;
        public string FileName;
        public string Suffix;
        public string Location;
        public RepairType Kind;
    }

    private sealed partial class ConfirmParams
    {
        /// <summary>
        /// Returned by ShowMessage, which sets it to false before Show runs.
        /// </summary>
        public bool Result;
        public string Title;
        public string Body;
        public string Caption;
        public NoticeType Kind;
        public Func<bool> Predicate;
    }

    private sealed partial class RepairParamsWithPath
    {
        /// <summary>
        /// Arguments of ConfirmRepairWithPath, which takes both Location and Option.
        /// </summary>
        public string FolderPath;
        public string FileName;
        public string Suffix;
        public string Location;
        public RepairType Kind;
        public NoticeType Option;
    }

    private sealed partial class MessageParams
    {
        /// <summary>
        /// Returned by ShowImageMessage, which sets it to false before Show runs.
        /// </summary>
        public bool Succeeded;
        public string Title;
        public string Body;
        public string Caption;
        public NoticeType Kind;
        public Func<bool> Predicate;
    }

    private sealed partial class RepairOptions
    {
        /// <summary>
        /// Arguments of ConfirmRepairWithOptions, which has no Location.
        /// </summary>
        public string FolderPath;
        public string FileName;
        public string Suffix;
        public RepairType Kind;
        public NoticeType Option;
    }
}
