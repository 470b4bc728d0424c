// Stand-in for the maker's TS.Gif library: an image that plays an animated GIF, frame by frame,
// with each frame's own delay. Decoding is WPF's GIF decoder; written from the app's callers only.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace TS.Gif
{
    public class GifImage : Image, IDisposable
    {
        private BitmapFrame[] frames;
        private int[] delays;
        private int index;
        private DispatcherTimer timer;

        public Uri Uri { get; set; }

        /// <summary>Decodes Uri and shows its frames in turn, looping.</summary>
        public void StartAnimate()
        {
            var decoder = new GifBitmapDecoder(Uri, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            frames = new BitmapFrame[decoder.Frames.Count];
            delays = new int[frames.Length];
            for (int i = 0; i < frames.Length; i++)
            {
                frames[i] = decoder.Frames[i];
                // The Graphic Control Extension gives the delay in hundredths of a second; 0 or
                // none plays as 100 ms, as browsers do.
                object delay = null;
                try
                {
                    delay = (frames[i].Metadata as BitmapMetadata)?.GetQuery("/grctlext/Delay");
                }
                catch
                {
                }
                delays[i] = delay is ushort d && d > 0 ? d * 10 : 100;
            }
            index = 0;
            Source = frames.Length > 0 ? frames[0] : null;
            if (frames.Length < 2)
                return;
            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(delays[0]) };
            timer.Tick += OnTick;
            timer.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            index = (index + 1) % frames.Length;
            Source = frames[index];
            timer.Interval = TimeSpan.FromMilliseconds(delays[index]);
        }

        public void Dispose()
        {
            timer?.Stop();
            timer = null;
            frames = null;
            Source = null;
        }
    }
}
