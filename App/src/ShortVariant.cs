/*
 * Holds one 16-bit value plus a tag inherited from CopyableBase, and fills it either from an
 * arbitrary boxed object through BoxedValue or from another CopyableBase through CopyFrom, which
 * switches on the source's kind. Both paths narrow wider numbers to short: plain casts wrap or
 * truncate silently, while the Convert.ToInt16 paths throw when the value is out of range. Clone
 * produces a new instance carrying the same value and tag.
 */
using System;

/// <summary>
/// 保存一个 16 位整数值，可由其他类型的值转换而来
/// </summary>
internal sealed class ShortVariant : CopyableBase
{
    /// <summary>
    /// Starts at 0 until a setter or CopyFrom assigns it.
    /// </summary>
    private short value;

    public short GetShort()
    {
        return value;
    }

    public void SetShort(short newValue)
    {
        value = newValue;
    }

    public override object BoxedValue
    {
        get
        {
            return GetShort();
        }

        set
        {
            // Numeric casts are unchecked and truncate; for example int 70000 becomes 4464 (70000
            // - 65536), and a double 3.9 becomes 3.
            if (value is int intValue)
            {
                SetShort((short)intValue);
                return;
            }

            if (value is long longValue)
            {
                SetShort((short)longValue);
                return;
            }

            // A ushort above 32767 wraps to a negative value; for example 40000 becomes -25536
            // (40000 - 65536).
            if (value is ushort ushortValue)
            {
                SetShort((short)ushortValue);
                return;
            }

            if (value is uint uintValue)
            {
                SetShort((short)uintValue);
                return;
            }

            // Only the low 16 bits are kept; for example ulong 65537 becomes 1.
            if (value is ulong ulongValue)
            {
                SetShort((short)ulongValue);
                return;
            }

            if (value is float floatValue)
            {
                SetShort((short)floatValue);
                return;
            }

            if (value is double doubleValue)
            {
                SetShort((short)doubleValue);
                return;
            }

            // Other types, strings included, go through Convert.ToInt16, which throws on overflow
            // instead of wrapping.
            SetShort(Convert.ToInt16(value));
        }
    }

    /// <summary>
    /// Copies just the value and the tag; since short is a value type, later changes to either
    /// object do not reach the other.
    /// </summary>
    public override CopyableBase Clone()
    {
        var clone = new ShortVariant();
        clone.SetShort(value);
        clone.SetTag(GetTag());
        return clone;
    }

    /// <summary>
    /// The tag is copied before the value is converted, so if a conversion throws, or the kind is
    /// unknown, this object keeps its old value but already carries the source's tag. Returns this
    /// so the call can be chained.
    /// </summary>
    public override CopyableBase CopyFrom(CopyableBase source)
    {
        SetTag(source.GetTag());
        switch (source.GetKind())
        {
            case ValueKind.Convertible:
                // This goes through Convert.ToInt16, so values outside -32768 to 32767 throw.
                SetShort(Convert.ToInt16(((ConvertibleValue)source).GetValue()));
                break;
            case ValueKind.Byte:
                // Every byte and sbyte value fits in a short, so these two branches never lose
                // data.
                SetShort(((ByteValueBox)source).GetValue());
                break;
            case ValueKind.SByte:
                SetShort(((SByteBox)source).GetValue());
                break;
            case ValueKind.Short:
                SetShort(((ShortVariant)source).GetShort());
                break;
            case ValueKind.Sized:
                SetShort((short)((SizedItem)source).GetValue());
                break;
            case ValueKind.Counter:
                SetShort((short)((CounterNode)source).GetValue());
                break;
            case ValueKind.Size:
                // Size and Node values are converted with checks and throw outside -32768 to
                // 32767, while the cast branches wrap instead.
                SetShort(Convert.ToInt16(((SizeNode)source).GetValue()));
                break;
            case ValueKind.Int16:
                SetShort((short)((Int16Value)source).GetValue());
                break;
            case ValueKind.Int64:
                SetShort((short)((Int64Value)source).GetValue());
                break;
            case ValueKind.UInt64:
                SetShort((short)((UInt64Value)source).GetValue());
                break;
            case ValueKind.Double:
                // Fractions are truncated toward zero; a value out of range gives an unspecified
                // result instead of throwing.
                SetShort((short)((DoubleValue)source).GetValue());
                break;
            case ValueKind.Single:
                SetShort((short)((FloatHolder)source).GetValue());
                break;
            case ValueKind.IntPtr:
                SetShort((short)(int)((IntPtrValue)source).GetValue());
                break;
            case ValueKind.Node:
                SetShort(Convert.ToInt16(((NodeValue)source).GetValue()));
                break;
            default:
                // Any kind not listed here is rejected, after the tag has already been
                // overwritten.
                throw new ArgumentOutOfRangeException();
        }

        return this;
    }
}
