using App;
using SytaRel.Models;

/// <summary> 扫描设备展示实体 </summary>
public sealed class DiskDriveInfo : SelectedBindBase
{
    #region Fields

    /// <summary> 磁盘类型 </summary>
    private LocationKind pathType;

    /// <summary> 当前路径 </summary>
    private string letter;

    /// <summary> 卷标 </summary>
    private string volumeLabel;

    /// <summary> 剩余容量 </summary>
    private ulong freeSpace;

    /// <summary> 剩余容量是否足够 </summary>
    private bool isEnoughSpace;

    /// <summary> 是否可读可写 </summary>
    private bool isRW;

    /// <summary> 磁盘是否是云盘及是哪个云盘 </summary>
    private CloudService cloudType;

    private SpaceIssue pathstatus;

    /// <summary> 文件夹路径 </summary>
    private string folderPath;

    /// <summary> 扫描设备的文件类型 </summary>
    private string driveFormat;

    /// <summary> 扫描时长 </summary>
    private long time;

    #endregion Fields

    #region Properties

    /// <summary> 磁盘类型 </summary>
    public LocationKind PathType
    {
        get => pathType;
        set
        {
            // Notifying setters here raise PropertyChanged only when the value differs, so
            // assigning the same value again is silent.
            if (pathType != value)
            {
                pathType = value;
                RaisePropertyChanged(nameof(PathType));
            }
        }
    }

    /// <summary> 当前路径 </summary>
    public string Letter
    {
        get => letter;
        set
        {
            // String != compares content, so an equal path in a new string object raises nothing.
            if (letter != value)
            {
                letter = value;
                RaisePropertyChanged(nameof(Letter));
            }
        }
    }

    /// <summary> 卷标 </summary>
    public string VolumeLabel
    {
        get => volumeLabel;
        set
        {
            if (volumeLabel != value)
            {
                volumeLabel = value;
                RaisePropertyChanged(nameof(VolumeLabel));
            }
        }
    }

    /// <summary> 剩余容量 </summary>
    public ulong FreeSpace
    {
        get => freeSpace;
        set
        {
            // The value is ulong, so it can never be negative.
            if (freeSpace != value)
            {
                freeSpace = value;
                RaisePropertyChanged(nameof(FreeSpace));
            }
        }
    }

    /// <summary> 磁盘是否有足够的可用空间 </summary>
    public bool HasEnoughSpace
    {
        // Backed by isEnoughSpace. No PropertyChanged is raised, so set it before the item is
        // bound.
        get => isEnoughSpace;
        set => isEnoughSpace = value;
    }

    /// <summary> 磁盘是否可读可写 </summary>
    public bool CanReadWrite
    {
        // Backed by isRW. No PropertyChanged is raised, so set it before the item is bound.
        get => isRW;
        set => isRW = value;
    }

    /// <summary> 磁盘是否是云盘及是哪个云盘 </summary>
    public CloudService CloudType
    {
        get => cloudType;
        set
        {
            if (cloudType != value)
            {
                cloudType = value;
                RaisePropertyChanged(nameof(CloudType));
            }
        }
    }

    /// <summary> 磁盘状态 </summary>
    public SpaceIssue PathStatus
    {
        get => pathstatus;
        set
        {
            if (pathstatus != value)
            {
                pathstatus = value;
                RaisePropertyChanged(nameof(PathStatus));
            }
        }
    }

    /// <summary> 文件夹路径 </summary>
    public string FolderPath
    {
        get => folderPath;
        set
        {
            if (folderPath != value)
            {
                folderPath = value;
                RaisePropertyChanged(nameof(FolderPath));
            }
        }
    }

    /// <summary> 扫描设备的文件类型 </summary>
    public string DriveFormat
    {
        // Plain setter with no change notification.
        get => driveFormat;
        set => driveFormat = value;
    }

    /// <summary> 扫描时长 </summary>
    public long Time
    {
        // Plain setter with no change notification. The unit of the value is not defined here.
        get => time;
        set => time = value;
    }

    #endregion Properties
}
