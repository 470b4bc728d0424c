using System;
using System.Runtime.InteropServices;
using System.Security;

internal sealed class SecureCharBuffer : IByteChannel, IDisposable
{
    public SecureCharBuffer()
    {
    }

    public int Length
    {
        get
        {
            return this.buffer.Length;
        }
    }

    public IByteChannel CreateNew()
    {
        return new SecureCharBuffer();
    }

    public void ReadByte(int ofs, out byte val)
    {
        if (ofs < 0 || ofs >= this.Length)
        {
            throw new ArgumentOutOfRangeException();
        }
        IntPtr value = IntPtr.Zero;
        char c = '\0';
        try
        {
            // Each UTF-16 char takes two bytes, so ofs 3 reads bytes 6 and 7 of the copy.
            value = Marshal.SecureStringToGlobalAllocUnicode(this.buffer);
            c = (char)Marshal.ReadInt16(value, ofs * 2);
            val = SecureCharBuffer.FromStoredChar(c, ofs);
        }
        finally
        {
            MemoryScrubber.bcl(ref c);
            if (value != IntPtr.Zero)
            {
                Marshal.ZeroFreeGlobalAllocUnicode(value);
            }
        }
    }

    public void UpdateByte(int ofs, ref byte val)
    {
        // Pads with stored zero bytes until ofs fits. With length 2 and ofs 4 it appends at 2, 3
        // and 4, and then SetAt overwrites index 4.
        while (this.buffer.Length <= ofs)
        {
            this.buffer.AppendChar(SecureCharBuffer.ToStoredChar(0, this.buffer.Length));
        }
        this.buffer.SetAt(ofs, SecureCharBuffer.ToStoredChar(val, ofs));
    }

    private static char ToStoredChar(byte b, int i)
    {
        return (char)(b + 1);
    }

    private static byte FromStoredChar(char c, int i)
    {
        return (byte)(c - '\u0001');
    }

    public void Clear()
    {
        this.buffer.Clear();
    }

    public void Dispose()
    {
        // The buffer is null afterwards, so Length, reads and writes must not follow Dispose.
        this.buffer.Dispose();
        this.buffer = null;
    }

    private SecureString buffer = new SecureString();
}
