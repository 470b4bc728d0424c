/*
 * Turns bound filter lists and preview requests into UI output for WPF multi-bindings.
 * FilterSummaryConverter uses the filter type in the third binding value to pick an overload,
 * which joins the localized names of checked entries into one comma-separated summary.
 * PreviewThumbnailConverter queues each image request in a shared dictionary keyed by a rising id
 * and wakes one static STA worker thread. The worker loads the newest request first and posts the
 * bitmap back to the image's dispatcher. An image's Uid holds its current request id, so a result
 * is applied only if that id still matches when it arrives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using ValbeRia.Models;
using SytaRel;
using SytaRel.Models;
using SytaRel.Models.Filter;
using Rect = System.Windows.Rect;
using Thickness = System.Windows.Thickness;

namespace App
{
    public sealed class FilterSummaryConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects exactly four binding values but reads only the third, the filter type, and the
        /// fourth, the list. If either is wrong, or anything throws, the converter returns
        /// Binding.DoNothing and the target keeps its current text.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values == null || values.Length != 4)
                {
                    return Binding.DoNothing;
                }
                var p = values[2] as Type;
                if (p == null)
                {
                    return Binding.DoNothing;
                }
                // The type and the list's element type must agree. For example, a FileSizeFilter
                // type paired with a List<FileStatusFilter> matches no branch and returns
                // DoNothing.
                if (p == typeof(FileStatusFilter) && values[3] is List<FileStatusFilter> statusFilters)
                {
                    return JoinFilters(statusFilters, ',');
                }
                if (p == typeof(FileSizeFilter) && values[3] is List<FileSizeFilter> sizeFilters)
                {
                    return JoinFilters(sizeFilters, ',');
                }
                if (p == typeof(DateTimeFilter) && values[3] is List<DateTimeFilter> dateFilters)
                {
                    return JoinFilters(dateFilters, ',');
                }
                if (p == typeof(FileTypeFilter) && values[3] is List<FileTypeFilter> typeFilters)
                {
                    return JoinFilters(typeFilters, ',');
                }
                if (p == typeof(FileTagsFilter) && values[3] is List<FileTagsFilter> tagFilters)
                {
                    return JoinFilters(tagFilters, ',');
                }
#pragma warning disable CC0004 // Catch block cannot be empty
            }
            catch { }
#pragma warning restore CC0004 // Catch block cannot be empty
            return Binding.DoNothing;
        }

        /// <summary>
        /// When every entry is Healthy the result is the single healthy label, whatever the check
        /// states. Otherwise each checked entry adds its label and a splitter, and trailing
        /// splitters are trimmed. For example, checked ReadyToRecover and Healthy entries give the
        /// recoverable and perfect labels joined by a comma. An empty list also satisfies All, so
        /// it gives the healthy label.
        /// </summary>
        public static string JoinFilters(List<FileStatusFilter> list, char splitter)
        {
            var x = true;
            var sb = new StringBuilder();
            if (list.All(i => i.Name == FileStatusType.Healthy))
            {
                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibHealthy));
            }
            else
            {
                foreach (var item in list)
                {
                    // IsChecked is a nullable bool here, and both null and false skip the entry.
                    if (item.IsChecked != null && (bool)item.IsChecked == x)
                    {
                        switch (item.Name)
                        {
                            case FileStatusType.ReadyToRecover:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibRecoverable));
                                break;
                            case FileStatusType.Healthy:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibPerfect));
                                break;
                        }
                        sb.Append(splitter);
                    }
                }
            }
            // TrimEnd removes every trailing splitter, so a list with no checked entries returns
            // an empty string.
            return sb.ToString().TrimEnd(splitter);
        }

        /// <summary>
        /// Follows the same scheme as the status overload. A list made only of All entries, or an
        /// empty list, shows the all-sizes label; otherwise the checked size bands are listed in
        /// list order.
        /// </summary>
        public static string JoinFilters(List<FileSizeFilter> list, char splitter)
        {
            var x = true;
            var sb = new StringBuilder();
            if (list.All(i => i.Name == FileSizeType.All))
            {
                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibAllFileSize));
            }
            else
            {
                foreach (var item in list)
                {
                    if (item.IsChecked != null && (bool)item.IsChecked == x)
                    {
                        switch (item.Name)
                        {
                            case FileSizeType.LessThan10MB:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibLessThan10MB));
                                break;
                            case FileSizeType.MB10to100:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.Lib10MBto100MB));
                                break;
                            case FileSizeType.MB100to1GB:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.Lib100MBto1GB));
                                break;
                            case FileSizeType.GB1to10:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.Lib1GBto10GB));
                                break;
                            case FileSizeType.GreaterThan10GB:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibGreaterThan10GB));
                                break;
                        }
                        sb.Append(splitter);
                    }
                }
            }
            return sb.ToString().TrimEnd(splitter);
        }

        /// <summary>
        /// Follows the same scheme for dates. A list made only of AllTime entries, or an empty
        /// list, shows the all-time label; otherwise the checked periods are joined in list order.
        /// </summary>
        public static string JoinFilters(List<DateTimeFilter> list, char splitter)
        {
            var x = true;
            var sb = new StringBuilder();
            if (list.All(i => i.Name == DateTimeType.AllTime))
            {
                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibAllTime));
            }
            else
            {
                foreach (var item in list)
                {
                    if (item.IsChecked != null && (bool)item.IsChecked == x)
                    {
                        switch (item.Name)
                        {
                            case DateTimeType.Today:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibToday));
                                break;
                            case DateTimeType.Yesterday:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibYesterday));
                                break;
                            case DateTimeType.ThisWeek:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibThisWeek));
                                break;
                            case DateTimeType.ThisMonth:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibThisMonth));
                                break;
                            case DateTimeType.ThisYear:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibThisYear));
                                break;
                        }
                        sb.Append(splitter);
                    }
                }
            }
            return sb.ToString().TrimEnd(splitter);
        }

        /// <summary>
        /// Same all-entries shortcut as the other overloads, but the check test differs. Only an
        /// entry whose IsChecked is explicitly false is skipped, so an indeterminate (null) entry
        /// is included.
        /// </summary>
        public static string JoinFilters(List<FileTypeFilter> list, char splitter)
        {
            var sb = new StringBuilder();
            if (list.All(i => i.Name == FolderType.AllType))
            {
                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibAllFileTypes));
            }
            else
            {
                foreach (var item in list)
                {
                    if (item.IsChecked != null && !(bool)item.IsChecked)
                    {
                        continue;
                    }

                    switch (item.Name)
                    {
                        case FolderType.EAudio:
                            sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibAudio));
                            break;
                        case FolderType.GEmail:
                            sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibEmail));
                            break;
                        case FolderType.Document:
                            sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibDocument));
                            break;
                        case FolderType.FArchive:
                            sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibArchive));
                            break;
                        case FolderType.Executable:
                            sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibExecutable));
                            break;
                        case FolderType.Data:
                            sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibData));
                            break;
                        case FolderType.Disk:
                            sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibDisk));
                            break;
                        case FolderType.BPhoto:
                            sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibPicture));
                            break;
                        case FolderType.Font:
                            sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibFont));
                            break;
                        case FolderType.CVideo:
                            sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibVideo));
                            break;
                    }
                    // The splitter is appended inside the loop for every included entry and
                    // trimmed from the end at return.
                    sb.Append(splitter);
                }
            }
            return sb.ToString().TrimEnd(splitter);
        }

        /// <summary>
        /// Includes entries whose IsChecked is null or true, the same handling of the indeterminate
        /// state as the file-type overload. A list made only of AllItems entries shows the
        /// all-items label.
        /// </summary>
        public static string JoinFilters(List<FileTagsFilter> list, char splitter)
        {
            var sb = new StringBuilder();
            if (list.All(i => i.Name == FileTagsType.AllItems))
            {
                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibAllItems));
            }
            else
            {
                foreach (var item in list)
                {
                    if (item.IsChecked == null || (bool)item.IsChecked)
                    {
                        switch (item.Name)
                        {
                            case FileTagsType.Favorite:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.Libfavorites));
                                break;
                            case FileTagsType.Flag:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibFlags));
                                break;
                            case FileTagsType.Red:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibRed));
                                break;
                            case FileTagsType.Blue:
                                sb.Append(LanguageSettings.GetLocalizedString(StringResources.LibBlue));
                                break;
                        }
                        sb.Append(splitter);
                    }
                }
            }
            return sb.ToString().TrimEnd(splitter);
        }

        /// <summary>
        /// The summary is one-way, so converting back yields null.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Loads preview images off the UI thread for Image elements passed in through the binding.
    /// Results are written straight to each Image instead of being returned from Convert.
    /// </summary>
    public sealed class PreviewThumbnailConverter : IMultiValueConverter
    {
        /// <summary>
        /// Auto-reset event that Convert sets after queuing a request. Each Set releases one
        /// waiting worker and resets itself.
        /// </summary>
        private static readonly AutoResetEvent requestSignal = new AutoResetEvent(false);
        /// <summary>
        /// The worker loop keeps running until this source is cancelled.
        /// </summary>
        private static readonly CancellationTokenSource workerCancellation = new CancellationTokenSource();
        /// <summary>
        /// Pending loads keyed by request id, each holding the preview format, the file path and
        /// the target Image. UI-thread code adds and removes entries while the worker removes them
        /// at the same time, hence the concurrent dictionary.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<ulong, Tuple<PreviewFormat, string, Image>> pendingRequests = new System.Collections.Concurrent.ConcurrentDictionary<ulong, Tuple<PreviewFormat, string, Image>>();
        /// <summary>
        /// Increased by Convert for each request and zeroed by ResetRequests, so the largest key in
        /// pendingRequests is the most recent request.
        /// </summary>
        private static ulong lastRequestId = 0UL;
        /// <summary>
        /// A 0 or 1 flag stored as a long so Interlocked.Read and Interlocked.Exchange can access
        /// it atomically.
        /// </summary>
        private static long workerStarted = 0L;
        private static Thread workerThread = null;

        public static bool IsWorkerStarted() => Interlocked.Read(ref workerStarted) == 1L;
        private static void SetWorkerStarted(bool value) => Interlocked.Exchange(ref workerStarted, value ? 1L : 0L);

        /// <summary>
        /// The first instance to find the flag clear starts the shared worker thread, and later
        /// instances reuse it.
        /// </summary>
        public PreviewThumbnailConverter()
        {
            if (!IsWorkerStarted())
            {
                SetWorkerStarted(true);
                workerThread = new Thread(() =>
                {
                    while (!workerCancellation.IsCancellationRequested)
                    {
                        try
                        {
                            // With nothing queued the thread blocks until Convert calls Set. On
                            // waking it loops back to check cancellation and the queue again.
                            if (pendingRequests.Count == 0)
                            {
                                requestSignal.WaitOne();
                                continue;
                            }
                            // Takes the highest id, which is the newest request, so recently bound
                            // images load first. With ids 3, 7 and 9 pending, 9 loads before 7,
                            // and 3 loads last.
                            var requestId = pendingRequests.Keys.Max();
                            // The removal fails if Convert or OnImageUnloaded took the entry after
                            // Max was read, and the loop then picks again.
                            if (!pendingRequests.TryRemove(requestId, out var item))
                            {
                                continue;
                            }
                            // Office and PDF previews are loaded through LoadBitmapFromPath, and
                            // every other format goes through LoadThumbnailAsync with 600 as its
                            // second argument.
                            var thumbnail = (item.Item1 == PreviewFormat.Office || item.Item1 == PreviewFormat.Pdf)
                                            ? ImageExtensions.LoadBitmapFromPath(item.Item2)
                                            : ImageExtensions.LoadThumbnailAsync(item.Item2, 600);
                            // The Image belongs to its dispatcher's thread, so the bitmap is
                            // applied there at Background priority. The request id goes with it so
                            // ApplyThumbnail can recognise a stale result.
                            item.Item3.Dispatcher?.InvokeAsync(() => { ApplyThumbnail(requestId, item.Item3, thumbnail); }, System.Windows.Threading.DispatcherPriority.Background);
                        }
#pragma warning disable CC0004 // Catch block cannot be empty
                        catch { }
#pragma warning restore CC0004 // Catch block cannot be empty
                    }
                });
                // A background thread, so it does not keep the process alive at exit.
                workerThread.IsBackground = true;
                workerThread.SetApartmentState(ApartmentState.STA);
                workerThread.Start();
            }
        }

        /// <summary>
        /// Runs on the image's dispatcher. If Convert has since given the image a newer id or
        /// cleared its Uid, the result is stale and is released instead of shown. Example: request
        /// 5 finishes after the image was rebound as 6, so bitmap 5 is released and the image waits
        /// for 6.
        /// </summary>
        private static void ApplyThumbnail(ulong requestId, Image image, BitmapSource thumbnail)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(image.Uid) && ulong.TryParse(image.Uid, out var imageId) && requestId == imageId)
                {
                    var oldSource = image.Source;
                    oldSource.ReleaseImageStream();
                    image.Source = thumbnail;
                    return;
                }
                thumbnail.ReleaseImageStream();
            }
#pragma warning disable CC0004 // Catch block cannot be empty
            catch { }
#pragma warning restore CC0004 // Catch block cannot be empty
        }

        /// <summary>
        /// Expects the path, the preview format and the target Image, in that order. It clears the
        /// image at once and queues an asynchronous load, then returns DoNothing so the binding
        /// never overwrites the image.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values == null || values.Length != 3 || !(values[0] is string path) || !(values[1] is PreviewFormat type) || !(values[2] is Image img))
                {
                    return Binding.DoNothing;
                }
                // Clearing first means the image shows nothing, rather than the previous file,
                // while the new load is pending.
                img.Source.ReleaseImageStream();
                img.Source = null;
                // A blank path drops any queued load for this image and clears its Uid. A late
                // result for an earlier id then fails the match in ApplyThumbnail.
                if (string.IsNullOrWhiteSpace(path))
                {
                    if (img.Uid != null && ulong.TryParse(img.Uid, out var oldId))
                    {
                        pendingRequests.TryRemove(oldId, out _);
                    }
                    img.Uid = null;
                    return Binding.DoNothing;
                }
                // Detaching before attaching keeps a single Unloaded subscription even though
                // Convert runs on every binding update.
                img.Unloaded -= OnImageUnloaded;
                img.Unloaded += OnImageUnloaded;
                // Drops the queued request for the image's previous path, so the worker does not
                // load a picture that would be discarded anyway.
                if (img.Uid != null && ulong.TryParse(img.Uid, out var u))
                {
                    pendingRequests.TryRemove(u, out _);
                }
                // Ids start at 1 after a reset and grow by one per request. The Uid string is how
                // ApplyThumbnail and later calls match this request.
                lastRequestId += 1;
                img.Uid = $"{lastRequestId}";
                pendingRequests.TryAdd(lastRequestId, Tuple.Create(type, path, img));
                // Wakes the worker if it is blocked on an empty queue.
                requestSignal.Set();
            }
#pragma warning disable CC0004 // Catch block cannot be empty
            catch { }
#pragma warning restore CC0004 // Catch block cannot be empty
            return Binding.DoNothing;
        }

        /// <summary>
        /// When an image unloads, the handler detaches itself and the image's pending load is
        /// dropped. Clearing the Uid makes any load already in flight fail its match on arrival,
        /// and the current source is then released and cleared.
        /// </summary>
        private static void OnImageUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(sender is Image img))
                {
                    return;
                }
                img.Unloaded -= OnImageUnloaded;
                if (img.Uid != null && ulong.TryParse(img.Uid, out var u))
                {
                    pendingRequests.TryRemove(u, out _);
                }
                img.Uid = null;
                var oldSource = img.Source;
                oldSource.ReleaseImageStream();
                img.Source = null;
            }
#pragma warning disable CC0004 // Catch block cannot be empty
            catch { }
#pragma warning restore CC0004 // Catch block cannot be empty
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            // Thumbnails are pushed directly into the Image, so there is nothing to convert back.
            return null;
        }

        /// <summary>
        /// Drops every queued load and restarts numbering, so the next request gets id 1.
        /// </summary>
        public static void ResetRequests()
        {
            try
            {
                pendingRequests?.Clear();
                lastRequestId = 0UL;
            }
#pragma warning disable CC0004 // Catch block cannot be empty
            catch { }
#pragma warning restore CC0004 // Catch block cannot be empty
        }
    }
}
