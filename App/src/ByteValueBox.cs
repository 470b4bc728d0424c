/// <summary>
/// Holds one byte and fills it from boxed numbers or from other CopyableBase instances. The
/// conversion is picked by the value's runtime type, or by the integer that other.ccp() returns.
/// Clone and the copy method also carry juf() across through ccp.
/// </summary>
internal sealed class ByteValueBox : CopyableBase {
  private byte current;

  public byte GetValue() {
    return current;
  }

  public void SetValue(byte value) {
    current = value;
  }

  public override CopyableBase Clone() {
    ByteValueBox copy = new ByteValueBox();
    copy.SetValue(current);
    // Passes this instance's juf() to the copy's ccp, so a clone matches in that value as well as
    // in the byte.
    copy.ccp(juf());
    return copy;
  }

  [System.Runtime.CompilerServices.SpecialName]
  public override object __n8a165a22c51ac9f0c3f6dacb() {
    return GetValue();
  }

  [System.Runtime.CompilerServices.SpecialName]
  public override void __n8a165a22c51ac9f0c3f6dacb(object value) {
    // Integral types are cast in the default unchecked context and keep only their low 8 bits, so
    // an int of 300 stores 44.
    if (value is short) {
      SetValue((byte)(short) value);
      return;
    }
    if (value is int) {
      SetValue((byte)(int) value);
      return;
    }
    if (value is long) {
      SetValue((byte)(long) value);
      return;
    }
    if (value is ushort) {
      SetValue((byte)(ushort) value);
      return;
    }
    if (value is uint) {
      SetValue((byte)(uint) value);
      return;
    }
    if (value is ulong) {
      SetValue((byte)(ulong) value);
      return;
    }
    if (value is float) {
      SetValue((byte)(float) value);
      return;
    }
    if (value is double) {
      SetValue((byte)(double) value);
      return;
    }
    // Everything else, including byte, sbyte and decimal, goes through Convert.ToByte, which
    // throws OverflowException outside 0 to 255 rather than wrapping.
    SetValue(System.Convert.ToByte(value));
  }

  public override CopyableBase __n8a165a22c51ac9f0c3f6dacb(CopyableBase other) {
    // ccp is set from other before the switch, so it changes even when the switch then throws.
    this.ccp(other.juf());
    // Most cases narrow with a cast and wrap, while cases 15, 19 and 7 use Convert.ToByte and
    // throw on out-of-range values. Any unlisted value throws ArgumentOutOfRangeException.
    switch (other.ccp()) {
      case 15:
        SetValue(System.Convert.ToByte(((zm) other).gin()));
        break;
      case 12:
        SetValue(((ByteValueBox) other).GetValue());
        break;
      case 26:
        SetValue((byte) ((ShortVariant) other).GetShort());
        break;
      case 1:
        SetValue((byte) ((SizedItem) other).air());
        break;
      case 13:
        SetValue((byte) ((CounterNode) other).gyo());
        break;
      case 17:
        SetValue((byte) ((SByteBox) other).GetValue());
        break;
      case 19:
        SetValue(System.Convert.ToByte((object) ((SizeNode) other).fuo()));
        break;
      case 8:
        SetValue((byte) ((DoubleValue) other).GetValue());
        break;
      case 22:
        SetValue((byte) ((FloatHolder) other).GetValue());
        break;
      case 0:
        SetValue((byte) (int) ((IntPtrValue) other).GetValue());
        break;
      case 20:
        SetValue((byte) (uint) ((hh) other).bug());
        break;
      case 16:
        SetValue((byte) ((Int16Value) other).gjk());
        break;
      case 3:
        SetValue((byte) ((Int64Value) other).bci());
        break;
      case 14:
        SetValue((byte) ((UInt64Value) other).GetValue());
        break;
      case 7:
        SetValue(System.Convert.ToByte(((NodeValue) other).fvd()));
        break;
      default:
        throw new System.ArgumentOutOfRangeException();
    }

    return this;
  }
}
