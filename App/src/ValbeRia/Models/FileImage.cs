using System;
using System.IO;
using System.Text;

namespace ValbeRia.Models
{
    /// <summary>
    /// Reads a photo's own header: the format (extraParams), the pixel size from the JPEG frame
    /// header or the PNG IHDR chunk, and the JFIF revision. IsRepaired is true when the size was
    /// found, that is, the header is whole.
    /// </summary>
    public sealed class FileImage : IDisposable
    {
        private readonly Stream stream;

        public FileImage(Stream stream)
        {
            this.stream = stream;
            extraParams = string.Empty;
            try
            {
                byte[] head = new byte[24];
                int read = stream.Read(head, 0, head.Length);
                if (read >= 24 && head[0] == 0x89 && Encoding.ASCII.GetString(head, 1, 3) == "PNG" && Encoding.ASCII.GetString(head, 12, 4) == "IHDR")
                {
                    extraParams = "PNG";
                    stream.Position = 16;
                    ImageWidth = ReadInt(4);
                    ImageHeight = ReadInt(4);
                    IsRepaired = ImageWidth > 0 && ImageHeight > 0;
                }
                else if (read >= 2 && head[0] == 0xFF && head[1] == 0xD8)
                {
                    extraParams = "JPEG";
                    stream.Position = 2;
                    ReadJpegSegments();
                }
            }
            catch (Exception)
            {
            }
        }

        public string extraParams { get; }

        public int ImageWidth { get; private set; }

        public int ImageHeight { get; private set; }

        public string Revision { get; private set; }

        public bool IsRepaired { get; private set; }

        /// <summary>
        /// Walks the segments up to the first frame header (SOF0..SOF15 but DHT, JPG and DAC).
        /// </summary>
        private void ReadJpegSegments()
        {
            while (stream.ReadByte() == 0xFF)
            {
                int marker = stream.ReadByte();
                while (marker == 0xFF)
                {
                    marker = stream.ReadByte();
                }
                if (marker < 0 || marker == 0xD9 || marker == 0xDA)
                {
                    return;
                }
                int length = ReadInt(2);
                long next = stream.Position + length - 2;
                if (marker == 0xE0 && length >= 9)
                {
                    byte[] id = new byte[7];
                    stream.Read(id, 0, id.Length);
                    if (Encoding.ASCII.GetString(id, 0, 5) == "JFIF\0")
                    {
                        Revision = id[5] + "." + id[6].ToString("D2");
                    }
                }
                else if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    stream.ReadByte();
                    ImageHeight = ReadInt(2);
                    ImageWidth = ReadInt(2);
                    IsRepaired = ImageWidth > 0 && ImageHeight > 0;
                    return;
                }
                stream.Position = next;
            }
        }

        private int ReadInt(int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                value = (value << 8) | b;
            }
            return value;
        }

        public void Dispose()
        {
            stream?.Dispose();
        }
    }
}
