/// <summary>
/// A device change as the main window reports it to the screens (messenger token
/// ViewAction.DeviceChanged).
/// </summary>
public enum DeviceEvent
{
    DBT_DEVICEARRIVAL,
    DBT_DEVICEREMOVECOMPLETE,
    DBT_DEVID_DISK_CHANGE,
    ExtDiskInsert
}

/// <summary>
/// The wParam of WM_DEVICECHANGE.
/// </summary>
public enum DeviceEventType : uint
{
    DBT_DEVNODES_CHANGED = 0x0007,
    DBT_DEVICEARRIVAL = 0x8000,
    DBT_DEVICEREMOVECOMPLETE = 0x8004
}
