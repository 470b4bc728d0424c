/// <summary>
/// Holds a width and height through getter/setter method pairs; as a ByteSource, NextByte always
/// returns 3.
/// </summary>
internal sealed class ImageSize : ByteSource
{
	private int width;

	private int height;

	public int Width()
	{
		return width;
	}

	public void Width(int value)
	{
		width = value;
	}

	public int Height()
	{
		return height;
	}

	public void Height(int value)
	{
		height = value;
	}

	public override byte NextByte()
	{
		return 3;
	}
}
