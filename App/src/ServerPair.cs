#region Usings

using System;

#endregion

/// <summary>
/// The pair of buffer segments.
/// </summary>
internal sealed class ServerPair
{
    #region Fields

    /// <summary>
    /// The enabled flag.
    /// </summary>
    private readonly bool enabled;

    /// <summary>
    /// The primary segment.
    /// </summary>
    private readonly BufferSegment primary;

    /// <summary>
    /// The secondary segment.
    /// </summary>
    private readonly BufferSegment secondary;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ServerPair"/> class.
    /// </summary>
    /// <param name="enabled">
    /// The enabled flag.
    /// </param>
    /// <param name="getRequest">
    /// The primary segment.
    /// </param>
    /// <param name="postRequest">
    /// The secondary segment.
    /// </param>
    public ServerPair(bool enabled, BufferSegment getRequest, BufferSegment postRequest)
    {
        // The null check passes a composed message as the parameter-name argument, so it appears
        // as ParamName.
        if (getRequest == null)
        {
            throw new ArgumentNullException($"{nameof(getRequest)}cannot be null");
        }

        if (postRequest == null)
        {
            throw new ArgumentNullException($"{nameof(postRequest)}cannot be null");
        }

        // Both segments are required and fixed after construction; only enabled can mark the pair
        // as unused.
        this.enabled = enabled;
        this.primary = getRequest;
        this.secondary = postRequest;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The enabled flag.
    /// </summary>
    /// <returns>
    /// The <see cref="bool"/>.
    /// </returns>
    public bool IsEnabled()
    {
        return this.enabled;
    }

    /// <summary>
    /// The primary segment.
    /// </summary>
    /// <returns>
    /// The <see cref="BufferSegment"/>.
    /// </returns>
    public BufferSegment GetPrimary()
    {
        return this.primary;
    }

    /// <summary>
    /// The secondary segment.
    /// </summary>
    /// <returns>
    /// The <see cref="BufferSegment"/>.
    /// </returns>
    public BufferSegment GetSecondary()
    {
        return this.secondary;
    }

    #endregion
}
