using SytaRel.Models;

/// <summary>
/// 语言选择项
/// </summary>
public sealed class SelectedLanguageItem : SelectedBindBase
{
    /// <summary>
    /// 语言信息
    /// </summary>
    private TS.Language.LanguageItemInfo _info;

    /// <summary>
    /// 语言信息
    /// </summary>
    public TS.Language.LanguageItemInfo Info
    {
        get
        {
            return _info;
        }
        // No change notification is raised, so bindings won't see Info being replaced.
        set
        {
            _info = value;
        }
    }
}
