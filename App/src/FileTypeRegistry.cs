/*
 * Classifies file paths by extension using static lookup tables, one per category, each compared
 * without regard to letter case. Most extension methods take the extension through
 * SytaRel.Helper.PathHelper.GetExtension and test membership in one table. The "Strict" variants
 * also require the stored byte to be 1. Several tables are built from the same RuntimeGuard.dpy
 * calls, so one extension can belong to more than one category. The filter builders turn a table's
 * keys into a quoted list, while TryGetImageSize and IsReadableImageFile read file contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

public static class FileTypeRegistry
{
    // 可以直接使用的文件类型，每个扩展名前面都加有点.
    private static readonly Dictionary<string, byte> canDirectHandleDic = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
    {
        {".txt" ,0},
        {".jpg" ,0},
        {".jpeg",0},
        {".htm" ,0},
        {".html",0},
        {".xml" ,0},
        {".log" ,0},
        {".bmp" ,0},
        {".png" ,0}
    };

    /// <summary>
    /// Only key membership is read from this table. A duplicate key in any of these initializers
    /// would throw while the type initializes, so the first call to any member would fail.
    /// </summary>
    private static readonly Dictionary<string, byte> documentTypeDic = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
    {
        {RuntimeGuard.dpy(2051029218), 0},
        {RuntimeGuard.dpy(2051029239), 0},
        {RuntimeGuard.dpy(2051029240), 0},
        {RuntimeGuard.dpy(2051029197), 0},
        {RuntimeGuard.dpy(2051029206), 0},
        {RuntimeGuard.dpy(2051029211), 0},
        {RuntimeGuard.dpy(2051029164), 0},
        {RuntimeGuard.dpy(2051029169), 0},
        {RuntimeGuard.dpy(2051029178), 0},
        {RuntimeGuard.dpy(2051029135), 0},
        {RuntimeGuard.dpy(2051029136), 0},
        {RuntimeGuard.dpy(2051029093), 0},
        {RuntimeGuard.dpy(2051029102), 0},
        {RuntimeGuard.dpy(2051029107), 0},
        {RuntimeGuard.dpy(2051029060), 0},
        {RuntimeGuard.dpy(2051029065), 0},
        {RuntimeGuard.dpy(2051029074), 0},
        {RuntimeGuard.dpy(2051029030), 0},
        {RuntimeGuard.dpy(2051029035), 0},
        {RuntimeGuard.dpy(2051029052), 0},
        {RuntimeGuard.dpy(2051028992), 0},
        {RuntimeGuard.dpy(2051029012), 0}
    };

    /// <summary>
    /// Shares most of its key calls with documentTypeDic and pictureTypeDic, so those extensions
    /// also count as scripts.
    /// </summary>
    private static readonly Dictionary<string, byte> scriptTypeDic = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
    {
        {RuntimeGuard.dpy(2051029853), 0},
        {RuntimeGuard.dpy(2051029798), 0},
        {RuntimeGuard.dpy(2051029239), 0},
        {RuntimeGuard.dpy(2051029136), 0},
        {RuntimeGuard.dpy(2051029240), 0},
        {RuntimeGuard.dpy(2051029197), 0},
        {RuntimeGuard.dpy(2051029206), 0},
        {RuntimeGuard.dpy(2051029211), 0},
        {RuntimeGuard.dpy(2051029164), 0},
        {RuntimeGuard.dpy(2051029169), 0},
        {RuntimeGuard.dpy(2051029178), 0},
        {RuntimeGuard.dpy(2051029093), 0},
        {RuntimeGuard.dpy(2051029135), 0},
        {RuntimeGuard.dpy(2051029102), 0}
    };

    /// <summary>
    /// Value 1 lets IsStrictImageFile accept the extension, and value 0 excludes it there.
    /// IsImageFile and ImageExtensionFilter use every key whatever its value.
    /// </summary>
    private static readonly Dictionary<string, byte> pictureTypeDic = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
    {
        {RuntimeGuard.dpy(2051029853), 1},
        {RuntimeGuard.dpy(2051029798), 1},
        {RuntimeGuard.dpy(2051029239), 1},
        {RuntimeGuard.dpy(2051029136), 0},
        {RuntimeGuard.dpy(2051029240), 1},
        {RuntimeGuard.dpy(2051029206), 0},
        {RuntimeGuard.dpy(2051029211), 1},
        {RuntimeGuard.dpy(2051029164), 0},
        {RuntimeGuard.dpy(2051029169), 1},
        {RuntimeGuard.dpy(2051029178), 1},
        {RuntimeGuard.dpy(2051029093), 1},
        {RuntimeGuard.dpy(2051029135), 0},
        {RuntimeGuard.dpy(2051029218), 1},
        {RuntimeGuard.dpy(2051029760), 1},
        {RuntimeGuard.dpy(2051029823), 1},
        {RuntimeGuard.dpy(2051020620), 1},
        {RuntimeGuard.dpy(2051035783), 1},
        {RuntimeGuard.dpy(2051029017), 1},
        {RuntimeGuard.dpy(2051029474), 1},
        {RuntimeGuard.dpy(2051029495), 1},
        {RuntimeGuard.dpy(2051029496), 1},
        {RuntimeGuard.dpy(2051029197), 1},
        {RuntimeGuard.dpy(2051029102), 1},
        {RuntimeGuard.dpy(2051029052), 1},
        {RuntimeGuard.dpy(2051029074), 1},
        {RuntimeGuard.dpy(2051029453), 1},
        {RuntimeGuard.dpy(2051029780), 1},
        {RuntimeGuard.dpy(2051029802), 1},
        {RuntimeGuard.dpy(2051029457), 1},
        {RuntimeGuard.dpy(2051029466), 1},
        {RuntimeGuard.dpy(2051029012), 1},
        {RuntimeGuard.dpy(2051029422), 1},
        {RuntimeGuard.dpy(2051029030), 1},
        {RuntimeGuard.dpy(2051029035), 1}
    };

    /// <summary>
    /// Every value here is 1, so IsStrictVideoFile gives the same answer as IsVideoFile.
    /// </summary>
    private static readonly Dictionary<string, byte> videoTypeDic = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
    {
        {RuntimeGuard.dpy(2051029426), 1},
        {RuntimeGuard.dpy(2051029383), 1},
        {RuntimeGuard.dpy(2051029384), 1},
        {RuntimeGuard.dpy(2051029405), 1},
        {RuntimeGuard.dpy(2051029350), 1},
        {RuntimeGuard.dpy(2051029355), 1},
        {RuntimeGuard.dpy(2051029372), 1},
        {RuntimeGuard.dpy(2051029313), 1},
        {RuntimeGuard.dpy(2051029322), 1},
        {RuntimeGuard.dpy(2051029343), 1},
        {RuntimeGuard.dpy(2051029281), 1},
        {RuntimeGuard.dpy(2051029290), 1},
        {RuntimeGuard.dpy(2051029311), 1},
        {RuntimeGuard.dpy(2051029248), 1},
        {RuntimeGuard.dpy(2051029268), 1},
        {RuntimeGuard.dpy(2051029272), 1},
        {RuntimeGuard.dpy(2051030765), 1},
        {RuntimeGuard.dpy(2051030769), 1},
        {RuntimeGuard.dpy(2051030778), 1},
        {RuntimeGuard.dpy(2051030734), 1},
        {RuntimeGuard.dpy(2051030738), 1},
        {RuntimeGuard.dpy(2051030695), 1},
        {RuntimeGuard.dpy(2051030697), 1},
        {RuntimeGuard.dpy(2051030706), 1}
    };

    /// <summary>
    /// Every value is 1, so the strict and plain audio checks agree.
    /// </summary>
    private static readonly Dictionary<string, byte> audioTypeDic = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
    {
        {RuntimeGuard.dpy(2051030663), 1},
        {RuntimeGuard.dpy(2051030664), 1},
        {RuntimeGuard.dpy(2051030685), 1},
        {RuntimeGuard.dpy(2051030630), 1},
        {RuntimeGuard.dpy(2051030635), 1},
        {RuntimeGuard.dpy(2051030655), 1},
        {RuntimeGuard.dpy(2051030592), 1},
        {RuntimeGuard.dpy(2051030613), 1},
        {RuntimeGuard.dpy(2051030622), 1}
    };

    /// <summary>
    /// Every value here is 0, so IsStrictArchiveFile can never return true while IsArchiveFile can.
    /// </summary>
    private static readonly Dictionary<string, byte> archiveTypeDic = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
    {
        {RuntimeGuard.dpy(2051039993), 0},
        {RuntimeGuard.dpy(2051046711), 0},
        {RuntimeGuard.dpy(2051046808), 0},
        {RuntimeGuard.dpy(2051046675), 0},
        {RuntimeGuard.dpy(2051046728), 0},
        {RuntimeGuard.dpy(2051046835), 0},
        {RuntimeGuard.dpy(2051030563), 0},
        {RuntimeGuard.dpy(2051039909), 0},
        {RuntimeGuard.dpy(2051028475), 0},
        {RuntimeGuard.dpy(2051039949), 0},
        {RuntimeGuard.dpy(2051046715), 0},
        {RuntimeGuard.dpy(2051046764), 0},
        {RuntimeGuard.dpy(2051039953), 0},
        {RuntimeGuard.dpy(2051046671), 0},
        {RuntimeGuard.dpy(2051046768), 0},
        {RuntimeGuard.dpy(2051030583), 0},
        {RuntimeGuard.dpy(2051030584), 0},
        {RuntimeGuard.dpy(2051028951), 0},
        {RuntimeGuard.dpy(2051030537), 0},
        {RuntimeGuard.dpy(2051028952), 0},
        {RuntimeGuard.dpy(2051039872), 0},
        {RuntimeGuard.dpy(2051030556), 0},
        {RuntimeGuard.dpy(2051031009), 0},
        {RuntimeGuard.dpy(2051031029), 0},
        {RuntimeGuard.dpy(2051039854), 0},
        {RuntimeGuard.dpy(2051028450), 0},
        {RuntimeGuard.dpy(2051028471), 0}
    };

    /// <summary>
    /// Gives the same answer as HasDirectHandleExtension; both read only canDirectHandleDic.
    /// </summary>
    public static bool IsDirectHandleFile(this string filePath)
    {
        string Extension = SytaRel.Helper.PathHelper.GetExtension(filePath);
        return canDirectHandleDic.ContainsKey(Extension);
    }

    /// <summary>
    /// Returns false for any file that does not end in .svg. For an .svg file it returns true even
    /// when no size could be read, leaving size as Size.Empty, so callers must also check
    /// size.IsEmpty.
    /// </summary>
    public static bool TryGetImageSize(this string filePath, out Size size)
    {
        size = Size.Empty;
        if (!SytaRel.Helper.PathHelper.GetExtension(filePath).Equals(".svg", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }
        try
        {
            var doc = System.Xml.Linq.XDocument.Load(filePath);
            // XElement.IsEmpty is true for a root with no content, so a self-closing svg element
            // returns here with Size.Empty even if it has width and height attributes.
            if (doc == null || doc.Root == null || doc.Root.IsEmpty || !doc.Root.Name.LocalName.Equals("svg", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            var width = 0d;
            var height = 0d;
            // Only a "px" suffix is removed. Values such as "10mm" or "50%" fail to parse and send
            // the code to the viewBox branch, as does a valid width paired with an unreadable
            // height.
            var widthStr = doc.Root.Attributes("width").FirstOrDefault()?.Value?.Replace("px", string.Empty);
            if (double.TryParse(widthStr, out width) && double.TryParse(doc.Root.Attributes("height").FirstOrDefault()?.Value?.Replace("px", string.Empty), out height))
            {
                size = new Size(width, height);
            }
            else
            {
                // The viewBox is split on spaces and commas with empty parts dropped, so "0, 0 24
                // 24" yields four parts, and the third and fourth give a 24 by 24 size.
                var simeples = doc.Root.Attributes("viewBox").FirstOrDefault()?.Value?.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (simeples != null && simeples.Length == 4)
                {
                    if (double.TryParse(simeples[2], out width) && double.TryParse(simeples[3], out height))
                    {
                        size = new Size(width, height);
                    }
                }
            }
        }
        catch { }

        // A malformed XML file makes Load throw, and that case also ends here with true and an
        // empty size.
        return true;
    }

    public static bool IsDocumentFile(this string filePath)
    {
        string Extension = SytaRel.Helper.PathHelper.GetExtension(filePath);
        return documentTypeDic.ContainsKey(Extension);
    }

    public static bool HasDirectHandleExtension(this string filePath)
    {
        string Extension = SytaRel.Helper.PathHelper.GetExtension(filePath);
        return canDirectHandleDic.ContainsKey(Extension);
    }

    public static bool IsDirectOrDocumentFile(this string filePath)
    {
        string Extension = SytaRel.Helper.PathHelper.GetExtension(filePath);
        return canDirectHandleDic.ContainsKey(Extension) || documentTypeDic.ContainsKey(Extension);
    }

    /// <summary>
    /// Takes an extension rather than a path, so the caller must include the leading dot, as in
    /// ".txt".
    /// </summary>
    public static bool IsDirectOrDocumentExtension(this string extension)
    {
        return canDirectHandleDic.ContainsKey(extension) || documentTypeDic.ContainsKey(extension);
    }

    /// <summary>
    /// True for .gif in any letter case.
    /// </summary>
    public static bool IsGifFile(this string fileName)
    {
        var Extension = SytaRel.Helper.PathHelper.GetExtension(fileName);
        return Extension.Equals(".gif", StringComparison.OrdinalIgnoreCase) || Extension.Equals(".GIF", StringComparison.OrdinalIgnoreCase);
    }
    public static bool IsTkFile(this string filePath)
    {
        var Extension = SytaRel.Helper.PathHelper.GetExtension(filePath);
        return Extension.Equals(".tk", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsReadableImageFile(this string filePath)
    {
        // For non-GIF files the || skips CheckFile entirely. For a GIF, CheckFile runs first, and
        // a result of 1 ends the check before IsValidImageFile is called.
        bool canOpen = false;
        try
        {
            // A GIF file is only accepted when CheckFile does not return 1. After
            // that, the image check must also pass, and any exception means false.
            canOpen = (!IsGifFile(filePath) || NasModule.GetInstance().CheckFile(filePath) != 1) && ImageExtensions.IsValidImageFile(filePath);
        }
        catch { }
        return canOpen;
    }

    public static bool IsVideoFile(this string filePath)
    {
        string Extension = SytaRel.Helper.PathHelper.GetExtension(filePath);
        return videoTypeDic.ContainsKey(Extension);
    }

    public static bool IsScriptFile(this string filePath)
    {
        string Extension = SytaRel.Helper.PathHelper.GetExtension(filePath);
        return scriptTypeDic.ContainsKey(Extension);
    }

    /// <summary>
    /// 图片
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static bool IsImageFile(this string filePath)
    {
        // Accepts extensions whose stored byte is 0 or 1.
        string Extension = SytaRel.Helper.PathHelper.GetExtension(filePath);
        return pictureTypeDic.ContainsKey(Extension);
    }

    public static bool IsAudioFile(this string filePath)
    {
        string Extension = SytaRel.Helper.PathHelper.GetExtension(filePath);
        return audioTypeDic.ContainsKey(Extension);
    }

    public static bool IsArchiveFile(this string filePath)
    {
        string Extension = SytaRel.Helper.PathHelper.GetExtension(filePath);
        return archiveTypeDic.ContainsKey(Extension);
    }

    /// <summary>
    /// 可选的图片
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static bool IsStrictImageFile(this string filePath)
    {
        string Extension = SytaRel.Helper.PathHelper.GetExtension(filePath);
        // The ContainsKey test keeps the indexer from throwing KeyNotFoundException for an unknown
        // extension.
        return pictureTypeDic.ContainsKey(Extension) && pictureTypeDic[Extension] == 1;
    }
    /// <summary>
    /// 可选的视频文件
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static bool IsStrictVideoFile(this string filePath)
    {
        string Extension = SytaRel.Helper.PathHelper.GetExtension(filePath);
        return videoTypeDic.ContainsKey(Extension) && videoTypeDic[Extension] == 1;
    }

    public static bool IsStrictAudioFile(this string filePath)
    {
        string Extension = SytaRel.Helper.PathHelper.GetExtension(filePath);
        return audioTypeDic.ContainsKey(Extension) && audioTypeDic[Extension] == 1;
    }

    public static bool IsStrictArchiveFile(this string filePath)
    {
        string Extension = SytaRel.Helper.PathHelper.GetExtension(filePath);
        // Because every archive entry holds 0, this returns false for any extension the table
        // contains.
        return archiveTypeDic.ContainsKey(Extension) && archiveTypeDic[Extension] == 1;
    }

    /// <summary>
    /// Builds a quoted, comma-separated list of every picture key and repeats it once. For keys
    /// ".a" and ".b" the builder holds "'.a','.b',". TrimEnd(';') leaves that unchanged, so the
    /// result is "'.a','.b',,'.a','.b',".
    /// </summary>
    public static string ImageExtensionFilter()
    {
        string key = null;
        var builder = new StringBuilder();
        foreach (var item in pictureTypeDic.Keys)
        {
            key = item;
            builder.Append("\'" + key + "\',");
        }
        string str = builder.ToString().TrimEnd(';');
        return str + "," + str;
    }
    /// <summary>
    /// Same construction as ImageExtensionFilter over the video table.
    /// </summary>
    public static string VideoExtensionFilter()
    {
        string key = null;
        var builder = new StringBuilder();
        foreach (var item in videoTypeDic.Keys)
        {
            key = item;
            builder.Append("\'" + key + "\',");
        }
        string str = builder.ToString().TrimEnd(';');
        return str + "," + str;
    }

    /// <summary>
    /// Same construction as ImageExtensionFilter over the audio table.
    /// </summary>
    public static string AudioExtensionFilter()
    {
        string key = null;
        var builder = new StringBuilder();
        foreach (var item in audioTypeDic.Keys)
        {
            key = item;
            builder.Append("\'" + key + "\',");
        }
        string str = builder.ToString().TrimEnd(';');
        return str + "," + str;
    }

    /// <summary>
    /// Same construction as ImageExtensionFilter over the archive table, so every archive key is
    /// listed whatever its stored byte.
    /// </summary>
    public static string ArchiveExtensionFilter()
    {
        string key = null;
        var builder = new StringBuilder();
        foreach (var item in archiveTypeDic.Keys)
        {
            key = item;
            builder.Append("\'" + key + "\',");
        }
        string str = builder.ToString().TrimEnd(';');
        return str + "," + str;
    }
}
