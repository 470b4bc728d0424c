/*
 * Holds one model record whose values code in the same assembly fills in through internal setter
 * methods and callers read through public getter methods of the same name. Most values are
 * reference types or nullable, so an unset field reads as null and a reader can tell a missing
 * value from a real default. Total is the exception and reads 0 until set. Status and ModelName
 * are properties with internal setters, but they follow the same rule of public reads and internal
 * writes. No setter checks or converts its input.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;

public sealed class ModelInfo
{
    public ModelInfo()
    {
    }

    /// <summary>
    /// Never returns null, because the field starts as an empty read-only list and the internal
    /// setter replaces null with one, so callers can enumerate without a null check.
    /// </summary>
    public IReadOnlyList<ConfigOptions> Items()
    {
        return this.items;
    }

    /// <summary>
    /// Null is stored as a fresh empty ReadOnlyCollection. Any other list is stored as the same
    /// reference, so later changes to a mutable list behind it show through here.
    /// </summary>
    internal void Items(IReadOnlyList<ConfigOptions> value)
    {
        this.items = (value ?? new ReadOnlyCollection<ConfigOptions>(new List<ConfigOptions>()));
    }

    /// <summary>
    /// Holds its type's default until code in the assembly sets it.
    /// </summary>
    public App.OperationResult Status
    {
        get
        {
            return this.status;
        }
        internal set
        {
            this.status = value;
        }
    }

    public string Id()
    {
        return this.id;
    }

    internal void Id(string value)
    {
        this.id = value;
    }

    public string Version()
    {
        return this.version;
    }

    internal void Version(string value)
    {
        this.version = value;
    }

    public string Title()
    {
        return this.title;
    }

    internal void Title(string value)
    {
        this.title = value;
    }

    public string ModelName
    {
        get
        {
            return this.modelName;
        }
        internal set
        {
            this.modelName = value;
        }
    }

    public string Description()
    {
        return this.description;
    }

    internal void Description(string value)
    {
        this.description = value;
    }

    public string Author()
    {
        return this.author;
    }

    internal void Author(string value)
    {
        this.author = value;
    }

    public string Provider()
    {
        return this.provider;
    }

    internal void Provider(string value)
    {
        this.provider = value;
    }

    /// <summary>
    /// Nullable, so a missing priority reads as null rather than 0.
    /// </summary>
    public int? Priority()
    {
        return this.priority;
    }

    internal void Priority(int? value)
    {
        this.priority = value;
    }

    public string Category()
    {
        return this.category;
    }

    internal void Category(string value)
    {
        this.category = value;
    }

    public string Source()
    {
        return this.source;
    }

    internal void Source(string value)
    {
        this.source = value;
    }

    public bool? IsEnabled()
    {
        return this.isEnabled;
    }

    internal void IsEnabled(bool? value)
    {
        this.isEnabled = value;
    }

    public bool? IsVisible()
    {
        return this.isVisible;
    }

    internal void IsVisible(bool? value)
    {
        this.isVisible = value;
    }

    public bool? IsLocked()
    {
        return this.isLocked;
    }

    internal void IsLocked(bool? value)
    {
        this.isLocked = value;
    }

    public int? Width()
    {
        return this.width;
    }

    internal void Width(int? value)
    {
        this.width = value;
    }

    public int? Height()
    {
        return this.height;
    }

    internal void Height(int? value)
    {
        this.height = value;
    }

    public int? Depth()
    {
        return this.depth;
    }

    internal void Depth(int? value)
    {
        this.depth = value;
    }

    public string Url()
    {
        return this.url;
    }

    internal void Url(string value)
    {
        this.url = value;
    }

    public string Token()
    {
        return this.token;
    }

    internal void Token(string value)
    {
        this.token = value;
    }

    public string Label()
    {
        return this.label;
    }

    internal void Label(string value)
    {
        this.label = value;
    }

    /// <summary>
    /// Unlike Limit, this count is a plain int, so an unset total cannot be told apart from a real
    /// count of zero.
    /// </summary>
    public int Total()
    {
        return this.total;
    }

    internal void Total(int value)
    {
        this.total = value;
    }

    public int? Limit()
    {
        return this.limit;
    }

    internal void Limit(int? value)
    {
        this.limit = value;
    }

    public string Message()
    {
        return this.message;
    }

    internal void Message(string value)
    {
        this.message = value;
    }

    public string Code()
    {
        return this.code;
    }

    internal void Code(string value)
    {
        this.code = value;
    }

    public string Detail()
    {
        return this.detail;
    }

    internal void Detail(string value)
    {
        this.detail = value;
    }

    /// <summary>
    /// Returns the stored Json.NET object itself, so changes a caller makes to it alter the data
    /// this instance holds.
    /// </summary>
    public JObject Payload()
    {
        return this.payload;
    }

    internal void Payload(JObject value)
    {
        this.payload = value;
    }

    private App.OperationResult status;

    /// <summary>
    /// Starts as an empty list so Items() is non-null even when its setter was never called.
    /// </summary>
    private IReadOnlyList<ConfigOptions> items = new ReadOnlyCollection<ConfigOptions>(new List<ConfigOptions>());

    private string id;

    private string version;

    private string title;

    private string modelName;

    private string description;

    private string author;

    private string provider;

    private int? priority;

    private string category;

    private string source;

    private bool? isEnabled;

    private bool? isVisible;

    private bool? isLocked;

    private int? width;

    private int? height;

    private int? depth;

    private string url;

    private string token;

    private string label;

    private int total;

    private int? limit;

    private string message;

    private string code;

    private string detail;

    private JObject payload;
}
