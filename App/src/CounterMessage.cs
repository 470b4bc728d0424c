#region Usings

using System;

#endregion

/// <summary>
/// The counter message.
/// </summary>
internal sealed class CounterMessage : UnsupportedValueBase
{
    #region Private Fields

    /// <summary>
    /// The value.
    /// </summary>
    private int value;

    #endregion

    #region Public Methods

    /// <summary>
    /// The get value.
    /// </summary>
    /// <returns>
    /// The <see cref="int"/>.
    /// </returns>
    public int GetValue()
    {
        return this.value;
    }

    /// <summary>
    /// The set value.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    public void SetValue(int value)
    {
        this.value = value;
    }

    /// <summary>
    /// assignment.
    /// </summary>
    /// <param name="right">
    /// The right.
    /// </param>
    /// <returns>
    /// The <see cref="CopyableBase"/>.
    /// </returns>
    public override CopyableBase Assignment(CopyableBase right)
    {
        // The byte array is copied before the type check, so a mismatched right still overwrites
        // this object's bytes before the exception is thrown.
        this.CopyByteArray(right.Code());
        // Only block type 23 is accepted; the value field is copied only after the cast holds.
        if (right.BlockType() == 23)
        {
            this.SetValue(((CounterMessage)right).GetValue());
        }
        else
        {
            throw new ArgumentOutOfRangeException();
        }

        return this;
    }

    /// <summary>
    /// The clone.
    /// </summary>
    /// <returns>
    /// The <see cref="CopyableBase"/>.
    /// </returns>
    public override CopyableBase Clone()
    {
        // The clone receives the value and the bytes of this message.
        var message = new CounterMessage();
        message.SetValue(this.value);
        message.CopyByteArray(this.Code());
        return message;
    }

    #endregion
}
