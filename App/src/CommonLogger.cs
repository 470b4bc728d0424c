using NLog;

/// <summary>Logger handed to the device-discovery code; writes through NLog like ProcessHelper.</summary>
public sealed class CommonLogger
{
    private static readonly CommonLogger instance = new CommonLogger();

    private readonly Logger logger = LogManager.GetCurrentClassLogger();

    public static CommonLogger Instance()
    {
        return instance;
    }

    public void WriteWarn(string message)
    {
        logger.Warn(message);
    }
}
