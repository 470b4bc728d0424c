/*
 * Holds the name, description, icon, download URLs and size of one list entry. Every member simply
 * stores and returns its value, with no checks or change notification.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;

public sealed class IconListItem
{
    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }
    private string name;
    public string GetDescription()
    {
        return description;
    }
    /// <summary>
    /// Description is reached through methods rather than a property, so WPF data binding cannot
    /// target it.
    /// </summary>
    public void SetDescription(string value)
    {
        description = value;
    }
    private string description;

    public BitmapSource Icon
    {
        get
        {
            return icon;
        }
        set
        {
            icon = value;
        }
    }
    private BitmapSource icon;

    /// <summary>
    /// Where the entry's program is downloaded from, and its size.
    /// </summary>
    public List<string> DownloadUrls { get; set; }

    public long Size { get; set; }
}
