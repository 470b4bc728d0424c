using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Holds a native-sized integer that can be copied from other value kinds.
/// </summary>
internal sealed class IntPtrValue : CopyableBase
{
  private nint storedValue;

  public nint GetValue() => storedValue;

  public void SetValue(nint value) => storedValue = value;

  public override CopyableBase Clone()
  {
    IntPtrValue instance = new IntPtrValue();
    instance.SetValue(storedValue);
    instance.SetTag(GetTag());
    return (CopyableBase) instance;
  }

  [SpecialName]
  public override object GetObject() => GetValue();

  [SpecialName]
  public override void SetObject(object value) => SetValue((IntPtr) value);

  /// <summary>
  /// The tag is copied before the kind check, so an unsupported kind throws after the tag has
  /// already changed.
  /// </summary>
  public override CopyableBase CopyFrom(CopyableBase value)
  {
    SetTag(value.GetTag());
    switch (value.GetKind())
    {
      case 0:
        SetValue(((IntPtrValue) value).GetValue());
        break;
      case 1:
        SetValue((IntPtr) ((SizedItem) value).GetValue());
        break;
      case 3:
        SetValue((IntPtr) (long) ((Int64Value) value).GetValue());
        break;
      case 7:
        SetValue((IntPtr) ((NodeValue) value).GetValue());
        break;
      case 8:
        // Double to long truncates toward zero; e.g. 3.9 becomes 3.
        SetValue((IntPtr) (long) ((DoubleValue) value).GetValue());
        break;
      case 12:
        SetValue((IntPtr) (int) ((ByteValueBox) value).GetValue());
        break;
      case 13:
        SetValue((IntPtr) ((CounterNode) value).GetValue());
        break;
      case 14:
        // Values of 2^63 and above wrap to negative through the long cast.
        SetValue((IntPtr) (long) ((UInt64Value) value).GetValue());
        break;
      case 16:
        // Small signed kinds are widened through int, keeping the sign; e.g. -1 gives a pointer of
        // -1.
        SetValue((IntPtr) (int) ((Int16Value) value).GetValue());
        break;
      case 17:
        SetValue((IntPtr) (int) ((SByteBox) value).GetValue());
        break;
      case 19:
        SetValue(new IntPtr(Convert.ToInt64((object) ((SizeNode) value).GetValue())));
        break;
      case 21:
        SetValue(((MethodWrapper) value).GetFunctionPointer());
        break;
      case 22:
        SetValue((IntPtr) (long) ((FloatHolder) value).GetValue());
        break;
      case 26:
        SetValue((IntPtr) (int) ((ShortVariant) value).GetShort());
        break;
      default:
        throw new ArgumentOutOfRangeException();
    }
    return (CopyableBase) this;
  }
}
