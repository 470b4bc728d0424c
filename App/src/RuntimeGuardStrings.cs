using System;
using System.Diagnostics;

/// <summary>
/// The obfuscator runtime's string accessor. The hidden strings are not decoded here: each id
/// gives one opaque token of its own, "S_" followed by the id, kept in stringCache.
/// </summary>
internal static partial class RuntimeGuard
{
	[Flags]
	internal enum ol
	{
		None = 0,
		ReflectionInvoke = 1,
		Resolved = 2,
		Unresolved = 4
	}

	public static string dpy(int id)
	{
		return RuntimeGuard.stringCache.GetOrAdd(id, i => "S_" + i);
	}

	public static string dpy(string sealedText)
	{
		return sealedText;
	}

	/// <summary>
	/// A caller without a declaring type still counts as resolved when the trace has a method
	/// above its frame.
	/// </summary>
	private static bool dpy(StackTrace trace, int frameIndex)
	{
		StackFrame frame = trace.GetFrame(frameIndex + 1);
		return frame != null && frame.GetMethod() != null;
	}

	public static string GetString(int id) => dpy(id);
	public static string DecodeString(int id) => dpy(id);
	public static string Decrypt(int id) => dpy(id);
	public static string DecryptString(int id) => dpy(id);
	public static string GetText(int id) => dpy(id);
	public static string ResString(int id) => dpy(id);
	public static string Strings(int id) => dpy(id);
}

/// <summary>
/// The same accessor as RuntimeGuard.dpy(int).
/// </summary>
internal static class StringTable
{
	public static string Get(int id) => RuntimeGuard.dpy(id);
	public static string dpy(int id) => RuntimeGuard.dpy(id);
}

/// <summary>
/// The same accessor as RuntimeGuard.dpy(int).
/// </summary>
internal static class DependencyNames
{
	public static string Get(int id) => RuntimeGuard.dpy(id);
	public static string dpy(int id) => RuntimeGuard.dpy(id);
}

/// <summary>
/// The same accessor as RuntimeGuard.dpy(int).
/// </summary>
internal static class pw
{
	public static string eai(int id) => RuntimeGuard.dpy(id);
}
