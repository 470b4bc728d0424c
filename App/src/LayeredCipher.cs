/*
 * Chains five symmetric ciphers, each keyed from one shared derivation stream, and runs data
 * through them in alternating encrypt and decrypt steps. Subclasses call Transform with encipher
 * true to apply the chain and false to undo it, and use the little-endian integer helpers to pack
 * values into byte arrays.
 */
using System;
using System.Security.Cryptography;

internal abstract class LayeredCipher {
   private const int s_count = 5;

   private readonly SymmetricAlgorithm[] algorithms;

   public LayeredCipher(byte[] pwd, byte[] salt) {
      // All five ciphers draw key then IV from this one stream in loop order, so the keys depend
      // on that order; changing the count or the sequence yields different keys.
      FallbackDeriveBytes pdb = new FallbackDeriveBytes(pwd, salt, 1);
      SymmetricAlgorithm[] algs = new SymmetricAlgorithm[5];

      for (int i = 0; i < s_count; i++) {
         CascadeCipher cipher = new CascadeCipher(new SymmetricAlgorithm[] { new TableBlockCipher() });
         cipher.Key = pdb.GetBytes(cipher.KeySize / 8);
         cipher.IV = pdb.GetBytes(cipher.GetBlockSize() / 8);
         algs[i] = cipher;
      }
      algorithms = algs;
   }

   protected static Int32 AlignToFour(Int32 count) {
      // Rounds up to a multiple of four: 5 gives 8 and 8 stays 8.
      return (count + 3) / 4 * 4;
   }

   public static Int32 AlignWithPadding(Int32 count) {
      // Reserves four extra bytes before rounding: 5 becomes 9, then 12.
      return AlignToFour(count + 4);
   }

   protected static byte[] ToBytes64(long value) {
      byte[] tmp = new byte[8];
      WriteInt64(value, tmp, 0);
      return tmp;
   }

   protected static void WriteInt64(long value, byte[] arr, int offset) {
      arr[offset + 0] = (byte)value;
      arr[offset + 1] = (byte)(value >> 0x08);
      arr[offset + 2] = (byte)(value >> 0x10);
      arr[offset + 3] = (byte)(value >> 0x18);
      arr[offset + 4] = (byte)(value >> 0x20);
      arr[offset + 5] = (byte)(value >> 0x28);
      arr[offset + 6] = (byte)(value >> 0x30);
      arr[offset + 7] = (byte)(value >> 0x38);
   }

   protected static Int32 ReadInt32(byte[] arr, Int32 offset) {
      return (0xFF & arr[offset + 0]) | ((0xFF & arr[offset + 1]) << 8) | ((0xFF & arr[offset + 2]) << 16) | ((0xFF & arr[offset + 3]) << 24);
   }

   protected static void WriteInt32(Int32 value, byte[] arr, int offset) {
      arr[offset + 0] = (byte)value;
      arr[offset + 1] = (byte)(value >> 0x08);
      arr[offset + 2] = (byte)(value >> 0x10);
      arr[offset + 3] = (byte)(value >> 0x18);
   }

   protected byte[] Transform(byte[] data, bool encipher) {
      int i;

      if (encipher) {
         // The forward pass runs ciphers 0 to 4 as encrypt, decrypt, encrypt, decrypt, encrypt,
         // because the flag flips after each step.
         for (i = 0; i < s_count; i++) {
            SymmetricAlgorithm alg = algorithms[i];
            using (ICryptoTransform transform = encipher ? alg.CreateEncryptor() : alg.CreateDecryptor()) {
               data = transform.TransformFinalBlock(data, 0, data.Length);
            }
            encipher = !encipher;
         }
      } else {
         // The reverse pass walks 4 down to 0 starting with decrypt, giving decrypt, encrypt,
         // decrypt, encrypt, decrypt, which undoes the forward pass step by step.
         for (i = s_count - 1; i >= 0; i--) {
            SymmetricAlgorithm alg = algorithms[i];
            using (ICryptoTransform transform = encipher ? alg.CreateEncryptor() : alg.CreateDecryptor()) {
               data = transform.TransformFinalBlock(data, 0, data.Length);
            }
            encipher = !encipher;
         }
      }
      return data;
   }
}
