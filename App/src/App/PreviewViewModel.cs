/*
 * Drives a WPF preview window for scanned files: a main file list, a similar-file list, check-box
 * selection with running totals, and a preview pane that can start repairs. Selections pass
 * through a 500 ms DispatcherTimer whose Tag holds a DiskFile or FileListItem.
 * SelectedItem_Changed builds a new PreviewDiskFile, rejects unsupported cases, and then either
 * fills audio or video content at once or queues the preview for a worker thread. That worker
 * renders image, text, Office/PDF or archive previews, and a second worker finds similar files;
 * both sleep on AutoResetEvents, skip previews marked IsCanceled and post results to the UI
 * thread. WindowLoaded must run first; WindowClosed stops everything.
 */
using ValbeRia.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Threading;
using UtfUnknown;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Utils;

namespace App
{
    public sealed partial class PreviewViewModel : ViewModelBase
    {
        #region 常量

        /// <summary>
        /// Set by AiRepair while a repair is in progress so a second click is ignored until its
        /// finally block clears it.
        /// </summary>
        private bool isAiRepairRunning;
        /// <summary>
        /// Lock object handed to BindingOperations.EnableCollectionSynchronization in WindowLoaded,
        /// so WPF coordinates access to DiskFiles across threads.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Backing value for the tri-state select-all box: true when every main file is checked,
        /// false when none is, null when the selection is mixed.
        /// </summary>
        private bool? isAllChecked = false;
        /// <summary>
        /// Debounce timer created in WindowLoaded and set to null in WindowClosed. Its Tag carries
        /// the item to preview next, and FileSelectChanged returns early while the timer is null.
        /// </summary>
        private DispatcherTimer previewTimer;
        /// <summary>
        /// IDs of all parsed files, taken from DataParseHelper.FileDic in WindowLoaded and passed
        /// to DuplicateFileFinder when the similar worker searches.
        /// </summary>
        private IEnumerable<int> fileIds;
        /// <summary>
        /// Checked similar files grouped by the ID of the main file they belong to. The inner keys
        /// are the checked DiskFile IDs and the values are always stored as true; an inner
        /// dictionary is removed as soon as it becomes empty.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, bool>> checkedSimilarFiles = new Dictionary<int, Dictionary<int, bool>>();
        /// <summary>
        /// Previews waiting for the render worker. The worker drains the queue and keeps only the
        /// last entry, so rapid selections collapse into one render.
        /// </summary>
        private ConcurrentQueue<PreviewDiskFile> FileQueue = new ConcurrentQueue<PreviewDiskFile>();
        /// <summary>
        /// Cancelled by WindowClosed to end the loop in ProcessPreviewQueue, which then disposes it
        /// and sets the field to null.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Signalled after each enqueue, and once more on close, to wake the render worker from
        /// WaitOne; being auto-reset, one Set releases one wait.
        /// </summary>
        private AutoResetEvent eventWaitingPreviewedTask = new AutoResetEvent(false);
        /// <summary>
        /// Same role as cancellationTokenSource, for the similar-file worker.
        /// </summary>
        private CancellationTokenSource similarCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Previews waiting for a similar-file search. Unlike FileQueue, entries here are dequeued
        /// and handled one at a time.
        /// </summary>
        private ConcurrentQueue<PreviewDiskFile> SimilarFileQueue = new ConcurrentQueue<PreviewDiskFile>();
        /// <summary>
        /// Wakes the similar-file worker after an enqueue and when the window closes.
        /// </summary>
        private AutoResetEvent eventWaitingSimilarTask = new AutoResetEvent(false);

        #endregion 常量

        #region 属性

        /// <summary>
        /// Each command property builds a new DelegateCommand on every read, bound to the matching
        /// private handler below; the command itself holds no state.
        /// </summary>
        public DelegateCommand ExecuteWindowLoaded
        {
            get
            {
                return new DelegateCommand(WindowLoaded);
            }
        }

        public DelegateCommand ExecuteWindowClosed
        {
            get
            {
                return new DelegateCommand(WindowClosed);
            }
        }

        /// <summary>
        /// Recovers every checked file, main and similar alike; the parameter is only forwarded to
        /// analytics as text.
        /// </summary>
        public DelegateCommand<object> ExecuteFilesRecovery
        {
            get
            {
                return new DelegateCommand<object>(FilesRecovery);
            }
        }

        /// <summary>
        /// Recovers only the file now shown in the preview pane.
        /// </summary>
        public DelegateCommand<object> ExecuteFileRecovery
        {
            get
            {
                return new DelegateCommand<object>(FileRecovery);
            }
        }
        /// <summary>
        /// Starts an AI repair of the current preview; AiRepair itself decides whether the click is
        /// allowed.
        /// </summary>
        public DelegateCommand ExecuteAiRepair
        {
            get
            {
                return new DelegateCommand(AiRepair);
            }
        }
        public DelegateCommand ExecuteAiRepairButtonLoaded
        {
            get
            {
                return new DelegateCommand(AiRepairButtonLoaded);
            }
        }
        public DelegateCommand ExecuteCloseAiRepairGuide
        {
            get
            {
                return new DelegateCommand(CloseAiRepairGuide);
            }
        }

        public DelegateCommand ExecuteBuy
        {
            get
            {
                return new DelegateCommand(Buy);
            }
        }

        public DelegateCommand<object> ExecuteMediaOpened
        {
            get
            {
                return new DelegateCommand<object>(MediaOpened);
            }
        }

        public DelegateCommand ExecuteDataAllCheckChanged
        {
            get
            {
                return new DelegateCommand(DataAllCheckChanged);
            }
        }

        public DelegateCommand<object> ExecuteDataCheckChanged
        {
            get
            {
                return new DelegateCommand<object>(DataCheckChanged);
            }
        }

        public DelegateCommand<object> ExecuteFileSelectChanged
        {
            get
            {
                return new DelegateCommand<object>(FileSelectChanged);
            }
        }

        public DelegateCommand<object> ExecuteSimilarCheckChanged
        {
            get
            {
                return new DelegateCommand<object>(SimilarCheckChanged);
            }
        }

        public DelegateCommand ExecuteCloseSuggestTip
        {
            get
            {
                return new DelegateCommand(CloseSuggestTip);
            }
        }

        /// <summary>
        /// Up and Down move through the similar list while a similar file is previewed and through
        /// the main list otherwise; the Source variants always use the main list.
        /// </summary>
        public DelegateCommand<object> ExecuteUpPreivew
        {
            get
            {
                return new DelegateCommand<object>(UpPreview);
            }
        }

        public DelegateCommand<object> ExecuteDownPreivew
        {
            get
            {
                return new DelegateCommand<object>(DownPreview);
            }
        }

        public DelegateCommand<object> ExecuteSourceUpPreivew
        {
            get
            {
                return new DelegateCommand<object>(SourceUpPreview);
            }
        }

        public DelegateCommand<object> ExecuteSourceDownPreivew
        {
            get
            {
                return new DelegateCommand<object>(SourceDownPreview);
            }
        }

        public DelegateCommand ExecuteZoomIn
        {
            get
            {
                return new DelegateCommand(ZoomIn);
            }
        }

        public DelegateCommand ExecuteZoomOut
        {
            get
            {
                return new DelegateCommand(ZoomOut);
            }
        }

        public DelegateCommand ExecuteLeftRotate
        {
            get
            {
                return new DelegateCommand(LeftRotate);
            }
        }

        public DelegateCommand ExecuteRightRotate
        {
            get
            {
                return new DelegateCommand(RightRotate);
            }
        }

        /// <summary>
        /// Main list. WindowLoaded expects it to be set before the window loads, because it enables
        /// cross-thread synchronization on it and reads its Count.
        /// </summary>
        private ObservableCollection<DiskFile> diskFiles;
        public ObservableCollection<DiskFile> DiskFiles
        {
            get
            {
                return diskFiles;
            }
            set
            {
                if (this.diskFiles != value)
                {
                    this.diskFiles = value;
                    this.RaisePropertyChanged(() => DiskFiles);
                }
            }
        }

        /// <summary>
        /// The main-list file currently previewed. SelectedItem_Changed compares against it to tell
        /// a reselection of the same file from a new one.
        /// </summary>
        private DiskFile selectedItem;
        public DiskFile SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                if (this.selectedItem != value)
                {
                    this.selectedItem = value;
                    this.RaisePropertyChanged(() => SelectedItem);
                }
            }
        }

        /// <summary>
        /// Item the list should bring into view. WindowLoaded reads it as the first file to preview
        /// and check, so it must be set before loading.
        /// </summary>
        private DiskFile scrollItem;
        public DiskFile ScrollItem
        {
            get
            {
                return scrollItem;
            }
            set
            {
                if (this.scrollItem != value)
                {
                    this.scrollItem = value;
                    this.RaisePropertyChanged(() => ScrollItem);
                }
            }
        }

        /// <summary>
        /// Similar-list item currently previewed; UpPreview and DownPreview find their position
        /// from it.
        /// </summary>
        private FileListItem similarSelectedItem;
        public FileListItem SimilarSelectedItem
        {
            get
            {
                return similarSelectedItem;
            }
            set
            {
                if (this.similarSelectedItem != value)
                {
                    this.similarSelectedItem = value;
                    this.RaisePropertyChanged(() => SimilarSelectedItem);
                }
            }
        }

        private FileListItem similarScrollItem;
        public FileListItem SimilarScrollItem
        {
            get
            {
                return similarScrollItem;
            }
            set
            {
                if (this.similarScrollItem != value)
                {
                    this.similarScrollItem = value;
                    this.RaisePropertyChanged(() => SimilarScrollItem);
                }
            }
        }

        /// <summary>
        /// Replaced as a whole by the similar worker through the UI thread, and set to null while a
        /// new search is pending.
        /// </summary>
        private List<FileListItem> similarFiles;
        public List<FileListItem> SimilarFiles
        {
            get
            {
                return similarFiles;
            }
            set
            {
                if (this.similarFiles != value)
                {
                    this.similarFiles = value;
                    this.RaisePropertyChanged(() => SimilarFiles);
                }
            }
        }

        private int similarCount;
        public int SimilarCount
        {
            get
            {
                return similarCount;
            }
            set
            {
                if (this.similarCount != value)
                {
                    this.similarCount = value;
                    this.RaisePropertyChanged(() => SimilarCount);
                }
            }
        }

        /// <summary>
        /// Setting a different preview first hides the AI repair guide, animation and result panel,
        /// so none of them carries over to the next file. It also raises IsAiRepairSupported,
        /// because that value is computed from PreviewFile.
        /// </summary>
        private PreviewDiskFile previewFile;
        public PreviewDiskFile PreviewFile
        {
            get
            {
                return previewFile;
            }
            set
            {
                if (this.previewFile != value)
                {
                    IsAiRepairGuideVisible = false;
                    IsAiRepairAnimating = false;
                    IsAiRepairResultVisible = false;
                    this.previewFile = value;
                    this.RaisePropertyChanged(() => PreviewFile);
                    this.RaisePropertyChanged(() => IsAiRepairSupported);
                }
            }
        }

        /// <summary>
        /// Computed on every read. The lifted comparison size &gt; 0 is false when PreviewFile, its
        /// DiskFile or Size is null, so such previews never offer repair. Recovery partitions and
        /// MP4 partition types are also excluded, and any exception reads as unsupported.
        /// </summary>
        public bool IsAiRepairSupported
        {
            get
            {
                try
                {
                    var size = PreviewFile?.DiskFile?.Size;
                    return size > 0 && !DiskScanner.Instance.IsRecoveryPartition() && !DiskScanner.Instance.IsMp4PartitionType();
                }
                catch (Exception ex)
                {
                    ProcessHelper.LogError(ex, nameof(IsAiRepairSupported));
                    return false;
                }
            }
        }

        private bool isAiRepairGuideVisible;
        public bool IsAiRepairGuideVisible
        {
            get { return isAiRepairGuideVisible; }
            set
            {
                if (isAiRepairGuideVisible != value)
                {
                    isAiRepairGuideVisible = value;
                    RaisePropertyChanged(() => IsAiRepairGuideVisible);

                    // Every change bumps guideToken, so a pending timeout started for an earlier
                    // show sees a different token and does nothing. Only a change to true starts a
                    // new six-second timeout.
                    var token = ++guideToken;
                    if (value) _ = MonitorAiRepairTimeoutAsync(token);
                }
            }
        }

        /// <summary>
        /// Generation counter for the guide, compared by MonitorAiRepairTimeoutAsync to tell
        /// whether its show is still the latest one.
        /// </summary>
        private int guideToken;
        /// <summary>
        /// True while a repair runs. StopAiRepairPlayer, FilesRecovery and FileRecovery treat it as
        /// the signal that a repair must be interrupted.
        /// </summary>
        private bool isAiRepairAnimating;
        public bool IsAiRepairAnimating
        {
            get { return isAiRepairAnimating; }
            private set
            {
                if (isAiRepairAnimating != value)
                {
                    isAiRepairAnimating = value;
                    RaisePropertyChanged(() => IsAiRepairAnimating);
                }
            }
        }

        /// <summary>
        /// Shows the repair result panel. It is set after a repair, or when a previously repaired
        /// file is reselected and its stored preview failed.
        /// </summary>
        private bool isAiRepairResultVisible;
        public bool IsAiRepairResultVisible
        {
            get { return isAiRepairResultVisible; }
            private set
            {
                if (isAiRepairResultVisible != value)
                {
                    isAiRepairResultVisible = value;
                    RaisePropertyChanged(() => IsAiRepairResultVisible);
                }
            }
        }

        /// <summary>
        /// Hides the guide six seconds after it was shown, unless the window closed or the guide
        /// was toggled since. The token check is repeated on the UI thread because state can change
        /// between the delay ending and the posted action running. Example: shown with token 3,
        /// hidden at 2 s (token 4), shown again at 4 s (token 5); the first timeout fires at 6 s,
        /// sees 3 != 5 and leaves the guide alone.
        /// </summary>
        async Task MonitorAiRepairTimeoutAsync(int token)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(6));
                if (!IsClosed && token == guideToken)
                    DispatcherHelper.AsyncRunOnUI(() =>
                    {
                        if (!IsClosed && token == guideToken)
                            IsAiRepairGuideVisible = false;
                    });
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, nameof(MonitorAiRepairTimeoutAsync));
            }
        }
        /// <summary>
        /// 全选/全不选
        /// </summary>
        public bool? IsAllChecked
        {
            get
            {
                return isAllChecked;
            }
            set
            {
                if (isAllChecked != value)
                {
                    isAllChecked = value;
                    RaisePropertyChanged(() => IsAllChecked);
                }
            }
        }

        /// <summary>
        /// Total checked files, main plus similar, as computed by RefreshCheckedStatistics and
        /// DataAllCheckChanged. FilesRecovery treats zero as nothing selected.
        /// </summary>
        private int checkedItemCount;
        /// <summary>
        /// 已选项
        /// </summary>
        public int CheckedItemCount
        {
            get
            {
                return checkedItemCount;
            }
            set
            {
                if (this.checkedItemCount != value)
                {
                    this.checkedItemCount = value;
                    this.RaisePropertyChanged(() => CheckedItemCount);
                }
            }
        }

        /// <summary>
        /// Sum of the Size values of those same files, in DiskFile.Size units; files without a size
        /// add 0.
        /// </summary>
        private double checkedItemSize;
        public double CheckedItemSize
        {
            get
            {
                return checkedItemSize;
            }
            set
            {
                if (this.checkedItemSize != value)
                {
                    this.checkedItemSize = value;
                    this.RaisePropertyChanged(() => CheckedItemSize);
                }
            }
        }

        /// <summary>
        /// One-based position of SelectedItem in DiskFiles, set by SelectedItem_Changed as IndexOf
        /// + 1.
        /// </summary>
        private int selectItemIndex = 1;
        public int SelectItemIndex
        {
            get
            {
                return selectItemIndex;
            }
            set
            {
                if (this.selectItemIndex != value)
                {
                    this.selectItemIndex = value;
                    this.RaisePropertyChanged(() => SelectItemIndex);
                }
            }
        }

        /// <summary>
        /// Checked files in the main list only, excluding similar files.
        /// </summary>
        private int selectFileCount;
        public int SelectFileCount
        {
            get
            {
                return selectFileCount;
            }
            set
            {
                if (this.selectFileCount != value)
                {
                    this.selectFileCount = value;
                    this.RaisePropertyChanged(() => SelectFileCount);
                }
            }
        }

        /// <summary>
        /// Set from DiskFiles.Count in WindowLoaded and passed to ShowFileResults on recovery.
        /// </summary>
        private int totalFileCount;
        public int TotalFileCount
        {
            get
            {
                return totalFileCount;
            }
            set
            {
                if (totalFileCount != value)
                {
                    totalFileCount = value;
                    this.RaisePropertyChanged(() => TotalFileCount);
                }
            }
        }

        /// <summary>
        /// Stored as a long and accessed with Interlocked, because worker threads and async
        /// continuations read it while the UI thread sets it; 1 means closed.
        /// </summary>
        private long closedFlag;
        /// <summary>
        /// 关闭
        /// </summary>
        public bool IsClosed
        {
            get
            {
                return Interlocked.Read(ref this.closedFlag) == 1;
            }
            private set
            {
                Interlocked.Exchange(ref this.closedFlag, (value ? 1 : 0));
            }
        }

        /// <summary>
        /// Where the listed files came from. None gives no suggest reasons and skips some
        /// analytics; Suggest enables tag-based reasons and skips the similar-file search.
        /// </summary>
        private SuggestionKind fileSource;
        public SuggestionKind FileSource
        {
            get
            {
                return fileSource;
            }
            set
            {
                if (this.fileSource != value)
                {
                    this.fileSource = value;
                    this.RaisePropertyChanged(() => FileSource);
                }
            }
        }

        /// <summary>
        /// The rotate and zoom flags are toggled by their commands, not set. Each click therefore
        /// flips the value and always raises a change notification, whatever the previous state.
        /// </summary>
        private bool isLeftRotate;
        /// <summary>
        /// 向左旋转
        /// </summary>
        public bool IsLeftRotate
        {
            get
            {
                return isLeftRotate;
            }
            set
            {
                if (this.isLeftRotate != value)
                {
                    this.isLeftRotate = value;
                    this.RaisePropertyChanged(() => IsLeftRotate);
                }
            }
        }

        private bool isRightRotate;
        /// <summary>
        /// 向右旋转
        /// </summary>
        public bool IsRightRotate
        {
            get
            {
                return isRightRotate;
            }
            set
            {
                if (this.isRightRotate != value)
                {
                    this.isRightRotate = value;
                    this.RaisePropertyChanged(() => IsRightRotate);
                }
            }
        }

        private bool isZoomIn;
        /// <summary>
        /// 放大
        /// </summary>
        public bool IsZoomIn
        {
            get
            {
                return isZoomIn;
            }
            set
            {
                if (this.isZoomIn != value)
                {
                    this.isZoomIn = value;
                    this.RaisePropertyChanged(() => IsZoomIn);
                }
            }
        }

        private bool isZoomOut;
        /// <summary>
        /// 缩小
        /// </summary>
        public bool IsZoomOut
        {
            get
            {
                return isZoomOut;
            }
            set
            {
                if (this.isZoomOut != value)
                {
                    this.isZoomOut = value;
                    this.RaisePropertyChanged(() => IsZoomOut);
                }
            }
        }

        /// <summary>
        /// Flipped on every preview change in SelectedItem_Changed, so each switch raises a change
        /// notification.
        /// </summary>
        private bool isReset;
        public bool IsReset
        {
            get
            {
                return isReset;
            }
            set
            {
                if (this.isReset != value)
                {
                    this.isReset = value;
                    this.RaisePropertyChanged(() => IsReset);
                }
            }
        }
        #endregion 属性

        #region 命令

        /// <summary>
        /// 页面加载
        /// </summary>
        private void WindowLoaded()
        {
            // Setup runs in its own try so that the workers below are still started if anything
            // here throws; errors are swallowed.
            try
            {
                // Lets WPF bind to DiskFiles while the workers read it, using syncRoot as the
                // shared lock.
                BindingOperations.EnableCollectionSynchronization(this.DiskFiles, this.syncRoot);
                WindowDocker.SetSuspended(true);
                WindowDocker.PostAttachUpdate();
                // Removing the handler before adding it keeps a single subscription even if the
                // window is loaded more than once.
                AnalyticsReporter.RemoveLoginHandler(this.OnLoginStateChanged);
                AnalyticsReporter.AddLoginHandler(this.OnLoginStateChanged);
                this.TotalFileCount = this.DiskFiles.Count;

                // 防止快速预览时刷新页面
                this.previewTimer = new DispatcherTimer();
                // The DispatcherTimer ticks on the UI thread. 500 ms is the quiet period a
                // selection must survive before it is previewed (see FileSelectChanged).
                this.previewTimer.Interval = TimeSpan.FromMilliseconds(500);
                this.previewTimer.Tick += this.SelectedItem_Changed;

                this.fileIds = DataParseHelper.FileDic.Keys;
                // ScrollItem must be non-null here. It becomes the initially selected and checked
                // file, and DataCheckChanged updates the select-all state and the totals for it.
                this.ScrollItem.IsPreviewSelected = true;

                this.ScrollItem.IsPreviewChecked = true;
                this.DataCheckChanged(this.ScrollItem);
            }
            catch
            {
            }

            try
            {
                // Both workers spend most of their time blocked on their AutoResetEvents, so they
                // are started as LongRunning to get dedicated threads instead of holding pool
                // threads.
                Task.Factory.StartNew(this.RunPreviewWorker, TaskCreationOptions.LongRunning);
                Task.Factory.StartNew(this.RunSimilarWorker, TaskCreationOptions.LongRunning);

                // The first preview bypasses the timer: the tag is set and the tick handler is
                // called directly.
                this.previewTimer.Tag = this.ScrollItem;
                this.SelectedItem_Changed(null, null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called from the analytics login event, which may arrive off the UI thread, so the
        /// buy-prompt refresh is posted to the UI.
        /// </summary>
        private void OnLoginStateChanged(bool isLogin)
        {
            DispatcherHelper.AsyncRunOnUI(this.RefreshDisplayBuy);
        }

        private void MediaOpened(object parameter)
        {
            // Only a PreviewDiskFile parameter is reported; anything else is ignored.
            if (!(parameter is PreviewDiskFile preview))
            {
                return;
            }

            // Reports the media open with one of two result strings, chosen by whether the preview
            // reached PreviewCompleted.
            AnalyticsReporter2.SendPreviewResult(preview, preview.PreviewStatus == PreviewStatus.PreviewCompleted ? RuntimeGuard.dpy(2051019523) : RuntimeGuard.dpy(2051019574));
        }

        /// <summary>
        /// 全选/全不选状态改变
        /// </summary>
        private void DataAllCheckChanged()
        {
            // Rebuilds the totals from scratch: checked similar files always count, then either
            // all main files or none. Example: main files of 10, 20 and 30 bytes plus one checked
            // similar file of 5 bytes. Checking all gives CheckedItemCount 4 and CheckedItemSize
            // 65; unchecking all gives 1 and 5.
            try
            {
                double selectSize = 0;
                var selectCount = 0;
                // FileDic must contain every stored similar ID. A missing key throws, and the
                // catch leaves the totals unchanged.
                foreach (var fileId in this.checkedSimilarFiles.Values.SelectMany(n => n.Keys))
                {
                    var file = DataParseHelper.FileDic[fileId];
                    selectCount += 1;
                    selectSize += file.Size.HasValue ? file.Size.Value : 0;
                }

                // An indeterminate (null) state is treated as unchecked.
                var isChecked = this.IsAllChecked ?? false;
                foreach (var file in this.DiskFiles)
                {
                    file.IsPreviewChecked = isChecked;
                }

                if (isChecked)
                {
                    this.SelectFileCount = this.DiskFiles.Count;
                    selectCount += this.SelectFileCount;
                    selectSize += this.DiskFiles.Sum(d => d.Size.HasValue ? (long)d.Size.Value : 0L);
                }
                else
                {
                    this.SelectFileCount = 0;
                }

                this.CheckedItemCount = selectCount;
                this.CheckedItemSize = selectSize;
            }
            catch
            {
            }
        }

        /// <summary>
        /// 改变数据选中状态
        /// </summary>
        private void DataCheckChanged(object parameter)
        {
            if (!(parameter is DiskFile))
            {
                return;
            }

            try
            {
                // Derives the tri-state box from the main list after one item changed. All on an
                // empty list returns true, so an empty DiskFiles reads as all checked.
                var isSelectAll = this.DiskFiles.All(d => d.IsPreviewChecked);
                if (isSelectAll)
                {
                    this.IsAllChecked = true;
                }
                else
                {
                    var isUnselectAll = this.DiskFiles.All(d => !d.IsPreviewChecked);
                    if (isUnselectAll)
                    {
                        this.IsAllChecked = false;
                    }
                    else
                    {
                        // A mixed selection shows the indeterminate state.
                        this.IsAllChecked = null;
                    }
                }

                this.RefreshCheckedStatistics();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 切换预览文件
        /// </summary>
        private void FileSelectChanged(object parameter)
        {
            try
            {
                // A null parameter, or a window not yet loaded or already closed (no timer), means
                // the selection is ignored.
                if (parameter == null || this.previewTimer == null)
                {
                    return;
                }

                // Restarting the timer debounces selection. Clicks at 0, 200 and 400 ms each
                // restart it, so only the item tagged at 400 ms is previewed, at 900 ms.
                this.previewTimer.Stop();
                // Marks the clicked item as selected right away, so the list reflects the click
                // before the preview loads.
                if (parameter is FileListItem rtFile)
                {
                    rtFile.IsPreviewSelected = true;
                }
                else if (parameter is DiskFile diskFile)
                {
                    diskFile.IsPreviewSelected = true;
                }
                this.previewTimer.Tag = parameter;
                this.previewTimer.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 改变相似文件选中状态
        /// </summary>
        private void SimilarCheckChanged(object parameter)
        {
            //  文件不能为空
            if (!(parameter is FileListItem file))
            {
                return;
            }

            try
            {
                //  添加/移除选中文件
                if (file.IsPreviewChecked)
                {
                    // The check box has already updated IsPreviewChecked, so the handler mirrors
                    // that into checkedSimilarFiles, keyed by the parent file ID.
                    if (!this.checkedSimilarFiles.ContainsKey(file.ParentFileId))
                    {
                        // Creates the inner set for a parent's first checked similar file.
                        this.checkedSimilarFiles.Add(file.ParentFileId, new Dictionary<int, bool>() { { file.DiskFile.Id, true } });
                    }
                    else
                    {
                        this.checkedSimilarFiles[file.ParentFileId].Add(file.DiskFile.Id, true);
                    }
                }
                else
                {
                    if (this.checkedSimilarFiles.TryGetValue(file.ParentFileId, out Dictionary<int, bool> dpfDic))
                    {
                        dpfDic.Remove(file.DiskFile.Id);
                        // Empty groups are removed, so ProcessSimilarQueue finds no entry for a
                        // parent with nothing checked.
                        if (dpfDic.Count == 0)
                        {
                            this.checkedSimilarFiles.Remove(file.ParentFileId);
                        }
                    }
                }

                //  加载页面信息
                this.RefreshCheckedStatistics();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 刷新选中统计
        /// </summary>
        private void RefreshCheckedStatistics()
        {
            // Counts checked main files first and publishes that as SelectFileCount, then adds
            // every checked similar file for CheckedItemCount and CheckedItemSize. Example: two
            // checked main files of 100 and 50 and one similar file of 25 give SelectFileCount 2,
            // CheckedItemCount 3 and CheckedItemSize 175.
            try
            {
                var selectCount = 0;
                double selectSize = 0;
                foreach (var file in this.DiskFiles)
                {
                    if (file.IsPreviewChecked)
                    {
                        selectCount += 1;
                        selectSize += file.Size.HasValue ? file.Size.Value : 0;
                    }
                }
                this.SelectFileCount = selectCount;

                foreach (var fileId in this.checkedSimilarFiles.Values.SelectMany(n => n.Keys))
                {
                    var file = DataParseHelper.FileDic[fileId];
                    selectCount += 1;
                    selectSize += file.Size.HasValue ? file.Size.Value : 0;
                }
                this.CheckedItemCount = selectCount;
                this.CheckedItemSize = selectSize;
            }
            catch
            {
            }
        }

        /// <summary>
        /// 页面向上预览
        /// </summary>
        private void UpPreview(object parameter)
        {
            try
            {
                //  相似性预览
                if (this.PreviewFile.IsSimilar)
                {
                    // Similar mode. IndexOf returns -1 when no similar item is selected, and the
                    // index <= 0 test then stops exactly as it does at the first item.
                    var index = this.SimilarFiles.IndexOf(this.SimilarSelectedItem);
                    if (index <= 0)
                    {
                        return;
                    }

                    var file = this.SimilarFiles[index - 1];
                    // SimilarScrollItem brings the new item into view, and the tag then names it
                    // for the tick handler.
                    this.SimilarScrollItem = file;
                    file.IsPreviewSelected = true;
                    this.previewTimer.Tag = file;
                }
                else
                {
                    // Main mode uses SelectedItem. At the first item, or when SelectedItem is not
                    // in the list, nothing changes.
                    var index = this.DiskFiles.IndexOf(this.SelectedItem);
                    if (index <= 0)
                    {
                        return;
                    }

                    var file = this.DiskFiles[index - 1];
                    file.IsPreviewSelected = true;
                    this.ScrollItem = file;
                    this.previewTimer.Tag = file;
                }

                // Calls the tick handler directly, so button or key navigation previews at once
                // without the 500 ms debounce.
                this.SelectedItem_Changed(null, null);
                // Reported after navigation, so the extension and IsSimilar describe the newly
                // previewed file.
                AnalyticsReporter2.ReportRecoverEvent(AnalyticsEvent.Preview_Trigger_Previous, parameter?.ToString(), this.PreviewFile.DiskFile?.Extension, this.PreviewFile.IsSimilar);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 页面向下预览
        /// </summary>
        private void DownPreview(object parameter)
        {
            try
            {
                //  相似性预览
                if (this.PreviewFile.IsSimilar)
                {
                    var index = this.SimilarFiles.IndexOf(this.SimilarSelectedItem);
                    // Stops at the last item. When nothing is selected, IndexOf gives -1, which
                    // passes this test for a non-empty list and moves to index 0. For an empty
                    // list, Count - 1 is -1 and the method returns.
                    if (index >= (this.SimilarFiles.Count - 1))
                    {
                        return;
                    }

                    var file = this.SimilarFiles[index + 1];
                    this.SimilarScrollItem = file;
                    file.IsPreviewSelected = true;
                    this.previewTimer.Tag = file;
                }
                else
                {
                    var index = this.DiskFiles.IndexOf(this.SelectedItem);
                    if (index >= (this.DiskFiles.Count - 1))
                    {
                        return;
                    }

                    var file = this.DiskFiles[index + 1];
                    this.ScrollItem = file;
                    file.IsPreviewSelected = true;
                    this.previewTimer.Tag = file;
                }

                this.SelectedItem_Changed(null, null);
                AnalyticsReporter2.ReportRecoverEvent(AnalyticsEvent.Preview_Trigger_Next, parameter?.ToString(), this.PreviewFile.DiskFile?.Extension, this.PreviewFile.IsSimilar);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 源文件向上预览
        /// </summary>
        private void SourceUpPreview(object parameter)
        {
            try
            {
                // Source navigation always walks the main list, even while a similar file is
                // shown, so it switches from the similar view to the neighbouring main file.
                var index = this.DiskFiles.IndexOf(this.SelectedItem);
                if (index <= 0)
                {
                    return;
                }

                var file = this.DiskFiles[index - 1];
                file.IsPreviewSelected = true;
                this.ScrollItem = file;
                this.previewTimer.Tag = file;
                this.SelectedItem_Changed(null, null);
                AnalyticsReporter2.ReportRecoverEvent(AnalyticsEvent.Preview_Trigger_PreviousSource, parameter?.ToString(), this.PreviewFile.DiskFile?.Extension, this.PreviewFile.IsSimilar);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 源文件向下预览
        /// </summary>
        private void SourceDownPreview(object parameter)
        {
            try
            {
                var index = this.DiskFiles.IndexOf(this.SelectedItem);
                if (index >= (this.DiskFiles.Count - 1))
                {
                    return;
                }

                var file = this.DiskFiles[index + 1];
                this.ScrollItem = file;
                file.IsPreviewSelected = true;
                this.previewTimer.Tag = file;
                this.SelectedItem_Changed(null, null);
                AnalyticsReporter2.ReportRecoverEvent(AnalyticsEvent.Preview_Trigger_NextSource, parameter?.ToString(), this.PreviewFile.DiskFile?.Extension, this.PreviewFile.IsSimilar);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 页面放大页面
        /// </summary>
        private void ZoomIn()
        {
            try
            {
                this.IsZoomIn = !this.IsZoomIn;
                // Zoom and rotate events are all reported with the same fixed label, together with
                // the current extension and similar flag.
                AnalyticsReporter2.ReportRecoverEvent(AnalyticsEvent.Preview_Trigger_ZoomIn, RuntimeGuard.dpy(2051020455),
                                       this.PreviewFile.DiskFile?.Extension, this.PreviewFile.IsSimilar);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 页面缩小
        /// </summary>
        private void ZoomOut()
        {
            try
            {
                this.IsZoomOut = !this.IsZoomOut;
                AnalyticsReporter2.ReportRecoverEvent(AnalyticsEvent.Preview_Trigger_ZoomOut, RuntimeGuard.dpy(2051020455),
                                       this.PreviewFile.DiskFile?.Extension, this.PreviewFile.IsSimilar);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 向左旋转文件
        /// </summary>
        private void LeftRotate()
        {
            try
            {
                this.IsLeftRotate = !this.IsLeftRotate;
                AnalyticsReporter2.ReportRecoverEvent(AnalyticsEvent.Preview_Trigger_RotateLeft, RuntimeGuard.dpy(2051020455), this.PreviewFile.DiskFile?.Extension, this.PreviewFile.IsSimilar);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 向右旋转文件
        /// </summary>
        private void RightRotate()
        {
            try
            {
                this.IsRightRotate = !this.IsRightRotate;
                AnalyticsReporter2.ReportRecoverEvent(AnalyticsEvent.Preview_Trigger_RotateRight, RuntimeGuard.dpy(2051020455), this.PreviewFile.DiskFile?.Extension, this.PreviewFile.IsSimilar);
            }
            catch
            {
            }
        }
        #endregion 命令

        #region 事件

        /// <summary>
        /// Tick handler and direct entry point for every preview change; the item to show is read
        /// from previewTimer.Tag. It replaces PreviewFile, checks in order whether the file can be
        /// previewed at all, routes audio and video through PreviewContent, queues other formats
        /// for the render worker, and finally queues a similar-file search when appropriate.
        /// Returns before the try skip that search. Returns inside the try do not, because the
        /// finally still runs.
        /// </summary>
        private void SelectedItem_Changed(object sender, EventArgs e)
        {
            FileListItem rtFile = null;
            // Each tick stops the timer, so a preview happens once per quiet period.
            this.previewTimer?.Stop();

            // Status of the outgoing preview, captured before it is replaced. It is used later to
            // stop a repair player that was still Previewing.
            var previewStatus = this.PreviewFile?.PreviewStatus ?? PreviewStatus.None;

            this.IsReset = !this.IsReset;

            var isNotInRepairedPath = false;
            DiskFile file = null;
            // A FileListItem tag means a similar-list item. Its DiskFile is previewed in similar
            // mode, and isNotInRepairedPath suppresses a new similar search so the similar list
            // stays as it is.
            if (this.previewTimer.Tag is FileListItem rtTag)
            {
                rtFile = rtTag;
                file = rtFile.DiskFile;
                if (file == null)
                {
                    return;
                }

                //  相似性文件，与当前预览文件为同一文件时，直接退出
                if (this.PreviewFile != null && this.PreviewFile.IsSimilar && this.PreviewFile.DiskFile == file)
                {
                    // The same file is already previewed in the same mode. Nothing is reset and no
                    // similar search is queued, since this return comes before the try; the
                    // main-list branch below does the same.
                    return;
                }
                this.SimilarSelectedItem = rtFile;
                isNotInRepairedPath = true;
            }
            else
            {
                file = this.previewTimer.Tag as DiskFile;
                if (file == null)
                {
                    return;
                }

                //  文件预览时，预览文件为相同文件时，直接退出
                if (this.PreviewFile != null && !this.PreviewFile.IsSimilar && this.PreviewFile.DiskFile == file)
                {
                    return;
                }

                // Choosing the main file that is already SelectedItem keeps the existing similar
                // list instead of searching again. For example, this happens when moving from a
                // similar preview back to its parent.
                if (this.SelectedItem == file)
                {
                    isNotInRepairedPath = true;
                }

                this.SelectedItem = file;
                // IndexOf + 1 gives a one-based position; a file not in the list yields 0.
                this.SelectItemIndex = this.DiskFiles.IndexOf(file) + 1;
            }

            try
            {
                // The outgoing preview is cleared and marked IsCanceled before it is replaced, so
                // both workers drop it if it is still queued or in progress.
                if (this.PreviewFile != null)
                {
                    this.PreviewFile.PreviewStatus = PreviewStatus.None;
                    this.PreviewFile.PreviewContent = string.Empty;
                    this.PreviewFile.ArchiveInfo = null;
                    this.PreviewFile.IsCanceled = true;
                    this.PreviewFile.RepairPath = string.Empty;
                    // A video repair still in progress on the old preview is stopped before
                    // switching.
                    if (this.PreviewFile.PreviewFormat == PreviewFormat.Video && this.IsAiRepairAnimating)
                        StopAiRepairPlayer();
                }
                // A fresh object for each selection is what lets the cancel flag above isolate
                // stale work from the new preview.
                this.PreviewFile = new PreviewDiskFile
                {
                    DiskFile = file,
                    SuggestReason = this.isNoticeReason(file),
                    PreviewFormat = this.isPreviewFormat(file),
                    PreviewStatus = PreviewStatus.None,
                    DisplayBuy = !PurchaseFlow.HasEntitlement(),
                    StartTime = DateTime.UtcNow,
                    HasRepaired = false,
                    IsSimilar = this.previewTimer.Tag is FileListItem,
                };

                // A missing or non-positive size fails immediately, without a FailReason.
                if (!file.Size.HasValue || file.Size <= 0)
                {
                    AnalyticsReporter2.SendPreviewResult(this.PreviewFile, RuntimeGuard.dpy(2051020458));
                    this.PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
                    return;
                }

                // No renderer for this file type (see isPreviewFormat).
                if (this.PreviewFile.PreviewFormat == PreviewFormat.None)
                {
                    AnalyticsReporter2.SendPreviewResult(this.PreviewFile, RuntimeGuard.dpy(2051020458));
                    this.PreviewFile.FailReason = PreviewFailReason.NotSupport;
                    this.PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
                    return;
                }

                // Video and audio skip the size cap. Other types must be within the configured
                // image or document maximum, and the empty branch means the size is acceptable.
                // Example: with an image limit of 200, a photo of size 300 fails with SizeLimit.
                if (file.FolderType != FolderType.CVideo && file.FolderType != FolderType.EAudio)
                {
                    if ((file.FolderType == FolderType.BPhoto && file.Size <= ConfigManager.GetInstance().GetImagePreviewMaxSize())
                        || (file.FolderType == FolderType.Document && file.Size <= ConfigManager.GetInstance().GetDocPreviewMaxSize())
                        || (file.FolderType == FolderType.GEmail && file.Size <= ConfigManager.GetInstance().GetDocPreviewMaxSize())
                        || (file.FolderType == FolderType.DDatabase && file.Size <= ConfigManager.GetInstance().GetDocPreviewMaxSize())
                        || (file.FolderType == FolderType.FArchive && file.Size <= ConfigManager.GetInstance().GetDocPreviewMaxSize())
                        )
                    {
                    }
                    else
                    {
                        AnalyticsReporter2.SendPreviewResult(this.PreviewFile, RuntimeGuard.dpy(2051020420));
                        this.PreviewFile.FailReason = PreviewFailReason.SizeLimit;
                        this.PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
                        return;
                    }
                }

                // Files of this scan type and of Deep_FileType are not previewed. Deep-scan images
                // get NotAvailable; everything else gets NotSupport.
                if (file.ScanType == FileScanType.ScanType_0x6E)
                {
                    AnalyticsReporter2.SendPreviewResult(this.PreviewFile, RuntimeGuard.dpy(2051020437));
                    this.PreviewFile.FailReason = PreviewFailReason.NotSupport;
                    this.PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
                    return;
                }

                if (file.ScanType == FileScanType.Deep_FileType)
                {
                    AnalyticsReporter2.SendPreviewResult(this.PreviewFile, RuntimeGuard.dpy(2051020437));
                    if (this.PreviewFile.PreviewFormat == PreviewFormat.Image)
                    {
                        this.PreviewFile.FailReason = PreviewFailReason.NotAvailable;
                        this.PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
                    }
                    else
                    {
                        this.PreviewFile.FailReason = PreviewFailReason.NotSupport;
                        this.PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
                    }
                    return;
                }

                // A file that has already been through a repair is shown from its stored result
                // instead of being previewed again. The result panel appears if that stored result
                // is a failure.
                if (this.GetPreviewRepaired(this.PreviewFile))
                {
                    if (previewStatus == PreviewStatus.Previewing)
                        StopAiRepairPlayer();
                    IsAiRepairResultVisible = this.PreviewFile.PreviewStatus == PreviewStatus.PreviewFailed;
                    return;
                }

                // From here the preview is in progress.
                this.PreviewFile.PreviewStatus = PreviewStatus.Previewing;
                if (this.PreviewFile.PreviewFormat == PreviewFormat.Audio)
                {
                    // Raw audio scan types fail as NotAvailable for both audio and video previews.
                    if (file.ScanType == FileScanType.Raw_Mp3
                        || file.ScanType == FileScanType.Raw_M4A
                        || file.ScanType == FileScanType.Raw_WAV
                        )
                    {
                        this.PreviewFile.FailReason = PreviewFailReason.NotAvailable;
                        this.PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
                        return;
                    }
                    // Audio is not sent to the render worker. Instead, PreviewContent gets a
                    // fileid/fileurl string built from the file ID and its resolved location key,
                    // and the status stays Previewing; video does the same below.
                    this.PreviewFile.PreviewContent = $"fileid:{file.Id};fileurl:{DiskScanner.Instance.ResolveFileLocationKey(file)}";
                }
                else if (this.PreviewFile.PreviewFormat == PreviewFormat.Video)
                {
                    if (file.ScanType == FileScanType.Raw_Mp3
                        || file.ScanType == FileScanType.Raw_M4A
                        || file.ScanType == FileScanType.Raw_WAV
                        )
                    {
                        this.PreviewFile.FailReason = PreviewFailReason.NotAvailable;
                        this.PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
                        return;
                    }

                    // Video preview also needs at least the configured minimum from GetAvailableMemory().
                    // Otherwise it fails as NotSupport.
                    var diskSize = NativeMethods2.GetAvailableMemory();
                    if (diskSize < (ulong)ConfigManager.GetInstance().GetVideoScanPreviewMinSize())
                    {
                        ProcessHelper.LogInfo($"fileid:{file.Id}: " + $"  diskSize:{diskSize}; IsRepairSuccessed:{file.IsRepairSuccessed}");
                        AnalyticsReporter2.SendPreviewResult(this.PreviewFile, RuntimeGuard.dpy(2051020458));
                        this.PreviewFile.FailReason = PreviewFailReason.NotSupport;
                        this.PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
                        return;
                    }
                    this.PreviewFile.PreviewContent = $"fileid:{file.Id};fileurl:{DiskScanner.Instance.ResolveFileLocationKey(file)}";
                }
                else
                {
                    // Other formats go to the render worker. Any previous repair player still
                    // Previewing is stopped first.
                    if (previewStatus == PreviewStatus.Previewing)
                        StopAiRepairPlayer();
                    this.FileQueue.Enqueue(this.PreviewFile);
                    // Wakes the worker if it is waiting.
                    this.eventWaitingPreviewedTask.Set();
                }
            }
            catch
            {
            }
            finally
            {
                // Unless suppressed above, a new similar search is queued for the new preview;
                // suggestion lists never search. The list is cleared first, so stale similar files
                // are not shown while the search runs.
                if (!isNotInRepairedPath)
                {
                    if (this.FileSource != SuggestionKind.Suggest)
                    {
                        this.SimilarFiles = null;
                        this.SimilarCount = 0;
                        this.SimilarFileQueue.Enqueue(this.PreviewFile);
                        this.eventWaitingSimilarTask.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the file has already been through a repair and the preview state is
        /// now final, telling the caller to stop. For video, a stored repaired file completes the
        /// preview, hides the buy prompt and sets RepairPath; no stored file means failure. Other
        /// formats marked processed are shown as failed. Any other case, or an exception, returns
        /// false and the normal preview continues.
        /// </summary>
        private bool GetPreviewRepaired(PreviewDiskFile preview)
        {
            if (preview?.DiskFile == null || !preview.DiskFile.IsRepairSuccessed)
                return false;
            try
            {
                if (preview.PreviewFormat == PreviewFormat.Video)
                {
                    var sourcePaths = StoragePaths.FindFilesById(preview.DiskFile);
                    if (sourcePaths.Length > 0 && File.Exists(sourcePaths[0]))
                    {
                        preview.RepairPath = sourcePaths[0];
                        preview.HasRepaired = true;
                        preview.DisplayBuy = false;
                        preview.PreviewStatus = PreviewStatus.PreviewCompleted;
                    }
                    else
                    {
                        preview.PreviewStatus = PreviewStatus.PreviewFailed;
                    }
                    return true;
                }

                if (AnalyticsReporter2.IsFileProcessed(preview.DiskFile))
                {
                    preview.PreviewStatus = PreviewStatus.PreviewFailed;
                    return true;
                }
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051020290));
                return false;
            }
            return false;
        }

        /// <summary>
        /// Maps folder type and file name to a renderer. Office formats depend on the conversion
        /// host being available or the ProgId being registered, so the same file can map to Office
        /// on one machine and None on another. Unknown types and IOther stay None.
        /// </summary>
        private PreviewFormat isPreviewFormat(DiskFile diskFile)
        {
            var previewFormat = PreviewFormat.None;
            switch (diskFile.FolderType)
            {
                case FolderType.BPhoto:
                    previewFormat = FileTypeRegistry.IsDirectOrDocumentFile(diskFile.FileName) ? PreviewFormat.Image : PreviewFormat.None;
                    break;
                case FolderType.CVideo:
                    previewFormat = PreviewFormat.Video;
                    break;
                case FolderType.EAudio:
                    previewFormat = PreviewFormat.Audio;
                    break;
                case FolderType.Document:
                case FolderType.GEmail:
                    if (ConversionHost.IsBinaryExtension(diskFile.FileName))//PDF文件类型
                    {
                        previewFormat = PreviewFormat.Pdf;
                    }
                    else if (ConversionHost.IsSecondaryExtension(diskFile.FileName)) //Office文件类型
                    {
                        previewFormat = ConversionHost.CheckAvailability() ? PreviewFormat.Office : PreviewFormat.None;
                    }
                    else if (ConversionHost.IsLegacyExtension(diskFile.FileName))
                    {
                        previewFormat = ConversionHost.IsProgIdRegistered() ? PreviewFormat.Office : PreviewFormat.None;
                    }
                    else if (ConversionHost.IsPrimaryExtension(diskFile.FileName)) //Txt文件类型
                    {
                        previewFormat = PreviewFormat.Text;
                    }
                    else if (FileTypeRegistry.IsDirectOrDocumentFile(diskFile.FileName))
                    {
                        previewFormat = PreviewFormat.Image;
                    }
                    else
                    {
                        previewFormat = PreviewFormat.None;
                    }
                    break;
                case FolderType.DDatabase:
                    previewFormat = ConversionHost.IsPrimaryExtension(diskFile.FileName) ? PreviewFormat.Text : PreviewFormat.None;
                    break;
                case FolderType.FArchive:
                    previewFormat = ConversionHost.IsIncludedExtension(diskFile.FileName) ? PreviewFormat.Archive : PreviewFormat.None;
                    break;
                case FolderType.IOther:
                default:
                    break;
            }

            return previewFormat;
        }

        /// <summary>
        /// Only suggestion lists get a reason, taken from the file's tag type. Other tag types,
        /// other sources and errors give None.
        /// </summary>
        private SuggestReason isNoticeReason(DiskFile diskFile)
        {
            SuggestReason result = SuggestReason.None;

            try
            {
                if (this.FileSource == SuggestionKind.None)
                {
                    return result;
                }

                if (this.FileSource == SuggestionKind.Suggest)
                {
                    switch (diskFile.TagType)
                    {
                        case TagsType.Artists:
                            result = SuggestReason.TagArtist;
                            break;

                        case TagsType.Camera:
                            result = SuggestReason.TagCamera;
                            break;

                        case TagsType.LastEditor:
                            result = SuggestReason.TagEditor;
                            break;
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// 待预览文件线程体
        /// </summary>
        private void ProcessPreviewQueue()
        {
            // Render worker loop: it sleeps while the queue is empty, otherwise takes the newest
            // preview, obtains a readable copy of the file, renders it by format and posts the
            // status to the UI thread. Every exception is swallowed, so one bad file does not end
            // the loop; only cancellation does.
            while (!this.cancellationTokenSource.IsCancellationRequested)
            {
                PreviewDiskFile preview = null;
                try
                {
                    if (this.FileQueue.IsEmpty)
                    {
                        // After WaitOne returns, the loop re-checks cancellation, which is how
                        // WindowClosed's Set ends the thread.
                        this.eventWaitingPreviewedTask.WaitOne();
                        continue;
                    }

                    // Drains the queue and keeps the last item: if three selections were queued,
                    // only the third is rendered.
                    while (!this.FileQueue.IsEmpty)
                    {
                        this.FileQueue.TryDequeue(out preview);
                    }

                    if (preview == null || preview.IsCanceled)
                    {
                        continue;
                    }

                    var file = preview.DiskFile;
                    var repairedPath = string.Empty;

                    #region 获取修复文件
                    try
                    {
                        ProcessHelper.LogInfo(RuntimeGuard.dpy(2051020791) + file.Extension + RuntimeGuard.dpy(2051020738));

                        var errorCode = 0;
                        // These scan types are read directly from their SourcePath; all others
                        // need a copy extracted by TryGetRepairedFile.
                        if (file.ScanType == FileScanType.SpecificFile || file.ScanType == FileScanType.ScanType_0x21
                            || file.ScanType == FileScanType.ScanType_0x24 || file.ScanType == FileScanType.ScanType_0x27)
                        {
                            errorCode = 0;
                            repairedPath = file.SourcePath;
                        }
                        else if (!this.TryGetRepairedFile(file, out repairedPath, out errorCode, preview.IsRepairing))
                        {
                            AnalyticsReporter2.SendPreviewResult(preview, RuntimeGuard.dpy(2051020759));
                            // Error code 12, set by TryGetRepairedFile when the scanning client
                            // returns an exit code, resets the status to None. Any other failure
                            // marks the preview as failed.
                            preview.PreviewStatus = errorCode == 12
                                ? PreviewStatus.None : PreviewStatus.PreviewFailed;
                            ProcessHelper.LogInfo(RuntimeGuard.dpy(2051020706));
                            continue;
                        }
                    }
                    catch
                    {
                    }
                    #endregion
                    // A None status means the preview was reset, either just above or by
                    // SelectedItem_Changed clearing the old object, so nothing is rendered.
                    if (this.IsClosed || preview.IsCanceled || preview.PreviewStatus == PreviewStatus.None)
                    {
                        continue;
                    }

                    // When IsRepairing is set, earlier output for this file is cleared before
                    // rendering. If the cleanup refuses a path outside the shared or root folder,
                    // the preview fails rather than render over stale content. The flag and repair
                    // state are then reset so the next pass does a normal preview.
                    if (preview.IsRepairing)
                    {
                        if (!ClearOldContents(preview, repairedPath))
                        {
                            preview.PreviewStatus = PreviewStatus.PreviewFailed;
                            continue;
                        }
                        preview.IsRepairing = false;
                        preview.HasRepaired = false;
                        preview.RepairPath = string.Empty;
                    }
                    // Defaults to failed, so an unhandled format or an exception inside a renderer
                    // reports failure.
                    PreviewStatus previewStatus = PreviewStatus.PreviewFailed;

                    try
                    {
                        if (preview.PreviewFormat == PreviewFormat.Image)
                        {
                            // Each renderer receives the extracted path and returns the final
                            // status; Office and PDF share one renderer.
                            previewStatus = this.PreviewImage(preview, repairedPath);
                        }
                        else if (preview.PreviewFormat == PreviewFormat.Text)
                        {
                            previewStatus = this.PreviewText(preview, repairedPath);
                        }
                        else if (preview.PreviewFormat == PreviewFormat.Office || preview.PreviewFormat == PreviewFormat.Pdf)
                        {
                            previewStatus = this.PreviewOffice(preview, repairedPath);
                        }
                        else if (preview.PreviewFormat == PreviewFormat.Archive)
                        {
                            previewStatus = this.PreviewArchive(preview, repairedPath);
                        }
                    }
                    catch
                    {
                    }

                    // The status is assigned on the UI thread, and the lambda captures the local
                    // so the posted action sees this pass's value.
                    DispatcherHelper.AsyncRunOnUI(() => { preview.PreviewStatus = previewStatus; });
                    ProcessHelper.LogInfo(RuntimeGuard.dpy(2051020681));
                }
                catch
                {
                }
            }

            //  释放相应文件
            try
            {
                // Runs once the loop ends. The fields are nulled so later null-conditional uses
                // skip them.
                this.cancellationTokenSource?.Dispose();
                this.eventWaitingPreviewedTask?.Dispose();
                this.cancellationTokenSource = null;
                this.eventWaitingPreviewedTask = null;
            }
            catch
            {
            }

            // Releases the helper singletons again, this time from the worker thread after it
            // stops.
            this.StopAiRepairPlayer();
        }

        /// <summary>
        /// 已预览文件线程体
        /// </summary>
        private void ProcessSimilarQueue()
        {
            // Similar-file worker. It takes one preview at a time, waits briefly, asks
            // DuplicateFileFinder for files like it and publishes the list on the UI thread.
            // Previews cancelled in the meantime are skipped at each step, and a closed window
            // ends the method.
            while (!this.similarCancellationTokenSource.IsCancellationRequested)
            {
                PreviewDiskFile preview = null;
                try
                {
                    if (this.IsClosed)
                    {
                        return;
                    }

                    if (this.SimilarFileQueue.IsEmpty)
                    {
                        this.eventWaitingSimilarTask.WaitOne();
                        continue;
                    }

                    // One preview per pass; later entries are handled in later iterations unless
                    // they have been cancelled.
                    this.SimilarFileQueue.TryDequeue(out preview);
                    if (preview == null || preview.IsCanceled)
                    {
                        continue;
                    }
                    // The 100 ms pause lets a quick follow-up selection cancel this preview before
                    // the search starts.
                    Thread.Sleep(100);
                    if (preview.IsCanceled)
                    {
                        continue;
                    }

                    // Passes the similar IDs already checked under this parent, so the returned
                    // list can reflect them; null when none are checked.
                    var checkedSimilarIds = this.checkedSimilarFiles.ContainsKey(preview.DiskFile.Id) ? this.checkedSimilarFiles[preview.DiskFile.Id] : null;
                    var parentSimilarFiles = DuplicateFileFinder.FindSimilarFiles(preview, this.fileIds, checkedSimilarIds);

                    // A null result, or a preview replaced during the search, leaves SimilarFiles
                    // as it was.
                    if (parentSimilarFiles == null || preview.IsCanceled)
                    {
                        continue;
                    }

                    if (this.IsClosed)
                    {
                        return;
                    }

                    // The list is replaced on the UI thread, since the view binds to it.
                    DispatcherHelper.AsyncRunOnUI(() => { this.SimilarFiles = parentSimilarFiles; });
                }
                catch
                {
                }
            }

            //  释放相应文件
            try
            {
                this.similarCancellationTokenSource?.Dispose();
                this.eventWaitingSimilarTask?.Dispose();
                this.similarCancellationTokenSource = null;
                this.eventWaitingSimilarTask = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Produces a readable copy of a scanned file under the root folder, named from the file ID
        /// and extension. An existing copy is reused unless isRepairing is set, in which case it is
        /// deleted and rebuilt. errorCode starts at 1, becomes the submit result, and becomes 12
        /// when the client for this scan type reports an exit code. Code 1903 counts as success
        /// after raising the finished event.
        /// </summary>
        private bool TryGetRepairedFile(DiskFile diskFile, out string repairPath, out int errorCode, bool isRepairing)
        {
            errorCode = 1;
            repairPath = Path.Combine(StoragePaths.GetRootFolder(), string.Format(RuntimeGuard.dpy(2051020647), diskFile.Id, SytaRel.Helper.PathHelper.GetExtension(diskFile.FileName)));
            try
            {
                if (File.Exists(repairPath))
                {
                    if (!isRepairing)
                    {
                        errorCode = 0;
                        return true;
                    }
                    else
                        File.Delete(repairPath);
                }
                ProcessHelper.LogInfo("GetPreviewUrl:diskFile" + diskFile.FileName);
                errorCode = DiskFileOperations.SubmitFileScan(diskFile, repairPath, default(int?));
                if (errorCode == 1903)
                {
                    NasScanClient.GetInstance().RaiseFinished();
                    return true;
                }

                long? exitCode;
                // Each scan type talks to a different client, and only its exit code is consulted.
                switch (diskFile.ScanType)
                {
                    case FileScanType.DiskFile:
                        exitCode = SharedMemoryPipeClient.GetInstance().GetExitCode();
                        break;
                    case FileScanType.ScanType_0x6E:
                        exitCode = CloudSharedMemoryChannel.GetInstance().GetExitCode();
                        break;
                    default:
                        exitCode = PipeClientBase.Instance().GetExitCode();
                        break;
                }

                if (exitCode != null)
                {
                    errorCode = 12;
                }
                // Apart from the 1903 case, success is decided only by whether the copy now exists
                // on disk.
                return File.Exists(repairPath);
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Deletes earlier output for a file before it is re-rendered: its per-ID folder under the
        /// shared folder and, for Office or PDF, the converted file next to repairPath. Each path
        /// is resolved with GetFullPath and must stay under its base folder; otherwise the method
        /// returns false. Exceptions are logged and also give false.
        /// </summary>
        private bool ClearOldContents(PreviewDiskFile preview, string repairPath)
        {
            try
            {
                // Adding a separator after trimming makes the prefix test exact. With base C:\s\,
                // a target C:\s\42 passes, while C:\s2\42 does not.
                var temp = Path.GetFullPath(StoragePaths.GetSharedFolder()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var targetPath = Path.GetFullPath(Path.Combine(temp, preview.DiskFile.Id.ToString()));
                // 判断目标路径是否以指定路径开始
                if (!targetPath.StartsWith(temp, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                if (Directory.Exists(targetPath))
                {
                    Directory.Delete(targetPath, true);
                }

                if (preview.PreviewFormat == PreviewFormat.Office || preview.PreviewFormat == PreviewFormat.Pdf)
                {
                    // The converted file lives beside repairPath, which is under the root folder,
                    // so the same prefix check uses the root folder as its base.
                    var root = Path.GetFullPath(StoragePaths.GetRootFolder()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    var otxtExt = ConversionHost.IsLegacyExtension(preview.DiskFile.FileName) ? RuntimeGuard.dpy(2051020620) : RuntimeGuard.dpy(2051035783);
                    var otxtPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(repairPath), Path.GetFileNameWithoutExtension(repairPath) + otxtExt));

                    // 判断目标路径是否以指定路径开始
                    if (!otxtPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }

                    // 删除已存在的文件
                    if (File.Exists(otxtPath))
                    {
                        File.Delete(otxtPath);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051020625));
                return false;
            }
        }

        /// <summary>
        /// Lists archive entries with a timeout. It succeeds only when at least one entry is found,
        /// storing the count and the entries in ArchiveInfo.
        /// </summary>
        private PreviewStatus PreviewArchive(PreviewDiskFile preview, string path)
        {
            var result = PreviewStatus.PreviewFailed;
            try
            {
                if (FileSystemTools.ListFolderWithTimeout(path, out List<DiskBase> lstArchiveInfo)
                    && lstArchiveInfo != null && lstArchiveInfo.Count > 0)
                {
                    preview.ArchiveInfo = new ArchiveInfo { Count = lstArchiveInfo.Count, ArchiveDatas = lstArchiveInfo };
                    result = PreviewStatus.PreviewCompleted;
                }
            }
            catch (Exception ex)
            {
                result = PreviewStatus.PreviewFailed;
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051020549));
            }
            return result;
        }

        /// <summary>
        /// Shows at most the first 3 KB. The buffer is 3072 bytes, or the file length if smaller: a
        /// 10,000-byte file reads 3072 bytes, and a 500-byte file reads 500. Only the bytes
        /// actually read are decoded.
        /// </summary>
        private PreviewStatus PreviewText(PreviewDiskFile preview, string path)
        {
            var result = PreviewStatus.PreviewFailed;

            try
            {
                var stringBuilder = new StringBuilder();
                using (var filestream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] databuffer = new byte[filestream.Length > 3 * 1024 ? 3 * 1024 : filestream.Length];
                    var count = filestream.Read(databuffer, 0, databuffer.Length);
                    var encoding = Encoding.UTF8;
                    try
                    {
                        // The charset is guessed from the buffer; with no result or an error,
                        // UTF-8 is used.
                        var detected = CharsetDetector.DetectFromBytes(databuffer)?.Detected;
                        if (detected != null)
                        {
                            encoding = detected.Encoding;
                        }
                    }
                    catch
                    {
                    }
                    stringBuilder.Append(encoding.GetString(databuffer, 0, count));
                }
                preview.PreviewContent = stringBuilder.ToString();
                result = PreviewStatus.PreviewCompleted;
            }
            catch (Exception ex)
            {
                result = PreviewStatus.PreviewFailed;
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051020549));
            }

            return result;
        }

        /// <summary>
        /// Chooses one of three sources: a repaired image already in the file's repair folder, a
        /// freshly repaired image for files that need it, or the extracted file itself. A thumbnail
        /// is loaded only to confirm that the image decodes. It is released in finally, and success
        /// means it loaded.
        /// </summary>
        private PreviewStatus PreviewImage(PreviewDiskFile preview, string path)
        {
            var context = new ImageLoadContext { preview = preview };
            BitmapSource bitmapSource = null;
            var result = PreviewStatus.PreviewFailed;

            try
            {
                // PreviewContent always points at the extracted file; RepairPath is set as well
                // when a repaired image is used.
                preview.PreviewContent = path;
                var repairFolder = Path.Combine(StoragePaths.GetSharedFolder(), string.Format(RuntimeGuard.dpy(2051020561), preview.DiskFile.Id));
                if (ComponentBase.TryGetFirstFile(repairFolder, out string repairedFile))
                {
                    preview.HasRepaired = true;
                    preview.RepairPath = repairedFile;
                    bitmapSource = ImageExtensions.LoadThumbnailFromPath(repairedFile, 100);
                }
                else if (!DiskScanner.Instance.IsRecoveryPartition() && FileTypeRegistry.IsScriptFile(preview.DiskFile.FileName) && !FileTypeRegistry.IsReadableImageFile(path))
                {
                    // Repair runs only outside recovery partitions, for names
                    // FileTypeRegistry.IsScriptFile accepts whose extracted file is not a readable
                    // image. A closed window stops it before it starts.
                    if (this.IsClosed)
                    {
                        return PreviewStatus.PreviewFailed;
                    }
                    // Switches the status to Repairing on the UI thread through the context
                    // object.
                    DispatcherHelper.AsyncRunOnUI(context.OnRepairStarting);
                    ProcessHelper.LogInfo(RuntimeGuard.dpy(2051020570));

                    var hdrpath = Path.Combine(StoragePaths.EnsureDirectory(repairFolder),
                        RuntimeGuard.dpy(2051020023) + preview.DiskFile.Extension);

                    var res = NasModule.GetInstance().RunWithTimeout(path, hdrpath);
                    // Success is judged by whether the repair folder now holds a file, not by the
                    // return value, which is only reported.
                    if (ComponentBase.TryGetFirstFile(repairFolder, out string hdrfpath))
                    {
                        AnalyticsReporter2.SendPreviewRepairResult(true, res.ToString(), preview, false);
                        ProcessHelper.LogInfo(RuntimeGuard.dpy(2051019975));
                        preview.RepairPath = hdrfpath;
                        bitmapSource = ImageExtensions.LoadThumbnailFromPath(hdrfpath, 100);
                    }
                    else
                    {
                        AnalyticsReporter2.SendPreviewRepairResult(false, res.ToString(), preview, false);
                        ProcessHelper.LogInfo(RuntimeGuard.dpy(2051019986));
                        return PreviewStatus.PreviewFailed;
                    }
                }
                else
                {
                    bitmapSource = ImageExtensions.LoadThumbnailAsync(path, 100);
                }

                result = bitmapSource != null ? PreviewStatus.PreviewCompleted : PreviewStatus.PreviewFailed;
            }
            catch (Exception ex)
            {
                result = PreviewStatus.PreviewFailed;
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051019950));
            }
            finally
            {
                ImageExtensions.ReleaseImageStream(bitmapSource);
            }

            return result;
        }

        /// <summary>
        /// Renders Office and PDF files through a converted output placed next to the extracted
        /// file. An existing output is reused; otherwise conversion runs, followed if needed by a
        /// repair and a second conversion. A conversion return of 1, a closed window or a reset
        /// preview each end the method with status None. The output is then loaded as a thumbnail,
        /// and success means it loaded.
        /// </summary>
        private PreviewStatus PreviewOffice(PreviewDiskFile preview, string path)
        {
            BitmapSource bitmapSource = null;
            var result = PreviewStatus.PreviewFailed;

            try
            {
                var repairFolder = Path.Combine(StoragePaths.GetSharedFolder(), string.Format(RuntimeGuard.dpy(2051020561), preview.DiskFile.Id));
                var repairTarget = Path.Combine(repairFolder, string.Format(RuntimeGuard.dpy(2051019909), preview.DiskFile.Id, preview.DiskFile.Extension));

                var pathdir = Path.GetDirectoryName(path);
                // Legacy Office names use one output suffix, and all other names use another.
                var officeName = ConversionHost.IsLegacyExtension(preview.DiskFile.FileName)
                    ? Path.GetFileNameWithoutExtension(path) + RuntimeGuard.dpy(2051020620)
                    : Path.GetFileNameWithoutExtension(path) + RuntimeGuard.dpy(2051035783);
                var officepdf = Path.Combine(pathdir, officeName);

                if (File.Exists(officepdf))
                {
                    // An existing output counts as repaired when the repair folder already holds a
                    // file; it is then exposed as RepairPath, otherwise as PreviewContent.
                    if (ComponentBase.TryGetFirstFile(repairFolder, out string existingRepaired))
                    {
                        preview.HasRepaired = true;
                        preview.RepairPath = officepdf;
                    }
                    else
                    {
                        preview.PreviewContent = officepdf;
                    }
                }
                else
                {
                    var extension = SytaRel.Helper.PathHelper.GetExtension(preview.DiskFile.FileName);
                    // The configured document timeout is multiplied by 1000 before it is passed to
                    // RunConversion, so a setting of 30 becomes 30000.
                    var timeout = ConfigManager.GetInstance().GetDocPreviewTimeout() * 1000u;
                    // Repair is possible only for Office formats with a tertiary extension outside
                    // recovery partitions. PDF files can also be repaired below.
                    var isRepairable = !DiskScanner.Instance.IsRecoveryPartition() && preview.PreviewFormat == PreviewFormat.Office && ConversionHost.IsTertiaryExtension(path);

                    if (isRepairable)
                    {
                        // For repairable files the path is first probed with a timeout. If the
                        // probe fails, conversion is skipped and the repair path below is tried.
                        if (FileSystemTools.CheckPathWithTimeout(path) && ConversionHost.GetInstance().RunConversion(path, extension, officepdf, timeout) == 1)
                        {
                            return PreviewStatus.None;
                        }
                    }
                    else if (ConversionHost.GetInstance().RunConversion(path, extension, officepdf, timeout) == 1)
                    {
                        return PreviewStatus.None;
                    }

                    // Stops when the window has closed or SelectedItem_Changed reset this preview
                    // during conversion.
                    if (this.IsClosed || preview.PreviewStatus == PreviewStatus.None)
                    {
                        return PreviewStatus.None;
                    }

                    // Repairs only when conversion produced no output, and the repaired copy is
                    // then converted in turn.
                    if (!File.Exists(officepdf) && (preview.PreviewFormat == PreviewFormat.Pdf || isRepairable)
                        && RepairOfficeFile(preview, path, repairTarget, out string repairedFile)
                        && ConversionHost.GetInstance().RunConversion(repairedFile, extension, officepdf, timeout) == 1)
                    {
                        return PreviewStatus.None;
                    }

                    // The output is exposed as RepairPath when the preview is flagged as repaired,
                    // and as PreviewContent otherwise.
                    if (preview.HasRepaired)
                        preview.RepairPath = officepdf;
                    else
                        preview.PreviewContent = officepdf;
                }

                bitmapSource = ImageExtensions.LoadThumbnailFromPath(officepdf, 100);
                result = bitmapSource != null ? PreviewStatus.PreviewCompleted : PreviewStatus.PreviewFailed;
            }
            catch (Exception ex)
            {
                result = PreviewStatus.PreviewFailed;
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051019915));
            }
            finally
            {
                ImageExtensions.ReleaseImageStream(bitmapSource);
            }

            return result;
        }

        /// <summary>
        /// Shows Repairing on the UI thread, runs the short repair strategy from sourcePath to
        /// repairTarget, and treats any file now in the target's folder as the repaired copy. The
        /// outcome is reported either way. Exceptions give false, with repairedFile left empty.
        /// </summary>
        private bool RepairOfficeFile(PreviewDiskFile preview, string sourcePath, string repairTarget, out string repairedFile)
        {
            var context = new PreviewContext { preview = preview };
            repairedFile = string.Empty;
            try
            {
                DispatcherHelper.AsyncRunOnUI(context.OnRepairStarting);
                var code = ScanStrategyShort.GetInstance().RunWithTimeout(sourcePath, repairTarget);
                var result = ComponentBase.TryGetFirstFile(Path.GetDirectoryName(repairTarget), out repairedFile);
                AnalyticsReporter2.SendPreviewRepairResult(result, code.ToString(), preview, false);
                return result;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Starts entitlement polling, reports the click and opens the purchase link. The
        /// suggestion-filter report needs both a source and a selected file.
        /// </summary>
        private void Buy()
        {
            try
            {
                PurchaseFlow.UpdateEntitlementsPolling();
                if (this.FileSource != SuggestionKind.None && this.SelectedItem != null)
                {
                    AnalyticsReporter2.ClickFilterBtnOnForYouRecover(this.FileSource, this.SelectedItem, this.PreviewFile.SuggestReason);
                }

                AnalyticsReporter2.ReportBuyClick(PromoCategory.Preview, PromoPlacement.Direct_Preview);
                PurchaseFlow.OpenPurchaseLink(PromoPlacement.Direct_Preview, NavigationAction.None);
            }
            catch
            {
            }
        }

        /// <summary>
        /// async void because it is a command handler. It runs only for an open window, a supported
        /// file, no repair already in progress, and a preview that failed without a specific
        /// FailReason. Video files up to 104857600 bytes (100 MiB) outside recovery partitions get
        /// a real repair. Any other case shows Repairing for 800 ms and then ends as failed. The
        /// finally block updates the UI only if this preview is still the current one.
        /// </summary>
        private async void AiRepair()
        {
            var preview = this.PreviewFile;
            var isVideoRepair = false;
            if (this.IsClosed || preview?.DiskFile == null || !this.IsAiRepairSupported || this.isAiRepairRunning
                || preview.PreviewStatus != PreviewStatus.PreviewFailed || preview.FailReason != PreviewFailReason.None)
            {
                return;
            }

            try
            {
                this.isAiRepairRunning = true;
                this.IsAiRepairGuideVisible = false;
                preview.IsCanceled = false;
                // Marking the file processed, together with IsRepairSuccessed set in finally,
                // makes GetPreviewRepaired show the stored outcome on a later reselection.
                AnalyticsReporter2.MarkFileProcessed(preview.DiskFile);
                AnalyticsReporter2.ReportAIRepairClick(preview);
                this.IsAiRepairResultVisible = false;
                this.IsAiRepairAnimating = true;

                isVideoRepair = preview.PreviewFormat == PreviewFormat.Video
                    && preview.DiskFile.Size <= 104857600UL
                    && FileTypeRegistry.IsVideoFile(preview.DiskFile.FileName)
                    && !DiskScanner.Instance.IsRecoveryPartition();

                if (isVideoRepair)
                {
                    // Cleared during the repair, so a reselection in the meantime previews
                    // normally instead of reading a stale result.
                    preview.DiskFile.IsRepairSuccessed = false;
                    this.StopAiRepairPlayer();
                    preview.PreviewStatus = PreviewStatus.Repairing;
                    await this.RunAiRepairAsync(preview);
                }
                else
                {
                    preview.PreviewStatus = PreviewStatus.Repairing;
                    // Non-video repairs only show the animation for 800 ms; the finally block then
                    // turns Repairing into failed.
                    await Task.Delay(TimeSpan.FromMilliseconds(800));
                }
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051018994));
            }
            finally
            {
                this.isAiRepairRunning = false;
                if (!this.IsClosed && preview == this.PreviewFile)
                {
                    // A repair that never reached a result is treated as failed.
                    if (preview.PreviewStatus == PreviewStatus.Repairing)
                    {
                        preview.PreviewStatus = PreviewStatus.PreviewFailed;
                    }

                    var isVideo = preview.PreviewFormat == PreviewFormat.Video;
                    // Flagging the file as repaired for both outcomes routes later selections
                    // through GetPreviewRepaired, which replays the stored result.
                    if (!preview.IsCanceled
                        && (preview.PreviewStatus == PreviewStatus.PreviewCompleted || preview.PreviewStatus == PreviewStatus.PreviewFailed))
                    {
                        preview.DiskFile.IsRepairSuccessed = true;
                    }

                    this.IsAiRepairAnimating = false;
                    // The result panel appears only for an uncanceled preview that ended as
                    // failed.
                    this.IsAiRepairResultVisible = !preview.IsCanceled && (!isVideoRepair || isVideo) && preview.PreviewStatus == PreviewStatus.PreviewFailed;
                }
            }
        }

        /// <summary>
        /// Video repair in three stages. It re-extracts the source with
        /// TryGetRepairedFile(isRepairing: true) on the thread pool, deletes earlier outputs for
        /// the file ID from the root folder, then runs the long repair strategy into the file's
        /// folder. After every await it returns if the preview was cancelled, the window closed or
        /// another file took over. Success means FindFilesById finds a repaired file.
        /// </summary>
        private async Task RunAiRepairAsync(PreviewDiskFile preview)
        {
            var repairPath = string.Empty;
            // Receives TryGetRepairedFile's error code; it stays -1 when extraction was skipped
            // because of cancellation or closing.
            var checkAttempt = -1;
            // Repeats AiRepair's eligibility checks, so the method does nothing for files outside
            // those bounds.
            if (!FileTypeRegistry.IsVideoFile(preview.DiskFile.FileName)
                || preview.DiskFile.Size > 104857600UL
                || DiskScanner.Instance.IsRecoveryPartition())
            {
                return;
            }

            var isSucceeded = false;
            var result = RuntimeGuard.dpy(2051019523);
            try
            {
                var isSourceReady = await Task.Run(() => !preview.IsCanceled && !this.IsClosed
                    && this.TryGetRepairedFile(preview.DiskFile, out repairPath, out checkAttempt, true));
                if (preview.IsCanceled || this.IsClosed || preview != this.PreviewFile)
                {
                    return;
                }

                if (!isSourceReady || !File.Exists(repairPath))
                {
                    // When extraction failed, the reported message includes its code; a separate
                    // fixed message covers extraction that reported success without leaving a
                    // file.
                    result = !isSourceReady ? string.Format(RuntimeGuard.dpy(2051018932), checkAttempt) : RuntimeGuard.dpy(2051018972);
                    return;
                }

                var rootFolder = StoragePaths.GetRootFolder();
                var fileFolder = StoragePaths.GetFileFolder(preview.DiskFile);
                foreach (var oldFile in Directory.GetFiles(rootFolder, string.Format(RuntimeGuard.dpy(2051018895), preview.DiskFile.Id)))
                {
                    File.Delete(oldFile);
                }

                var repairOutputPath = fileFolder + Path.GetExtension(preview.DiskFile.FileName);
                // -1 is recorded as the code when the run is skipped because of cancellation or
                // closing.
                var code = await Task.Run(() => preview.IsCanceled || this.IsClosed
                    ? -1
                    : ScanStrategyLong.GetInstance().RunWithTimeout(repairPath, repairOutputPath));
                result = code.ToString();
                if (preview.IsCanceled || this.IsClosed || preview != this.PreviewFile)
                {
                    return;
                }

                var repairedFiles = StoragePaths.FindFilesById(preview.DiskFile);
                var repairedFile = repairedFiles.Length != 0 ? repairedFiles[0] : null;
                isSucceeded = !string.IsNullOrWhiteSpace(repairedFile) && File.Exists(repairedFile);
                if (preview.IsCanceled || this.IsClosed || preview != this.PreviewFile)
                {
                    return;
                }

                if (isSucceeded)
                {
                    preview.RepairPath = repairedFile;
                    preview.HasRepaired = true;
                    preview.DiskFile.IsRepairSuccessed = true;
                    preview.PreviewStatus = PreviewStatus.PreviewCompleted;
                }
            }
            catch (Exception ex)
            {
                if (!isSucceeded)
                {
                    result = ex.HResult.ToString();
                }
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051018907));
            }
            finally
            {
                // Nothing is reported for previews abandoned mid-repair.
                if (!preview.IsCanceled && !this.IsClosed && preview == this.PreviewFile)
                    AnalyticsReporter2.SendPreviewRepairResult(isSucceeded, result, preview, true);
            }
        }

        /// <summary>
        /// Shows the repair guide the first time a repairable failure is displayed. The flag is
        /// marked immediately, so later loads skip the guide even if it was closed at once.
        /// </summary>
        private void AiRepairButtonLoaded()
        {
            try
            {
                if (!this.IsClosed)
                {
                    if (this.PreviewFile?.PreviewStatus == PreviewStatus.PreviewFailed
                        && this.PreviewFile.FailReason == PreviewFailReason.None
                        && this.IsAiRepairSupported
                        && !RegistryStore.ReadFlag(LogSeverity.AiRepairGuide))
                    {
                        this.IsAiRepairGuideVisible = true;
                        RegistryStore.MarkFlag(LogSeverity.AiRepairGuide);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051019875));
            }
        }

        private void CloseAiRepairGuide()
        {
            IsAiRepairGuideVisible = false;
        }

        /// <summary>
        /// With nothing checked, DialogHelper.ReadFlagOnUi decides first: if it returns true,
        /// recovery is abandoned; otherwise every main file is checked. Playback and any running
        /// repair are stopped before the selected main and similar files are passed to
        /// ShowFileResults.
        /// </summary>
        private void FilesRecovery(object parameter)
        {
            try
            {
                if (this.CheckedItemCount <= 0)
                {
                    AnalyticsReporter2.ReportStartupEvent();
                    if (DialogHelper.ReadFlagOnUi())
                    {
                        return;
                    }

                    // Checking all goes through DataAllCheckChanged, so the totals are consistent
                    // before files are gathered.
                    this.IsAllChecked = true;
                    this.DataAllCheckChanged();
                    AnalyticsReporter2.ReportShutdownEvent();
                }

                if (this.PreviewFile.PreviewFormat == PreviewFormat.Video || this.PreviewFile.PreviewFormat == PreviewFormat.Audio)
                    DiskFileOperations.InvokeCompletionCallbacks();

                // During a repair animation the preview is cancelled first, so StopAiRepairPlayer
                // resets the repair UI.
                if (this.PreviewFile.PreviewStatus == PreviewStatus.Previewing || this.IsAiRepairAnimating)
                {
                    if (this.IsAiRepairAnimating)
                        this.PreviewFile.IsCanceled = true;
                    this.StopAiRepairPlayer();
                }

                //  统计分析
                var checkedFiles = this.DiskFiles.Where(n => n.IsPreviewChecked).ToList();
                // Similar IDs are resolved through FileDic. A missing ID throws, and the outer
                // catch abandons the recovery.
                var similarFiles = this.checkedSimilarFiles.Values.SelectMany(n => n.Keys.Select(id => DataParseHelper.FileDic[id])).ToList();

                var selectedFiles = new List<DiskFile>();
                selectedFiles.AddRange(checkedFiles);
                selectedFiles.AddRange(similarFiles);
                var suggestReason = this.FileSource;
                try
                {
                    //  primary
                    var selectCount = checkedFiles.Count;
                    //  similar
                    var simCount = similarFiles.Count;

                    // Classifies the selection for analytics: only main files gives false, only
                    // similar files gives true, and both or neither gives null. Example: 3 main
                    // and 0 similar gives false; 0 main and 2 similar gives true, and the reason
                    // becomes Similar.
                    var isSimilar = (selectCount > 0 && simCount > 0) ? (bool?)null : (selectCount > 0) ? false :
                                    (simCount > 0) ? true : (bool?)null;
                    suggestReason = isSimilar == true ? SuggestionKind.Similar : this.FileSource;
                    AnalyticsReporter2.ReportPreviewRecoverClick(this.FileSource, parameter?.ToString(), selectedFiles.Count, isSimilar, this.PreviewFile);
                }
                catch
                {
                }

                //  状态刷新
                var isDispCurr = AnalyticsReporter2.AnyFileProcessed(selectedFiles);
                // DiskFiles[0] is passed as the reference file, so the main list must not be
                // empty.
                DiskFileOperations.ShowFileResults(selectedFiles, this.DiskFiles[0], suggestReason, this.TotalFileCount, isDispCurr);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Recovers only the file in the preview pane, stopping playback or repair first. A similar
        /// preview is reported with reason Similar.
        /// </summary>
        private void FileRecovery(object parameter)
        {
            try
            {
                if (this.PreviewFile.PreviewFormat == PreviewFormat.Video || this.PreviewFile.PreviewFormat == PreviewFormat.Audio)
                    DiskFileOperations.InvokeCompletionCallbacks();

                if (this.PreviewFile.PreviewStatus == PreviewStatus.Previewing || this.IsAiRepairAnimating)
                {
                    if (this.IsAiRepairAnimating)
                        this.PreviewFile.IsCanceled = true;
                    this.StopAiRepairPlayer();
                }

                AnalyticsReporter2.ReportPreviewRecoverClick(this.FileSource, parameter?.ToString(), 1, this.PreviewFile.IsSimilar, this.PreviewFile);
                var suggestReason = this.PreviewFile.IsSimilar ? SuggestionKind.Similar : this.FileSource;
                var isDispCurr = AnalyticsReporter2.IsFileProcessed(this.PreviewFile.DiskFile);
                DiskFileOperations.ShowFileResults(new List<DiskFile> { this.PreviewFile.DiskFile }, this.DiskFiles[0], suggestReason, this.TotalFileCount, isDispCurr);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stops a running video repair, closes out a cancelled repair's UI, then disposes the
        /// helper singletons used for extraction, conversion, repair and playback. It is called on
        /// the UI thread from commands and on the render worker when that worker exits, and it
        /// swallows every error.
        /// </summary>
        private void StopAiRepairPlayer()
        {
            try
            {
                var preview = this.PreviewFile;
                if (preview?.PreviewFormat == PreviewFormat.Video && this.IsAiRepairAnimating)
                {
                    try
                    {
                        ScanStrategyLong.GetInstance().Dispose();
                    }
                    catch (Exception ex)
                    {
                        ProcessHelper.LogError(ex, RuntimeGuard.dpy(2051019841));
                    }
                    // A video left in Repairing becomes failed once its strategy has been
                    // disposed.
                    if (this.PreviewFile.PreviewStatus == PreviewStatus.Repairing)
                        this.PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
                }

                // 停止修复
                if (this.IsAiRepairAnimating)
                {
                    // A cancelled repair is closed out here: status failed, no result panel and no
                    // animation.
                    if (this.PreviewFile?.IsCanceled ?? false)
                    {
                        this.PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
                        this.IsAiRepairResultVisible = false;
                        this.IsAiRepairAnimating = false;
                    }
                }

                SharedMemoryPipeClient.GetInstance().Dispose();
                PipeClientBase.Instance().Dispose();
                NasModule.GetInstance().Dispose();
                ScanStrategyShort.GetInstance().Dispose();
                ConversionHost.GetInstance().Dispose();
                if (this.DiskFiles != null)
                {
                    if (this.DiskFiles.Any(m => m.IsPreviewChecked))
                    {
                        // TrimWorkingSet() is called only when at least one file is checked.
                        NativeMethods2.TrimWorkingSet();
                    }
                }
                MediaPlayerClient.GetInstance().Dispose();
                LocalSharedMemoryChannel.GetInstance().Dispose();
            }
            catch
            {
            }
        }

        private void CloseSuggestTip()
        {
            DiskScanner.Instance.DisplaySuggest = false;
        }

        /// <summary>
        /// 关闭数据
        /// </summary>
        private void WindowClosed()
        {
            try
            {
                // IsClosed is set first, so the workers and pending async callbacks see it before
                // anything else is torn down.
                IsClosed = true;
                IsAiRepairGuideVisible = false;
                AnalyticsReporter.RemoveLoginHandler(this.OnLoginStateChanged);
                this.StopAiRepairPlayer();
                IsAiRepairAnimating = false;
                IsAiRepairResultVisible = false;

                try
                {
                    // Cancelling the current preview and emptying the queue make the worker skip
                    // remaining work. Set then wakes it so it sees the cancellation and exits.
                    this.PreviewFile.IsCanceled = true;
                    while (!this.FileQueue.IsEmpty)
                    {
                        this.FileQueue.TryDequeue(out _);
                    }

                    this.cancellationTokenSource?.Cancel();
                    this.eventWaitingPreviewedTask?.Set();
                }
                catch
                {
                }

                try
                {
                    // Same shutdown sequence for the similar-file worker.
                    while (!this.SimilarFileQueue.IsEmpty)
                    {
                        this.SimilarFileQueue.TryDequeue(out _);
                    }

                    this.similarCancellationTokenSource?.Cancel();
                    this.eventWaitingSimilarTask?.Set();
                }
                catch
                {
                }

                this.fileIds = null;
                this.checkedSimilarFiles.Clear();

                if (this.previewTimer != null)
                {
                    this.previewTimer.Stop();
                    // Unsubscribing and nulling the timer make FileSelectChanged ignore any later
                    // selection.
                    this.previewTimer.Tick -= this.SelectedItem_Changed;
                    this.previewTimer = null;
                }

                if (this.DiskFiles != null)
                {
                    // Clears the preview check and selection flags, so the file objects carry no
                    // state into a later window.
                    foreach (var file in this.DiskFiles.ToList())
                    {
                        file.IsPreviewChecked = false;
                        file.IsPreviewSelected = false;
                    }
                }

                if (this.FileSource != SuggestionKind.None)
                {
                    AnalyticsReporter2.ClickProBtnOnForyou(this.FileSource);
                }
            }
            finally
            {
                ProcessHelper.LogInfo(RuntimeGuard.dpy(2051019822));
                // Always undoes the SetSuspended(true) from WindowLoaded, even if shutdown threw.
                WindowDocker.SetSuspended(false);
            }
        }

        /// <summary>
        /// Thread entry points passed to Task.Factory.StartNew in WindowLoaded.
        /// </summary>
        private void RunPreviewWorker()
        {
            this.ProcessPreviewQueue();
        }

        private void RunSimilarWorker()
        {
            this.ProcessSimilarQueue();
        }

        /// <summary>
        /// Recomputes the buy prompt after a login change; errors, including having no current
        /// preview, are ignored.
        /// </summary>
        private void RefreshDisplayBuy()
        {
            try
            {
                this.PreviewFile.DisplayBuy = !PurchaseFlow.HasEntitlement();
            }
            catch
            {
            }
        }
        #endregion 事件

        private sealed partial class PreviewContext
        {
            /// <summary>
            /// The preview whose status the callback changes, set when the context is created.
            /// </summary>
            public PreviewDiskFile preview;

            /// <summary>
            /// Posted to the UI thread by RepairOfficeFile, so the captured preview shows Repairing
            /// while the repair runs.
            /// </summary>
            internal void OnRepairStarting()
            {
                this.preview.PreviewStatus = PreviewStatus.Repairing;
            }
        }

        private sealed partial class ImageLoadContext
        {
            public PreviewDiskFile preview;

            /// <summary>
            /// Posted to the UI thread by PreviewImage before its repair starts, with the same
            /// effect.
            /// </summary>
            internal void OnRepairStarting()
            {
                this.preview.PreviewStatus = PreviewStatus.Repairing;
            }
        }
    }
}
