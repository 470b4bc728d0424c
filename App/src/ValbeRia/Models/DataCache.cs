using System;
using System.IO;
using System.Text;

namespace ValbeRia.Models
{
    /// <summary>
    /// Reads a video, audio or document file's own header. For the MP4 family (ftyp box) the
    /// brand and its minor version, the picture size from the track header (tkhd) and the codecs
    /// from the sample descriptions (stsd); for the others the format their magic bytes name (and
    /// a PDF's version). IsRepaired is true when the header was read whole: an MP4 needs its movie
    /// box (moov) with a track.
    /// </summary>
    public sealed class DataCache
    {
        public DataCache(string filePath)
        {
            extraParams = string.Empty;
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] head = new byte[16];
                    int read = stream.Read(head, 0, head.Length);
                    string text = Encoding.ASCII.GetString(head, 0, read);
                    if (read >= 12 && text.Substring(4, 4) == "ftyp")
                    {
                        extraParams = text.Substring(8, 4).Trim();
                        stream.Position = 12;
                        Revision = ReadUInt(stream, 4).ToString();
                        ReadBoxes(stream, 0, stream.Length, false);
                    }
                    else if (read >= 12 && text.StartsWith("RIFF"))
                    {
                        extraParams = text.Substring(8, 4).Trim();
                        IsRepaired = true;
                    }
                    else if (text.StartsWith("ID3") || (read >= 2 && head[0] == 0xFF && (head[1] & 0xE0) == 0xE0))
                    {
                        extraParams = "MP3";
                        IsRepaired = true;
                    }
                    else if (text.StartsWith("%PDF-"))
                    {
                        extraParams = "PDF";
                        Revision = text.Substring(5, Math.Min(3, read - 5));
                        IsRepaired = true;
                    }
                    else if (read >= 4 && text.StartsWith("PK\u0003\u0004"))
                    {
                        extraParams = "ZIP";
                        IsRepaired = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public string extraParams { get; }

        public string VideoCodec { get; private set; }

        public string AudioCodec { get; private set; }

        public int ImageWidth { get; private set; }

        public int ImageHeight { get; private set; }

        public string Revision { get; private set; }

        public bool IsRepaired { get; private set; }

        /// <summary>
        /// Walks the boxes between start and end, descending into the containers that lead to tkhd
        /// and stsd. isVideo says whether the track being walked has a picture size.
        /// </summary>
        private bool ReadBoxes(Stream stream, long start, long end, bool isVideo)
        {
            long position = start;
            while (position + 8 <= end)
            {
                stream.Position = position;
                long size = ReadUInt(stream, 4);
                byte[] type = new byte[4];
                stream.Read(type, 0, 4);
                string name = Encoding.ASCII.GetString(type);
                long header = 8;
                if (size == 1)
                {
                    size = (ReadUInt(stream, 4) << 32) | ReadUInt(stream, 4);
                    header = 16;
                }
                else if (size == 0)
                {
                    size = end - position;
                }
                if (size < header || position + size > end)
                {
                    return isVideo;
                }
                long content = position + header;
                switch (name)
                {
                case "moov":
                    ReadBoxes(stream, content, position + size, false);
                    IsRepaired = ImageWidth > 0 || AudioCodec != null;
                    break;
                case "trak":
                    ReadBoxes(stream, content, position + size, false);
                    break;
                case "mdia":
                case "minf":
                case "stbl":
                    isVideo = ReadBoxes(stream, content, position + size, isVideo);
                    break;
                case "tkhd":
                {
                    int version = stream.ReadByte();
                    stream.Position = content + (version == 1 ? 88 : 76);
                    int width = (int)(ReadUInt(stream, 4) >> 16);
                    int height = (int)(ReadUInt(stream, 4) >> 16);
                    if (width > 0 && height > 0)
                    {
                        ImageWidth = width;
                        ImageHeight = height;
                        isVideo = true;
                    }
                    break;
                }
                case "stsd":
                {
                    stream.Position = content + 12;
                    byte[] codec = new byte[4];
                    stream.Read(codec, 0, 4);
                    if (isVideo)
                    {
                        VideoCodec = Encoding.ASCII.GetString(codec);
                    }
                    else
                    {
                        AudioCodec = Encoding.ASCII.GetString(codec);
                    }
                    break;
                }
                }
                position += size;
            }
            return isVideo;
        }

        private static long ReadUInt(Stream stream, int count)
        {
            long value = 0;
            for (int i = 0; i < count; i++)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                value = (value << 8) | (uint)b;
            }
            return value;
        }
    }
}
