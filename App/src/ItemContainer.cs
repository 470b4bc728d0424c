/// <summary>
/// Holds a count, a RetryState array, a label, a DataItem array, a flag byte and a timeout, each
/// behind a get/set pair. HasFlagOne, HasFlagTwo and HasFlagFour test bits 1, 2 and 4 of the flag
/// byte. Nothing keeps entryCount in step with either array's length.
/// </summary>
internal sealed class ItemContainer {
	public int GetEntryCount() => entryCount;
	public void SetEntryCount(int value) => entryCount = value;
	public RetryState[] GetEntryArray() => entryArray;
	public void SetEntryArray(RetryState[] value) => entryArray = value;
	public string GetLabel() => label;
	public void SetLabel(string value) => label = value;
	public DataItem[] GetItems() => items;
	public void SetItems(DataItem[] value) => items = value;
	public byte GetFlags() => flags;
	public void SetFlags(byte value) => flags = value;
	public int GetTimeout() => timeout;
	public void SetTimeout(int value) => timeout = value;
	public bool HasFlagTwo() => (GetFlags() & 2) != 0;
	public bool HasFlagOne() => (GetFlags() & 1) != 0;
	public bool HasFlagFour() => (GetFlags() & 4) != 0;

	private int entryCount;
	private RetryState[] entryArray;
	private string label;
	private DataItem[] items;
	private byte flags;
	private int timeout;
}
