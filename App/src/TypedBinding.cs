/*
 * Abstract base for bindings that get and set a value, compare themselves with another binding,
 * and record a target type.
 */
using System;

internal abstract class TypedBinding : UnsupportedValueBase
{
    private Type _targetType;

    public abstract object GetValue();

    public abstract void SetValue(object value);

    public abstract bool Matches(TypedBinding other);

    public Type TargetType
    {
        get => _targetType;
        set => _targetType = value;
    }
}
