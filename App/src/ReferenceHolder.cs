/*
 * Holds a CopyableBase reference; both copying from another holder and Clone share the same object
 * rather than duplicating it.
 */
using System;

internal sealed class ReferenceHolder : UnsupportedValueBase
{
    private CopyableBase reference;

    public CopyableBase GetReference()
    {
        return reference;
    }

    public void SetReference(CopyableBase value)
    {
        reference = value;
    }

    public override CopyableBase __n8a165a22c51ac9f0c3f6dacb(CopyableBase source)
    {
        ccp(source.juf());
        // Only type code 2 is accepted; any other code throws, after the juf() value has already
        // been copied.
        if (source.ccp() == 2)
        {
            SetReference(((ReferenceHolder)source).GetReference());
        }
        else
        {
            throw new ArgumentOutOfRangeException();
        }
        return this;
    }

    public override CopyableBase Clone()
    {
        ReferenceHolder copy = new ReferenceHolder();
        copy.SetReference(GetReference());
        copy.ccp(juf());
        return copy;
    }
}
