/*
 * Implements a 32-bit block cipher with an 80-bit key behind SymmetricAlgorithm. CreateEncryptor
 * and CreateDecryptor return a TableCipherTransform that holds the key array and the direction and
 * passes each 4-byte block to ProcessBlock, which runs 24 keyed steps built from RoundFunction and
 * the 256-entry SubstitutionTable. The transform ignores the Mode setting and the IV, so each
 * block is processed on its own, and key and IV generation throw. Callers must supply a key of at
 * least 10 bytes, because indexes 0 to 9 are read.
 */
using System;
using System.Security.Cryptography;

internal sealed class TableBlockCipher : SymmetricAlgorithm
{
	private static byte[] SubstitutionTable = new byte[256]
	{
		99, 124, 119, 123, 242, 107, 111, 197, 48, 1,
		103, 43, 254, 215, 171, 118, 202, 130, 201, 125,
		250, 89, 71, 240, 173, 212, 162, 175, 156, 164,
		114, 192, 183, 253, 147, 38, 54, 63, 247, 204,
		52, 165, 229, 241, 113, 216, 49, 21, 4, 199,
		35, 195, 24, 150, 5, 154, 7, 18, 128, 226,
		235, 39, 178, 117, 9, 131, 44, 26, 27, 110,
		90, 160, 82, 59, 214, 179, 41, 227, 47, 132,
		83, 209, 0, 237, 32, 252, 177, 91, 106, 203,
		190, 57, 74, 76, 88, 207, 208, 239, 170, 251,
		67, 77, 51, 133, 69, 249, 2, 127, 80, 60,
		159, 168, 81, 163, 64, 143, 146, 157, 56, 245,
		188, 182, 218, 33, 16, 255, 243, 210, 205, 12,
		19, 236, 95, 151, 68, 23, 196, 167, 126, 61,
		100, 93, 25, 115, 96, 129, 79, 220, 34, 42,
		144, 136, 70, 238, 184, 20, 222, 94, 11, 219,
		224, 50, 58, 10, 73, 6, 36, 92, 194, 211,
		172, 98, 145, 149, 228, 121, 231, 200, 55, 109,
		141, 213, 78, 169, 108, 86, 244, 234, 101, 122,
		174, 8, 186, 120, 37, 46, 28, 166, 180, 198,
		232, 221, 116, 31, 75, 189, 139, 138, 112, 62,
		181, 102, 72, 3, 246, 14, 97, 53, 87, 185,
		134, 193, 29, 158, 225, 248, 152, 17, 105, 217,
		142, 148, 155, 30, 135, 233, 206, 85, 40, 223,
		140, 161, 137, 13, 191, 230, 66, 104, 65, 153,
		45, 15, 176, 84, 187, 22
	};

	public TableBlockCipher()
	{
		KeySizes[] array = new KeySizes[1] { new KeySizes(32, 32, 0) };
		base.LegalBlockSizesValue = array;
		KeySizes[] array2 = new KeySizes[1] { new KeySizes(80, 80, 0) };
		base.LegalKeySizesValue = array2;
		base.BlockSizeValue = 32;
		base.KeySizeValue = 80;
		base.ModeValue = CipherMode.ECB;
		base.PaddingValue = PaddingMode.None;
	}

	public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
	{
		return new TableCipherTransform(rgbKey, encrypt: false);
	}

	public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
	{
		return new TableCipherTransform(rgbKey, encrypt: true);
	}

	public override void GenerateIV()
	{
		throw new NotSupportedException();
	}

	public override void GenerateKey()
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Passes a 16-bit value through four table lookups keyed by bytes 4i to 4i+3 taken modulo 10,
	/// so the key bytes repeat: i=0 uses bytes 0 to 3, i=2 uses 8, 9, 0 and 1, and i=3 uses 2 to 5.
	/// </summary>
	private static ushort RoundFunction(byte[] K, int i, ushort t)
	{
		byte b = (byte)(t >> 8);
		byte b2 = (byte)t;
		byte b3 = (byte)(SubstitutionTable[b2 ^ K[4 * i % 10]] ^ b);
		byte b4 = (byte)(SubstitutionTable[b3 ^ K[(4 * i + 1) % 10]] ^ b2);
		byte b5 = (byte)(SubstitutionTable[b4 ^ K[(4 * i + 2) % 10]] ^ b3);
		byte b6 = (byte)(SubstitutionTable[b5 ^ K[(4 * i + 3) % 10]] ^ b4);
		return (ushort)((b5 << 8) + b6);
	}

	private static void ProcessBlock(byte[] K, byte[] input, int inputOffset, byte[] output, int outputOffset, bool encrypt)
	{
		int num;
		int num2;
		if (encrypt)
		{
			num = 1;
			num2 = 0;
		}
		else
		{
			num = -1;
			num2 = 23;
		}
		// Big-endian halves: bytes 0 and 1 form the left word, bytes 2 and 3 the right word.
		ushort num3 = (ushort)((input[inputOffset] << 8) + input[inputOffset + 1]);
		ushort num4 = (ushort)((input[inputOffset + 2] << 8) + input[inputOffset + 3]);
		// Each pass applies two steps and XORs the step counter into each result. Twelve passes
		// use counters 0 to 23, counting up for encryption and down from 23 for decryption, which
		// replays the steps in reverse and restores the input.
		for (int i = 0; i < 12; i++)
		{
			num4 = (ushort)(num4 ^ (ushort)(RoundFunction(K, num2, num3) ^ num2));
			num2 += num;
			num3 = (ushort)(num3 ^ (ushort)(RoundFunction(K, num2, num4) ^ num2));
			num2 += num;
		}
		// The halves are written back swapped, so decryption reads them in the order it needs to
		// undo the last step first.
		output[outputOffset] = (byte)(num4 >> 8);
		output[outputOffset + 1] = (byte)num4;
		output[outputOffset + 2] = (byte)(num3 >> 8);
		output[outputOffset + 3] = (byte)num3;
	}

	private sealed class TableCipherTransform : ICryptoTransform, IDisposable
	{
		private byte[] key;

		private bool encrypt;

		public TableCipherTransform(byte[] key, bool encrypt)
		{
			this.key = key;
			this.encrypt = encrypt;
		}

		public int InputBlockSize => 4;

		public int OutputBlockSize => 4;

		public bool CanTransformMultipleBlocks => true;

		/// <summary>
		/// The transform keeps no state between blocks, so reuse across messages is allowed.
		/// </summary>
		public bool CanReuseTransform => true;

		public void Dispose()
		{
		}

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// Only whole 4-byte blocks are accepted; with no padding a partial tail throws, in
			// TransformFinalBlock too.
			if (inputCount % 4 != 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			for (int offset = 0; offset < inputCount; offset += 4)
			{
				ProcessBlock(key, inputBuffer, inputOffset + offset, outputBuffer, outputOffset + offset, encrypt);
			}
			return inputCount;
		}

		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			// A zero count returns an empty array.
			byte[] output = new byte[inputCount];
			TransformBlock(inputBuffer, inputOffset, inputCount, output, 0);
			return output;
		}
	}
}
