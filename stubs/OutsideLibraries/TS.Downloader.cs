// Stand-in for the maker's TS.Downloader library: a file downloader over HttpClient that raises
// progress and completion events like WebClient. Written from the app's callers only.
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace TS.Downloader
{
    public sealed class DownloadProgressChangedEventArgs : ProgressChangedEventArgs
    {
        public DownloadProgressChangedEventArgs(int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
        }
    }

    public delegate void DownloadProgressChangedEventHandler(object sender, DownloadProgressChangedEventArgs e);

    public class MultiDownloadClient : IDisposable
    {
        private CancellationTokenSource cancellation;

        public event DownloadProgressChangedEventHandler DownloadProgressChanged;

        public event AsyncCompletedEventHandler DownloadFileCompleted;

        public object UserState { get; set; }

        /// <summary>Retries after a dropped connection; negative retries without end.</summary>
        public int AutoReconnectTimes { get; set; }

        public string Url { get; private set; }

        public string Folder { get; private set; }

        public string FileName { get; private set; }

        public string FilePath { get; private set; }

        /// <summary>
        /// Downloads url into folder under fileName (null: the last part of the url), then raises
        /// DownloadFileCompleted with the error, if any.
        /// </summary>
        public void DownloadFileAsync(string url, string folder, string fileName)
        {
            Url = url;
            Folder = folder;
            FileName = string.IsNullOrEmpty(fileName) ? Path.GetFileName(new Uri(url).LocalPath) : fileName;
            FilePath = Path.Combine(folder, FileName);
            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            Task.Run(async () =>
            {
                Exception error = null;
                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        await DownloadAsync(url, token);
                        error = null;
                        break;
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                        if (token.IsCancellationRequested || (AutoReconnectTimes >= 0 && attempt >= AutoReconnectTimes))
                            break;
                        await Task.Delay(1000);
                    }
                }
                DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, token.IsCancellationRequested, UserState));
            });
        }

        private async Task DownloadAsync(string url, CancellationToken token)
        {
            Directory.CreateDirectory(Folder);
            using (var client = new HttpClient())
            using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
            {
                response.EnsureSuccessStatusCode();
                long? total = response.Content.Headers.ContentLength;
                using (var source = await response.Content.ReadAsStreamAsync(token))
                using (var target = new FileStream(FilePath, FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[81920];
                    long done = 0;
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, read, token);
                        done += read;
                        if (total > 0)
                            DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs((int)(done * 100 / total.Value), UserState));
                    }
                }
            }
        }

        public void Dispose()
        {
            cancellation?.Cancel();
        }
    }

    /// <summary>
    /// The one downloader a page shares between its steps (the rescue image's config, then the
    /// image): a page unhooks and disposes it before it reuses it.
    /// </summary>
    public sealed class SingleDownloadClient : MultiDownloadClient
    {
        public static SingleDownloadClient Instance { get; } = new SingleDownloadClient();
    }
}
