/*
 * Plain holder for one drive's letter, type, volume name, folder path and space figures; the
 * setters store values unchecked, so free plus used space need not match TotalSize. Only Letter,
 * VolumeName and TotalSize are properties and so can be data-bound; the rest are read and written
 * through Get/Set methods.
 */
using System.IO;

public sealed class DriveInfoModel
{
    private string letter;

    public string Letter
    {
        get => letter;
        set => letter = value;
    }

    /// <summary>
    /// Letter followed by a fixed RuntimeGuard string; a null Letter yields just that string, since
    /// concatenation treats null as empty.
    /// </summary>
    public string GetRootPath() => Letter + RuntimeGuard.DecodeString(2051016184);

    private DriveType driveType;

    public DriveType GetDriveType()
    {
        return driveType;
    }

    public void SetDriveType(DriveType value)
    {
        driveType = value;
    }

    private string volumeName;

    public string VolumeName
    {
        get => volumeName;
        set => volumeName = value;
    }

    private string folderPath;

    public string GetFolderPath()
    {
        return folderPath;
    }

    public void SetFolderPath(string value)
    {
        folderPath = value;
    }

    /// <summary>
    /// The space figures are unsigned, so they cannot be negative; nothing here computes or
    /// refreshes them.
    /// </summary>
    private ulong freeSpace;

    public ulong GetFreeSpace()
    {
        return freeSpace;
    }

    public void SetFreeSpace(ulong value)
    {
        freeSpace = value;
    }

    private ulong usedSpace;

    public ulong GetUsedSpace()
    {
        return usedSpace;
    }

    public void SetUsedSpace(ulong value)
    {
        usedSpace = value;
    }

    private ulong totalSize;

    public ulong TotalSize
    {
        get => totalSize;
        set => totalSize = value;
    }
}
