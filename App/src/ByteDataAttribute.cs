/*
 * Attaches a byte array to a class, member, parameter, return value or generic parameter; the
 * one-byte constructor wraps its byte in a one-element array, the other stores the given array
 * reference as is.
 */
using System;
using System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
[Metadata]
internal sealed class ByteDataAttribute : Attribute
{
	public readonly byte[] Payload;
	public ByteDataAttribute(byte pass)
	{
		this.Payload = new byte[] { pass };
	}
	public ByteDataAttribute(byte[] pass)
	{
		this.Payload = pass;
	}
}
