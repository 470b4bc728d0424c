/// <summary>
/// Mutable holder pairing a retry count with an active flag, with no checks on either value.
/// </summary>
internal sealed class RetryState
{
    private int _retryCount;
    private bool _isActive;

    public int RetryCount
    {
        get => _retryCount;
        set => _retryCount = value;
    }

    public bool IsActive
    {
        get => _isActive;
        set => _isActive = value;
    }
}
