/*
 * Decodes Ascii85 text into bytes by reading it in groups of five base-85 digits, each written out
 * as four big-endian bytes. A 'z' at a group boundary becomes four zero bytes, and a final group
 * of two to four digits is padded and yields one to three bytes. Characters outside '!'..'u', a
 * single trailing digit, or a group above 32 bits throw.
 */
using System;
using System.IO;

/// <summary>
/// Ascii85Codec
/// </summary>
internal static class Ascii85Codec
{
    /// <summary>
    /// Place values of the five digits in a group, most significant first. The array is indexed by
    /// state.
    /// </summary>
    private static readonly uint[] DECODE_BIN = { 85 * 85 * 85 * 85, 85 * 85 * 85, 85 * 85, 85, 1 };

    /**
     * Decodes an Ascii85 string.
     */
    public static byte[] Ascii85Decode(string _data)
    {
        if (_data == null)
        {
            throw new Exception();
        }

        MemoryStream dst = new MemoryStream((_data.Length * 4) / 5);

        try
        {
            int state = 0;

            uint eight = 0;
            foreach (char c in _data)
            {
                if (c == 'z' && state == 0)
                {
                    PUTPNELL(dst, eight, 0);
                    continue;
                }

                if ((c < '!') || (c > 'u'))
                {
                    throw new Exception();
                }

                // The checked context makes a group worth more than 32 bits throw
                // OverflowException. For example, a leading 'u' alone is 84 × 85^4 =
                // 4,384,852,500.
                eight = checked(eight + (uint)(DECODE_BIN[state] * (long)(c - 33)));
                ++state;

                if (5 == state)
                {
                    PUTPNELL(dst, eight, 0);
                    state = 0;
                    eight = 0;
                }
            }

            // at "end" of data
            if (state == 1)
            {
                throw new Exception();
            }
            else if (state > 1)
            {
                // Missing digits are filled with 'u' (84) so that truncating keeps the true high
                // bytes. For example, state 3 adds 84·85 + 84, and PUTPNELL then writes two bytes.
                for (int pads = state; pads < 5; pads++)
                {
                    eight = checked(eight + 84u * DECODE_BIN[pads]);
                }
                PUTPNELL(dst, eight, 5 - state);
            }

            return dst.ToArray();
        }
        finally
        {
            dst.Dispose();
        }
    }

    /// <summary>
    /// Writes the word high byte first and stops early, so the last _missing bytes are dropped.
    /// </summary>
    private static void PUTPNELL(Stream _dst, uint _word, int _missing)
    {
        _dst.WriteByte((byte)(_word >> 24));

        if (_missing == 3) 
            return;
        _dst.WriteByte((byte)(_word >> 16));

        if (_missing == 2)
            return;
        _dst.WriteByte((byte)(_word >> 8));

        if (_missing == 1) 
            return;
        _dst.WriteByte((byte)_word);
    }
}
