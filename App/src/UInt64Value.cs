using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Holds a ulong and converts to or from the other value holders, keyed by each one's type code
/// from ccp().
/// </summary>
internal sealed class UInt64Value : CopyableBase
{
	private ulong value;

	public ulong GetValue()
	{
		return this.value;
	}

	public void SetValue(ulong value)
	{
		this.value = value;
	}

	[SpecialName]
	public override object __n8a165a22c51ac9f0c3f6dacb()
	{
		return this.GetValue();
	}

	/// <summary>
	/// Negative signed inputs wrap instead of throwing, so -1 becomes 18446744073709551615. Float
	/// and double values are truncated toward zero.
	/// </summary>
	[SpecialName]
	public override void __n8a165a22c51ac9f0c3f6dacb(object value)
	{
		if (value is short)
		{
			this.SetValue((ulong)((short)value));
			return;
		}
		if (value is int)
		{
			this.SetValue((ulong)((int)value));
			return;
		}
		if (value is long)
		{
			this.SetValue((ulong)((long)value));
			return;
		}
		if (value is float)
		{
			this.SetValue((ulong)((float)value));
			return;
		}
		if (value is double)
		{
			this.SetValue((ulong)((double)value));
			return;
		}
		// Anything else goes through Convert, which throws on a negative or out-of-range value
		// rather than wrapping.
		this.SetValue(Convert.ToUInt64(value));
	}

	public override CopyableBase Clone()
	{
		UInt64Value copy = new UInt64Value();
		copy.SetValue(this.value);
		// The copy keeps the same juf() value as the source, not just the number.
		copy.ccp(this.juf());
		return copy;
	}

	public override CopyableBase __n8a165a22c51ac9f0c3f6dacb(CopyableBase other)
	{
		// juf() is copied before the type check, so it is already overwritten when an unsupported
		// code throws.
		this.ccp(other.juf());
		switch (other.ccp())
		{
		case 15:
			this.SetValue((ulong)Convert.ToByte(((zm)other).gin()));
			break;
		case 12:
			this.SetValue((ulong)((ByteValueBox)other).GetValue());
			break;
		case 26:
			this.SetValue((ulong)((ShortVariant)other).GetShort());
			break;
		case 1:
			this.SetValue((ulong)((SizedItem)other).air());
			break;
		case 17:
			this.SetValue((ulong)((SByteBox)other).GetValue());
			break;
		case 16:
			this.SetValue((ulong)((Int16Value)other).gjk());
			break;
		case 3:
			this.SetValue((ulong)((Int64Value)other).bci());
			break;
		case 13:
			this.SetValue((ulong)((CounterNode)other).gyo());
			break;
		case 14:
			this.SetValue(((UInt64Value)other).GetValue());
			break;
		case 19:
			this.SetValue(Convert.ToUInt64(((SizeNode)other).fuo()));
			break;
		case 7:
			this.SetValue(Convert.ToUInt64(((NodeValue)other).fvd()));
			break;
		case 0:
			// Goes through long first, so a pointer with the top bit set wraps to a large ulong.
			this.SetValue((ulong)(long)((IntPtrValue)other).GetValue());
			break;
		case 20:
			this.SetValue((ulong)((hh)other).bug());
			break;
		case 22:
			this.SetValue((ulong)((FloatHolder)other).GetValue());
			break;
		case 8:
			this.SetValue((ulong)((DoubleValue)other).GetValue());
			break;
		case 2:
		case 4:
		case 5:
		case 6:
		case 9:
		case 10:
		case 11:
		case 18:
		case 21:
		case 23:
		case 24:
		case 25:
		// Type codes with no ulong conversion throw ArgumentOutOfRangeException and leave the
		// value unchanged.
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}
