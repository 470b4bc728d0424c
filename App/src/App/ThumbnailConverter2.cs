/*
 * Works as a WPF multi-binding converter that, as a side effect, fills an Image with a placeholder
 * icon resource and then queues the real thumbnail for a shared background STA thread. Convert
 * stamps each Image with a fresh numeric Uid and stores the file and image under that id in a
 * static concurrent queue. The worker takes the lowest id first, reads or builds a cached bitmap,
 * and posts it to the image's dispatcher, where ApplyThumbnail drops it unless the Uid still
 * matches. Wakeups go through an AutoResetEvent that is held back while the list's scrollbar thumb
 * is being dragged. Drag completion or a one-second timer then serves already-cached thumbnails
 * and wakes the worker, and Unloaded handlers drop queued entries and cached scrollbar references.
 */
namespace App
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.ExceptionServices;
    using System.Security;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using ValbeRia.Manages;
    using ValbeRia.Models;
    using SytaRel.Helper;
    using SytaRel.Models;
    using SytaRel.Models.Cloud;

    public sealed partial class ThumbnailConverter2 : IMultiValueConverter
    {
        /// <summary>
        /// Placeholder resource keys by folder type, used by ApplyPlaceholder when the extension
        /// table has no match; the JNoExtension entry is also the final fallback, so it must stay
        /// present.
        /// </summary>
        private static readonly Dictionary<FolderType, string> folderIconKeys;
        /// <summary>
        /// Placeholder resource keys by extension without the dot, compared case-insensitively, so
        /// "MP4" and "mp4" give the same key; this table is consulted before the folder table.
        /// </summary>
        private static readonly Dictionary<string, string> extensionIconKeys;
        /// <summary>
        /// Checked at the top of each worker loop pass; the loop ends once cancellation is
        /// requested.
        /// </summary>
        private static readonly CancellationTokenSource workerCancellation;
        /// <summary>
        /// Auto-reset wake signal for the worker, which blocks on it only while the queue is empty.
        /// </summary>
        private static readonly AutoResetEvent queueSignal;
        /// <summary>
        /// Queued thumbnail requests keyed by the id that was written into the Image's Uid when the
        /// request was made; smaller ids are older requests and are served first.
        /// </summary>
        private static readonly ConcurrentDictionary<ulong, Tuple<DiskFile, Image>> pendingImages;
        /// <summary>
        /// Vertical scrollbars found for each list context, cached so the visual tree is walked
        /// only once per bar and reset to null by OnScrollBarUnloaded.
        /// </summary>
        private static System.Windows.Controls.Primitives.ScrollBar scanScrollBar;
        private static System.Windows.Controls.Primitives.ScrollBar searchScrollBar;
        private static System.Windows.Controls.Primitives.ScrollBar previewScrollBar;
        private static System.Windows.Controls.Primitives.ScrollBar similarScrollBar;
        /// <summary>
        /// Scroll viewer found together with the preview scrollbar; it is cleared whenever the
        /// preview scrollbar or preview thumb unloads.
        /// </summary>
        private static ScrollViewer previewScrollViewer;
        /// <summary>
        /// Drag thumbs of the cached scrollbars, read by SignalIfNotDragging to hold back worker
        /// wakeups during a drag.
        /// </summary>
        private static Thumb scanThumb;
        private static Thumb searchThumb;
        private static Thumb previewThumb;
        private static Thumb similarThumb;
        /// <summary>
        /// 1 while a worker thread has been started and 0 otherwise, read and written only through
        /// Interlocked so every thread sees the current value.
        /// </summary>
        private static long runningFlag;
        /// <summary>
        /// The single background thread that runs ProcessQueue, shared by all converter instances.
        /// </summary>
        private static Thread workerThread;
        /// <summary>
        /// Per-instance view context; the queue, worker and scrollbar caches are static and shared
        /// by every instance whatever its mode.
        /// </summary>
        private ViewContext mode;
        /// <summary>
        /// Last id handed out by Convert; it is written into Image.Uid as decimal text and used as
        /// the queue key.
        /// </summary>
        private static ulong lastImageId;
        /// <summary>
        /// One-shot debounce timer for Single mode, created lazily on the dispatcher of the thread
        /// that first calls RestartRefreshTimer.
        /// </summary>
        private static DispatcherTimer refreshTimer;

        /// <summary>
        /// Only the first instance starts the worker; later instances find the flag set and reuse
        /// the same thread and queue.
        /// </summary>
        public ThumbnailConverter2()
        {
            if (!IsRunning())
            {
                SetRunning(true);
                // A background thread, so it does not keep the process alive on exit.
                workerThread = new Thread(() => ProcessQueue())
                {
                    IsBackground = true
                };
                // The apartment must be set before Start; STA is the apartment WPF objects
                // require, and the loaders create BitmapSource objects on this thread.
                workerThread.SetApartmentState(ApartmentState.STA);
                workerThread.Start();
            }
        }

        /// <summary>
        /// Builds both lookup tables and gives every static field its starting value once, before
        /// first use of the type.
        /// </summary>
        static ThumbnailConverter2()
        {
            folderIconKeys = new Dictionary<FolderType, string>
            {
                {
                    FolderType.BPhoto,
                    "HomeStatisticsImageTypeListItem"
                },
                {
                    FolderType.CVideo,
                    "HomeStatisticsShootingTypeListItem"
                },
                {
                    FolderType.Document,
                    "HomeStatisticsAudioTypeListItem"
                },
                {
                    FolderType.Shooting,
                    "HomeStatisticsAudioTypeListItem"
                },
                {
                    FolderType.EAudio,
                    "HomeStatisticsDocumentTypeListItem"
                },
                {
                    FolderType.IOther,
                    "HomeStatisticsOtherTypeListItem"
                },
                {
                    FolderType.NotePhone,
                    "HomeStatisticsNotesTypeListItem"
                },
                {
                    FolderType.VxNote,
                    "HomeStatisticsWeChatNotesTypeListItem"
                },
                {
                    FolderType.QQNote,
                    "HomeStatisticsQQNotesTypeListItem"
                },
                {
                    FolderType.JNoExtension,
                    "HomeStatisticsFilesTypeListItem"
                }
            };
            // A file whose extension is listed here gets this icon even when its folder type also
            // has an entry, because ApplyPlaceholder checks extensions first.
            extensionIconKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {
                    "asf",
                    "HomeStatisticsVideoTypeListItem"
                },
                {
                    "avi",
                    "HomeStatisticsVideoTypeListItem"
                },
                {
                    "flv",
                    "HomeStatisticsVideoTypeListItem"
                },
                {
                    "mkv",
                    "HomeStatisticsVideoTypeListItem"
                },
                {
                    "ogv",
                    "HomeStatisticsVideoTypeListItem"
                },
                {
                    "rm",
                    "HomeStatisticsVideoTypeListItem"
                },
                {
                    "ts",
                    "HomeStatisticsVideoTypeListItem"
                },
                {
                    "wmv",
                    "HomeStatisticsVideoTypeListItem"
                },
                {
                    "mp4",
                    "HomeStatisticsVideoTypeListItem"
                },
                {
                    "amr",
                    "HomeStatisticsAudioTypeListItem"
                },
                {
                    "ac3",
                    "HomeStatisticsAudioTypeListItem"
                },
                {
                    "ape",
                    "HomeStatisticsAudioTypeListItem"
                },
                {
                    "flac",
                    "HomeStatisticsAudioTypeListItem"
                },
                {
                    "aac",
                    "HomeStatisticsAudioTypeListItem"
                },
                {
                    "mp3",
                    "HomeStatisticsAudioTypeListItem"
                },
                {
                    "eml",
                    "HomeStatisticsMailTypeListItem"
                },
                {
                    "3gp",
                    "HomeStatisticsDocumentTypeListItem"
                }
            };
            // Not signalled at start, so the worker's first wait blocks until a request has been
            // queued.
            workerCancellation = new CancellationTokenSource();
            queueSignal = new AutoResetEvent(false);
            pendingImages = new ConcurrentDictionary<ulong, Tuple<DiskFile, Image>>();
            scanScrollBar = null;
            searchScrollBar = null;
            previewScrollBar = null;
            similarScrollBar = null;
            previewScrollViewer = null;
            scanThumb = null;
            searchThumb = null;
            previewThumb = null;
            similarThumb = null;
            runningFlag = 0L;
            workerThread = null;
            lastImageId = 0uL;
            refreshTimer = null;
        }

        /// <summary>
        /// Shows whether the worker thread has been started; the constructor reads it to decide
        /// whether to start one.
        /// </summary>
        public static bool IsRunning()
        {
            return Interlocked.Read(ref runningFlag) == 1;
        }

        /// <summary>
        /// Stores 1 or 0 atomically; the constructor sets it to 1 just before creating the thread.
        /// </summary>
        private static void SetRunning(bool running)
        {
            Interlocked.Exchange(ref runningFlag, running ? 1 : 0);
        }

        public ViewContext Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        /// <summary>
        /// Always returns null: the work is done on the Image passed in values[1], first by setting
        /// a placeholder and then, for audio, video and photo files, by queueing a background load
        /// whose result replaces the placeholder later.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A binding that has not supplied both the file and the Image yields nothing and
                // leaves the Image as it is.
                if (values == null || values.Length < 2)
                {
                    return null;
                }

                DiskFile diskFile = null;
                Image image = null;
                // In Note mode values[0] is a note label, and its attachment id is looked up in
                // DataParseHelper.NoteFileDic; a missing label, id or entry leaves diskFile null
                // and the call ends at the next check.
                if (Mode == ViewContext.Note)
                {
                    var noteLabelField = (values[0]) as NoteLabelField;
                    if (noteLabelField != null &&
                        noteLabelField.AttachmentId != null &&
                        DataParseHelper.NoteFileDic.ContainsKey(noteLabelField.AttachmentId))
                    {
                        diskFile = DataParseHelper.NoteFileDic[noteLabelField.AttachmentId];
                    }
                    else
                    {
                        diskFile = null;
                    }
                }
                else
                {
                    diskFile = values[0] as DiskFile;
                }

                image = values[1] as Image;
                if (diskFile == null || image == null)
                {
                    return null;
                }

                // None and BigThumb contexts only ever get the placeholder icon, with no queueing.
                if (Mode == ViewContext.None || Mode == ViewContext.BigThumb)
                {
                    ApplyPlaceholder(diskFile, image);
                    return null;
                }

                // For files found by the thumbnail scan types, only photos go on to a real
                // thumbnail; other folder types keep the icon.
                if (diskFile.ScanType == FileScanType.Thumbnail ||
                    diskFile.ScanType == FileScanType.ThumbnailVideo ||
                    diskFile.ScanType == FileScanType.ThumbnailAudio)
                {
                    if (diskFile.FolderType != FolderType.BPhoto)
                    {
                        ApplyPlaceholder(diskFile, image);
                        return null;
                    }
                }

                // Resets the counter once it is within 1,000,000 of ulong.MaxValue, so the
                // increments below never overflow.
                if (lastImageId + 1000000uL >= ulong.MaxValue)
                {
                    lastImageId = 0uL;
                }

                string thumbnailPath;
                // A file already decoded to a cached thumbnail is shown at once from that file on
                // the calling thread and never queued; if the cache file is missing it falls
                // through to the queued path.
                if (diskFile.FileDecode == FileDecode.NativeShell)
                {
                    thumbnailPath = StoragePaths.EnsureFileDirectory(diskFile);
                    if (!string.IsNullOrWhiteSpace(thumbnailPath) && File.Exists(thumbnailPath))
                    {
                        lastImageId++;
                        image.Uid = string.Format("{0}", lastImageId);
                        image.Source = ImageExtensions.LoadBitmapFromPath(thumbnailPath);
                        return null;
                    }
                }

                // The Image may be a recycled container still holding an older id, so that older
                // request is dropped before the Image gets a new one.
                if (image.Uid != null && ulong.TryParse(image.Uid, out var num))
                {
                    pendingImages.TryRemove(num, out Tuple<DiskFile, Image> _);
                }

                lastImageId++;
                // The new Uid is the ticket ApplyThumbnail compares with; a result carrying an
                // older id is discarded instead of overwriting this file's image.
                image.Uid = string.Format("{0}", lastImageId);
                // The placeholder is shown until the queued load finishes, or for good when the
                // file is not queued.
                ApplyPlaceholder(diskFile, image);
                // Audio and video are always queued; photos and shooting files are queued only
                // when their extension is supported and their size is greater than 0 and below the
                // configured preview maximum.
                if (diskFile.FolderType == FolderType.EAudio || diskFile.FolderType == FolderType.CVideo)
                {
                    EnqueueImage(diskFile, lastImageId, image);
                    // Single mode waits for a second with no further calls before serving cached
                    // thumbnails and waking the worker; the other modes wake the worker now unless
                    // a scrollbar drag is in progress.
                    if (Mode == ViewContext.Single)
                    {
                        RestartRefreshTimer();
                    }
                    else
                    {
                        SignalIfNotDragging(image, Mode);
                    }
                }
                else if (diskFile.FolderType == FolderType.BPhoto || diskFile.FolderType == FolderType.Shooting)
                {
                    if (HasSupportedExtension(diskFile) && diskFile.Size != null && diskFile.Size > 0L &&
                        diskFile.Size < ConfigManager.GetInstance().GetImagePreviewMaxSize())
                    {
                        EnqueueImage(diskFile, lastImageId, image);
                        if (Mode == ViewContext.Single)
                        {
                            RestartRefreshTimer();
                        }
                        else
                        {
                            SignalIfNotDragging(image, Mode);
                        }
                    }
                }
            }
            catch
            {
            }

            // Any exception above is swallowed, so a failed conversion leaves the Image with
            // whatever was set before the failure.
            return null;
        }

        /// <summary>
        /// Picks the placeholder key in this order: a blank extension gives the no-extension icon,
        /// then the extension table, then the folder table, with the no-extension icon as the last
        /// fallback.
        /// </summary>
        private void ApplyPlaceholder(DiskFile diskFile, Image image)
        {
            if (string.IsNullOrWhiteSpace(diskFile.Extension))
            {
                SetIconResource(image, folderIconKeys[FolderType.JNoExtension]);
                return;
            }

            if (extensionIconKeys.ContainsKey(diskFile.Extension))
            {
                SetIconResource(image, extensionIconKeys[diskFile.Extension]);
                return;
            }

            if (folderIconKeys.ContainsKey(diskFile.FolderType))
            {
                // Shooting files whose name DataParseHelper classifies as a photo get the photo
                // icon, not the shooting one.
                if (diskFile.FolderType == FolderType.Shooting
                    && DataParseHelper.GetFolderType(diskFile.FileName) ==
                    FolderType.BPhoto)
                {
                    SetIconResource(image, folderIconKeys[FolderType.BPhoto]);
                }
                else
                {
                    SetIconResource(image, folderIconKeys[diskFile.FolderType]);
                }
            }
            else
            {
                SetIconResource(image, folderIconKeys[FolderType.JNoExtension]);
            }
        }

        /// <summary>
        /// Uses a resource reference instead of a fixed value, so the Image follows the key if the
        /// resource dictionary changes.
        /// </summary>
        private void SetIconResource(Image image, string resourceKey)
        {
            if (image == null || string.IsNullOrWhiteSpace(resourceKey))
            {
                return;
            }

            // BigThumb mode appends "Big"; for an mp4 file the key becomes
            // "HomeStatisticsVideoTypeListItemBig".
            string key = (Mode != ViewContext.BigThumb) ? resourceKey : (resourceKey + "Big");
            image.SetResourceReference(Image.SourceProperty, key);
        }

        /// <summary>
        /// Debounce: stopping and starting again restarts the one-second interval, so a burst of
        /// calls fires one tick a second after the last call.
        /// </summary>
        private static void RestartRefreshTimer()
        {
            try
            {
                if (refreshTimer != null)
                {
                    refreshTimer.Stop();
                    refreshTimer.Start();
                }
                else
                {
                    refreshTimer = new DispatcherTimer();
                    refreshTimer.Interval = TimeSpan.FromSeconds(1.0);
                    refreshTimer.Tick += OnRefreshTimerTick;
                    refreshTimer.Start();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stops the timer first, which makes each tick one-shot until the next restart.
        /// </summary>
        private static void OnRefreshTimerTick(object sender, EventArgs e)
        {
            try
            {
                refreshTimer?.Stop();
                RefreshCachedThumbnails();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows queued thumbnails whose cache file already exists without waiting for the worker,
        /// then wakes the worker if anything is still queued. It runs on the thread that calls it,
        /// the timer tick or the drag-completed handler.
        /// </summary>
        private static void RefreshCachedThumbnails()
        {
            try
            {
                // Iterates a snapshot of the keys, because the worker and the unload handlers can
                // remove entries during the loop; the check below skips keys already gone.
                foreach (var num in pendingImages.Keys.ToList())
                {
                    if (!pendingImages.ContainsKey(num))
                    {
                        continue;
                    }

                    DiskFile item = pendingImages[num].Item1;
                    // Only files already decoded to a cache file are served here; the rest are
                    // left for the worker.
                    if (((DiskBase)item).FileDecode == FileDecode.NativeShell)
                    {
                        var text = StoragePaths.EnsureFileDirectory(item);
                        if (!string.IsNullOrWhiteSpace(text) && File.Exists(text))
                        {
                            var image = pendingImages[num].Item2;
                            var thumbnailImage = ImageExtensions.LoadBitmapFromPath(text);
                            // Removed before posting so the worker does not load the same request
                            // again.
                            pendingImages.TryRemove(num, out _);
                            image.Dispatcher?.InvokeAsync(delegate { ApplyThumbnail(num, image, thumbnailImage); },
                                DispatcherPriority.Background);
                        }
                    }
                }
            }
            catch
            {
            }

            // Entries left over here, such as requests held back during a drag, need the signal,
            // or the worker could stay blocked with work queued.
            if (pendingImages.Count > 0)
            {
                queueSignal?.Set();
            }
        }

        /// <summary>
        /// Removing before adding keeps exactly one Unloaded handler on an Image that is enqueued
        /// many times.
        /// </summary>
        private static void EnqueueImage(DiskFile diskFile, ulong id, Image image)
        {
            image.Unloaded -= OnImageUnloaded;
            image.Unloaded += OnImageUnloaded;
            // TryAdd keeps an existing entry if the id is already present; ids come from the
            // incrementing counter, so in normal use each one is new.
            pendingImages.TryAdd(id, Tuple.Create(diskFile, image));
        }

        /// <summary>
        /// Overload for callers that do not need the scroll viewer.
        /// </summary>
        private static System.Windows.Controls.Primitives.ScrollBar FindScrollBar(Image image)
        {
            return FindScrollBar(image, out _);
        }

        /// <summary>
        /// The vertical scrollbar of the nearest ScrollViewer above the image, hooked so the cache
        /// is cleared when it unloads; null when the image is in no scroll viewer.
        /// </summary>
        private static System.Windows.Controls.Primitives.ScrollBar FindScrollBar(Image image, out ScrollViewer scrollViewer)
        {
            scrollViewer = null;
            System.Windows.DependencyObject node = image;
            // Walks up the visual tree from the image itself and stops at the first ScrollViewer,
            // or ends with null at the root.
            while (node != null && (scrollViewer = node as ScrollViewer) == null)
            {
                node = System.Windows.Media.VisualTreeHelper.GetParent(node);
            }

            // The scroll viewer's template names its vertical bar PART_VerticalScrollBar; a
            // missing template or part gives null.
            var scrollBar = scrollViewer?.Template?.FindName("PART_VerticalScrollBar", scrollViewer) as System.Windows.Controls.Primitives.ScrollBar;
            if (scrollBar != null)
            {
                // Removing before adding prevents a second handler when the same bar is found
                // again.
                scrollBar.Unloaded -= new RoutedEventHandler(OnScrollBarUnloaded);
                scrollBar.Unloaded += new RoutedEventHandler(OnScrollBarUnloaded);
            }

            return scrollBar;
        }

        /// <summary>
        /// Hooks the bar's track thumb for unload and drag completion and returns it; a bar whose
        /// track is not built yet gives null, and the caller's field stays null so the next call
        /// tries again.
        /// </summary>
        private static Thumb AttachThumb(System.Windows.Controls.Primitives.ScrollBar scrollBar)
        {
            if (scrollBar != null && scrollBar.Track != null && scrollBar.Track.Thumb != null)
            {
                scrollBar.Track.Thumb.Unloaded -= new RoutedEventHandler(OnThumbUnloaded);
                scrollBar.Track.Thumb.Unloaded += new RoutedEventHandler(OnThumbUnloaded);
                scrollBar.Track.Thumb.DragCompleted -= new DragCompletedEventHandler(OnThumbDragCompleted);
                scrollBar.Track.Thumb.DragCompleted += new DragCompletedEventHandler(OnThumbDragCompleted);
                return scrollBar.Track.Thumb;
            }

            return null;
        }

        /// <summary>
        /// Forgets the cached bar when it leaves the tree, so the next request for that context
        /// searches again; the preview context also forgets its scroll viewer.
        /// </summary>
        private static void OnScrollBarUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(sender is System.Windows.Controls.Primitives.ScrollBar scrollBar))
                {
                    return;
                }

                scrollBar.Unloaded -= new RoutedEventHandler(OnScrollBarUnloaded);
                if (scanScrollBar == scrollBar)
                {
                    scanScrollBar = null;
                }

                if (searchScrollBar == scrollBar)
                {
                    searchScrollBar = null;
                }

                if (previewScrollBar == scrollBar)
                {
                    previewScrollBar = null;
                    previewScrollViewer = null;
                }

                if (similarScrollBar == scrollBar)
                {
                    similarScrollBar = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unhooks the thumb and clears whichever context cached it, so SignalIfNotDragging
        /// attaches to the new thumb when the list is shown again.
        /// </summary>
        private static void OnThumbUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(sender is Thumb thumb))
                {
                    return;
                }

                thumb.Unloaded -= new RoutedEventHandler(OnThumbUnloaded);
                thumb.DragCompleted -= new DragCompletedEventHandler(OnThumbDragCompleted);
                if (scanThumb == thumb)
                {
                    scanThumb = null;
                }

                if (searchThumb == thumb)
                {
                    searchThumb = null;
                }

                if (previewThumb == thumb)
                {
                    previewThumb = null;
                    previewScrollViewer = null;
                }

                if (similarThumb == thumb)
                {
                    similarThumb = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the catch block in this method receive
        /// corrupted-state exceptions that .NET Framework otherwise does not deliver to catch
        /// blocks.
        /// </summary>
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        private static void SignalIfNotDragging(Image image, ViewContext context)
        {
            try
            {
                Thumb thumb = null;
                switch (context)
                {
                    case ViewContext.Scan:
                        if (scanScrollBar == null)
                        {
                            scanScrollBar = FindScrollBar(image);
                        }

                        if (scanThumb == null)
                        {
                            scanThumb = AttachThumb(scanScrollBar);
                        }

                        thumb = scanThumb;
                        break;
                    case ViewContext.Search:
                        if (searchScrollBar == null)
                        {
                            searchScrollBar = FindScrollBar(image);
                        }

                        if (searchThumb == null)
                        {
                            searchThumb = AttachThumb(searchScrollBar);
                        }

                        thumb = searchThumb;
                        break;
                    case ViewContext.Preview:
                        if (previewScrollBar == null)
                        {
                            // Only the preview context keeps the scroll viewer found with its bar.
                            previewScrollBar = FindScrollBar(image, out var scrollViewer);
                            previewScrollViewer = scrollViewer;
                        }

                        if (previewThumb == null)
                        {
                            previewThumb = AttachThumb(previewScrollBar);
                        }

                        thumb = previewThumb;
                        break;
                    case ViewContext.Similar:
                        if (similarScrollBar == null)
                        {
                            similarScrollBar = FindScrollBar(image);
                        }

                        if (similarThumb == null)
                        {
                            similarThumb = AttachThumb(similarScrollBar);
                        }

                        thumb = similarThumb;
                        break;
                }

                // While dragging, returning here leaves the signal unset; if the worker is already
                // draining the queue it carries on regardless.
                if (thumb != null && thumb.IsDragging)
                {
                    return;
                }
            }
            catch
            {
            }

            // Also reached when the lookup throws, so a failure never prevents the wakeup.
            queueSignal?.Set();
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        private static void OnThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                RefreshCachedThumbnails();
            }
            catch
            {
            }
        }

        private static bool HasSupportedExtension(DiskFile diskFile)
        {
            // A file name with no extension is checked as an empty string.
            string item = SytaRel.Helper.PathHelper.GetExtension(diskFile.FileName) ?? string.Empty;
            return FileTypeRegistry.IsDirectOrDocumentExtension(item);
        }

        /// <summary>
        /// Worker loop: takes the lowest queued id, sends it to a loader chosen first by scan type
        /// and then by folder type, and blocks on the signal only when the queue is empty. A Set
        /// that arrives between the count check and WaitOne is not lost, because the auto-reset
        /// event stays signalled until a wait consumes it.
        /// </summary>
        private static void ProcessQueue()
        {
            while (!workerCancellation.IsCancellationRequested)
            {
                try
                {
                    if (pendingImages.Count == 0)
                    {
                        queueSignal.WaitOne();
                        continue;
                    }

                    // The smallest id is the oldest request still queued, so requests are served
                    // roughly in the order Convert made them.
                    ulong key = pendingImages.Keys.Min();
                    // The entry can vanish between Min and TryRemove when a newer Convert or an
                    // Unloaded handler drops it; the loop then just goes round again.
                    if (!pendingImages.TryRemove(key, out Tuple<DiskFile, Image> tuple))
                    {
                        continue;
                    }

                    DiskFile item = tuple.Item1;
                    try
                    {
                        // Files already marked as failed are dropped without another attempt.
                        if (item == null || ((DiskBase)item).FileDecode == FileDecode.Failure)
                        {
                            continue;
                        }

                        var scanType = item.ScanType;
                        // For this scan type only photos are loaded, through the preview loader;
                        // other folder types are dropped.
                        if (scanType == FileScanType.MusicFileTag)
                        {
                            if (((DiskBase)item).FolderType == FolderType.BPhoto)
                            {
                                LoadDiskPreview(tuple.Item2, key, item);
                            }
                        }
                        else if (scanType == FileScanType.ImageFeature || scanType == FileScanType.ImageFeatureFloat ||
                                 scanType == FileScanType.AttributeInference || scanType == FileScanType.Nima)
                        {
                            if (((DiskBase)item).FolderType == FolderType.BPhoto)
                            {
                                LoadSourceImageThumbnail(tuple.Item2, key, item);
                            }
                            else if (((DiskBase)item).FolderType == FolderType.CVideo)
                            {
                                LoadSourceMediaThumbnail(tuple.Item2, key, item, SourceInfo.OriginalCode, MediaType.Video);
                            }
                            else if (((DiskBase)item).FolderType == FolderType.EAudio)
                            {
                                LoadSourceMediaThumbnail(tuple.Item2, key, item, SourceInfo.ScanPartitions, MediaType.Audio);
                            }
                        }
                        else if (scanType == FileScanType.ImageThumbnail)
                        {
                            if (((DiskBase)item).FolderType == FolderType.BPhoto)
                            {
                                LoadImageThumbnail(tuple.Item2, key, item);
                            }
                        }
                        else if (((DiskBase)item).FolderType == FolderType.BPhoto
                                 || ((DiskBase)item).FolderType == FolderType.Shooting)
                        {
                            LoadImageThumbnail(tuple.Item2, key, item);
                        }
                        else if (((DiskBase)item).FolderType == FolderType.CVideo)
                        {
                            LoadMediaThumbnail(tuple.Item2, key, item, SourceInfo.OriginalCode,
                                item.ScanType == FileScanType.EnhancedVideo ? MediaType.EnhancedVideo : MediaType.Video);
                        }
                        else if (((DiskBase)item).FolderType == FolderType.EAudio)
                        {
                            LoadMediaThumbnail(tuple.Item2, key, item, SourceInfo.ScanPartitions, MediaType.Audio);
                        }
                    }
                    catch (Exception)
                    {
                        if (item != null)
                        {
                            tuple.Item2.Dispatcher?.InvokeAsync(() => { item.FileDecode = FileDecode.Failure; },
                                DispatcherPriority.Background);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Cached files are read from the cache path when it exists and regenerated at size 120
        /// otherwise. Other files are generated at size 120 and saved as JPEG to the cache path
        /// when there is room. The result is applied on the image's dispatcher at Background
        /// priority.
        /// </summary>
        private static void LoadImageThumbnail(Image image, ulong id, DiskFile diskFile)
        {
            BitmapSource thumbnailImage;
            if (diskFile.FileDecode == FileDecode.NativeShell)
            {
                var path = StoragePaths.EnsureFileDirectory(diskFile);
                thumbnailImage = (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                    ? ImageExtensions.LoadBitmapFromPath(path)
                    : DiskFileOperations.LoadThumbnail(diskFile, 120);
                image.Dispatcher?.InvokeAsync(delegate { ApplyThumbnail(id, image, thumbnailImage); },
                    DispatcherPriority.Background);
                return;
            }

            thumbnailImage = DiskFileOperations.LoadThumbnail(diskFile, 120);
            // A null result or too little space skips the save; the bitmap, even when null, is
            // still posted to the image.
            if (thumbnailImage != null && StoragePaths.HasEnoughSpace())
            {
                ImageExtensions.SaveBitmapSource(thumbnailImage, StoragePaths.EnsureFileDirectory(diskFile), ExportFormat.Jpeg);
            }

            image.Dispatcher?.InvokeAsync(delegate { ApplyThumbnail(id, image, thumbnailImage); },
                DispatcherPriority.Background);
        }

        /// <summary>
        /// Reuses an existing cache file for decoded files; otherwise MediaTypeHandler writes a
        /// thumbnail to the cache path for the file's location key and that file is loaded.
        /// FileDecode is not changed here.
        /// </summary>
        private static void LoadMediaThumbnail(Image image, ulong id, DiskFile diskFile, SourceInfo sourceInfo,
            MediaType mediaType)
        {
            BitmapSource thumbnailImage;
            if (diskFile.FileDecode == FileDecode.NativeShell)
            {
                string path = StoragePaths.EnsureFileDirectory(diskFile);
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    thumbnailImage = ImageExtensions.LoadBitmapFromPath(path);
                    image.Dispatcher?.InvokeAsync(
                        delegate { ApplyThumbnail(id, image, thumbnailImage); },
                        DispatcherPriority.Background);
                    return;
                }
            }

            string path2 = StoragePaths.EnsureFileDirectory(diskFile);
            MediaTypeHandler.GetInstance().ProcessDiskFile(
                DiskScanner.Instance.ResolveFileLocationKey(diskFile),
                diskFile,
                path2, sourceInfo, mediaType);
            thumbnailImage = ImageExtensions.LoadBitmapFromPath(path2);
            image.Dispatcher?.InvokeAsync(
                delegate { ApplyThumbnail(id, image, thumbnailImage); },
                DispatcherPriority.Background);
        }

        /// <summary>
        /// Decoded files with a cache file are loaded from it; a decoded file whose cache file is
        /// missing gets no update and keeps its placeholder. Other files get a preview written to
        /// the cache path.
        /// </summary>
        private static void LoadDiskPreview(Image image, ulong id, DiskFile diskFile)
        {
            BitmapSource thumbnailImage;
            if (diskFile.FileDecode == FileDecode.NativeShell)
            {
                var path = StoragePaths.EnsureFileDirectory(diskFile);
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    thumbnailImage = ImageExtensions.LoadBitmapFromPath(path);
                    image.Dispatcher?.InvokeAsync(
                        delegate { ApplyThumbnail(id, image, thumbnailImage); },
                        DispatcherPriority.Background);
                    return;
                }
            }
            else
            {
                var previewPath = StoragePaths.EnsureFileDirectory(diskFile);
                thumbnailImage = DiskFileOperations.LoadPreview(diskFile, previewPath, 120);
                // State changes run on the image's dispatcher: a null preview marks the file as
                // failed, while success records the cache path as SourcePath and marks the file
                // decoded, so later Converts show it directly from the cache.
                image.Dispatcher?.InvokeAsync(delegate
                    {
                        if (thumbnailImage == null)
                        {
                            diskFile.FileDecode = FileDecode.Failure;
                            return;
                        }

                        diskFile.SourcePath = previewPath;
                        diskFile.FileDecode = FileDecode.NativeShell;
                        ApplyThumbnail(id, image, thumbnailImage);
                    },
                    DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Decoded files load from the cache file. Other files need an existing SourcePath, build a
        /// size-120 thumbnail from it, and save it as JPEG when there is room. A null result or a
        /// missing source marks the file as failed.
        /// </summary>
        private static void LoadSourceImageThumbnail(Image image, ulong id, DiskFile diskFile)
        {
            BitmapSource thumbnailImage;
            if (diskFile.FileDecode == FileDecode.NativeShell)
            {
                var path = StoragePaths.EnsureFileDirectory(diskFile);
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    thumbnailImage = ImageExtensions.LoadBitmapFromPath(path);
                    image.Dispatcher?.InvokeAsync(delegate
                        {
                            if (thumbnailImage == null)
                            {
                                diskFile.FileDecode = FileDecode.Failure;
                                return;
                            }

                            ApplyThumbnail(id, image, thumbnailImage);
                        },
                        DispatcherPriority.Background);
                    return;
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(diskFile.SourcePath) &&
                    File.Exists(diskFile.SourcePath))
                {
                    // The returned bitmap is used directly on this thread; it is null-checked on
                    // the dispatcher below.
                    thumbnailImage = ImageExtensions.LoadThumbnailAsync(diskFile.SourcePath, 120);
                    if (thumbnailImage != null && StoragePaths.HasEnoughSpace())
                    {
                        ImageExtensions.SaveBitmapSource(thumbnailImage, StoragePaths.EnsureFileDirectory(diskFile), ExportFormat.Jpeg);
                    }

                    image.Dispatcher?.InvokeAsync(delegate
                        {
                            if (thumbnailImage == null)
                            {
                                diskFile.FileDecode = FileDecode.Failure;
                                return;
                            }

                            // Marking the file decoded lets later calls read the JPEG saved above
                            // instead of the source file.
                            diskFile.FileDecode = FileDecode.NativeShell;
                            ApplyThumbnail(id, image, thumbnailImage);
                        },
                        DispatcherPriority.Background);
                }
                else
                {
                    image.Dispatcher?.InvokeAsync(delegate { diskFile.FileDecode = FileDecode.Failure; },
                        DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// Same flow as LoadSourceImageThumbnail, except that MediaTypeHandler renders the source
        /// file into the cache path, which is then loaded.
        /// </summary>
        private static void LoadSourceMediaThumbnail(Image image, ulong id, DiskFile diskFile, SourceInfo sourceInfo,
            MediaType mediaType)
        {
            BitmapSource thumbnailImage;
            if (diskFile.FileDecode == FileDecode.NativeShell)
            {
                var path = StoragePaths.EnsureFileDirectory(diskFile);
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    thumbnailImage = ImageExtensions.LoadBitmapFromPath(path);
                    image.Dispatcher?.InvokeAsync(delegate
                        {
                            if (thumbnailImage == null)
                            {
                                diskFile.FileDecode = FileDecode.Failure;
                                return;
                            }

                            ApplyThumbnail(id, image, thumbnailImage);
                        },
                        DispatcherPriority.Background);
                    return;
                }
            }
            else if (!string.IsNullOrWhiteSpace(diskFile.SourcePath) &&
                     File.Exists(diskFile.SourcePath))
            {
                var path2 = StoragePaths.EnsureFileDirectory(diskFile);
                // Writes the thumbnail for the source path into path2, which is read back on the
                // next line.
                MediaTypeHandler.GetInstance().ProcessPath(string.Empty,
                    diskFile.SourcePath, path2, sourceInfo, mediaType);

                thumbnailImage = ImageExtensions.LoadBitmapFromPath(path2);
                image.Dispatcher?.InvokeAsync(delegate
                    {
                        if (thumbnailImage == null)
                        {
                            diskFile.FileDecode = FileDecode.Failure;
                            return;
                        }

                        diskFile.FileDecode = FileDecode.NativeShell;
                        ApplyThumbnail(id, image, thumbnailImage);
                    },
                    DispatcherPriority.Background);
                return;
            }
            else
            {
                image.Dispatcher?.InvokeAsync(delegate { diskFile.FileDecode = FileDecode.Failure; },
                    DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Runs on the image's dispatcher. It sets the bitmap only if the image still carries this
        /// request's id, releasing the old source first; otherwise it releases the new bitmap. For
        /// example, a result for id 41 reaching an image whose Uid is now "42" is released.
        /// </summary>
        private static void ApplyThumbnail(ulong id, Image image, BitmapSource thumbnail)
        {
            try
            {
                string value = image.Uid;
                // A blank Uid means OnImageUnloaded already cleared the image, so the result has
                // no place to go.
                if (string.IsNullOrWhiteSpace(value))
                {
                    ImageExtensions.ReleaseImageStream(thumbnail);
                    return;
                }

                if (ulong.TryParse(value, out ulong num) && id == num)
                {
                    var imageSource = image.Source;
                    ImageExtensions.ReleaseImageStream(imageSource);
                    image.Source = thumbnail;
                    return;
                }

                ImageExtensions.ReleaseImageStream(thumbnail);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Detaches from the image when it leaves the tree: drops its queued request, clears the
        /// Uid so any result still in flight is released by ApplyThumbnail, and releases and clears
        /// the current source.
        /// </summary>
        private static void OnImageUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Image image)
                {
                    image.Unloaded -= OnImageUnloaded;
                    if (image.Uid != null && ulong.TryParse(image.Uid, out var num))
                    {
                        pendingImages.TryRemove(num, out _);
                    }

                    image.Uid = null;
                    var source = image.Source;
                    ImageExtensions.ReleaseImageStream(source);
                    image.Source = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Always returns null; the converter only works one way.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Drops every queued request; images keep their placeholders and no further results arrive
        /// for them from the queue.
        /// </summary>
        public static void ClearPending()
        {
            pendingImages?.Clear();
        }

        /// <summary>
        /// Clears the queue and id counter, stops the debounce timer and disposes the shared
        /// singletons; the cloud channel is disposed only when the first scan partition is a cloud
        /// partition.
        /// </summary>
        public static void Shutdown()
        {
            try
            {
                pendingImages?.Clear();
                lastImageId = 0uL;
                refreshTimer?.Stop();
                SharedMemoryBuffer.GetInstance().Dispose();
                SharedMemoryStorage.GetInstance().Dispose();
                LocalSharedMemoryChannel.GetInstance().Dispose();
                MediaTypeHandler.GetInstance().Dispose();
                if (DiskScanner.Instance.ScanPartitions != null
                    && DiskScanner.Instance.ScanPartitions.Count > 0
                    && DiskScanner.Instance.ScanPartitions[0].ScanPartitionType ==
                    DiskPartitionType.Cloud)
                {
                    CloudSharedMemoryChannel.GetInstance().Dispose();
                }
            }
            catch
            {
            }
        }
    }
}
