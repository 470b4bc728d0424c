using System;
using System.Runtime.InteropServices;

/// <summary>
/// CharSet.Auto makes the ByValTStr Title Unicode on Windows. That gives 255 UTF-16 units inline,
/// so Size must be set from Marshal.SizeOf for the 16-byte ClassId to line up.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
internal struct GuidNameRecord
{
    public uint Size;
    public uint Version;
    public uint Flags;
    public Guid ClassId;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
    public string Title;
}

/// <summary>
/// This has the same layout as GuidNameRecord but with signed fields. Either one can be used
/// wherever a signed view is expected.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
internal struct GuidNameEntry
{
    public int Size;
    public int Version;
    public int Flags;
    public Guid ClassId;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
    public string Title;
}

/// <summary>
/// The trailing ushort is padded to a 4-byte boundary, so Marshal.SizeOf gives 20, not 18.
/// </summary>
internal struct IdentifierRecord
{
    public uint Width;
    public uint Height;
    public uint Depth;
    public uint Pitch;
    public ushort Format;
}

public struct DeviceDescriptor
{
    /// <summary>
    /// With the default ANSI charset, a ByValTStr of 32 holds at most 31 characters plus the
    /// terminator. Longer text is truncated.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string Model;
    public short MajorVersion;
    public short MinorVersion;
    public short BuildNumber;
    public short Revision;

    public int Width;
    public int Height;
    public int Depth;
    public int Stride;
    public int Rows;

    public short Columns;
    public short Channels;
    public short Alignment;
    public short Flags;
    public short Reserved;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string Caption;
    /// <summary>
    /// Layer is a short followed by ints, so 2 bytes of padding come before Offset.
    /// </summary>
    public short Layer;

    public int Offset;
    public int Length;
    public int Capacity;
    public int Used;
    public int Count;
    public int Index;
    public int Limit;
    public int Base;
    public int Step;
    public int Total;
    public int Pending;
    public int Errors;
    public int Retries;
}

internal struct Position3D
{
    public int X;
    public int Y;
    public int Z;
}

internal struct GeometryHeader
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
    public short Kind;
}
