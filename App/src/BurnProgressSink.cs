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
    /// The status.
    /// </summary>
    private int status;

    /// <summary>
    /// The update handler.
    /// </summary>
    private ProgressUpdateHandler updateHandler;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="BurnProgressSink"/> class.
    /// </summary>
    /// <param name="updateHandler">
    /// The update handler.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if the supplied parameter is null.
    /// </exception>
    public BurnProgressSink(ProgressUpdateHandler updateHandler)
    {
        // The handler is checked only here; SetUpdateHandler accepts null, and Update would then
        // throw.
        if (null == updateHandler)
        {
            throw new ArgumentNullException("client delegate");
        }

        // Status starts at 0 and changes only through SetStatus.
        this.status = 0;
        this.updateHandler= updateHandler;
    }
    
    /// <summary>
    /// Forwards the update to the handler.
    /// </summary>
    /// <param name="sender">
    /// The disc format instance.
    /// </param>
    /// <param name="progress">
    /// The progress event arguments.
    /// </param>
    public void Update(
        [In, MarshalAs(UnmanagedType.IDispatch)] object sender,
        [In, MarshalAs(UnmanagedType.IDispatch)] object progress)
    {
        // Update passes both event arguments unchanged to the current handler, on whatever thread
        // raises the event.
        this.updateHandler(sender, progress);
    }

    /// <summary>
    /// Gets the status.
    /// </summary>
    /// <returns>The <see cref="int"/>.</returns>
    public int GetStatus()
    {
        return this.status;
    }

    /// <summary>
    /// Sets the status.
    /// </summary>
    /// <param name="status">
    /// The status.
    /// </param>
    public void SetStatus(int status)
    {
        this.status = status;
    }

    /// <summary>
    /// The get update handler.
    /// </summary>
    /// <returns>
    /// The <see cref="ProgressUpdateHandler"/>.
    /// </returns>
    public ProgressUpdateHandler GetUpdateHandler()
    {
        return this.updateHandler;
    }

    /// <summary>
    /// The set update handler.
    /// </summary>
    /// <param name="updateHandler">
    /// The update handler.
    /// </param>
    public void SetUpdateHandler(ProgressUpdateHandler updateHandler)
    {
        this.updateHandler = updateHandler;
    }
}
