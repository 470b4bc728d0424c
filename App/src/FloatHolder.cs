/*
 * Holds a float value in the CopyableBase family. The value can be read and written as a boxed
 * object, and Clone copies it together with its juf() value. It can also take its value from other
 * numeric holders, chosen by their type code.
 */
using System;

internal sealed class FloatHolder : CopyableBase
{
    private float value;

    public float GetValue()
    {
        return value;
    }

    public void SetValue(float value)
    {
        this.value = value;
    }

    public override object __n8a165a22c51ac9f0c3f6dacb()
    {
        return GetValue();
    }

    public override void __n8a165a22c51ac9f0c3f6dacb(object value)
    {
        // Convert.ToSingle accepts any IConvertible number or numeric string; other input throws.
        SetValue(Convert.ToSingle(value));
    }

    public override CopyableBase Clone()
    {
        FloatHolder copy = new FloatHolder();
        copy.SetValue(value);
        copy.ccp(juf());
        return copy;
    }

    public override CopyableBase __n8a165a22c51ac9f0c3f6dacb(CopyableBase source)
    {
        // The source's juf() value is copied before the switch, so it is already applied when an
        // unknown code throws.
        ccp(source.juf());
        // Each code casts the source to its concrete type and narrows the value to float, so large
        // integers round, e.g. 16777217 becomes 16777216.
        switch (source.ccp())
        {
            case 1:
                SetValue((float)((SizedItem)source).air());
                break;
            case 3:
                SetValue((float)((Int64Value)source).bci());
                break;
            case 7:
                SetValue((float)((NodeValue)source).fvd());
                break;
            case 8:
                SetValue((float)((DoubleValue)source).GetValue());
                break;
            case 12:
                SetValue((float)((ByteValueBox)source).GetValue());
                break;
            case 13:
                SetValue((float)((CounterNode)source).gyo());
                break;
            case 14:
                SetValue((float)((UInt64Value)source).GetValue());
                break;
            case 16:
                SetValue((float)((Int16Value)source).gjk());
                break;
            case 17:
                SetValue((float)((SByteBox)source).GetValue());
                break;
            case 19:
                SetValue(Convert.ToSingle(((SizeNode)source).fuo()));
                break;
            case 22:
                SetValue(((FloatHolder)source).GetValue());
                break;
            case 26:
                SetValue((float)((ShortVariant)source).GetShort());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return this;
    }
}
