/// <summary>
/// Lazily created singleton component with priority 900, guarded by a double-checked lock, whose
/// function name is decoded from Base64 text by PipeClientBase2.DecodeBase64 on every read of the
/// property.
/// </summary>
public sealed class ScanStrategyLong : ComponentBase
{
    private static ScanStrategyLong _instance;
    private static readonly object LockObj = new object();

    public override string FunctionName => PipeClientBase2.DecodeBase64("ENCODED_FUNCTION_NAME");

    public override int Priority { get; } = 900;

    public static ScanStrategyLong GetInstance()
    {
        if (_instance == null)
        {
            lock (LockObj)
            {
                if (_instance == null)
                {
                    _instance = new ScanStrategyLong();
                }
            }
        }
        return _instance;
    }
}
