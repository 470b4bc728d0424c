public sealed class NasModule : ComponentBase
{
    private static NasModule _instance;
    private static readonly object _locker = new object();

    public override string FunctionName
    {
        // The module name is stored Base64-encoded and decoded on each read; the engine's pipes
        // and arguments are named by it.
        get { return PipeClientBase2.DecodeBase64("TmFzTW9kdWxl"); }
    }

    public override int Priority
    {
        get { return 50; }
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
