/// <summary>
/// Wraps one int in an immutable struct whose value is fixed at construction.
/// </summary>
[Marker]
internal struct IntHolder
{
    public readonly int Value;

    public IntHolder(int value)
    {
        Value = value;
    }
}
