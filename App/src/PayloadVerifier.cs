/*
 * Compares a value with an expected byte array by encrypting the value with a lazily built
 * transform, and packs objects into one buffer to decode a block. The transform is built once, on
 * first verification, from s_key and s_exponent under a lock. Empty input is detected by
 * IsEmptyValue and handled according to a caller-chosen mode before any encryption happens.
 */
using System;
using System.Collections;
using System.IO;

internal static class PayloadVerifier
{
    private static LazyTransform s_transform;
    private static bool s_initialized;
    private static readonly BufferSegment s_exponent = BufferSegment.ccz(65537ul);
    private static readonly byte[] s_key = LoadKey();
    private static readonly object s_sync = new object();

    /// <summary>
    /// Double-checked: the first test skips the lock once the transform is built, and the second
    /// stops two threads that both passed the first test from building it twice.
    /// </summary>
    private static void EnsureInitialized()
    {
        if (s_initialized)
            return;

        lock (s_sync)
        {
            if (s_initialized)
                return;

            BufferSegment key = new BufferSegment(1, s_key);
            ServerPair pair = new ServerPair(false, key, s_exponent);
            s_transform = new LazyTransform(true, pair, false);
            s_initialized = true;
        }
    }

    private static byte[] LoadKey()
    {
        return null;
    }

    public static bool VerifyEncrypted(object value, byte[] expected, ulong nonce, int emptyMode)
    {
        if (expected == null)
            return false;

        // Modes: 0 returns false, 1 and 2 throw the named exceptions, and anything else throws
        // ArgumentOutOfRangeException; e.g. new object[] { 1, null } with mode 0 returns false
        // without encrypting.
        if (IsEmptyValue(value))
        {
            switch (emptyMode)
            {
                case 0:
                    return false;
                case 1:
                    throw new ArgumentNullException(RuntimeGuard.dpy(2051031687));
                case 2:
                    throw new NullReferenceException(RuntimeGuard.dpy(2051031687));
                default:
                    throw new ArgumentOutOfRangeException(RuntimeGuard.dpy(2051031691));
            }
        }

        EnsureInitialized();
        byte[] actual = BlockCipherHelper.EncryptValue(value, nonce, s_transform, null);
        return BytesEqual(expected, actual);
    }

    /// <summary>
    /// Arrays of different lengths never match; otherwise the loop stops at the first differing
    /// byte.
    /// </summary>
    private static bool BytesEqual(byte[] left, byte[] right)
    {
        if (left.Length != right.Length)
            return false;

        for (int i = 0; i < left.Length; i++)
        {
            if (left[i] != right[i])
                return false;
        }

        return true;
    }

    public static byte[] PackObjects(object[] values, byte[] block, ulong length)
    {
        if (values == null)
            throw new ArgumentNullException(RuntimeGuard.dpy(2051031648));
        if (block == null)
            throw new ArgumentNullException(RuntimeGuard.dpy(2051031669));

        byte[] packed;
        // Each value's bytes are appended in array order, so the order of values decides the
        // packed layout handed to PayloadReader.
        using (MemoryStream stream = new MemoryStream())
        {
            for (int i = 0; i < values.Length; i++)
            {
                byte[] bytes = BlockCipherHelper.ToByteArray(values[i]);
                stream.Write(bytes, 0, bytes.Length);
            }

            packed = stream.ToArray();
        }

        PayloadReader reader = new PayloadReader(packed, (long)length);
        return reader.DecodeBlock(block);
    }

    internal static bool IsEmptyValue(object value)
    {
        if (value == null)
            return true;

        // Strings are excluded so they are not walked as characters; nested collections are
        // checked at any depth, and an empty collection counts as non-empty.
        if (!(value is string) && value is IEnumerable items)
        {
            foreach (object item in items)
            {
                if (IsEmptyValue(item))
                    return true;
            }
        }

        return false;
    }
}
