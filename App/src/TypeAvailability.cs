/*
 * Resolves a type once, by a name produced by RuntimeGuard.dpy, on first use, and caches whether
 * it was found; a lookup that throws counts as not found.
 */
using System;

internal static class TypeAvailability
{
	private static readonly bool typeAvailable;

	static TypeAvailability()
	{
		try
		{
			typeAvailable = Type.GetType(RuntimeGuard.dpy("\u2127⍜⍓⎙⎗⎃后㑑㑲㐷㐠㑥㑣⁼⁲㏑㑲㐷㐰㑥⍢⍞⍖⍟⁹⍒⍙⍕⍜⁰㑹㐰㐶⍔⍕⍚⍜⍖⍢㒼㒲㒻㒻㐴㐴㐸㐵㐲㑣㐵㐰㒽㑼㐴⍤⍚⍑⍛ㇲㇷ㆛へわ㇬㆏㇮ゐ㇯へ")) != (Type)null;
		}
		catch
		{
			typeAvailable = false;
		}
	}

	public static bool HasType()
	{
		return typeAvailable;
	}
}
