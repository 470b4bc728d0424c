/// <summary>What SystemInfo.ListDrives reads for each drive.</summary>
public enum VolumeInfoMode
{
    Format,
    Space,
    All
}
