/*
 * Acts as a COM sink for disc-erase progress and passes each Update call straight to the delegate
 * given at construction. The percent value is only stored and read through its accessors, and
 * Update never changes it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using ValbeRia.Helper;

#nullable enable
[SuppressUnmanagedCodeSecurity, TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
public sealed class EraseEventSink : DDiscFormat2EraseEvents {
	#region private members

	private int percent;
	private EraseUpdateHandler updateHandler;

	#endregion

	#region constructor

	/// <summary>
	/// 构造函数。
	/// </summary>
	public EraseEventSink(EraseUpdateHandler callback) {
		// Rejecting null here lets Update invoke the handler without a check, as long as
		// SetCallback is not given null later.
		if (callback == null) {
			throw new ArgumentNullException(RuntimeGuard.dpy(2051018636));
		}
		percent = 0;
		updateHandler = callback;
	}

	#endregion

	#region DDiscFormat2EraseEvents Members

	/// <summary>
	/// All three arguments are passed to the handler unchanged.
	/// </summary>
	public void Update([In] [MarshalAs(UnmanagedType.IDispatch)] object sender, [In] int elapsedSeconds, [In] int estimatedTotalSeconds) {
		updateHandler(sender, elapsedSeconds, estimatedTotalSeconds);
	}

	#endregion

	#region public methods

	public int GetPercent() => percent;
	public void SetPercent(int value) => percent = value;
	public EraseUpdateHandler GetCallback() => updateHandler;
	public void SetCallback(EraseUpdateHandler value) => updateHandler = value;

	#endregion
}
#nullable disable
