/*
 * Gives each repair item's Image an icon at once and then, for photo and video repairs, queues a
 * thumbnail load on one of two shared background STA threads. Convert stamps the Image's Uid with
 * a new request id and puts the (repair, Image) pair in one of two queues keyed by that id. Each
 * worker takes the smallest id, builds or loads a bitmap, and runs ApplyPreview on the Image's
 * dispatcher. ApplyPreview keeps the bitmap only while the Uid still matches, so a reused or
 * unloaded Image drops late results. Queues, signals, the counter and the threads are static and
 * shared by every instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ValbeRia.Models;
using SytaRel.Models;
namespace App
{
    public sealed class RepairThumbnailConverter :
        IMultiValueConverter
    {
        /// <summary>
        /// Fallback icon keys by repair type, used only when the extension has no entry.
        /// </summary>
        private static readonly Dictionary<RepairType, string> repairTypeIcons;
        /// <summary>
        /// Case-insensitive, so ".PDF" and ".pdf" both map to pdf_icon.
        /// </summary>
        private static readonly Dictionary<string, string> extensionIcons;
        /// <summary>
        /// Wakes the preview worker after Convert queues work. As an AutoResetEvent, each Set
        /// releases one wait.
        /// </summary>
        private static readonly AutoResetEvent previewSignal;
        /// <summary>
        /// Both queues map request id to (repair, Image). lastRequestId is the last id handed out,
        /// and workersRunning is 1 once the threads have been started.
        /// </summary>
        private static readonly ConcurrentDictionary<long, Tuple<FileRepair, Image>> pendingPreviews; private static readonly CancellationTokenSource cancellation; private static readonly ConcurrentDictionary<long, Tuple<FileRepair, Image>> pendingDecoded; private static readonly AutoResetEvent decodedSignal; private static long lastRequestId; private static long workersRunning; private static readonly int thumbnailWidth;
        /// <summary>
        /// The first instance starts both worker threads. Later instances see workersRunning set
        /// and start none. Background threads do not keep the process alive on exit.
        /// </summary>
        private static Thread previewThread; private static Thread decodeThread; private bool isPaused; private bool useDarkIcons; public RepairThumbnailConverter()
        { if (!AreWorkersRunning()) { SetWorkersRunning(true); previewThread = new Thread(delegate ()
                    { ProcessPreviews(); });
                previewThread.IsBackground = true;
                previewThread.SetApartmentState(ApartmentState.STA);
                previewThread.Start(); decodeThread = new Thread(delegate ()
                    { ProcessDecodedPreviews(); });
                decodeThread.IsBackground = true;
                decodeThread.SetApartmentState(ApartmentState.STA);
                decodeThread.Start(); } }
        /// <summary>
        /// Builds the lookup tables and empty queues before any instance exists, so the threads
        /// started by the constructor find them ready.
        /// </summary>
        static RepairThumbnailConverter()
        { repairTypeIcons = new Dictionary<RepairType, string>
                { { RepairType.Photo, "loading" }, { RepairType.Video, "loading_s" },
                { RepairType.Document, "loading_office" }, { RepairType.Audio, "loading_audio" } };
            extensionIcons = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                { { ".ppt", "ppt_icon" }, { ".pptx", "ppt_icon" }, { ".pps", "ppt_icon" },
                { ".ppsx", "ppt_icon" }, { ".key", "ppt_icon" }, { ".xlsx", "excel_icon" },
                { ".xls", "excel_icon" }, { ".xlsm", "excel_icon" }, { ".numbers", "excel_icon" },
                { ".doc", "word_icon" }, { ".docx", "word_icon" }, { ".dot", "word_icon" },
                { ".dotx", "word_icon" }, { ".pdf", "pdf_icon" }, { ".pages", "pages_icon" },
                { ".zip", "zip_icon" } };
            previewSignal = new AutoResetEvent(false);
            pendingPreviews = new ConcurrentDictionary<long, Tuple<FileRepair, Image>>();
            cancellation = new CancellationTokenSource();
            pendingDecoded = new ConcurrentDictionary<long, Tuple<FileRepair, Image>>();
            decodedSignal = new AutoResetEvent(false);
            lastRequestId = (0L); workersRunning = (0L);
            // thumbnailWidth is the decode width for generated photo thumbnails and also the width
            // given to the Image when a preview is applied.
            thumbnailWidth = 216; previewThread = null;
            decodeThread = null;
        }
        /// <summary>
        /// Interlocked read and exchange keep the flag visible across threads.
        /// </summary>
        public static bool AreWorkersRunning()
        { return Interlocked.Read(ref workersRunning) == 1; }
        private static void SetWorkersRunning(bool running)
        { Interlocked.Exchange(ref workersRunning, running ? 1 : 0); }
        /// <summary>
        /// When true, Convert still sets the icon but queues no thumbnail work.
        /// </summary>
        public bool IsPaused
        {
            get { return isPaused; }
            set { isPaused = value; }
        }
        public bool UseDarkIcons
        {
            get { return useDarkIcons; }
            set { useDarkIcons = value; }
        }
        /// <summary>
        /// An extension match wins over the repair type: a Photo repair with extension ".zip" gets
        /// zip_icon. If neither table matches, the Image source is left as it is.
        /// </summary>
        private void ApplyIcon(FileRepair repair, Image image)
        {
            if (extensionIcons.ContainsKey(repair.Extension))
            { SetIconResource(image, extensionIcons[repair.Extension]); return; }
            if (repairTypeIcons.ContainsKey(repair.RepairType))
            { SetIconResource(image, repairTypeIcons[repair.RepairType]); }
        }
        private void SetIconResource(Image image, string resourceKey)
        {
            if (image == null || string.IsNullOrWhiteSpace(resourceKey)) { return; }
            // Dark icons use a suffixed key; for example, "word_icon" becomes
            // "word_icon_hover_icon".
            string key = (UseDarkIcons) ? resourceKey + "_hover_icon" : resourceKey;
            // A resource reference rather than a fixed value, so Source follows later changes to
            // that resource.
            image.SetResourceReference(Image.SourceProperty, key);
        }
        /// <summary>
        /// Runs when a decode-queue Image leaves the tree. It drops the pending entry named by the
        /// Uid and clears the Uid, so a result still in flight fails the match in ApplyPreview and
        /// is released. It then frees the current source.
        /// </summary>
        private static void OnDecodedImageUnloaded(object sender, RoutedEventArgs e)
        { try
            {
                Image image = sender as Image;
                if (image == null) { return; }
                image.Unloaded -= new RoutedEventHandler(OnDecodedImageUnloaded); long id;
                if (image.Uid != null && long.TryParse(image.Uid, out id))
                { Tuple<FileRepair, Image> removed; pendingDecoded.TryRemove(id, out removed); }
                image.Uid = null; var source = image.Source; ImageExtensions.ReleaseImageStream(source); image.Source = null;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Same cleanup as OnDecodedImageUnloaded, but for the preview queue.
        /// </summary>
        private static void OnPreviewImageUnloaded(object sender, RoutedEventArgs e)
        { try
            {
                Image image = sender as Image;
                if (image == null) { return; }
                image.Unloaded -= new RoutedEventHandler(OnPreviewImageUnloaded); long id;
                if (image.Uid != null && long.TryParse(image.Uid, out id))
                { Tuple<FileRepair, Image> removed; pendingPreviews.TryRemove(id, out removed); }
                image.Uid = null; var source = image.Source; ImageExtensions.ReleaseImageStream(source); image.Source = null;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Worker loop: it waits on previewSignal while the queue is empty and otherwise takes the
        /// smallest, oldest, request id. Exceptions are swallowed per item, so one bad file does
        /// not end the thread. Only Photo and Video entries are handled; any other entry is removed
        /// and dropped.
        /// </summary>
        private static void ProcessPreviews()
        {
            for (; ; )
                { if (cancellation.IsCancellationRequested) { break; } try
                { if (pendingPreviews.Count == 0) { previewSignal.WaitOne(); continue; } long id = pendingPreviews.Keys.Min();
                    Tuple<FileRepair, Image> entry;
                    // TryRemove fails if an Unloaded handler took the entry first; the loop then
                    // moves on.
                    if (!pendingPreviews.TryRemove(id, out entry)) { continue; } RepairType repairType = entry.Item1.RepairType;
                    if (repairType == RepairType.Photo) { LoadPhotoPreview(id, entry.Item1, entry.Item2); }
                    else if (repairType == RepairType.Video) { LoadVideoPreview(id, entry.Item1, entry.Item2); } }
                catch (Exception) { } }
        }
        /// <summary>
        /// Worker for YesDicom entries. It generates nothing and only loads the bitmap already
        /// stored at the repair's path. Entries whose path is blank or whose file is missing are
        /// skipped.
        /// </summary>
        private static void ProcessDecodedPreviews()
        {
            for (; ; )
                { if (cancellation.IsCancellationRequested) { break; } try
                { if (pendingDecoded.Count == 0) { decodedSignal.WaitOne(); continue; }
                    long key = pendingDecoded.Keys.Min(); Tuple<FileRepair, Image> entry;
                    if (!pendingDecoded.TryRemove(key, out entry)) { continue; }
    string path = StoragePaths.EnsureRepairDirectory(entry.Item1); if (string.IsNullOrWhiteSpace(path)) { continue; }
                    // Invoke blocks this worker until ApplyPreview has run on the UI thread at
                    // Background priority.
                    if (!File.Exists(path)) { continue; } BitmapSource preview = ImageExtensions.LoadBitmapFromPath(path); entry.Item2.Dispatcher?.Invoke(() =>
                        { ApplyPreview(key, entry.Item2, preview); }, DispatcherPriority.Background); }
                catch (Exception) { } }
        }
        private static void LoadPhotoPreview(long requestId, FileRepair repair, Image target)
        {
            BitmapSource preview = null;
            // YesDicom photos reuse the file at the repair's path instead of building a thumbnail.
            if (repair.FileDecode == FileDecode.YesDicom)
            {
                string path = StoragePaths.EnsureRepairDirectory(repair);
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    preview = ImageExtensions.LoadBitmapFromPath(path);
                    Dispatcher dispatcher = target.Dispatcher; dispatcher?.Invoke(() =>
                        { ApplyPreview(requestId, target, preview); }, DispatcherPriority.Background);
                }
                return;
            }
            // A successful repair is previewed from its repaired output; otherwise the original
            // file is used.
            string sourcePath = (repair.Status == RepairStatus.Success) ? repair.RepairPath : repair.FilePath;
            preview = ImageExtensions.LoadThumbnailAsync(sourcePath, thumbnailWidth);
            // The new thumbnail is saved as PNG to the repair's path. This is the same path the
            // YesDicom branches and ProcessDecodedPreviews load from.
            if (preview != null) { ImageExtensions.SaveBitmapSource(preview, StoragePaths.EnsureRepairDirectory(repair), ExportFormat.ToPng); target.Dispatcher?.Invoke(() =>
                { ApplyPreview(requestId, target, preview); }, DispatcherPriority.Background); }
            else { target.Dispatcher?.Invoke(() => { return; }, DispatcherPriority.Background); }
        }
        private static void LoadVideoPreview(long requestId, FileRepair repair, Image target)
        {
            BitmapSource preview = null;
            if (repair.FileDecode == FileDecode.YesDicom)
            {
                string path = StoragePaths.EnsureRepairDirectory(repair);
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    preview = ImageExtensions.LoadBitmapFromPath(path);
                    Dispatcher dispatcher = target.Dispatcher; dispatcher?.Invoke(() =>
                        { ApplyPreview(requestId, target, preview); }, DispatcherPriority.Background);
                }
                return;
            }
            string sourcePath = (repair.Status == RepairStatus.Success) ? repair.RepairPath : repair.FilePath;
            if (!File.Exists(sourcePath)) { target.Dispatcher?.Invoke(() => { return; }, DispatcherPriority.Background);
                return; }
            string thumbnailPath = StoragePaths.EnsureRepairDirectory(repair);
            // Any earlier file at the target is deleted first, so the load below reads only what
            // this capture writes.
            try { if (File.Exists(thumbnailPath)) { File.Delete(thumbnailPath); } }
            catch (Exception) { }
            // The captured frame is written to thumbnailPath and then read back from disk.
            ScanStrategyLong.GetInstance().CaptureThumbnail(sourcePath, thumbnailPath, 6); preview = ImageExtensions.LoadBitmapFromPath(thumbnailPath);
            if (preview != null) { target.Dispatcher?.Invoke(() => { ApplyPreview(requestId, target, preview); }, DispatcherPriority.Background); }
            else { target.Dispatcher?.Invoke(() => { return; }, DispatcherPriority.Background); }
        }
        /// <summary>
        /// Runs on the UI thread. A blank Uid means the Image was unloaded or reset, so the new
        /// bitmap is released. A matching id means this is still the latest request: the old source
        /// is released and replaced. Example: an Image queued as id 5 and converted again as id 9
        /// has Uid "9", so the late id-5 result is released and the id-9 result is applied.
        /// </summary>
        private static void ApplyPreview(long requestId, Image image, BitmapSource preview)
        { try { string uid = image.Uid; if (string.IsNullOrWhiteSpace(uid))
                { ImageExtensions.ReleaseImageStream(preview); return; } long id; if (long.TryParse(uid, out id) && requestId == id) {
                var oldSource = image.Source; ImageExtensions.ReleaseImageStream(oldSource);
                image.Source = preview; image.Width = thumbnailWidth; }
    else { ImageExtensions.ReleaseImageStream(preview); } }
            catch (Exception) { } }
        /// <summary>
        /// Resets the id counter to 0 and empties both queues. Items not yet taken by a worker are
        /// dropped, and Uids already set on Images are left unchanged.
        /// </summary>
        public static void ClearPendingPreviews()
        { try { long start = (0L); lastRequestId = start; pendingPreviews?.Clear(); pendingDecoded?.Clear(); }
            catch (Exception) { } }
        /// <summary>
        /// Always returns null. The work is done through side effects on the Image in values[1],
        /// with the FileRepair in values[0].
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            FileRepair repair;
            Image image;
            try
            {
                if (values != null && values.Length >= 2 && values[0] is FileRepair fileRepair) { repair = fileRepair; } else { return (null); }
                if (values[1] is Image target) { image = target; } else { return (null);
}
                ApplyIcon(repair, image); if (IsPaused) { return (null); }
                if (repair.RepairType == RepairType.Photo || repair.RepairType == RepairType.Video)
                {
                    // The Uid carries the request id, so ApplyPreview and the Unloaded handlers
                    // can match results to this Image.
                    lastRequestId++; image.Uid = $"{lastRequestId}";
                    if (repair.FileDecode == FileDecode.YesDicom)
                    { image.Unloaded -= new RoutedEventHandler(OnDecodedImageUnloaded); image.Unloaded += new RoutedEventHandler(OnDecodedImageUnloaded);
                        // YesDicom items go to the decode queue and wake its worker; all other
                        // photo and video items go to the preview queue.
                        pendingDecoded.TryAdd(lastRequestId, Tuple.Create(repair, image)); decodedSignal.Set(); }
                    else { image.Unloaded -= new RoutedEventHandler(OnPreviewImageUnloaded); image.Unloaded += new RoutedEventHandler(OnPreviewImageUnloaded);
                        pendingPreviews.TryAdd(lastRequestId, Tuple.Create(repair, image)); previewSignal.Set(); }
                }
            }
            catch (Exception) { } return (null);
        }
        /// <summary>
        /// There is no reverse conversion; it returns null.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) { return (null);
}
    }
}
