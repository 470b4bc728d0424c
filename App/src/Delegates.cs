/*
 * Declares two StdCall callback signatures whose sender and progress arguments marshal as
 * IDispatch; they match the Update methods of the erase and data event interfaces.
 */
using System.Runtime.InteropServices;

[UnmanagedFunctionPointer(CallingConvention.StdCall)]
public delegate void EraseUpdateHandler([In, MarshalAs(UnmanagedType.IDispatch)] object sender,
    [In] int elapsedTime,
    [In] int estimatedTotalSeconds);

[UnmanagedFunctionPointer(CallingConvention.StdCall)]
public delegate void ProgressUpdateHandler([In, MarshalAs(UnmanagedType.IDispatch)] object sender,
    [In, MarshalAs(UnmanagedType.IDispatch)] object progress);
