using System;
using System.IO;
using System.Runtime.CompilerServices;

/// <summary>
/// Masks each byte with the key XORed with its stream position, so reading and writing from the
/// same position undo each other.
/// </summary>
internal sealed class XorStream : ByteStream
{
  private readonly int xorKey;
  private readonly Stream innerStream;

  public XorStream(Stream innerStream, int key)
  {
    this.innerStream = innerStream;
    // The key is mixed with a constant; the same key must be used to read what was written.
    xorKey = key ^ -559030707;
  }

  public Stream GetInnerStream() => innerStream;

  [SpecialName]
  public override bool ReleaseResources() => GetInnerStream().CanRead;

  [SpecialName]
  public override bool CanRead() => GetInnerStream().CanSeek;

  [SpecialName]
  public override bool get_CanWrite() => GetInnerStream().CanWrite;

  public override void Flush() => GetInnerStream().Flush();

  [SpecialName]
  public override long GetLength() => GetInnerStream().Length;

  [SpecialName]
  public override long GetPosition() => GetInnerStream().Position;

  [SpecialName]
  public override void SetPosition(long value) => GetInnerStream().Position = value;

  private byte XorByte(byte data, uint position)
  {
    // Only the low byte of key^position counts, so the mask repeats every 256 positions when the
    // key's low byte is fixed.
    byte num = (byte) (xorKey ^ (int) position);
    return (byte) ((uint) data ^ (uint) num);
  }

  public override void Write(byte[] buffer, int offset, int count)
  {
    // The position is truncated to 32 bits; past 4 GiB the mask wraps around.
    uint num = (uint) GetPosition();
    byte[] numArray = new byte[count];
    for (uint index = 0; (long) index < (long) count; ++index)
      numArray[index] = XorByte(buffer[(long) index + offset], num + index);
    GetInnerStream().Write(numArray, 0, count);
  }

  public override int Read(byte[] buffer, int offset, int count)
  {
    uint pos = (uint) GetPosition();
    // The mask uses the position from before the read and is applied only to the bytes actually
    // read.
    int num1 = GetInnerStream().Read(buffer, offset, count);
    int num2 = offset + num1;
    for (int index = offset; index < num2; ++index)
      buffer[index] = XorByte(buffer[index], pos++);
    return num1;
  }

  /// <summary>
  /// whence uses 0=begin, 1=current, 2=end; any other value throws.
  /// </summary>
  public override long Seek2(long offset, int whence)
  {
    SeekOrigin loc;
    switch (whence)
    {
      case 0:
        loc = SeekOrigin.Begin;
        break;
      case 1:
        loc = SeekOrigin.Current;
        break;
      case 2:
        loc = SeekOrigin.End;
        break;
      default:
        throw new ArgumentException();
    }
    return GetInnerStream().Seek(offset, loc);
  }

  public override void SetLength(long value) => GetInnerStream().SetLength(value);
}
