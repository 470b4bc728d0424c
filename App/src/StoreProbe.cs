/*
 * Picks a byte channel for callers. It returns a SecureCharBuffer when a probe can write bytes to
 * it, read them back and clear it. Otherwise, including when the probe throws, it falls back to a
 * ByteBuffer.
 */
using System;
using System.Threading;

internal static class StoreProbe
{
	public static IByteChannel GetStore()
	{
		return StoreProbe.CreateSecureStore() ?? new ByteBuffer();
	}

	private static IByteChannel CreateSecureStore()
	{
		IByteChannel result;
		try
		{
			SecureCharBuffer buffer = new SecureCharBuffer();
			if (StoreProbe.Verify(buffer))
			{
				result = buffer;
			}
			else
			{
				buffer.Dispose();
				result = null;
			}
		}
		catch (Exception ex) when (!StoreProbe.IsThreadTermination(ex))
		{
			// Thread abort and interrupt are filtered out and propagate, while any other failure
			// selects the fallback.
			result = null;
		}
		return result;
	}

	private static bool IsThreadTermination(Exception ex)
	{
		return ex is ThreadAbortException || ex is ThreadInterruptedException;
	}

	private static bool Verify(IByteChannel channel)
	{
		byte[] array = new byte[]
		{
			0,
			130,
			byte.MaxValue
		};
		for (int i = 0; i < array.Length; i++)
		{
			byte b = array[i];
			channel.UpdateByte(i, ref b);
		}
		if (channel.Count() != array.Length)
		{
			return false;
		}
		for (int j = 0; j < array.Length; j++)
		{
			byte b;
			channel.ReadByte(j, out b);
			if (b != array[j])
			{
				return false;
			}
		}
		channel.Clear();
		// A channel passes only if the clear leaves it with no bytes.
		return channel.Count() == 0;
	}
}
