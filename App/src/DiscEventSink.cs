/*
 * Subscribes progress handlers to events of a COM object through one connection point on it. The
 * constructor finds the connection point for the DDiscFormat2DataEvents interface. AddDataHandler
 * wraps each handler in a BurnProgressSink, advises it and keeps the wrapper in a hashtable, and
 * the cookie that Advise returns is stored in the wrapper. RemoveDataHandler and Dispose unadvise
 * with those cookies, and Dispose then releases the connection point. Every method works under one
 * per-instance lock.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ValbeRia.Helper;

[System.Security.SuppressUnmanagedCodeSecurity]
[ClassInterface(ClassInterfaceType.None)]
internal sealed class DiscEventSink : IDataEvents, IDisposable
{
    public DiscEventSink(object ppidispDiscFormat2Data)
    {
        lock (_lockerSyncMain)
        {
            // Each instance looks up its own connection point on the object passed to it.
            if (_connectionPoint == null)
            {
                _cookieHashtable = new Hashtable();

                Guid interfaceId = typeof(DDiscFormat2DataEvents).GUID;
                (ppidispDiscFormat2Data as IConnectionPointContainer).FindConnectionPoint(ref interfaceId, out _connectionPoint);
            }

        }
    }
    /// <summary>
    /// add event listener
    /// </summary>
    /// <param name="eventsProcessor"></param>
    public void AddDataHandler(ProgressUpdateHandler eventsProcessor)
    {
        lock (_lockerSyncMain)
        {
            BurnProgressSink wrapper = new BurnProgressSink(eventsProcessor);


            int cookie = 0;
            // Advise hands back the cookie that Unadvise needs later; it is kept in the wrapper
            // through SetStatus and read back with GetStatus.
            _connectionPoint.Advise(wrapper, out cookie);
            wrapper.SetStatus(cookie);
            // Hashtable.Add throws ArgumentException when the key is already present, so a handler
            // can be registered only once at a time.
            _cookieHashtable.Add(wrapper.GetUpdateHandler(), wrapper);
        }
    }

    /// <summary>
    /// remove event listener
    /// </summary>
    /// <param name="eventsProcessor"></param>
    public void RemoveDataHandler(ProgressUpdateHandler eventsProcessor)
    {
        lock (_lockerSyncMain)
        {
            // A handler that was never added, or was already removed, finds nothing here and the
            // call does nothing.
            BurnProgressSink iID = _cookieHashtable[eventsProcessor] as BurnProgressSink;
            if (iID != null)
            {
                _connectionPoint.Unadvise(iID.GetStatus());
                _cookieHashtable.Remove(iID.GetUpdateHandler());
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        try
        {
            lock (_lockerSyncMain)
            {
                // Every registered wrapper is unadvised before the connection point is released,
                // since unadvising goes through it.
                IDictionaryEnumerator iDE = _cookieHashtable.GetEnumerator();
                BurnProgressSink orderEvent = null;
                while (iDE.MoveNext())
                {
                    orderEvent = (BurnProgressSink)iDE.Value;
                    _connectionPoint.Unadvise(orderEvent.GetStatus());
                }
                _cookieHashtable.Clear();
                // Releases this instance's own connection point.
                Marshal.ReleaseComObject(_connectionPoint);
            }
        }
        catch (System.Threading.SynchronizationLockException)
        {
            return;
        }
    }

    private readonly object _lockerSyncMain = new object();
    private IConnectionPoint _connectionPoint = null;
    private Hashtable _cookieHashtable;
}
