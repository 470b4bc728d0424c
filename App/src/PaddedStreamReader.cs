/// <summary>
/// Strips padding from blocks produced by a LazyTransform. A block must start with byte 2 and have
/// a zero byte at index 9 or later; the bytes after that zero are the data. Finish is inner Finish
/// minus 10, the most data one block can hold.
/// </summary>
internal sealed class PaddedStreamReader : ICipherTransform, System.IDisposable {
  private LazyTransform inner;
  private byte[] buffer;
  private readonly int inputSize;
  private readonly int outputSize;
  public PaddedStreamReader(LazyTransform inner) {
    if (inner == null) {
      throw new System.ArgumentNullException();
    }

    if (inner.IsManagedMode()) {
      throw new System.NotSupportedException();
    }

    this.inner = inner;
    // This one buffer is reused by every Transform call on the instance.
    buffer = new byte[inner.Finish];
    inputSize = this.GetInnerInputSize();
    outputSize = GetMaxOutputSize();
  }

  private int GetInnerInputSize() {
    return inner.Start;
  }

  private int GetMaxOutputSize() {
    return inner.Finish - 10;
  }

  public int Start {
    get {
      return inputSize;
    }
  }

  public int Finish {
    get {
      return outputSize;
    }
  }

  public int Transform(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, System.Security.Cryptography.RandomNumberGenerator random) {
    return this.Unpad(input, inputOffset, inputCount, output, outputOffset, random);
  }

  private int Unpad(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, System.Security.Cryptography.RandomNumberGenerator random) {
    int blockLength = inner.Finish;
    byte[] block = buffer;
    inner.Transform(input, inputOffset, inputCount, block, 0, random);
    byte marker = block[0];
    bool invalid = !(marker == 2);
    // Scans from index 1 for the first zero. When there is none, -1 becomes 0 after the increment
    // and fails the check.
    int dataStart = FindSeparator(marker, block, 0, blockLength);
    dataStart++;
    // Below 10 means the zero came before index 9. For example, a 128-byte block with its zero at
    // index 9 gives dataStart 10 and copies 118 bytes.
    if (invalid | dataStart < 10) {
      throw new System.InvalidOperationException(RuntimeGuard.dpy(2051031720));
    }

    int written = blockLength - dataStart;
    System.Buffer.BlockCopy(block, dataStart, output, outputOffset, written);
    return written;
  }

  private static int FindSeparator(byte marker, byte[] block, int offset, int length) {
    for (int index = offset + 1; index != offset + length; index++) {
      if (block[index] == 0) {
        return index;
      }
    }

    return -1;
  }

  /// <summary>
  /// Disposes inner once and nulls it; later calls do nothing.
  /// </summary>
  public void Dispose() {
    if (inner != null) {
      inner.Dispose();
      inner = null;
    }
  }
}
