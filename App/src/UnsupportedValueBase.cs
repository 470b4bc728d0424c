/*
 * Makes Value unusable: reading or setting it throws InvalidOperationException.
 */
using System;

internal abstract class UnsupportedValueBase : CopyableBase
{
    public override object Value
    {
        get { throw new InvalidOperationException(); }
        set { throw new InvalidOperationException(); }
    }
}
