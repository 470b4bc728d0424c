using System;
using System.Reflection;

internal sealed partial class FieldEntry : UnsupportedValueBase
{
	private object value;

	private FieldInfo fieldInfo;

	private UnsupportedValueBase next;

	public FieldEntry(FieldInfo fieldInfo, object value) : this()
	{
		this.SetFieldInfo(fieldInfo);
		this.SetValue(value);
	}

	public FieldEntry(FieldInfo fieldInfo, object value, UnsupportedValueBase next) : this(fieldInfo, value)
	{
		this.SetNext(next);
	}

	public object GetValue()
	{
		return this.value;
	}

	private void SetValue(object value)
	{
		this.value = value;
	}

	public FieldInfo GetFieldInfo()
	{
		return this.fieldInfo;
	}

	private void SetFieldInfo(FieldInfo fieldInfo)
	{
		this.fieldInfo = fieldInfo;
	}

	public UnsupportedValueBase GetNext()
	{
		return this.next;
	}

	private void SetNext(UnsupportedValueBase next)
	{
		this.next = next;
	}

	/// <summary>
	/// Accepts only another FieldEntry (code 18). The next link is not copied, so this entry keeps
	/// its own chain position.
	/// </summary>
	public override CopyableBase __n8a165a22c51ac9f0c3f6dacb(CopyableBase other)
	{
		this.ccp(other.juf());
		if (other.ccp() == 18)
		{
			FieldEntry entry = (FieldEntry)other;
			this.SetValue(entry.GetValue());
			this.SetFieldInfo(entry.GetFieldInfo());
		}
		else
		{
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}

	/// <summary>
	/// Shallow copy: value, field and next link are shared with the original, so the chain is not
	/// duplicated.
	/// </summary>
	public override CopyableBase Clone()
	{
		FieldEntry copy = new FieldEntry();
		copy.SetValue(this.GetValue());
		copy.SetFieldInfo(this.GetFieldInfo());
		copy.SetNext(this.GetNext());
		copy.ccp(this.juf());
		return copy;
	}
}
