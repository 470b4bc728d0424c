public sealed class NasModule : ComponentBase
{
    private static NasModule _instance;
    private static readonly object _locker = new object();

    // The module name is stored Base64-encoded and decoded on each read; the host names its pipes
    // and arguments by it.
    public override string ComponentName()
    {
        return PipeClientBase2.DecodeBase64("TmFzTW9kdWxl");
    }

    public override int Priority()
    {
        return 50;
    }

    /// <summary>
    /// Double-checked locking: the lock is taken only while no instance exists, and the second
    /// check stops two threads from both creating one.
    /// </summary>
    public static NasModule GetInstance()
    {
        if (_instance == null)
        {
            lock (_locker)
            {
                if (_instance == null)
                    _instance = new NasModule();
            }
        }
        return _instance;
    }
}
