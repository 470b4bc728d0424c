using App;

/// <summary>
/// Holds a scan's settings: mode, list layout, a path filter that starts as an empty BindableItem,
/// and a flag. None of these raise change notifications.
/// </summary>
public sealed class ScanSettings
{
    #region 属性

    public ScanMode ScanType { get; set; }

    private bool _isPause;

    private ListLayout _listType;

    private BindableItem _pathFilters = new BindableItem();

    public BindableItem GetFilterOptions()
    {
        return _pathFilters;
    }

    public void SetFilterOptions(BindableItem value)
    {
        _pathFilters = value;
    }
    /// <summary>
    /// IsEnabled and SetEnabled read and write the _isPause field.
    /// </summary>
    public bool IsEnabled()
    {
        return _isPause;
    }

    public void SetEnabled(bool value)
    {
        _isPause = value;
    }

    public ListLayout ListType { get => _listType; set => _listType = value; }

    #endregion
}
