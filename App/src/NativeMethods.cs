/*
 * Declares the native and COM surfaces the program calls: one kernel32 import wrapped to reset the
 * thread execution state, two types laid out for marshalling, and four dispatch-capable COM
 * interfaces identified by GUID. Only ReleaseKeepAwake has a body; the rest fix the layouts,
 * dispatch IDs and marshalling rules that native code and COM objects rely on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Microsoft.Win32;
using TS.Downloader;
using TS.Common;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Dynamic;
using UtfUnknown;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

public static class NativeMethods
{
    [DllImport("kernel32.dll")]
    private static extern uint SetThreadExecutionState(uint flags);

    /// <summary>
    /// Hands sleep back to the system when the program closes (ES_CONTINUOUS alone clears what
    /// NativeMethods2 asked for).
    /// </summary>
    public static void ReleaseKeepAwake()
    {
        // SetThreadExecutionState returns the previous state, or zero on failure, and the result
        // is discarded here.
        SetThreadExecutionState(0x80000000u);
    }
}

/// <summary>
/// Being a class with sequential layout, it is passed to native code as a pointer. The Bool
/// attribute makes IsEnabled a 4-byte Win32 BOOL.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public sealed class NativeBlock
{
    public uint Size;
    public IntPtr Buffer;
    [MarshalAs(UnmanagedType.Bool)]
    public bool IsEnabled;
}

/// <summary>
/// CharSet.Auto picks Unicode on current Windows. Each ByValTStr field is an inline character
/// buffer whose SizeConst counts the terminating null, so FullPath keeps at most 259 characters and
/// ShortName 79, and the native size of the struct stays fixed.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
public struct FileEntry
{
    public IntPtr Handle;
    public int Attributes;
    public uint Length;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
    public string FullPath;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
    public string ShortName;
}

/// <summary>
/// For a ComImport interface, member order sets the vtable slots used by early-bound calls, so
/// members must not be reordered or inserted; the DispIds serve late-bound calls.
/// </summary>
[ComImport, Guid("2C941FD5-975B-59BE-A960-9A2A262853A5"), System.Security.SuppressUnmanagedCodeSecurity, TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
public interface IDeviceDescriptor
{
    [DispId(1)]
    string Description
    { 
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }
    [DispId(2)] 
    uint DeviceId 
    { 
        get;
    }
    [DispId(3)] 
    uint ParentId 
    { 
        get;
    }
    [DispId(4)] 
    uint ChildCount
    { 
        get;
    }
}

[ComImport, Guid("6CA38BE5-FBBB-4800-95A1-A438865EB0D4"), System.Security.SuppressUnmanagedCodeSecurity, TypeLibType(TypeLibTypeFlags.FDispatchable)]
public interface IStreamSource2
{
    [DispId(256)]
    string Path{ 
        [MethodImpl(MethodImplOptions.InternalCall)] 
        get;
    }
    [DispId(257)]
    System.Runtime.InteropServices.ComTypes.IStream Stream{ 
        [MethodImpl(MethodImplOptions.InternalCall)] get;
    }
    [MethodImpl(MethodImplOptions.InternalCall)]
    void SetPath(string path);
    [MethodImpl(MethodImplOptions.InternalCall)]
    void SetStream([In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IStream stream);
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Validate();
}

[ComImport, Guid("2C941FD7-975B-59BE-A960-9A2A262853A5"), System.Security.SuppressUnmanagedCodeSecurity, TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
public interface IFileCollection
{
    /// <summary>
    /// DispId -4 is DISPID_NEWENUM, which lets foreach walk the collection, and DispId 0 on the
    /// indexer below is DISPID_VALUE, the default member.
    /// </summary>
    [DispId(-4), TypeLibFunc(TypeLibFuncFlags.FRestricted | TypeLibFuncFlags.FHidden)]
    System.Collections.IEnumerator GetEnumerator();

    [DispId(0)]
    IDeviceDescriptor this[int index] {get;}

    [DispId(1)]
    int Count {
        get;
    }

    [DispId(2)]
    IDeviceDescriptor GetItem(uint id);

    [DispId(3)]
    IDeviceDescriptor GetItemByName(string name);

    [DispId(4)]
    IItemEnumerator Parent {get;}
}

[ComImport, Guid("2C941FDB-975B-59BE-A960-9A2A262853A5"), TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), System.Security.SuppressUnmanagedCodeSecurity] 
public interface IFileItem
{
    [DispId(11)]
    string Name{[return: MarshalAs(UnmanagedType.BStr)] get;}

    [DispId(12)] 
    string FullPath{[return: MarshalAs(UnmanagedType.BStr)] get;}

    [DispId(13)] 
    DateTime CreatedTime {get; set;}

    [DispId(14)]
    DateTime ModifiedTime {get; set;}

    [DispId(15)]
    DateTime AccessedTime {get; set;}

    /// <summary>
    /// VariantBool marshals the flag as a COM VARIANT_BOOL, where true is -1 rather than 1.
    /// </summary>
    [DispId(16)]
    bool IsReadOnly {[return: MarshalAs(UnmanagedType.VariantBool)] get; set;}

    [DispId(17)] 
    string GetDetail(IFileList list);

    [DispId(18)]
    string GetSummary(IFileList list);

    [DispId(41)]
    long Size {get;}

    [DispId(42)]
    int LinkCount {get;}

    [DispId(43)]
    int Flags {get;}

    [DispId(44)]
    System.Runtime.InteropServices.ComTypes.IStream Content {get; set;}
}
