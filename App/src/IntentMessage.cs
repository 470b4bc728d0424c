/*
 * A bindable chat message that carries its text, chat status, intent type, an optional file format
 * and a tag flag. Each property except Type raises a change notification only when its value
 * actually changes, so a view bound to it refreshes on real edits alone.
 */
using App;
using SytaRel.Models;

public sealed class IntentMessage : BindBase
{
    #region 属性

    private TemplateSource _type;

    private string _msg;

    private ChatStatus _status;

    private IntentType _intentType;

    /// <summary>
    /// HasFileFormat starts false. Setting FileFormat does not touch it, so the two have to be kept
    /// in step by whoever sets them.
    /// </summary>
    private bool _hasFileFormat=false;

    private string _fileFormat;

    private bool _enableTag;

    /// <summary>
    /// Type is read and written without any change notification.
    /// </summary>
    public TemplateSource Type { get => _type; set => _type = value; }

    public string Msg
    {
        get => _msg;
        set
        {
            if (_msg!= value)
            {
                _msg = value;
                RaisePropertyChanged(nameof(Msg));
            }
        }
    }

    public ChatStatus Status
    {
        get => _status;
        set
        {
            if (_status!= value)
            {
                _status = value;
                RaisePropertyChanged(nameof(Status));

            }
        }
    }

    public IntentType IntentType
    {
        get => _intentType;
        set
        {
            if (_intentType != value)
            {
                _intentType = value;
                RaisePropertyChanged(nameof(IntentType));
            }
        }
    }

    public bool HasFileFormat
    {
        get => _hasFileFormat;
        set
        {
            if (_hasFileFormat!= value)
            {
                _hasFileFormat = value;
                RaisePropertyChanged(nameof(HasFileFormat));
            }
        }
    }

    public string FileFormat
    {
        get => _fileFormat;
        set
        {
            if (_fileFormat!= value)
            {
                _fileFormat = value;
                RaisePropertyChanged(nameof(FileFormat));
            }
        }
    }

    public bool EnableTag
    {
        get => _enableTag;
        set
        {
            if (_enableTag != value)
            {
                _enableTag = value;
                RaisePropertyChanged(nameof(EnableTag));
            }
        }
    }
    #endregion
}
