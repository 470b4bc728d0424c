using System;
using System.Runtime.CompilerServices;
using Array = System.Array;

/// <summary>
/// Holds an array reference; Clone shares the array, it does not copy the elements.
/// </summary>
internal sealed class ArrayValue : CopyableBase
{
  private Array storedArray;

  public Array GetArray() => storedArray;

  public void SetArray(Array value) => storedArray = value;

  [SpecialName]
  public override object GetObject() => GetArray();

  [SpecialName]
  public override void SetObject(object value) => SetArray((Array) value);

  public override CopyableBase Clone()
  {
    ArrayValue instance = new ArrayValue();
    instance.SetArray(storedArray);
    instance.SetTag(GetTag());
    return (CopyableBase) instance;
  }

  public override CopyableBase CopyFrom(CopyableBase value)
  {
    SetTag(value.GetTag());
    // Only node kind 7 and other arrays are accepted; a node holding a non-array throws
    // InvalidCastException.
    switch (value.GetKind())
    {
      case 7:
        SetArray((Array) ((NodeValue) value).GetValue());
        break;
      case 9:
        SetArray(((ArrayValue) value).GetArray());
        break;
      default:
        throw new ArgumentOutOfRangeException();
    }
    return (CopyableBase) this;
  }
}
