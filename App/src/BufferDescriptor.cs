/*
 * Declares two plain structs. BufferDescriptor carries attributes that fix its field order and
 * marshal its strings as UTF-16 pointers, while WindowPosition groups window placement values
 * around a RECT.
 */
using System;
using System.Runtime.InteropServices;
using ValbeRia.Helper;

public struct WindowPosition
{
    public int Style;
    public IntPtr Handle;
    public UInt32 X;
    public UInt32 Y;
    public RECT Bounds;
    public IntPtr Owner;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct BufferDescriptor
{
    public IntPtr Handle;
    public IntPtr Module;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Name;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Description;
    public uint Flags;
    public IntPtr Reserved;
    public IntPtr Context;
    public int Code;
}
