/*
 * A bindable node in a tree of drives and folders, for a tree view. Every setter except Parent
 * compares the new value with the stored one and raises a change notification only when they
 * differ, so assigning the same value again raises nothing. Parent links a node upward and
 * Children holds the nodes below it. Because Children is an ObservableCollection, adding or
 * removing items notifies through the collection itself, and replacing the whole collection raises
 * Children.
 */
using System.Collections.ObjectModel;
using App;
using SytaRel.Models;

public sealed class DriveNode : BindBase
{
    #region Propertys

    private string _name;
    public string Name
    {
        get => _name;
        set
        {
            // String comparison here is by value, so an equal string from another source still
            // counts as unchanged.
            if (_name != value)
            {
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }
    }

    private string _volumeLabel;
    public string VolumeLabel
    {
        get => _volumeLabel;
        set
        {
            if (_volumeLabel != value)
            {
                _volumeLabel = value;
                RaisePropertyChanged(nameof(VolumeLabel));
            }
        }
    }

    private ushort _level;
    /// <summary>
    /// A ushort, so Level ranges from 0 to 65535.
    /// </summary>
    public ushort Level
    {
        get => _level;
        set
        {
            if (_level != value)
            {
                _level = value;
                RaisePropertyChanged(nameof(Level));
            }
        }
    }

    private bool _isHasChildItems;
    public bool IsHasChildItems
    {
        get => _isHasChildItems;
        set
        {
            if (_isHasChildItems != value)
            {
                _isHasChildItems = value;
                RaisePropertyChanged(nameof(IsHasChildItems));
            }
        }
    }

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected != value)
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
    }

    private bool _isExpanded;
    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if (_isExpanded != value)
            {
                _isExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }
    }

    private VolumeKind _folderType;
    public VolumeKind FolderType
    {
        get => _folderType;
        set
        {
            if (_folderType != value)
            {
                _folderType = value;
                RaisePropertyChanged(nameof(FolderType));
            }
        }
    }

    /// <summary>
    /// Unlike the other properties, assigning Parent raises no change notification.
    /// </summary>
    private DriveNode _parent;
    public DriveNode Parent
    {
        get => _parent;
        set { _parent = value;}
    }

    /// <summary>
    /// The field starts null, since nothing shown creates a collection, and it stays null until a
    /// caller assigns one.
    /// </summary>
    private ObservableCollection<DriveNode> _children;
    public ObservableCollection<DriveNode> Children
    {
        get => _children;
        set
        {
            if (_children != value)
            {
                _children = value;
                RaisePropertyChanged(nameof(Children));
            }
        }
    }
    private bool _isAddFolder;
    public bool IsAddFolder
    {
        get => _isAddFolder;
        set
        {
            if (_isAddFolder!= value)
            {
                _isAddFolder = value;
                RaisePropertyChanged(nameof(IsAddFolder));
            }
        }
    }
    #endregion

}
