/// <summary>
/// Holds the name, type, path and detail text of one file to repair; setters are internal, so only
/// code in this assembly can change them.
/// </summary>
public sealed class RepairFileInfo
{
    private string _name;
    private string _type;
    private string _filePath;
    private string _fileDetail;

    public string Name
    {
        get => _name;
        internal set => _name = value;
    }

    public string Type
    {
        get => _type;
        internal set => _type = value;
    }

    public string FilePath
    {
        get => _filePath;
        internal set => _filePath = value;
    }

    public string FileDetail
    {
        get => _fileDetail;
        internal set => _fileDetail = value;
    }
}
