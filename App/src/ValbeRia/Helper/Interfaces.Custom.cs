/*
 * Imports COM interfaces for enumerating device items and for reading or changing recorder
 * settings. It also holds the event plumbing that carries disc-format erase and data progress
 * notifications to managed delegates. ComEventInterface routes the Add and Remove methods of the
 * two event interfaces to sink types, which connect the delegates to the COM source. The dispatch
 * interfaces declare the Update callbacks those delegates receive.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using ValbeRia.Helper;

/// <summary>
/// An IUnknown-based enumerator; its methods lack PreserveSig, so a failing HRESULT from any of
/// them throws instead of returning.
/// </summary>
[ComImport]
[Guid("2C941FD6-975B-59BE-A960-9A2A262853A5")]
[SuppressUnmanagedCodeSecurity]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IItemEnumerator
{
    /// <summary>
    /// The single out parameter receives one descriptor per call, and fetched reports how many were
    /// returned.
    /// </summary>
    void Next(uint count, out IDeviceDescriptor item,
        out uint fetched);

    void Skip(uint count);

    void Reset();

    void Clone(out IItemEnumerator enumerator);
}

/// <summary>
/// Every method is PreserveSig, so each returns the raw HRESULT, 0 for success and negative for
/// failure. Callers must check it because nothing throws.
/// </summary>
[ComImport]
[Guid("6A5FEA5B-BF8F-4EE5-B8C3-44D8A0D7331C")]
[SuppressUnmanagedCodeSecurity]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IRecorderSettings
{
    [PreserveSig]
    int GetEnabled();

    /// <summary>
    /// Bool parameters here marshal as 4-byte Win32 BOOL values, unlike the VARIANT_BOOL properties
    /// of IDiscInfo.
    /// </summary>
    [PreserveSig]
    int SetEnabled([MarshalAs(UnmanagedType.Bool)] bool enabled);

    [PreserveSig]
    int GetState();

    [PreserveSig]
    int SetItem([MarshalAs(UnmanagedType.Bool)] bool flag, IDataSource source,
        [MarshalAs(UnmanagedType.BStr)] string value);

    [PreserveSig]
    int GetItem([MarshalAs(UnmanagedType.Bool)] bool flag, IDataSource source,
        out IDisplayNameProvider provider);

    [PreserveSig]
    int Lookup(RequestKey key,
        out ulong value);

    [PreserveSig]
    int Assign(RequestKey key,
        ulong value);

    [PreserveSig]
    int Open(out IStreamSource source);

    [PreserveSig]
    int Attach(IStreamSource source);

    [PreserveSig]
    int GetSource(out IPropertyReader reader);

    [PreserveSig]
    int Find(
        [MarshalAs(UnmanagedType.BStr)] string name, out IFileInfo info);

    [PreserveSig]
    int Rename(
        [MarshalAs(UnmanagedType.BStr)] string oldName, [MarshalAs(UnmanagedType.BStr)] string newName);

    [PreserveSig]
    int SetState([MarshalAs(UnmanagedType.Bool)] bool state);

    [PreserveSig]
    int GetInfo(out uint code,
        [MarshalAs(UnmanagedType.BStr)] out string text);
}

/// <summary>
/// Type library flag 16 is FHidden. ComEventInterface ties this interface to the erase event
/// dispatch interface and to the sink type that forwards its calls.
/// </summary>
[SuppressUnmanagedCodeSecurity]
[ComEventInterface(typeof(DDiscFormat2EraseEvents), typeof(EraseEventSink))]
[TypeLibType((short) 16)]
[ComVisible(false)]
public interface IEraseEvents
{
    void AddEraseHandler(EraseUpdateHandler handler);

    void RemoveEraseHandler(EraseUpdateHandler handler);
}

[SuppressUnmanagedCodeSecurity]
[ComEventInterface(typeof(DDiscFormat2DataEvents), typeof(DiscEventSink))]
[TypeLibType((short) 16)]
[ComVisible(false)]
public interface IDataEvents
{
    void AddDataHandler(ProgressUpdateHandler handler);

    void RemoveDataHandler(ProgressUpdateHandler handler);
}

namespace ValbeRia.Helper
{
    /// <summary>
    /// Both event interfaces use dispatch ID 0x200 for Update, the ID the COM source invokes. The
    /// parameters must line up with ProgressUpdateHandler here and EraseUpdateHandler below.
    /// </summary>
    [ComImport]
    [SuppressUnmanagedCodeSecurity]
    [TypeLibType((short) (TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible))]
    [Guid("2735413C-7F64-5B0F-8F00-5D77AFBE261E")]
    public interface DDiscFormat2DataEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x200)]
        void Update([In][MarshalAs(UnmanagedType.IDispatch)] object sender, [In][MarshalAs(UnmanagedType.IDispatch)] object progress);
    }

    [ComImport]
    [SuppressUnmanagedCodeSecurity]
    [TypeLibType((short) (TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible))]
    [Guid("2735413A-7F64-5B0F-8F00-5D77AFBE261E")]
    public interface DDiscFormat2EraseEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0x200)]
        void Update([In][MarshalAs(UnmanagedType.IDispatch)] object sender, [In] int elapsedTime, [In] int estimatedTotalSeconds);
    }
}
