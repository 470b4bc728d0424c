/*
 * Holds one char and a tag from CopyableBase. CopyFrom takes the tag from any supported source,
 * then switches on its ValueKind, casts the source to that concrete type and narrows its value to
 * a char. Clone returns a new CharVariant with the same value and tag.
 */
using System;

/// <summary>
/// 保存一个字符值，可由其他类型的值转换而来
/// </summary>
internal sealed class CharVariant : CopyableBase
{
    private char value;

    public char GetValue()
    {
        return value;
    }

    public void SetValue(char newValue)
    {
        value = newValue;
    }

    public override object BoxedValue
    {
        get { return GetValue(); }
        // Convert.ToChar throws, rather than storing anything, when the boxed value is out of char
        // range or of a type it cannot convert.
        set { SetValue(Convert.ToChar(value)); }
    }

    public override CopyableBase CopyFrom(CopyableBase source)
    {
        // The tag is copied before the switch, so if a conversion throws or the kind is unknown,
        // this object keeps its old value but already carries the source's tag.
        SetTag(source.GetTag());
        switch (source.GetKind())
        {
            case ValueKind.Convertible:
                SetValue(Convert.ToChar(((ConvertibleValue)source).GetValue()));
                break;
            case ValueKind.Sized:
                SetValue((char)((SizedItem)source).GetValue());
                break;
            case ValueKind.Counter:
                SetValue((char)((CounterNode)source).GetValue());
                break;
            case ValueKind.Short:
                SetValue((char)((ShortVariant)source).GetShort());
                break;
            case ValueKind.Int64:
                // In the default unchecked context these casts keep only the low 16 bits, so an
                // Int64 value of 65601 (0x10041) becomes 'A' (0x41).
                SetValue((char)((Int64Value)source).GetValue());
                break;
            case ValueKind.UInt64:
                SetValue((char)((UInt64Value)source).GetValue());
                break;
            case ValueKind.Int16:
                SetValue((char)((Int16Value)source).GetValue());
                break;
            case ValueKind.IntPtr:
                SetValue((char)(int)((IntPtrValue)source).GetValue());
                break;
            case ValueKind.UIntPtr:
                SetValue((char)(uint)((UIntPtrValue)source).GetValue());
                break;
            case ValueKind.Node:
                SetValue(Convert.ToChar(((NodeValue)source).GetValue()));
                break;
            case ValueKind.SByte:
                SetValue((char)((SByteBox)source).GetValue());
                break;
            case ValueKind.Byte:
                SetValue((char)((ByteValueBox)source).GetValue());
                break;
            case ValueKind.Char:
                SetValue(((CharVariant)source).GetValue());
                break;
            case ValueKind.Size:
                SetValue(Convert.ToChar(((SizeNode)source).GetValue()));
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }

    public override CopyableBase Clone()
    {
        var clone = new CharVariant();
        clone.SetValue(value);
        clone.SetTag(GetTag());
        return clone;
    }
}
