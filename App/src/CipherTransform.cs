#region Usings

using System.Security.Cryptography;

#endregion

/// <summary>
/// The segment transform.
/// </summary>
internal sealed class CipherTransform : ICipherTransform
{
    #region Fields

    /// <summary>
    /// The range.
    /// </summary>
    private BitRange range;

    /// <summary>
    /// The start index.
    /// </summary>
    private readonly int startIndex;

    /// <summary>
    /// The end index.
    /// </summary>
    private readonly int endIndex;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CipherTransform"/> class.
    /// </summary>
    /// <param name="enabled">
    /// The enabled flag.
    /// </param>
    /// <param name="pair">
    /// The segment pair.
    /// </param>
    public CipherTransform(bool enabled, ServerPair pair)
    {
        // range must be initialized before the indices are read; they are copied once, so later
        // changes in range do not show in Start or Finish.
        this.range = new BitRange();
        this.range.Initialize(enabled, pair);
        this.startIndex = this.range.GetStartIndex();
        this.endIndex = this.range.GetEndIndex();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The start index.
    /// </summary>
    /// <returns>
    /// The <see cref="int"/>.
    /// </returns>
    public int Start()
    {
        return this.startIndex;
    }

    /// <summary>
    /// The end index.
    /// </summary>
    /// <returns>
    /// The <see cref="int"/>.
    /// </returns>
    public int Finish()
    {
        return this.endIndex;
    }

    /// <summary>
    /// The transform.
    /// </summary>
    /// <param name="input">
    /// The input.
    /// </param>
    /// <param name="inputOffset">
    /// The input offset.
    /// </param>
    /// <param name="inputCount">
    /// The input count.
    /// </param>
    /// <param name="output">
    /// The output.
    /// </param>
    /// <param name="outputOffset">
    /// The output offset.
    /// </param>
    /// <param name="random">
    /// The random number generator.
    /// </param>
    /// <returns>
    /// The <see cref="int"/>.
    /// </returns>
    public int Transform(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, RandomNumberGenerator random)
    {
        // random is not used; the output comes only from range over the input window [inputOffset,
        // inputOffset + inputCount).
        BufferSegment segment = this.range.CreateSegment(input, inputOffset, inputCount);
        BufferSegment combined = this.range.Combine(segment);
        // Returns the value ClearAndFill gives for writing the combined segment at outputOffset.
        return this.range.ClearAndFill(combined, output, outputOffset);
    }

    #endregion
}
