using System;

internal sealed class PayloadReader : LayeredCipher
{
	/// <summary>
	/// Frame layout: a 4-byte encoded length, then the payload, padded as a whole by
	/// AlignWithPadding. The header is decoded twice, once alone to learn the size and once as part
	/// of the full block.
	/// </summary>
	public byte[] ReadFrame(ByteStream stream, StateBase state)
	{
		byte[] header = new byte[4];
		PayloadReader.ReadFully(stream, header, 0, new int?(header.Length));
		int length = LayeredCipher.ReadInt32(this.Transform(header, false), 0);
		int paddedLength = LayeredCipher.AlignWithPadding(length);
		// The 4 header bytes are already read, so only the rest of the padded block comes from the
		// stream. If padding gives 16, 12 more bytes are read.
		int remaining = paddedLength - 4;
		byte[] block = new byte[paddedLength];
		PayloadReader.ReadFully(stream, block, 4, new int?(remaining));
		Buffer.BlockCopy(header, 0, block, 0, 4);
		byte[] decoded = this.Transform(block, false);
		byte[] result = new byte[length];
		// Skips the decoded length prefix and drops padding. Only the first length payload bytes
		// are returned.
		Buffer.BlockCopy(decoded, 4, result, 0, length);
		return result;
	}

	public byte[] DecodeBlock(byte[] data)
	{
		byte[] decoded = this.Transform(data, false);
		int length = LayeredCipher.ReadInt32(decoded, 0);
		byte[] result = new byte[length];
		Buffer.BlockCopy(decoded, 4, result, 0, length);
		return result;
	}

	/// <summary>
	/// Reads until the stream returns 0. Ending early leaves the rest of the buffer zeroed and
	/// raises no error.
	/// </summary>
	private static void ReadFully(ByteStream stream, byte[] buffer, int offset, int? count)
	{
		int remaining = count ?? (buffer.Length - offset);
		int read;
		while ((read = stream.__nf5c913048ca76cf314b69f8c(buffer, offset, remaining)) > 0)
		{
			offset += read;
			remaining -= read;
		}
	}
}
