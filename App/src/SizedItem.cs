internal sealed partial class SizedItem : CopyableBase
{
	private int _size;

	/// <summary>
	/// Chains to the parameterless constructor first, then stores the size.
	/// </summary>
	public SizedItem(int size)
		: this()
	{
		// Set after the chained constructor, so this value wins.
		_size = size;
	}
}
