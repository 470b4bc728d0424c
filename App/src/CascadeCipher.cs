internal sealed partial class CascadeCipher : System.Security.Cryptography.SymmetricAlgorithm {
  private readonly System.Security.Cryptography.SymmetricAlgorithm[] algorithms;
  private readonly int ivBlockSize;
  public CascadeCipher(params System.Security.Cryptography.SymmetricAlgorithm[] algorithms) {
    // Copies the caller's array first, so the sort below reorders only this instance's copy.
    algorithms = (System.Security.Cryptography.SymmetricAlgorithm[]) algorithms.Clone();
    // The comparison delegate is built once and cached in a static field for later instances.
    System.Comparison<System.Security.Cryptography.SymmetricAlgorithm> comparison = CascadeCipher.SortComparer.sortComparison;
    if (comparison == null) {
      comparison = new System.Comparison<System.Security.Cryptography.SymmetricAlgorithm>(CascadeCipher.SortComparer.sharedInstance.eya);
      CascadeCipher.SortComparer.sortComparison = comparison;
    }

    System.Array.Sort(algorithms, comparison);
    this.algorithms = algorithms;
    int keySize = 0;
    // Key size is the sum of all member key sizes, so two 256-bit members give 512 bits. Each
    // member is set to ECB with no padding, so it applies raw block operations without chaining or
    // padding of its own.
    foreach (System.Security.Cryptography.SymmetricAlgorithm algorithm in algorithms) {
      keySize += algorithm.KeySize;
      algorithm.Mode = System.Security.Cryptography.CipherMode.ECB;
      algorithm.Padding = System.Security.Cryptography.PaddingMode.None;
    }

    // After sorting, the last algorithm sets the block size and the first sets the IV size in
    // ivBlockSize, so the two can differ.
    BlockSizeValue = algorithms[algorithms.Length - 1].BlockSize;
    LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[]{
          new System.Security.Cryptography.KeySizes(BlockSizeValue, BlockSizeValue, 0)
      };
    KeySizeValue = keySize;
    LegalKeySizesValue = new System.Security.Cryptography.KeySizes[]{
          new System.Security.Cryptography.KeySizes(keySize, keySize, 0)
      };
    ivBlockSize = algorithms[0].BlockSize;
    Mode = System.Security.Cryptography.CipherMode.ECB;
    Padding = System.Security.Cryptography.PaddingMode.None;
  }

  public int GetBlockSize() {
    return ivBlockSize;
  }

  public override byte[] IV {
    get {
      return base.IV;
    }
    set {
      // Stores a copy, so later changes to the caller's array leave the IV unchanged.
      IVValue = (byte[]) value.Clone();
    }
  }

  public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv) {
    return CreateTransform(key, iv, false);
  }

  public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) {
    return CreateTransform(key, iv, true);
  }

  private System.Security.Cryptography.ICryptoTransform CreateTransform(byte[] key, byte[] iv, bool encrypt) {
    // Key bits must equal the summed key size and IV bits the first algorithm's block size. For
    // example, 512 bits and a 128-bit first block need a 64-byte key and a 16-byte IV.
    if (key.Length * 8 != KeySize) {
      throw new System.ArgumentException(RuntimeGuard.dpy(2051038265), RuntimeGuard.dpy(2051038225));
    }
    if (iv.Length * 8 != GetBlockSize()) {
      throw new System.ArgumentException(RuntimeGuard.dpy(2051038234), RuntimeGuard.dpy(2051038707));
    }
    return new CascadeCipher.CascadeTransform(algorithms, key, iv, encrypt);
  }

  /// <summary>
  /// Neither key nor IV can be generated here, so both must come from the caller.
  /// </summary>
  public override void GenerateIV() {
    throw new System.NotSupportedException();
  }

  public override void GenerateKey() {
    throw new System.NotSupportedException();
  }

  [System.Serializable]
  private sealed partial class SortComparer {
    public static System.Comparison<System.Security.Cryptography.SymmetricAlgorithm> sortComparison;
    public static readonly CascadeCipher.SortComparer sharedInstance = new CascadeCipher.SortComparer();
  }

  private sealed partial class CascadeTransform : System.Security.Cryptography.ICryptoTransform, System.IDisposable {
    private readonly byte[] key;
    private readonly byte[] iv;
    private readonly System.Security.Cryptography.SymmetricAlgorithm[] algorithms;
    private System.Security.Cryptography.ICryptoTransform[] transforms;
    private readonly bool encrypting;
    private readonly int blockSize;
    /// <summary>
    /// Keeps the key, IV and algorithm arrays as passed, without copying them.
    /// </summary>
    public CascadeTransform(System.Security.Cryptography.SymmetricAlgorithm[] algorithms, byte[] key, byte[] iv, bool encrypting) {
      this.key = key;
      this.iv = iv;
      this.algorithms = algorithms;
      this.encrypting = encrypting;
      // Block size in bytes comes from the last algorithm, so 128 bits gives 16.
      blockSize = algorithms[algorithms.Length - 1].BlockSize / 8;
    }

    public int InputBlockSize {
      get {
        return blockSize;
      }
    }

    public int OutputBlockSize {
      get {
        return blockSize;
      }
    }

    public bool CanTransformMultipleBlocks {
      get {
        return true;
      }
    }

    public bool CanReuseTransform {
      get {
        return true;
      }
    }

    /// <summary>
    /// Disposes each created member transform and clears the array; a second call finds it null and
    /// does nothing.
    /// </summary>
    public void Dispose() {
      if (transforms != null) {
        foreach (System.Security.Cryptography.ICryptoTransform transform in transforms) {
          if (transform != null) {
            transform.Dispose();
          }
        }

        transforms = null;
      }
    }

    /// <summary>
    /// Output has exactly the input's length, so no padding is added or removed here.
    /// </summary>
    public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
      byte[] output = new byte[inputCount];
      TransformBlock(inputBuffer, inputOffset, inputCount, output, 0);
      return output;
    }

    public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
      // Input is copied to the output buffer first, and the encrypt or decrypt step then works in
      // place on that region, so the returned count always equals inputCount.
      System.Buffer.BlockCopy(inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount);
      this.eyh();
      if (encrypting) {
        this.eyh(outputBuffer, outputOffset, inputCount);
      } else {
        eyi(outputBuffer, outputOffset, inputCount);
      }

      return inputCount;
    }
  }
}
