using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

internal static partial class RuntimeGuard
{
	/// <summary>
	/// Fields here are shared by every caller of this static class and are set once, when the type
	/// is first touched.
	/// </summary>
	private static byte[] keyData;

	private static int keyLength;

	private static byte[] stringData;

	private static RuntimeGuard.ol callerFlags;

	private static int state;

	private static ConcurrentDictionary<int, string> stringCache;

	private static short version;

	private static RuntimeGuard.StreamBuffer streamBuffer;

	private static int key;

	/// <summary>
	/// Static constructor: walks the call stack to see who first touched this type, records that in
	/// callerFlags and folds it into key.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static RuntimeGuard()
	{
		int computedKey;
		int seed = 2012618012;
		int offset = 633521638 - seed;
		RuntimeGuard.stringCache = new ConcurrentDictionary<int, string>();
		// Frames are skipped at capture time and then read at index 0; if that comes back null the
		// full trace is used from frame 1 instead.
		int depth = 2;
		StackTrace trace = new StackTrace(depth, false);
		depth -= 2;
		StackFrame stackFrame = trace.GetFrame(depth);
		int frameIndex = depth;
		if (stackFrame == null)
		{
			trace = new StackTrace();
			frameIndex = 1;
			stackFrame = trace.GetFrame(frameIndex);
		}
		// The starting value depends only on seed and offset, so it is the same on every run. Only
		// the XORs below vary, by caller.
		computedKey = (-~-~-~~-~(1909754453 + seed - offset) ^ -~-~-~~-(-~~((seed ^ 1217324104) + offset)));
		MethodBase methodBase = (stackFrame != null) ? stackFrame.GetMethod() : null;
		// A found frame flips extra bits, so a missing frame yields a different key.
		if (stackFrame != null)
		{
			computedKey ^= -~-~~-~-(-~~(seed + 589073326 - offset));
		}
		Type type = methodBase != null ? methodBase.DeclaringType : null;
		// A caller reached through reflection gets its own flag and key mix, separate from direct
		// callers.
		if (type == typeof(RuntimeMethodHandle))
		{
			RuntimeGuard.callerFlags = RuntimeGuard.ol.ReflectionInvoke | RuntimeGuard.callerFlags;
			computedKey ^= -903252103 - seed + offset + depth;
		}
		else if (type == null)
		{
			// With no declaring type, dpy decides from the trace whether the caller still counts
			// as resolved.
			if (RuntimeGuard.dpy(trace, frameIndex))
			{
				RuntimeGuard.callerFlags |= RuntimeGuard.ol.Resolved;
				computedKey ^= -~-~~-(-~~(633673675 ^ seed ^ offset)) - depth;
			}
			else
			{
				computedKey ^= ~-(-~~-(-~-~~(903215864 + seed - offset)));
				RuntimeGuard.callerFlags |= RuntimeGuard.ol.Unresolved;
			}
		}
		else
		{
			RuntimeGuard.callerFlags |= RuntimeGuard.ol.Resolved;
			computedKey ^= ~-(-~-~~-~-~(seed ^ 633673676 ^ offset)) - depth;
		}
		// Added to the existing field, not assigned, so any value already in key is kept in the
		// sum.
		RuntimeGuard.key = computedKey + RuntimeGuard.key;
	}

	/// <summary>
	/// Wraps a stream with a 4-byte scratch buffer, sized for one Int32 read.
	/// </summary>
	private sealed class StreamBuffer
	{
		private Stream stream;

		private byte[] buffer;

		public StreamBuffer(Stream stream)
		{
			this.stream = stream;
			this.buffer = new byte[4];
		}
	}
}
