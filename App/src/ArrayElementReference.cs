/*
 * Wraps one element of an array, located by a long index, as a typed binding whose value reads and
 * writes go straight to that array slot. CopyFrom and Clone copy the array reference rather than
 * its contents, so copies address the same element.
 */
using System;

internal sealed class ArrayElementReference : TypedBinding
{
    private Array _array;
    private long _index;

    public Array GetArray()
    {
        return _array;
    }

    public void SetArray(Array array)
    {
        _array = array;
    }

    public long GetIndex()
    {
        return _index;
    }

    public void SetIndex(long index)
    {
        _index = index;
    }

    public override object GetValue()
    {
        return _array.GetValue(_index);
    }

    public override void SetValue(object value)
    {
        _array.SetValue(value, _index);
    }

    public override CopyableBase CopyFrom(CopyableBase source)
    {
        SetMode(source.GetMode());
        // Only a source with the matching kind id is copied; any other kind throws, after the mode
        // has already been taken from the source.
        if (source.GetKindId() == 24)
        {
            ArrayElementReference other = (ArrayElementReference)source;
            SetArray(other.GetArray());
            SetIndex(other.GetIndex());
            TargetType(other.TargetType());
        }
        else
        {
            throw new ArgumentOutOfRangeException();
        }
        return this;
    }

    public override CopyableBase Clone()
    {
        ArrayElementReference copy = new ArrayElementReference();
        copy.SetArray(_array);
        copy.SetIndex(_index);
        copy.TargetType(TargetType());
        copy.SetMode(GetMode());
        return copy;
    }

    public override bool Matches(TypedBinding other)
    {
        ArrayElementReference reference = (ArrayElementReference)other;
        return GetIndex() == reference.GetIndex() && (object)GetArray() == (object)reference.GetArray();
    }
}
