/*
 * Imports a dual COM interface for a disc device, exposing its properties and operations by
 * dispatch ID. The runtime lays out the vtable in declaration order, so the C# member order, not
 * the DispIds, fixes each slot, and each property's get and set take separate consecutive slots.
 * The DispIds, which run 0 to 14, then 37, 31 to 34, 38, 18, 20 to 23, 27 to 30 and 40, only need
 * to match the server's dispatch table. Reordering members shifts every later slot and misroutes
 * early-bound calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

[ComImport]
[Guid("2C941FE1-975B-59BE-A960-9A2A262853A5")]
[SuppressUnmanagedCodeSecurity]
[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
public interface IDiscInfo
{
    [DispId(0)]
    IFolder Recorder { get; }

    [DispId(1)]
    int Speed
    {
        get;
        set;
    }

    [DispId(2)]
    int Capacity
    {
        get;
        set;
    }

    [DispId(3)]
    int FreeBlocks { get; }

    [DispId(4)]
    string Label
    {
        // String getters receive a BSTR that the marshaler copies into a managed string and then
        // frees.
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
        set;
    }

    [DispId(5)]
    string Vendor
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    [DispId(6)]
    IItemStream CurrentFormat
    {
        get;
        set;
    }

    [DispId(7)]
    int FileCount { get; }

    [DispId(8)]
    int TrackCount { get; }

    [DispId(9)]
    string Comment
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
        set;
    }

    [DispId(10)]
    int Sessions { get; }

    [DispId(11)]
    bool IsBusy
    {
        // VariantBool marshals true as -1 and false as 0; only the getter carries this attribute.
        [return: MarshalAs(UnmanagedType.VariantBool)]
        get;
        set;
    }

    [DispId(12)]
    bool IsEnabled
    {
        [return: MarshalAs(UnmanagedType.VariantBool)]
        get;
        set;
    }

    [DispId(13)]
    IFileList Tracks
    {
        get;
        set;
    }

    [DispId(14)]
    IFileList Volumes { get; }

    [DispId(37)]
    int Timeout
    {
        get;
        set;
    }

    /// <summary>
    /// Array-typed members marshal as SAFEARRAYs by default.
    /// </summary>
    [DispId(31)]
    Array SectorData { get; }

    /// <summary>
    /// Assign is overloaded under DispIds 32 and 22. The overloads differ only by argument type, so
    /// late-bound callers choose one by its DispId.
    /// </summary>
    [DispId(32)]
    void Assign(IApplicationInfo application);

    [DispId(33)]
    void SetCallback(IProgressSink sink);

    [DispId(34)]
    int Revision
    {
        get;
        set;
    }

    [DispId(38)]
    Array Buffer { get; }

    [DispId(18)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string GetDescription();

    [DispId(20)]
    IFileList Swap(IFileList files);

    [DispId(21)]
    IFileList GetFileList();

    [DispId(22)]
    void Assign(IFileList files);

    [DispId(23)]
    void SetLevel(int level);

    [DispId(27)]
    string Title
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    [DispId(28)]
    string Path
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    [DispId(29)]
    string Id
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    [DispId(30)]
    bool IsLocked
    {
        [return: MarshalAs(UnmanagedType.VariantBool)]
        get;
        set;
    }

    [DispId(40)]
    Array Payload
    {
        get;
        set;
    }
}

/// <summary>
/// Disc-recording COM types that IDiscInfo passes along but whose members nothing calls.
/// </summary>
public interface IFolder { }

public interface IItemStream { }

public interface IApplicationInfo { }

public interface IProgressSink { }
