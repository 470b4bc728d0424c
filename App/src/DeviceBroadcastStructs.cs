using System;
using System.Runtime.InteropServices;

/// <summary>
/// CharSet.Auto makes the ByValTStr dbcc_name Unicode on Windows. That gives 255 UTF-16 units inline,
/// so dbcc_size must be set from Marshal.SizeOf for the 16-byte dbcc_classguid to line up.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
internal struct DEV_BROADCAST_DEVICEINTERFACE
{
    public uint dbcc_size;
    public uint dbcc_devicetype;
    public uint dbcc_reserved;
    public Guid dbcc_classguid;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
    public string dbcc_name;
}

/// <summary>
/// The trailing ushort is padded to a 4-byte boundary, so Marshal.SizeOf gives 20, not 18.
/// </summary>
internal struct DEV_BROADCAST_VOLUME
{
    public uint dbcv_size;
    public uint dbcv_devicetype;
    public uint dbcv_reserved;
    public uint dbcv_unitmask;
    public ushort dbcv_flags;
}

public struct DEVMODE
{
    /// <summary>
    /// With the default ANSI charset, a ByValTStr of 32 holds at most 31 characters plus the
    /// terminator. Longer text is truncated.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string dmDeviceName;
    public short dmSpecVersion;
    public short dmDriverVersion;
    public short dmSize;
    public short dmDriverExtra;

    public int dmFields;
    public int dmPositionX;
    public int dmPositionY;
    public int dmDisplayOrientation;
    public int dmDisplayFixedOutput;

    public short dmColor;
    public short dmDuplex;
    public short dmYResolution;
    public short dmTTOption;
    public short dmCollate;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string dmFormName;
    /// <summary>
    /// dmLogPixels is a short followed by ints, so 2 bytes of padding come before dmBitsPerPel.
    /// </summary>
    public short dmLogPixels;

    public int dmBitsPerPel;
    public int dmPelsWidth;
    public int dmPelsHeight;
    public int dmDisplayFlags;
    public int dmDisplayFrequency;
    public int dmICMMethod;
    public int dmICMIntent;
    public int dmMediaType;
    public int dmDitherType;
    public int dmReserved1;
    public int dmReserved2;
    public int dmPanningWidth;
    public int dmPanningHeight;
}

internal struct DEV_BROADCAST_HDR
{
    public int dbch_size;
    public int dbch_devicetype;
    public int dbch_reserved;
}
