/*
 * Keeps bytes in a growable list. Each byte passes through EncodeByte when written and DecodeByte
 * when read, with its index as the second argument.
 */
using System;
using System.Collections.Generic;

internal sealed partial class ByteBuffer : IByteChannel, IDisposable
{
	private List<byte> bytes = new List<byte>();

	public int Count => bytes.Count;

	public void Clear()
	{
		bytes.Clear();
	}

	public IByteChannel Create()
	{
		return new ByteBuffer();
	}

	public void Dispose()
	{
		Clear();
		bytes = null;
	}

	public void ReadByte(int index, out byte value)
	{
		value = DecodeByte(bytes[index], index);
	}

	public void UpdateByte(int index, ref byte value)
	{
		// Writing past the end pads each missing index with an encoded zero. For example, with
		// Count 2 and index 4, encoded zeros go at 2 and 3, then the value goes at 4.
		for (int i = bytes.Count; ; i++)
		{
			if (i > index)
			{
				bytes[index] = EncodeByte(value, index);
				return;
			}
			else if (i == index)
			{
				bytes.Add(EncodeByte(value, i));
				return;
			}
			else
			{
				bytes.Add(EncodeByte(0, i));
			}
		}
	}
}
