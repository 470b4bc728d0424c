#region Usings

using System;
using System.Runtime.InteropServices;
using System.Security;
using ValbeRia.Helper;

#endregion

/// <summary>
/// Receives the update events of a disc format data instance.
/// </summary>
[SuppressUnmanagedCodeSecurity]
[TypeLibType(TypeLibTypeFlags.FHidden)]
[ClassInterface(ClassInterfaceType.None)]
public sealed class BurnProgressSink : DDiscFormat2DataEvents
{
    #region Fields
    /// <summary>
    /// The type.
    /// </summary>
    private int type;

    /// <summary>
    /// The update handler.
    /// </summary>
    private ProgressUpdateHandler delg1;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="BurnProgressSink"/> class.
    /// </summary>
    /// <param name="delg1">
    /// The update handler.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if the supplied parameter is null.
    /// </exception>
    public BurnProgressSink(ProgressUpdateHandler delg1)
    {
        // The handler is checked only here; SetUpdateHandler accepts null, and Update would then
        // throw.
        if (null == delg1)
        {
            throw new ArgumentNullException("client delegate");
        }

        // Status starts at 0 and changes only through SetStatus.
        this.type = 0;
        this.delg1= delg1;
    }
    
    /// <summary>
    /// Forwards the update to the handler.
    /// </summary>
    /// <param name="obj1">
    /// The obj 1.
    /// </param>
    /// <param name="obj2">
    /// The obj 2.
    /// </param>
    public void Update(
        [In, MarshalAs(UnmanagedType.IDispatch)] object obj1,
        [In, MarshalAs(UnmanagedType.IDispatch)] object obj2)
    {
        // Update passes both event arguments unchanged to the current handler, on whatever thread
        // raises the event.
        this.delg1(obj1, obj2);
    }

    /// <summary>
    /// Gets the status.
    /// </summary>
    /// <returns>The <see cref="int"/>.</returns>
    public int GetStatus()
    {
        return this.type;
    }

    /// <summary>
    /// Sets the status.
    /// </summary>
    /// <param name="type">
    /// The type.
    /// </param>
    public void SetStatus(int type)
    {
        this.type = type;
    }

    /// <summary>
    /// The get update handler.
    /// </summary>
    /// <returns>
    /// The <see cref="ProgressUpdateHandler"/>.
    /// </returns>
    public ProgressUpdateHandler GetUpdateHandler()
    {
        return this.delg1;
    }

    /// <summary>
    /// The set update handler.
    /// </summary>
    /// <param name="delg1">
    /// The update handler.
    /// </param>
    public void SetUpdateHandler(ProgressUpdateHandler delg1)
    {
        this.delg1 = delg1;
    }
}
