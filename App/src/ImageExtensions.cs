using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValbeRia.Models;

/// <summary>
/// Loads, checks and saves the pictures the previews and thumbnails show. Bitmaps are decoded
/// from a memory copy of the file and frozen, so the file is never held open and the bitmap may
/// cross threads. Every load returns null for a file that does not decode.
/// </summary>
public static class ImageExtensions
{
    public static BitmapSource LoadBitmapFromPath(string path)
    {
        return Load(path, 0);
    }

    /// <summary>Decodes the picture scaled down to the given width (the height follows).</summary>
    public static BitmapSource LoadThumbnailFromPath(string path, int width)
    {
        return Load(path, width);
    }

    public static BitmapSource LoadThumbnailAsync(string path, int width)
    {
        return Load(path, width);
    }

    private static BitmapSource Load(string path, int width)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return null;
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            bitmap.StreamSource = new MemoryStream(File.ReadAllBytes(path));
            if (width > 0)
                bitmap.DecodePixelWidth = width;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Drops the memory copy a loaded bitmap was decoded from.</summary>
    /// <summary>
    /// A found file's content, as the engine hands it out, decoded into a picture no wider than
    /// maxSize; null when it is no picture.
    /// </summary>
    public static BitmapSource ProtoBufToImage(byte[] content, int maxSize)
    {
        try
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.DecodePixelWidth = maxSize;
            bitmap.StreamSource = new MemoryStream(content);
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
        catch
        {
            return null;
        }
    }

    public static BitmapSource ProtoBufToImage(string path, int maxSize)
    {
        return File.Exists(path) ? ProtoBufToImage(File.ReadAllBytes(path), maxSize) : null;
    }

    public static void ReleaseImageStream(this ImageSource source)
    {
        try
        {
            (source as BitmapImage)?.StreamSource?.Dispose();
        }
        catch
        {
        }
    }

    /// <summary>True when a picture decoder accepts the file and finds a frame in it.</summary>
    public static bool IsValidImageFile(string path)
    {
        try
        {
            using (var stream = File.OpenRead(path))
            {
                var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation | BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.None);
                return decoder.Frames.Count > 0 && decoder.Frames[0].PixelWidth > 0;
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Writes the bitmap as JPEG or PNG, creating the folder; false on failure.</summary>
    public static bool SaveBitmapSource(BitmapSource bitmap, string path, ExportFormat format)
    {
        try
        {
            if (bitmap == null || string.IsNullOrWhiteSpace(path))
                return false;
            BitmapEncoder encoder = format == ExportFormat.Jpeg ? new JpegBitmapEncoder() : new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
            {
                encoder.Save(stream);
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Renders the drawing at the given dots per inch and writes it as PNG.</summary>
    public static void SaveDrawingAsPng(DrawingImage drawing, string path, int dpi)
    {
        var visual = new DrawingVisual();
        using (var context = visual.RenderOpen())
        {
            context.DrawImage(drawing, new Rect(0, 0, drawing.Width, drawing.Height));
        }
        var scale = dpi / 96.0;
        var bitmap = new RenderTargetBitmap((int)Math.Ceiling(drawing.Width * scale), (int)Math.Ceiling(drawing.Height * scale), dpi, dpi, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        SaveBitmapSource(bitmap, path, ExportFormat.ToPng);
    }
}

/// <summary>
/// Reads an image file's pixel size from its header without decoding it.
/// </summary>
public static class ImageSizeReader
{
    /// <summary>
    /// Size.Empty when the file can't be read as an image.
    /// </summary>
    public static Size GetImageSizeFromFile(string path)
    {
        try
        {
            using (var stream = File.OpenRead(path))
            {
                var frame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                return new Size(frame.PixelWidth, frame.PixelHeight);
            }
        }
        catch
        {
            return Size.Empty;
        }
    }
}
