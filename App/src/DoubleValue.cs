using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Holds a double; CopyFrom converts numeric kinds to it.
/// </summary>
internal sealed class DoubleValue : CopyableBase
{
  private double storedValue;

  public double GetValue() => storedValue;

  public void SetValue(double value) => storedValue = value;

  [SpecialName]
  public override object GetObject() => (object) GetValue();

  [SpecialName]
  public override void SetObject(object value) => SetValue(System.Convert.ToDouble(value));

  public override CopyableBase Clone()
  {
    DoubleValue instance = new DoubleValue();
    instance.SetValue(storedValue);
    instance.SetTag(GetTag());
    return (CopyableBase) instance;
  }

  /// <summary>
  /// Kinds 0, 19 and 21 are not handled here and throw; the tag is already copied when that
  /// happens.
  /// </summary>
  public override CopyableBase CopyFrom(CopyableBase value)
  {
    SetTag(value.GetTag());
    switch (value.GetKind())
    {
      case 1:
        SetValue(((SizedItem) value).GetValue());
        break;
      case 3:
        SetValue(((Int64Value) value).GetValue());
        break;
      case 7:
        SetValue((double) ((NodeValue) value).GetValue());
        break;
      case 8:
        SetValue(((DoubleValue) value).GetValue());
        break;
      case 12:
        SetValue(((ByteValueBox) value).GetValue());
        break;
      case 13:
        SetValue(((CounterNode) value).GetValue());
        break;
      case 14:
        // Large ulong values may lose precision; a double has 53 bits of mantissa.
        SetValue(((UInt64Value) value).GetValue());
        break;
      case 16:
        SetValue(((Int16Value) value).GetValue());
        break;
      case 17:
        SetValue(((SByteBox) value).GetValue());
        break;
      case 22:
        SetValue(((FloatHolder) value).GetValue());
        break;
      case 26:
        SetValue(((ShortVariant) value).GetShort());
        break;
      default:
        throw new ArgumentOutOfRangeException();
    }
    return (CopyableBase) this;
  }
}
