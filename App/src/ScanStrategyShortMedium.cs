/// <summary>
/// Two lazily created singleton components that differ only in the localized function name they
/// report and their priority, 180 for ScanStrategyShort and 70 for ScanStrategyMedium. Each
/// GetInstance checks the instance, then checks again under a per-class lock, so concurrent first
/// calls create one object.
/// </summary>
public sealed class ScanStrategyShort : ComponentBase
{
    private static ScanStrategyShort _instance;
    private static readonly object LockObj = new object();

    public override string FunctionName { get; } = SytaRel.Common.Language.Language.SytaRel_VMLocator_NTFS;

    public override int Priority { get; } = 180;

    public static ScanStrategyShort GetInstance()
    {
        if (_instance == null)
        {
            lock (LockObj)
            {
                // The second check catches a thread that created the instance while this one
                // waited for the lock.
                if (_instance == null)
                {
                    _instance = new ScanStrategyShort();
                }
            }
        }
        return _instance;
    }
}

public sealed class ScanStrategyMedium : ComponentBase
{
    private static ScanStrategyMedium _instance;
    private static readonly object LockObj = new object();

    public override string FunctionName { get; } = SytaRel.Common.Language.Language.SytaRel_VMLocator_CloudDisk;

    public override int Priority { get; } = 70;

    public static ScanStrategyMedium GetInstance()
    {
        if (_instance == null)
        {
            lock (LockObj)
            {
                if (_instance == null)
                {
                    _instance = new ScanStrategyMedium();
                }
            }
        }
        return _instance;
    }
}
