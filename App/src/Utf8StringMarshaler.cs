using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

/// <summary>
/// Marshals strings as null-terminated UTF-8 in HGlobal memory.
/// </summary>
public sealed class Utf8StringMarshaler : ICustomMarshaler
{
  private static Utf8StringMarshaler instance = new();

  public void CleanUpManagedData(object ManagedObj)
  {
  }

  [SecurityCritical]
  [SuppressUnmanagedCodeSecurity]
  [HandleProcessCorruptedStateExceptions]
  public void CleanUpNativeData(nint pNativeData)
  {
    try
    {
      if (pNativeData == IntPtr.Zero)
        return;
      Marshal.FreeHGlobal(pNativeData);
    }
    catch
    {
    }
  }

  /// <summary>
  /// -1 tells the runtime that the native size is not fixed.
  /// </summary>
  public int GetNativeDataSize() => -1;

  public nint MarshalManagedToNative(object ManagedObj)
  {
    if (ManagedObj == null)
      return IntPtr.Zero;
    if (!(ManagedObj is string))
      throw new InvalidOperationException();
    byte[] bytes = Encoding.UTF8.GetBytes(ManagedObj.ToString());
    // One extra byte holds the terminating zero; e.g. "é" becomes 2 bytes plus the terminator, 3
    // in all.
    nint ptr = Marshal.AllocHGlobal(bytes.Length + 1);
    Marshal.Copy(bytes, 0, ptr, bytes.Length);
    Marshal.WriteByte(ptr, bytes.Length, 0);
    return ptr;
  }

  public object MarshalNativeToManaged(nint pNativeData)
  {
    if (pNativeData == IntPtr.Zero)
      return null;
    // Scans byte by byte up to the first zero, so the native buffer must be terminated.
    List<byte> byteList = new();
    int index = 0;
    while (true)
    {
      byte value = Marshal.ReadByte(pNativeData, index);
      if (value != 0)
      {
        byteList.Add(value);
        ++index;
      }
      else
        break;
    }
    return Encoding.UTF8.GetString(byteList.ToArray(), 0, byteList.Count);
  }

  /// <summary>
  /// The cookie is ignored; every caller gets the same shared instance.
  /// </summary>
  public static ICustomMarshaler GetInstance(string pstrCookie)
  {
    return Utf8StringMarshaler.instance;
  }
}
